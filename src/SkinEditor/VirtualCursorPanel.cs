/*
 * A gamepad-driven virtual cursor for a panel. ShowPanel activates the panel, registers the click
 * action and decides from the control scheme whether the virtual cursor replaces the hardware
 * cursor. While it is in use, Update moves and clamps the cursor each frame and raycasts from the
 * camera through it, so the interactable under the cursor is highlighted and a click interacts
 * with it. ClosePanel hides the panel and unregisters the click.
 */
using JalroRen.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using JalroRen.Player;
using FMODUnity;

public class VirtualCursorPanel : MonoBehaviour
{
    [SerializeField] private RectTransform cursor;
    [SerializeField] private RectTransform panel;
    [SerializeField] private LayerMask layerMask;

    [SerializeField] private float moveSpeed = 1f;
    [SerializeField] private float rayDistance = 2f;

    private Interactable interactable;

    /// <summary>
    /// When true, Update moves the virtual cursor and raycasts each frame. When false, the hardware
    /// cursor is shown instead.
    /// </summary>
    private bool joystickInUse = false;

    public void SetIsJoystickInUse(bool value)
    {
        // Does nothing while the panel is inactive or when the value is unchanged.
        if (!gameObject.activeSelf || joystickInUse == value)
            return;

        joystickInUse = value;
        if (joystickInUse)
        {
            Cursor.visible = false;
            cursor.gameObject.SetActive(true);
        }
        else
        {
            Cursor.visible = true;
            cursor.gameObject.SetActive(false);
        }
    }

    private void Update()
    {
        if (!joystickInUse)
            return;

        CursorMovement(InputManager.GetInstance().ReadActionValue(Enums.Input.VirtualCursorMove));
        Raycast();
    }

    public void ShowPanel(string currentControlScheme)
    {
        // Activated first because SetIsJoystickInUse does nothing on an inactive object.
        gameObject.SetActive(true);
        // Pairs with RemovePerformed in ClosePanel.
        InputManager.GetInstance().AddPerformed(Enums.Input.VirtualCursorClick, CursorClick);
        cursor.localPosition = Vector2.zero;

        // Any scheme name other than "KeyboardMouse" is treated as a joystick.
        if (currentControlScheme == "KeyboardMouse")
        {
            SetIsJoystickInUse(false);
        }
        else
        {
            SetIsJoystickInUse(true);
        }
    }

    public void ClosePanel()
    {
        gameObject.SetActive(false);
        InputManager.GetInstance().RemovePerformed(Enums.Input.VirtualCursorClick, CursorClick);
    }

    private void CursorMovement(Vector2 value)
    {
        Vector3 moveDir = new Vector3(value.x, value.y, 0f);
        // Movement is per frame and not scaled by deltaTime. For example, input (1, 0) with
        // moveSpeed 1 moves one unit each frame.
        cursor.localPosition += moveDir * moveSpeed;

        // Keeps the cursor inside the panel rectangle around the local origin. For example, a
        // 1920x1080 panel limits x to -960..960 and y to -540..540.
        Vector2 pos = new Vector2(Mathf.Clamp(cursor.localPosition.x, -panel.rect.width / 2f, panel.rect.width / 2f), Mathf.Clamp(cursor.localPosition.y, -panel.rect.height / 2f, panel.rect.height / 2f));
        cursor.localPosition = pos;
    }

    /// <summary>
    /// Divides by the CanvasScaler factor blended between the width and height ratios. At 3840x2160
    /// against a 1920x1080 reference, both ratios are 2, so (200, 100) becomes (100, 50).
    /// </summary>
    private Vector2 UnscalePosition(Vector2 vec)
    {
        CanvasScaler canvasScaler = panel.GetComponent<CanvasScaler>();
        Vector2 refRes = canvasScaler.referenceResolution;
        Vector2 res = new Vector2(Screen.width, Screen.height);

        float scaleWidth = res.x / refRes.x;
        float scaleHeight = res.y / refRes.y;

        float result = Mathf.Lerp(scaleHeight, scaleWidth, canvasScaler.matchWidthOrHeight);

        return vec / result;
    }

    private void Raycast()
    {
        // Uses the cursor's position as a screen point, limited to rayDistance and layerMask.
        RaycastHit[] hits = Physics.RaycastAll(Camera.main.ScreenPointToRay(new Vector3(cursor.position.x, cursor.position.y, 0.001f)), rayDistance, layerMask);

        // With no hits, any highlighted interactable is reset and cleared.
        if(hits.Length == 0)
        {
            if(interactable != null)
            {
                interactable.ResetInteract(PlayerManager.GetInstance().GetCharacter());
                interactable = null;
            }
            
            return;
        }

        // RaycastAll returns hits in no fixed order. The first hit with an Interactable wins, and
        // a hit without one that comes before it resets the current highlight.
        foreach (RaycastHit hit in hits)
        {
            if (hit.transform.TryGetComponent(out Interactable inter))
            {
                interactable = inter;
                inter.ShowInteract(PlayerManager.GetInstance().GetCharacter());
                break;
            }
            else if (interactable != null)
            {
                interactable.ResetInteract(PlayerManager.GetInstance().GetCharacter());
                interactable = null;
            }
        }
    }

    private void CursorClick(InputAction.CallbackContext context)
    {
        // Does nothing unless the raycast has found an interactable.
        interactable?.InteractInternal(PlayerManager.GetInstance().GetCharacter(), Enums.Interaction.Click, new Interactable.ForceInteractionData());
    }
}
