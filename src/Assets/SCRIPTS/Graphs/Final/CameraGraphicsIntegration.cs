/*
 * Connects the main camera to stored graphics settings and to a depth-of-field focus probe. Awake
 * copies the per-layer cull presets into a static field and runs the static ApplySettings, which
 * reads PlayerPrefs keys and writes them to the main camera's HDAdditionalCameraData before
 * setting per-layer cull distances. Update casts a forward ray from root at most ten times per
 * second, when PlayerManager allows focus, and sends the hit distance or a far fallback of 1000 to
 * VolumeController. OnDestroy clears the static fields.
 */
using JalroRen.Graphics.Common;
using JalroRen.Graphics.Optimization;
using JalroRen.Player;

using System.Collections;

using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;

using static UnityEngine.Rendering.HighDefinition.HDAdditionalCameraData;

namespace JalroRen.Graphics
{
    public class CameraGraphicsIntegration : MonoBehaviour
    {
        [SerializeField]
        private GameObject root;

        [Tooltip("The distance from which camera starts to focus on objects.")]
        [SerializeField]
        private float distanceToFocus = 3;

        [Header("Render optimization: ")]
        [SerializeField]
        private LayerCullDistance[] layerCullDistances;
        /// <summary>
        /// Static copy of layerCullDistances so the static cull method can read it; while null,
        /// cull distances are left untouched.
        /// </summary>
        private static LayerCullDistance[] m_layerCullDistances;

        [System.Serializable]
        public struct LayerCullDistance
        {
            [Layer]
            public int layer;
            public float lowDistance;
            public float mediumDistance;
            public float highDistance;
        }

        #region Focusing
        private const float focusUpdateTime = 0.1f; // update in 10 times per second
        private float updateTime = 0;

        /// <summary>
        /// Solver built by ApplySettings; its scale method is handed to HDRP as the dynamic
        /// resolution scaler.
        /// </summary>
        private static DynamicResolutionSolver dynRes;
        #endregion

        private Ray ray;
        private RaycastHit hit;

        private float timeTotal = 0;

        void Awake()
        {
            m_layerCullDistances = layerCullDistances;
            ApplySettings();
        }

        private void OnDestroy()
        {
            dynRes = null;
            m_layerCullDistances = null;
        }

        void Update()
        {
            // Unscaled time keeps focus sampling running when the time scale is zero.
            updateTime += Time.unscaledDeltaTime;

            if (updateTime > focusUpdateTime)
            {
                if (PlayerManager.GetInstance().IsCanUseCameraFocus())
                {
                    // The ray reaches one unit past distanceToFocus, ignores triggers and only
                    // tests the three named layers.
                    if (Physics.Raycast(root.transform.position, root.transform.forward, out hit, distanceToFocus + 1f, LayerMask.GetMask("Default", "Ground", "Vehilce"), QueryTriggerInteraction.Ignore))
                    {
                        // With distanceToFocus 3, a hit at 2 focuses at 2, while a hit at 3.5 lies
                        // inside the ray but sends 1000.
                        VolumeController.Instance.SetDepthOfFieldDistance(hit.distance < distanceToFocus ? hit.distance : 1000);
                    }
                    else
                    {
                        VolumeController.Instance.SetDepthOfFieldDistance(1000f);
                    }
                }
                else if (distanceToFocus != 1000.0f)
                {
                    VolumeController.Instance.SetDepthOfFieldDistance(1000f);
                }
                updateTime = 0;
            }
        }

        /// <summary>
        /// Lerps the focus from baseDistance to targetDistance over time seconds, one step per
        /// frame; with time 2, base 3 and target 10, one second in it sets 6.5.
        /// </summary>
        private IEnumerator MatchDistance(float time, float baseDistance, float targetDistance)
        {
            float actualDistance = targetDistance;
            while (timeTotal < time)
            {
                timeTotal += Time.deltaTime;

                actualDistance = Mathf.Lerp(baseDistance, targetDistance, timeTotal / time);
                VolumeController.Instance.SetDepthOfFieldDistance(actualDistance);

                print(actualDistance);

                yield return null;
            }

            timeTotal = 0;
        }

