/*
 * Stores four rendering volume profiles, one per time of day, in an editor-created asset and
 * exposes them read-only.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace JalroRen.Graphics
{
    [CreateAssetMenu(fileName = "VolumeSettingsPerDayTime", menuName = "Game/WeatherSystem/Volume Settings Per Day Time", order = 0)]
    public class VolumeSettingsPerDayTime : ScriptableObject
    {
        /// <summary>
        /// Assigned in the Inspector; a slot left empty makes its property return null.
        /// </summary>
        [SerializeField] private VolumeProfile dawn;
        [SerializeField] private VolumeProfile sunriseStart;
        [SerializeField] private VolumeProfile sunsetEnd;
        [SerializeField] private VolumeProfile dusk;

        /// <summary>
        /// Getter-only properties let other code read the profiles but not swap them.
        /// </summary>
        public VolumeProfile Dawn { get { return dawn; } }
        public VolumeProfile SunriseStart { get { return sunriseStart; } }
        public VolumeProfile SunsetEnd { get { return sunsetEnd; } }
        public VolumeProfile Dusk { get { return dusk; } }
    }
}
