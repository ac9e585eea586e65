using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>Scrolls a vertical scroll view so that a chosen item of its content comes into view.</summary>
public static class ScrollViewFocusFunctions
{
    /// <summary>The vertical normalized position (1 = top, 0 = bottom) that puts the item in the middle of the viewport.</summary>
    public static float GetFocusPosition(ScrollRect scrollRect, RectTransform item)
    {
        RectTransform content = scrollRect.content;
        RectTransform viewport = (RectTransform)scrollRect.transform;
        float scrollableHeight = content.rect.height - viewport.rect.height;
        if (scrollableHeight <= 0f)
            return 1f;

        // distance of the item's centre below the top of the content
        float itemDepth = content.rect.yMax - content.InverseTransformPoint(item.position).y;
        float offset = itemDepth - viewport.rect.height / 2f;
        return Mathf.Clamp01(1f - offset / scrollableHeight);
    }

    /// <summary>One step (of this frame) towards the item, speed being the fraction of the way covered per second.</summary>
    public static void FocusOnItemMove(ScrollRect scrollRect, RectTransform item, float speed)
    {
        float target = GetFocusPosition(scrollRect, item);
        scrollRect.verticalNormalizedPosition = Mathf.Lerp(scrollRect.verticalNormalizedPosition, target, Mathf.Clamp01(speed * Time.unscaledDeltaTime));
    }

    /// <summary>Moves to the item in 1/focusSpeed seconds.</summary>
    public static IEnumerator FocusOnItemCoroutine(ScrollRect scrollRect, RectTransform item, float focusSpeed = 1f)
    {
        float start = scrollRect.verticalNormalizedPosition;
        float target = GetFocusPosition(scrollRect, item);
        float progress = 0f;
        while (progress < 1f)
        {
            progress = Mathf.Min(1f, progress + Time.unscaledDeltaTime * focusSpeed);
            scrollRect.verticalNormalizedPosition = Mathf.Lerp(start, target, progress);
            yield return null;
        }
    }

    /// <summary>Scrolls by the mouse wheel: one wheel notch moves by speed of the whole length.</summary>
    public static void MoveToScrollPosition(ScrollRect scrollRect, Vector2 scrollDelta, float speed)
    {
        scrollRect.verticalNormalizedPosition = Mathf.Clamp01(scrollRect.verticalNormalizedPosition + scrollDelta.y * speed);
    }
}
