/*
 * A Selectable used as a tab header: a pointer click calls OnClicked, and SetColor repaints each
 * of its selectable graphics with the color stored for the given toggle state.
 */
using System;
using UnityEngine;
using ToggleState = BasicToggle.ToggleState;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ScenarioPanelBoardButton : Selectable, IPointerClickHandler
{
    public System.Action OnClicked;

    void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
    {
        // Called without a null check, so a handler must be set before the first click.
        OnClicked();
    }

    public void SetColor(ToggleState toggleState)
    {
        foreach (Selectable.selectableGraphic selectableGraphic in selectableGraphics)
        {
            switch (toggleState)
            {
                case ToggleState.neutral:
                    selectableGraphic.graphic.color = selectableGraphic.neutralColor;
                    break;

                case ToggleState.highlight:
                    selectableGraphic.graphic.color = selectableGraphic.highlightColor;
                    break;

                case ToggleState.selected:
                    selectableGraphic.graphic.color = selectableGraphic.selectedColor;
                    break;
            }
        }
    }
}
