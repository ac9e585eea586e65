// Stand-in for Unity's Input System (com.unity.inputsystem): the InputSystem class (devices, onDeviceChange, the
// enabled actions), InputDevice, PlayerInput, InputUser. The desktop starts with a Keyboard and a Mouse; a test adds
// or removes devices with InputSystem.AddDevice/RemoveDevice, and presses keys or actions with InputSystem.Press/Release;
// a key, the mouse or a gamepad's control pressed switches the one PlayerInput to its device's control scheme.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem.Users;

namespace UnityEngine.InputSystem
{
    public enum InputDeviceChange { Added, Removed, Disconnected, Reconnected, Enabled, Disabled }

    public class InputDevice : InputControl
    {
        public bool enabled { get; internal set; } = true;
        public override InputDevice device => this;

        public InputDevice(string layout) : base("/" + layout) { }
    }

    public static class InputSystem
    {
        private static readonly List<InputDevice> deviceList = new List<InputDevice> { new InputDevice("Keyboard"), new InputDevice("Mouse") };
        internal static readonly List<InputAction> enabledActions = new List<InputAction>();

        public static event Action<InputDevice, InputDeviceChange> onDeviceChange;
        public static IReadOnlyList<InputDevice> devices => deviceList;

        public static InputDevice AddDevice(string layout)
        {
            var device = new InputDevice(layout);
            deviceList.Add(device);
            onDeviceChange?.Invoke(device, InputDeviceChange.Added);
            return device;
        }

        public static void RemoveDevice(InputDevice device)
        {
            if (deviceList.Remove(device)) onDeviceChange?.Invoke(device, InputDeviceChange.Removed);
        }

        public static void EnableDevice(InputDevice device) => SetEnabled(device, true);
        public static void DisableDevice(InputDevice device) => SetEnabled(device, false);

        private static void SetEnabled(InputDevice device, bool enabled)
        {
            if (device.enabled == enabled) return;
            device.enabled = enabled;
            onDeviceChange?.Invoke(device, enabled ? InputDeviceChange.Enabled : InputDeviceChange.Disabled);
        }

        public static List<InputAction> ListEnabledActions() => enabledActions.ToList();

        // Presses every enabled action bound to a control path ("<Keyboard>/space"; a part of a composite gives its
        // direction, e.g. "<Keyboard>/w" in a WASD 2D vector gives (0, 1)), or every enabled action named "Map/Action".
        public static void Press(string controlPathOrAction, object value = null)
        {
            if (InputActionRebindingExtensions.RebindingOperation.active is { } rebinding && controlPathOrAction.StartsWith("<"))
            {
                rebinding.Complete(controlPathOrAction);
                return;
            }
            if (controlPathOrAction.StartsWith("<") && InputUser.all.Count == 1) InputUser.all[0].player.Use(controlPathOrAction);
            foreach (var (action, binding) in Find(controlPathOrAction))
                action.Press(value ?? PartValue(binding), binding.effectivePath);
        }

        public static void Release(string controlPathOrAction)
        {
            foreach (var (action, _) in Find(controlPathOrAction)) action.Release();
        }

        private static List<(InputAction, InputBinding)> Find(string key)
        {
            if (!key.StartsWith("<"))
                return enabledActions.Where(a => string.Equals(a.actionMap?.name + "/" + a.name, key, StringComparison.OrdinalIgnoreCase))
                    .Select(a => (a, a.bindingList.FirstOrDefault(b => !b.isComposite))).ToList();
            return enabledActions.SelectMany(a => a.bindingList.Where(b => !b.isComposite && string.Equals(b.effectivePath, key, StringComparison.OrdinalIgnoreCase)).Take(1)
                .Select(b => (a, b))).ToList();
        }

        private static object PartValue(InputBinding binding)
        {
            if (!binding.isPartOfComposite) return null;
            switch (binding.name)
            {
                case "up": return Vector2.up;
                case "down": return Vector2.down;
                case "left": return Vector2.left;
                case "right": return Vector2.right;
                case "negative": return -1f;
                default: return 1f;
            }
        }
    }

