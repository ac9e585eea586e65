/*
 * Drives the HDRP sky, cloud, fog and post-processing volumes at runtime from one scene instance
 * published through the static Instance. Awake caches the volume components it later edits and
 * puts exposure and motion blur into a known start state. Static wrappers forward to that instance
 * and do nothing before it exists. Day-time stages blend physically based sky values between
 * preset profiles, while weather code copies a profile's clouds, fog and sky in one step and then
 * adjusts coverage, altitude and fog density. A separate exposure volume is faded in and out over
 * the main one with LeanTween.
 */
using FishNet.Object;
using JalroRen.Weather;
using System;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;
using static UnityEngine.CullingGroup;
using JalroRen.Graphics.PostProcessing;
using static UnityEngine.ParticleSystem;

namespace JalroRen.Graphics
{
    public class VolumeController : MonoBehaviour
    {
        /// <summary>
        /// Set by the most recent Awake; the static wrappers check it for null, so calling them
        /// before any controller has woken does nothing.
        /// </summary>
        public static VolumeController Instance;

        [SerializeField] private VolumeSettingsPerDayTime volumeSettingsPerDayTimeSetup;
        [SerializeField] private VolumeSettingsPerWeather volumeSettingsPerWeatherSetup;
        /// <summary>
        /// Static, so every controller shares the one sky volume found by the last Awake; the
        /// static ControlSkyVolumes reads skyProfile directly.
        /// </summary>
        private static Volume skyVolume;
        private static VolumeProfile skyProfile;

        /// <summary>
        /// exposure lives on mainPostProcess and dynamicPostExposure on exposurePostProcess; the
        /// latter's compensation is blended over the main one by changing that volume's weight.
        /// </summary>
        private Exposure exposure;
        private Exposure dynamicPostExposure;
        private MotionBlur motionBlur;

        private VolumetricClouds clouds;
        private Fog fog;
        private PhysicallyBasedSky pbSky;
        private DepthOfField dof;

        [Header("Post-Processings: ")]
        public Volume rainPostProcess;
        public Volume mainPostProcess;
        public Volume exposurePostProcess;

        private Refraction refraction;

        /// <summary>
        /// Upper aerosol density used when a copied profile is blended by cloud coverage;
        /// RefreshAerosolDensity uses WeatherSettings.MaxAerosolDensity instead.
        /// </summary>
        private const float maxAerosolDensity = .45f;
        /// <summary>
        /// shapeFactor reached at full coverage in SetCloudsCoverage; zero coverage gives 1.
        /// </summary>
        [SerializeField] private float cloudCoverage = .3f;

        /// <summary>
        /// Set by ApplyVolumeProfileSettings; currentSkyProfile is the aerosol baseline
        /// RefreshAerosolDensity blends from, and stays null until then.
        /// </summary>
        private VolumeProfile currentProfile;
        private PhysicallyBasedSky currentSkyProfile;

        /// <summary>
        /// Copied from the serialized setup fields in Awake so static code such as
        /// ControlSkyVolumes can reach the preset profiles without an instance.
        /// </summary>
        public static VolumeSettingsPerDayTime VolumeSettingsPerDayTime { get; private set; }
        public static VolumeSettingsPerWeather VolumeSettingsPerWeather { get; private set; }

        /// <summary>
        /// The current exposure fade, shared by _FadeExposure and _ResetExposure so a new fade
        /// resets the previous descriptor first.
        /// </summary>
        private LTDescr exposureTween;

        private void Awake()
        {
            Instance = this;
            VolumeSettingsPerDayTime = volumeSettingsPerDayTimeSetup;
            VolumeSettingsPerWeather = volumeSettingsPerWeatherSetup;

            // Searches this object and its children and returns the first Volume; each TryGet
            // below leaves its field null when the profile lacks that component.
            skyVolume = (Volume)GetComponentInChildren(typeof(Volume));
            skyProfile = skyVolume.profile;

            if (skyProfile.TryGet(out VolumetricClouds cloud))
                clouds = cloud;
            if (skyProfile.TryGet(out Fog fog))
                this.fog = fog;
            if (skyProfile.TryGet(out PhysicallyBasedSky physicSky))
                pbSky = physicSky;
            if (rainPostProcess.profile.TryGet(out Refraction refraction))
                this.refraction = refraction;
            if (mainPostProcess.profile.TryGet(out DepthOfField depth))
                dof = depth;
            if (mainPostProcess.profile.TryGet(out Exposure exposure))
                this.exposure = exposure;
            if (mainPostProcess.profile.TryGet(out MotionBlur motionBlur))
                this.motionBlur = motionBlur;
            if (exposurePostProcess.profile.TryGet(out Exposure exp))
                dynamicPostExposure = exp;

            // Lets other code switch exposure adaptation through CommonFunctions without
            // referencing this class.
            CommonFunctions.exposureFixChange = new System.Action<ExposureMode>(_ToggleFixExposure);

            // Must follow the lookups above, because both calls dereference motionBlur, exposure
            // and dynamicPostExposure. The start state is a velocity cap of 200 and the exposure
            // volume at weight 0 with compensation matching the main exposure.
            _ToggleMotionBlurClamp(false);
            _ResetExposure(0f);
        }

