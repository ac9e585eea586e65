/*
 * Keeps a dropdown's scroll view following the selected item and adds mouse-wheel scrolling. Each
 * frame, unless focus is blocked, the view moves toward the stored selected object. Dragging the
 * scrollbar or turning the wheel blocks that, and SetSelectedObject stores the current selection
 * and unblocks it. The wheel subscription is counted through EnableScroll and DisableScroll, which
 * outside callers can also use.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class DropdownListScroll : MonoBehaviour
{
    [SerializeField] GameObject selectedOnStart;
    [SerializeField] ScrollbarExtension scrollbar;

    ScrollRect scrollRect;
    GameObject selectedObject;

    bool blockFocus = false;
    /// <summary>
    /// Balance of EnableScroll over DisableScroll calls. DisableScroll unsubscribes the wheel
    /// handler only once this falls to zero or below.
    /// </summary>
    int turnOff = 0;

    public void SetBlockFocus(bool blockFocus)
    {
        this.blockFocus = blockFocus;
    }

    private void Awake()
    {
        scrollRect = GetComponent<ScrollRect>();

        scrollbar.SetOnBeginDrag(ScrollbarOnBeginDrag);
        scrollbar.SetOnEndDrag(ScrollbarOnEndDrag);
    }

    private void OnEnable()
    {
        EnableScroll();

        if (EventSystem.current.currentSelectedGameObject == null)
        {
            // The start item is chosen only when nothing is selected, so an existing selection is
            // kept. The stored focus target is still reset to the start item.
            EventSystem.current.SetSelectedGameObject(selectedOnStart);
        }

        selectedObject = selectedOnStart;
    }

    private void OnDisable()
    {
        DisableScroll();
    }

    public void Update()
    {
        if (!blockFocus)
        {
            UpdateScrollRect();
        }
    }

    public void EnableScroll()
    {
        turnOff++;
        if (turnOff > 0)
        {
            InputManager.GetInstance().AddPerformed(Enums.Input.UiScrollWheel, Scrolling);
        }
    }

    public void DisableScroll()
    {
        turnOff--;
        if (turnOff <= 0)
        {
            InputManager.GetInstance().RemovePerformed(Enums.Input.UiScrollWheel, Scrolling);
        }
    }

    public void UpdateScrollRect()
    {
        if (selectedObject != null)
        {
            // Update calls this every frame, so the view keeps being pulled toward the item until
            // something blocks focus.
            ScrollViewFocusFunctions.FocusOnItemMove(scrollRect, selectedObject.GetComponent<RectTransform>(), 5f);
        }
    }

    private void ScrollbarOnBeginDrag()
    {
        blockFocus = true;
    }

    private void ScrollbarOnEndDrag()
    {
        // After a drag, the scrollbar's navigation points to the stored selected object.
        // blockFocus stays set until SetSelectedObject runs.
        scrollbar.SetAllNavigation(selectedObject.GetComponent<UnityEngine.UI.Selectable>());
    }

    private void Scrolling(InputAction.CallbackContext context)
    {
        Vector2 value = context.ReadValue<Vector2>();

        if(value != Vector2.zero)
        {
            // Example: a wheel delta y of 120 moves the normalized position by 0.12, clamped to
            // 0..1. Any non-zero input stops the auto-focus.
            scrollRect.verticalNormalizedPosition = Math.Clamp(scrollRect.verticalNormalizedPosition + value.y / 1000, 0, 1);
            blockFocus = true;
        }
    }

    public void SetSelectedObject()
    {
        selectedObject = EventSystem.current.currentSelectedGameObject;
        blockFocus = false;
    }
}
