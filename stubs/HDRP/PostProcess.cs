// Stand-in for HDRP's custom post-processing and custom passes (UnityEngine.Rendering.HighDefinition) and the SRP
// core parts that need the engine's rendering holders: CustomPostProcessVolumeComponent, DrawRenderersCustomPass,
// HDUtils, the clouds' density curve. Holders of the values set; nothing is drawn.
using System;

namespace UnityEngine.Rendering
{
    [Serializable] public class AnimationCurveParameter : VolumeParameter<AnimationCurve> { public AnimationCurveParameter(AnimationCurve value, bool overrideState = false) : base(value, overrideState) { } }
}

namespace UnityEngine.Rendering.HighDefinition
{
    public abstract class CustomPostProcessVolumeComponent : VolumeComponent
    {
        public virtual CustomPostProcessInjectionPoint injectionPoint => CustomPostProcessInjectionPoint.AfterPostProcess;
        public virtual void Setup() { }
        public abstract void Render(CommandBuffer cmd, HDCamera camera, RTHandle source, RTHandle destination);
        public virtual void Cleanup() { }
    }

    public class DrawRenderersCustomPass : CustomPass
    {
        public CompareFunction depthCompareFunction = CompareFunction.LessEqual;
    }

    public partial class VolumetricClouds
    {
        public AnimationCurveParameter customDensityCurve = new AnimationCurveParameter(new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 1f)));
    }

    public static class HDUtils
    {
        /// <summary>Draws the material over the whole destination: nothing is drawn by the stand-in.</summary>
        public static void DrawFullScreen(CommandBuffer commandBuffer, Material material, RTHandle colorBuffer, MaterialPropertyBlock properties = null, int shaderPassId = 0) { }
    }
}
