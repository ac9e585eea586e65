/*
 * Builds the menu panel that lists devices from DeviceManager, with one DeviceButton per device,
 * and applies the chosen enable states. Enabling the panel rebuilds the list and subscribes the
 * update and apply buttons, device-change events and two input actions. Disabling removes those
 * subscriptions. Each rebuild destroys the old rows, creates new ones, chains their vertical
 * navigation and selects the first. Row toggles feed UpdateRelatedDevices, and row selection
 * scrolls the view to that row.
 */
using JalroRen;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class DevicePanel : MainMenuPanel
{
    [SerializeField] DeviceButton deviceButtonPrefab = null;
    [SerializeField] Transform buttonsContainer = null;
    [SerializeField] Button updateButton = null;
    [SerializeField] Button applyButton = null;
    [SerializeField] ScrollRect scrollRect = null;
    [SerializeField] GameObject noDeviceFoundLabel;
    [SerializeField] float scrollSpeed = 3f;

    List<DeviceButton> deviceButtons = new List<DeviceButton>();
    IEnumerator scrollCoroutine;

    protected override void OnEnable()
    {
        base.OnEnable();
        // Persists a flag recording that the device panel has been opened.
        PlayerPrefs.SetInt("DevicePanelShown", 1);

        UpdateDeviceList();

        updateButton.onClick.AddListener(UpdateDeviceList);
        applyButton.onClick.AddListener(ApplySettings);

        DeviceManager.GetInstance().AddOndeviceChange(UpdateDeviceList);

        InputManager.GetInstance().AddPerformed(Enums.Input.UiSettingsDefault, RefreshList);
        InputManager.GetInstance().AddPerformed(Enums.Input.UiSettingsApply, ApplySettings);
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        // RemoveAllListeners drops every listener on these buttons, not only the two added in
        // OnEnable.
        updateButton.onClick.RemoveAllListeners();
        applyButton.onClick.RemoveAllListeners();

        DeviceManager.GetInstance().RemoveOnDeviceChange(UpdateDeviceList);

        InputManager.GetInstance().RemovePerformed(Enums.Input.UiSettingsDefault, RefreshList);
        InputManager.GetInstance().RemovePerformed(Enums.Input.UiSettingsApply, ApplySettings);
    }

    public void UpdateDeviceList()
    {
        // The manager refreshes its devices before they are read, so the rebuilt list reflects the
        // current set.
        DeviceManager.GetInstance().UpdateDevices();
        UpdateDeviceList(DeviceManager.GetInstance().GetDevices());
    }

    private void UpdateDeviceList(List<DeviceManager.Device> devices)
    {
        // Old rows go first, so repeated updates do not stack duplicate rows.
        DestroyList();

        for (int i = 0; i < devices.Count; i++)
        {
            DeviceButton btn = Instantiate(deviceButtonPrefab, buttonsContainer);
            // Init sets the toggle from the device and can trigger UpdateRelatedDevices. This row
            // is only added to deviceButtons afterwards, so such updates reach only rows created
            // earlier.
            btn.Init(devices[i], ScrollToPoint, UpdateRelatedDevices);

            deviceButtons.Add(btn);
        }

        noDeviceFoundLabel.SetActive(deviceButtons.Count == 0);

        List<Button> navButtons = new List<Button>();

        foreach (var btn in deviceButtons)
        {
            navButtons.Add(btn.GetButton());
        }

        // Rows are chained for navigation in list order. With no devices the label shows and
        // nothing is selected.
        Utility.SetupButtonsNavigation_Vertical(navButtons);
        if (deviceButtons.Count > 0)
        {
            EventSystem.current.SetSelectedGameObject(deviceButtons.First().GetButton().gameObject);
        }
    }

    private void DestroyList()
    {
        foreach (var btn in deviceButtons)
        {
            // Destroy is deferred to the end of the frame, while the list is cleared at once.
            Destroy(btn.gameObject);
        }

        deviceButtons.Clear();
    }
   
    private void RefreshList(InputAction.CallbackContext context)
    {
        UpdateDeviceList();
    }

    private void ApplySettings(InputAction.CallbackContext context)
    {
        ApplySettings();
    }

    public void ApplySettings()
    {
        // Every toggle's state is written back to its device before the manager recomputes device
        // support. The panel then closes through the base Deinit, which skips this class's
        // DestroyList override.
        foreach(var item in deviceButtons)
        {
            item.GetDevice().SetEnable(item.GetToggle().isOn);
        }
        DeviceManager.GetInstance().UpdateDevicesSupport();
        base.Deinit();
    }

    private void ScrollToPoint(RectTransform rect)
    {
        // Any scroll still running is stopped, so only one focus animation moves the view at a
        // time.
        if (scrollCoroutine != null)
        {
            StopCoroutine(scrollCoroutine);
            scrollCoroutine = null;
        }
        scrollCoroutine = ScrollViewFocusFunctions.FocusOnItemCoroutine(scrollRect, rect, scrollSpeed);
        StartCoroutine(scrollCoroutine);
    }

    public override void Deinit()
    {
        DestroyList();
        base.Deinit();
    }

    /// <summary>
    /// Runs on each row toggle change. Rows whose device display name appears in the changed
    /// device's connectedDevices take the same value. Setting their toggles fires their own
    /// callbacks, so links chain through further devices.
    /// </summary>
    public void UpdateRelatedDevices(DeviceButton deviceBtn, bool value)
    {
        //Check all related devices
        foreach (var relatedName in deviceBtn.GetDevice().connectedDevices)
        {
            foreach (var button in deviceButtons)
            {
                if (button.GetDevice().displayName == relatedName)
                {
                    button.GetToggle().isOn = value;
                }
            }
        }

        //Only one off disable on at least one device in the list
        if (!value)
        {
            // turnOnBack decides whether the off state may stand. With an empty activateOnDisable
            // list it may. Otherwise each listed device's row is switched on, and the off state
            // stands only if at least one listed device is reported connected. Example: A lists B
            // and C and neither is connected; B and C turn on and A's toggle is set back on.
            bool turnOnBack = false;

            if (deviceBtn.GetDevice().activateOnDisable.Count > 0)
            {
                foreach (var relatedName in deviceBtn.GetDevice().activateOnDisable)
                {
                    foreach (var button in deviceButtons)
                    {
                        if (button.GetDevice().displayName == relatedName)
                        {
                            button.GetToggle().isOn = true;
                            if (DeviceManager.GetInstance().IsDeviceConnected(relatedName))
                            {
                                turnOnBack = true;
                            }
                        }
                    }
                }
            }
            else
            {
                turnOnBack = true;
            }

            if(turnOnBack == false) 
            {
                deviceBtn.GetToggle().isOn = true;
            }
        }
    }
}
