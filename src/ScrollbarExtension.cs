/*
 * Extends Scrollbar to run optional callbacks on drag start, drag end and scroll, and to point all
 * navigation directions at one selectable. Each setter stores one action and replaces the previous
 * one, and an unset callback is skipped.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ScrollbarExtension : Scrollbar, IEndDragHandler, IScrollHandler
{
    private Action onBeginDrag;
    private Action onEndDrag;
    private Action onScroll;

    public void SetOnBeginDrag(Action action)
    {
        onBeginDrag = action;
    }

    public void SetOnEndDrag(Action action)
    {
        onEndDrag = action;
    }

    /// <summary>
    /// Registers the scroll callback. This is an overload separate from the IScrollHandler method
    /// below.
    /// </summary>
    public void OnScroll(Action action)
    {
        onScroll = action;
    }

    public void SetAllNavigation(UnityEngine.UI.Selectable sel)
    {
        // Navigation is a struct, so the edited copy must be assigned back to take effect.
        Navigation nav = navigation;
        nav.selectOnUp = sel;
        nav.selectOnRight = sel;
        nav.selectOnDown = sel;
        nav.selectOnLeft = sel;

        navigation = nav;
    }

    public override void OnBeginDrag(PointerEventData eventData)
    {
        base.OnBeginDrag(eventData);
        onBeginDrag?.Invoke();
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        onEndDrag?.Invoke();
    }

    public void OnScroll(PointerEventData eventData)
    {
        onScroll?.Invoke();
    }

}
