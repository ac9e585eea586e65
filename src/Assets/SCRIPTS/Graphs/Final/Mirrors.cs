/*
 * Renders reflections for a set of mirror renderers through a camera on this object into one
 * shared render texture. Enabling creates the texture and camera data once, points the camera at
 * the texture, gives each mirror a property block carrying it, then pushes per-mirror offsets,
 * masks and tiling. Only materials using the HDRP/SpecialFX/Mirrors shader are touched. Disabling
 * zeroes each mirror's opacity, destroys the camera components and releases the texture, so the
 * next enable rebuilds them. ExecuteAlways makes this run in edit mode too.
 */
using UnityEngine.Profiling;
using System;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;
using UnityEngine.Experimental.Rendering;

namespace JalroRen.Graphics
{
    /// <summary>
    /// Renders mirror reflections into a texture used by the target renderers.
    /// </summary>
    [ExecuteAlways]
    public class Mirrors : MonoBehaviour
    {
        /// <summary>
        /// Shared settings for the mirror camera and texture; resolution applies only when the
        /// texture is created.
        /// </summary>
        [Serializable]
        public struct Settings
        {
            public uint resolution;
            public uint frameRate;
            public int fov;
            public float nearClip;
            public float farClip;
            public LayerMask cullingMask;
            public LayerMask volumeMask;
            /// <summary>
            /// Camera depth; lower values render earlier, so the default -20 renders before cameras
            /// of higher depth.
            /// </summary>
            public int depth;
        }

        [SerializeField]
        Settings settings = new Settings
        {
            resolution = 256,
            frameRate = 30,
            fov = 50,
            nearClip = 0.3f,
            farClip = 100f,
            depth = -20
        };

        /// <summary>
        /// One target renderer and material slot, plus the shader inputs that place and mask the
        /// reflection on it.
        /// </summary>
        [Serializable]
        public class Mirror
        {
            public MeshRenderer renderer;
            public int materialID;

            [SerializeField]
            Vector2 dynamicReflectionOffset = Vector2.zero;
            [SerializeField]
            Vector2 staticReflectionOffset = Vector2.zero;
            [SerializeField]
            float tiling = 1.0f;
            [SerializeField]
            float rotation = 0f;
            [SerializeField]
            bool invert = false;
            [SerializeField]
            Vector2 maskOffset = Vector2.zero;
            [SerializeField]
            Vector2 maskShape = Vector2.zero;
            [SerializeField]
            Vector2 falloff = new Vector2(0.85f, 1f);

            /// <summary>
            /// Null until CreatePropertyBlock succeeds and again after Clear; Update is skipped
            /// while it is null.
            /// </summary>
            MaterialPropertyBlock mpb;

            /// <summary>
            /// Compares the shader name of the material at materialID; the renderer must be set and
            /// the index within its materials.
            /// </summary>
            bool Check()
            {
                return renderer
                    .sharedMaterials[materialID]
                    .shader
                    .name == s_ShaderName;
            }

            public void CreatePropertyBlock(Texture target, Texture staticTex)
            {
                if (!Check()) return;

                mpb = new MaterialPropertyBlock();

                // Reading first keeps values already in the renderer's block.
                renderer.GetPropertyBlock(mpb, materialID);

                mpb.SetTexture(s_ReflectionTexture, target);
                mpb.SetFloat(s_Opacity, 1);
                // Without a static texture that property is left as it was.
                if (staticTex != null) mpb.SetTexture(s_StaticReflectionTexture, staticTex);

                renderer.SetPropertyBlock(mpb, materialID);
            }

            public void Update(Settings settings)
            {
                if (!Check() || mpb == null) return;

                mpb.SetVector(s_ReflectionOffset, dynamicReflectionOffset);
                mpb.SetVector(s_StaticReflectionOffset, staticReflectionOffset);
                mpb.SetFloat(s_CameraFarClip, settings.farClip);
                mpb.SetFloat(s_ReflTiling, tiling);
                mpb.SetFloat(s_ReflRotation, rotation);
                // The bool is sent as 1 or 0 because the block stores floats.
                mpb.SetFloat(s_Invert, invert ? 1f : 0f);
                mpb.SetVector(s_MaskOffset, maskOffset);
                mpb.SetVector(s_MaskShape, maskShape);
                mpb.SetVector(s_MaskFalloff, falloff);

                renderer.SetPropertyBlock(mpb, materialID);
            }

            public void Clear()
            {
                if (mpb != null)
                {
                    mpb.SetFloat(s_Opacity, 0f);
                    renderer.SetPropertyBlock(mpb, materialID);
                    // Dropping the block means Update does nothing until CreatePropertyBlock runs
                    // again.
                    mpb = null;
                }
            }
        }

        /// <summary>Target Renderers.</summary>
        [SerializeField]
        Mirror[] mirrors;
        /// <summary>Fallback content for the reflection probes.</summary>
        [SerializeField]
        Texture2D staticReflectionTexture;

        Camera mirrorCamera = null;
        HDAdditionalCameraData cameraData = null;
        RenderTexture m_TargetTexture = null;
        int frame = 0;

