/*
 * Controls the sun light. Its rotation setters use the same axis mapping as the moon. Shadows are
 * on only while altitude is above zero. Each altitude change publishes the sun's forward vector to
 * the global shader property _SUNDIRECTION.
 */
using UnityEngine;

namespace JalroRen.EvleZa
{
    public class SunController : StarController
    {
        public static bool useRaytracedShadows;

        void Start()
        {
            GraphicsUtilities.SetShadowQuality(data, -1);
        }

        public override void SetAzimuth(float value)
        {
            transform.localEulerAngles = new Vector3(transform.localEulerAngles.x, value, transform.localEulerAngles.z);
        }

        public override void SetAltitude(float value)
        {
            transform.localEulerAngles = new Vector3(value, transform.localEulerAngles.y, transform.localEulerAngles.z);
            ToggleShadows(value > 0);
            // Calls OnValidate directly so the shader direction follows runtime rotation; Unity
            // also calls OnValidate on editor changes.
            OnValidate();
        }

        private void OnValidate()
        {
            Shader.SetGlobalVector("_SUNDIRECTION", transform.forward);
        }
    }
}
