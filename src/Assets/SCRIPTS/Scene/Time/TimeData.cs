/*
 * Holds a committed UTC date-time, a separate preview date-time, and sun-phase times derived from
 * the preview, and pushes every preview change to TimeSystem. Setting DateTime copies into
 * PreviewDateTime only while manual changing is disabled. The preview setter recomputes sun and
 * moon phases once per calendar date, then always repositions the sun and moon and updates probes.
 * MonthDay compares ranges of month and day, each one a start day plus a span of extra days.
 */
using System;
using System.Collections.Generic;
using JalroRen.Location;
using SunCalcNet;
using SunCalcNet.Model;

namespace JalroRen.EvleZa
{
    public class TimeData
    {
        /// <summary>
        /// Holds the date of the last phase calculation. The preview setter compares day, month and
        /// year against it.
        /// </summary>
        private DateTime previousDateTime;
        private DateTime dateTime;
        private DateTime previewDateTime;

        public DateTime DateTime
        {
            get => dateTime;

            set
            {
                dateTime = value;

                // While manual changing is enabled, the preview is left alone and the two values
                // can drift apart. Otherwise a differing value goes through the preview setter and
                // triggers its updates.
                if (!TimeSystem.GetIsManualChangingEnabled())
                {
                    if (PreviewDateTime.TimeOfDay != dateTime.TimeOfDay || PreviewDateTime.Date != dateTime.Date)
                    {
                        PreviewDateTime = CopyDateTime(dateTime);
                    }
                }
            }
        }
        public DateTime PreviewDateTime
        {
            get => previewDateTime;

            set
            {
                previewDateTime = value;

                // Only a change of calendar date recomputes phases. Moving from 10:00 to 18:00 on
                // the same day skips this block, while crossing midnight enters it and stores the
                // new date.
                if (previousDateTime.Day != previewDateTime.Day || previousDateTime.Month != previewDateTime.Month || previousDateTime.Year != previewDateTime.Year)
                {
                    CalculateSunPhase();
                    TimeSystem.CalculateMoonPhase();

                    previousDateTime = CopyDateTime(previewDateTime);
                }

                TimeSystem.SetSunPositionAndRotation();
                TimeSystem.SetMoonPositionAndRotation();

                // Compares DayOfYear and TimeOfDay against the committed DateTime, and only
                // unlocks; nothing here locks the buttons again.
                if (previewDateTime.TimeOfDay != DateTime.TimeOfDay || previewDateTime.DayOfYear != DateTime.DayOfYear)
                {
                    TimeSystem.UnlockRevertApplyButtons();
                }

                TimeSystem.UpdateProbes();
            }
        }

        public DateTime LocalDateTime => TimeSystem.ConvertToLocalTime(dateTime);
        public DateTime LocalPreviewDateTime => TimeSystem.ConvertToLocalTime(previewDateTime);

        public int Seconds { get; set; }
        public DateTime Dawn { get; private set; }
        public DateTime SunriseStart { get; private set; }
        public DateTime SunsetEnd { get; private set; }
        public DateTime Dusk { get; private set; }
        public double DawnToSunsriseTime { get; private set; }
        public double SunriseToDayLightTime { get; private set; }
        public double SunsetToDuskTime { get; private set; }


        // This object will be used to calculate sun, moon positions and phases
        public TimeData()
        {
            // Starts from the current UTC time. previousDateTime equals the start date, so Dawn
            // and the other phase times stay at their defaults until CalculateSunPhase is called
            // or the preview moves to another date.
            dateTime = DateTime.UtcNow;
            dateTime = DateTime.SpecifyKind(dateTime, DateTimeKind.Utc);

            // make a copy
            previewDateTime = CopyDateTime(dateTime);
            previewDateTime = DateTime.SpecifyKind(dateTime, DateTimeKind.Utc);
            previousDateTime = CopyDateTime(dateTime);
        }

        public TimeData(int year, int month, int day, int hour, int minutes)
        {
            // Seconds are fixed at 0 and the value is marked as UTC. An invalid combination, such
            // as February 30, throws ArgumentOutOfRangeException.
            dateTime = new DateTime(year, month, day, hour, minutes, 0);
            dateTime = DateTime.SpecifyKind(dateTime, DateTimeKind.Utc);

            // make a copy
            previewDateTime = CopyDateTime(dateTime);
            previewDateTime = DateTime.SpecifyKind(dateTime, DateTimeKind.Utc);
            previousDateTime = CopyDateTime(dateTime);
        }

