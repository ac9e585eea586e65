/*
 * Eases a ScrollRect's vertical position toward the menu item that holds the current selection.
 * ScrollToSelected maps that item's sibling index to a normalized target, and Update then moves
 * toward it each frame using unscaled time, so scrolling still works while Time.timeScale is zero.
 * stopScrolling blocks both new targets and movement.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>Scrolls a menu's list so that the element selected with the keyboard or the pad is in view.</summary>
[RequireComponent(typeof(ScrollRect))]
public class ScrollRectAutoScroll : MonoBehaviour
{
    [SerializeField] private float scrollSpeed = 10f;

    private ScrollRect scrollRect;
    private float targetPosition = 1f;
    private bool scrolling;
    private bool stopScrolling;

    private void Awake()
    {
        scrollRect = GetComponent<ScrollRect>();
    }

    private void Update()
    {
        if (!scrolling || stopScrolling)
            return;

        // Each frame covers a fixed fraction of the remaining gap, so the motion slows near the
        // target. Once it is within 0.001, the next line ends the scroll.
        scrollRect.verticalNormalizedPosition = Mathf.Lerp(scrollRect.verticalNormalizedPosition, targetPosition, scrollSpeed * Time.unscaledDeltaTime);
        if (Mathf.Abs(scrollRect.verticalNormalizedPosition - targetPosition) < 0.001f)
            scrolling = false;
    }

    public void ScrollToSelected(bool quickScroll)
    {
        GameObject selected = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
        if (stopScrolling || selected == null || scrollRect == null || scrollRect.content == null || !selected.transform.IsChildOf(scrollRect.content))
            return;

        Transform item = selected.transform;
        // The position comes from a sibling index, so this walks up from the selected object to
        // the content's direct child that contains it.
        while (item.parent != scrollRect.content)
            item = item.parent;

        int count = scrollRect.content.childCount;
        // The first child maps to 1 (top) and the last to 0 (bottom). For example, with 5
        // children, index 1 gives 1 - 1/4 = 0.75.
        targetPosition = count > 1 ? 1f - (float)item.GetSiblingIndex() / (count - 1) : 1f;

        if (quickScroll)
        {
            // A quick scroll jumps straight to the target and cancels any easing already running.
            scrollRect.verticalNormalizedPosition = targetPosition;
            scrolling = false;
        }
        else
        {
            scrolling = true;
        }
    }

    /// <summary>Holds the list still (e.g. while a confirmation panel over it takes the selection).</summary>
    public void SetStopScrolling(bool value)
    {
        stopScrolling = value;
    }
}
