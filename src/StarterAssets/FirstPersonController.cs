// StarterAssets' first-person controller as the game extended it: walks, sprints and crouches from
// StarterAssetsInputs, turns the body (yaw) and the camera target (pitch), holds the look still while any Blocking
// holds, keeps the player within the rope's length while carrying a rope, turns to look at a target over a time,
// jumps when jump is pressed on the ground (while crouching it asks the game, the jump action, to stand up instead), is
// grounded while the ground layers lie under its feet, and falls onto them.
using System;
using System.Collections;
using System.Collections.Generic;
using JalroRen;
using UnityEngine;

namespace StarterAssets
{
    public class FirstPersonController : MonoBehaviour
    {
        [Header("Player")]
        [SerializeField] private float moveSpeed = 4f;
        [SerializeField] private float sprintSpeed = 6f;
        [SerializeField] private float crouchSpeed = 2f;
        [SerializeField] private float rotationSpeed = 1f;
        /// <summary>
        /// Turned into a launch speed of sqrt(2 * h * g): with 1.2 and gravity 9.81 that is about
        /// 4.85 per second.
        /// </summary>
        [SerializeField] private float jumpHeight = 1.2f;

        [Header("Player Grounded")]
        public bool Grounded = true;
        /// <summary>
        /// The grounded sphere's centre sits this far below the pivot; Grounded does not affect the
        /// falling done by the raycast.
        /// </summary>
        [SerializeField] private float groundedOffset = -0.14f;
        [SerializeField] private float groundedRadius = 0.5f;
        [SerializeField] private LayerMask groundLayers;
        /// <summary>
        /// The ground ray starts this far above the new position, so ground up to 0.3 above the
        /// feet is found and stepped onto.
        /// </summary>
        [SerializeField] private float stepHeight = 0.3f;

        [Header("Cinemachine")]
        [SerializeField] private Transform cinemachineCameraTarget;
        [SerializeField] private float topClamp = 90f;
        [SerializeField] private float bottomClamp = -90f;

        public bool haveRope;

        public bool IsRunning { get; private set; }
        public bool IsInMovement { get; private set; }
        public float ForwardMovement { get; private set; }
        public float RightMovement { get; private set; }

        private StarterAssetsInputs input;
        /// <summary>
        /// A set, so adding the same Blocking twice needs only one removal to free the look.
        /// </summary>
        private readonly HashSet<Blocking> blockings = new HashSet<Blocking>();
        private bool movementBlocked;
        private bool crouching;
        private bool invertLook;
        /// <summary>
        /// Its return value is ignored.
        /// </summary>
        private Func<bool> jumpAction;
        /// <summary>
        /// Pitch is held here and clamped between bottomClamp and topClamp, instead of being read
        /// back from the camera target.
        /// </summary>
        private float cameraPitch;
        private float verticalVelocity;
        private float maxRopeLength;
        private Vector3 ropeStartPoint;
        private Coroutine lookAtCoroutine;

        private void Start()
        {
            // Fetched once; without it, Update and LateUpdate do nothing.
            input = GetComponent<StarterAssetsInputs>();
        }

        private void Update()
        {
            if (input == null) return;

            Grounded = Physics.OverlapSphere(transform.position + Vector3.up * groundedOffset, groundedRadius, groundLayers, QueryTriggerInteraction.Ignore).Length > 0;

            if (input.Jump)
            {
                // Cleared so that one press acts only once.
                input.jump = false;
                if (crouching) jumpAction?.Invoke();
                else if (Grounded) verticalVelocity = Mathf.Sqrt(2f * jumpHeight * -Physics.gravity.y);
            }

            // A movement block zeroes walking and the movement properties, while jumping and
            // falling still run.
            Vector2 move = movementBlocked ? Vector2.zero : input.Move;
            IsInMovement = move != Vector2.zero;
            IsRunning = IsInMovement && input.Sprint && !crouching;
            ForwardMovement = move.y;
            RightMovement = move.x;

            // Crouching wins over sprinting, and IsRunning is already false while crouching.
            float speed = crouching ? crouchSpeed : IsRunning ? sprintSpeed : moveSpeed;
            Vector3 direction = transform.right * move.x + transform.forward * move.y;
            // Move is used as given, so its length scales the speed.
            Vector3 position = transform.position + direction * speed * Time.deltaTime;
            if (haveRope && Vector3.Distance(position, ropeStartPoint) > maxRopeLength)
            {
                // Example: rope start (0,0,0), length 5 and a new position (6,0,8) at distance 10
                // are pulled back to (3,0,4); height counts in the distance.
                position = ropeStartPoint + (position - ropeStartPoint).normalized * maxRopeLength;
            }
            // the controller's gravity: it falls onto the ground under its feet, and steps onto ground a step above them
            if (Physics.Raycast(position + Vector3.up * stepHeight, Vector3.down, out var ground, Mathf.Infinity, groundLayers, QueryTriggerInteraction.Ignore))
            {
                // Speed builds up with gravity while above the ground or rising, and resets to 0
                // on landing.
                verticalVelocity = position.y > ground.point.y || verticalVelocity > 0f ? verticalVelocity + Physics.gravity.y * Time.deltaTime : 0f;
                // Max keeps the feet on or above the hit point; if the ray hits nothing, the
                // height and vertical speed stay unchanged.
                position.y = Mathf.Max(ground.point.y, position.y + verticalVelocity * Time.deltaTime);
            }
            transform.position = position;
        }

