// StarterAssets' input holder as the game uses it: the player's move/look/jump/sprint input, with the game's
// switches that block look, movement or all of it, and the mouse sensitivity from the settings.
using UnityEngine;
using UnityEngine.InputSystem;

namespace StarterAssets
{
    public class StarterAssetsInputs : MonoBehaviour
    {
        [Header("Character Input Values")]
        public Vector2 move;
        public Vector2 look;
        public bool jump;
        public bool sprint;

        [Header("Mouse Cursor Settings")]
        public bool cursorLocked = true;
        public bool cursorInputForLook = true;

        public bool blockingLook;
        public bool blockAll;
        public bool blockMovement;

        private float mouseSensitivity = 1f;

        public bool CursorLocked
        {
            get { return cursorLocked; }
            set { cursorLocked = value; }
        }

        public Vector2 Move => blockAll || blockMovement ? Vector2.zero : move;
        public Vector2 Look => blockAll || blockingLook || !cursorInputForLook ? Vector2.zero : look * mouseSensitivity;
        public bool Jump => !blockAll && !blockMovement && jump;
        public bool Sprint => !blockAll && !blockMovement && sprint;

        private void Awake()
        {
            UpdateMouseSensitivity();
        }

        // the player's PlayerInput sends its actions' values here (its "Send Messages" behaviour)
        public void OnMove(InputValue value) { MoveInput(value.Get<Vector2>()); }
        public void OnLook(InputValue value) { LookInput(value.Get<Vector2>()); }
        public void OnJump(InputValue value) { JumpInput(value.isPressed); }
        public void OnSprint(InputValue value) { SprintInput(value.isPressed); }

        public void MoveInput(Vector2 newMoveDirection) { move = newMoveDirection; }
        public void LookInput(Vector2 newLookDirection) { look = newLookDirection; }
        public void JumpInput(bool newJumpState) { jump = newJumpState; }
        public void SprintInput(bool newSprintState) { sprint = newSprintState; }

        public void UpdateMouseSensitivity()
        {
            mouseSensitivity = PlayerPrefs.GetFloat("SETTINGS_MOUSE_SENSITIVITY", 50f) * 2f / 100f;
        }
    }
}
