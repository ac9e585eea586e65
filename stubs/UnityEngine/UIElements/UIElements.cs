// Stand-in for Unity's UI Toolkit (UnityEngine.UIElements): a tree of named visual elements with their class
// lists and event callbacks. The host builds a document's tree with Add; SendEvent fires an element's callbacks.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.UIElements
{
    public delegate void EventCallback<in TEventType>(TEventType evt);

    public abstract class EventBase { }
    public class ClickEvent : EventBase { }
    public class PointerEnterEvent : EventBase { }

    public partial class VisualElement
    {
        readonly List<VisualElement> children = new List<VisualElement>();
        readonly HashSet<string> classes = new HashSet<string>();
        readonly List<(Type type, Delegate callback)> callbacks = new List<(Type, Delegate)>();

        public VisualElement() { }
        public VisualElement(string name) { this.name = name; }
        public string name { get; set; }
        public bool visible { get; set; } = true;
        public VisualElement parent { get; private set; }

        public void Add(VisualElement child) { child.parent = this; children.Add(child); }
        /// <summary>The first element (this one or below, depth first) with the name; any element when name is null.</summary>
        public VisualElement Q(string name = null) => name == null || this.name == name ? this : children.Select(c => c.Q(name)).FirstOrDefault(e => e != null);
        public void AddToClassList(string className) => classes.Add(className);
        public void RemoveFromClassList(string className) => classes.Remove(className);
        public bool ClassListContains(string cls) => classes.Contains(cls);
        public void RegisterCallback<TEventType>(EventCallback<TEventType> callback) where TEventType : EventBase, new() => callbacks.Add((typeof(TEventType), callback));
        public void SendEvent(EventBase e)
        {
            foreach (var (type, callback) in callbacks.ToArray())
                if (type.IsInstanceOfType(e)) callback.DynamicInvoke(e);
        }
    }

    public partial class Button : VisualElement
    {
        public Button() { }
        public Button(string name) : base(name) { }
    }

    public partial class UIDocument : MonoBehaviour
    {
        public VisualElement rootVisualElement { get; } = new VisualElement();
    }
}
