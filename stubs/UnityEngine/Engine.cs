// Stand-in for the Unity engine's player loop. Engine.RunFrames(n) runs n frames in Unity's order:
// Start, FixedUpdate, Update, coroutines (yield null / WaitForSeconds / WaitUntil), Invoke, LateUpdate,
// end-of-frame coroutines, then objects destroyed during the frame. Time advances by Engine.FrameTime a frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static partial class Engine
    {
        public static float FrameTime = 0.02f;
        /// <summary>Raised at each fixed step after FixedUpdate (the physics stand-in hooks here).</summary>
        public static event Action FixedStep;
        public static int FrameCount => Time.frameCount;

        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly HashSet<Component> awoken = new HashSet<Component>();
        static readonly List<MonoBehaviour> toStart = new List<MonoBehaviour>();
        static readonly HashSet<Component> started = new HashSet<Component>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(MonoBehaviour owner, string method, float at, float repeat)> invokes = new List<(MonoBehaviour, string, float, float)>();
        static readonly List<(float at, Action action, bool unscaled)> scheduled = new List<(float, Action, bool)>();
        static readonly List<Object> toDestroy = new List<Object>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        internal static void Register(GameObject go) => objects.Add(go);
        internal static IEnumerable<GameObject> AllGameObjects() => objects.Where(o => !o.destroyed).ToArray();

        internal static IEnumerable<Object> FindAll(Type type, bool includeInactive)
        {
            foreach (var go in AllGameObjects())
            {
                if (!includeInactive && !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) yield return go;
                foreach (var c in go.components.ToArray())
                    if (!c.destroyed && type.IsInstanceOfType(c) && (includeInactive || !(c is Behaviour b) || b.enabled)) yield return c;
            }
        }

        internal static IEnumerable<GameObject> InChildren(GameObject go, bool includeInactive)
        {
            if (!includeInactive && !go.activeSelf) yield break;
            yield return go;
            foreach (var child in go.transform.children.ToArray())
                foreach (var g in InChildren(child.gameObject, includeInactive)) yield return g;
        }

        internal static IEnumerable<GameObject> InParents(GameObject go, bool includeInactive)
        {
            for (var t = go.transform; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy) yield return t.gameObject;
        }

        public static MethodInfo FindMethod(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out var m)) return m;
            for (var t = type; t != null && m == null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(x => x.Name == name && x.GetParameters().Length <= 1).OrderBy(x => x.GetParameters().Length).FirstOrDefault();
            return methods[(type, name)] = m;
        }

        internal static void SendMessage(Object target, string name, object arg)
        {
            var m = FindMethod(target.GetType(), name);
            if (m == null) return;
            var result = m.Invoke(target, m.GetParameters().Length == 0 ? null : new[] { arg });
            if (result is IEnumerator e && target is MonoBehaviour mb && !mb.destroyed && mb.gameObject.activeInHierarchy) StartCoroutine(mb, e);
        }

        internal static void SendMessageSafe(Component c, string name) => Call(c, name);

        static void Call(Component c, string name)
        {
            try { SendMessage(c, name, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
        }

        static void Awake(Component c)
        {
            if (!awoken.Add(c)) return;
            Call(c, "Awake");
        }

        internal static void ComponentAdded(Component c)
        {
            if (!c.gameObject.activeInHierarchy) return;
            Awake(c);
            if (c.destroyed) return;
            if (c is Behaviour b && b.enabled) { Call(c, "OnEnable"); if (c is MonoBehaviour mb) toStart.Add(mb); }
        }

        internal static void HierarchyActiveChanged(GameObject go, bool active)
        {
            var list = new List<GameObject>();
            Collect(go, list);
            if (active)
            {
                foreach (var g in list) foreach (var c in g.components.ToArray()) if (!c.destroyed) Awake(c);
                foreach (var g in list)
                    foreach (var c in g.components.ToArray())
                        if (!c.destroyed && c is Behaviour b && b.enabled && g.activeInHierarchy)
                        {
                            Call(c, "OnEnable");
                            if (c is MonoBehaviour mb && !started.Contains(mb) && !toStart.Contains(mb)) toStart.Add(mb);
                        }
            }
            else
            {
                foreach (var g in list)
                    foreach (var c in g.components.ToArray())
                        if (c is Behaviour b && b.enabled && awoken.Contains(c))
                        {
                            Call(c, "OnDisable");
                            if (c is MonoBehaviour mb) coroutines.RemoveAll(r => r.owner == mb);
                        }
            }
        }

        static void Collect(GameObject go, List<GameObject> list)
        {
            list.Add(go);
            foreach (var child in go.transform.children.ToArray())
                if (child.gameObject.activeSelf) Collect(child.gameObject, list);
        }

        internal static void EnabledChanged(Behaviour b, bool enabled)
        {
            if (enabled)
            {
                Awake(b);
                Call(b, "OnEnable");
                if (b is MonoBehaviour mb && !started.Contains(mb) && !toStart.Contains(mb)) toStart.Add(mb);
            }
            else Call(b, "OnDisable");
        }

        internal static void DestroyAtEndOfFrame(Object obj) { if (!toDestroy.Contains(obj)) toDestroy.Add(obj); }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                foreach (var child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
                foreach (var c in go.components.ToArray().Reverse())
                {
                    if (c is Behaviour b && b.enabled && go.activeInHierarchy && awoken.Contains(c)) Call(c, "OnDisable");
                    if (awoken.Contains(c)) Call(c, "OnDestroy");
                    c.destroyed = true;
                    Forget(c);
                }
                go.destroyed = true;
                go.transform.SetParent(null);
                objects.Remove(go);
            }
            else if (obj is Component c)
            {
                if (c is Transform) { DestroyNow(c.gameObject); return; }
                if (c is Behaviour b && b.enabled && c.gameObject.activeInHierarchy && awoken.Contains(c)) Call(c, "OnDisable");
                if (awoken.Contains(c)) Call(c, "OnDestroy");
                c.destroyed = true;
                c.gameObjectValue.components.Remove(c);
                Forget(c);
            }
            else
            {
                SendMessage(obj, "OnDestroy", null);
                obj.destroyed = true;
            }
        }

        static void Forget(Component c)
        {
            awoken.Remove(c);
            started.Remove(c);
            if (c is MonoBehaviour mb) { toStart.Remove(mb); coroutines.RemoveAll(r => r.owner == mb); invokes.RemoveAll(i => i.owner == mb); }
        }

        /// <summary>Destroys every object (not those kept with DontDestroyOnLoad unless all is true); used by scene loads and tests.</summary>
        public static void Clear(bool all)
        {
            UnitySynchronizationContext.Install();
            foreach (var go in objects.OrderBy(g => g.dontDestroyOnLoad).ToArray()) // the scenes' objects before the kept ones, as Unity ends them
                if (!go.destroyed && go.transform.parent == null && (all || !go.dontDestroyOnLoad)) DestroyNow(go);
            if (all) { coroutines.Clear(); invokes.Clear(); scheduled.Clear(); toDestroy.Clear(); toStart.Clear(); SceneManagement.SceneManager.pending.Clear(); foreach (var a in InputSystem.InputSystem.enabledActions.ToArray()) a.Forget(); }
        }

        // ---- cloning (Instantiate) ----
        internal static Object Clone(Object original, Transform parent, bool worldPositionStays, (Vector3 pos, Quaternion rot)? at)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is GameObject go) return CloneGameObject(go, parent, at);
            if (original is Component c) return CloneGameObject(c.gameObject, parent, at).GetComponent(c.GetType());
            // Assets that are not GameObjects or components get only a memberwise copy here, so
            // their list and array fields stay shared with the original, whereas Unity's
            // Instantiate copies their serialized data.
            var copy = (Object)MemberwiseCloneOf(original);
            copy.name = original.name + "(Clone)";
            return copy;
        }

        static readonly MethodInfo memberwise = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
        static object MemberwiseCloneOf(object o) => memberwise.Invoke(o, null);

        static GameObject CloneGameObject(GameObject original, Transform parent, (Vector3 pos, Quaternion rot)? at)
        {
            var map = new Dictionary<object, object>();
            var copy = CopyTree(original, map);
            copy.name = original.name + "(Clone)";
            // point references to the original's own parts at the copy's parts
            foreach (var pair in map.ToArray())
                if (pair.Value is Component comp && !(comp is Transform)) Remap(comp, map);
            var t = copy.transform;
            t.parentValue = null;
            // worldPositionStays is never read, so the copy always keeps its local position under
            // the new parent, unlike Unity's Instantiate, which with it true keeps the copy's
            // world position instead.
            if (parent != null) t.SetParent(parent, false);
            if (at.HasValue) { t.position = at.Value.pos; t.rotation = at.Value.rot; }
            if (copy.activeInHierarchy) Activate(copy);
            return copy;
        }

        static GameObject CopyTree(GameObject original, Dictionary<object, object> map)
        {
            var copy = (GameObject)MemberwiseCloneOf(original);
            typeof(GameObject).GetField("components", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(copy, new List<Component>());
            copy.name = original.name;
            map[original] = copy;
            foreach (var c in original.components)
            {
                var cc = CloneComponent(c);
                cc.gameObjectValue = copy;
                copy.components.Add(cc);
                map[c] = cc;
            }
            var t = copy.transform;
            t.children = new List<Transform>();
            foreach (var child in original.transform.children)
            {
                var cg = CopyTree(child.gameObject, map);
                cg.transform.parentValue = t;
                t.children.Add(cg.transform);
            }
            objects.Add(copy);
            return copy;
        }

        static void Remap(Component comp, Dictionary<object, object> map)
        {
            for (var type = comp.GetType(); type != null && type != typeof(Component); type = type.BaseType)
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly && f.DeclaringType.Assembly == typeof(Engine).Assembly) continue;
                    var v = f.GetValue(comp);
                    if (v != null && map.TryGetValue(v, out var nv)) f.SetValue(comp, nv);
                    else if (v is Events.UnityEventBase e) f.SetValue(comp, e.CopyFor(map));
                    else if (v != null && !f.IsInitOnly && f.DeclaringType.Assembly != typeof(Engine).Assembly && (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsNotSerialized)
                        f.SetValue(comp, CopyData(v, map, 10));
                }
        }

        // The references in a clone's serialized data (arrays, lists, [Serializable] classes and structs, at any depth) point
        // at the clone's own parts, as Unity's Instantiate does; what holds them is copied, so the original keeps its own.
        static object CopyData(object v, Dictionary<object, object> map, int depth)
        {
            if (v == null || depth == 0) return v;
            if (map.TryGetValue(v, out var nv)) return nv;
            if (v is Events.UnityEventBase ev) return ev.CopyFor(map);
            var t = v.GetType();
            if (v is Array a && t.GetArrayRank() == 1)
            {
                var c = (Array)a.Clone();
                for (int i = 0; i < c.Length; i++) c.SetValue(CopyData(a.GetValue(i), map, depth - 1), i);
                return c;
            }
            if (v is System.Collections.IList l && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var c = (System.Collections.IList)Activator.CreateInstance(t);
                foreach (var e in l) c.Add(CopyData(e, map, depth - 1));
                return c;
            }
            if (v is Object || t.IsPrimitive || t.IsEnum || !t.IsSerializable || t.Assembly == typeof(Engine).Assembly || t.Assembly == typeof(object).Assembly) return v;
            var copy = MemberwiseCloneOf(v);
            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                if (!f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsNotSerialized)
                    f.SetValue(copy, CopyData(f.GetValue(copy), map, depth - 1));
            return copy;
        }

        static void Activate(GameObject go)
        {
            var list = new List<GameObject>();
            Collect(go, list);
            foreach (var g in list) foreach (var c in g.components.ToArray()) if (!c.destroyed && g.activeInHierarchy) Awake(c);
            foreach (var g in list)
                foreach (var c in g.components.ToArray())
                    if (!c.destroyed && c is Behaviour b && b.enabled && g.activeInHierarchy)
                    {
                        Call(c, "OnEnable");
                        if (c is MonoBehaviour mb) toStart.Add(mb);
                    }
        }

        // ---- coroutines ----
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine(owner, routine);
            Step(co);
            if (!co.finished) coroutines.Add(co);
            return co;
        }

        internal static void StopCoroutine(MonoBehaviour owner, Coroutine co) { if (co != null) { co.finished = true; coroutines.Remove(co); } }
        internal static void StopCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (var co in coroutines.Where(c => c.owner == owner && c.stack.Contains(routine)).ToArray()) StopCoroutine(owner, co);
        }
        internal static void StopCoroutine(MonoBehaviour owner, string name)
        {
            foreach (var co in coroutines.Where(c => c.owner == owner && c.stack.Count > 0 && c.stack.Last().GetType().Name.Contains("<" + name + ">")).ToArray()) StopCoroutine(owner, co);
        }
        internal static void StopAllCoroutines(MonoBehaviour owner)
        {
            foreach (var co in coroutines.Where(c => c.owner == owner).ToArray()) StopCoroutine(owner, co);
        }

        static bool Waiting(Coroutine co, bool endOfFrame)
        {
            switch (co.waitFor)
            {
                case null: return false;
                case WaitForEndOfFrame _: return !endOfFrame;
                case WaitForSeconds w: return Time.time < co.waitUntil;
                case WaitForSecondsRealtime w: return Time.realtimeSinceStartup < co.waitUntil;
                case CustomYieldInstruction c: return c.keepWaiting;
                case Coroutine other: return !other.finished;
                case AsyncOperation op: return !op.isDone;
                default: return false;
            }
        }

        static void Step(Coroutine co)
        {
            while (co.stack.Count > 0)
            {
                var top = co.stack[co.stack.Count - 1];
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); co.finished = true; return; }
                if (co.finished) return;
                if (!more) { co.stack.RemoveAt(co.stack.Count - 1); continue; }
                var y = top.Current;
                if (y is IEnumerator nested && !(y is WaitForSecondsRealtime)) { co.stack.Add(nested); continue; }
                co.waitFor = y;
                if (y is WaitForSeconds w) co.waitUntil = Time.time + w.seconds;
                if (y is WaitForSecondsRealtime wr) co.waitUntil = Time.realtimeSinceStartup + wr.waitTime;
                return;
            }
            co.finished = true;
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (var co in coroutines.ToArray())
            {
                if (co.finished || co.owner == null || co.owner.destroyed) { coroutines.Remove(co); continue; }
                if (endOfFrame != co.waitFor is WaitForEndOfFrame) continue;
                if (Waiting(co, endOfFrame)) continue;
                co.waitFor = null;
                Step(co);
                if (co.finished) coroutines.Remove(co);
            }
        }

        // ---- Invoke and timers ----
        internal static void AddInvoke(MonoBehaviour owner, string method, float time, float repeat) => invokes.Add((owner, method, Time.time + Math.Max(0f, time), repeat));
        internal static void CancelInvoke(MonoBehaviour owner, string method) => invokes.RemoveAll(i => i.owner == owner && (method == null || i.method == method));
        internal static bool IsInvoking(MonoBehaviour owner, string method) => invokes.Any(i => i.owner == owner && (method == null || i.method == method));
        internal static void Schedule(float at, Action action, bool unscaled = false) => scheduled.Add((at, action, unscaled)); // unscaled: at is in real time (scene loads go on while the game is paused)

        static void RunInvokes()
        {
            foreach (var inv in invokes.ToArray())
            {
                if (inv.at > Time.time + 1e-5f) continue;
                invokes.Remove(inv);
                if (inv.owner == null) continue;
                if (inv.repeat > 0f) invokes.Add((inv.owner, inv.method, inv.at + inv.repeat, inv.repeat));
                Call(inv.owner, inv.method);
            }
            foreach (var s in scheduled.Where(s => s.at <= (s.unscaled ? Time.unscaledTime : Time.time) + 1e-5f).ToArray())
            {
                scheduled.Remove(s);
                s.action();
            }
        }

        // ---- the frame ----
        static IEnumerable<MonoBehaviour> Active() =>
            AllGameObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<MonoBehaviour>().ToArray())
                .Where(b => b.enabled && !b.destroyed && started.Contains(b)).OrderBy(b => ExecutionOrder(b.GetType())).ToArray();

        /// <summary>A script's place in the frame ([DefaultExecutionOrder], 0 by default); equal places keep the objects' order.</summary>
        static int ExecutionOrder(Type type) => orders.TryGetValue(type, out var order) ? order : orders[type] = type.GetCustomAttribute<DefaultExecutionOrder>(true)?.order ?? 0;
        static readonly Dictionary<Type, int> orders = new Dictionary<Type, int>();

        static void Broadcast(string message)
        {
            foreach (var b in Active()) if (b.isActiveAndEnabled) Call(b, message);
        }

        /// <summary>Runs the given number of frames.</summary>
        public static void RunFrames(int count)
        {
            for (int i = 0; i < count; i++) RunFrame();
        }

        /// <summary>Runs frames until the condition holds or maxFrames have run; answers whether it holds.</summary>
        public static bool RunUntil(Func<bool> condition, int maxFrames)
        {
            for (int i = 0; i < maxFrames && !condition(); i++) RunFrame();
            return condition();
        }

        public static void RunFrame()
        {
            Time.Advance(FrameTime);
            while (toStart.Count > 0)
            {
                var list = toStart.ToArray();
                toStart.Clear();
                foreach (var b in list)
                    if (!b.destroyed && b.isActiveAndEnabled && started.Add(b)) Call(b, "Start");
                    else if (!b.destroyed && !started.Contains(b)) { /* waits until enabled */ }
            }
            // FixedUpdate and the fixed step run exactly once a frame whatever fixedDeltaTime and
            // FrameTime are, whereas Unity runs as many fixed steps as the elapsed time calls for,
            // possibly none.
            Time.inFixedTimeStep = true;
            Broadcast("FixedUpdate");
            FixedStep?.Invoke();
            Time.inFixedTimeStep = false;
            Broadcast("Update");
            UnitySynchronizationContext.Run();
            RunCoroutines(false);
            RunInvokes();
            Broadcast("LateUpdate");
            RunCoroutines(true);
            foreach (var o in toDestroy.ToArray()) DestroyNow(o);
            toDestroy.Clear();
        }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly List<IEnumerator> stack = new List<IEnumerator>();
        internal object waitFor;
        internal float waitUntil;
        internal bool finished;
        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; stack.Add(routine); }
    }

    public sealed class WaitForSeconds : YieldInstruction { internal readonly float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    /// <summary>
    /// Nothing in Engine waits on this type, so a coroutine yielding it resumes in the next regular
    /// coroutine pass, which can be later in the same frame after Update, not after the next
    /// FixedUpdate as in Unity.
    /// </summary>
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        /// <summary>
        /// Always false here, unlike Unity, where it stays true until the real time has passed. The
        /// wait holds only inside Engine coroutines, whose Waiting compares waitUntil with
        /// realtimeSinceStartup, so calling MoveNext on it directly ends at once.
        /// </summary>
        public override bool keepWaiting => false;
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => predicate();
    }

    public class AsyncOperation : YieldInstruction
    {
        bool done;
        public bool isDone { get => done; internal set { done = value; if (value) onCompleted?.Invoke(this); } }
        /// <summary>
        /// Jumps from 0.9 straight to 1 when done, whereas Unity's progress rises from 0 while
        /// loading.
        /// </summary>
        public float progress => done ? 1f : 0.9f;
        public bool allowSceneActivation { get; set; } = true;
        public int priority { get; set; }
        Action<AsyncOperation> onCompleted;
        /// <summary>As in Unity, a handler added after the operation is done is called at once.</summary>
        public event Action<AsyncOperation> completed { add { if (done) value(this); else onCompleted += value; } remove => onCompleted -= value; }
    }

    public static partial class Time
    {
        public static float time { get; private set; }
        public static double timeAsDouble => time;
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedUnscaledDeltaTime => fixedDeltaTime;
        /// <summary>
        /// Same as time here; in Unity it is the time at which the latest fixed step began.
        /// </summary>
        public static float fixedTime => time;
        /// <summary>
        /// Unity smooths this over recent frames; here it is just deltaTime.
        /// </summary>
        public static float smoothDeltaTime => deltaTime;
        public static float timeScale { get; set; } = 1f;
        /// <summary>
        /// Advance never reads this, so a large FrameTime is not capped in deltaTime as Unity caps
        /// it.
        /// </summary>
        public static float maximumDeltaTime { get; set; } = 0.3333f;
        public static int frameCount { get; private set; }
        /// <summary>
        /// The sum of unscaled frame times, not wall-clock time as in Unity, so it moves only when
        /// frames run, by FrameTime each.
        /// </summary>
        public static float realtimeSinceStartup => unscaledTime;
        public static double realtimeSinceStartupAsDouble => unscaledTime;
        public static float timeSinceLevelLoad => time - levelLoadTime;
        public static bool inFixedTimeStep { get; internal set; }
        internal static float levelLoadTime;

        internal static void Advance(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt;
            unscaledTime += dt;
            deltaTime = dt * timeScale;
            time += deltaTime;
        }
    }
}
