// Stand-in for the Unity engine's UnityEngine.Events: UnityEvent and UnityAction invoke their listeners. A persistent call
// (target + method, with the event's arguments or a constant one) is the wiring a scene or prefab saves, added as the
// editor's UnityEventTools.Add*PersistentListener does; Instantiate gives the copy its own event, its persistent calls
// pointed at the copy's own objects, and no runtime listeners, as Unity does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
    /// <summary>
    /// Each UnityEvent variant forwards to UnityEventBase, which keeps persistent calls and runtime
    /// delegates in separate lists; Invoke first runs the persistent calls by reflection inside
    /// Calls, then the delegates from a snapshot taken at that moment.
    /// </summary>
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
    public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

    public abstract class UnityEventBase
    {
        class PersistentCall { public Object target; public MethodInfo method; public object[] arguments; }

        List<PersistentCall> persistentCalls = new List<PersistentCall>();
        List<Delegate> listeners = new List<Delegate>();

        public int GetPersistentEventCount() => persistentCalls.Count;
        public Object GetPersistentTarget(int index) => persistentCalls[index].target;
        public string GetPersistentMethodName(int index) => persistentCalls[index].method.Name;
        public virtual void RemoveAllListeners() => listeners.Clear();

        /// <summary>A persistent call with a constant argument (UnityEventTools.AddFloat/Int/Bool/String/ObjectPersistentListener).</summary>
        public void AddPersistentListener<T>(UnityAction<T> call, T argument) => AddPersistent(call, new object[] { argument });

        protected void AddPersistent(Delegate call, object[] arguments)
        {
            if (!(call.Target is Object target)) throw new ArgumentException("A persistent call's target is an Object: " + call.Method.Name);
            persistentCalls.Add(new PersistentCall { target = target, method = call.Method, arguments = arguments });
        }

        protected void AddListener(Delegate call) => listeners.Add(call);
        /// <summary>
        /// List.Remove drops only the first equal delegate, so a listener added twice still runs
        /// once after one RemoveListener; Unity removes every registration of that target and
        /// method.
        /// </summary>
        protected void RemoveListener(Delegate call) => listeners.Remove(call);

        /// <summary>The persistent calls (skipping destroyed targets), then the runtime listeners to invoke.</summary>
        protected IEnumerable<T> Calls<T>(params object[] args) where T : Delegate
        {
            foreach (var call in persistentCalls.ToArray())
                if (call.target != null)
                {
                    try { call.method.Invoke(call.target, call.arguments ?? args); }
                    catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
                }
            return listeners.ToArray().Cast<T>();
        }

        internal UnityEventBase CopyFor(IDictionary<object, object> map)
        {
            var copy = (UnityEventBase)MemberwiseClone();
            copy.listeners = new List<Delegate>();
            copy.persistentCalls = persistentCalls.Select(c => new PersistentCall
                { target = map.TryGetValue(c.target, out var t) ? (Object)t : c.target, method = c.method, arguments = c.arguments }).ToList();
            return copy;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddPersistentListener(UnityAction call) => AddPersistent(call, null);
        public void AddListener(UnityAction call) => base.AddListener(call);
        public void RemoveListener(UnityAction call) => base.RemoveListener(call);
        public void Invoke() { foreach (var l in Calls<UnityAction>()) l(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddPersistentListener(UnityAction<T0> call) => AddPersistent(call, null);
        public void AddListener(UnityAction<T0> call) => base.AddListener(call);
        public void RemoveListener(UnityAction<T0> call) => base.RemoveListener(call);
        public void Invoke(T0 arg0) { foreach (var l in Calls<UnityAction<T0>>(arg0)) l(arg0); }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddPersistentListener(UnityAction<T0, T1> call) => AddPersistent(call, null);
        public void AddListener(UnityAction<T0, T1> call) => base.AddListener(call);
        public void RemoveListener(UnityAction<T0, T1> call) => base.RemoveListener(call);
        public void Invoke(T0 arg0, T1 arg1) { foreach (var l in Calls<UnityAction<T0, T1>>(arg0, arg1)) l(arg0, arg1); }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddPersistentListener(UnityAction<T0, T1, T2> call) => AddPersistent(call, null);
        public void AddListener(UnityAction<T0, T1, T2> call) => base.AddListener(call);
        public void RemoveListener(UnityAction<T0, T1, T2> call) => base.RemoveListener(call);
        public void Invoke(T0 arg0, T1 arg1, T2 arg2) { foreach (var l in Calls<UnityAction<T0, T1, T2>>(arg0, arg1, arg2)) l(arg0, arg1, arg2); }
    }
}
