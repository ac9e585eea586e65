/*
 * A light controller for the moon. Azimuth sets the local Y Euler angle and altitude sets the
 * local X angle. The light is switched on only while altitude is above minus enableAngleOffset.
 * SetPhase drives the moon material's _Covering value.
 */
using UnityEngine;

namespace JalroRen.EvleZa
{
    public class MoonController : StarController
    {
        [SerializeField] private float enableAngleOffset = 5f;
        public MeshRenderer moonMeshRender;

        private static readonly int Covering = Shader.PropertyToID("_Covering");

        public override void SetAzimuth(float value)
        {
            transform.localEulerAngles = new Vector3(transform.localEulerAngles.x, value, transform.localEulerAngles.z);
        }

        public override void SetAltitude(float value)
        {
            // With the default offset of 5, an altitude of -4 keeps the light on and -6 turns it
            // off.
            Toggle(value > -enableAngleOffset);

            transform.localEulerAngles = new Vector3(value, transform.localEulerAngles.y, transform.localEulerAngles.z);
        }
        public void SetPhase(float interpolationValue)
        {
            // The value is clamped to 0..1. Reading .material gives this renderer its own material
            // instance.
            moonMeshRender.material.SetFloat(Covering, Mathf.Clamp01(interpolationValue));
        }

        void Start()
        {
            try
            {
                // Replaces the mesh bounds with a 10000×500×10000 box centred on the origin. A
                // missing MeshFilter makes GetComponent return null, and the catch handles it.
                GetComponent<MeshFilter>().mesh.bounds = new Bounds(new Vector3(0f, 0f, 0f), new Vector3(10000f, 500f, 10000f));
            }
            catch
            {
                Debug.LogError("Mesh Filter component is missing.");
            }
        }

        void Reset()
        {
        }
    }
}
