/*
 * Asset bundling the option set for each weather type, the particle systems for each kind of
 * precipitation, and curves that shape rain and snow particle intensity and speed, all exposed
 * through read-only properties. VolumeController publishes it through a static property in Awake,
 * so weather code can read it without an instance reference.
 */
using UnityEngine;

namespace JalroRen.Graphics
{
    [CreateAssetMenu(fileName = "VolumeSettingsWeather", menuName = "Game/WeatherSystem/Volume Settings Per Weather", order = 0)]
    public class VolumeSettingsPerWeather : ScriptableObject
    {
        [SerializeField] private WeatherOptions clearSky;
        [SerializeField] private WeatherOptions overcast;
        [SerializeField] private WeatherOptions rain;
        [SerializeField] private WeatherOptions storm;
        [SerializeField] private WeatherOptions fog;
        [SerializeField] private WeatherOptions snow;
        [SerializeField] private WeatherOptions blizzard;

        /// <summary>
        /// Only adds a 20-pixel gap in the inspector above the particle fields.
        /// </summary>
        [Space(20)]
        [SerializeField] private ParticleSystem rainParticles;
        [SerializeField] private ParticleSystem snowParticles;
        [SerializeField] private ParticleSystem stormParticles;
        [SerializeField] private ParticleSystem blizzardParticles;

        /// <summary>
        /// Each curve defaults to a straight line from (0,0) to (1,1), so until it is edited in the
        /// inspector an input of 0.4 evaluates to 0.4.
        /// </summary>
        [SerializeField] private AnimationCurve rainParticlesIntensityCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
        [SerializeField] private AnimationCurve rainParticlesSpeedCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
        [SerializeField] private AnimationCurve snowParticlesIntensityCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
        [SerializeField] private AnimationCurve snowParticlesSpeedCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));

        public WeatherOptions ClearSky { get { return clearSky; } }
        public WeatherOptions Overcast { get { return overcast; } }
        public WeatherOptions Rain { get { return rain; } }
        public WeatherOptions Storm { get { return storm; } }
        public WeatherOptions Fog { get { return fog; } }
        public WeatherOptions Snow { get { return snow; } }
        public WeatherOptions Blizzard { get { return blizzard; } }
        public ParticleSystem RainParticles { get { return rainParticles; } }
        public ParticleSystem SnowParticles { get { return snowParticles; } }
        public ParticleSystem StormParticles { get { return stormParticles; } }
        public ParticleSystem BlizzardParticles { get { return blizzardParticles; } }
        public AnimationCurve RainParticlesIntensityCurve { get { return rainParticlesIntensityCurve; } }
        public AnimationCurve SnowParticlesIntensityCurve { get { return snowParticlesIntensityCurve; } }
        public AnimationCurve RainParticlesSpeedCurve { get { return rainParticlesSpeedCurve; } }
        public AnimationCurve SnowParticlesSpeedCurve { get { return snowParticlesSpeedCurve; } }
    }
}
