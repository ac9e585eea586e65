// Stand-in for NWH's smaller parts the game calls: WheelController3D (WheelController, WheelGroundLayer),
// NPhysics (NRigidbody), VehiclePhysics2.Input (steering wheel and Input System providers: the driving keys) and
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
    using System.Collections.Generic;
    using UnityEngine.InputSystem;

    /// <summary>Steering wheel device input; no device is connected here, so it only holds its vehicle.</summary>
    public class SteeringWheelInputProvider : MonoBehaviour
    {
        public VehicleController Vehicle { get; private set; }

        public void SetVehicle(VehicleController vehicle) => Vehicle = vehicle;
    }

    /// <summary>
    /// Reads the driving actions (throttle, brakes, steering, handbrake, trailer attach/detach) from the Input System; each
    /// fixed step a vehicle with a driver takes its input from the providers in the scene.
    /// </summary>
    public class InputSystemVehicleInputProvider : MonoBehaviour
    {
        internal static readonly List<InputSystemVehicleInputProvider> Instances = new List<InputSystemVehicleInputProvider>();
        private InputActionAsset actions;
        private bool trailerAttachDetach;

        private void Awake()
        {
            actions = InputActionAsset.FromJson(@"{""name"": ""VehicleInputActions"", ""maps"": [{""name"": ""VehicleControls"",
                ""actions"": [{""name"": ""Throttle""}, {""name"": ""Brakes""}, {""name"": ""Steering""}, {""name"": ""Handbrake""}, {""name"": ""TrailerAttachDetach""}],
                ""bindings"": [{""path"": ""<Keyboard>/w"", ""action"": ""Throttle""}, {""path"": ""<Gamepad>/rightTrigger"", ""action"": ""Throttle""},
                    {""path"": ""<Keyboard>/s"", ""action"": ""Brakes""}, {""path"": ""<Gamepad>/leftTrigger"", ""action"": ""Brakes""},
                    {""name"": ""1D Axis"", ""action"": ""Steering"", ""isComposite"": true},
                    {""name"": ""negative"", ""path"": ""<Keyboard>/a"", ""action"": ""Steering"", ""isPartOfComposite"": true},
                    {""name"": ""positive"", ""path"": ""<Keyboard>/d"", ""action"": ""Steering"", ""isPartOfComposite"": true},
                    {""path"": ""<Keyboard>/space"", ""action"": ""Handbrake""}, {""path"": ""<Keyboard>/g"", ""action"": ""TrailerAttachDetach""}]}]}");
            actions.FindAction("TrailerAttachDetach").performed += _ => trailerAttachDetach = true;
            UpdateRebinds(this);
        }

        private void OnEnable() { Instances.Add(this); actions.Enable(); }
        private void OnDisable() { Instances.Remove(this); actions.Disable(); }

        internal void SetInput(VehicleInputHandler input)
        {
            input.Throttle = actions.FindAction("Throttle").ReadValue<float>();
            input.Brakes = actions.FindAction("Brakes").ReadValue<float>();
            input.Steering = actions.FindAction("Steering").ReadValue<float>();
            input.Handbrake = actions.FindAction("Handbrake").ReadValue<float>();
            input.TrailerAttachDetach |= trailerAttachDetach; // once a press
            trailerAttachDetach = false;
        }

        /// <summary>Reloads the player's vehicle rebinds (saved under "vehicleRebinds").</summary>
        public static void UpdateRebinds()
        {
            foreach (InputSystemVehicleInputProvider provider in Instances)
                UpdateRebinds(provider);
        }

        private static void UpdateRebinds(InputSystemVehicleInputProvider provider)
        {
            string rebinds = PlayerPrefs.GetString("vehicleRebinds", "");
            if (!string.IsNullOrEmpty(rebinds))
                provider.actions.LoadBindingOverridesFromJson(rebinds);
        }
    }
}

namespace NWH.Common.Utility
{
    public static class UnitConverter
    {
        public static float Speed_msToKph(float value) => value * 3.6f;
    }
}
