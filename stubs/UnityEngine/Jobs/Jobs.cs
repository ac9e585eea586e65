// Stand-in for Unity's job system (Unity.Collections, Unity.Jobs, UnityEngine.Jobs, Unity.Burst):
// jobs run at once on the calling thread; NativeArray is a plain managed array.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Jobs;

namespace Unity.Burst
{
    /// <summary>
    /// Schedule calls Execute once per transform, by index and in order, before it returns, so the
    /// JobHandle it gives is already complete.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method)]
    public class BurstCompileAttribute : Attribute { }
}

namespace Unity.Collections
{
    public enum Allocator { Invalid, None, Temp, TempJob, Persistent }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter)]
    public class ReadOnlyAttribute : Attribute { }

    public struct NativeArray<T> : IDisposable where T : struct
    {
        T[] items;
        public NativeArray(int length, Allocator allocator) { items = new T[length]; }
        public int Length => items?.Length ?? 0;
        public T this[int index] { get => items[index]; set => items[index] = value; }
        /// <summary>
        /// Indexing after Dispose throws NullReferenceException, where Unity's safety checks throw
        /// ObjectDisposedException.
        /// </summary>
        public void Dispose() { items = null; }
    }
}

namespace Unity.Jobs
{
    public struct JobHandle
    {
        public bool IsCompleted => true;
        public void Complete() { }
    }
}

namespace UnityEngine.Jobs
{
    public struct TransformAccess
    {
        readonly Transform transform;
        internal TransformAccess(Transform transform) { this.transform = transform; }
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }
    }

    public struct TransformAccessArray : IDisposable
    {
        List<Transform> transforms;
        public TransformAccessArray(int capacity) { transforms = new List<Transform>(capacity); }
        public int length => transforms?.Count ?? 0;
        public Transform this[int index] => transforms[index];
        public void Add(Transform transform) => transforms.Add(transform);
        public void Dispose() { transforms = null; }
    }

    public interface IJobParallelForTransform
    {
        void Execute(int index, TransformAccess transform);
    }

    public static class IJobParallelForTransformExtensions
    {
        public static Unity.Jobs.JobHandle Schedule<T>(this T jobData, TransformAccessArray transforms) where T : struct, IJobParallelForTransform
        {
            for (int i = 0; i < transforms.length; i++) jobData.Execute(i, new TransformAccess(transforms[i]));
            return default;
        }
    }
}
