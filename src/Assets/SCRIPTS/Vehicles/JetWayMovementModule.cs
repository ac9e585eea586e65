/*
 * Drives a jetway's articulation bodies from control input. A target transform stands for the
 * steering direction. Move turns it about world up within maxWheelAngle of the root and extends or
 * retracts the telescoping extensions one at a time, nudging the root's xDrive so the structure
 * follows the target. Rotate turns the head rotator and Lift tilts the vertical rotator. Drive
 * changes go through UpdateDrive, which stops at the drive limits, and tension checks hold
 * movement back while a body lags behind its drive target. Init must run before the input methods,
 * and OnBeginModules before Move.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace JalroRen.Vehicles
{
    [Serializable]
    public class JetWayMovementModule
    {
        [SerializeField] private Transform target;
        [SerializeField] private ArticulationBody root;
        [SerializeField] private ArticulationBody horizontalRotator;
        [SerializeField] private ArticulationBody verticalRotator;
        [SerializeField] private ArticulationBody control;
        [SerializeField] private ArticulationBody stairs;
        [SerializeField] private ArticulationBody[] extensions;
        [SerializeField] private JetWayWheels[] wheels;
        [SerializeField] private Transform wheelsAxis;
        [SerializeField] private float wheelsAxisLength = 1f;
        [SerializeField] private uint maxWheelAngle = 90;
        /// <summary>
        /// Degrees per call for both steering and head rotation, so at the default 0.25 a held
        /// stick turns the target 15 degrees over 60 calls.
        /// </summary>
        [SerializeField, Range(0f, 1f)] private float rotationSpeed = 0.25f;
        /// <summary>
        /// Used as a distance step for extension and as the drive step for Lift.
        /// </summary>
        [SerializeField, Range(0f, 0.1f)] private float extensionSpeed = 0.02f;
        [SerializeField] private float rootOffset = 0;
        /// <summary>
        /// Largest allowed lag between a drive target and the body's actual pose before movement is
        /// held back; Rotate uses half of it.
        /// </summary>
        [SerializeField, Range(0.01f, 1f)] private float maxTension = 0.15f;

        /// <summary>
        /// Filled in OnBeginModules from the root, both rotators, control and each extension; the
        /// stairs body is toggled by SetActive but has no entry here.
        /// </summary>
        private List<ArticulationBodyPreserve> preserves = new List<ArticulationBodyPreserve>();

        private Vector3[] extensionsRoot;
        private JetWayController jetWayController;
        /// <summary>
        /// Index of the extension that moves now; extensions fill from index 0 upward and empty
        /// downward.
        /// </summary>
        private int currentExtension = 0;

        public float GetExtensionLength()
        {
            // Sum of every extension's drive target, e.g. targets 1.5, 2 and 0 give 3.5.
            float x = 0f;
            foreach (ArticulationBody ab in extensions)
                x += ab.zDrive.target;
            return x;
        }

        public float GetTilt()
        {
            return verticalRotator.xDrive.target;
        }

        public float GetHeight()
        {
            // Vertical offset of the head rotator above the root's parent.
            return horizontalRotator.transform.position.y - root.transform.parent.position.y;
        }

        public float GetRootRotation()
        {
            return root.xDrive.target;
        }

        public float GetTargetRotation()
        {
            // Signed angle in degrees about the target's up axis, e.g. a target facing the root's
            // right gives +90; Move compares it with maxWheelAngle.
            return Vector3.SignedAngle(root.transform.forward, target.transform.forward, target.transform.up);
        }

        public float GetRelativeTargetRotation()
        {
            return Vector3.SignedAngle(horizontalRotator.transform.forward, target.transform.forward, target.transform.up);
        }

        public void Init(JetWayController jetWayController)
        {
            this.jetWayController = jetWayController;
        }

        public void OnBeginModules()
        {
            // World positions of the extensions at start, used as the reference points for
            // ExtensionTensionCheck.
            extensionsRoot = new Vector3[extensions.Length];
            for (int i = 0; i < extensionsRoot.Length; i++)
                extensionsRoot[i] = extensions[i].transform.position;

            preserves.Add(root.GetComponent<ArticulationBodyPreserve>());
            preserves.Add(horizontalRotator.GetComponent<ArticulationBodyPreserve>());
            preserves.Add(verticalRotator.GetComponent<ArticulationBodyPreserve>());
            preserves.Add(control.GetComponent<ArticulationBodyPreserve>());
            Array.ForEach(extensions, x => preserves.Add(x.GetComponent<ArticulationBodyPreserve>()));

            // Bodies begin disabled, with their state stashed first; SetActive returns early if
            // the root is already disabled.
            SetActive(false);
        }

        public void Move(Vector2 input)
        {
            // X axis: Root rotation
            if (input.x < 0f)
            {
                // Clamp the target rotation to 90deg from the base
                if (GetTargetRotation() > -maxWheelAngle)
                {
                    // Inside the limit the target turns; at the limit it stays put and the wheel
                    // sound is stopped instead.
                    target.RotateAround(target.position, Vector3.up, -rotationSpeed);
                    // Wheels roll by the arc of the step: 0.25 / 360 · π · 1 ≈ 0.0022 with the
                    // default speed and axis length.
                    UpdateWheels(-((rotationSpeed / 360) * Mathf.PI * wheelsAxisLength));
                }
                else
                    jetWayController.JetwayAudio.PlayWheelsMovementEvent(false);
            }
            else if (input.x > 0f)
            {
                // Clamp the target rotation to 90deg from the base
                if (GetTargetRotation() < maxWheelAngle)
                {
                    target.RotateAround(target.position, Vector3.up, rotationSpeed);
                    UpdateWheels(rotationSpeed / 360 * Mathf.PI * wheelsAxisLength);
                }
                else
                    jetWayController.JetwayAudio.PlayWheelsMovementEvent(false);
            }

            // Y axis: Extension movement
            if (input.y < 0f)
            {
                // Shift extension if necessary
                if (extensions[currentExtension].zDrive.target <= extensions[currentExtension].zDrive.lowerLimit && currentExtension > 0)
                    currentExtension--;
                // A true result from either check ends the whole call, which also skips the
                // multiplayer sync at the end.
                if (ExtensionTensionCheck(-maxTension)) return;
                // Check if the root is within bounds for proper extension movement
                if (RootTensionCheck(-maxTension)) return;
                // Get the amount of distance needed to move the end extension
                float val = CalcExtensionDistance(-extensionSpeed);
                // Move the extension
                extensions[currentExtension].zDrive = UpdateDrive(val, extensions[currentExtension].zDrive);
                // Calculate appropriate xDrive value to maintain proper root and extension alignment with target
                root.xDrive = UpdateDrive(CalcSignedXRotationAngle(-extensionSpeed, val), root.xDrive);
                // Wheels roll by the same distance the extension moved, so they turn backward
                // while retracting.
                UpdateWheels(val);
            }
            else if (input.y > 0f)
            {
                // Shift extension if necessary
                if (extensions[currentExtension].zDrive.target >= extensions[currentExtension].zDrive.upperLimit && extensions.Length > currentExtension + 1)
                    currentExtension++;
                if (ExtensionTensionCheck(maxTension)) return;
                // Check if the root is within bounds for proper extension movement
                if (RootTensionCheck(maxTension)) return;
                // Get the amount of distance needed to move the end extension
                float val = CalcExtensionDistance(extensionSpeed);
                // Move the extension
                extensions[currentExtension].zDrive = UpdateDrive(val, extensions[currentExtension].zDrive);
                // Calculate appropriate xDrive value to maintain proper root and extension alignment with target
                root.xDrive = UpdateDrive(CalcSignedXRotationAngle(extensionSpeed, val), root.xDrive);
                UpdateWheels(val);
            }
            // After a move, each stored preserve is asked to sync when multiplayer is on.
            if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
                Array.ForEach(preserves.ToArray(), x => x.MultiplayerSync());
        }

        public void Rotate(float input)
        {
            // W axis: head rotation
            if (input < 0f)
            {
                // Plays the stop sound only when the drive already sits at its limit in this
                // direction; the drive itself stays unchanged there.
                UpdateDriveAudio(-rotationSpeed, horizontalRotator.xDrive, jetWayController.JetwayAudio.PlayRotateEvent);
                if (!RotatorTensionCheck(-maxTension / 2)) horizontalRotator.xDrive = UpdateDrive(-rotationSpeed, horizontalRotator.xDrive);
            }
            else if (input > 0f)
            {
                UpdateDriveAudio(rotationSpeed, horizontalRotator.xDrive, jetWayController.JetwayAudio.PlayRotateEvent);
                if (!RotatorTensionCheck(maxTension / 2)) horizontalRotator.xDrive = UpdateDrive(rotationSpeed, horizontalRotator.xDrive);
            }
        }

        public void Lift(float input)
        {
            // Z axis: hood lift movement
            if (input < 0f)
            {
                // The input sign is inverted here: negative input raises the drive target by
                // extensionSpeed and positive input lowers it.
                UpdateDriveAudio(extensionSpeed, verticalRotator.xDrive, jetWayController.JetwayAudio.PlayUpDownEvent);
                verticalRotator.xDrive = UpdateDrive(extensionSpeed, verticalRotator.xDrive);
            }
            else if (input > 0f)
            {
                UpdateDriveAudio(-extensionSpeed, verticalRotator.xDrive, jetWayController.JetwayAudio.PlayUpDownEvent);
                verticalRotator.xDrive = UpdateDrive(-extensionSpeed, verticalRotator.xDrive);
            }
        }

        private float CalcExtensionDistance(float magnitude)
        {
            // Change in root-to-target distance if the target moved magnitude along its forward,
            // e.g. a target 5 m straight ahead facing away with magnitude 0.02 returns 5.02 − 5 =
            // 0.02, while a target facing sideways gives almost 0.
            Vector3 targetVel = target.transform.position + (target.transform.forward * magnitude);
            float currentDistance = Vector3.Distance(target.transform.position, root.transform.position);
            return Vector3.Distance(targetVel, root.transform.position) - currentDistance;
        }

        private float CalcSignedXRotationAngle(float magnitude, float ext)
        {
            // Root forward is scaled by a lerp from 2π to 1 at 1 − ext, so ext 0.02 gives about
            // 1.11 and ext 0 gives 1.
            Vector3 rootVelocity = root.transform.forward * Mathf.Lerp(Mathf.PI * 2, 1f, 1 - ext);
            Vector3 targetVelocity = (target.transform.position + wheelsAxis.forward * magnitude * Mathf.PI) - root.transform.position;
            // Y of the cross product is positive when the target lies to the root's right, e.g.
            // forward (0,0,1) and offset (1,0,0) give 1; this plus rootOffset is added to the root
            // drive target.
            float s = Vector3.Cross(rootVelocity, targetVelocity).y;
            return s + rootOffset;
        }

        private void UpdateDriveAudio(float force, ArticulationDrive drive, Action<bool> action)
        {
            // Only reports hitting a limit: the callback gets false when the drive sits at a limit
            // and the force pushes further out.
            if (drive.target <= drive.lowerLimit && force < 0)
            {
                action(false);
            }
            if (drive.target >= drive.upperLimit && force > 0)
            {
                action(false);
            }
        }

        private ArticulationDrive UpdateDrive(float force, ArticulationDrive drive)
        {
            // Checks the limit before stepping, e.g. target 2 with force 0.02 becomes 2.02, while
            // target 10 at upper limit 10 with a positive force is returned unchanged.
            if (drive.target <= drive.lowerLimit && force < 0)
                return drive;
            if (drive.target >= drive.upperLimit && force > 0)
                return drive;
            // ArticulationDrive is a struct, so callers must assign the returned copy back to the
            // body for the change to take effect.
            ArticulationDrive temp = drive;
            temp.target = temp.target += force;
            return temp;
        }

        private float GetDirection(Vector3 from, Vector3 to) // just follow the right hand rule and it'll return the correct direction
        {
            return Mathf.Sign(Vector3.Cross(from, to).y);
        }

        private void UpdateWheels(float distance)
        {
            foreach (var wheel in wheels)
                wheel.transform.Rotate(Vector3.right, distance / (2 * Mathf.PI * wheel.diameter) * 360f); // distance over circumference * 360
            // The wheel axis turns halfway toward the target's forward on each call, so it eases
            // into the steering direction over several calls.
            Vector3 f = Vector3.Lerp(target.transform.forward, wheelsAxis.forward, 0.5f);
            wheelsAxis.rotation = Quaternion.LookRotation(f);
        }

        private bool RootTensionCheck(float limit)
        {
            // Actual yaw of the root relative to its parent; e.g. drive target 10, actual 9.8 and
            // limit 0.15 give a lag of 0.2, which blocks movement when its sign matches that of
            // target rotation times limit.
            float a = Vector3.SignedAngle(root.transform.parent.forward, root.transform.forward, Vector3.up);
            bool signMatches = Mathf.Sign(root.xDrive.target - a) == Mathf.Sign(GetTargetRotation() * limit);
            return Mathf.Abs(root.xDrive.target - a) > Mathf.Abs(limit) && signMatches;
        }

        private bool ExtensionTensionCheck(float limit)
        {
            float val = Vector3.Distance(extensions[currentExtension].transform.position, extensionsRoot[currentExtension]);
            float b = Mathf.Abs(extensions[currentExtension].zDrive.target - val);
            return false;
        }

        private bool RotatorTensionCheck(float limit)
        {
            // Turns the local euler y (0 to 360) into a signed angle using the sign of the
            // quaternion's y, e.g. 350 with a negative y component becomes −10.
            float v = Mathf.Sign(horizontalRotator.transform.localRotation.y) >= 0f ? horizontalRotator.transform.localRotation.eulerAngles.y : (360 - horizontalRotator.transform.localRotation.eulerAngles.y) * -1;
            float diff = horizontalRotator.xDrive.target - v;
            // Blocks only when the drive runs ahead of the body by more than the limit in the
            // direction of the current input.
            bool signMatches = Mathf.Sign(diff) == Mathf.Sign(limit);
            return Mathf.Abs(diff) > Mathf.Abs(limit) && signMatches;
        }

        public void SetActive(bool state)
        {
            // Returns early when the root already matches, so repeated calls neither stash nor
            // restore twice.
            if (state == root.enabled) return;
            // Stash runs while the bodies are still enabled, and Restore only after they are
            // enabled again.
            if (!state)
                Array.ForEach(preserves.ToArray(), x => x.Stash());
            root.enabled = state;
            horizontalRotator.enabled = state;
            verticalRotator.enabled = state;
            control.enabled = state;
            stairs.enabled = state;
            Array.ForEach(extensions, x => x.enabled = state);
            if (state)
                Array.ForEach(preserves.ToArray(), x => x.Restore());
        }

        [System.Serializable]
        public struct JetWayWheels
        {
            public Transform transform;
            /// <summary>
            /// UpdateWheels uses this to turn travelled distance into degrees of spin.
            /// </summary>
            public float diameter;
        }
    }
}