        private void LateUpdate()
        {
            // The look freezes while any Blocking is held or a LookAt turn is running.
            if (input == null || blockings.Count > 0 || lookAtCoroutine != null) return;

            Vector2 look = input.Look;
            // Inversion flips only the pitch; the yaw is unaffected.
            cameraPitch = Mathf.Clamp(cameraPitch + look.y * rotationSpeed * (invertLook ? -1f : 1f), bottomClamp, topClamp);
            if (cinemachineCameraTarget != null) cinemachineCameraTarget.localRotation = Quaternion.Euler(cameraPitch, 0f, 0f);
            // Yaw turns the whole body, while pitch turns only the camera target.
            transform.Rotate(Vector3.up * look.x * rotationSpeed);
        }

        public void SetMouseInversionMode(bool inversionMode) { invertLook = inversionMode; }

        public void SetJumpAction(Func<bool> action) { jumpAction = action; }

        public void SetMovementBlock(bool movementBlock) { movementBlocked = movementBlock; }

        public void AddBlocking(Blocking blocking) { blockings.Add(blocking); }

        public void RemoveBlocking(Blocking blocking) { blockings.Remove(blocking); }

        public LayerMask GetGroundLayers() { return groundLayers; }

        /// <summary>
        /// Here crouching changes only the speed, sprinting and what jump does.
        /// </summary>
        public void SetCrouching(bool crouch) { crouching = crouch; }

        /// <summary>
        /// The rope limit applies only while haveRope is true.
        /// </summary>
        public void SetRopeData(float maxLength, Vector3 startPoint)
        {
            maxRopeLength = maxLength;
            ropeStartPoint = startPoint;
        }

        /// <summary>
        /// Turns the body and the camera towards the target over the time given, then calls the action.
        /// </summary>
        public void LookAt(Transform lookAt, float time, Action action)
        {
            // Stops any earlier turn, whose action then never runs.
            StopMovement();
            lookAtCoroutine = StartCoroutine(LookAtCoroutine(lookAt, time, action));
        }

        /// <summary>
        /// Stops turning towards a LookAt target.
        /// </summary>
        public void StopMovement()
        {
            if (lookAtCoroutine != null) StopCoroutine(lookAtCoroutine);
            lookAtCoroutine = null;
        }

        private IEnumerator LookAtCoroutine(Transform lookAt, float time, Action action)
        {
            Vector3 from = cinemachineCameraTarget != null ? cinemachineCameraTarget.position : transform.position;
            Vector3 toTarget = lookAt.position - from;
            float startYaw = transform.eulerAngles.y, startPitch = cameraPitch;
            // DeltaAngle takes the shorter way round: a start of 350 and a heading of 10 give a
            // target of 370, a 20-degree turn.
            float targetYaw = startYaw + Mathf.DeltaAngle(startYaw, Mathf.Atan2(toTarget.x, toTarget.z) * Mathf.Rad2Deg);
            // A target above the eye gives a negative pitch, since a positive X rotation tilts
            // down; the result is clamped like the mouse look.
            float targetPitch = Mathf.Clamp(-Mathf.Atan2(toTarget.y, new Vector2(toTarget.x, toTarget.z).magnitude) * Mathf.Rad2Deg, bottomClamp, topClamp);

            // If time is 0 or less, the loop is skipped and the view snaps to the target.
            for (float t = 0f; t < time; t += Time.deltaTime)
            {
                SetView(Mathf.Lerp(startYaw, targetYaw, t / time), Mathf.Lerp(startPitch, targetPitch, t / time));
                yield return null;
            }
            SetView(targetYaw, targetPitch);
            // Cleared before the action runs, so the action can start another LookAt and the mouse
            // look resumes.
            lookAtCoroutine = null;
            action?.Invoke();
        }

        private void SetView(float yaw, float pitch)
        {
            Vector3 euler = transform.eulerAngles;
            // Keeps the body's X and Z angles and replaces only the yaw.
            transform.eulerAngles = new Vector3(euler.x, yaw, euler.z);
            cameraPitch = pitch;
            if (cinemachineCameraTarget != null) cinemachineCameraTarget.localRotation = Quaternion.Euler(cameraPitch, 0f, 0f);
        }
    }
}
