/*
 * Runs the HDRP graphics options screen. It loads a GraphicsSettingsData record from
 * GraphicsSettings.dat in the persistent data folder and shows it on the UI controls. On Apply it
 * pushes each handled value into the pipeline asset, the volume profiles, the main camera,
 * QualitySettings, Screen, shader globals and PlayerPrefs, then saves the record back to the same
 * file. Two references carry the state: graphicsSettingsData is the committed record,
 * tempSettingsData is the one the Set* handlers write to, and Apply copies the second into the
 * first. Init must run first so both references exist; Revert reloads from disk, Default rebuilds
 * from the engineDefault preset, and SetQuality swaps in a preset and applies it at once.
 */
using System.Collections.Generic;
using JalroRen.Settings;
using JalroRen.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace JalroRen.Graphics.Common
{
    /// <summary>
    /// Holds serialized references to the pipeline assets, camera, UI controls and presets that the
    /// methods below read and write. Apply, UpdateSliders and the listener methods dereference them
    /// directly, so each one must be assigned in the inspector.
    /// </summary>
    public class GraphicsSettings : MonoBehaviour, IGraphicsSettings, ISettings
    {
        //Validated settings container that is valid as saved on disk
        private GraphicsSettingsData graphicsSettingsData = null;

        //Unvalidated settings container that represents current state of the settings UI
        private GraphicsSettingsData tempSettingsData = null;

        /// <summary>
        /// postProcessingProfile supplies shadows, SSR, screen-space GI, motion blur, depth of
        /// field and chromatic aberration. skyProfile supplies fog and volumetric clouds.
        /// rayTracingProfile supplies only the GI tracing method.
        /// </summary>
        [Header("Core assets: ")]

        [SerializeField] private VolumeProfile postProcessingProfile = null;
        [SerializeField] private VolumeProfile skyProfile = null;
        [SerializeField] private VolumeProfile rayTracingProfile = null;
        [SerializeField] private HDRenderPipelineAsset hdrpAsset = null;

        /// <summary>
        /// The camera whose antialiasing, dynamic resolution, DLSS and LOD frame settings Apply
        /// writes directly.
        /// </summary>
        [SerializeField] private HDAdditionalCameraData mainCamera = null;

        /// <summary>
        /// Set by SetGraphicsAPI when the stored API index changes and cleared only by Revert, so a
        /// caller can ask the player to restart.
        /// </summary>
        private bool requireRestart = false;
        public bool RequireRestart => requireRestart;


        /// <summary>
        /// OptionsLayout controls are refreshed through UpdateValuesWithoutNotify. The dropdowns
        /// and sliders are written through their value setters, which raise onValueChanged.
        /// </summary>
        [Header("UI controllers: ")]

        [SerializeField] private OptionsLayout qualityElement = null;
        [SerializeField] private OptionsLayout graphicsAPIElement = null;
        [SerializeField] private TMP_Dropdown resolutionElement = null;
        [SerializeField] private OptionsLayout antialiasingMethodElement = null;
        [SerializeField] private OptionsLayout antialiasingQualityElement = null;
        [SerializeField] private OptionsLayout textureQualityElement = null;
        [SerializeField] private OptionsLayout geometryQualityElement = null;
        [SerializeField] private OptionsLayout volumetricsQualityElement = null;
        [SerializeField] private OptionsLayout shadowDistanceElement = null;
        [SerializeField] private OptionsLayout shadowQualityElement = null;
        [SerializeField] private OptionsLayout illuminationDistanceElement = null;
        [SerializeField] private OptionsLayout ssrQualityElement = null;
        [SerializeField] private OptionsLayout ssgiQualityElement = null;
        [SerializeField] private OptionsLayout materialsQualityElement = null;
        [SerializeField] private OptionsLayout effectsQualityElement = null;

        [SerializeField] private SpriteSwapToggle fullscreenElement = null;
        [SerializeField] private SpriteSwapToggle vSyncElement = null;
        [SerializeField] private SpriteSwapToggle dynamicResolutionElement = null;
        [SerializeField] private TMP_Dropdown dlssQualityElement = null;

        [SerializeField] private SpriteSwapToggle motionBlurElement = null;
        [SerializeField] private SpriteSwapToggle dofElement = null;
        [SerializeField] private SpriteSwapToggle chromaticAberrationElement = null;
        [SerializeField] private SpriteSwapToggle reflectionsElement = null;

        [SerializeField] private Slider fovElement = null;
        [SerializeField] private Slider brightnessElement = null;
        [SerializeField] private Slider contrastElement = null;


        /// <summary>
        /// Within this class these three dropdowns are only closed by CloseDropdowns. Their choices
        /// reach PlayerPrefs through SetShadowMode, SetReflectionMode and SetGIMode.
        /// </summary>
        [Header("Raytracing features: ")]
        [SerializeField] private TMP_Dropdown shadowModeElement = null;
        [SerializeField] private TMP_Dropdown ReflectionModeElement = null;
        [SerializeField] private TMP_Dropdown GIElement = null;

        /// <summary>
        /// SetQuality reads low, normal, high and ultra. engineDefault feeds Default and the
        /// fallback in FetchData.
        /// </summary>
        [Header("Presets: ")]
        [SerializeField] private GraphicsSettingsPreset low = null;
        [SerializeField] private GraphicsSettingsPreset normal = null;
        [SerializeField] private GraphicsSettingsPreset high = null;
        [SerializeField] private GraphicsSettingsPreset ultra = null;
        [SerializeField] private GraphicsSettingsPreset series_s = null;
        [SerializeField] private GraphicsSettingsPreset series_x = null;
        [SerializeField] private GraphicsSettingsPreset engineDefault = null;

        [SerializeField] private DropdownListScroll dropdownListScroll = null;

        /// <summary>
        /// Apply and GetIndexOfDefaultScreenResolution filter with this same width, so a stored
        /// resolution index points at the same entry in both lists. For example, 1024x768 is
        /// dropped and 1280x720 is kept.
        /// </summary>
        public static readonly int MinValidResolutionWidth = 1280;

        /// <summary>
        /// Raised by any ValueChanged overload and cleared by Apply, Revert and Default; read
        /// through HasChanges.
        /// </summary>
        private bool hasChanges = false;


        public bool HasChanges()
        {
            return hasChanges;
        }

        public void SetHasChanges(bool value)
        {
            hasChanges = value;
        }

        /// <summary>
        /// Order matters. FetchData must run before Apply so that tempSettingsData is set, and the
        /// listeners are added last so that filling the controls during the first load does not
        /// mark the screen as changed.
        /// </summary>
        public void Init()
        {
            FetchData();
            Apply();
            AddChangesListeners();
        }

        /// <summary>
        /// Detaches what Init attached. Calling Init again without this would add a second copy of
        /// ValueChanged to the UnityEvent-based controls.
        /// </summary>
        public void Deinit()
        {
            RemoveChangesListenrs();
        }
        /// <summary>
        /// Resets the shared GraphicsData before loading. A missing file, or one that fails
        /// SanityCheck, is replaced by defaults from engineDefault and written straight back to the
        /// path that Apply also saves to.
        /// </summary>
        public void FetchData()
        {
            GraphicsData.CleanupGraphicsData();

            //Load up a settings container from the disk, or an default one if one is not available.
            graphicsSettingsData = SerializeData.LoadFile<GraphicsSettingsData>(Application.persistentDataPath + "/GraphicsSettings.dat");
            // Because of short-circuiting, SanityCheck runs only when the load returned a record.
            // It also updates the DLSS and dynamic resolution controls as a side effect.
            if (graphicsSettingsData == null || !SanityCheck(graphicsSettingsData))
            {
                graphicsSettingsData = GraphicsSettingsData.ConstructNewData(engineDefault);
                SerializeData.SaveFile(graphicsSettingsData, Application.persistentDataPath + "/GraphicsSettings.dat");

                Debug.Log("No previous settings data was found. Created new one with default values.");
            }

            //Set graphics data, so other objects can read it.
            GraphicsData.SetGraphicsData(graphicsSettingsData);

            //Keep track of temporal container
            tempSettingsData = graphicsSettingsData;

            // At this point tempSettingsData and graphicsSettingsData refer to the same object. In
            // this class only SetQuality gives tempSettingsData a different instance.
            UpdateSliders(graphicsSettingsData);
        }

        /// <summary>
        /// Forwards to dropdownListScroll; DisableScroll below is its counterpart.
        /// </summary>
        public void EnableScroll()
        {
            dropdownListScroll.EnableScroll();
        }

        public void DisableScroll()
        {
            dropdownListScroll.DisableScroll();
        }

        //Returns true if the sanity check was successful, or passes the check for an update. Otherwise there is odd things in the data, and we cannot trust it.
        private bool SanityCheck(GraphicsSettingsData data)
        {
            // DLSS counts as supported only when the vendor string equals NVIDIA exactly and the
            // NVIDIA plugin device reports the DLSS feature. Any exception from the query is
            // logged as a warning and leaves it unsupported.
            bool deviceValid = false;
            try
            {
                if (SystemInfo.graphicsDeviceVendor == "NVIDIA" && UnityEngine.NVIDIA.GraphicsDevice.device != null)
                {
                    deviceValid = UnityEngine.NVIDIA.GraphicsDevice.device.IsFeatureAvailable(UnityEngine.NVIDIA.GraphicsDeviceFeature.DLSS);
                }
            }
            catch (System.Exception ex)
            {
                Debug.LogWarning(ex.Message);
            }

            //Disable DLSS if supported hardware is not found
            dlssQualityElement.interactable = deviceValid;
            dynamicResolutionElement.interactable = deviceValid;

            // The record is rejected when fov is outside 40 to 65 inclusive or ssgi is above 3,
            // the highest SSGI case Apply handles. For example, fov 70 fails, and FetchData then
            // rebuilds defaults and overwrites the file.
            if (data.fov < 40 || data.fov > 65)
            {
                return false;
            }

            if (data.ssgi > 3)
            {
                return false;
            }


            // On the accepted path, the DLSS dropdown's interactability is set from the stored
            // dynamicResolution flag, replacing the hardware result written above. Its caption
            // fades to 0.1 alpha when disabled, the same rule SetDynamicResolution uses.
            dlssQualityElement.interactable = data.dynamicResolution;
            dlssQualityElement.captionText.alpha = dlssQualityElement.interactable ? 1 : 0.1f;

            return true;
        }

        //Commit the temporal settings to the hard computed serializable settings object, which will be saved to disk, and the hdrp builtin settings.
        public void Apply()
        {
            // Commits by pointing graphicsSettingsData at the temporary record; everything below
            // reads only graphicsSettingsData.
            graphicsSettingsData = tempSettingsData;
            // The GlobalIllumination override on rayTracingProfile only selects ray marching or
            // ray tracing. Enabling and quality for screen-space GI are set further down on the
            // postProcessingProfile override of the same type.
            if (rayTracingProfile.TryGet<GlobalIllumination>(out GlobalIllumination giData))
            {
                switch (graphicsSettingsData.globalIlluminationMode)
                {
                    case (GraphicsSettingsData.GlobalIlluminationMode.Normal):
                        giData.tracing.value = RayCastingMode.RayMarching;
                        break;
                    case (GraphicsSettingsData.GlobalIlluminationMode.Raytraced):
                        giData.tracing.value = RayCastingMode.RayTracing;
                        break;
                }

            }

            //Set quality level for the chosen graphics API
            GraphicsDeviceType graphicsAPIToSet = graphicsSettingsData.graphicsAPI;
            // Direct3D11 selects quality level 1 and Direct3D12 selects level 0, both applying
            // expensive changes. Any other API leaves the current quality level unchanged.
            switch (graphicsAPIToSet)
            {
                case (GraphicsDeviceType.Direct3D11):
                    QualitySettings.SetQualityLevel(1, true);
                    GraphicsDeviceType[] candidates = new GraphicsDeviceType[] { GraphicsDeviceType.Direct3D11, GraphicsDeviceType.Direct3D12 };
                    break;

                case (GraphicsDeviceType.Direct3D12):
                    QualitySettings.SetQualityLevel(0, true);
                    candidates = new GraphicsDeviceType[] { GraphicsDeviceType.Direct3D12, GraphicsDeviceType.Direct3D11 };
                    break;

                default:
                    break;
            }

            // Quality 0 means no antialiasing, whatever the method. Otherwise the method index is
            // offset by 2 into the camera enum and the quality by -1. For example, method 1 and
            // quality 3 give mode 3 with both SMAA and TAA quality set to 2.
            if (graphicsSettingsData.antialiasingQuality == 0)
            {
                mainCamera.antialiasing = HDAdditionalCameraData.AntialiasingMode.None;

            }
            else
            {
                mainCamera.antialiasing = (HDAdditionalCameraData.AntialiasingMode)(graphicsSettingsData.antialiasingMethod + 2); //TAA = 2, SMAA = 3
                mainCamera.SMAAQuality = (HDAdditionalCameraData.SMAAQualityLevel)(graphicsSettingsData.antialiasingQuality - 1); //Offset Quality by 1, because of no none option.
                mainCamera.TAAQuality = (HDAdditionalCameraData.TAAQualityLevel)(graphicsSettingsData.antialiasingQuality - 1);

            }
            // Like the other PlayerPrefs writes in Apply, these keys store the chosen values
            // alongside the data file.
            PlayerPrefs.SetInt("SETTINGS_ANTIALIASING", graphicsSettingsData.antialiasingQuality);
            PlayerPrefs.SetInt("SETTINGS_ANTIALIASINGMETHOD", graphicsSettingsData.antialiasingMethod);


            //Set VSync
            QualitySettings.vSyncCount = graphicsSettingsData.vSync ? 1 : 0;


            // Brightness and contrast are clamped to 1..100 and mapped to 0.02..2. For example, 50
            // gives 1.0 and 0 gives 0.02. SetBrightness and SetContrast use the same formula.
            Shader.SetGlobalFloat("_BRIGHTNESS", Mathf.Clamp(graphicsSettingsData.brightness, 1, 100)/100f * 2);
            Shader.SetGlobalFloat("_CONTRAST", Mathf.Clamp(graphicsSettingsData.contrast, 1, 100)/100f * 2);


            //Set Full screen, resolution and fullscreen mode
            List<Resolution> usableResolutions = new List<Resolution>(Screen.resolutions.Length);
            // Builds the list the stored resolution index refers to. Entries narrower than
            // MinValidResolutionWidth are dropped and the rest reversed, so index 0 is the last
            // qualifying entry of Screen.resolutions. For example, 1024x768, 1280x720, 1920x1080
            // becomes 1920x1080, 1280x720, and index 1 selects 1280x720.
            for (int i = 0; i < Screen.resolutions.Length; i++)
            {
                if (Screen.resolutions[i].width >= MinValidResolutionWidth)
                {
                    usableResolutions.Add(Screen.resolutions[i]);
                }
            }

            usableResolutions.Reverse();
            Resolution resolutionToSet = usableResolutions[graphicsSettingsData.resolution];
            // The refresh rate of the chosen entry is passed as well, so entries that differ only
            // by refresh rate lead to different modes.
            Screen.SetResolution(resolutionToSet.width, resolutionToSet.height, graphicsSettingsData.fullscreen, resolutionToSet.refreshRate);


            //Set Dynamic Resolution
            mainCamera.allowDynamicResolution = graphicsSettingsData.dynamicResolution;
            PlayerPrefs.SetInt("SETTINGS_DYNAMICRESOLUTION", graphicsSettingsData.dynamicResolution ? 1 : 0);
            // The _DYNRES_ON global keyword lets shaders branch on the same flag the camera uses.
            if (graphicsSettingsData.dynamicResolution)
            {
                Shader.EnableKeyword("_DYNRES_ON");
            }
            else
            {
                Shader.DisableKeyword("_DYNRES_ON");
            }

            //DLSS QUality
            int dlssQuality = graphicsSettingsData.dlssQuality;
            // Index 0 maps to 3 and every other index n maps to n - 1, so 0 gives 3, 1 gives 0 and
            // 2 gives 1. Custom quality settings are turned on so the camera uses this value, and
            // PlayerPrefs stores the mapped value rather than the index.
            int val = dlssQuality == 0 ? 3 : dlssQuality - 1;
            mainCamera.deepLearningSuperSamplingUseCustomQualitySettings = true;
            mainCamera.deepLearningSuperSamplingQuality = (uint)val;
            PlayerPrefs.SetInt("SETTINGS_DLSSQUALITY", val);

            //Asset & Texture quality
            QualitySettings.masterTextureLimit = 2 - Mathf.Clamp(graphicsSettingsData.textureQuality, 0, 2);
            int versionToLoad = graphicsSettingsData.textureQuality;
            QualitySettings.streamingMipmapsActive = false;







            //Geometry Quality
            mainCamera.renderingPathCustomFrameSettings.lodBiasQualityLevel = graphicsSettingsData.geometryQuality;
            // The same geometry index feeds both the LOD bias and the maximum LOD quality level of
            // the camera's custom frame settings.
            mainCamera.renderingPathCustomFrameSettings.maximumLODLevelQualityLevel = graphicsSettingsData.geometryQuality;
            PlayerPrefs.SetInt("SETTINGS_GEOMETRYQUALITY", graphicsSettingsData.geometryQuality);

            //Volumetrics Quality
            if (skyProfile.TryGet<Fog>(out Fog volumetricFog))
            {
                // Volumetrics 0 turns volumetric fog off. Levels 1 to 3 enable it with a fog
                // quality one lower and set depth extent and denoising per level; for example, 2
                // gives quality 1, extent 300 and reprojection. A value above 3 enables fog
                // without touching extent or denoising.
                if (graphicsSettingsData.volumetricsQuality == 0)
                {
                    volumetricFog.enableVolumetricFog.value = false;
                }
                else
                {
                    volumetricFog.enableVolumetricFog.value = true;
                    volumetricFog.quality.value = graphicsSettingsData.volumetricsQuality - 1;

                    switch (graphicsSettingsData.volumetricsQuality)
                    {
                        case 1:     //Low
                            volumetricFog.depthExtent.value = 100;
                            volumetricFog.denoisingMode.value = FogDenoisingMode.Reprojection;
                            break;
                        case 2:     //Medium
                            volumetricFog.depthExtent.value = 300;
                            volumetricFog.denoisingMode.value = FogDenoisingMode.Reprojection;
                            break;
                        case 3:     //High
                            volumetricFog.depthExtent.value = 800;
                            volumetricFog.denoisingMode.value = FogDenoisingMode.Both;
                            break;
                    }

                }
            }

            if (skyProfile.TryGet<VolumetricClouds>(out VolumetricClouds volumetricClouds))
            {
                // Cloud ghosting reduction is tied to volumetrics level 3 alone.
                if (graphicsSettingsData.volumetricsQuality == 3)
                {
                    volumetricClouds.ghostingReduction.value = true;
                }
                else
                {
                    volumetricClouds.ghostingReduction.value = false;
                }
            }

            //Shadow Distance
            if (postProcessingProfile.TryGet<HDShadowSettings>(out HDShadowSettings shadowSettings))
            {
                // Indices 0 to 3 map to 45, 80, 140 and 250. Any other value leaves the profile's
                // previous distance in place.
                switch (graphicsSettingsData.shadowDistance)
                {
                    case 0: //Low
                        shadowSettings.maxShadowDistance.value = 45;
                        break;
                    case 1: //Medium
                        shadowSettings.maxShadowDistance.value = 80;
                        break;
                    case 2: //High
                        shadowSettings.maxShadowDistance.value = 140;
                        break;
                    case 3: //Ultra
                        shadowSettings.maxShadowDistance.value = 250;
                        break;
                }
            }

            //SSR Quality
            if (postProcessingProfile.TryGet<ScreenSpaceReflection>(out ScreenSpaceReflection ssrSettings))
            {
                //Post processing local volume
                if (graphicsSettingsData.ssr == 0)
                {
                    ssrSettings.enabled.value = false;
                }
                else
                {
                    ssrSettings.enabled.value = true;
                    // Indices 1 to 3 give SSR quality 0 to 2, with sky reflection off only at 1. A
                    // higher index keeps SSR enabled with its previous quality.
                    switch (graphicsSettingsData.ssr)
                    {
                        case 1: //Low
                            ssrSettings.quality.value = 0;
                            ssrSettings.reflectSky.value = false;
                            break;
                        case 2: //Medium
                            ssrSettings.quality.value = 1;
                            ssrSettings.reflectSky.value = true;
                            break;
                        case 3: //High
                            ssrSettings.quality.value = 2;
                            ssrSettings.reflectSky.value = true;
                            break;
                    }
                }
            }

            //SSGI Quality 
            if (postProcessingProfile.TryGet<GlobalIllumination>(out GlobalIllumination ssgiSettings))
            {
                // SSGI follows the same pattern, with 0 meaning off and 1 to 3 setting quality 0
                // to 2. Among these cases only level 3 renders at full resolution, setting both
                // the fullResolution field and the fullResolutionSS parameter.
                if (graphicsSettingsData.ssgi == 0)
                {
                    ssgiSettings.enable.value = false;
                }
                else
                {
                    ssgiSettings.enable.value = true;
                    switch (graphicsSettingsData.ssgi)
                    {
                        case 1:         //Low
                            ssgiSettings.quality.value = 0;
                            ssgiSettings.fullResolution = false;
                            ssgiSettings.fullResolutionSS.value = false;
                            break;
                        case 2:         //Medium
                            ssgiSettings.quality.value = 1;
                            ssgiSettings.fullResolution = false;
                            ssgiSettings.fullResolutionSS.value = false;
                            break;
                        case 3:         //High
                            ssgiSettings.quality.value = 2;
                            ssgiSettings.fullResolution = true;
                            ssgiSettings.fullResolutionSS.value = true;
                            break;
                    }
                }
                

            }

            //Material Quality
            switch (graphicsSettingsData.materialQuality)
            {
                // Indices 0 to 2 restrict the pipeline asset to a single material quality level
                // each; other values leave it unchanged.
                case 0:
                    hdrpAsset.availableMaterialQualityLevels = MaterialQuality.Low;
                    break;
                case 1:
                    hdrpAsset.availableMaterialQualityLevels = MaterialQuality.Medium;
                    break;
                case 2:
                    hdrpAsset.availableMaterialQualityLevels = MaterialQuality.High;
                    break;
            }

            // These three toggles switch whole volume components through active rather than
            // editing their parameters.
            if (postProcessingProfile.TryGet<MotionBlur>(out MotionBlur motionBlurSettings))
            {
                motionBlurSettings.active = graphicsSettingsData.mBlur;
            }

            if (postProcessingProfile.TryGet<DepthOfField>(out DepthOfField depthofFieldSetting))
            {
                depthofFieldSetting.active = graphicsSettingsData.dof;
            }

            if (postProcessingProfile.TryGet<ChromaticAberration>(out ChromaticAberration ChromaticAberrationSetting))
            {
                ChromaticAberrationSetting.active = graphicsSettingsData.chromaticAberration;
            }


            // Saving and publishing to GraphicsData come after all writes, so the file and the
            // shared data hold the values just applied.
            SerializeData.SaveFile(graphicsSettingsData, Application.persistentDataPath + "/GraphicsSettings.dat");
            GraphicsData.SetGraphicsData(graphicsSettingsData);

            postProcessingProfile.SetDirty();
            skyProfile.SetDirty();
            rayTracingProfile.SetDirty();
            hdrpAsset.SetDirty();

            // The scene-side refresh is skipped in any scene whose name contains Menu. Elsewhere
            // UpdateOnScene pushes the edited profiles into the live volumes.
            if (!SceneManager.GetActiveScene().name.Contains("Menu"))
            {
                UpdateOnScene();
            }

            // The flag is cleared only at the very end, so an exception earlier in Apply leaves
            // pending changes reported.
            hasChanges = false;
        }

        /// <summary>
        /// FetchData rewrites the controls while the listeners are attached, and the dropdown and
        /// slider value setters raise change events, so hasChanges is cleared afterwards. Apply is
        /// not called, so engine state keeps what was last applied.
        /// </summary>
        public void Revert()
        {
            FetchData();
            requireRestart = false;

            hasChanges = false;
        }

        /// <summary>
        /// Replaces both references with a fresh engineDefault record and shows it, then applies
        /// it, which also saves it over the file.
        /// </summary>
        public void Default()
        {
            graphicsSettingsData = GraphicsSettingsData.ConstructNewData(this.engineDefault);
            tempSettingsData = graphicsSettingsData;

            UpdateSliders(graphicsSettingsData);
            Apply();
            hasChanges = false;
        }

        /// <summary>
        /// Camera settings are applied unconditionally. The profile refreshes are skipped when
        /// VolumeController.Instance is null.
        /// </summary>
        public void UpdateOnScene()
        {
            CameraGraphicsIntegration.ApplySettings();

            VolumeController.Instance?.RefreshPostProcessFromProfile(postProcessingProfile);
            VolumeController.Instance?.RefreshSkyVolumeFromProfile(skyProfile);
        }

        /// <summary>
        /// Copies a record onto the controls. The graphics API control is always set to index 0
        /// rather than taken from the record, and the raytracing dropdowns are left untouched.
        /// </summary>
        private void UpdateSliders(GraphicsSettingsData data)
        {
            graphicsAPIElement.UpdateValuesWithoutNotify(0);
            qualityElement.UpdateValuesWithoutNotify((int)data.quality);
            resolutionElement.value = data.resolution;
            textureQualityElement.UpdateValuesWithoutNotify(data.textureQuality);
            geometryQualityElement.UpdateValuesWithoutNotify(data.geometryQuality);
            volumetricsQualityElement.UpdateValuesWithoutNotify(data.volumetricsQuality);
            antialiasingMethodElement.UpdateValuesWithoutNotify(data.antialiasingMethod);
            antialiasingQualityElement.UpdateValuesWithoutNotify(data.antialiasingQuality);
            fullscreenElement.SetValue(data.fullscreen);
            vSyncElement.SetValue(data.vSync);
            fovElement.value = data.fov;
            brightnessElement.value = data.brightness;
            contrastElement.value = data.contrast;
            dynamicResolutionElement.SetValue(data.dynamicResolution);
            dlssQualityElement.value = data.dlssQuality;

            shadowDistanceElement.UpdateValuesWithoutNotify(data.shadowDistance);
            shadowQualityElement.UpdateValuesWithoutNotify(data.shadowQuality);
            illuminationDistanceElement.UpdateValuesWithoutNotify(data.illuminationDistance);
            ssrQualityElement.UpdateValuesWithoutNotify(data.ssr);
            ssgiQualityElement.UpdateValuesWithoutNotify(data.ssgi);
            materialsQualityElement.UpdateValuesWithoutNotify(data.materialQuality);
            effectsQualityElement.UpdateValuesWithoutNotify(data.effectsQuality);

            motionBlurElement.SetValue(data.mBlur);
            dofElement.SetValue(data.dof);
            chromaticAberrationElement.SetValue(data.chromaticAberration);
            reflectionsElement.SetValue(data.enhancedReflections);
        }

        /// <summary>
        /// Any value of 4 or more becomes 0 first. For a preset index, the temporary record is
        /// rebuilt from that preset, while resolution, fullscreen, vSync, FOV, brightness, contrast
        /// and dynamic resolution carry over from the current temporary record. Apply then commits
        /// and saves it, so picking a preset takes effect without a separate confirm, and
        /// UpdateSliders shows the committed values.
        /// </summary>
        public void SetQuality(int value)
        {
            if (value >= 4)     //Values from 'Custom' upward fall back
            {
                value = 0;      //Low Quality
            }
            tempSettingsData.SetQuality((GraphicsSettingsData.QualityLevel)value);
            GraphicsSettingsPreset preset = null;
            GraphicsSettingsData currentData = tempSettingsData;
            if (value < (int)GraphicsSettingsData.QualityLevel.Custom)
            {
                switch ((GraphicsSettingsData.QualityLevel)value)
                {
                    case (GraphicsSettingsData.QualityLevel.Low):
                        preset = low;
                        break;
                    case (GraphicsSettingsData.QualityLevel.Normal):
                        preset = normal;
                        break;
                    case (GraphicsSettingsData.QualityLevel.High):
                        preset = high;
                        break;
                    case (GraphicsSettingsData.QualityLevel.Ultra):
                        preset = ultra;
                        break;
                }


                // Constructor arguments are positional and must follow GraphicsSettingsData's
                // constructor order. They mix preset fields (m_ prefix) with the carried-over user
                // choices.
                tempSettingsData = new GraphicsSettingsData((GraphicsSettingsData.QualityLevel)value, currentData.resolution, currentData.fullscreen,

                    preset.m_antialiasingMethod, preset.m_antialiasingQuality, currentData.vSync, currentData.fov, currentData.brightness, currentData.contrast, currentData.dynamicResolution,
                    preset.m_dlss, preset.m_textureQuality, preset.m_geometryQuality, preset.m_volumetricsQuality,
                    preset.m_shadowDistance, preset.m_shadowQuality, preset.m_illuminationDistance, preset.m_ssr, preset.m_ssgi,
                    preset.m_materialQuality, preset.m_effectsQuality,
                    preset.m_mBlur, preset.m_dof, preset.m_chromaticAberration, preset.m_enhancedReflections);

                Apply();
                UpdateSliders(graphicsSettingsData);
            }
            else
            {
                qualityElement.SetValue(4);
            }
        }

        /// <summary>
        /// Stores an index into the filtered, reversed list built in Apply, not a width.
        /// </summary>
        public void SetResolution(int value)
        {
            tempSettingsData.SetResolution(value);
        }

        /// <summary>
        /// The DLSS dropdown follows the flag immediately, before Apply. It is enabled with a
        /// full-alpha caption when the flag is on, and disabled with 0.1 alpha when it is off.
        /// </summary>
        public void SetDynamicResolution(bool value)
        {
            tempSettingsData.SetDynamicResolution(value);
            dlssQualityElement.interactable = value;
            dlssQualityElement.captionText.alpha = value ? 1 : 0.1f;

        }

        /// <summary>
        /// Stores the dropdown index; Apply maps it to the camera's DLSS quality.
        /// </summary>
        public void SetDLSSQuality(int value)
        {
            tempSettingsData.SetDLSSQuality(value);
        }

        public void SetFullscreen(bool value)
        {
            tempSettingsData.SetFullscreenMode(value);
        }

        /// <summary>
        /// This setter and the plain setters below only edit tempSettingsData; nothing reaches the
        /// engine until Apply.
        /// </summary>
        public void SetTextureQuality(int value)
        {
            tempSettingsData.SetTextureQuality(value);
        }

        public void SetGeometryQuality(int value)
        {
            tempSettingsData.SetGeometryQuality(value);
        }

        public void SetVolumetricsQuality(int value)
        {
            tempSettingsData.SetVolumetricsQuality(value);
        }

        public void SetAntialiasingMethod(int value)
        {
            tempSettingsData.SetAntialiasingMethod(value);
        }

        public void SetAntialiasingQuality(int value)
        {
            tempSettingsData.SetAntialiasingQuality(value);
        }

        public void SetVSync(bool value)
        {
            tempSettingsData.SetVSync(value);
        }

        public void SetFOV(float value)
        {
            tempSettingsData.SetFOV(value);
        }

        /// <summary>
        /// Brightness and contrast also update their shader global at once, so the change is
        /// visible before Apply.
        /// </summary>
        public void SetBrightness(float value)
        {
            tempSettingsData.SetBrightness(value);
            Shader.SetGlobalFloat("_BRIGHTNESS", Mathf.Clamp(tempSettingsData.brightness, 1, 100) / 100f * 2);
        }

        public void SetContrast(float value)
        {
            tempSettingsData.SetContrast(value);
            Shader.SetGlobalFloat("_CONTRAST", Mathf.Clamp(tempSettingsData.contrast, 1, 100) / 100f * 2);
        }

        public void SetShadowDistance(int value)
        {
            tempSettingsData.SetShadowDistance(value);
        }

        public void SetShadowQuality(int value)
        {
            tempSettingsData.SetShadowQuality(value);
        }

        public void SetIlluminationDistance(int value)
        {
            tempSettingsData.SetIlluminationDistance(value);
        }

        public void SetSSRQuality(int value)
        {
            tempSettingsData.SetSSRQuality(value);
        }

        public void SetSSGIQuality(int value)
        {
            tempSettingsData.SetSSGIQuality(value);
        }

        public void SetMaterialsQuality(int value)
        {
            tempSettingsData.SetMaterialQuality(value);
        }

        public void SetEffectsQuality(int value)
        {
            tempSettingsData.SetEffectsQuality(value);
        }

        public void SetMotionBlur(bool value)
        {
            tempSettingsData.SetMotionBlur(value);
        }

        public void SetDOF(bool value)
        {
            tempSettingsData.SetDOF(value);
        }
        public void SetChromaticAberration(bool value)
        {
            tempSettingsData.SetChromaticAberration(value);
        }

        public void SetEnhancedReflections(bool value)
        {
            tempSettingsData.SetEnhancedReflections(value);
        }

        /// <summary>
        /// The API choice is written straight to PlayerPrefs rather than to the record. A missing
        /// key reads as 0, so on a fresh install index 0 does not require a restart, while any
        /// other index does.
        /// </summary>
        public void SetGraphicsAPI(int value)
        {
            if (PlayerPrefs.GetInt("SETTINGS_GRAPHICSAPI") != value)
            {
                requireRestart = true;
            }
            PlayerPrefs.SetInt("SETTINGS_GRAPHICSAPI", value);
        }

        /// <summary>
        /// The raytracing mode choices go straight to PlayerPrefs and are not part of the saved
        /// record or of Apply.
        /// </summary>
        public void SetShadowMode(int value)
        {
            PlayerPrefs.SetInt("SETTINGS_SHADOWMODE", value);
        }

        public void SetReflectionMode(int value)
        {
            PlayerPrefs.SetInt("SETTINGS_REFLECTIONMODE", value);
        }

        public void SetGIMode(int value)
        {
            PlayerPrefs.SetInt("SETTINGS_GIMODE", value);
        }

        /// <summary>
        /// Passes 4, which SetQuality replaces with 0 before choosing a preset, so this takes the
        /// same path as choosing quality index 0.
        /// </summary>
        public void RegisterQualityValueChange()
        {
            SetQuality(4);
        }

        /// <summary>
        /// Starts from the last Screen.resolutions entry and replaces it with any entry matching
        /// the main window's display size; when several entries share that size, the last one wins.
        /// It then returns that entry's position in the same filtered, reversed list Apply uses, or
        /// -1 from IndexOf when the entry is narrower than MinValidResolutionWidth. For example,
        /// with 1280x720 and 1920x1080 on a 1920x1080 display, the result is 0.
        /// </summary>
        public static int GetIndexOfDefaultScreenResolution()
        {
            Resolution monitorMaxResolution = Screen.resolutions[Screen.resolutions.Length - 1];
            List<Resolution> usableResolutions = new List<Resolution>(Screen.resolutions.Length);
            for (int i = 0; i < Screen.resolutions.Length; i++)
            {
                if (Screen.resolutions[i].width >= MinValidResolutionWidth)
                {
                    usableResolutions.Add(Screen.resolutions[i]);
                }
                if (Screen.resolutions[i].width == Screen.mainWindowDisplayInfo.width && Screen.resolutions[i].height == Screen.mainWindowDisplayInfo.height)
                {
                    monitorMaxResolution = Screen.resolutions[i];
                }
            }

            usableResolutions.Reverse();
            return usableResolutions.IndexOf(monitorMaxResolution);
        }

        private void CheckSystemConfig()
        {
            
        }

        /// <summary>
        /// Every control reports to one of the ValueChanged overloads, chosen by the event's value
        /// type. These handlers only raise hasChanges and never copy values into the record.
        /// </summary>
        private void AddChangesListeners()
        {
            qualityElement.SetOnValueChanged(ValueChanged);
            graphicsAPIElement.SetOnValueChanged(ValueChanged);
            resolutionElement.onValueChanged.AddListener(ValueChanged);
            antialiasingMethodElement.SetOnValueChanged(ValueChanged);
            antialiasingQualityElement.SetOnValueChanged(ValueChanged);
            textureQualityElement.SetOnValueChanged(ValueChanged);
            geometryQualityElement.SetOnValueChanged(ValueChanged);
            volumetricsQualityElement.SetOnValueChanged(ValueChanged);
            shadowDistanceElement.SetOnValueChanged(ValueChanged);
            shadowQualityElement.SetOnValueChanged(ValueChanged);
            illuminationDistanceElement.SetOnValueChanged(ValueChanged);
            ssrQualityElement.SetOnValueChanged(ValueChanged);
            ssgiQualityElement.SetOnValueChanged(ValueChanged);
            materialsQualityElement.SetOnValueChanged(ValueChanged);
            effectsQualityElement.SetOnValueChanged(ValueChanged);
            fullscreenElement.onValueChanged.AddListener(ValueChanged);
            vSyncElement.onValueChanged.AddListener(ValueChanged);
            dynamicResolutionElement.onValueChanged.AddListener(ValueChanged);
            dlssQualityElement.onValueChanged.AddListener(ValueChanged);
            motionBlurElement.onValueChanged.AddListener(ValueChanged);
            dofElement.onValueChanged.AddListener(ValueChanged);
            chromaticAberrationElement.onValueChanged.AddListener(ValueChanged);
            reflectionsElement.onValueChanged.AddListener(ValueChanged);
            fovElement.onValueChanged.AddListener(ValueChanged);
            brightnessElement.onValueChanged.AddListener(ValueChanged);
            contrastElement.onValueChanged.AddListener(ValueChanged);
        }

        /// <summary>
        /// Mirrors AddChangesListeners. OptionsLayout handlers are detached by passing null, and
        /// the rest remove the same method group that was added.
        /// </summary>
        private void RemoveChangesListenrs()
        {
            qualityElement.SetOnValueChanged(null);
            graphicsAPIElement.SetOnValueChanged(null);
            resolutionElement.onValueChanged.RemoveListener(ValueChanged);
            antialiasingMethodElement.SetOnValueChanged(null);
            antialiasingQualityElement.SetOnValueChanged(null);
            textureQualityElement.SetOnValueChanged(null);
            geometryQualityElement.SetOnValueChanged(null);
            volumetricsQualityElement.SetOnValueChanged(null);
            shadowDistanceElement.SetOnValueChanged(null);
            shadowQualityElement.SetOnValueChanged(null);
            illuminationDistanceElement.SetOnValueChanged(null);
            ssrQualityElement.SetOnValueChanged(null);
            ssgiQualityElement.SetOnValueChanged(null);
            materialsQualityElement.SetOnValueChanged(null);
            effectsQualityElement.SetOnValueChanged(null);
            fullscreenElement.onValueChanged.RemoveListener(ValueChanged);
            vSyncElement.onValueChanged.RemoveListener(ValueChanged);
            dynamicResolutionElement.onValueChanged.RemoveListener(ValueChanged);
            dlssQualityElement.onValueChanged.RemoveListener(ValueChanged);
            motionBlurElement.onValueChanged.RemoveListener(ValueChanged);
            dofElement.onValueChanged.RemoveListener(ValueChanged);
            chromaticAberrationElement.onValueChanged.RemoveListener(ValueChanged);
            reflectionsElement.onValueChanged.RemoveListener(ValueChanged);
            fovElement.onValueChanged.RemoveListener(ValueChanged);
            brightnessElement.onValueChanged.RemoveListener(ValueChanged);
            contrastElement.onValueChanged.RemoveListener(ValueChanged);
        }

        /// <summary>
        /// Three overloads exist so the same name binds to float, int and bool change events.
        /// </summary>
        private void ValueChanged(float value)
        {
            hasChanges = true;
        }

        private void ValueChanged(int value)
        {
            hasChanges = true;
        }

        private void ValueChanged(bool value)
        {
            hasChanges = true;
        }

        /// <summary>
        /// Hides every open dropdown list, skipping any reference that is null.
        /// </summary>
        public void CloseDropdowns()
        {
            resolutionElement?.Hide();
            dlssQualityElement?.Hide();
            shadowModeElement?.Hide();
            ReflectionModeElement?.Hide();
            GIElement?.Hide();
        }
    }
}
