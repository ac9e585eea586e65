// Stand-in for Unity's Playables and Timeline (UnityEngine.Playables, UnityEngine.Timeline): a graph of playables,
// each with its behaviour, inputs (with weights), time and duration; tracks and clips create them. Nothing plays a
// timeline here by itself: the director holds its bindings.
using System;
using System.Collections.Generic;

namespace UnityEngine.Playables
{
    public partial struct FrameData
    {
        public float deltaTime { get; internal set; }
        public float weight { get; internal set; }
    }

    /// <summary>
    /// The interface declares no members here, unlike Unity's, which declares the callbacks a
    /// behaviour receives; in this stub they exist only as PlayableBehaviour's virtual methods.
    /// </summary>
    public interface IPlayableBehaviour { }

    public partial class PlayableBehaviour : IPlayableBehaviour
    {
        public virtual void OnGraphStart(Playable playable) { }
        public virtual void OnGraphStop(Playable playable) { }
        public virtual void OnBehaviourPlay(Playable playable, FrameData info) { }
        public virtual void ProcessFrame(Playable playable, FrameData info, object playerData) { }
    }

    public partial struct PlayableGraph
    {
        internal List<Playable.Node> nodes;
        public static PlayableGraph Create() => new PlayableGraph { nodes = new List<Playable.Node>() };
    }

    public partial struct Playable
    {
        internal sealed class Node
        {
            public object behaviour;
            public readonly List<(Playable input, float weight)> inputs = new List<(Playable, float)>();
            public double time, duration = double.PositiveInfinity;
        }
        internal Node node;
        internal static Playable Create(PlayableGraph graph, object behaviour, int inputCount)
        {
            var n = new Node { behaviour = behaviour };
            for (int i = 0; i < inputCount; i++) n.inputs.Add((default, 0f));
            graph.nodes?.Add(n);
            return new Playable { node = n };
        }
        public int GetInputCount() => node?.inputs.Count ?? 0;
        public Playable GetInput(int inputPort) => node.inputs[inputPort].input;
        public float GetInputWeight(int inputIndex) => node.inputs[inputIndex].weight;
        public double GetTime() => node?.time ?? 0;
        public double GetDuration() => node?.duration ?? 0;
    }

    public partial struct ScriptPlayable<T> where T : class, IPlayableBehaviour, new()
    {
        Playable playable;
        public static ScriptPlayable<T> Create(PlayableGraph graph, int inputCount = 0) => new ScriptPlayable<T> { playable = Playable.Create(graph, new T(), inputCount) };
        /// <summary>
        /// The stub stores the template object itself as the behaviour, so every playable made from
        /// one template shares that instance and its changes. Unity clones the template for each
        /// playable.
        /// </summary>
        public static ScriptPlayable<T> Create(PlayableGraph graph, T template, int inputCount = 0) => new ScriptPlayable<T> { playable = Playable.Create(graph, template ?? new T(), inputCount) };
        public T GetBehaviour() => playable.node?.behaviour as T;
        public double GetTime() => playable.GetTime();
        public double GetDuration() => playable.GetDuration();
        public static implicit operator Playable(ScriptPlayable<T> playable) => playable.playable;
        public static explicit operator ScriptPlayable<T>(Playable playable) => new ScriptPlayable<T> { playable = playable };
    }

    public abstract partial class PlayableAsset : ScriptableObject
    {
        public abstract Playable CreatePlayable(PlayableGraph graph, GameObject owner);
    }

    public partial class PlayableDirector : Behaviour
    {
        readonly Dictionary<Object, Object> bindings = new Dictionary<Object, Object>();
        public Object GetGenericBinding(Object key) => key != null && bindings.TryGetValue(key, out var v) ? v : null;
        public void SetGenericBinding(Object key, Object value) => bindings[key] = value;
    }
}

namespace UnityEngine.Timeline
{
    using UnityEngine.Playables;

    /// <summary>A track: a mixer playable over one input a clip.</summary>
    public partial class TrackAsset : PlayableAsset
    {
        public virtual Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount) => Playable.Create(graph, null, inputCount);
        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner) => CreateTrackMixer(graph, owner, 0);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public partial class TrackColorAttribute : Attribute
    {
        public Color color { get; }
        public TrackColorAttribute(float r, float g, float b) { color = new Color(r, g, b); }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public partial class TrackClipTypeAttribute : Attribute
    {
        public readonly Type inspectedType;
        public TrackClipTypeAttribute(Type clipClass) { inspectedType = clipClass; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public partial class TrackBindingTypeAttribute : Attribute
    {
        public readonly Type type;
        public TrackBindingTypeAttribute(Type type) { this.type = type; }
    }
}
