// Stand-in for the Unity engine's animation: Animator (parameters, a state graph with its behaviours),
// Animation and AnimationClip (playing for the clip's length, firing its AnimationEvents), AnimationCurve (real Hermite evaluation);
// no poses are computed. Also UnityEngine.Animations.Rigging's ChainIKConstraint (its weights and targets held).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Holds its parameters and runs its controller's state graph each frame: it enters the first state, moves
    /// along a transition whose bool or trigger is set (a trigger is used up) or, with exit time, once the state has
    /// played its length, and calls the states' behaviours (OnStateEnter/Update/Exit) as it goes.</summary>
    public partial class Animator : Behaviour
    {
        static Animator() { Engine.FixedStep += () => { foreach (var a in FindObjectsOfType<Animator>()) a.Step(Time.deltaTime); }; }

        readonly Dictionary<int, object> parameters = new Dictionary<int, object>();
        readonly HashSet<int> triggers = new HashSet<int>();
        AnimatorState state;
        float stateTime;

        public bool keepAnimatorStateOnDisable { get; set; }
        public bool applyRootMotion { get; set; }
        public float speed { get; set; } = 1f;
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        /// <summary>FNV-1a of the name: the same name gives the same id in every run.</summary>
        public static int StringToHash(string name)
        {
            uint h = 2166136261;
            foreach (char c in name) h = (h ^ c) * 16777619;
            return (int)h;
        }

        T Get<T>(int id) => parameters.TryGetValue(id, out var v) && v is T t ? t : default;
        public void SetBool(string name, bool value) => SetBool(StringToHash(name), value);
        public void SetBool(int id, bool value) { parameters[id] = value; triggers.Remove(id); }
        public bool GetBool(string name) => GetBool(StringToHash(name));
        public bool GetBool(int id) => Get<bool>(id);
        public void SetFloat(string name, float value) => SetFloat(StringToHash(name), value);
        public void SetFloat(int id, float value) => parameters[id] = value;
        public float GetFloat(string name) => GetFloat(StringToHash(name));
        public float GetFloat(int id) => Get<float>(id);
        public void SetInteger(string name, int value) => SetInteger(StringToHash(name), value);
        public void SetInteger(int id, int value) => parameters[id] = value;
        public int GetInteger(string name) => GetInteger(StringToHash(name));
        public int GetInteger(int id) => Get<int>(id);
        public void SetTrigger(string name) => SetTrigger(StringToHash(name));
        public void SetTrigger(int id) { parameters[id] = true; triggers.Add(id); }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
            => state == null ? new AnimatorStateInfo { name = "" } : new AnimatorStateInfo { name = state.name, normalizedTime = state.length > 0f ? stateTime / state.length : 1f };

        void OnDisable()
        {
            if (keepAnimatorStateOnDisable) return;
            state = null;
            parameters.Clear();
            triggers.Clear();
        }

        void Step(float dt)
        {
            var graph = runtimeAnimatorController?.states;
            if (graph == null || graph.Count == 0) return;
            if (state == null) { Enter(graph[0]); return; }
            float was = stateTime;
            stateTime += dt * speed;
            state.motion?.FireEvents(gameObject, was, Mathf.Min(stateTime, state.length));
            if (state == null) return; // an event disabled the animator
            foreach (var b in state.behaviours.ToArray()) b.OnStateUpdate(this, GetCurrentAnimatorStateInfo(0), 0);
            foreach (var t in state.transitions)
            {
                int id = t.parameter == null ? 0 : StringToHash(t.parameter);
                if (t.parameter != null && GetBool(id) == t.ifNot || t.hasExitTime && stateTime < state.length) continue;
                if (triggers.Remove(id)) parameters[id] = false;
                var next = graph.Find(s => s.name == t.destinationState);
                if (next == null) continue;
                foreach (var b in state.behaviours.ToArray()) b.OnStateExit(this, GetCurrentAnimatorStateInfo(0), 0);
                Enter(next);
                return;
            }
        }

        void Enter(AnimatorState next)
        {
            state = next;
            stateTime = 0f;
            foreach (var b in state.behaviours.ToArray()) b.OnStateEnter(this, GetCurrentAnimatorStateInfo(0), 0);
            state.motion?.FireEvents(gameObject, -1f, 0f);
        }
    }

    public partial struct AnimatorStateInfo
    {
        internal string name;
        public float normalizedTime { get; internal set; }
        public bool IsName(string name) => this.name == name;
    }

    public partial class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    /// <summary>An animator's state graph. The game's controllers are art assets that are not here, so the start (or a
    /// test) builds the states a job needs: the first state is the entry.</summary>
    public partial class RuntimeAnimatorController : Object
    {
        public readonly List<AnimatorState> states = new List<AnimatorState>();
    }

    public class AnimatorState
    {
        public string name;
        /// <summary>The clip the state plays: its length is the state's exit time and its events fire as it plays.</summary>
        public AnimationClip motion;
        public float length => motion != null ? motion.length : 1f;
        public readonly List<StateMachineBehaviour> behaviours = new List<StateMachineBehaviour>();
        public readonly List<AnimatorStateTransition> transitions = new List<AnimatorStateTransition>();
    }

    public class AnimatorStateTransition
    {
        public string destinationState;
        /// <summary>The bool or trigger that must be set; none for a transition on exit time alone.</summary>
        public string parameter;
        /// <summary>Waits for the bool to be unset instead (Unity's IfNot condition).</summary>
        public bool ifNot;
        public bool hasExitTime;
    }

    /// <summary>A call a clip makes to its object when its time passes: the method by name, given the parameter its
    /// type asks for (int or enum, float, string, object, or the event itself).</summary>
    public partial class AnimationEvent
    {
        public float time { get; set; }
        public string functionName { get; set; }
        public int intParameter { get; set; }
        public float floatParameter { get; set; }
        public string stringParameter { get; set; }
        public Object objectReferenceParameter { get; set; }

        internal void Fire(GameObject target)
        {
            foreach (var b in target.GetComponents<MonoBehaviour>())
            {
                var m = Engine.FindMethod(b.GetType(), functionName);
                if (m == null) continue;
                var ps = m.GetParameters();
                var t = ps.Length == 0 ? null : ps[0].ParameterType;
                object arg = t == null ? null : t == typeof(int) ? intParameter : t.IsEnum ? Enum.ToObject(t, intParameter) : t == typeof(float) ? floatParameter
                    : t == typeof(string) ? stringParameter : t == typeof(AnimationEvent) ? this : (object)objectReferenceParameter;
                try { m.Invoke(b, t == null ? null : new[] { arg }); }
                catch (System.Reflection.TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            }
        }
    }

    public partial class AnimationClip : Object
    {
        readonly List<AnimationEvent> eventList = new List<AnimationEvent>();
        public float length { get; set; }
        public AnimationEvent[] events => eventList.ToArray();
        public void AddEvent(AnimationEvent evt) => eventList.Add(evt);

        /// <summary>Fires the events whose time lies in (from, to]; from is below 0 when the clip has just started.</summary>
        internal void FireEvents(GameObject target, float from, float to)
        {
            foreach (var e in eventList.ToArray())
                if (e.time > from && e.time <= to) e.Fire(target);
        }
    }

    /// <summary>The legacy Animation component: plays its clip for the clip's length, firing the clip's events.</summary>
    public partial class Animation : Behaviour
    {
        static Animation() { Engine.FixedStep += () => { foreach (var a in FindObjectsOfType<Animation>()) a.Step(); }; }

        float startedAt = float.NegativeInfinity, played = -1f;
        public AnimationClip clip { get; set; }
        public bool isPlaying => clip != null && Time.time - startedAt < clip.length;
        public bool Play() { if (clip == null) return false; startedAt = Time.time; played = -1f; return true; }
        public void Rewind() { if (isPlaying) { startedAt = Time.time; played = -1f; } }

        void Step()
        {
            if (clip == null || played >= clip.length) return;
            float now = Mathf.Min(Time.time - startedAt, clip.length);
            if (now < 0f) return;
            clip.FireEvents(gameObject, played, now);
            played = now;
        }
    }

    /// <summary>A key of a curve; its fields carry the names Unity serializes them under, so curves load from data.</summary>
    [Serializable]
    public partial struct Keyframe
    {
        [SerializeField] float m_Time, m_Value, m_InSlope, m_OutSlope;
        public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }
        public Keyframe(float time, float value, float inTangent, float outTangent) { m_Time = time; m_Value = value; m_InSlope = inTangent; m_OutSlope = outTangent; }
        public float time { get => m_Time; set => m_Time = value; }
        public float value { get => m_Value; set => m_Value = value; }
        public float inTangent { get => m_InSlope; set => m_InSlope = value; }
        public float outTangent { get => m_OutSlope; set => m_OutSlope = value; }
    }

    [Serializable]
    public partial class AnimationCurve
    {
        [SerializeField] Keyframe[] m_Curve;
        public AnimationCurve(params Keyframe[] keys) { m_Curve = keys ?? new Keyframe[0]; Array.Sort(m_Curve, (a, b) => a.time.CompareTo(b.time)); }
        public AnimationCurve() : this(new Keyframe[0]) { }
        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd) => new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));

        /// <summary>Cubic Hermite between the two keys around the time, with their tangents; clamped outside the keys.</summary>
        public float Evaluate(float time)
        {
            var keys = m_Curve ?? new Keyframe[0];
            if (keys.Length == 0) return 0f;
            if (time <= keys[0].time) return keys[0].value;
            var last = keys[keys.Length - 1];
            if (time >= last.time) return last.value;
            int i = 1;
            while (keys[i].time < time) i++;
            Keyframe a = keys[i - 1], b = keys[i];
            float dt = b.time - a.time, t = (time - a.time) / dt, t2 = t * t, t3 = t2 * t;
            return (2 * t3 - 3 * t2 + 1) * a.value + (t3 - 2 * t2 + t) * dt * a.outTangent + (-2 * t3 + 3 * t2) * b.value + (t3 - t2) * dt * b.inTangent;
        }
    }
}

namespace UnityEngine.Animations.Rigging
{
    public partial struct ChainIKConstraintData
    {
        public Transform target { get; set; }
        public float chainRotationWeight { get; set; }
        public float tipRotationWeight { get; set; }
    }

    public partial class Rig : MonoBehaviour
    {
        public float weight { get; set; } = 1f;
    }

    public partial class RigLayer
    {
        public RigLayer(Rig rig, bool active = true) { this.rig = rig; this.active = active; }
        public Rig rig { get; }
        public bool active { get; set; }
    }

    /// <summary>Holds its rig layers; building the rig graph is counted, no pose is solved.</summary>
    public partial class RigBuilder : MonoBehaviour
    {
        public List<RigLayer> layers { get; set; } = new List<RigLayer>();
        public bool Build() { built = true; return true; }
        public void Clear() => built = false;
        internal bool built;
    }

    public partial class ChainIKConstraint : MonoBehaviour
    {
        ChainIKConstraintData dataValue;
        public ref ChainIKConstraintData data => ref dataValue;
        public float weight { get; set; } = 1f;
    }
}
