using UnityEngine.Rendering;

namespace JalroRen.Graphics
{
    /// <summary>
    /// Volume profile and sun intensity that one weather preset applies.
    /// </summary>
    [System.Serializable]
    public class WeatherOptions
    {
        /// <summary>
        /// Applied as one preset; the sun intensity is an integer, so it has no fractional steps.
        /// </summary>
        public VolumeProfile profile;
        public int sunIntensity;
    }
}
