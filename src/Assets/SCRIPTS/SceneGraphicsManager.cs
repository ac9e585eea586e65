/*
 * Drives the scene's weather and day/night look from outside calls by setting HDRP shader
 * keywords, global shader floats, terrain material properties, rain and snow particle systems and
 * volume settings. Awake creates the keyword and property IDs that every setter relies on, and
 * Start caches the terrain material and lightning controller that the setters then modify. The
 * static setters mostly forward to the single Instance, so they do nothing before Awake has run. A
 * coroutine caches the baked light probes once the GlobalLogic scene is loaded, and it refreshes
 * them whenever requestRPUpdate is invoked. OnDestroy restores the terrain material and resets the
 * global shader state.
 */
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Rendering.HighDefinition;
using UnityEngine.Experimental.Rendering;
using UnityEngine.Rendering;
using System.Collections.Generic;
using System;
using JalroRen.Graphics.Optimization;
using System.Collections;
using UnityEngine.SceneManagement;

namespace JalroRen.Graphics
{
    /// <summary>
    /// Bridges weather and sky state to graphic settings and broadcasts graphics events
    /// </summary>
    public class SceneGraphicsManager : MonoBehaviour
    {
        /// <summary>
        /// Last manager to run Awake; the static setters forward to it and silently do nothing
        /// while it is null.
        /// </summary>
        public static SceneGraphicsManager Instance;
        /// <summary>
        /// Only ever set back to zero in ResetGraphics here.
        /// </summary>
        public static readonly int SHADER_GLOBALDITHEROFFSET = Shader.PropertyToID("_GlobalDitherOffset");
        /// <summary>
        /// UpdateLightProbes is added here only after a probe set was built, so invoking this
        /// refreshes the probes; OnDestroy removes it again.
        /// </summary>
        public static RequestReflectionUpdate requestRPUpdate;
        public static NotifyWeatherDependencies notifyWeatherDependencies;
        public static WeatherType currentWeatherType;

        #region Shader Variables

        /// <summary>
        /// Base keyword; the code never enables it directly, only the names built from it with the
        /// suffixes _RAIN, _SNOW and _NONE.
        /// </summary>
        public static GlobalKeyword KEYWORD_WEATHERTYPE;
        public static GlobalKeyword KEYWORD_SNOW_ON;
        public static GlobalKeyword KEYWORD_WETNESS_ON;

        /// <summary>
        /// Property IDs assigned in Awake; they stay 0 until then.
        /// </summary>
        public static int SHADER_RAININTENSITY;
        public static int SHADER_SNOWINTENSITY;

        #endregion

        #region Private Variables

        private static Material sceneTerrainMaterial;
        /// <summary>
        /// Copy of the terrain material taken in Start, so that OnDestroy can undo the wetness and
        /// snow values written at runtime.
        /// </summary>
        private static Material sceneTerrainMaterialBackup;

        private static LightningController lightningController;

        private static ParticleSystem rainInstance;
        private static ParticleSystem snowInstance;

        /// <summary>
        /// Set to an empty delegate in Awake so NotifyLightControllers can invoke it without a null
        /// check.
        /// </summary>
        public SwitchLights OnSwitchLights;
        private static bool lightsEnabled;
        public static bool LightsEnabled => lightsEnabled;

        private static bool lightingsEnabled;
        public static bool LightingsEnabled => lightingsEnabled;

        #endregion

        #region Private Functions
        /// <summary>
        /// Creates the keyword and IDs before any Start or setter call uses them, warms up the two
        /// weather shaders, and starts the probe coroutine; AsyncLoader and GraphicsBatcher are
        /// cleaned up in OnDestroy.
        /// </summary>
        private void Awake()
        {
            Instance = this;

            OnSwitchLights = delegate (bool a) { return; };

            KEYWORD_WEATHERTYPE = GlobalKeyword.Create("_WEATHERTYPE");
            SHADER_RAININTENSITY = Shader.PropertyToID("_RAININTENSITY");
            SHADER_SNOWINTENSITY = Shader.PropertyToID("_SNOWINTENSITY");

            ShaderWarmup.WarmupShader(Shader.Find("HDRP/LitWeather"), default);
            ShaderWarmup.WarmupShader(Shader.Find("HDRP/TransparentWeather"), default);

            StartCoroutine(RenderProbesInit());

            AsyncLoader.LoadAsync();
        }

