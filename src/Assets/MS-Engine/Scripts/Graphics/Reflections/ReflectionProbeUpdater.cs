/*
 * Puts a reflection probe under script control and re-renders it each time SceneGraphicsManager
 * raises requestRPUpdate. When graphics settings exist with enhanced reflections off, Awake
 * changes nothing and subscribes nothing. OnDestroy's unsubscribe is harmless either way.
 */
using JalroRen.Graphics.Common;
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;
using UnityEngine.SocialPlatforms;
using UnityEngine.UIElements;

namespace JalroRen.Graphics
{
    [RequireComponent(typeof(ReflectionProbe))]
    public class ReflectionProbeUpdater : MonoBehaviour
    {
        /// <summary>
        /// RequireComponent ensures a probe exists on the object, but this field still has to be
        /// assigned.
        /// </summary>
        public ReflectionProbe probe;
        public HDAdditionalReflectionData data;

        /// <summary>
        /// Cast to int in Awake; the inspector limits it to the range 32 to 512.
        /// </summary>
        [SerializeField][Range(32, 512)] private uint resolution = 64;

        void Awake()
        {
            if (GraphicsData.GraphicsSettings != null && GraphicsData.GraphicsSettings.enhancedReflections == false)
                return;

            probe.resolution = (int)resolution;
            probe.refreshMode = UnityEngine.Rendering.ReflectionProbeRefreshMode.ViaScripting;
            SceneGraphicsManager.requestRPUpdate += UpdateProbe;
        }

        void OnDestroy()
        {
            SceneGraphicsManager.requestRPUpdate -= UpdateProbe;
        }

        private void UpdateProbe()
        {
            probe.RenderProbe();
        }
    }
}