        public static void FadeExposure(float value, float time)
        {
            Instance?._FadeExposure(value, time);
        }

        private void _FadeExposure(float value, float time)
        {
            // Overrides are switched on so the compensation written below takes effect when the
            // volume blends in.
            dynamicPostExposure.mode.overrideState = true;
            dynamicPostExposure.meteringMode.overrideState = true;
            dynamicPostExposure.compensation.overrideState = true;
            dynamicPostExposure.compensation.value = value;
            if (exposureTween != null)
            {
                exposureTween.reset();
            }
            // A non-positive time applies the fade at once; otherwise weight goes from 0 to 1 over
            // time seconds, so a 2 s fade reaches weight 0.5 after 1 s.
            if (time <= 0)
            {
                exposurePostProcess.weight = 1;
                return;
            }
            exposureTween = LeanTween.value(0, 1, time).setOnUpdate(new System.Action<float>((t) =>
            {
                exposurePostProcess.weight = t;
            })).setDestroyOnComplete(true);
        }

        public static void ResetExposure(float time)
        {
            Instance?._ResetExposure(time);
        }

        private void _ResetExposure(float time)
        {
            dynamicPostExposure.mode.overrideState = true;
            dynamicPostExposure.compensation.overrideState = true;
            // Immediate reset: the exposure volume is removed and its compensation re-synced to
            // the main exposure, so a later fade starts from a neutral value.
            if (time <= 0)
            {
                exposurePostProcess.weight = 0;
                dynamicPostExposure.compensation.value = exposure.compensation.value;
                return;
            }
            
            if(exposureTween != null)
            {
                exposureTween.reset();
            }
            // The fade always starts at weight 1 whatever the current weight is, and the
            // compensation is re-synced only once the weight has reached 0.
            exposureTween = LeanTween.value(1, 0, time).setOnUpdate(new System.Action<float>((t) =>
            {
                exposurePostProcess.weight = t;
            })).setOnComplete(new System.Action(() =>
            {
                dynamicPostExposure.compensation.value = exposure.compensation.value;
            })).setDestroyOnComplete(true);
        }

        public static void ToggleFixExposure(ExposureMode mode)
        {
            Instance?._ToggleFixExposure(mode);
        }

        private void _ToggleFixExposure(ExposureMode mode)
        {
            // Pre fixes adaptation and Post makes it progressive; any other mode leaves adaptation
            // unchanged.
            switch (mode)
            {
                case ExposureMode.Pre:
                    exposure.adaptationMode.value = AdaptationMode.Fixed;
                    break;
                case ExposureMode.Post:
                    exposure.adaptationMode.value = AdaptationMode.Progressive;
                    break;
            }
        }

        public static void ToggleMotionBlurClamp(bool value)
        {
            Instance?._ToggleMotionBlurClamp(value);
        }

        private void _ToggleMotionBlurClamp(bool value)
        {
            // true caps blur velocity at 20, false at 200.
            motionBlur.maximumVelocity.value = value ? 20 : 200;
        }

        public static void ToggleRainPostProcess(bool value)
        {
            // Writes the global rain intensity only while the rain shader keyword is globally
            // enabled; otherwise the call has no effect.
            if (Shader.IsKeywordEnabled("_WEATHERTYPE_RAIN"))
            {
                Shader.SetGlobalFloat("_SSRAININTENSITY", value ? 1 : 0);
            }
        }