        private void Start()
        {
            // With no Terrain in the scene, FindObjectOfType returns null, the materialTemplate
            // access throws, and the warning is logged while sceneTerrainMaterial stays null,
            // which the null-conditional calls below tolerate.
            try { sceneTerrainMaterial = FindObjectOfType<Terrain>().materialTemplate; sceneTerrainMaterialBackup = new Material(sceneTerrainMaterial); }
            catch { Debug.LogWarning("Add Terrain"); }

            try { lightningController = FindObjectOfType<LightningController>(); }
            catch { Debug.LogWarning("Couldn't find any lightning controller"); }
        }

        private void Update()
        {
            GraphicsBatcher.UpdateBatches();
        }

        private void OnDestroy()
        {
            GraphicsBatcher.Cleanup();
            AsyncLoader.Cleanup();
            requestRPUpdate -= UpdateLightProbes;

            // Copies the saved properties back onto the same material object that was edited,
            // rather than swapping materials.
            if (sceneTerrainMaterial != null && sceneTerrainMaterialBackup != null)
                sceneTerrainMaterial.CopyPropertiesFromMaterial(sceneTerrainMaterialBackup);

            ResetGraphics();
        }

        #endregion

        #region Public Functions

        /// <summary>
        /// Sets the weather type and its particle instance
        /// </summary>
        public static void SetWeatherType(WeatherType type, ParticleSystem alternativePS = null)
        {
            // Every branch destroys both existing particle instances first, so at most one weather
            // effect is spawned at a time; alternativePS overrides the default particles from the
            // volume settings.
            switch (type)
            {
                case WeatherType.Rain:
                    // Passing true only disables the _NONE variant, so each weather branch must
                    // then enable its own variant and disable the other one.
                    ToggleWeatherOnOpaque(true);
                    Shader.DisableKeyword(KEYWORD_WEATHERTYPE.name + "_SNOW");
                    Shader.EnableKeyword(KEYWORD_WEATHERTYPE.name + "_RAIN");

                    if (rainInstance != null) Destroy(rainInstance.gameObject);
                    if (snowInstance != null) Destroy(snowInstance.gameObject);

                    rainInstance = Instantiate(alternativePS != null ? alternativePS : VolumeController.VolumeSettingsPerWeather.RainParticles);
                    VolumeController.Instance.SetRainPostProcess(true);
                    break;
                case WeatherType.Snow:
                    ToggleWeatherOnOpaque(true);
                    Shader.DisableKeyword(KEYWORD_WEATHERTYPE.name + "_RAIN");
                    Shader.EnableKeyword(KEYWORD_WEATHERTYPE.name + "_SNOW");

                    if (rainInstance != null) Destroy(rainInstance.gameObject);
                    if (snowInstance != null) Destroy(snowInstance.gameObject);

                    snowInstance = Instantiate(alternativePS != null ? alternativePS : VolumeController.VolumeSettingsPerWeather.SnowParticles);
                    VolumeController.Instance.SetRainPostProcess(false);
                    break;
                // Same as default: both variants are turned off, intensities are zeroed by
                // ToggleWeatherOnOpaque, and no particles remain.
                case WeatherType.None:
                    ToggleWeatherOnOpaque(false);

                    if (rainInstance != null) Destroy(rainInstance.gameObject);
                    if (snowInstance != null) Destroy(snowInstance.gameObject);

                    VolumeController.Instance.SetRainPostProcess(false);
                    break;
                default:
                    ToggleWeatherOnOpaque(false);

                    if (rainInstance != null) Destroy(rainInstance.gameObject);
                    if (snowInstance != null) Destroy(snowInstance.gameObject);

                    VolumeController.Instance.SetRainPostProcess(false);
                    break;
            }
            // Lightning starts only for rain with a custom particle system; default rain or any
            // other weather turns it off.
            SetLightnings(type == WeatherType.Rain && alternativePS != null);

            currentWeatherType = type;
        }

        /// <summary>
        /// Turning lightning off only clears the flag; any spawning already begun is not stopped
        /// here.
        /// </summary>
        public static void SetLightnings(bool state)
        {
            lightingsEnabled = state;

            if (state == true && lightningController != null)
            {
                lightningController.BeginSpawn();
            }
        }

        /// <summary>
        /// Worked example: a value of 0.5 gives a terrain snow elevation of Mathf.Lerp(0.5, 5, 0.5)
        /// = 2.75; Mathf.Lerp clamps the factor to 0..1.
        /// </summary>
        public static void SetSnowCoverage(float value)
        {
            Instance?._SetSnowCoverage(value);
        }
        private void _SetSnowCoverage(float value)
        {
            Shader.SetGlobalFloat(SHADER_SNOWINTENSITY, value);
            sceneTerrainMaterial?.SetFloat("_SnowElevation", Mathf.Lerp(0.5f, 5, value));
        }

