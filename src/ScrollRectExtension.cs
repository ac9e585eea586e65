/*
 * A ScrollRect subclass whose scroll and drag overrides only call the base implementations, so as
 * shown it behaves like ScrollRect.
 */
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ScrollRectExtension : ScrollRect
{
    public override void OnScroll(PointerEventData data)
    {
        base.OnScroll(data);
    }
    public override void OnBeginDrag(PointerEventData eventData)
    {
        base.OnBeginDrag(eventData);
    }
    public override void OnEndDrag(PointerEventData eventData)
    {
        base.OnEndDrag(eventData);
    }
}
