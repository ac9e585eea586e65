// Stand-in for the SunCalcNet library (SunCalcNet, SunCalcNet.Model): sun position, sun phase times and moon
// illumination for a date and place, by the published astronomical formulas (as in SunCalc, after
// aa.quae.nl's "How to compute planetary positions"). Angles are radians; azimuth is measured from south, westwards.
using System;
using System.Collections.Generic;
using SunCalcNet.Model;

namespace SunCalcNet.Model
{
    public struct SunPosition
    {
        public double Azimuth, Altitude;
        public SunPosition(double azimuth, double altitude) { Azimuth = azimuth; Altitude = altitude; }
    }

    public class SunPhaseName
    {
        public string Value { get; }
        public SunPhaseName(string value) { Value = value; }
        public override string ToString() => Value;
    }

    public struct SunPhase
    {
        public SunPhaseName Name;
        public DateTime PhaseTime;
        public SunPhase(SunPhaseName name, DateTime phaseTime) { Name = name; PhaseTime = phaseTime; }
    }

    public struct MoonIllumination
    {
        public double Fraction, Phase, Angle;
    }
}

namespace SunCalcNet
{
    internal static class Astro
    {
        public const double Rad = Math.PI / 180, J1970 = 2440588, J2000 = 2451545, E = Rad * 23.4397;
        static readonly DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        static DateTime Utc(DateTime d) => d.Kind == DateTimeKind.Local ? d.ToUniversalTime() : DateTime.SpecifyKind(d, DateTimeKind.Utc);
        public static double ToJulian(DateTime d) => (Utc(d) - epoch).TotalDays - 0.5 + J1970;
        public static DateTime FromJulian(double j) => epoch.AddDays(j + 0.5 - J1970);
        public static double ToDays(DateTime d) => ToJulian(d) - J2000;

        public static double RightAscension(double l, double b) => Math.Atan2(Math.Sin(l) * Math.Cos(E) - Math.Tan(b) * Math.Sin(E), Math.Cos(l));
        public static double Declination(double l, double b) => Math.Asin(Math.Sin(b) * Math.Cos(E) + Math.Cos(b) * Math.Sin(E) * Math.Sin(l));
        public static double Azimuth(double h, double phi, double dec) => Math.Atan2(Math.Sin(h), Math.Cos(h) * Math.Sin(phi) - Math.Tan(dec) * Math.Cos(phi));
        public static double Altitude(double h, double phi, double dec) => Math.Asin(Math.Sin(phi) * Math.Sin(dec) + Math.Cos(phi) * Math.Cos(dec) * Math.Cos(h));
        public static double SiderealTime(double d, double lw) => Rad * (280.16 + 360.9856235 * d) - lw;
        public static double SolarMeanAnomaly(double d) => Rad * (357.5291 + 0.98560028 * d);

        public static double EclipticLongitude(double m)
        {
            double c = Rad * (1.9148 * Math.Sin(m) + 0.02 * Math.Sin(2 * m) + 0.0003 * Math.Sin(3 * m));
            return m + c + Rad * 102.9372 + Math.PI;
        }

        public static (double dec, double ra) SunCoords(double d)
        {
            double l = EclipticLongitude(SolarMeanAnomaly(d));
            return (Declination(l, 0), RightAscension(l, 0));
        }

        public static (double dec, double ra, double dist) MoonCoords(double d)
        {
            double l0 = Rad * (218.316 + 13.176396 * d), m = Rad * (134.963 + 13.064993 * d), f = Rad * (93.272 + 13.229350 * d);
            double l = l0 + Rad * 6.289 * Math.Sin(m), b = Rad * 5.128 * Math.Sin(f);
            return (Declination(l, b), RightAscension(l, b), 385001 - 20905 * Math.Cos(m));
        }
    }

    public static class SunCalc
    {
        const double J0 = 0.0009;

        static readonly (double angle, string rise, string set)[] times =
        {
            (-0.833, "Sunrise", "Sunset"), (-0.3, "Sunrise End", "Sunset Start"), (-6, "Dawn", "Dusk"),
            (-12, "Nautical Dawn", "Nautical Dusk"), (-18, "Night End", "Night"), (6, "Golden Hour End", "Golden Hour"),
        };

        public static SunPosition GetSunPosition(DateTime date, double lat, double lng)
        {
            double lw = Astro.Rad * -lng, phi = Astro.Rad * lat, d = Astro.ToDays(date);
            var c = Astro.SunCoords(d);
            double h = Astro.SiderealTime(d, lw) - c.ra;
            return new SunPosition(Astro.Azimuth(h, phi, c.dec), Astro.Altitude(h, phi, c.dec));
        }

        /// <summary>The times of the sun's phases on the date (a phase the sun does not reach that day is left out).</summary>
        public static IEnumerable<SunPhase> GetSunPhases(DateTime date, double lat, double lng, double height = 0)
        {
            double lw = Astro.Rad * -lng, phi = Astro.Rad * lat, dh = -2.076 * Math.Sqrt(height) / 60, d = Astro.ToDays(date);
            double n = Math.Round(d - J0 - lw / (2 * Math.PI));
            double ds = J0 + lw / (2 * Math.PI) + n;
            double m = Astro.SolarMeanAnomaly(ds), l = Astro.EclipticLongitude(m), dec = Astro.Declination(l, 0);
            double jNoon = SolarTransit(ds, m, l);
            var result = new List<SunPhase>
            {
                new SunPhase(new SunPhaseName("Solar Noon"), Astro.FromJulian(jNoon)),
                new SunPhase(new SunPhaseName("Nadir"), Astro.FromJulian(jNoon - 0.5)),
            };
            foreach (var t in times)
            {
                double h0 = (t.angle + dh) * Astro.Rad;
                double w = Math.Acos((Math.Sin(h0) - Math.Sin(phi) * Math.Sin(dec)) / (Math.Cos(phi) * Math.Cos(dec)));
                if (double.IsNaN(w)) continue;
                double jSet = SolarTransit(J0 + (w + lw) / (2 * Math.PI) + n, m, l), jRise = jNoon - (jSet - jNoon);
                result.Add(new SunPhase(new SunPhaseName(t.rise), Astro.FromJulian(jRise)));
                result.Add(new SunPhase(new SunPhaseName(t.set), Astro.FromJulian(jSet)));
            }
            return result;
        }

        static double SolarTransit(double ds, double m, double l) => Astro.J2000 + ds + 0.0053 * Math.Sin(m) - 0.0069 * Math.Sin(2 * l);
    }

    public static class MoonCalc
    {
        public static MoonIllumination GetMoonIllumination(DateTime date)
        {
            double d = Astro.ToDays(date), sdist = 149598000;
            var s = Astro.SunCoords(d);
            var m = Astro.MoonCoords(d);
            double phi = Math.Acos(Math.Sin(s.dec) * Math.Sin(m.dec) + Math.Cos(s.dec) * Math.Cos(m.dec) * Math.Cos(s.ra - m.ra));
            double inc = Math.Atan2(sdist * Math.Sin(phi), m.dist - sdist * Math.Cos(phi));
            double angle = Math.Atan2(Math.Cos(s.dec) * Math.Sin(s.ra - m.ra),
                Math.Sin(s.dec) * Math.Cos(m.dec) - Math.Cos(s.dec) * Math.Sin(m.dec) * Math.Cos(s.ra - m.ra));
            return new MoonIllumination
            {
                Fraction = (1 + Math.Cos(inc)) / 2,
                Phase = 0.5 + 0.5 * inc * (angle < 0 ? -1 : 1) / Math.PI,
                Angle = angle,
            };
        }
    }
}