        /// <summary>
        /// Wetness intensity takes the raw value, while smoothness ranges from 0.5 to 1, so a value
        /// of 0.5 gives 0.75.
        /// </summary>
        public static void SetRainIntensity(float value)
        {
            Instance?._SetRainIntensity(value);
        }
        private void _SetRainIntensity(float value)
        {
            Shader.SetGlobalFloat(SHADER_RAININTENSITY, value);
            sceneTerrainMaterial?.SetFloat("_WetnessIntensity", value);
            sceneTerrainMaterial?.SetFloat("_WetnessSmoothness", Mathf.Lerp(0.5f, 1, value));

            if(rainInstance != null)
            {
                // The curves reshape the value before the lerp, so if a curve returns 0.5,
                // emission is 5000 and start speed is 25; the particle changes are skipped when
                // there is no active rain instance.
                rainInstance.emissionRate = Mathf.Lerp(0, 10000, VolumeController.VolumeSettingsPerWeather.RainParticlesIntensityCurve.Evaluate(value));
                rainInstance.startSpeed = Mathf.Lerp(15, 35, VolumeController.VolumeSettingsPerWeather.RainParticlesSpeedCurve.Evaluate(value));
            }

            VolumeController.Instance.SetRainIntensity(value);
        }

        public static void SetSnowIntensity(float value)
        {
            Instance?._SetSnowIntensity(value);
        }
        /// <summary>
        /// Snow coverage is set separately through SetSnowCoverage; this only shapes the particles
        /// and has no effect without a snow instance.
        /// </summary>
        private void _SetSnowIntensity(float value)
        {
            if(snowInstance != null)
            {
                float eval = VolumeController.VolumeSettingsPerWeather.SnowParticlesIntensityCurve.Evaluate(value);

                // With eval 0.5, emission is 2600 and lifetime is 4; lifetime falls as the rate
                // rises, since Lerp runs from 6 down to 2.
                snowInstance.emissionRate = Mathf.Lerp(200, 5000, eval);
                snowInstance.startLifetime = Mathf.Lerp(6, 2, eval);
                snowInstance.startSpeed = Mathf.Lerp(2, 6, VolumeController.VolumeSettingsPerWeather.SnowParticlesSpeedCurve.Evaluate(value));
            }
        }

        public static void SetFogDensity(float value)
        {
            Instance?._SetFogDensity(value);
        }
        private void _SetFogDensity(float value)
        {
            // The value is inverted before being forwarded, so 0.25 is passed on as 0.75 together
            // with the fixed arguments 20 and 200.
            VolumeController.Instance.SetFogDensity(1 - value, 20, 200);
        }
        #endregion

        #region Probes

        private static List<int> excludedProbeSet;
        private static SphericalHarmonicsL2[] sceneProbes;
        /// <summary>
        /// Runs once from Awake; if CreateProbeSet fails, the probes are never overwritten and
        /// requestRPUpdate gets no handler from this code.
        /// </summary>
        private IEnumerator RenderProbesInit()
        {
            // Wait until the GlobalLogic scene is loaded to cache light probes
            yield return new WaitUntil(() => SceneManager.GetSceneByName("GlobalLogic").isLoaded);
            // Extra half-second delay after the scene reports loaded, before lightmap data is
            // read.
            yield return new WaitForSeconds(0.5f);

            if (CreateProbeSet())
            {
                UpdateLightProbes();
                requestRPUpdate += UpdateLightProbes;
            }
        }