        /// <summary>
        /// Property IDs are computed once so each block write avoids a string lookup.
        /// </summary>
        internal static readonly int s_ReflectionTexture = Shader.PropertyToID("_ReflectionTex");
        internal static readonly int s_StaticReflectionTexture = Shader.PropertyToID("_StaticReflectionTex");
        internal static readonly int s_ReflectionOffset = Shader.PropertyToID("_ReflDir");
        internal static readonly int s_StaticReflectionOffset = Shader.PropertyToID("_StaticReflDir");
        internal static readonly int s_CameraFarClip = Shader.PropertyToID("_ReflFarClip");
        internal static readonly int s_ReflTiling = Shader.PropertyToID("_ReflTiling");
        internal static readonly int s_ReflRotation = Shader.PropertyToID("_ReflRotation");
        internal static readonly int s_Invert = Shader.PropertyToID("_Invert");
        internal static readonly int s_MaskOffset = Shader.PropertyToID("_MaskOffset");
        internal static readonly int s_MaskShape = Shader.PropertyToID("_MaskShape");
        internal static readonly int s_MaskFalloff = Shader.PropertyToID("_Falloff");
        internal static readonly int s_Opacity = Shader.PropertyToID("_Opacity");
        internal static readonly string s_ShaderName = "HDRP/SpecialFX/Mirrors";

        /// <summary>
        /// Runs the same code as the enable and disable messages without changing the enabled flag;
        /// enabling while already active reuses the texture and rebuilds every property block.
        /// </summary>
        public void ToggleActive(bool state)
        {
            if (state) OnEnable();
            else OnDisable();
        }

        private void OnEnable()
        {
            // With no mirrors array nothing is set up, not even the texture.
            if (mirrors == null) return;

            Initialize();

            Array.ForEach(mirrors, x =>
            {
                x.CreatePropertyBlock(m_TargetTexture, staticReflectionTexture);
            });

            UpdateRenderers();
        }

        /// <summary>
        /// While playing, inspector edits are not pushed here.
        /// </summary>
        private void OnValidate()
        {
            // This is just to apply the settings in edit mode.
            if (isActiveAndEnabled && !Application.isPlaying) UpdateRenderers();
        }

        private void OnDisable()
        {
            Release();
        }

        private void Initialize()
        {
            // The texture is made once and kept until Release, so a new resolution needs a disable
            // and enable.
            if (m_TargetTexture == null)
            {
                // Packed 32-bit HDR float format without alpha.
                var format = GraphicsFormat.B10G11R11_UFloatPack32;
                var resolution = (int)settings.resolution;
                m_TargetTexture = new RenderTexture(resolution, resolution, 0, format)
                {
                    hideFlags = HideFlags.HideAndDontSave,
                    dimension = TextureDimension.Tex2D,
                    useDynamicScale = true,
                    useMipMap = true,
                    autoGenerateMips = false,
                    filterMode = FilterMode.Point,
                    name = CoreUtils.GetRenderTargetAutoName(resolution, resolution, 0, format, "MirrorReflectionRT"),
                    enableRandomWrite = true
                };
                m_TargetTexture.Create();

                // Resolution 256 gives floor(log2 256) + 1 = 9 levels, 256 down to 1; mips are not
                // generated automatically, so each level is cleared to transparent black by hand.
                var mipCount = (Mathf.FloorToInt(Mathf.Log((float)resolution, 2f))) + 1;

                //Clear all mip levels
                for (int j = 0; j < mipCount; j++)
                {
                    UnityEngine.Graphics.SetRenderTarget(m_TargetTexture, j);
                    GL.Clear(false, true, Color.clear);
                }
            }

            // HDAdditionalCameraData requires a Camera, so once it is added a Camera is present to
            // fetch below.
            if (mirrorCamera == null)
            {
                cameraData = gameObject.AddComponent<HDAdditionalCameraData>();
                cameraData.customRenderingSettings = true;

                // Simplify settings.
                cameraData.renderingPathCustomFrameSettingsOverrideMask.mask[(uint)FrameSettingsField.CustomPass] = true;
                // Each override bit is set before its value, since custom frame settings only take
                // effect for fields marked in the mask; custom passes, transparent objects and
                // shadow maps are turned off for this camera.
                cameraData.renderingPathCustomFrameSettings.SetEnabled(FrameSettingsField.CustomPass, false);
                cameraData.renderingPathCustomFrameSettingsOverrideMask.mask[(uint)FrameSettingsField.TransparentObjects] = true;
                cameraData.renderingPathCustomFrameSettings.SetEnabled(FrameSettingsField.TransparentObjects, false);
                cameraData.renderingPathCustomFrameSettingsOverrideMask.mask[(uint)FrameSettingsField.ShadowMaps] = true;
                cameraData.renderingPathCustomFrameSettings.SetEnabled(FrameSettingsField.ShadowMaps, false);

                mirrorCamera = gameObject.GetComponent<Camera>();
            }

            // Camera values are reapplied on every call, so edited settings take effect on the
            // next enable.
            mirrorCamera.targetTexture = m_TargetTexture;
            mirrorCamera.fieldOfView = settings.fov;
            mirrorCamera.nearClipPlane = settings.nearClip;
            mirrorCamera.farClipPlane = settings.farClip;
            mirrorCamera.cullingMask = (int)settings.cullingMask;
            mirrorCamera.depth = settings.depth;

            // Limits which volumes affect the mirror camera.
            cameraData.volumeLayerMask = settings.volumeMask;
        }

        void UpdateRenderers()
        {
            Array.ForEach(mirrors, x =>
            {
                x.Update(settings);
            });
        }

        /// <summary>
        /// Mirrors are set to opacity 0 before the texture is released, then the camera components
        /// and the texture are destroyed.
        /// </summary>
        private void Release()
        {
            Array.ForEach(mirrors, x =>
            {
                x.Clear();
            });

            CoreUtils.Destroy(GetComponent<HDAdditionalCameraData>());
            CoreUtils.Destroy(mirrorCamera);

            if (m_TargetTexture != null) m_TargetTexture.Release();
            CoreUtils.Destroy(m_TargetTexture);
        }
    }

}
