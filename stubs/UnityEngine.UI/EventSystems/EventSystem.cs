// Stand-in for Unity's UnityEngine.EventSystems: the EventSystem (the selected object, select/deselect messages),
// the event data, the handler interfaces and ExecuteEvents, which sends an event to a GameObject's handlers
// as the input module does when the player points, clicks, scrolls or submits.
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine.EventSystems
{
    [RequireComponent(typeof(RectTransform))]
    public class UIBehaviour : MonoBehaviour
    {
        protected virtual void OnEnable() { }
        protected virtual void OnDisable() { }
        public virtual bool IsActive() => isActiveAndEnabled;

        // Instantiate copies fields shallowly; Unity gives a copy its own events and lists, without runtime listeners.
        static readonly ConditionalWeakTable<object, UIBehaviour> owners = new ConditionalWeakTable<object, UIBehaviour>();
        internal T Own<T>(ref T field) where T : class, new()
        {
            if (field == null || owners.TryGetValue(field, out var o) && !ReferenceEquals(o, this)) field = new T();
            owners.AddOrUpdate(field, this);
            return field;
        }
    }

    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }
        public GameObject currentSelectedGameObject { get; private set; }
        public GameObject lastSelectedGameObject { get; private set; }

        protected override void OnEnable() { current = this; }
        protected override void OnDisable() { if (current == this) current = null; }

        public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, new BaseEventData(this));
        /// <summary>
        /// Unity guards against a call made from inside a select or deselect handler by logging an
        /// error and ignoring it; this stub has no such guard, so a nested call runs.
        /// </summary>
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (selected == currentSelectedGameObject) return;
            ExecuteEvents.Execute(currentSelectedGameObject, pointer, ExecuteEvents.deselectHandler);
            lastSelectedGameObject = currentSelectedGameObject;
            currentSelectedGameObject = selected;
            ExecuteEvents.Execute(selected, pointer, ExecuteEvents.selectHandler);
        }
    }

    public class BaseEventData
    {
        readonly EventSystem eventSystem;
        public BaseEventData(EventSystem eventSystem) { this.eventSystem = eventSystem; }
        public GameObject selectedObject { get => eventSystem?.currentSelectedGameObject; set => eventSystem?.SetSelectedGameObject(value, this); }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public InputButton button { get; set; }
        public Vector2 pressPosition { get; set; }
        public Vector2 scrollDelta { get; set; }
        /// <summary>The camera of the canvas pressed (null for a screen-overlay canvas).</summary>
        public Camera pressEventCamera { get; set; }
    }

    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }
    public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }
    public interface IScrollHandler : IEventSystemHandler { void OnScroll(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);
        public static EventFunction<IPointerClickHandler> pointerClickHandler => (h, d) => h.OnPointerClick((PointerEventData)d);
        public static EventFunction<IPointerEnterHandler> pointerEnterHandler => (h, d) => h.OnPointerEnter((PointerEventData)d);
        public static EventFunction<IPointerExitHandler> pointerExitHandler => (h, d) => h.OnPointerExit((PointerEventData)d);
        public static EventFunction<IPointerDownHandler> pointerDownHandler => (h, d) => h.OnPointerDown((PointerEventData)d);
        public static EventFunction<ISelectHandler> selectHandler => (h, d) => h.OnSelect(d);
        public static EventFunction<IDeselectHandler> deselectHandler => (h, d) => h.OnDeselect(d);
        public static EventFunction<ISubmitHandler> submitHandler => (h, d) => h.OnSubmit(d);
        public static EventFunction<IScrollHandler> scrollHandler => (h, d) => h.OnScroll((PointerEventData)d);

        /// <summary>Sends the event to every enabled handler on target; true when one took it.</summary>
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            if (target == null || !target.activeInHierarchy) return false;
            var handlers = new List<T>();
            foreach (var h in target.GetComponents<T>()) if (!(h is Behaviour b) || b.isActiveAndEnabled) handlers.Add(h);
            // Unity catches an exception thrown by a handler, logs it and goes on to the next
            // handler. Here the exception escapes Execute and the remaining handlers are skipped.
            foreach (var h in handlers) functor(h, eventData);
            return handlers.Count > 0;
        }
    }
}
