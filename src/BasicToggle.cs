/*
 * Wraps a Unity Toggle so that its on/off state drives highlight colours, click sounds and the
 * ToggleClicked event, while pointer hovering drives ToggleSelected. Value changes from the Toggle
 * arrive through OnValueChanged, which Awake registers. ForceToggleState lets callers set the
 * state either silently, by detaching that listener for the assignment, or with the normal
 * notifications. An on toggle keeps its highlight, because Deselect and pointer exit do nothing
 * while isOn is true. BlockSound is raised only around the state restore in OnEnable, so
 * re-enabling does not play a click.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(Toggle))]
public class BasicToggle : Selectable, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler
{
    /// <summary>
    /// Both events start with an empty delegate, so they can be raised without a null check even
    /// when nothing is subscribed.
    /// </summary>
    public event Action<bool> ToggleClicked = delegate { };
    public event Action<bool> ToggleSelected = delegate { };

    /// <summary>
    /// When set, the user cannot switch the toggle off, because OnValueChanged turns it back on.
    /// </summary>
    [SerializeField] private bool BlockSettingTofalse;

    [SerializeField] private Toggle toggle;
    [SerializeField] private bool hoverable = true;

    private bool BlockSound;

    private ScenerioPanel owner;
    public void SetOwner(ScenerioPanel owner)
    {
        this.owner = owner;
    }

    public Toggle GetToggle()
    {
        return toggle;
    }

    private void Awake()
    {
        toggle.onValueChanged.AddListener(OnValueChanged);
        // Raises the inherited withoutSound flag, so Select and MouseHover skip their highlight
        // sound while it stays set.
        withoutSound = true;
    }

    private void OnEnable()
    {
        // Re-enabling an on toggle reapplies its selected look; BlockSound keeps ForceToggleState
        // from playing the click sound.
        BlockSound = true;
        if (toggle.isOn)
        {
            ForceToggleState(true);
        }
        BlockSound = false;
    }

    public override void Select()
    {
        // A selection that arrives in the same frame the left mouse button goes down is ignored.
        if(Input.GetMouseButtonDown(0))
        {
            return;
        }
        if(owner != null)
        {
            owner.SetHighlightedObject(GetComponent<RectTransform>());
        }
        if (!withoutSound)
        {
            UIAudio.Instance.Highlight();
        }
        // An off toggle gets its highlight state colour, while an on toggle has each graphic set
        // directly to its highlight colour.
        if (!toggle.isOn)
        {
            SetGraphicsStateColor(true);
        }
        else
        {
            foreach (var item in selectableGraphics)
            {
                item.graphic.color = item.highlightColor;
            }
        }
        if(EventSystem.current.currentSelectedGameObject != gameObject)
        {
            EventSystem.current.SetSelectedGameObject(gameObject);
        }
    }

    public override void Deselect()
    {
        // An on toggle keeps its look, so deselection is skipped.
        if (toggle.isOn)
        {
            return;
        }
        base.Deselect();
    }

    private void MouseHover()
    {
        if (!withoutSound)
        {
            UIAudio.Instance.Highlight();
        }
        if (!toggle.isOn)
        {
            SetGraphicsStateColor(true);
        }else
        {
            foreach (var item in selectableGraphics)
            {
                item.graphic.color = item.highlightColor;
            }
        }
        // If the EventSystem's selected object is a different BasicToggle that is off, its
        // graphics go back to neutral, so only the hovered toggle shows a highlight.
        if (EventSystem.current.currentSelectedGameObject != null)
        {
            BasicToggle tempOption = EventSystem.current.currentSelectedGameObject.GetComponent<BasicToggle>();
            if(tempOption != null && !tempOption.toggle.isOn)
            {
                if(tempOption != this)
                {
                    foreach (var item in tempOption.selectableGraphics)
                    {
                        item.graphic.color = item.neutralColor;
                    }
                }
            }
        }
    }

    private void OnValueChanged(bool newValue)
    {
        if (newValue)
        {
            Select();
            foreach (var item in selectableGraphics)
            {
                item.graphic.color = item.highlightColor;
            }
            if (!BlockSound)
            {
                UIAudio.Instance.Click();
            }
            
            ToggleClicked(true);
        }
        else
        {
            if (!BlockSettingTofalse)
            {
                Deselect();
                ToggleClicked(false);
            }else
            {
                // Assigning true goes through the Toggle setter, which raises onValueChanged again
                // with true, so the on branch above also runs, including ToggleClicked(true);
                // ToggleClicked(false) is never sent.
                toggle.isOn = true;
                foreach (var item in selectableGraphics)
                {
                    item.graphic.color = item.highlightColor;
                }
            }
        }
    }

    public void ForceToggleState(bool newValue,bool pushNotification = false)
    {
        // Silent path: the listener is removed around the assignment, so neither OnValueChanged
        // nor ToggleClicked runs, and selection and the click sound are applied here directly.
        if (!pushNotification)
        {
            toggle.onValueChanged.RemoveListener(OnValueChanged);
            toggle.isOn = newValue;
            toggle.onValueChanged.AddListener(OnValueChanged);
            if (newValue)
            {
                Select();
                if (!BlockSound)
                {
                    UIAudio.Instance.Click();
                }
            }
            else
            {
                Deselect();
            }
        }
        else
        {
            // Toggle raises no event when the value does not change, so an equal value calls the
            // handler directly; otherwise the assignment reaches it through the listener.
            if (toggle.isOn == newValue)
            {
                OnValueChanged(newValue);
            }else
            {
                toggle.isOn = newValue;
            }
        }
    }

    public enum ToggleState
    {
        neutral, selected, highlight
    }

    /// <summary>
    /// Applies one colour set to every graphic; a value outside the three cases leaves the colours
    /// unchanged.
    /// </summary>
    public void SetColor(ToggleState toggleState)
    {
        foreach (var item in selectableGraphics)
        {
            switch (toggleState)
            {
                case ToggleState.neutral:
                    item.graphic.color = item.neutralColor;
                    break;
                case ToggleState.highlight:
                    item.graphic.color = item.highlightColor;
                    break;
                case ToggleState.selected:
                    item.graphic.color = item.selectedColor;
                    break;
                default:
                    break;
            }
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // Hover is ignored on an on toggle or when hoverable is false. The Highlight call below
        // plays whatever withoutSound holds, unlike the one inside MouseHover.
        if(toggle.isOn)
        {
            return;
        }

        if (!hoverable)
        {
            return;
        }

        MouseHover();
        UIAudio.Instance.Highlight();
        ToggleSelected(true);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (toggle.isOn)
        {
            return;
        }

        if(!hoverable)
        {
            return;
        }

        Deselect();
        ToggleSelected(false);
    }

    public void OnPointerDown(PointerEventData eventData)
    {

    }
}
