// Stand-in for Unity's UnityEngine.UI controls: Selectable, Navigation, ColorBlock, Button, Toggle,
// Slider, Scrollbar, ScrollRect. They hold their values and fire their events when a value changes or the player
// clicks, submits or scrolls (through EventSystems.ExecuteEvents); the *WithoutNotify setters fire nothing.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [Serializable]
    public struct Navigation
    {
        [Flags] public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }
        public Mode mode { get; set; }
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
        public Color selectedColor { get; set; }
        public Color disabledColor { get; set; }
        public float colorMultiplier { get; set; }
        public static ColorBlock defaultColorBlock => new ColorBlock
        {
            normalColor = Color.white, selectedColor = new Color(0.96f, 0.96f, 0.96f, 1f), disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f), colorMultiplier = 1f
        };
    }

    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        [SerializeField] private Navigation m_Navigation = Navigation.defaultNavigation;
        [SerializeField] private ColorBlock m_Colors = ColorBlock.defaultColorBlock;
        [SerializeField] private Graphic m_TargetGraphic;
        [SerializeField] private bool m_Interactable = true;

        public Navigation navigation { get => m_Navigation; set => m_Navigation = value; }
        public ColorBlock colors { get => m_Colors; set => m_Colors = value; }
        public Image image => m_TargetGraphic as Image;
        public bool interactable { get => m_Interactable; set => m_Interactable = value; }

        /// <summary>Interactable, and no enclosing CanvasGroup forbids it.</summary>
        public virtual bool IsInteractable()
        {
            if (!m_Interactable) return false;
            // Unity stops climbing at a CanvasGroup whose ignoreParentGroups is set; this stub
            // checks the groups of every ancestor regardless.
            for (var t = transform; t != null; t = t.parent)
                foreach (var g in t.GetComponents<CanvasGroup>())
                    if (g.enabled && !g.interactable) return false;
            return true;
        }

        public virtual void Select()
        {
            if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject);
        }
        /// <summary>
        /// Unity's versions of these update the selection state and tint the target graphic from
        /// the ColorBlock; these do nothing, so colors are never applied.
        /// </summary>
        public virtual void OnSelect(BaseEventData eventData) { }
        public virtual void OnDeselect(BaseEventData eventData) { }
        public virtual void OnPointerEnter(PointerEventData eventData) { }
        public virtual void OnPointerExit(PointerEventData eventData) { }
        public virtual void OnPointerDown(PointerEventData eventData)
        {
            // Unity returns first unless the left button was pressed; this stub selects on any
            // button.
            if (IsInteractable() && navigation.mode != Navigation.Mode.None && EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject, eventData);
        }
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
        [SerializeField] private ToggleEvent m_OnValueChanged;
        public Graphic graphic;

        public ToggleEvent onValueChanged { get => Own(ref m_OnValueChanged); set => m_OnValueChanged = value; }
        public bool isOn { get => m_IsOn; set => Set(value, true); }
        public void SetIsOnWithoutNotify(bool value) => Set(value, false);

        void Set(bool value, bool sendCallback)
        {
            if (m_IsOn == value) return;
            m_IsOn = value;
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

    public class Slider : Selectable
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }
        [SerializeField] private float m_MinValue;
        [SerializeField] private float m_MaxValue = 1f;
        [SerializeField] private bool m_WholeNumbers;
        [SerializeField] private float m_Value;
        [SerializeField] private SliderEvent m_OnValueChanged;
        public RectTransform fillRect;

        public SliderEvent onValueChanged { get => Own(ref m_OnValueChanged); set => m_OnValueChanged = value; }
        public float minValue { get => m_MinValue; set { m_MinValue = value; Set(m_Value, true); } }
        public float maxValue { get => m_MaxValue; set { m_MaxValue = value; Set(m_Value, true); } }
        public virtual float value { get => m_Value; set => Set(value, true); }
        public virtual void SetValueWithoutNotify(float input) => Set(input, false);

        protected virtual void Set(float input, bool sendCallback)
        {
            float v = Mathf.Clamp(input, Mathf.Min(m_MinValue, m_MaxValue), Mathf.Max(m_MinValue, m_MaxValue));
            if (m_WholeNumbers) v = Mathf.Round(v);
            if (m_Value == v) return;
            // Unity also resizes fillRect and moves the handle to show the new value; this stub
            // changes neither.
            m_Value = v;
            if (sendCallback) onValueChanged.Invoke(v);
        }
    }

    public class Scrollbar : Selectable, IBeginDragHandler
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }
        [SerializeField] private Direction m_Direction;
        /// <summary>
        /// includeRectLayouts is ignored here; when it is true, Unity also flips the scrollbar's
        /// RectTransform layout to match the new direction.
        /// </summary>
        public void SetDirection(Direction direction, bool includeRectLayouts) { m_Direction = direction; }
        public virtual void OnBeginDrag(PointerEventData eventData) { }
    }

    public class ScrollRect : UIBehaviour, IBeginDragHandler, IEndDragHandler, IScrollHandler
    {
        [SerializeField] private RectTransform m_Content;
        [SerializeField] private RectTransform m_Viewport;
        [SerializeField] private Scrollbar m_VerticalScrollbar;
        float position = 1f;

        public RectTransform content => m_Content;
        public RectTransform viewport => m_Viewport;
        public Scrollbar verticalScrollbar => m_VerticalScrollbar;

        float Hidden => m_Content == null ? 0f : Mathf.Max(0f, m_Content.rect.height - (viewport != null ? viewport : (RectTransform)transform).rect.height);

        /// <summary>1 is the top, 0 the bottom; setting it moves the content.</summary>
        public float verticalNormalizedPosition
        {
            get => position;
            set
            {
                position = Mathf.Clamp01(value);
                if (m_Content != null) m_Content.anchoredPosition = new Vector2(m_Content.anchoredPosition.x, (1f - position) * Hidden);
            }
        }

        public virtual void OnScroll(PointerEventData data)
        {
            if (IsActive() && Hidden > 0f) verticalNormalizedPosition += data.scrollDelta.y / Hidden;
        }
        public virtual void OnBeginDrag(PointerEventData eventData) { }
        public virtual void OnEndDrag(PointerEventData eventData) { }
    }
}
