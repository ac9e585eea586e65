// Stand-in for the "Animation Instancing" package (namespace AnimationInstancing): GPU-instanced crowd animation.
// Instances hold their prototype, settings and current animation; the manager holds the instances it draws.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace AnimationInstancing
{
    public class AnimationInstancing : MonoBehaviour
    {
        public GameObject prototype;
        public int bonePerVertex = 4;
        public float playSpeed = 1f;

        public GameObject Source { get; private set; }
        public string CurrentAnimation { get; private set; }

        public void Initialize(GameObject source) => Source = source;
        public void SetAnimation(string name) => CurrentAnimation = name;
    }

    public class AnimationInstancingMgr
    {
        private static Action onInitialize;

        // No animation data has to load here, so the manager is ready at once: a handler added is called straight away.
        public static event Action OnInitialize
        {
            add { onInitialize += value; value?.Invoke(); }
            remove { onInitialize -= value; }
        }

        public bool UseInstancing { get; set; }
        public List<AnimationInstancing> Instances { get; } = new List<AnimationInstancing>();
        public List<Bounds> Bounds { get; } = new List<Bounds>();

        public void AddInstance(AnimationInstancing instance) => Instances.Add(instance);
        public void AddInstance(List<AnimationInstancing> instances) => Instances.AddRange(instances);
        public void RemoveInstance(AnimationInstancing instance) => Instances.Remove(instance);
        public void AddBoundingSphere(AnimationInstancing instance) => Bounds.Add(new Bounds(instance.transform.position, Vector3.one * 2f));
        public void AddBoundingSphere(List<AnimationInstancing> instances) => instances.ForEach(AddBoundingSphere);
    }

    public class Singleton<T> where T : new()
    {
        private static T instance;
        public static T Instance => instance ??= new T();
    }
}
