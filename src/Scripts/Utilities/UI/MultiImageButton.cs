using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A button whose state colours go to every graphic of its MultiImageTargetGraphics instead of one.
/// </summary>
[RequireComponent(typeof(MultiImageTargetGraphics))]
public class MultiImageButton : Button
{
    public void DoInstantStateTransitionToDisable()
    {
        foreach (Graphic graphic in GetComponent<MultiImageTargetGraphics>().GetTargetImages)
        {
            graphic.color = colors.disabledColor * colors.colorMultiplier;
        }
    }
}
