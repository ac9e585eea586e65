// Stand-in for FishNet's NetworkTransform (FishNet.Component.Transforming) and NetworkAnimator (FishNet.Component.Animating).
// In one process a transform is already where every side sees it; NetworkTransform holds which properties it would synchronize.
using System;
using FishNet.Object;

namespace FishNet.Component.Transforming
{
    [Flags]
    public enum SynchronizedProperty : byte { Position = 2, Rotation = 4, Extrapolation = 16, LocalSpace = 32 }

    public class NetworkTransform : NetworkBehaviour
    {
        public SynchronizedProperty SynchronizedProperties { get; private set; } = SynchronizedProperty.Position | SynchronizedProperty.Rotation;

        public void SetSynchronizedProperties(SynchronizedProperty value) => SynchronizedProperties = value;
    }
}

namespace FishNet.Component.Animating
{
    using UnityEngine;

    /// <summary>Stand-in for FishNet's NetworkAnimator: a trigger set through it is set on its Animator, which every
    /// side of this process shares.</summary>
    public class NetworkAnimator : FishNet.Object.NetworkBehaviour
    {
        Animator animator;

        public void SetAnimator(Animator animator) => this.animator = animator;
        public void SetTrigger(string name) => (animator != null ? animator : GetComponent<Animator>())?.SetTrigger(name);
    }
}
