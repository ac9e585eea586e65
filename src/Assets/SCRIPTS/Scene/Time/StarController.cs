/*
 * Base for the sun and moon lights. Awake caches the Light and HDRP's HDAdditionalLightData. The
 * class offers light toggling, intensity and shadow control, plus virtual azimuth and altitude
 * setters that subclasses override. Every member reads the cached fields, so all of them depend on
 * Awake having run.
 */
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;

namespace JalroRen.EvleZa
{
    public class StarController : MonoBehaviour
    {
        private Light light;
        protected HDAdditionalLightData data;

        public bool IsEnabled => light.enabled;

        private void Awake()
        {
            light = GetComponent<Light>();
            data = GetComponent<HDAdditionalLightData>();
        }

        protected void Toggle(bool value)
        {
            if (IsEnabled != value)
            {
                light.enabled = value;
            }               
        }

        public virtual void SetAzimuth(float value)
        {

        }
        public virtual void SetAltitude(float value)
        {

        }
        public void SetIntensity(float blend, int minValue, int maxValue)
        {
            // A blend of 0 gives minValue and 1 gives maxValue; 0.5 between 100 and 200 gives 150.
            // Mathf.Lerp clamps a blend outside 0..1.
            if (data != null)
                data.intensity = Mathf.Lerp(minValue, maxValue, blend);
        }
        public void SetIntensityWithoutBlend(int value)
        {
            data.intensity = value;
        }
        public void ToggleShadows(bool value)
        {
            // Compares whether shadows are currently on with the requested value, so EnableShadows
            // is called only on a change.
            if (light.shadows != LightShadows.None != value)
            {
                data.EnableShadows(value);
            }
        }

        public void Refresh()
        {
            // Triggers refresh of light
            transform.Rotate(Vector3.up, Random.value > 0.5f ? 0.0001f : -0.0001f);
        }
    }
}
