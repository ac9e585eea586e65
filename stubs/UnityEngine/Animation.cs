// Stand-in for the Unity engine's animation: Animator (parameters, current state), StateMachineBehaviour,
// Animation and AnimationClip (playing for the clip's length), AnimationCurve (real Hermite evaluation);
// no poses are computed. Also UnityEngine.Animations.Rigging's ChainIKConstraint (its weights and targets held).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Animator : Behaviour
    {
        static readonly Dictionary<int, string> names = new Dictionary<int, string>();
        readonly Dictionary<int, object> parameters = new Dictionary<int, object>();

        public bool keepAnimatorStateOnDisable { get; set; }
        public bool applyRootMotion { get; set; }
        public float speed { get; set; } = 1f;
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        /// <summary>FNV-1a of the name: the same name gives the same id in every run.</summary>
        public static int StringToHash(string name)
        {
            uint h = 2166136261;
            foreach (char c in name) h = (h ^ c) * 16777619;
            names[(int)h] = name;
            return (int)h;
        }

        T Get<T>(int id) => parameters.TryGetValue(id, out var v) && v is T t ? t : default;
        public void SetBool(string name, bool value) => SetBool(StringToHash(name), value);
        public void SetBool(int id, bool value) => parameters[id] = value;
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
        /// <summary>A trigger stays set until a state consumes it; no state graph runs here, so it stays set.</summary>
        public void SetTrigger(string name) => SetTrigger(StringToHash(name));
        public void SetTrigger(int id) => parameters[id] = true;

        /// <summary>No state graph runs here, so the current state is the nameless entry state.</summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo { name = "" };
    }

    public partial struct AnimatorStateInfo
    {
        internal string name;
        public bool IsName(string name) => this.name == name;
    }

    public partial class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    public partial class RuntimeAnimatorController : Object { }

    public partial class AnimationClip : Object
    {
        public float length { get; set; }
    }

    /// <summary>The legacy Animation component: plays its clip for the clip's length.</summary>
    public partial class Animation : Behaviour
    {
        float startedAt = float.NegativeInfinity;
        public AnimationClip clip { get; set; }
        public bool isPlaying => clip != null && Time.time - startedAt < clip.length;
        public bool Play() { if (clip == null) return false; startedAt = Time.time; return true; }
        public void Rewind() { if (isPlaying) startedAt = Time.time; }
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