        /// <summary>
        /// Returns null when the profile has no GradientSky; the three helpers below follow the
        /// same pattern for their types.
        /// </summary>
        public static GradientSky GetGradientSky(VolumeProfile profile)
        {
            if (profile.TryGet(out GradientSky grad))
            {
                return grad;
            }
            return null;
        }

        public static PhysicallyBasedSky GetPhysicallyBasedSky(VolumeProfile profile)
        {
            if (profile.TryGet(out PhysicallyBasedSky grad))
            {
                return grad;
            }
            return null;
        }

        public static VolumetricClouds GetVolumetricClouds(VolumeProfile profile)
        {
            if (profile.TryGet(out VolumetricClouds grad))
            {
                return grad;
            }
            return null;
        }

        public static Fog GetFog(VolumeProfile profile)
        {
            if (profile.TryGet(out Fog grad))
            {
                return grad;
            }
            return null;
        }

        public float GetCurrentDOF()
        {
            return dof.focusDistance.value;
        }

        /// <summary>
        /// Unlike the other copy helpers, this assigns whole parameter fields rather than their
        /// .value.
        /// </summary>
        public static void CopyGradientSky(GradientSky source, GradientSky dest, float blend)
        {
            dest.bottom = source.bottom;
            dest.middle = source.middle;
            dest.top = source.top;
            dest.exposure = source.exposure;
        }

        /// <summary>
        /// Lerps air altitude, RGB densities and tint from sourceMin at blend 0 to sourceMax at
        /// blend 1; Mathf.Lerp and Color.Lerp clamp blend to 0..1.
        /// </summary>
        private static void CopyPhysicallyBasedSky(PhysicallyBasedSky sourceMin, PhysicallyBasedSky sourceMax, PhysicallyBasedSky dest, float blend)
        {
            dest.airMaximumAltitude.value = Mathf.Lerp(sourceMin.airMaximumAltitude.value, sourceMax.airMaximumAltitude.value, blend);
            dest.airDensityR.value = Mathf.Lerp(sourceMin.airDensityR.value, sourceMax.airDensityR.value, blend);
            dest.airDensityG.value = Mathf.Lerp(sourceMin.airDensityG.value, sourceMax.airDensityG.value, blend);
            dest.airDensityB.value = Mathf.Lerp(sourceMin.airDensityB.value, sourceMax.airDensityB.value, blend);
            dest.airTint.value = Color.Lerp(sourceMin.airTint.value, sourceMax.airTint.value, blend);
        }

        private void CopyPhysicallyBasedSkyWithoutBlend(PhysicallyBasedSky source, PhysicallyBasedSky dest) {

            dest.groundTint.value = source.groundTint.value;
            var soruceSkyAerosol = source.aerosolDensity.value;
            // With cloud control active, aerosol density moves toward maxAerosolDensity by
            // coverage percent: source 0.1 at 50% coverage gives 0.1 + (0.45 − 0.1) × 0.5 = 0.275.
            if (WeatherSystem.weatherSystemMenu.IsCloudControlActive)
                dest.aerosolDensity.value = Mathf.Lerp(soruceSkyAerosol, maxAerosolDensity, WeatherSystem.WeatherData.CloudCoverage / 100);
            else
                dest.aerosolDensity.value = soruceSkyAerosol;
            dest.aerosolAnisotropy.value = source.aerosolAnisotropy.value;
        }

        private void CopyVolumetricCloudsWithoutBlend(VolumetricClouds source, VolumetricClouds dest) {
            dest.scatteringTint.value = source.scatteringTint.value;
            dest.cloudPreset.value = source.cloudPreset.value;
            dest.densityMultiplier.value = source.densityMultiplier.value;
            dest.globalWindSpeed.value = source.globalWindSpeed.value;
            dest.customDensityCurve.value = source.customDensityCurve.value;
            dest.sunLightDimmer.value = source.sunLightDimmer.value;
        }

        private void CopyFogWithoutBlend(Fog source, Fog dest) {
            dest.meanFreePath.value = source.meanFreePath.value;
            dest.maximumHeight.value = source.maximumHeight.value;
            dest.tint.value = source.tint.value;
        }

        private void CopyAltitude(VolumetricClouds source, VolumetricClouds dest) {
            dest.lowestCloudAltitude.value = source.lowestCloudAltitude.value;
            dest.cloudThickness.value = source.cloudThickness.value;
        }

        private void CopyCloudDensity(VolumetricClouds source, VolumetricClouds dest) {
            dest.shapeFactor.value = source.shapeFactor.value;
        }

