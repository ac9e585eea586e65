/*
 * Holds the scene's weather preset, cloud level range and intensities, together with a stored copy
 * of each intensity and of the cloud altitudes. The constructor sets current and stored values
 * equal. WeatherType derives the kind of precipitation from the preset.
 */
namespace JalroRen.Weather
{
    /// <summary>
    /// Current weather of the scene: preset, cloud levels and the intensities (0-100) the weather menu edits.
    /// The stored values are the last ones set by hand, brought back when a preset allows them again.
    /// </summary>
    public class WeatherData
    {
        public WeatherScenario WeatherScenario { get; set; }
        public int[] CloudLevelRange { get; set; }
        public float CloudCoverage { get; set; }
        public float SnowCoverage { get; set; }
        public float RainIntensity { get; set; }
        public float SnowIntensity { get; set; }
        public float FogDensity { get; set; }

        /// <summary>
        /// Plain public fields, separate from the current-value properties; only the constructor
        /// here sets both.
        /// </summary>
        public float storedCloudCoverage;
        public float storedSnowCoverage;
        public float storedRainIntensity;
        public float storedSnowIntensity;
        public float storedFogDensity;
        public float storedMinAltitude;
        public float storedMaxAltitude;

        /// <summary>
        /// Rain and Storm (Thunder shares Storm's value) give Rainy; Snow and Blizzard give Snowy;
        /// JustSky, Overcast and Fog give Clear.
        /// </summary>
        public WeatherType WeatherType => WeatherScenario switch
        {
            WeatherScenario.Rain or WeatherScenario.Storm => WeatherType.Rainy,
            WeatherScenario.Snow or WeatherScenario.Blizzard => WeatherType.Snowy,
            _ => WeatherType.Clear
        };

        public WeatherData(WeatherScenario weatherScenario, int[] cloudLevelRange, float cloudCoverage, float snowCoverage, float rainIntensity, float snowIntensity, float fogDensity)
        {
            WeatherScenario = weatherScenario;
            CloudLevelRange = cloudLevelRange;
            CloudCoverage = storedCloudCoverage = cloudCoverage;
            SnowCoverage = storedSnowCoverage = snowCoverage;
            RainIntensity = storedRainIntensity = rainIntensity;
            SnowIntensity = storedSnowIntensity = snowIntensity;
            FogDensity = storedFogDensity = fogDensity;
            // cloudLevelRange must have at least two elements.
            storedMinAltitude = cloudLevelRange[0];
            // Example: range {1500, 45000} stores 1500 as the minimum and 60000 - 45000 = 15000 as
            // the maximum.
            storedMaxAltitude = 60000 - cloudLevelRange[1];
        }
    }
}
