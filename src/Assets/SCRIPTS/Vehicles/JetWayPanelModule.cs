/*
 * Animates the control panel to mirror input, all with LeanTween. A joystick model tilts toward
 * the steer and extend values, and the up/down and left/right buttons are pressed or released from
 * the lift and rotate values. It reacts only when the incoming Vector4 differs from the last one
 * stored, so held input does not restart the tweens on every call.
 */
using UnityEngine;

namespace JalroRen.Vehicles
{
    public class JetWayPanelModule : JetWayModule
    {
        [SerializeField] private GameObject upBtn;
        [SerializeField] private GameObject downBtn;
        [SerializeField] private GameObject leftBtn;
        [SerializeField] private GameObject rightBtn;
        [SerializeField] private Transform joystick;
        [SerializeField] private float pushValue = 0.015f;
        [SerializeField] private float pushSpeed = 0.15f;
        [SerializeField] private float maxJoystickAngle = 25f;
        [SerializeField] private float moveSpeed = 0.25f;

        private Vector4 moveValues;

        private LTDescr joystickDesc;

        public override void OnBeginModules()
        {
            base.OnBeginModules();
            moveValues = Vector4.zero;
        }

        public override void OnMoveModules(JetWayMovementModule movement, Vector4 moveValues)
        {
            base.OnMoveModules(movement, moveValues);

            // A stick held at one value sends equal vectors repeatedly; only the first of them
            // starts tweens.
            if (this.moveValues == moveValues)
                return;

            this.moveValues = moveValues;

            UpdateJoystick(moveValues);

            // The lift sign picks which of up or down is pressed and zero releases both; rotation
            // drives right and left the same way below.
            if (moveValues.z > 0f)
            { 
                PushButton(upBtn, 1f);
                PushButton(downBtn, -1f);
            }
            else if (moveValues.z < 0)
            {
                PushButton(upBtn, -1f);
                PushButton(downBtn, 1f);
            }
            else
            {
                PushButton(upBtn, -1f);
                PushButton(downBtn, -1f);
            }

            if (moveValues.w > 0)
            {
                PushButton(rightBtn, 1f);
                PushButton(leftBtn, -1f);
            }
            else if (moveValues.w < 0)
            {
                PushButton(rightBtn, -1f);
                PushButton(leftBtn, 1f);
            }
            else
            {
                PushButton(rightBtn, -1f);
                PushButton(leftBtn, -1f);
            }
        }

        private void PushButton(GameObject button, float direction)
        {
            // Any running tween on the button is cancelled first so a press and a release never
            // run together.
            if (LeanTween.isTweening(button))
                LeanTween.cancel(button);
            // A press sinks the button by pushValue on local z; a release returns it to 0.
            LeanTween.moveLocalZ(button, direction > 0 ? -pushValue : 0f, pushSpeed);
        }

        /// <summary>
        /// Takes the Vector4 as a Vector3, so w (rotation) is dropped and rotation alone leaves the
        /// joystick upright.
        /// </summary>
        private void UpdateJoystick(Vector3 moveValues)
        {
            Vector3 joyAngle = Vector3.zero;
            if (moveValues != Vector3.zero)
            {
                // Maps −1..1 onto 0..1, so x 1 tilts z to −maxJoystickAngle and x 0.5 to −12.5 at
                // the default 25; y maps the opposite way onto the x angle.
                joyAngle.z = Mathf.Lerp(maxJoystickAngle, -maxJoystickAngle, (moveValues.x + 1) / 2);
                joyAngle.x = Mathf.Lerp(-maxJoystickAngle, maxJoystickAngle, (moveValues.y + 1) / 2);
            }
            else
                joyAngle = Vector3.zero;

            // The previous descriptor is reset and dropped before a new rotation toward the latest
            // angle starts.
            if (joystickDesc != null)
            {
                joystickDesc.reset();
                joystickDesc = null;
            }

            joystickDesc = LeanTween.rotateLocal(joystick.gameObject, joyAngle, moveSpeed).setOnComplete(() => joystickDesc = null);
        }
    }
}
