// Stand-in for Unity's UnityEngine.UI controls: Selectable, Navigation, ColorBlock, Button, Toggle, ToggleGroup,
// Slider, Scrollbar, ScrollRect. They hold their values and fire their events when a value changes or the player
// clicks, submits or scrolls (through EventSystems.ExecuteEvents); the *WithoutNotify setters fire nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [Serializable]
    public struct Navigation
    {
        [Flags] public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }
        public Mode mode { get; set; }
        public bool wrapAround { get; set; }
        public Selectable selectOnUp { get; set; }
        public Selectable selectOnDown { get; set; }
        public Selectable selectOnLeft { get; set; }
        public Selectable selectOnRight { get; set; }
        public static Navigation defaultNavigation => new Navigation { mode = Mode.Automatic };
    }

    [Serializable]
    public struct ColorBlock
    {
        public Color normalColor { get; set; }
        public Color highlightedColor { get; set; }
        public Color pressedColor { get; set; }
        public Color selectedColor { get; set; }
        public Color disabledColor { get; set; }
        public float colorMultiplier { get; set; }
        public float fadeDuration { get; set; }
        public static ColorBlock defaultColorBlock => new ColorBlock
        {
            normalColor = Color.white, highlightedColor = new Color(0.96f, 0.96f, 0.96f, 1f), pressedColor = new Color(0.78f, 0.78f, 0.78f, 1f),
            selectedColor = new Color(0.96f, 0.96f, 0.96f, 1f), disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f), colorMultiplier = 1f, fadeDuration = 0.1f
        };
    }

    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        public enum Transition { None, ColorTint, SpriteSwap, Animation }
        [SerializeField] private Navigation m_Navigation = Navigation.defaultNavigation;
        [SerializeField] private ColorBlock m_Colors = ColorBlock.defaultColorBlock;
        [SerializeField] private Graphic m_TargetGraphic;
        [SerializeField] private bool m_Interactable = true;

        public Navigation navigation { get => m_Navigation; set => m_Navigation = value; }
        public Transition transition { get; set; } = Transition.ColorTint;
        public ColorBlock colors { get => m_Colors; set => m_Colors = value; }
        public Graphic targetGraphic { get => m_TargetGraphic; set => m_TargetGraphic = value; }
        public Image image { get => m_TargetGraphic as Image; set => m_TargetGraphic = value; }
        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
        public bool isPointerInside { get; private set; }

        /// <summary>Interactable, and no enclosing CanvasGroup forbids it.</summary>
        public virtual bool IsInteractable()
        {
            if (!m_Interactable) return false;
            for (var t = transform; t != null; t = t.parent)
                foreach (var g in t.GetComponents<CanvasGroup>())
                {
                    if (g.enabled && !g.interactable) return false;
                    if (g.ignoreParentGroups) return true;
                }
            return true;
        }

        public virtual void Select()
        {
            if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject);
        }
        public virtual void OnSelect(BaseEventData eventData) { }
        public virtual void OnDeselect(BaseEventData eventData) { }
        public virtual void OnPointerEnter(PointerEventData eventData) { isPointerInside = true; }
        public virtual void OnPointerExit(PointerEventData eventData) { isPointerInside = false; }
        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (IsInteractable() && navigation.mode != Navigation.Mode.None && EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject, eventData);
        }
        public virtual void OnPointerUp(PointerEventData eventData) { }
    }

    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        [SerializeField] private ButtonClickedEvent m_OnClick;
        public ButtonClickedEvent onClick { get => Own(ref m_OnClick); set => m_OnClick = value; }

        void Press()
        {
            if (IsActive() && IsInteractable()) onClick.Invoke();
        }
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left) Press();
        }
        public virtual void OnSubmit(BaseEventData eventData) => Press();
    }

    public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }
        [SerializeField] private bool m_IsOn;
        [SerializeField] private ToggleGroup m_Group;
        [SerializeField] private ToggleEvent m_OnValueChanged;
        public Graphic graphic;

        public ToggleEvent onValueChanged { get => Own(ref m_OnValueChanged); set => m_OnValueChanged = value; }
        public bool isOn { get => m_IsOn; set => Set(value, true); }
        public void SetIsOnWithoutNotify(bool value) => Set(value, false);
        public ToggleGroup group
        {
            get => m_Group;
            set { m_Group?.UnregisterToggle(this); m_Group = value; if (value != null) { value.RegisterToggle(this); if (m_IsOn) value.NotifyToggleOn(this); } }
        }

        void Set(bool value, bool sendCallback)
        {
            if (m_IsOn == value) return;
            m_IsOn = value;
            if (m_Group != null && (m_IsOn || !m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff))
            {
                m_IsOn = true;
                m_Group.NotifyToggleOn(this, sendCallback);
            }
            graphic?.CrossFadeAlpha(m_IsOn ? 1f : 0f, 0f, true);
            if (sendCallback) onValueChanged.Invoke(m_IsOn);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable()) isOn = !isOn;
        }
        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (IsActive() && IsInteractable()) isOn = !isOn;
        }
    }

    public class ToggleGroup : UIBehaviour
    {
        [SerializeField] private bool m_AllowSwitchOff;
        readonly List<Toggle> toggles = new List<Toggle>();
        public bool allowSwitchOff { get => m_AllowSwitchOff; set => m_AllowSwitchOff = value; }

        public void RegisterToggle(Toggle toggle) { if (!toggles.Contains(toggle)) toggles.Add(toggle); }
        public void UnregisterToggle(Toggle toggle) => toggles.Remove(toggle);
        public void NotifyToggleOn(Toggle toggle, bool sendCallback = true)
        {
            foreach (var t in toggles.ToArray())
                if (t != toggle)
                {
                    if (sendCallback) t.isOn = false;
                    else t.SetIsOnWithoutNotify(false);
                }
        }
        public bool AnyTogglesOn() => toggles.Any(t => t.isOn);
        public IEnumerable<Toggle> ActiveToggles() => toggles.Where(t => t.isOn);
        public void SetAllTogglesOff(bool sendCallback = true)
        {
            bool old = m_AllowSwitchOff;
            m_AllowSwitchOff = true;
            foreach (var t in toggles.ToArray())
            {
                if (sendCallback) t.isOn = false;
                else t.SetIsOnWithoutNotify(false);
            }
            m_AllowSwitchOff = old;
        }
    }

    public class Slider : Selectable
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }
        [SerializeField] private float m_MinValue;
        [SerializeField] private float m_MaxValue = 1f;
        [SerializeField] private bool m_WholeNumbers;
        [SerializeField] private float m_Value;
        [SerializeField] private SliderEvent m_OnValueChanged;

        public SliderEvent onValueChanged { get => Own(ref m_OnValueChanged); set => m_OnValueChanged = value; }
        public float minValue { get => m_MinValue; set { m_MinValue = value; Set(m_Value, true); } }
        public float maxValue { get => m_MaxValue; set { m_MaxValue = value; Set(m_Value, true); } }
        public bool wholeNumbers { get => m_WholeNumbers; set { m_WholeNumbers = value; Set(m_Value, true); } }
        public virtual float value { get => m_WholeNumbers ? Mathf.Round(m_Value) : m_Value; set => Set(value, true); }
        public float normalizedValue
        {
            get => Mathf.Approximately(m_MinValue, m_MaxValue) ? 0f : Mathf.InverseLerp(m_MinValue, m_MaxValue, value);
            set => this.value = Mathf.Lerp(m_MinValue, m_MaxValue, value);
        }
        public virtual void SetValueWithoutNotify(float input) => Set(input, false);

        protected virtual void Set(float input, bool sendCallback)
        {
            float v = Mathf.Clamp(input, Mathf.Min(m_MinValue, m_MaxValue), Mathf.Max(m_MinValue, m_MaxValue));
            if (m_WholeNumbers) v = Mathf.Round(v);
            if (m_Value == v) return;
            m_Value = v;
            if (sendCallback) onValueChanged.Invoke(v);
        }
    }

    public class Scrollbar : Selectable, IBeginDragHandler, IDragHandler
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }
        [Serializable] public class ScrollEvent : UnityEvent<float> { }
        [SerializeField] private float m_Value;
        [SerializeField] private float m_Size = 0.2f;
        [SerializeField] private ScrollEvent m_OnValueChanged;

        public Direction direction { get; set; }
        public int numberOfSteps { get; set; }
        public float size { get => m_Size; set => m_Size = Mathf.Clamp01(value); }
        public ScrollEvent onValueChanged { get => Own(ref m_OnValueChanged); set => m_OnValueChanged = value; }
        public float value
        {
            get { var v = m_Value; if (numberOfSteps > 1) v = Mathf.Round(v * (numberOfSteps - 1)) / (numberOfSteps - 1); return v; }
            set => Set(value, true);
        }
        public virtual void SetValueWithoutNotify(float input) => Set(input, false);
        void Set(float input, bool sendCallback)
        {
            float old = value;
            m_Value = Mathf.Clamp01(input);
            if (old != value && sendCallback) onValueChanged.Invoke(value);
        }

        public virtual void OnBeginDrag(PointerEventData eventData) { }
        public virtual void OnDrag(PointerEventData eventData) { }
    }

    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IScrollHandler
    {
        [Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }
        [SerializeField] private RectTransform m_Content;
        [SerializeField] private RectTransform m_Viewport;
        [SerializeField] private Scrollbar m_VerticalScrollbar;
        [SerializeField] private Scrollbar m_HorizontalScrollbar;
        [SerializeField] private ScrollRectEvent m_OnValueChanged;
        Vector2 position = new Vector2(0f, 1f);

        public RectTransform content { get => m_Content; set => m_Content = value; }
        public RectTransform viewport { get => m_Viewport; set => m_Viewport = value; }
        public Scrollbar verticalScrollbar { get => m_VerticalScrollbar; set => m_VerticalScrollbar = value; }
        public Scrollbar horizontalScrollbar { get => m_HorizontalScrollbar; set => m_HorizontalScrollbar = value; }
        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;
        public float scrollSensitivity { get; set; } = 1f;
        public Vector2 velocity { get; set; }
        public ScrollRectEvent onValueChanged { get => Own(ref m_OnValueChanged); set => m_OnValueChanged = value; }

        RectTransform ViewRect => m_Viewport != null ? m_Viewport : (RectTransform)transform;
        Vector2 Hidden => m_Content == null ? Vector2.zero : Vector2.Max(Vector2.zero, m_Content.rect.size - ViewRect.rect.size);

        /// <summary>(0,0) is the bottom left, (1,1) the top right; setting it moves the content.</summary>
        public Vector2 normalizedPosition
        {
            get => position;
            set
            {
                var v = new Vector2(Mathf.Clamp01(value.x), Mathf.Clamp01(value.y));
                if (v == position) return;
                position = v;
                if (m_Content != null) m_Content.anchoredPosition = new Vector2(-v.x * Hidden.x, (1f - v.y) * Hidden.y);
                m_VerticalScrollbar?.SetValueWithoutNotify(v.y);
                m_HorizontalScrollbar?.SetValueWithoutNotify(v.x);
                onValueChanged.Invoke(v);
            }
        }
        public float horizontalNormalizedPosition { get => position.x; set => normalizedPosition = new Vector2(value, position.y); }
        public float verticalNormalizedPosition { get => position.y; set => normalizedPosition = new Vector2(position.x, value); }
        public void StopMovement() { velocity = Vector2.zero; }

        public virtual void OnScroll(PointerEventData data)
        {
            if (!IsActive()) return;
            var h = Hidden;
            var d = data.scrollDelta * scrollSensitivity;
            normalizedPosition = new Vector2(horizontal && h.x > 0 ? position.x - d.x / h.x : position.x, vertical && h.y > 0 ? position.y + d.y / h.y : position.y);
        }
        public virtual void OnBeginDrag(PointerEventData eventData) { }
        public virtual void OnDrag(PointerEventData eventData) { }
        public virtual void OnEndDrag(PointerEventData eventData) { }
    }
}
