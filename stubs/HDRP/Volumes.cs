// Stand-in for the Scriptable Render Pipeline core's volume framework (UnityEngine.Rendering): Volume, VolumeProfile,
// VolumeComponent, the volume parameters, MaterialQuality, CoreUtils. Holders of the values set; parameters clamp
// as their kind says. Nothing is rendered.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    [Flags] public enum MaterialQuality { Low = 1, Medium = 2, High = 4 }

    [AttributeUsage(AttributeTargets.Class)]
    public class VolumeComponentMenu : Attribute { public readonly string menu; public VolumeComponentMenu(string menu) { this.menu = menu; } }

    public abstract class VolumeParameter
    {
        [SerializeField] protected bool m_OverrideState;
        public virtual bool overrideState { get => m_OverrideState; set => m_OverrideState = value; }
    }

    [Serializable]
    public class VolumeParameter<T> : VolumeParameter
    {
        [SerializeField] protected T m_Value;
        public VolumeParameter() { }
        public VolumeParameter(T value, bool overrideState = false) { m_Value = value; m_OverrideState = overrideState; }
        public virtual T value { get => m_Value; set => m_Value = value; }
        public static explicit operator T(VolumeParameter<T> prop) => prop.m_Value;
        public override string ToString() => $"{value} ({overrideState})";
    }

    [Serializable] public class BoolParameter : VolumeParameter<bool> { public BoolParameter(bool value, bool overrideState = false) : base(value, overrideState) { } }
    [Serializable] public class IntParameter : VolumeParameter<int> { public IntParameter(int value, bool overrideState = false) : base(value, overrideState) { } }
    [Serializable] public class FloatParameter : VolumeParameter<float> { public FloatParameter(float value, bool overrideState = false) : base(value, overrideState) { } }
    [Serializable] public class ColorParameter : VolumeParameter<Color> { public ColorParameter(Color value, bool overrideState = false) : base(value, overrideState) { } }

    [Serializable]
    public class ClampedFloatParameter : FloatParameter
    {
        public float min, max;
        public ClampedFloatParameter(float value, float min, float max, bool overrideState = false) : base(value, overrideState) { this.min = min; this.max = max; }
        public override float value { get => m_Value; set => m_Value = Mathf.Clamp(value, min, max); }
    }

    [Serializable]
    public class MinFloatParameter : FloatParameter
    {
        public float min;
        public MinFloatParameter(float value, float min, bool overrideState = false) : base(value, overrideState) { this.min = min; }
        public override float value { get => m_Value; set => m_Value = Mathf.Max(value, min); }
    }

    [Serializable]
    public class NoInterpMinFloatParameter : MinFloatParameter
    {
        public NoInterpMinFloatParameter(float value, float min, bool overrideState = false) : base(value, min, overrideState) { }
    }

    [Serializable]
    public class ClampedIntParameter : IntParameter
    {
        public int min, max;
        public ClampedIntParameter(int value, int min, int max, bool overrideState = false) : base(value, overrideState) { this.min = min; this.max = max; }
        public override int value { get => m_Value; set => m_Value = Mathf.Clamp(value, min, max); }
    }

    public class VolumeComponent : ScriptableObject
    {
        public bool active = true;
    }

    public class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();

        /// <summary>
        /// A component whose type derives from T matches here through the is test; SRP's
        /// TryGet&lt;T&gt; matches only a component of exactly type T.
        /// </summary>
        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            foreach (var c in components)
                if (c is T t) { component = t; return true; }
            component = null;
            return false;
        }

        public bool Has<T>() where T : VolumeComponent => TryGet<T>(out _);

        /// <summary>Marks the profile changed (the stand-in keeps nothing to refresh).</summary>
        public void SetDirty() { }

        /// <summary>
        /// The overrides argument is ignored, and a second component of a type already present is
        /// simply added; SRP's Add sets every parameter's overrideState when overrides is true and
        /// throws if the profile already has that type.
        /// </summary>
        public T Add<T>(bool overrides = false) where T : VolumeComponent
        {
            var c = ScriptableObject.CreateInstance<T>();
            components.Add(c);
            return c;
        }
    }

    public class Volume : MonoBehaviour
    {
        public bool isGlobal = true;
        public float priority;
        public float weight = 1f;
        public float blendDistance;
        public VolumeProfile sharedProfile;

        /// <summary>The profile this volume uses (the stand-in does not copy the shared one).</summary>
        public VolumeProfile profile { get => sharedProfile; set => sharedProfile = value; }
    }

    public static partial class CoreUtils
    {
        public static void Destroy(Object obj) { if (obj != null) Object.Destroy(obj); }

        public static string GetRenderTargetAutoName(int width, int height, int depth, Experimental.Rendering.GraphicsFormat format, string name)
            => $"{name}_{format}_{width}x{height}" + (depth > 1 ? $"x{depth}" : "");
    }
}