    // What a "Send Messages" PlayerInput hands its object's On<Action> methods: the action's value.
    public class InputValue
    {
        private readonly InputAction.CallbackContext context;
        internal InputValue(InputAction.CallbackContext context) { this.context = context; }
        public TValue Get<TValue>() where TValue : struct => context.ReadValue<TValue>();
        public bool isPressed => Get<float>() >= 0.5f;
    }

    // The component that gives a player its actions: switches the current action map and says the control scheme in use.
    // Its behaviour is "Send Messages": each action of the current map sends On<Action>(InputValue) to its object when
    // performed or canceled, and OnControlsChanged(PlayerInput) goes out when it is enabled and when the scheme changes.
    public class PlayerInput : MonoBehaviour
    {
        [SerializeField] private InputActionAsset m_Actions;
        [SerializeField] private string m_DefaultActionMap;
        [SerializeField] private string m_CurrentControlScheme = "KeyboardMouse";

        public InputActionAsset actions { get => m_Actions; set => m_Actions = value; }
        public string defaultActionMap { get => m_DefaultActionMap; set => m_DefaultActionMap = value; }
        public InputActionMap currentActionMap { get; private set; }
        public string currentControlScheme => m_CurrentControlScheme;
        public bool inputIsActive => currentActionMap != null && currentActionMap.enabled;

        public event Action<PlayerInput> onControlsChanged;

        private void OnEnable()
        {
            InputUser.all.Add(new InputUser(this));
            if (currentActionMap == null && m_Actions != null && !string.IsNullOrEmpty(m_DefaultActionMap))
                currentActionMap = m_Actions.FindActionMap(m_DefaultActionMap);
            ActivateInput();
            gameObject.SendMessage("OnControlsChanged", this);
        }

        private void OnDisable()
        {
            InputUser.all.RemoveAll(u => u.player == this);
            currentActionMap?.Disable();
        }

        public void ActivateInput()
        {
            if (currentActionMap == null) return;
            Listen(currentActionMap, false); // once, however often it is activated
            Listen(currentActionMap, true);
            currentActionMap.Enable();
        }

        private void Listen(InputActionMap map, bool on)
        {
            foreach (var action in map.actions)
            {
                action.performed -= SendActionMessage;
                action.canceled -= SendActionMessage;
                if (!on) continue;
                action.performed += SendActionMessage;
                action.canceled += SendActionMessage;
            }
        }

        private void SendActionMessage(InputAction.CallbackContext context)
        {
            if (isActiveAndEnabled) gameObject.SendMessage("On" + context.action.name, new InputValue(context));
        }

        public void SwitchCurrentActionMap(string mapNameOrId)
        {
            var map = m_Actions?.FindActionMap(mapNameOrId);
            if (map == null)
            {
                Debug.LogError($"Cannot find action map '{mapNameOrId}' in actions '{m_Actions?.name}'");
                return;
            }
            if (currentActionMap != null) { Listen(currentActionMap, false); currentActionMap.Disable(); }
            currentActionMap = map;
            ActivateInput();
        }

        // A control of another scheme's device was used: as Unity's PlayerInput does for a single player, it switches to that
        // scheme ("Gamepad", or "KeyboardMouse" for a key or the mouse).
        internal void Use(string controlPath)
        {
            if (controlPath.StartsWith("<Gamepad>")) SwitchCurrentControlScheme("Gamepad");
            else if (controlPath.StartsWith("<Keyboard>") || controlPath.StartsWith("<Mouse>")) SwitchCurrentControlScheme("KeyboardMouse");
        }

        // The player picked up another kind of device (e.g. "Gamepad" after "KeyboardMouse").
        public void SwitchCurrentControlScheme(string controlScheme)
        {
            if (m_CurrentControlScheme == controlScheme) return;
            m_CurrentControlScheme = controlScheme;
            onControlsChanged?.Invoke(this);
            gameObject.SendMessage("OnControlsChanged", this);
        }
    }
}

namespace UnityEngine.InputSystem.Users
{
    public struct InputUser
    {
        internal readonly PlayerInput player;

        internal InputUser(PlayerInput player) { this.player = player; }

        public static List<InputUser> all { get; } = new List<InputUser>();
        public IEnumerable<InputAction> actions => player.actions ?? Enumerable.Empty<InputAction>();
    }
}

