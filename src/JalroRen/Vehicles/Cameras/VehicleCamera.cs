using Cinemachine;
using UnityEngine;

namespace JalroRen
{
    /// <summary>
    /// One camera of a vehicle (cabin, third person, ...): a Cinemachine camera that is live while enabled;
    /// NextCam hands over to the next camera of the driver's or the passenger's cycle.
    /// </summary>
    public class VehicleCamera : MonoBehaviour
    {
        [SerializeField] private CinemachineVirtualCamera virtualCamera;
        [SerializeField] private CinemachineCameraInputSolver inputSolver;
        [SerializeField] private VehicleCamera nextCamera;
        [SerializeField] private VehicleCamera nextPassengerCamera;

        [field: SerializeField] public bool IsThirdPersonCam { get; private set; }

        public void Enable()
        {
            gameObject.SetActive(true);
        }

        public void Disable()
        {
            gameObject.SetActive(false);
        }

        public VehicleCamera NextCam(bool isPassenger)
        {
            VehicleCamera next = isPassenger && nextPassengerCamera != null ? nextPassengerCamera : nextCamera;
            if (next == null || next == this)
            {
                return this;
            }

            Disable();
            next.Enable();
            return next;
        }

        public void SetFOV(float fov)
        {
            if (virtualCamera != null)
            {
                virtualCamera.m_Lens.FieldOfView = fov;
            }
        }

        public void SetMouseInversionMode(bool inversionMode)
        {
            if (inputSolver != null)
            {
                inputSolver.SetMouseInversionMode(inversionMode);
            }
        }
    }
}
