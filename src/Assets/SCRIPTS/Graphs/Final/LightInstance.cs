/*
 * Drives a Light together with its HDAdditionalLightData so both switch as a pair. Initialize
 * optionally runs base setup, applies a shadow quality and, when setDistances is on, takes
 * illumination and volumetric distances from renderDistances using the current graphics setting.
 * Immediate switches cancel a pending delayed one, and only one delayed switch is kept.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Rendering.HighDefinition;

using JalroRen.Graphics.Common;
using static GraphicsUtilities;

namespace JalroRen.Graphics
{
    public class LightInstance : LightSwitch
    {
        [SerializeField]
        private Light light;

        [Space]
        [Header("Graphics Settings: ")]
        [Tooltip("Checks whether to apply rendering distances based on graphics settings for this light.")]
        [SerializeField]
        private bool setDistances = false;
        /// <summary>
        /// Indexed by the illumination distance setting; an index outside the array throws and
        /// lands in Initialize's catch.
        /// </summary>
        [HideInInspector]
        public RenderingDistance[] renderDistances = new RenderingDistance[3];

        private HDAdditionalLightData data;

        private Coroutine SwitchCoroutine;

        public bool SetDistances => setDistances;

        void Reset()
        {
            light = GetComponent<Light>();
        }

        public override void Initialize()
        {
            if (!manualControl)
            {
                base.Initialize();
            }

            data = GetComponent<HDAdditionalLightData>();

            GraphicsUtilities.SetShadowQuality(data, -1);

            // Any exception here, such as an index past renderDistances, is logged as a warning,
            // leaving shadow quality set but distances unchanged.
            try
            {
                if (setDistances)
                {
                    var distance = renderDistances[GraphicsData.GraphicsSettings.illuminationDistance];

                    GraphicsUtilities.SetIlluminationDistance(data, distance.distance);
                    GraphicsUtilities.SetVolumetricsUsage(data, distance.useVolumetrics);
                    GraphicsUtilities.SetVolumetricsDistance(data, distance.volumetricDistance);
                }
            }
            catch
            {
                Debug.LogWarning("No Graphics Data was initialized.");
            }
        }

        public override void SwitchLight(bool value)
        {
            // canSwitch blocks this path, while SwitchLightManual ignores it.
            if (!canSwitch) return;

            // Cancelling here keeps an earlier delayed switch from overriding this immediate one
            // later.
            if (SwitchCoroutine != null)
            {
                StopCoroutine(SwitchCoroutine);
            }

            light.enabled = value;
            ToggleDataOnLight(value);
        }

        public override void SwitchLightManual(bool value)
        {
            // With the time-of-day check on and scene lights disabled, only turning off is
            // accepted.
            if (doTimeOfDayCheck)
            {
                if (SceneGraphicsManager.LightsEnabled == false)
                {
                    if (value) return;
                }
            }

            if (SwitchCoroutine != null)
            {
                StopCoroutine(SwitchCoroutine);
            }

            light.enabled = value;
            ToggleDataOnLight(value);
        }

        private void ToggleDataOnLight(bool value)
        {
            // Fetched lazily because a switch may arrive before Initialize has run.
            if (data == null) data = GetComponent<HDAdditionalLightData>();

            data.enabled = value;
        }

        #region Delayed Functions

        public void SwitchLightOnWithDelay(float delay)
        {
            SwitchLightWithDelay(true, delay);
        }

        public void SwitchLightOffWithDelay(float delay)
        {
            SwitchLightWithDelay(false, delay);
        }

        /// <summary>
        /// Goes through SwitchLight, so canSwitch is checked when the scaled-time delay ends.
        /// </summary>
        IEnumerator SwitchDelay(bool value, float delay)
        {
            yield return new WaitForSeconds(delay);
            SwitchLight(value);
        }

        void SwitchLightWithDelay(bool value, float delay)
        {
            // Only one delay is kept: on with 5 s, then off with 1 s two seconds later, leaves
            // just the off switch at the 3 s mark.
            if (SwitchCoroutine != null)
            {
                StopCoroutine(SwitchCoroutine);
            }

            SwitchCoroutine = StartCoroutine(SwitchDelay(value, delay));
        }
        #endregion

    }
}
