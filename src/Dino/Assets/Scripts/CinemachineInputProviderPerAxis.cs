using Cinemachine;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Users;

namespace PlayerController
{
    /// <summary>
    /// An input axis controller for CinemachineCameras, which works with the new Input System.
    /// Add this to the same GameObject as your CinemachineCamera,
    /// and specify which axes on the virtual camera you want controlled by the
    /// Input system actions.
    /// </summary>
    [RequireComponent(typeof(CinemachineFreeLook))]
    public class CinemachineInputProviderPerAxis : CinemachineExtension
    {
        /// <summary>Vector action for X movement</summary>
        [Tooltip("Vector action for X movement")]
        public InputActionReference XAxis;
        /// <summary>Vector action for Y movement</summary>
        [Tooltip("Vector action for Y movement")]
        public InputActionReference YAxis;

        /// <summary>When to apply the adjustment</summary>
        [Tooltip("When to apply the adjustment")]
        public CinemachineCore.Stage m_ApplyAfter = CinemachineCore.Stage.Aim;

        /// <summary>
        /// Scales horizontal input only; vertical input passes through unscaled.
        /// </summary>
        public float XAxisMultiplier = 0.5f;

        /// <summary>Leave this at -1 for single-player games.
        /// For multi-player games, set this to be the player index, and the actions will be
        /// read from that player's controls</summary>
        [Tooltip("Leave this at -1 for single-player games.  For multi-player games, set this to be the player index, and the actions will be read from that player's controls")]
        public int PlayerIndex = -1;

        /// <summary>If set, Input Actions will be auto-enabled at start</summary>
        [Tooltip("If set, Input Actions will be auto-enabled at start")]
        public bool AutoEnableInputs = true;

        CinemachineFreeLook cam;

        private bool inputBlocked = false;

        /// <summary>
        /// While blocked, every lookup resolves to null, so both axes read 0.
        /// </summary>
        public void SetInputBlocked(bool value)
        {
            inputBlocked = value;
        }

        protected override void OnEnable()
        {
            cam = GetComponent<CinemachineFreeLook>();
        }

        /// <summary>
        /// Update the axes.
        /// </summary>
        protected override void PostPipelineStageCallback(
            CinemachineVirtualCameraBase vcam,
            CinemachineCore.Stage stage, ref CameraState state, float deltaTime)
        {
            if (stage == m_ApplyAfter)
            {
                // The input values are overwritten on every callback at this stage.
                cam.m_XAxis.m_InputAxisValue = GetAxisValue(0) * XAxisMultiplier;
                cam.m_YAxis.m_InputAxisValue = GetAxisValue(1);
            }
        }

        /// <param name="axis">Index of the axis to look up</param>
        /// <returns>Cinemachine player input for the specified axis</returns>
        public virtual float GetAxisValue(int axis)
        {
            if (enabled)
            {
                InputAction xAction = ResolveForPlayer(axis, XAxis);
                InputAction yAction = ResolveForPlayer(axis, YAxis);
                // Both references must resolve even though each axis reads only one of them. If
                // either is missing or input is blocked, both axes read 0.
                if (xAction != null && yAction != null)
                {
                    // Axis 0 reads x from XAxis and axis 1 reads y from YAxis. Any other index
                    // returns 0.
                    switch (axis)
                    {
                        case 0: return xAction.ReadValue<Vector2>().x;
                        case 1: return yAction.ReadValue<Vector2>().y;
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Get all the actions for the selected player index
        /// </summary>
        protected InputAction ResolveForPlayer(int axis, InputActionReference actionRef)
        {
            if (inputBlocked)
            {
                return null;
            }

            if (axis >= 0 && axis < NUM_AXES)
            {
                if (actionRef == null || actionRef.action == null)
                {
                    return null;
                }

                // The cache is rebuilt lazily after OnDisable clears it. Actions are therefore
                // looked up and auto-enabled again on re-enable.
                if (m_cachedActions == null || m_cachedActions.Length != NUM_AXES)
                {
                    m_cachedActions = new InputAction[NUM_AXES];
                }
                // Did the action change since last time?  If so, flush the cache
                if (m_cachedActions[axis] != null
                    && actionRef.action.id != m_cachedActions[axis].id)
                {
                    m_cachedActions[axis] = null;
                }

                // Is the cache empty?  Populate it
                if (m_cachedActions[axis] == null)
                {
                    m_cachedActions[axis] = actionRef.action;
                    if (PlayerIndex != -1)
                    {
                        // PlayerIndex must be a valid index into InputUser.all. First throws if
                        // that player's actions lack this id.
                        m_cachedActions[axis] = InputUser.all[PlayerIndex].actions.First(x => x.id == actionRef.action.id);
                    }
                    if (AutoEnableInputs && actionRef != null && actionRef.action != null)
                    {
                        // This enables the referenced action, not the per-player copy; the step
                        // below then mirrors its state onto the copy.
                        actionRef.action.Enable();
                    }
                }

                // Make sure the action's enabledness reflects the state of the action ref
                // (the user may have enabled/disabled it since last time)
                if (m_cachedActions[axis] != null
                    && m_cachedActions[axis].enabled != actionRef.action.enabled)
                {
                    if (actionRef.action.enabled)
                        m_cachedActions[axis].Enable();
                    else
                        m_cachedActions[axis].Disable();
                }
                return m_cachedActions[axis];
            }
            return null;
        }

        /// <summary>Disable the cache when behaviour disabled</summary>
        protected virtual void OnDisable()
        {
            m_cachedActions = null;
        }
        /// <summary>
        /// Sized for three axes, although only indices 0 and 1 are read.
        /// </summary>
        private const int NUM_AXES = 3;
        InputAction[] m_cachedActions;
    }
}
