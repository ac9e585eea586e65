/*
 * Keeps the on/off state of the jetway lights, firing inspector-assigned UnityEvents for each
 * change, and can aim pairs of rotator transforms at a point. A manual toggle takes over from the
 * automatic ToggleLights(bool) calls for the rest of the component's life. Aiming is done by
 * RotateLights, which the enable and disable methods add to and remove from the onUpdate delegate.
 */
using UnityEngine;
using UnityEngine.Events;

namespace JalroRen.Vehicles
{
    public class JetWayLightsController : MonoBehaviour
    {
        [SerializeField] private LookAtLight[] lookAtLights;
        private Transform lookAtTransform;
        [SerializeField] private UnityEvent lightsToggleOn;
        [SerializeField] private UnityEvent lightsToggleOff;

        private bool lights = false;
        private bool manualLights = false;
        private System.Action onUpdate;

        public void EnableRotateLightsTowards(Transform lookAtPoint)
        {
            lookAtTransform = lookAtPoint;
            onUpdate += RotateLights;
        }

        public void DisableRotateLights()
        {
            onUpdate -= RotateLights;
        }

        private void RotateLights()
        {
            for (int i = 0; i < lookAtLights.Length; i++)
            {
                LookAtLight l = lookAtLights[i];

                // rotatorX keeps its own x and z angles and takes only the yaw of the look
                // direction; rotatorY then keeps y and z and takes only the pitch, so each pair
                // splits aiming across two transforms.
                Vector3 location = lookAtTransform.position - l.rotatorX.position;
                location = Quaternion.LookRotation(location).eulerAngles;
                location.x = l.rotatorX.eulerAngles.x;
                location.z = l.rotatorX.eulerAngles.z;
                l.rotatorX.eulerAngles = location;

                location = lookAtTransform.position - l.rotatorY.position;
                location = Quaternion.LookRotation(location).eulerAngles;
                location.y = l.rotatorY.eulerAngles.y;
                location.z = l.rotatorY.eulerAngles.z;
                l.rotatorY.eulerAngles = location;
            }
        }

        public void ToggleLights()
        {
            lights = !lights;
            // Once set, ToggleLights(bool) returns early for good, so automatic changes never
            // override a manual toggle.
            manualLights = true;
            if (lights)
                lightsToggleOn.Invoke();
            else
                lightsToggleOff.Invoke();
        }

        public void ToggleLights(bool state)
        {
            if (manualLights) return;

            if (state)
                lightsToggleOn.Invoke();
            else
                lightsToggleOff.Invoke();

            lights = state;
        }

        [System.Serializable]
        public struct LookAtLight
        {
            public Transform rotatorX;
            public Transform rotatorY;
        }
    }
}
