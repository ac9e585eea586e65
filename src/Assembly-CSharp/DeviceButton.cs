/*
 * Shows one device as a row with a title, an icon, a supported label, a connected marker and an
 * enable toggle. Init must run first: it stores the device and two callbacks, fills the visuals
 * and wires the listeners. A click flips the toggle, toggle changes go to the owner with this row,
 * and selection reports the row's RectTransform.
 */
using JalroRen;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DeviceButton : MonoBehaviour, ISelectHandler
{
    [SerializeField] TextMeshProUGUI titleText = null;
    [SerializeField] Image deviceIcon = null;
    [SerializeField] GameObject connectedIcon = null;
    [SerializeField] TextMeshProUGUI supportedText = null;
    [SerializeField] Toggle toggle = null;
    [SerializeField] Button button = null;

    private const string supportedTextTag = "DEVICE_SUPPORTED";
    private const string notSupportedTextTag = "DEVICE_NOT_SUPPORTED";

    private DeviceManager.Device device = null;
    private RectTransform rectTransform = null;
    private Action<RectTransform> onSelect = null;
    private Action<DeviceButton, bool> onValueChanged = null;

    public Button GetButton()
    {
        return button;
    }

    public Toggle GetToggle()
    {
        return toggle;
    }

    public DeviceManager.Device GetDevice()
    {
        return device;
    }

    public void Init(DeviceManager.Device device, Action<RectTransform> onSelect, Action<DeviceButton, bool> onValueChanged)
    {
        this.device = device;
        this.onSelect = onSelect;
        this.onValueChanged = onValueChanged;

        // A non-empty name tag is looked up as localized text; otherwise the raw display name is
        // shown.
        if (this.device.nameTag != null && this.device.nameTag != "")
        {
            titleText.text = TextManager.GetStaticText(this.device.nameTag);
        }
        else
        {
            titleText.text = this.device.displayName;
        }

        if (this.device.icon != null)
        {
            deviceIcon.sprite = this.device.icon;
        }
        else
        {
            // Without an icon the image object is hidden rather than left empty.
            deviceIcon.gameObject.SetActive(false);
        }
        supportedText.text = TextManager.GetStaticText(this.device.supported ? supportedTextTag : notSupportedTextTag);
        connectedIcon.SetActive(this.device.connected);

        button.onClick.AddListener(OnClick);
        toggle.onValueChanged.AddListener(OnValueChanged);

        rectTransform = GetComponent<RectTransform>();
        // This runs after the toggle listener is added, so if the device's stored state differs
        // from the toggle, OnValueChanged fires and reaches the owner's callback.
        toggle.isOn = this.device.GetEnable();
    }

    private void Deinit()
    {
        button.onClick.RemoveAllListeners();
    }

    private void OnClick()
    {
        // The toggle flips only when this row's object is the EventSystem's current selection.
        if (EventSystem.current.currentSelectedGameObject == gameObject)
        {
            toggle.isOn = !toggle.isOn;
        }
    }

    private void OnValueChanged(bool value)
    {
        onValueChanged.Invoke(this, value);
    }

    public void OnSelect(BaseEventData eventData)
    {
        // onSelect and rectTransform are null until Init has run.
        onSelect.Invoke(rectTransform);
    }
}