        /// <summary>
        /// Returns false when reading the baked probes throws or when there are fewer than two
        /// probes. Otherwise it stores the indices of probes lying outside every tagged volume;
        /// with no tagged objects, all indices are stored.
        /// </summary>
        private bool CreateProbeSet()
        {
            try
            {
                sceneProbes = LightmapSettings.lightProbes.bakedProbes;
            }
            catch
            {
                Debug.LogWarning("Scene doesn't have any baked lighting data.");
                return false;
            }

            Vector3[] sceneProbePositions = LightmapSettings.lightProbes.positions;
            int sceneProbeCount = LightmapSettings.lightProbes.count;

            excludedProbeSet = new List<int>();
            GameObject[] exclusionVolumes = GameObject.FindGameObjectsWithTag("ProbeExclusionVolume");

            if (exclusionVolumes != null && sceneProbes.Length > 1)
            {
                for (int i = 0; i < sceneProbeCount; i++)
                {
                    bool isProbeInExclusionVolume = false;
                    foreach (GameObject volume in exclusionVolumes)
                    {
                        // Collider.ClosestPoint returns the position itself when the point is
                        // inside or on the box, so equality means the probe lies in that volume; a
                        // tagged object without a BoxCollider would throw here.
                        if (volume.GetComponent<BoxCollider>()
                            .ClosestPoint(sceneProbePositions[i]) == sceneProbePositions[i])
                        {
                            isProbeInExclusionVolume = true;
                            break;
                        }
                    }
                    if (!isProbeInExclusionVolume)
                    {
                        // Only probes outside all volumes are recorded, so probes inside a volume
                        // keep their baked lighting.
                        excludedProbeSet.Add(i);
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Replaces each recorded probe with the current ambient probe, then assigns the whole
        /// array back so the lightmap settings take the new values.
        /// </summary>
        private static void UpdateLightProbes()
        {
            foreach (int index in excludedProbeSet)
            {
                sceneProbes[index] = RenderSettings.ambientProbe;
            }
            LightmapSettings.lightProbes.bakedProbes = sceneProbes;
        }

        #endregion

        /// <summary>
        /// Lights are on only for the Sunset_Dusk and Dusk_Dawn stages; every other stage switches
        /// them off through both the event and the shader keyword.
        /// </summary>
        public void NotifyLightControllers(SkyStage currentStage)
        {
            bool isLitNightStage = false;
            if (currentStage == SkyStage.Sunset_Dusk || currentStage == SkyStage.Dusk_Dawn) { isLitNightStage = true; }

            lightsEnabled = isLitNightStage;

            OnSwitchLights(isLitNightStage);
            ToggleLightRenderers(isLitNightStage);
        }

        /// <summary>
        /// Clears the weather variants and intensities, the light keyword, interior stencil state
        /// and dither offset; OnDestroy calls it so these globals do not stay set after the manager
        /// is destroyed.
        /// </summary>
        public static void ResetGraphics()
        {
            ToggleWeatherOnOpaque(false);
            ToggleLightRenderers(false);
            InteriorStencil.Reset();

            Shader.SetGlobalFloat(SHADER_GLOBALDITHEROFFSET, 00);
        }

        public static void ToggleWeatherOnOpaque(bool value)
        {
            if (value == false)
            {
                Shader.DisableKeyword($"{KEYWORD_WEATHERTYPE.name}_RAIN");
                Shader.DisableKeyword($"{KEYWORD_WEATHERTYPE.name}_SNOW");
                Shader.EnableKeyword($"{KEYWORD_WEATHERTYPE.name}_NONE");
            }
            else
            {
                Shader.DisableKeyword($"{KEYWORD_WEATHERTYPE.name}_NONE");
            }

            // Intensities are zeroed only when turning weather off; turning it on leaves them for
            // the intensity setters to fill in.
            if (value == false)
            {
                Shader.SetGlobalFloat(SHADER_RAININTENSITY, 0);
                Shader.SetGlobalFloat(SHADER_SNOWINTENSITY, 0);
            }
        }

        /// <summary>
        /// Switches one global keyword that affects all shaders compiled with it, not individual
        /// renderers.
        /// </summary>
        public static void ToggleLightRenderers(bool value)
        {
            if (value == true)
            {
                Shader.EnableKeyword("_LIGHTSON");
                return;
            }

            Shader.DisableKeyword("_LIGHTSON");
        }

        [Obsolete("Not in use currently due to global shader variant control of the terrain asset.")]
        public static void SetWeatherOnTerrain(WeatherType type)
        {
            // Sets per-material keywords on the cached terrain material and does nothing when
            // there is no terrain; SetWeatherType switches the global variants instead.
            switch (type)
            {
                case WeatherType.Rain:
                    sceneTerrainMaterial?.DisableKeyword("SNOW_ON");
                    sceneTerrainMaterial?.EnableKeyword("WETNESS_ON");
                    break;
                case WeatherType.Snow:
                    sceneTerrainMaterial?.DisableKeyword("WETNESS_ON");
                    sceneTerrainMaterial?.EnableKeyword("SNOW_ON");
                    break;
                case WeatherType.None:
                    sceneTerrainMaterial?.DisableKeyword("WETNESS_ON");
                    sceneTerrainMaterial?.DisableKeyword("SNOW_ON");
                    break;
                default:
                    sceneTerrainMaterial?.DisableKeyword("WETNESS_ON");
                    sceneTerrainMaterial?.DisableKeyword("SNOW_ON");
                    break;
            }
        }

        /// <summary>
        /// Delegate types for the static notification fields and OnSwitchLights declared above.
        /// </summary>
        public delegate void NotifyWeatherDependencies(WeatherType type);
        public delegate void RequestReflectionUpdate();
        public delegate void SwitchLights(bool value);
    }
}
