/*
 * Turns raw stick, rotate and lift input into calls on the jetway's movement module, audio and
 * other modules. Each axis keeps a flag so that start and stop sounds play only on the transition
 * into or out of active input. The latest values are stored in a Vector4 (x steer, y extend, z
 * lift, w rotate), which is sent to JetWayController.OnMoveModules while an axis is active and
 * once more, zeroed, when it is released. All movement input is dropped while the controller is
 * missing, connected to a plane or locked.
 */
using System;
using UnityEngine;

namespace JalroRen.Vehicles
{
    [Serializable]
    public class JetWayInputReceiver
    {
        /// <summary>
        /// Excluded from Unity serialization; the reference is supplied only through the
        /// constructor, so an instance built by deserialization has none and CanMove stays false.
        /// </summary>
        [NonSerialized]
        private JetWayController jetWayController;

        // Deadzone is the value within which no input will be registered
        private const float deadzone = 0.3f;
        /// <summary>
        /// Per-axis flags that remember whether the previous call was active, used to fire start
        /// and stop audio once per transition.
        /// </summary>
        private bool horizontalMoveInput = false;
        private bool verticalMoveInput = false;
        private bool verticalLiftInput = false;
        private bool rotationalMoveInput = false;
        /// <summary>
        /// A released axis is reset to zero, so the vector always reflects only the axes currently
        /// held.
        /// </summary>
        private Vector4 inputValues;

        public bool CanMove => jetWayController != null && !jetWayController.ConnectedToPlane && !jetWayController.IsLocked;

        public GameObject JetwayTablet => jetWayController.Tablet;
        public Vector4 InputValues => inputValues;

        public JetWayInputReceiver(JetWayController jetWayController)
        {
            this.jetWayController = jetWayController;
        }

        public void ToggleJetWayConnection()
        {
            jetWayController.ToggleJetWayConnection();
        }

        public void Move(Vector2 value)
        {
            if (!CanMove) return;

            // Logic for x axis moving
            if (value.x > deadzone || value.x < -deadzone)
            {
                if (!horizontalMoveInput)
                {
                    jetWayController.JetwayAudio.PlayWheelsMovementEvent(true);
                    jetWayController.JetwayAudio.PlayJoystickMoveEvent();
                    horizontalMoveInput = true;
                }
                inputValues.x = value.x;
                jetWayController.OnMoveModules(jetWayController.MovementModule, inputValues);
            }
            else
            {
                if (horizontalMoveInput)
                {
                    jetWayController.JetwayAudio.PlayWheelsMovementEvent(false);
                    jetWayController.JetwayAudio.PlayJoystickMoveEvent();
                    horizontalMoveInput = false;
                    inputValues.x = 0;
                    // One final update with the axis zeroed lets the modules see the axis at rest.
                    jetWayController.OnMoveModules(jetWayController.MovementModule, inputValues);
                }
            }
            // Logic for y axis moving
            if (value.y > deadzone || value.y < -deadzone)
            {
                if (!verticalMoveInput)
                {
                    jetWayController.SetHorizontalMovementAudio(true);
                    jetWayController.JetwayAudio.PlayJoystickMoveEvent();
                    verticalMoveInput = true;
                }
                inputValues.y = value.y;
                jetWayController.OnMoveModules(jetWayController.MovementModule, inputValues);
            }
            else
            {
                if (verticalMoveInput)
                {
                    jetWayController.SetHorizontalMovementAudio(false);
                    jetWayController.JetwayAudio.PlayJoystickMoveEvent();
                    verticalMoveInput = false;
                    inputValues.y = 0;
                    jetWayController.OnMoveModules(jetWayController.MovementModule, inputValues);
                }
            }
            // Always move normally (just because the module doesn't move doesn't mean it's supposed to shut the entire system down)
            jetWayController.MovementModule.Move(value);
            // Runs on every call that passes CanMove, including calls inside the dead zone.
            jetWayController.ManageMovementAudio();
        }

        public void Rotate(float value)
        {
            if (!CanMove) return;

            // Logic for rotate
            if (value > 0 || value < 0)
            {
                if (!rotationalMoveInput)
                {
                    jetWayController.JetwayAudio.PlayRotateEvent(true);
                    rotationalMoveInput = true;
                }
                inputValues.w = value;
                jetWayController.OnMoveModules(jetWayController.MovementModule, inputValues);
            }
            else
            {
                if (rotationalMoveInput)
                {
                    jetWayController.JetwayAudio.PlayRotateEvent(false);
                    rotationalMoveInput = false;
                    inputValues.w = 0;
                    jetWayController.OnMoveModules(jetWayController.MovementModule, inputValues);
                }
            }
            // Always move normally (just because the module doesn't move doesn't mean it's supposed to shut the entire system down)
            jetWayController.MovementModule.Rotate(value);
        }

        public void Lift(float value)
        {
            if (!CanMove) return;

            // Logic for lift
            if (value > 0 || value < 0)
            {
                if (!verticalLiftInput)
                {
                    jetWayController.JetwayAudio.PlayJoystickMoveEvent();
                    jetWayController.JetwayAudio.PlayUpDownEvent(true);
                    verticalLiftInput = true;
                }
                inputValues.z = value;
                jetWayController.OnMoveModules(jetWayController.MovementModule, inputValues);
            }
            else
            {
                if (verticalLiftInput)
                {
                    jetWayController.JetwayAudio.PlayJoystickMoveEvent();
                    jetWayController.JetwayAudio.PlayUpDownEvent(false);
                    verticalLiftInput = false;
                    inputValues.z = 0;
                    jetWayController.OnMoveModules(jetWayController.MovementModule, inputValues);
                }
            }
            // Always move normally (just because the module doesn't move doesn't mean it's supposed to shut the entire system down)
            jetWayController.MovementModule.Lift(value);
        }

        /// <summary>
        /// Routes to the manual toggle, which from then on makes the lights ignore automatic state
        /// changes.
        /// </summary>
        public void ToggleLightsManual()
        {
            jetWayController.LightsController.ToggleLights();
        }
    }
}