        /// <summary>
        /// Each block applies only when its PlayerPrefs key exists, so missing keys keep the
        /// camera's current values; needs a main camera with HDAdditionalCameraData.
        /// </summary>
        public static void ApplySettings()
        {
            HDAdditionalCameraData cameraData = Camera.main?.GetComponent<HDAdditionalCameraData>();

            if (PlayerPrefs.HasKey("SETTINGS_ANTIALIASING") && PlayerPrefs.HasKey("SETTINGS_ANTIALIASINGMETHOD"))
            {
                int AA = PlayerPrefs.GetInt("SETTINGS_ANTIALIASING");
                int AAM = PlayerPrefs.GetInt("SETTINGS_ANTIALIASINGMETHOD");
                if (AA == 0)
                {
                    cameraData.antialiasing = AntialiasingMode.None;
                }
                else
                {
                    // 2 - AntialiasingMode.TemporalAntialiasing.
                    // 3 - AntialiasingMode.SubpixelMorphologicalAntiAliasing.
                    cameraData.antialiasing = (AntialiasingMode)AAM + 2;

                    // 0 - Low.
                    // 1 - Medium.
                    // 2 - High.
                    cameraData.SMAAQuality = (SMAAQualityLevel)AA - 1;
                    // The cast comes before the subtraction, so AA 3 gives quality 2 and AA 1
                    // gives 0.
                    cameraData.TAAQuality = (TAAQualityLevel)AA - 1;
                }
            }

            if (PlayerPrefs.HasKey("SETTINGS_DYNAMICRESOLUTION"))
            {
                // Set dynamic handling resolution.
                cameraData.allowDynamicResolution = PlayerPrefs.GetInt("SETTINGS_DYNAMICRESOLUTION") == 1;

                // Create and attach a dynamic resolution solver to the camera.
                dynRes = new DynamicResolutionSolver(0.1f, 60);
                // A new solver is built on every call; under ReturnsMinMaxLerpFactor HDRP reads
                // its result as a 0 to 1 blend between minimum and maximum screen percentage.
                DynamicResolutionHandler.SetDynamicResScaler(new PerformDynamicRes(dynRes.SetDynamicResolutionScale), DynamicResScalePolicyType.ReturnsMinMaxLerpFactor);
            }

            if (PlayerPrefs.HasKey("SETTINGS_DLSSQUALITY"))
            {
                // Set sampling quality
                cameraData.deepLearningSuperSamplingUseCustomQualitySettings = true;
                cameraData.deepLearningSuperSamplingQuality = (uint)PlayerPrefs.GetInt("SETTINGS_DLSSQUALITY");
                cameraData.deepLearningSuperSamplingUseOptimalSettings = true;
            }

            if (PlayerPrefs.HasKey("SETTINGS_GEOMETRYQUALITY"))
            {
                // One level drives both LOD bias and maximum LOD quality, and the cull method
                // reads the same key.
                int level = PlayerPrefs.GetInt("SETTINGS_GEOMETRYQUALITY");
                cameraData.renderingPathCustomFrameSettings.lodBiasQualityLevel = level;
                cameraData.renderingPathCustomFrameSettings.maximumLODLevelQualityLevel = level;
            }

            SetPerLayerCullDistances();
        }

        /// <summary>
        /// Fills a 32-entry array, one slot per Unity layer; layers without a preset stay 0, which
        /// makes Unity use the far clip plane for them.
        /// </summary>
        private static void SetPerLayerCullDistances()
        {
            if (m_layerCullDistances == null) return;

            Camera camera = Camera.main;
            float[] distances = new float[32];
            // With no stored level the high distances apply; any level other than 0 or 1 also
            // falls to high.
            int geometryLevel = 2;
            if (PlayerPrefs.HasKey("SETTINGS_GEOMETRYQUALITY"))
            {
                geometryLevel = PlayerPrefs.GetInt("SETTINGS_GEOMETRYQUALITY");
            }
            
            foreach (var layerPreset in m_layerCullDistances)
            {
                float cullDistance = geometryLevel switch
                {
                    0 => layerPreset.lowDistance,
                    1 => layerPreset.mediumDistance,
                    2 => layerPreset.highDistance,
                    _ => layerPreset.highDistance
                };

                // If two presets name one layer, the later wins; at level 1, a preset for layer 8
                // with medium 150 writes 150 to slot 8.
                distances[layerPreset.layer] = cullDistance;
            }

            if(camera) camera.layerCullDistances = distances;
        }
    }
}
