// Stand-in for NWH's smaller parts the game calls: WheelController3D (WheelController, WheelGroundLayer),
// NPhysics (NRigidbody), VehiclePhysics2.Input (steering wheel and Input System providers) and
// Common.Utility (UnitConverter).
using System;
using UnityEngine;

namespace NWH.WheelController3D
{
    /// <summary>Told by its wheel whether the wheel touches the ground and on which layer.</summary>
    [Serializable]
    public class WheelGroundLayer
    {
        protected bool isGrounded;
        protected bool changedIsGrounded;
        protected string layer;
        protected bool changedLayer;

        internal void SetGround(bool grounded, string groundLayer)
        {
            changedIsGrounded |= grounded != isGrounded;
            isGrounded = grounded;
            changedLayer |= groundLayer != layer;
            layer = groundLayer;
        }
    }

    public class WheelController : MonoBehaviour
    {
        public float radius = 0.4f;
        /// <summary>The surface under the wheel; without a physics ground the wheel stands on it.</summary>
        public string groundLayer;
        private WheelGroundLayer wheelGroundLayer;

        public bool IsGrounded => true;

        public WheelGroundLayer WheelGroundLayer
        {
            get => wheelGroundLayer;
            set { wheelGroundLayer = value; value?.SetGround(IsGrounded, groundLayer); }
        }
    }
}

namespace NWH.NPhysics
{
    public class NRigidbody : MonoBehaviour
    {
        public Vector3 velocity;
    }
}

namespace NWH.VehiclePhysics2.Input
{
    /// <summary>Steering wheel device input; no device is connected here, so it only holds its vehicle.</summary>
    public class SteeringWheelInputProvider : MonoBehaviour
    {
        public VehicleController Vehicle { get; private set; }

        public void SetVehicle(VehicleController vehicle) => Vehicle = vehicle;
    }

    public class InputSystemVehicleInputProvider : MonoBehaviour
    {
        /// <summary>Reloads the player's rebinds; the vehicle's input is set by the game here, so there are none to load.</summary>
        public static void UpdateRebinds() { }
    }
}

namespace NWH.Common.Utility
{
    public static class UnitConverter
    {
        public static float Speed_msToKph(float value) => value * 3.6f;
    }
}