        public void CalculateSunPhase()
        {
            // Phases are computed for the local preview date at the current LocationSystem
            // coordinates.
            List<SunPhase> sunPhases = (List<SunPhase>)SunCalc.GetSunPhases(LocalPreviewDateTime, LocationSystem.LocationData.Latitude, LocationSystem.LocationData.Longitude);
            Dictionary<string, DateTime> phaseTimeDict = new Dictionary<string, DateTime>();

            for (int i = 0; i < sunPhases.Count; i++)
            {
                // The phase name is the key, so Add throws on a repeated name. Each phase time is
                // converted to local time before it is stored.
                phaseTimeDict.Add(sunPhases[i].Name.ToString(), TimeSystem.ConvertToLocalTime(sunPhases[i].PhaseTime));
            }

            // The Sunrise and Sunset lookups throw when those phases are missing. A missing Dawn
            // or Dusk is set 2 hours before sunrise or after sunset. For example, a 06:10 sunrise
            // without Dawn gives Dawn 04:10 and a dawn-to-sunrise span of 7200 seconds.
            SunriseStart = phaseTimeDict["Sunrise"];
            SunsetEnd = phaseTimeDict["Sunset"];

            // Dark places - there is no night :(
            if (phaseTimeDict.ContainsKey("Dawn"))
                Dawn = phaseTimeDict["Dawn"];
            else
                Dawn = phaseTimeDict["Sunrise"].AddHours(-2);

            // Dark places - there is no night :(
            if (phaseTimeDict.ContainsKey("Dusk"))
                Dusk = phaseTimeDict["Dusk"];
            else
                Dusk = phaseTimeDict["Sunset"].AddHours(2);

            // The stage durations read the four times set above, so this call must come after
            // them.
            CalculateSkyStageTimes();
        }

        private void CalculateSkyStageTimes()
        {
            // Only TimeOfDay is used, so the dates drop out: Dawn 05:30 and Sunrise 06:15 give
            // 2700 seconds. A Dusk past midnight has a smaller TimeOfDay than SunsetEnd and gives
            // a negative span.
            var dawnToSunrise = SunriseStart.TimeOfDay.Subtract(Dawn.TimeOfDay);
            DawnToSunsriseTime = dawnToSunrise.TotalSeconds;
            // Unlike the other two stages, this one is a fixed value rather than one derived from
            // phase times.
            SunriseToDayLightTime = 1200;
            var sunsetToDusk = Dusk.TimeOfDay.Subtract(SunsetEnd.TimeOfDay);
            SunsetToDuskTime = sunsetToDusk.TotalSeconds;
        }

        /// <summary>
        /// Rebuilds the value to whole seconds and marks it Utc without conversion. For example,
        /// 14:05:09.750 of any Kind becomes 14:05:09 Utc on the same date.
        /// </summary>
        public static DateTime CopyDateTime(DateTime dt)
        {
            return new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second, DateTimeKind.Utc);

        }
    }

    /// <summary>
    /// Holds a month, a start day and a number of extra days; a timeSpan of 0 means a single day.
    /// </summary>
    public struct MonthDay 
    {
        public Enums.Month month;
        public uint day;
        public uint timeSpan;

        public MonthDay(Enums.Month month, uint day, uint timeSpan = 0)
        {
            this.month = month;
            this.day = day;
            this.timeSpan = timeSpan;
        }

        /// <summary>
        /// Two zero-span values match only on equal month and day. Otherwise each range's end month
        /// is the next month when day plus span exceeds that month's length in the current year,
        /// and anything from December on wraps to enum value 1. The enum's integer values must be
        /// valid month numbers for DaysInMonth.
        /// </summary>
        public bool Compare(MonthDay monthDay)
        {
            if (timeSpan < 1 && monthDay.timeSpan < 1)
            {
                if (monthDay.month != month)
                    return false;

                if (monthDay.day != day)
                    return false;

                return true;
            }

            // Example: March 28 with span 5 gives 33, which is above March's 31 days, so monthEnd
            // is April. April 2 with span 0 stays in April.
            ulong timeSpanEnd = day + timeSpan;
            Enums.Month monthEnd;

            if ((long)timeSpanEnd > DateTime.DaysInMonth(DateTime.Now.Year, (int)month))
            {
                if (month >= Enums.Month.December)
                    monthEnd = (Enums.Month)1;
                else
                    monthEnd = month + 1;
            }
            else
                monthEnd = month;

            ulong timeSpanEnd2 = monthDay.day + monthDay.timeSpan;
            Enums.Month monthEnd2;

            if ((long)timeSpanEnd2 > DateTime.DaysInMonth(DateTime.Now.Year, (int)monthDay.month))
            {
                if (monthDay.month >= Enums.Month.December)
                    monthEnd2 = (Enums.Month)1;
                else
                    monthEnd2 = monthDay.month + 1;
            }
            else
                monthEnd2 = monthDay.month;

            // Rejects when both the start and end months of the other range differ from both of
            // this range's. In the example, April equals monthEnd, so this check passes.
            if (monthDay.month != month && monthDay.month != monthEnd && monthEnd2 != month && monthEnd2 != monthEnd)
            {
                return false;
            }

            // Days are compared only when the start months match. May 10 with span 3 against May
            // 20 gives 10 + 3 < 20, so the result is false. When the start months differ, as in
            // March against April, the method returns true here.
            if (monthDay.month == month && (monthDay.day + monthDay.timeSpan < day || day + timeSpan < monthDay.day))
            {
                return false;
            }

            return true;
        }
    }
}
