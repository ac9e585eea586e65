// Stand-in for FishNet's NetworkTransform (FishNet.Component.Transforming). In one process the transform is already
// where every side sees it; the component holds which properties it would synchronize.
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
