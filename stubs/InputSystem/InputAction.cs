// Stand-in for Unity's Input System (com.unity.inputsystem): InputAction and its CallbackContext, InputBinding,
// InputControl, InputActionMap, InputActionAsset (read from the .inputactions JSON), InputActionReference and the
// binding-override calls. An action is pressed and released by the start or a test with InputAction.Press/Release
// (or InputSystem.Press/Release by action "Map/Action" or control path "<Keyboard>/e"); it fires started, performed
// and canceled with the value given, to each listener on its own (what one throws is logged).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace UnityEngine.InputSystem
{
    public class InputControl
    {
        public string path { get; }
        public string name { get; }
        public string displayName { get; protected set; }
        public virtual InputDevice device => InputSystem.devices.FirstOrDefault(d => path.StartsWith("<" + d.name + ">"));

        public InputControl(string path)
        {
            this.path = path ?? "";
            name = this.path.Substring(this.path.LastIndexOf('/') + 1);
            displayName = name;
        }
    }

    public struct InputBinding
    {
        public string name { get; set; }
        public Guid id { get; set; }
        public string action { get; set; }
        public string path { get; set; }
        public string overridePath { get; set; }
        public bool isComposite { get; set; }
        public bool isPartOfComposite { get; set; }
        public string interactions { get; set; }
        public string effectivePath => overridePath ?? path;
    }

    public interface IInputActionCollection2 : IEnumerable<InputAction> { }

    public sealed class InputAction
    {
        public struct CallbackContext
        {
            private readonly InputAction owner;
            private readonly object value;

            internal CallbackContext(InputAction owner, object value) { this.owner = owner; this.value = value; }

            public InputControl control => owner.activeControl;
            public InputAction action => owner;
            /// <summary>
            /// A stored value of another type gives default here; Unity's ReadValue throws
            /// InvalidOperationException when TValue does not match the control's value type.
            /// </summary>
            public TValue ReadValue<TValue>() where TValue : struct => value is TValue v ? v : default;
        }

        internal readonly List<InputBinding> bindingList = new List<InputBinding>();
        private object value;
        private InputControl activeControl;

        public string name { get; }
        public string type { get; }
        public Guid id { get; }
        public InputActionMap actionMap { get; }
        public IReadOnlyList<InputBinding> bindings => bindingList;
        public bool enabled { get; private set; }
        public bool inProgress { get; private set; }

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        internal InputAction(InputActionMap map, string name, string type)
        {
            actionMap = map;
            this.name = name;
            this.type = type;
            id = InputActionAsset.IdOf(map?.name + "/" + name);
        }

        public void Enable()
        {
            if (!enabled) InputSystem.enabledActions.Add(this);
            enabled = true;
        }

        /// <summary>Off with no callback: the actions of a process that ended (Engine.Clear(true)).</summary>
        internal void Forget()
        {
            enabled = false;
            InputSystem.enabledActions.Remove(this);
        }

        public void Disable()
        {
            Reset();
            enabled = false;
            InputSystem.enabledActions.Remove(this);
        }

        // Cancels the action if it is in progress, as Unity does when an action is reset or disabled.
        public void Reset()
        {
            if (!inProgress) return;
            inProgress = false;
            value = null;
            Raise(canceled, new CallbackContext(this, null));
        }

        // Each listener is called on its own, as Unity's Input System does: what one throws is logged and the rest still run.
        private static void Raise(Action<CallbackContext> callbacks, CallbackContext context)
        {
            foreach (Action<CallbackContext> listener in callbacks?.GetInvocationList() ?? Array.Empty<Delegate>())
            {
                try { listener(context); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        public bool IsPressed() => inProgress;
        /// <summary>
        /// As with the context's ReadValue, a mismatched TValue gives default here instead of the
        /// exception Unity throws.
        /// </summary>
        public TValue ReadValue<TValue>() where TValue : struct => value is TValue v ? v : default;

        // The control is actuated: a button gives 1f unless a value is given (a Vector2 for a stick or WASD,
        // a float for an axis). The first actuation fires started, every actuation fires performed.
        public void Press(object value = null, string controlPath = null)
        {
            if (!enabled) return;
            this.value = value ?? 1f;
            activeControl = new InputControl(controlPath ?? bindingList.FirstOrDefault(b => !b.isComposite).effectivePath);
            bool first = !inProgress;
            inProgress = true;
            var context = new CallbackContext(this, this.value);
            if (first) Raise(started, context);
            // a Press(behavior=1) interaction performs on release, not on press
            releaseOnly = bindingList.Any(b => b.effectivePath == activeControl.path && (b.interactions ?? "").Contains("behavior=1"));
            if (!releaseOnly) Raise(performed, context);
        }

        private bool releaseOnly;

        public void Release()
        {
            if (inProgress && releaseOnly) Raise(performed, new CallbackContext(this, value));
            releaseOnly = false;
            Reset();
        }
    }

    public sealed class InputActionMap : IInputActionCollection2
    {
        internal readonly List<InputAction> actionList = new List<InputAction>();

        public string name { get; }
        public InputActionAsset asset { get; }
        public IReadOnlyList<InputAction> actions => actionList;
        public bool enabled => actionList.Any(a => a.enabled);

        internal InputActionMap(InputActionAsset asset, string name) { this.asset = asset; this.name = name; }

        public void Enable() { foreach (var action in actionList) action.Enable(); }
        public void Disable() { foreach (var action in actionList) action.Disable(); }

        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            var action = actionList.FirstOrDefault(a => string.Equals(a.name, actionNameOrId, StringComparison.OrdinalIgnoreCase) || a.id.ToString() == actionNameOrId);
            if (action == null && throwIfNotFound) throw new ArgumentException($"No action '{actionNameOrId}' in map '{name}'");
            return action;
        }

        public IEnumerator<InputAction> GetEnumerator() => actionList.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class InputActionAsset : ScriptableObject, IInputActionCollection2
    {
        private readonly List<InputActionMap> maps = new List<InputActionMap>();

        public IReadOnlyList<InputActionMap> actionMaps => maps;

        // Ids are worked out from the names, so that every copy of an asset agrees on them (as the ids kept in the file do).
        internal static Guid IdOf(string key) => new Guid(MD5.HashData(Encoding.UTF8.GetBytes(key)));

        // Reads the .inputactions JSON: {"name", "maps": [{"name", "actions": [{"name", "type"}], "bindings": [{"name", "path", "action", "isComposite", "isPartOfComposite"}]}]}
        public static InputActionAsset FromJson(string json)
        {
            var asset = CreateInstance<InputActionAsset>();
            var root = JsonNode.Parse(json);
            asset.name = (string)root["name"] ?? "";
            foreach (var mapNode in root["maps"]?.AsArray() ?? new JsonArray())
            {
                var map = new InputActionMap(asset, (string)mapNode["name"]);
                foreach (var actionNode in mapNode["actions"]?.AsArray() ?? new JsonArray())
                    map.actionList.Add(new InputAction(map, (string)actionNode["name"], (string)actionNode["type"] ?? "Button"));
                foreach (var bindingNode in mapNode["bindings"]?.AsArray() ?? new JsonArray())
                {
                    // A binding that names no action of its map throws ArgumentException here
                    // through throwIfNotFound; Unity keeps such a binding in the map without an
                    // action.
                    var action = map.FindAction((string)bindingNode["action"], true);
                    // Each binding's id is built from its map name, action name and its place
                    // among that action's bindings, not read from the file as Unity does, so
                    // reordering bindings changes the ids that saved overrides are matched
                    // against.
                    action.bindingList.Add(new InputBinding
                    {
                        name = (string)bindingNode["name"] ?? "",
                        id = IdOf(map.name + "/" + action.name + "/" + action.bindingList.Count),
                        action = action.name,
                        path = (string)bindingNode["path"] ?? "",
                        isComposite = (bool?)bindingNode["isComposite"] ?? false,
                        isPartOfComposite = (bool?)bindingNode["isPartOfComposite"] ?? false,
                        interactions = (string)bindingNode["interactions"]
                    });
                }
                asset.maps.Add(map);
            }
            return asset;
        }

        public void Enable() { foreach (var map in maps) map.Enable(); }
        public void Disable() { foreach (var map in maps) map.Disable(); }

        public InputActionMap FindActionMap(string nameOrId, bool throwIfNotFound = false)
        {
            // Only the map name matches here, ignoring case; Unity's FindActionMap also accepts
            // the map's id.
            var map = maps.FirstOrDefault(m => string.Equals(m.name, nameOrId, StringComparison.OrdinalIgnoreCase));
            if (map == null && throwIfNotFound) throw new ArgumentException($"No action map '{nameOrId}' in '{name}'");
            return map;
        }

        // "Map/Action" or just "Action" (the first map that has it).
        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            int slash = actionNameOrId.IndexOf('/');
            var action = slash >= 0
                ? FindActionMap(actionNameOrId.Substring(0, slash))?.FindAction(actionNameOrId.Substring(slash + 1))
                : maps.Select(m => m.FindAction(actionNameOrId)).FirstOrDefault(a => a != null);
            if (action == null && throwIfNotFound) throw new ArgumentException($"No action '{actionNameOrId}' in '{name}'");
            return action;
        }

        public IEnumerator<InputAction> GetEnumerator() => maps.SelectMany(m => m.actionList).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class InputActionReference : ScriptableObject
    {
        public InputAction action { get; private set; }

        public static InputActionReference Create(InputAction action)
        {
            var reference = CreateInstance<InputActionReference>();
            reference.action = action;
            reference.name = action?.name;
            return reference;
        }
    }

    // Binding overrides: what a rebind leaves behind, saved and loaded as JSON
    // ({"bindings":[{"action":"Map/Action","id":"...","path":"<Keyboard>/k"}]}).
    public static class InputActionRebindingExtensions
    {
        public static void ApplyBindingOverride(this InputAction action, int bindingIndex, string path)
        {
            var binding = action.bindingList[bindingIndex];
            binding.overridePath = path;
            action.bindingList[bindingIndex] = binding;
        }

        // An interactive rebind: once started, the next control pressed (InputSystem.Press with a control path) becomes the
        // binding's override instead of acting, then OnComplete's callback runs.
        public static RebindingOperation PerformInteractiveRebinding(this InputAction action, int bindingIndex = -1)
            => new RebindingOperation { action = action, bindingIndex = Math.Max(bindingIndex, 0) };

        public sealed class RebindingOperation : IDisposable
        {
            internal static RebindingOperation active;
            internal int bindingIndex;
            private Action<RebindingOperation> onComplete;

            public InputAction action { get; internal set; }
            public bool completed { get; private set; }

            public RebindingOperation OnComplete(Action<RebindingOperation> callback) { onComplete = callback; return this; }
            /// <summary>
            /// Start accepts an enabled action here; Unity's Start throws InvalidOperationException
            /// while the action is enabled.
            /// </summary>
            public RebindingOperation Start() { active = this; return this; }
            public void Dispose() { if (active == this) active = null; }

            internal void Complete(string path)
            {
                active = null;
                action.ApplyBindingOverride(bindingIndex, path);
                completed = true;
                onComplete?.Invoke(this);
            }
        }

        public static void RemoveAllBindingOverrides(this IInputActionCollection2 actions)
        {
            foreach (var action in actions)
                for (int i = 0; i < action.bindingList.Count; i++)
                    action.ApplyBindingOverride(i, null);
        }

        public static string SaveBindingOverridesAsJson(this IInputActionCollection2 actions)
        {
            var list = new JsonArray();
            foreach (var action in actions)
                foreach (var binding in action.bindingList.Where(b => b.overridePath != null))
                    list.Add(new JsonObject { ["action"] = action.actionMap.name + "/" + action.name, ["id"] = binding.id.ToString(), ["path"] = binding.overridePath });
            return new JsonObject { ["bindings"] = list }.ToJsonString(new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping });
        }

        public static void LoadBindingOverridesFromJson(this IInputActionCollection2 actions, string json, bool removeExisting = true)
        {
            if (removeExisting) actions.RemoveAllBindingOverrides();
            var overrides = (JsonNode.Parse(json)?["bindings"]?.AsArray() ?? new JsonArray()).GroupBy(o => (string)o["id"]).ToDictionary(g => g.Key, g => (string)g.Last()["path"]);
            foreach (var action in actions)
                for (int i = 0; i < action.bindingList.Count; i++)
                    if (overrides.TryGetValue(action.bindingList[i].id.ToString(), out var path))
                        action.ApplyBindingOverride(i, path);
        }
    }
}
