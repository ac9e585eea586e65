/*
 * Represents one entry in a map list, holding an index, a label, a stored vehicle position and a
 * pin toggle. Initialize stores the callbacks. Each UI event (selection, scroll, pointer enter and
 * exit, click and pin) is forwarded to its matching callback, with this button or the scroll event
 * data as the argument. OnClick and OnPinned are public, and no listener for them is added in this
 * class.
 */
using JalroRen;
using JalroRen.UI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MapButton : MonoBehaviour,ISelectHandler, IScrollHandler, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField] private Button button = null;
    [SerializeField] private TextMeshProUGUI text = null;
    [SerializeField] private Toggle toggle = null;
    private Delegates.MapButtonAction onClickAction = null;
    private Delegates.MapButtonAction onSelectAction = null;
    private Delegates.ButtonEvent onScrollAction = null;
    private Delegates.MapButtonAction onEnterAction = null;
    private Delegates.MapButtonAction onExitAction = null;
    private Delegates.MapButtonAction onPinned = null;
    private Vector3 vehiclePosition = new Vector3();
    private int buttonIndex = 0;


    public Button GetButton()
    {
        return button;
    }

    public int GetIndex()
    {
        return buttonIndex;
    }

    public bool GetIsPinned()
    {
        return toggle.isOn;
    }

    public string GetText()
    {
        return text.text;
    }

    public Vector3 GetVehiclePosition()
    {
        return vehiclePosition;
    }

    public void PinToggle()
    {
        toggle.isOn = !toggle.isOn;
    }

    public void Initialize(int index, string text, Delegates.MapButtonAction clickAction, Delegates.MapButtonAction selectAction, Delegates.ButtonEvent scrollAction, Delegates.MapButtonAction enterAction, Delegates.MapButtonAction exitAction, Delegates.MapButtonAction pinnedAction, Vector3 vehiclePosition)
    {
        buttonIndex = index;

        // this.text is the label component; the text parameter shadows it.
        this.text.text = text;

        onClickAction = clickAction;
        onSelectAction = selectAction;
        onScrollAction = scrollAction;
        onEnterAction = enterAction;
        onExitAction = exitAction;
        onPinned = pinnedAction;
        this.vehiclePosition = vehiclePosition;
    }

    public void OnSelect(BaseEventData eventData)
    {
        // Initialize must run before any of these events, since every callback starts null and is
        // invoked without a check.
        onSelectAction.Invoke(this);
    }

    public void OnScroll(PointerEventData eventData)
    {
        onScrollAction.Invoke(eventData);
    }

    public void OnClick()
    {
        onClickAction.Invoke(this);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        onEnterAction.Invoke(this);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        onExitAction.Invoke(this);
    }

    public void OnPinned()
    {
        onPinned.Invoke(this);
    }
}
