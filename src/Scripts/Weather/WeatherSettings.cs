/*
 * Asset holding weather tuning values: a maximum aerosol density, a cloud erosion scale range kept
 * within 0 to 100 by MinMaxRange, and public rain and snow friction curves.
 */
using JalroRen;
using JalroRen.Graphics;
using UnityEngine;

namespace JalroRen.Weather
{
    [CreateAssetMenu(fileName = "WeatherSettings", menuName = "JalroRen/Weather/WeatherWeatherSettings")]
    public class WeatherSettings : ScriptableObject
    {

        [SerializeField]
        private float maxAeorsolDensity = 0.45f;

        [SerializeField]
        [MinMaxRange(0, 100)]
        private Vector2 cloudErosionScaleRange = new Vector2(14, 60);

        public float MaxAerosolDensity => maxAeorsolDensity;

        public Vector2 CloudErosionScaleRange => cloudErosionScaleRange;

        public AnimationCurve rainFriction;
        public AnimationCurve snowFriction;
    }
}