        public static void ControlSkyVolumes(SkyStage skyStage, double stageTotalTime, double stageRestTime)
        {
            if (Instance == null)
                return;

            switch (skyStage)
            {
                case SkyStage.Dawn_Sunrise:
                    {
                        // interpolationT is the fraction of the stage still remaining: 15 of 60 s
                        // left gives 0.25, which is 75% of the first profile and 25% of the
                        // second. Each case expects both preset profiles and skyProfile to contain
                        // a PhysicallyBasedSky.
                        float interpolationT = (float)(stageRestTime / stageTotalTime);
                        var dusk = GetPhysicallyBasedSky(VolumeSettingsPerDayTime.Dusk);
                        var dawn = GetPhysicallyBasedSky(VolumeSettingsPerDayTime.Dawn);
                        var myPhysicSky = GetPhysicallyBasedSky(skyProfile);
                        CopyPhysicallyBasedSky(dusk, dawn, myPhysicSky, interpolationT);
                    }
                    break;
                case SkyStage.Sunrise_DayLight:
                    {
                        float interpolationT = (float)(stageRestTime / stageTotalTime);
                        var dawn = GetPhysicallyBasedSky(VolumeSettingsPerDayTime.Dawn);
                        var sunrise = GetPhysicallyBasedSky(VolumeSettingsPerDayTime.SunriseStart);
                        var myPhysicSky = GetPhysicallyBasedSky(skyProfile);
                        CopyPhysicallyBasedSky(dawn, sunrise, myPhysicSky, interpolationT);
                    }
                    break;
                case SkyStage.Sunset_Dusk:
                    {
                        float interpolationT = (float)(stageRestTime / stageTotalTime);
                        var sunset = GetPhysicallyBasedSky(VolumeSettingsPerDayTime.SunriseStart);
                        var dusk = GetPhysicallyBasedSky(VolumeSettingsPerDayTime.Dusk);
                        var myPhysicSky = GetPhysicallyBasedSky(skyProfile);
                        CopyPhysicallyBasedSky(sunset, dusk, myPhysicSky, interpolationT);
                    }
                    break;
                // No blending in this stage; the sky keeps whatever the previous stage last wrote.
                case SkyStage.Dusk_Dawn:
                    {
                        break;
                    }
            }
        }

        public void SetCloudsCoverage(float value)
        {
            // Forced to the Custom preset so the shapeFactor written next is not governed by a
            // built-in preset.
            if(clouds.cloudPreset.value != VolumetricClouds.CloudPresets.Custom)
                clouds.cloudPreset.value = VolumetricClouds.CloudPresets.Custom;
            
            // value 0 gives shapeFactor 1 and value 1 gives cloudCoverage; with the default 0.3,
            // value 0.5 gives 0.65. Aerosol and erosion are then refreshed from the weather data.
            clouds.shapeFactor.value = Mathf.Lerp(1, cloudCoverage, value);

            RefreshAerosolDensity();
            RefreshCloudErosion();
        }

        private const int highestAltitude = 12000;

        public void SetCloudsAltitude(int minAlt, int maxAlt)
        {
            // Both inputs are divided by 10 with integer division, and the thickness expression
            // reduces to maxAlt/10 − minAlt/10, so 15000 and 45000 give a lowest altitude of 1500
            // and a thickness of 3000.
            clouds.lowestCloudAltitude.value = minAlt / 10;
            clouds.cloudThickness.value = highestAltitude - (highestAltitude - (maxAlt / 10)) - (minAlt / 10);
        }

        public void SetFogDensity(float interp, float min, float max)
        {
            // interp is clamped to 0..1 by Mathf.Lerp.
            fog.meanFreePath.value = Mathf.Lerp(min, max, interp);
        }

        private void RefreshAerosolDensity() {
            // Returns until ApplyVolumeProfileSettings has stored a profile with a
            // PhysicallyBasedSky; blending from that stored value rather than pbSky's current one
            // keeps repeated calls from compounding.
            if (!currentSkyProfile)
                return;
            var soruceSkyAerosol = currentSkyProfile.aerosolDensity.value;
            if (WeatherSystem.weatherSystemMenu.IsCloudControlActive)
                pbSky.aerosolDensity.value = Mathf.Lerp(soruceSkyAerosol, WeatherSystem.WeatherSettings.MaxAerosolDensity, WeatherSystem.WeatherData.CloudCoverage / 100);
            else
                pbSky.aerosolDensity.value = soruceSkyAerosol;
        }

