/*
 * Replaces Button's pointer enter and exit handling with two inspector events; the base handlers
 * are not called, so Selectable's own hover state is not updated.
 */
namespace JalroRen.UI
{
  using UnityEngine;
  using UnityEngine.EventSystems;
  using UnityEngine.Events;
  using UnityEngine.UI;

  public class CustomEventButton : Button
  {
    public UnityEvent pointerEnterEvent;
    public UnityEvent pointerExitEvent;

    public override void OnPointerEnter(PointerEventData eventData)
    {
      pointerEnterEvent.Invoke();
    }

    public override void OnPointerExit(PointerEventData eventData)
    {
      pointerExitEvent.Invoke();
    }
  }

}
