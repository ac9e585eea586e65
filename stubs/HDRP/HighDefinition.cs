// Stand-in for the High Definition Render Pipeline (UnityEngine.Rendering.HighDefinition): the volume components the
// game sets (sky, clouds, fog, exposure, depth of field, motion blur, shadows, reflections, GI), the additional
// light/camera/reflection data, custom passes and the pipeline asset. Holders of the values set; nothing is rendered.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering.HighDefinition
{
    public interface IPostProcessComponent { bool IsActive(); }

    public enum ExposureMode { Fixed, Automatic, AutomaticHistogram, CurveMapping, UsePhysicalCamera }
    public enum MeteringMode { Average, Spot, CenterWeighted, MaskWeighted, ProceduralMask }
    public enum AdaptationMode { Fixed, Progressive }
    public enum FogDenoisingMode { None, Reprojection, Gaussian, Both }
    public enum RayCastingMode { RayMarching, RayTracing, Mixed }

    [Serializable] public class ExposureModeParameter : VolumeParameter<ExposureMode> { public ExposureModeParameter(ExposureMode value, bool overrideState = false) : base(value, overrideState) { } }
    [Serializable] public class MeteringModeParameter : VolumeParameter<MeteringMode> { public MeteringModeParameter(MeteringMode value, bool overrideState = false) : base(value, overrideState) { } }
    [Serializable] public class AdaptationModeParameter : VolumeParameter<AdaptationMode> { public AdaptationModeParameter(AdaptationMode value, bool overrideState = false) : base(value, overrideState) { } }
    [Serializable] public class FogDenoisingModeParameter : VolumeParameter<FogDenoisingMode> { public FogDenoisingModeParameter(FogDenoisingMode value, bool overrideState = false) : base(value, overrideState) { } }
    [Serializable] public class RayCastingModeParameter : VolumeParameter<RayCastingMode> { public RayCastingModeParameter(RayCastingMode value, bool overrideState = false) : base(value, overrideState) { } }

    /// <summary>A quality level: 0 low, 1 medium, 2 high (3 is "custom").</summary>
    [Serializable] public class ScalableSettingLevelParameter : IntParameter { public ScalableSettingLevelParameter(int level, bool overrideState = false) : base(level, overrideState) { } }

    public class Exposure : VolumeComponent
    {
        public ExposureModeParameter mode = new ExposureModeParameter(ExposureMode.Fixed);
        public MeteringModeParameter meteringMode = new MeteringModeParameter(MeteringMode.CenterWeighted);
        public FloatParameter compensation = new FloatParameter(0f);
        public AdaptationModeParameter adaptationMode = new AdaptationModeParameter(AdaptationMode.Progressive);
    }

    public class DepthOfField : VolumeComponent
    {
        public MinFloatParameter focusDistance = new MinFloatParameter(10f, 0.1f);
    }

    public class MotionBlur : VolumeComponent
    {
        public ClampedFloatParameter maximumVelocity = new ClampedFloatParameter(200f, 0f, 1500f);
    }

    public class ChromaticAberration : VolumeComponent { }

    public class HDShadowSettings : VolumeComponent
    {
        public NoInterpMinFloatParameter maxShadowDistance = new NoInterpMinFloatParameter(500f, 0f);
    }

    public class ScreenSpaceReflection : VolumeComponent
    {
        public BoolParameter enabled = new BoolParameter(true);
        public ScalableSettingLevelParameter quality = new ScalableSettingLevelParameter(1);
        public BoolParameter reflectSky = new BoolParameter(true);
    }

    public partial class GlobalIllumination : VolumeComponent
    {
        public BoolParameter enable = new BoolParameter(false);
        public ScalableSettingLevelParameter quality = new ScalableSettingLevelParameter(1);
        public BoolParameter fullResolutionSS = new BoolParameter(true);
        public bool fullResolution;
        public RayCastingModeParameter tracing = new RayCastingModeParameter(RayCastingMode.RayMarching);
    }

    public class Fog : VolumeComponent
    {
        public BoolParameter enableVolumetricFog = new BoolParameter(false);
        public ScalableSettingLevelParameter quality = new ScalableSettingLevelParameter(1);
        public MinFloatParameter depthExtent = new MinFloatParameter(64f, 0.1f);
        public FogDenoisingModeParameter denoisingMode = new FogDenoisingModeParameter(FogDenoisingMode.Gaussian);
        public MinFloatParameter meanFreePath = new MinFloatParameter(400f, 1f);
        public FloatParameter maximumHeight = new FloatParameter(50f);
        public ColorParameter tint = new ColorParameter(Color.white);
    }

    public abstract class SkySettings : VolumeComponent
    {
        public FloatParameter exposure = new FloatParameter(0f);
    }

    public class GradientSky : SkySettings
    {
        public ColorParameter top = new ColorParameter(Color.blue);
        public ColorParameter middle = new ColorParameter(new Color(0.3f, 0.7f, 1f));
        public ColorParameter bottom = new ColorParameter(Color.white);
    }

    public class PhysicallyBasedSky : SkySettings
    {
        public MinFloatParameter airMaximumAltitude = new MinFloatParameter(55261.97f, 0f);
        public ClampedFloatParameter airDensityR = new ClampedFloatParameter(0.04534f, 0f, 1f);
        public ClampedFloatParameter airDensityG = new ClampedFloatParameter(0.10237f, 0f, 1f);
        public ClampedFloatParameter airDensityB = new ClampedFloatParameter(0.23350f, 0f, 1f);
        public ColorParameter airTint = new ColorParameter(new Color(0.9f, 0.9f, 1f));
        public ColorParameter groundTint = new ColorParameter(new Color(0.4f, 0.25f, 0.15f));
        public ClampedFloatParameter aerosolDensity = new ClampedFloatParameter(0.01192f, 0f, 1f);
        public ClampedFloatParameter aerosolAnisotropy = new ClampedFloatParameter(0f, -1f, 1f);
    }

    public partial class VolumetricClouds : VolumeComponent
    {
        public enum CloudPresets { Sparse, Cloudy, Overcast, Stormy, Custom }
        [Serializable] public class CloudPresetsParameter : VolumeParameter<CloudPresets> { public CloudPresetsParameter(CloudPresets value, bool overrideState = false) : base(value, overrideState) { } }

        public BoolParameter ghostingReduction = new BoolParameter(false);
        public ColorParameter scatteringTint = new ColorParameter(Color.black);
        public CloudPresetsParameter cloudPreset = new CloudPresetsParameter(CloudPresets.Cloudy);
        public ClampedFloatParameter densityMultiplier = new ClampedFloatParameter(0.4f, 0f, 1f);
        public MinFloatParameter globalWindSpeed = new MinFloatParameter(25f, 0f);
        public ClampedFloatParameter sunLightDimmer = new ClampedFloatParameter(1f, 0f, 1f);
        public MinFloatParameter lowestCloudAltitude = new MinFloatParameter(1200f, 0f);
        public MinFloatParameter cloudThickness = new MinFloatParameter(8000f, 100f);
        public ClampedFloatParameter shapeFactor = new ClampedFloatParameter(0.9f, 0f, 1f);
        public MinFloatParameter erosionScale = new MinFloatParameter(107f, 1f);
    }

    public enum CustomPostProcessInjectionPoint { AfterOpaqueAndSky, BeforeTAA, BeforePostProcess, AfterPostProcess }

    public class HDAdditionalLightData : MonoBehaviour
    {
        public float intensity = 1f;
        public float fadeDistance = 10000f;
        public bool affectsVolumetric = true;
        public float volumetricFadeDistance = 10000f;
        public bool ShadowsEnabled { get; private set; }
        public int ShadowResolutionLevel { get; private set; }

        /// <summary>
        /// Only the flag is kept here, and the Light's shadows are not touched; HDRP's
        /// EnableShadows switches the Light component's shadows on or off.
        /// </summary>
        public void EnableShadows(bool enabled) => ShadowsEnabled = enabled;
        /// <summary>
        /// Only the level is stored here; HDRP's call applies it to the light's shadow resolution
        /// setting.
        /// </summary>
        public void SetShadowResolutionLevel(int level) => ShadowResolutionLevel = level;
    }

    public class HDAdditionalReflectionData : MonoBehaviour { }

    /// <summary>
    /// The three fields are numbered 0, 1 and 2 here, so the bits they set in BitArray128 are not
    /// where HDRP's enum, which gives its many fields their own explicit numbers, puts them.
    /// </summary>
    public enum FrameSettingsField { TransparentObjects, CustomPass, ShadowMaps }

    public class HDCamera { }

    /// <summary>128 bits, indexed by a FrameSettingsField's number.</summary>
    public struct BitArray128
    {
        ulong low, high;
        public bool this[uint index]
        {
            get => index < 64 ? (low & (1UL << (int)index)) != 0 : (high & (1UL << (int)(index - 64))) != 0;
            set
            {
                if (index < 64) low = value ? low | 1UL << (int)index : low & ~(1UL << (int)index);
                else high = value ? high | 1UL << (int)(index - 64) : high & ~(1UL << (int)(index - 64));
            }
        }
    }

    public struct FrameSettingsOverrideMask { public BitArray128 mask; }

    public struct FrameSettings
    {
        public BitArray128 bitDatas;
        public int lodBiasQualityLevel, maximumLODLevelQualityLevel;
        public bool IsEnabled(FrameSettingsField field) => bitDatas[(uint)field];
        public void SetEnabled(FrameSettingsField field, bool value) => bitDatas[(uint)field] = value;
    }

    [RequireComponent(typeof(Camera))] // as Unity's does: the camera comes with it
    public class HDAdditionalCameraData : MonoBehaviour
    {
        public enum AntialiasingMode { None, FastApproximateAntialiasing, TemporalAntialiasing, SubpixelMorphologicalAntiAliasing }
        public enum SMAAQualityLevel { Low, Medium, High }
        public enum TAAQualityLevel { Low, Medium, High }

        public AntialiasingMode antialiasing;
        public SMAAQualityLevel SMAAQuality = SMAAQualityLevel.High;
        public TAAQualityLevel TAAQuality = TAAQualityLevel.Medium;
        public bool allowDynamicResolution;
        public bool deepLearningSuperSamplingUseCustomQualitySettings, deepLearningSuperSamplingUseOptimalSettings;
        public uint deepLearningSuperSamplingQuality;
        public bool customRenderingSettings;
        public FrameSettings renderingPathCustomFrameSettings;
        public FrameSettingsOverrideMask renderingPathCustomFrameSettingsOverrideMask;
        public LayerMask volumeLayerMask;
    }

    public class HDRenderPipelineAsset : ScriptableObject
    {
        public MaterialQuality availableMaterialQualityLevels = MaterialQuality.Low | MaterialQuality.Medium | MaterialQuality.High;
        public void SetDirty() { }
    }

    [Serializable]
    public class CustomPass
    {
        public enum TargetBuffer { Camera, Custom, None }
        public string name = "Custom Pass";
        public bool enabled = true;
        public TargetBuffer targetColorBuffer, targetDepthBuffer;
    }

    public class CustomPassVolume : MonoBehaviour
    {
        public bool isGlobal = true;
        public List<CustomPass> customPasses = new List<CustomPass>();
    }
}
