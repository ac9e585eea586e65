// Stand-in for the Unity engine: Object, GameObject, Component, Behaviour, MonoBehaviour, ScriptableObject.
// Objects live in this process; lifecycle messages (Awake, OnEnable, Start, Update, ...) are sent by Engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }
    public enum FindObjectsSortMode { None, InstanceID }
    public enum FindObjectsInactive { Exclude, Include }
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public partial class Object
    {
        static int nextId = 1;
        readonly int instanceId = nextId++;
        internal bool destroyed;
        string objectName;

        public virtual string name { get => objectName; set => objectName = value; }
        public HideFlags hideFlags { get; set; }
        public int GetInstanceID() => instanceId;
        public override int GetHashCode() => instanceId;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
        /// <summary>
        /// Gives the short type name, as in "Cube (GameObject)"; Unity writes the full type name,
        /// as in "Cube (UnityEngine.GameObject)".
        /// </summary>
        public override string ToString() => name + " (" + GetType().Name + ")";

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static bool operator ==(Object x, Object y)
        {
            bool xn = IsNull(x), yn = IsNull(y);
            if (xn || yn) return xn && yn;
            return ReferenceEquals(x, y);
        }
        public static bool operator !=(Object x, Object y) => !(x == y);
        public static implicit operator bool(Object exists) => !IsNull(exists);

        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            if (t > 0f) Engine.Schedule(Time.time + t, () => Destroy(obj));
            else Engine.DestroyAtEndOfFrame(obj);
        }
        public static void DestroyImmediate(Object obj) { DestroyImmediate(obj, false); }
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) { if (!IsNull(obj)) Engine.DestroyNow(obj); }
        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.dontDestroyOnLoad = true;
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Engine.Clone(original, null, false, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Engine.Clone(original, parent, false, null);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Engine.Clone(original, parent, worldPositionStays, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Engine.Clone(original, null, false, (position, rotation));
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Engine.Clone(original, parent, false, (position, rotation));
        public static Object Instantiate(Object original) => Engine.Clone(original, null, false, null);
        public static Object Instantiate(Object original, Transform parent) => Engine.Clone(original, parent, false, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Engine.Clone(original, null, false, (position, rotation));

        public static T FindObjectOfType<T>() where T : Object => FindObjectOfType<T>(false);
        public static T FindObjectOfType<T>(bool includeInactive) where T : Object => (T)FindObjectOfType(typeof(T), includeInactive);
        public static Object FindObjectOfType(Type type) => FindObjectOfType(type, false);
        public static Object FindObjectOfType(Type type, bool includeInactive) => FindObjectsOfType(type, includeInactive).FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType(typeof(T), false).Cast<T>().ToArray();
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object => FindObjectsOfType(typeof(T), includeInactive).Cast<T>().ToArray();
        public static Object[] FindObjectsOfType(Type type) => FindObjectsOfType(type, false);
        /// <summary>An array of the type asked for, as Unity's is (so that `as T[]` holds).</summary>
        public static Object[] FindObjectsOfType(Type type, bool includeInactive)
        {
            var found = Engine.FindAll(type, includeInactive).ToArray();
            var typed = typeof(Object).IsAssignableFrom(type) ? (Object[])Array.CreateInstance(type, found.Length) : new Object[found.Length];
            Array.Copy(found, typed, found.Length);
            return typed;
        }
        public static T FindFirstObjectByType<T>() where T : Object => FindObjectOfType<T>();
        public static T FindFirstObjectByType<T>(FindObjectsInactive findObjectsInactive) where T : Object => FindObjectOfType<T>(findObjectsInactive == FindObjectsInactive.Include);
        public static T FindAnyObjectByType<T>() where T : Object => FindObjectOfType<T>();
        public static T FindAnyObjectByType<T>(FindObjectsInactive findObjectsInactive) where T : Object => FindObjectOfType<T>(findObjectsInactive == FindObjectsInactive.Include);
        /// <summary>
        /// Here and in the next overload the sort mode is ignored, so objects come in the order
        /// Engine.FindAll gives them; Unity sorts them by instance ID when InstanceID is asked for.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object => FindObjectsOfType<T>();
        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : Object => FindObjectsOfType<T>(findObjectsInactive == FindObjectsInactive.Include);
    }

    public partial class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfValue = true;
        internal bool dontDestroyOnLoad;
        internal SceneManagement.Scene sceneValue;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, new Type[0]) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            sceneValue = SceneManagement.SceneManager.GetActiveScene();
            var t = new Transform();
            t.gameObjectValue = this;
            this.components.Add(t);
            Engine.Register(this);
            foreach (var c in components) AddComponent(c);
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        public bool activeSelf => activeSelfValue;
        public bool activeInHierarchy => !destroyed && activeSelfValue && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public bool isStatic { get; set; }
        public int layer { get; set; }
        public string tag { get; set; } = "Untagged";
        public SceneManagement.Scene scene => transform.root.gameObject.sceneValue;
        /// <summary>
        /// This is a plain string compare, so a tag that is not defined just gives false in this
        /// stub, where Unity reports an error for it.
        /// </summary>
        public bool CompareTag(string tag) => this.tag == tag;

        public void SetActive(bool value)
        {
            if (activeSelfValue == value) return;
            bool was = activeInHierarchy;
            activeSelfValue = value;
            bool now = activeInHierarchy;
            if (was != now) Engine.HierarchyActiveChanged(this, now);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type componentType)
        {
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var rt in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (rt != null && !rt.IsAbstract && GetComponent(rt) == null) AddComponent(rt);
            var c = (Component)Activator.CreateInstance(componentType, true);
            if (c is Transform t) return UseTransform(t);
            Engine.FillSerializedFields(c);
            c.gameObjectValue = this;
            components.Add(c);
            Engine.ComponentAdded(c);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed);
        public Component GetComponent(string type) => components.FirstOrDefault(c => c.GetType().Name == type && !c.destroyed);
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null && !(component is Object o && !o); }
        public T[] GetComponents<T>() => components.Where(c => c is T && !c.destroyed).Cast<T>().ToArray();
        public Component[] GetComponents(Type type) => components.Where(c => type.IsInstanceOfType(c) && !c.destroyed).ToArray();
        public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(GetComponents<T>()); }
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public Component GetComponentInChildren(Type type) => GetComponentInChildren(type, false);
        public Component GetComponentInChildren(Type type, bool includeInactive) => Engine.InChildren(this, includeInactive).SelectMany(g => g.GetComponents(type)).FirstOrDefault();
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => Engine.InChildren(this, includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray();
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(GetComponentsInChildren<T>(includeInactive)); }
        public void GetComponentsInChildren<T>(List<T> results) => GetComponentsInChildren(false, results);
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => Engine.InChildren(this, includeInactive).SelectMany(g => g.GetComponents(type)).ToArray();
        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive) => GetComponentsInParent<T>(includeInactive).FirstOrDefault();
        public Component GetComponentInParent(Type type) => Engine.InParents(this, false).SelectMany(g => g.GetComponents(type)).FirstOrDefault();
        public T[] GetComponentsInParent<T>() => GetComponentsInParent<T>(false);
        public T[] GetComponentsInParent<T>(bool includeInactive) => Engine.InParents(this, includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray();

        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);
        /// <summary>
        /// The options are ignored, so no receiver is needed and a missing one is not reported;
        /// under RequireReceiver, Unity logs an error when no component has the method.
        /// </summary>
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            foreach (var c in components.ToArray()) Engine.SendMessage(c, methodName, value);
        }
        public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            foreach (var g in Engine.InChildren(this, false).ToArray()) g.SendMessage(methodName, parameter, options);
        }

        public static GameObject Find(string name)
        {
            if (name.Contains("/"))
            {
                var parts = name.TrimStart('/').Split('/');
                foreach (var root in Engine.AllGameObjects().Where(g => g.transform.parent == null && g.activeInHierarchy && g.name == parts[0]))
                {
                    var t = parts.Length == 1 ? root.transform : root.transform.Find(string.Join("/", parts.Skip(1)));
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            return Engine.AllGameObjects().FirstOrDefault(g => g.activeInHierarchy && g.name == name);
        }
        public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);
        public static GameObject FindGameObjectWithTag(string tag) => Engine.AllGameObjects().FirstOrDefault(g => g.activeInHierarchy && g.tag == tag);
        public static GameObject[] FindGameObjectsWithTag(string tag) => Engine.AllGameObjects().Where(g => g.activeInHierarchy && g.tag == tag).ToArray();
        /// <summary>
        /// Gives a bare GameObject named after the type, with only its Transform; Unity's primitive
        /// also gets a MeshFilter, a MeshRenderer and a collider.
        /// </summary>
        public static GameObject CreatePrimitive(PrimitiveType type) => new GameObject(type.ToString());
    }

    public class MissingReferenceException : Exception
    {
        public MissingReferenceException(string message) : base(message) { }
    }

    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

    public partial class Component : Object
    {
        internal GameObject gameObjectValue;
        /// <summary>The object it is on; on a destroyed component Unity throws, as here.</summary>
        public GameObject gameObject => destroyed ? throw new MissingReferenceException("The object of type '" + GetType().Name + "' has been destroyed but you are still trying to access it.") : gameObjectValue;
        /// <summary>
        /// Still returns the transform after the component is destroyed, where Unity throws a
        /// MissingReferenceException.
        /// </summary>
        public Transform transform => gameObjectValue?.transform;
        public override string name { get => gameObjectValue?.name; set { if (gameObjectValue != null) gameObjectValue.name = value; } }
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }
        public bool CompareTag(string tag) => gameObject.CompareTag(tag);

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => gameObject.GetComponent(type);
        public Component GetComponent(string type) => gameObject.GetComponent(type);
        public bool TryGetComponent<T>(out T component) => gameObject.TryGetComponent(out component);
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public Component[] GetComponents(Type type) => gameObject.GetComponents(type);
        public void GetComponents<T>(List<T> results) => gameObject.GetComponents(results);
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => gameObject.GetComponentInChildren<T>(includeInactive);
        public Component GetComponentInChildren(Type type) => gameObject.GetComponentInChildren(type);
        public Component GetComponentInChildren(Type type, bool includeInactive) => gameObject.GetComponentInChildren(type, includeInactive);
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) => gameObject.GetComponentsInChildren(includeInactive, results);
        public void GetComponentsInChildren<T>(List<T> results) => gameObject.GetComponentsInChildren(results);
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => gameObject.GetComponentsInChildren(type, includeInactive);
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
        public T GetComponentInParent<T>(bool includeInactive) => gameObject.GetComponentInParent<T>(includeInactive);
        public Component GetComponentInParent(Type type) => gameObject.GetComponentInParent(type);
        public T[] GetComponentsInParent<T>() => gameObject.GetComponentsInParent<T>();
        public T[] GetComponentsInParent<T>(bool includeInactive) => gameObject.GetComponentsInParent<T>(includeInactive);
        public void SendMessage(string methodName) => gameObject.SendMessage(methodName);
        public void SendMessage(string methodName, object value) => gameObject.SendMessage(methodName, value);
        public void SendMessage(string methodName, object value, SendMessageOptions options) => gameObject.SendMessage(methodName, value, options);
        public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            foreach (var g in Engine.InParents(gameObject, false).ToArray()) g.SendMessage(methodName, value, options);
        }
        public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => gameObject.BroadcastMessage(methodName, parameter, options);
    }

    public partial class Behaviour : Component
    {
        internal bool enabledValue = true;
        public bool enabled
        {
            get => enabledValue;
            set
            {
                if (enabledValue == value) return;
                enabledValue = value;
                if (!destroyed && gameObjectValue != null && gameObjectValue.activeInHierarchy) Engine.EnabledChanged(this, value);
            }
        }
        public bool isActiveAndEnabled => !destroyed && enabledValue && gameObjectValue != null && gameObjectValue.activeInHierarchy;
    }

    public partial class MonoBehaviour : Behaviour
    {
        public bool useGUILayout { get; set; } = true;
        public static void print(object message) => Debug.Log(message);

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return new Coroutine(this, routine) { finished = true };
            }
            return Engine.StartCoroutine(this, routine);
        }
        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
        public Coroutine StartCoroutine(string methodName, object value)
        {
            var m = Engine.FindMethod(GetType(), methodName);
            var routine = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value });
            return StartCoroutine(routine);
        }
        public void StopCoroutine(Coroutine routine) => Engine.StopCoroutine(this, routine);
        public void StopCoroutine(IEnumerator routine) => Engine.StopCoroutine(this, routine);
        public void StopCoroutine(string methodName) => Engine.StopCoroutine(this, methodName);
        public void StopAllCoroutines() => Engine.StopAllCoroutines(this);

        public void Invoke(string methodName, float time) => Engine.AddInvoke(this, methodName, time, -1f);
        public void InvokeRepeating(string methodName, float time, float repeatRate) => Engine.AddInvoke(this, methodName, time, repeatRate);
        public void CancelInvoke() => Engine.CancelInvoke(this, null);
        public void CancelInvoke(string methodName) => Engine.CancelInvoke(this, methodName);
        public bool IsInvoking() => Engine.IsInvoking(this, null);
        public bool IsInvoking(string methodName) => Engine.IsInvoking(this, methodName);
    }

    public partial class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            Engine.FillSerializedFields(so);
            so.name = "";
            Engine.SendMessage(so, "Awake", null);
            Engine.SendMessage(so, "OnEnable", null);
            return so;
        }
    }
}