        private void RefreshCloudErosion() {
            // Erosion scale runs from the range's y at 0% coverage to its x at 100%; 25% coverage
            // gives t = 0.75, three quarters of the way toward y.
            clouds.erosionScale.value = Mathf.Lerp(WeatherSystem.WeatherSettings.CloudErosionScaleRange.x, WeatherSystem.WeatherSettings.CloudErosionScaleRange.y, (1 - WeatherSystem.WeatherData.CloudCoverage / 100));
        }

        public void ApplyVolumeProfileSettings(VolumeProfile profile, bool copyAltitude)
        {
            // Expects profile to hold clouds, fog and a physically based sky. Altitude and
            // shapeFactor are copied only when copyAltitude is true, so coverage set earlier
            // survives otherwise.
            var myVolumetricClouds = GetVolumetricClouds(profile);
            CopyVolumetricCloudsWithoutBlend(myVolumetricClouds, clouds);
            CopyFogWithoutBlend(GetFog(profile), fog);
            CopyPhysicallyBasedSkyWithoutBlend(GetPhysicallyBasedSky(profile), pbSky);
            if (copyAltitude)
            {
                CopyAltitude(myVolumetricClouds, clouds);
                CopyCloudDensity(myVolumetricClouds, clouds);
            }

            currentProfile = profile;
            // TryGet sets currentSkyProfile to null when the profile has no sky, which makes
            // RefreshAerosolDensity return early.
            profile.TryGet(out currentSkyProfile);
        }

        public void RefreshPostProcessFromProfile(VolumeProfile profile)
        {
            // Only the profile reference changes; the dof, exposure and motionBlur fields filled
            // in Awake are not looked up again.
            mainPostProcess.profile = profile;

        }

        public void RefreshSkyVolumeFromProfile(VolumeProfile profile)
        {
            // Copies only fog quality settings and cloud ghosting reduction, each only when the
            // profile has that component.
            if (profile.TryGet(out Fog fog))
            {
                this.fog.enableVolumetricFog.value = fog.enableVolumetricFog.value;
                this.fog.quality.value = fog.quality.value;
                this.fog.depthExtent.value = fog.depthExtent.value;
            }
            if (profile.TryGet(out VolumetricClouds volumetricClouds)) {
                clouds.ghostingReduction.value = volumetricClouds.ghostingReduction.value;
            }
        }

        public void SetRainPostProcess(bool value)
        {
            rainPostProcess.weight = value ? 1 : 0;
        }

        public void SetRainIntensity(float intensity)
        {
            // Intensity is clamped to 0..1 and mapped to a refraction amount of 5..25, rounded:
            // 0.5 gives 15 and 0.33 gives 12.
            refraction.amount.value = Mathf.RoundToInt(Mathf.Lerp(5f, 25f, Mathf.Clamp01(intensity)));
        }

        /// <summary>
        /// lastDistance is the last distance applied directly; tween holds the LeanTween id of a
        /// running focus tween, or 0 when there is none.
        /// </summary>
        private float lastDistance;
        private int tween;

        public void SetDepthOfFieldDistance(float distance)
        {
            // Changes of less than 100 from the last applied distance are written at once.
            if (Mathf.Abs(distance - lastDistance) < 100)
            {
                dof.focusDistance.value = distance;
                lastDistance = distance;
                return;
            }

            // A running tween is cancelled before a new one starts; lastDistance changes only on
            // this path or the direct one above.
            if (tween != 0 && distance != lastDistance)
            {
                LeanTween.cancel(tween);
                tween = 0;
                lastDistance = distance;
            }


            // Distances above 100 are treated as 15 for the tween, then snapped to 1000 when it
            // completes: going from focus 5 to 500, focus runs from 5 to 15 over 0.35 s and then
            // becomes 1000.
            tween = LeanTween.value(dof.focusDistance.value > 100 ? 15f : dof.focusDistance.value, distance > 100 ? 15f : distance, 0.35f).setEase(LeanTweenType.linear).setOnUpdate((val) =>
            {
                dof.focusDistance.value = val;
            }).setOnComplete(() =>
            {
                if (distance > 100f)
                {
                    dof.focusDistance.value = 1000f;
                }
            }).uniqueId;
        }
    }
}
