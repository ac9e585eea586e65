/*
 * Builds one list of input devices by merging the devices marked as supported in the inspector
 * with those the Input System reports as connected. It then turns each Input System device on or
 * off to match an enable flag saved per device in PlayerPrefs. Awake sets the singleton, builds
 * the lists, applies the flags and subscribes to Input System device changes. Each change rebuilds
 * everything and passes the merged list to registered listeners. If no connected device ends up
 * enabled, keyboard and mouse are forced on.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

public class DeviceManager : MonoBehaviour
{
    [Serializable]
    public class DeviceData
    {
        public string displayName;
        public string nameTag;
        public Sprite icon;
        public List<string> connectedDevices = new List<string>();
        public List<string> activateOnDisable = new List<string>();
    }
    
    [Serializable]
    public class Device
    {
        public string displayName;
        public string nameTag;
        public Sprite icon;
        public bool supported;
        public bool connected;
        private bool enable;
        public List<string> connectedDevices = new List<string>();
        public List<string> activateOnDisable = new List<string>();

        /// <summary>
        /// Assigning the lists shares them with deviceData rather than copying them, so a change
        /// made through either object shows in both. UpdateEnable calls
        /// DeviceManager.GetInstance(), so the singleton must be set before this runs.
        /// </summary>
        public Device(DeviceData deviceData, bool supported, bool connected)
        {
            displayName = deviceData.displayName;
            nameTag = deviceData.nameTag;
            icon = deviceData.icon;
            this.supported = supported;
            this.connected = connected;
            connectedDevices = deviceData.connectedDevices;
            activateOnDisable = deviceData.activateOnDisable;
            UpdateEnable();
        }

        /// <summary>
        /// Here connected comes before supported, the reverse of the other constructor. nameTag and
        /// icon stay null.
        /// </summary>
        public Device(string displayName, bool connected, bool supported)
        {
            this.displayName = displayName;
            this.supported = supported;
            this.connected = connected;
            
            UpdateEnable();
        }

        public bool GetEnable()
        {
            return enable;
        }

        public void SetEnable(bool value)
        {
            enable = value;
            PlayerPrefs.SetInt("Device" + displayName + "Enable", enable ? 1 : 0);
            // The EnableChanged key marks the value as a user choice, so UpdateEnable stops
            // overwriting it with the supported default.
            PlayerPrefs.SetInt("Device" + displayName + "EnableChanged", 1);
        }
        
        private void UpdateEnable()
        {
            // Until the user changes the flag, each rebuild resets the saved value from support.
            // For example, an unlisted gamepad with no saved choice is stored as 0 and starts
            // disabled.
            if (PlayerPrefs.GetInt("Device" + displayName + "EnableChanged", 0) < 1)
            {
                PlayerPrefs.SetInt("Device" + displayName + "Enable", DeviceManager.GetInstance().IsDeviceSupported(displayName) ? 1 : 0);    
            }
            enable = PlayerPrefs.GetInt("Device" + displayName + "Enable", 1) == 1;
        }
    }

    [SerializeField] private List<DeviceData> supportedDeviceDatas = new List<DeviceData>();
    /// <summary>
    /// All three lists are cleared and refilled in place on each rebuild, so callers that hold a
    /// reference to one see the new contents.
    /// </summary>
    private List<Device> devices = new List<Device>();
    private List<Device> supportedDevices = new List<Device>();
    private List<Device> connectedDevices = new List<Device>();

    
    private static DeviceManager instance;
    
    private Action<List<Device>> onDeviceChange;

    public static DeviceManager GetInstance()
    {
        return instance;
    }

    public List<Device> GetDevices()
    {
        return devices;
    }

    public List<Device> GetSupportedDevices()
    {
        return supportedDevices;
    }

    public List<Device> GetConnectedDevices()
    {
        return connectedDevices;
    }

    public void AddOndeviceChange(Action<List<Device>> action)
    {
        onDeviceChange += action;
    }

    public void RemoveOnDeviceChange(Action<List<Device>> action)
    {
        onDeviceChange -= action;
    }

    private void Awake()
    {
        if(instance == null)
        {
            instance = this;
        }
        else
        {
            Destroy(gameObject);
            return;
        }
        
        // UpdateDevicesSupport reads the enable flags from devices, so the lists must be rebuilt
        // first.
        UpdateDevices();
        UpdateDevicesSupport();
        
        InputSystem.onDeviceChange += OnDeviceChange;
    }

    private void Start()
    {
        // GetInt returns 0 for a missing key, so the device panel is queued to open whenever the
        // key is absent or below 1.
        if (PlayerPrefs.GetInt("DevicePanelShown") < 1)
        {
            ScenesManager.Instance.SetPanelToLoadOnStart(Enums.MenuPanelInstance.DevicePanel);
        }
    }

    private void OnDeviceChange(InputDevice inputDevice, InputDeviceChange inputDeviceChange)
    {
        UpdateDevices();
        UpdateDevicesSupport();
        onDeviceChange?.Invoke(devices);
    }

    public void UpdateDevices()
    {
        // CombineDevices reads both lists filled by the two calls before it.
        UpdateConnectedDevices();
        UpdateSupportedDevices();
        CombineDevices();
    }

    private void UpdateSupportedDevices()
    {
        supportedDevices.Clear();
        foreach (var supportedDevice in supportedDeviceDatas)
        {
            supportedDevices.Add(new Device(supportedDevice, true, IsDeviceConnected(supportedDevice.displayName)));
        }
    }

    private void UpdateConnectedDevices()
    {
        connectedDevices.Clear();
        foreach (var device in InputSystem.devices)
        {
            var dev = new Device(device.displayName, true, IsDeviceSupported(device.displayName));
            connectedDevices.Add(dev);
        }
    }

    /// <summary>
    /// A connected device is added only if it is unsupported, so a supported device that is
    /// connected appears once, through its supported entry.
    /// </summary>
    private void CombineDevices()
    {
        devices.Clear();
        foreach (var deviceData in supportedDevices)
        {
            devices.Add(deviceData);
        }
        foreach (var device in connectedDevices)
        {
            if (!device.supported)
            {
                devices.Add(device);
            }
        }
    }

    public void EnableAllDevices()
    {
        foreach (var device in InputSystem.devices)
        {
            InputSystem.EnableDevice(device);
        }
    }

    public void UpdateDevicesSupport()
    {
        bool deviceSupported = false;
        foreach (var device in InputSystem.devices)
        {
            // IsDeviceEnabled matches by substring, so any entry whose name contains this device's
            // name also counts.
            if (IsDeviceEnabled(device.device.displayName))
            {
                if (!device.enabled)
                {
                    InputSystem.EnableDevice(device);
                }

                if (IsDeviceConnected(device.displayName))
                {
                    deviceSupported = true;
                }
            }
            else
            {
                if (device.enabled)
                {
                    InputSystem.DisableDevice(device);
                }
            }
        }
        
        // In the fallback, keyboard and mouse are enabled and, if they are listed in devices,
        // saved as enabled so later rebuilds keep them on.
        if (!deviceSupported)
        {
            foreach (var device in InputSystem.devices)
            {
                if (device.device.displayName == "Keyboard" || device.device.displayName == "Mouse")
                {
                    InputSystem.EnableDevice(device);
                    var dev = GetDevice(device.device.displayName);
                    if (dev != null)
                    {
                        dev.SetEnable(true);
                    }
                }
            }
        }
    }

    public bool IsDeviceSupported(string deviceName)
    {
        foreach (var device in supportedDeviceDatas)
        {
            if (device.displayName == deviceName)
            {
                return true;
            }
        }
        return false;
    }
    
    public bool IsDeviceEnabled(string deviceName)
    {
        foreach (var device in devices)
        {
            if (device.displayName.Contains(deviceName))
            {
                if (device.GetEnable())
                {
                    return true;
                }
            }
        }
        return false;
    }

    public bool IsDeviceConnected(string deviceName)
    {
        foreach (var device in InputSystem.devices)
        {
            if (device.displayName == deviceName)
            {
                return true;
            }
        }

        return false;
    }


    public Device GetDevice(string deviceName)
    {
        foreach (var device in devices)
        {
            if (device.displayName == deviceName)
            {
                return device;
            }
        }

        return null;
    }
}
