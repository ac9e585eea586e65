/*
 * A Toggle that recolours its TextMeshPro label with onSelectedText when selected and
 * onDeselectedText when deselected, after the base Toggle handles the event.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using TMPro;

public class InverseColorButton : Toggle
{
    public TextMeshProUGUI text;
    public Color onSelectedText;
    public Color onDeselectedText;
    public override void OnSelect(BaseEventData eventData)
    {
        base.OnSelect(eventData);
        text.color = onSelectedText;
    }
    public override void OnDeselect(BaseEventData eventData)
    {
        base.OnDeselect(eventData);
        text.color = onDeselectedText;
    }
}
