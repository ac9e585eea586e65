// Stand-in for the Unity engine: Application, Debug, SystemInfo, PlayerPrefs (a file under persistentDataPath),
// Resources (the game's data under src/Resources, copied beside the build), TextAsset, JsonUtility.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, PS4 = 25, XboxOne = 27, Switch = 32, GameCoreXboxSeries = 36, GameCoreXboxOne = 37, PS5 = 38 }
    public enum SystemLanguage { Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese, Finnish, French, German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Hindi, Unknown, Hungarian = 18 }
    public enum LogType { Error, Assert, Warning, Log, Exception }
    public enum ThreadPriority { Low = 0, BelowNormal = 1, Normal = 2, High = 4 }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public static partial class Application
    {
        static string persistent;
        /// <summary>Under a folder of the run: UNITY_PERSISTENT_DATA_PATH if set, else "persistent" beside the build.</summary>
        public static string persistentDataPath
        {
            get
            {
                if (persistent == null)
                {
                    persistent = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH") ?? Path.Combine(AppContext.BaseDirectory, "persistent");
                    Directory.CreateDirectory(persistent);
                }
                return persistent;
            }
            // Unity's persistentDataPath is read-only; this stub also accepts a new path and
            // creates that folder on every set.
            set { persistent = value; Directory.CreateDirectory(value); }
        }
        public static string dataPath => AppContext.BaseDirectory.TrimEnd('/', '\\');
        public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");
        public static string temporaryCachePath => Path.GetTempPath();
        public static string version { get; set; } = "1.0";
        public static string productName { get; set; } = "Airport Ground Handling";
        public static string companyName { get; set; } = "";
        public static string unityVersion => "stand-in";
        public static string identifier => "";
        public static bool isPlaying => true;
        public static bool isEditor => false;
        public static bool isBatchMode => true;
        public static bool isFocused => true;
        public static bool isMobilePlatform => false;
        public static bool isConsolePlatform => false;
        public static bool runInBackground { get; set; }
        public static int targetFrameRate { get; set; } = -1;
        public static ThreadPriority backgroundLoadingPriority { get; set; }
        /// <summary>
        /// Fixed whatever the machine, unlike Unity, which reports the platform it runs on.
        /// systemLanguage and internetReachability below are fixed the same way.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static SystemLanguage systemLanguage => SystemLanguage.English;
        public static NetworkReachability internetReachability => NetworkReachability.NotReachable;
        public static event Action quitting;
        public static event Func<bool> wantsToQuit;
        public static event Action<bool> focusChanged;
        public static event LogCallback logMessageReceived;
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static bool HasQuit { get; private set; }
        /// <summary>URLs the game asked to open (no browser here).</summary>
        public static readonly List<string> OpenedUrls = new List<string>();

        public static void Quit() => Quit(0);
        public static void Quit(int exitCode)
        {
            if (wantsToQuit != null && wantsToQuit.GetInvocationList().Any(d => !((Func<bool>)d)())) return;
            foreach (var go in Engine.AllGameObjects()) foreach (var c in go.components.ToArray()) Engine.SendMessageSafe(c, "OnApplicationQuit");
            quitting?.Invoke();
            // Unity shuts the player down after quitting; the stub only records HasQuit, and the
            // process keeps running.
            HasQuit = true;
        }
        public static void OpenURL(string url) { OpenedUrls.Add(url); Debug.Log("OpenURL: " + url); }
        internal static void RaiseLog(string message, string stack, LogType type) => logMessageReceived?.Invoke(message, stack, type);

        /// <summary>Calls every [RuntimeInitializeOnLoadMethod] of the given assembly, as the player does at launch.</summary>
        public static void RunInitializeOnLoadMethods(Assembly assembly)
        {
            var all = assembly.GetTypes().SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Select(m => (m, a: m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>())).Where(x => x.a != null && x.m.GetParameters().Length == 0)
                .OrderBy(x => x.a.loadType == RuntimeInitializeLoadType.AfterSceneLoad ? 1 : 0).ToList();
            foreach (var (m, _) in all) m.Invoke(null, null);
        }
    }

    public static partial class Debug
    {
        public static bool isDebugBuild => true;
        public static bool Quiet;
        static void Write(LogType type, object message, string prefix)
        {
            var text = message?.ToString() ?? "Null";
            if (!Quiet) Console.WriteLine(prefix + text);
            // The stack trace passed to logMessageReceived is always empty here, where Unity
            // passes the logging call's stack trace.
            Application.RaiseLog(text, "", type);
        }
        public static void Log(object message) => Write(LogType.Log, message, "");
        public static void Log(object message, Object context) => Log(message);
        public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
        public static void LogWarning(object message) => Write(LogType.Warning, message, "Warning: ");
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogWarningFormat(string format, params object[] args) => LogWarning(string.Format(format, args));
        public static void LogError(object message) => Write(LogType.Error, message, "Error: ");
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogErrorFormat(string format, params object[] args) => LogError(string.Format(format, args));
        public static void LogException(Exception exception) => Write(LogType.Exception, exception, "Exception: ");
        public static void LogException(Exception exception, Object context) => LogException(exception);
        public static void LogAssertion(object message) => Write(LogType.Assert, message, "Assertion: ");
        public static void Assert(bool condition) { if (!condition) LogAssertion("Assertion failed"); }
        public static void Assert(bool condition, object message) { if (!condition) LogAssertion(message); }
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration, bool depthTest) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
        public static void Break() { }
    }

    public static partial class SystemInfo
    {
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / 1024 / 1024);
        public static string processorType => System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture.ToString();
        public static int processorCount => Environment.ProcessorCount;
        public static int processorFrequency => 0;
        public static string graphicsDeviceName => "stand-in";
        public static string graphicsDeviceVendor => "stand-in";
        public static int graphicsMemorySize => 0;
        public static string operatingSystem => Environment.OSVersion.ToString();
        /// <summary>
        /// Unity derives deviceUniqueIdentifier from the device; the stub returns the machine name,
        /// the same value as deviceName.
        /// </summary>
        public static string deviceUniqueIdentifier => Environment.MachineName;
        public static string deviceName => Environment.MachineName;
        public static string deviceModel => "PC";
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, JsonElement> values;
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
        static Dictionary<string, JsonElement> Values
        {
            get
            {
                if (values == null)
                    values = File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath)) : new Dictionary<string, JsonElement>();
                return values;
            }
        }
        /// <summary>
        /// Each change rewrites the whole file at once, whereas Unity keeps changes in memory until
        /// Save or quit.
        /// </summary>
        static void Set(string key, object v) { Values[key] = JsonSerializer.SerializeToElement(v); Save(); }
        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value);
        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue) => Values.TryGetValue(key, out var e) && e.ValueKind == JsonValueKind.Number ? (e.TryGetInt32(out var i) ? i : (int)e.GetDouble()) : defaultValue;
        public static float GetFloat(string key) => GetFloat(key, 0f);
        public static float GetFloat(string key, float defaultValue) => Values.TryGetValue(key, out var e) && e.ValueKind == JsonValueKind.Number ? (float)e.GetDouble() : defaultValue;
        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) => Values.TryGetValue(key, out var e) && e.ValueKind == JsonValueKind.String ? e.GetString() : defaultValue;
        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void DeleteKey(string key) { Values.Remove(key); Save(); }
        public static void DeleteAll() { Values.Clear(); Save(); }
        public static void Save() => File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
        /// <summary>Forgets the cached values so that they are read again from persistentDataPath.</summary>
        public static void Reload() => values = null;
    }

    public partial class TextAsset : Object
    {
        readonly byte[] data;
        public TextAsset() : this("") { }
        public TextAsset(string text) { data = System.Text.Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(byte[] bytes) { data = bytes; }
        public string text => System.Text.Encoding.UTF8.GetString(data);
        public byte[] bytes => data;
        public long dataSize => data.Length;
        public override string ToString() => text;
    }

    public static partial class Resources
    {
        /// <summary>The folder that Resources.Load reads (src/Resources copied beside the build).</summary>
        public static string Root = Path.Combine(AppContext.BaseDirectory, "Resources");
        static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        static string FindFile(string path)
        {
            if (!Directory.Exists(Root)) return null;
            var dir = Path.Combine(Root, Path.GetDirectoryName(path) ?? "");
            if (!Directory.Exists(dir)) return null;
            var name = Path.GetFileName(path);
            return Directory.GetFiles(dir).Where(f => Path.GetFileNameWithoutExtension(f) == name || Path.GetFileName(f) == name || Path.GetFileName(f) == name + ".asset.json").OrderBy(f => f.Length).FirstOrDefault();
        }

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        public static Object Load(string path) => Load(path, typeof(Object));
        public static Object Load(string path, Type systemTypeInstance)
        {
            var file = FindFile(path);
            if (file == null) return null;
            var key = file + "|" + systemTypeInstance.FullName;
            if (loaded.TryGetValue(key, out var o) && o) return o;
            o = LoadFile(file, systemTypeInstance);
            if (o != null) loaded[key] = o;
            return o;
        }

        static Object LoadFile(string file, Type type)
        {
            var name = Path.GetFileNameWithoutExtension(file);
            if (type == typeof(TextAsset) || (type == typeof(Object) && !file.EndsWith(".asset.json")))
                return new TextAsset(File.ReadAllBytes(file)) { name = name };
            if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                var json = JsonNode.Parse(File.ReadAllText(file)) as JsonObject;
                var actual = type;
                if (json != null && json["$type"] != null)
                    actual = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(json["$type"].GetValue<string>())).FirstOrDefault(t => t != null) ?? type;
                if (!type.IsAssignableFrom(actual) || actual.IsAbstract) return null;
                var so = ScriptableObject.CreateInstance(actual);
                so.name = name.Replace(".asset", "");
                JsonUtility.FromJsonOverwrite(File.ReadAllText(file), so);
                return so;
            }
            if (typeof(Component).IsAssignableFrom(type) || type == typeof(GameObject))
            {
                // a prefab: a blank placeholder object holding the asked component
                var go = new GameObject(name);
                go.SetActive(false);
                return type == typeof(GameObject) ? go : go.AddComponent(type);
            }
            try { var o = (Object)Activator.CreateInstance(type, true); o.name = name; return o; } catch { return null; }
        }

        public static T[] LoadAll<T>(string path) where T : Object => LoadAll(path, typeof(T)).Cast<T>().ToArray();
        public static Object[] LoadAll(string path) => LoadAll(path, typeof(Object));
        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            var dir = Path.Combine(Root, path ?? "");
            if (!Directory.Exists(dir)) { var single = Load(path, systemTypeInstance); return single == null ? new Object[0] : new[] { single }; }
            return Directory.GetFiles(dir, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal)
                .Select(f => Load(Path.GetRelativePath(Root, f).Replace('\\', '/').Replace(".asset.json", "").Replace(Path.GetExtension(f), ""), systemTypeInstance))
                .Where(o => o != null).Distinct().ToArray();
        }
        /// <summary>
        /// Unity loads asynchronously and isDone starts false; here the asset is loaded before the
        /// call returns, and the request is already done.
        /// </summary>
        public static ResourceRequest LoadAsync<T>(string path) where T : Object => new ResourceRequest(Load<T>(path));
        public static ResourceRequest LoadAsync(string path) => new ResourceRequest(Load(path));
        /// <summary>
        /// An empty body: Unity unloads the asset from memory, while here it stays loaded and stays
        /// in the Load cache.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload) { }
        /// <summary>
        /// Unity unloads unreferenced assets as a background operation; the stub frees nothing and
        /// returns an operation that is already done.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation { isDone = true };
    }

    public class ResourceRequest : AsyncOperation
    {
        public Object asset { get; }
        internal ResourceRequest(Object asset) { this.asset = asset; isDone = true; }
    }

    /// <summary>Serializes the public and [SerializeField] fields of an object to JSON and back, as Unity does.</summary>
    public static partial class JsonUtility
    {
        static IEnumerable<FieldInfo> Fields(Type t)
        {
            var list = new List<FieldInfo>();
            for (var x = t; x != null && x != typeof(object) && x != typeof(Object) && x != typeof(ScriptableObject) && x != typeof(MonoBehaviour); x = x.BaseType)
                list.InsertRange(0, x.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(f => !f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.GetCustomAttribute<SerializeField>() != null)));
            return list;
        }

        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint) => obj == null ? "" : ToNode(obj, obj.GetType())?.ToJsonString(new JsonSerializerOptions { WriteIndented = prettyPrint }) ?? "{}";

        static JsonNode ToNode(object v, Type t)
        {
            if (v == null) return null;
            if (v is Object uo && !(v is ScriptableObject)) return null;
            if (t == typeof(string) || t.IsPrimitive || t.IsEnum || t == typeof(decimal))
                return JsonValue.Create(t.IsEnum ? Convert.ToInt32(v) : v);
            if (v is System.Collections.IList list)
            {
                var et = t.IsArray ? t.GetElementType() : t.GetGenericArguments().FirstOrDefault() ?? typeof(object);
                var arr = new JsonArray();
                foreach (var e in list) arr.Add(ToNode(e, et));
                return arr;
            }
            var o = new JsonObject();
            foreach (var f in Fields(t)) o[f.Name] = ToNode(f.GetValue(v), f.FieldType);
            return o;
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        public static object FromJson(string json, Type type)
        {
            var node = JsonNode.Parse(json);
            return FromNode(node, type, null);
        }
        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (JsonNode.Parse(json) is JsonObject o) Fill(o, objectToOverwrite);
        }

        static void Fill(JsonObject o, object target)
        {
            foreach (var f in Fields(target.GetType()))
                if (o.TryGetPropertyValue(f.Name, out var n)) f.SetValue(target, FromNode(n, f.FieldType, f.GetValue(target)));
        }

        static object FromNode(JsonNode n, Type t, object existing)
        {
            if (n == null) return t.IsValueType ? Activator.CreateInstance(t) : null;
            if (t == typeof(string)) return n.GetValueKind() == JsonValueKind.String ? n.GetValue<string>() : n.ToJsonString();
            if (t.IsEnum) return n.GetValueKind() == JsonValueKind.String ? Enum.Parse(t, n.GetValue<string>()) : Enum.ToObject(t, n.GetValue<long>());
            if (t == typeof(bool)) return n.GetValue<bool>();
            if (t.IsPrimitive || t == typeof(decimal)) return Convert.ChangeType(n.GetValue<double>(), t, System.Globalization.CultureInfo.InvariantCulture);
            if (typeof(Object).IsAssignableFrom(t) && !typeof(ScriptableObject).IsAssignableFrom(t))
                return n.GetValueKind() == JsonValueKind.String ? Resources.Load(n.GetValue<string>(), t) : null;
            if (typeof(ScriptableObject).IsAssignableFrom(t) && n.GetValueKind() == JsonValueKind.String) return Resources.Load(n.GetValue<string>(), t);
            if (t.IsArray)
            {
                var arr = (JsonArray)n; var et = t.GetElementType();
                var a = Array.CreateInstance(et, arr.Count);
                for (int i = 0; i < arr.Count; i++) a.SetValue(FromNode(arr[i], et, null), i);
                return a;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var arr = (JsonArray)n; var et = t.GetGenericArguments()[0];
                var l = (System.Collections.IList)Activator.CreateInstance(t);
                foreach (var e in arr) l.Add(FromNode(e, et, null));
                return l;
            }
            var target = existing ?? (typeof(ScriptableObject).IsAssignableFrom(t) ? ScriptableObject.CreateInstance(t) : t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null ? Activator.CreateInstance(t, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t));
            if (n is JsonObject jo) Fill(jo, target);
            return target;
        }
    }
}
