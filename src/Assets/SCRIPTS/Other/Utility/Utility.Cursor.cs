/*
 * Checks whether the mouse pointer lies over a UI rect, passing no camera.
 */
using UnityEngine;

public static partial class Utility
{
    public static bool IsCursorInsideRectViewport(RectTransform rectTransform)
    {
        return RectTransformUtility.RectangleContainsScreenPoint(rectTransform, Input.mousePosition);
    }
}
