/*
 * Holds one complete set of graphics options as private fields, with a read-only property and a
 * setter for each option, plus enums for the quality level and the shadow, reflection and
 * illumination modes. A set is built either from a GraphicsSettingsPreset through
 * ConstructNewData, which also fills in the default screen resolution index, or field by field
 * through the public constructor. The setters store values as given, without range checks, so
 * callers must keep the integer levels within what their consumers accept.
 */
using UnityEngine;

namespace JalroRen.Graphics.Common
{
	[System.Serializable]
	public class GraphicsSettingsData
	{
		/// <summary>
		/// The values are explicit, so casting an int gives the same level regardless of
		/// declaration order.
		/// </summary>
		public enum QualityLevel
		{
			Low = 0, Normal = 1, High = 2, Ultra = 3, Custom = 4
		}
		public enum ShadowMode
		{ 
			Normal = 0, Raytraced = 1
		}
		public enum ReflectionMode
		{ 
			SSR = 0, Raytraced = 1
		}
		public enum GlobalIlluminationMode
		{
			Normal = 0, Raytraced = 1
		}
		private QualityLevel m_quality = QualityLevel.Custom;
		private int m_resolution;
		/// <summary>
		/// No constructor or setter in this class assigns the graphics API or the three mode fields
		/// below, so they keep these initial values.
		/// </summary>
		private UnityEngine.Rendering.GraphicsDeviceType m_graphicsAPI = UnityEngine.Rendering.GraphicsDeviceType.Direct3D11;
		private bool m_fullscreen = true;
		private int m_antialiasingMethod = 0;
		private int m_antialiasingQuality = 3;
		private bool m_vSync = true;
		private float m_fov = 50;
		private float m_brightness = 50;
		private float m_contrast = 50;
		private bool m_dynamicResolution = false;
		private int m_dlssQuality = 1;
		private int m_textureQuality = 2;
		private int m_geometryQuality = 2;
		private int m_volumetricsQuality = 1;
		private int m_shadowDistance = 2;
		private int m_shadowQuality = 2;
		private int m_illuminationDistance = 1;
		private int m_ssr = 3;
		private int m_ssgi = 0;
		private int m_materialQuality = 2;
		private int m_effectsQuality = 1;
		private bool m_mBlur = false;
		private bool m_dof = true;
		private bool m_chromaticAberration = false;
		private bool m_enhancedReflections = false;
		private ShadowMode m_shadowMode = ShadowMode.Normal;
		private ReflectionMode m_reflectionMode = ReflectionMode.SSR;
		private GlobalIlluminationMode m_globalIlluminationMode = GlobalIlluminationMode.Normal;
		public QualityLevel quality
        {
			get { return m_quality; }
        }
		public UnityEngine.Rendering.GraphicsDeviceType graphicsAPI
		{ 
			get { return m_graphicsAPI; }
        }
		public int resolution 
		{ 
			get { return m_resolution; }
		}
		public bool fullscreen
		{ 
			get { return m_fullscreen; }
		}
		public int antialiasingMethod
		{ 
			get { return m_antialiasingMethod; }
		}
		public int antialiasingQuality
		{ 
			get { return m_antialiasingQuality; }
		}
		public bool vSync
		{ 
			get { return m_vSync; }
		}
		public float fov 
		{ 
			get { return m_fov; }
		}
		public float brightness 
		{ 
			get { return m_brightness; }
		}
		public float contrast
		{ 
			get { return m_contrast; }
		}
		public bool dynamicResolution
		{ 
			get { return m_dynamicResolution; }
		}
		public int dlssQuality 
		{ 
			get { return m_dlssQuality; }
		}
		public int textureQuality 
		{ 
			get { return m_textureQuality; }
		}
		public int geometryQuality 
		{ 
			get { return m_geometryQuality; }
		}
		public int volumetricsQuality 
		{ 
			get { return m_volumetricsQuality; }
		}
		public int shadowDistance
		{ 
			get { return m_shadowDistance; }
		}
		public int shadowQuality
		{ 
			get { return m_shadowQuality; }
		}
		public int illuminationDistance
		{ 
			get { return m_illuminationDistance; }
		}
		public int ssr 
		{ 
			get { return m_ssr; }
		}
		public int ssgi 
		{ 
			get { return m_ssgi; }
		}
		public int materialQuality 
		{ 
			get { return m_materialQuality; }
		}
		public int effectsQuality 
		{ 
			get { return m_effectsQuality; }
		}
		public bool mBlur 
		{ 
			get { return m_mBlur; }
		}
		public bool dof 
		{ 
			get { return m_dof; }
		}
		public bool chromaticAberration 
		{ 
			get { return m_chromaticAberration; }
		}
		public bool enhancedReflections 
		{ 
			get { return m_enhancedReflections; }
		}
		public ShadowMode shadowMode
		{ 
			get { return m_shadowMode; }
		}
		public ReflectionMode reflectionMode
		{ 
			get { return m_reflectionMode; }
		}
		public GlobalIlluminationMode globalIlluminationMode
		{
			get { return m_globalIlluminationMode; }
		}
		/// <summary>
		/// Creates data for the preset path: it copies the preset, then sets the resolution index
		/// from GraphicsSettings.GetIndexOfDefaultScreenResolution, because a preset has no
		/// resolution field.
		/// </summary>
		public static GraphicsSettingsData ConstructNewData(GraphicsSettingsPreset pr)
		{
			GraphicsSettingsData vc = new GraphicsSettingsData(pr);
			vc.m_resolution = GraphicsSettings.GetIndexOfDefaultScreenResolution();
			return vc;
		}
		/// <summary>
		/// Copies the preset's level fields one to one, with m_dlss going to dlssQuality. It sets
		/// quality to Custom whatever the preset's m_quality holds, turns vSync on and dynamic
		/// resolution off. Fullscreen, FOV, brightness and contrast keep their initial values.
		/// </summary>
		private GraphicsSettingsData(GraphicsSettingsPreset pr)
        {
			m_quality = QualityLevel.Custom;
			m_antialiasingMethod = pr.m_antialiasingMethod;
			m_antialiasingQuality = pr.m_antialiasingQuality;
			m_vSync = true;
			m_dynamicResolution = false;
			m_dlssQuality = pr.m_dlss;
			m_textureQuality = pr.m_textureQuality;
			m_geometryQuality = pr.m_geometryQuality;
			m_volumetricsQuality = pr.m_volumetricsQuality;
			m_shadowDistance = pr.m_shadowDistance;
			m_shadowQuality = pr.m_shadowQuality;
			m_illuminationDistance = pr.m_illuminationDistance;
			m_ssr = pr.m_ssr;
			m_ssgi = pr.m_ssgi;
			m_materialQuality = pr.m_materialQuality;
			m_effectsQuality = pr.m_effectsQuality;
			m_mBlur = pr.m_mBlur;
			m_dof = pr.m_dof;
			m_chromaticAberration = pr.m_chromaticAberration;
			m_enhancedReflections = pr.m_enhancedReflections;
		}
		/// <summary>
		/// quality, resolution index, full screen, antialiasing method, antialiasing quality, vsync, fov, brightness, contrast, dyn resolution, dlss, texture, geometry, volumetrics, shadows, shadow quality, illumination distance, ssr, ssgi ,material, effects, motion blur, dof, chromatic, enhanced reflections
		/// </summary>
		/// <param name="quality"></param>
		/// <param name="res"></param>
		/// <param name="fullscr"></param>
		/// <param name="aaMethod"></param>
		/// <param name="aa"></param>
		/// <param name="vsync"></param>
		/// <param name="fov"></param>
		/// <param name="br"></param>
		/// <param name="contr"></param>
		/// <param name="dynRes"></param>
		/// <param name="dlss"></param>
		/// <param name="tex"></param>
		/// <param name="geo"></param>
		/// <param name="vol"></param>
		/// <param name="shadow"></param>
		/// <param name="shadowQ"></param>
		/// <param name="illumDist"></param>
		/// <param name="ssr"></param>
		/// <param name="ssgi"></param>
		/// <param name="mat"></param>
		/// <param name="effects"></param>
		/// <param name="blur"></param>
		/// <param name="dof"></param>
		/// <param name="chAberration"></param>
		/// <param name="enhReflections"></param>
		public GraphicsSettingsData(QualityLevel quality, int res, bool fullscr, int aaMethod, int aa, bool vsync, float fov, float br, float contr, 
            bool dynRes, int dlss, int tex, int geo, int vol, int shadow, int shadowQ, int illumDist, int ssr, int ssgi, int mat, 
            int effects, bool blur, bool dof, bool chAberration, bool enhReflections)
        {
			// Each argument goes to one field in the signature's order; many neighbouring
			// parameters are ints or bools, so swapped arguments still compile.
			m_quality = quality;
			m_resolution = res;
			m_fullscreen = fullscr;
			m_antialiasingMethod = aaMethod;
			m_antialiasingQuality = aa;
			m_vSync = vsync;
			m_fov = fov;
			m_brightness = br;
			m_contrast = contr;
			m_dynamicResolution = dynRes;
			m_dlssQuality = dlss;
			m_textureQuality = tex;
			m_geometryQuality = geo;
			m_volumetricsQuality = vol;
			m_shadowDistance = shadow;
			m_shadowQuality = shadowQ;
			m_illuminationDistance = illumDist;
			m_ssr = ssr;
			m_ssgi = ssgi;
			m_materialQuality = mat;
			m_effectsQuality = effects;
			m_mBlur = blur;
			m_dof = dof;
			m_chromaticAberration = chAberration;
			m_enhancedReflections = enhReflections;
		}
		/// <summary>
		/// Only records the level; no other field changes, so switching to Low here does not by
		/// itself lower texture or shadow settings.
		/// </summary>
		public void SetQuality(QualityLevel level)
        {
			m_quality = level;
        }
		public void SetTextureQuality(int level)
        {
			m_textureQuality = level;
        }
		public void SetGeometryQuality(int level)
        {
			m_geometryQuality = level;
        }
		public void SetVolumetricsQuality(int level)
        {
			m_volumetricsQuality = level;
        }
		public void SetAntialiasingMethod(int method)
        {
			m_antialiasingMethod = method;
        }
		public void SetAntialiasingQuality(int level)
        {
			m_antialiasingQuality = level;
        }
		public void SetVSync(bool value)
        {
			m_vSync = value;
        }
		/// <summary>
		/// FOV, brightness and contrast are floats with an initial value of 50, which is the value
		/// data built from a preset reports until these setters run.
		/// </summary>
		public void SetFOV(float value)
        {
			m_fov = value;
        }
		public void SetBrightness(float value)
        {
			m_brightness = value;
        }
		public void SetContrast(float value)
        {
			m_contrast = value;
        }
		/// <summary>
		/// Stores an index, the same kind of value ConstructNewData takes from
		/// GetIndexOfDefaultScreenResolution, not pixel dimensions.
		/// </summary>
		public void SetResolution(int value)
        {
			m_resolution = value;
        }
		public void SetFullscreenMode(bool value)
        {
			m_fullscreen = value;
        }
		public void SetDynamicResolution(bool value)
        {
			m_dynamicResolution = value;
        }
		/// <summary>
		/// Writes the same field that the preset constructor fills from m_dlss.
		/// </summary>
		public void SetDLSSQuality(int value)
        {
			m_dlssQuality = value;
        }
		public void SetShadowDistance(int level)
        {
			m_shadowDistance = level;
        }
		public void SetShadowQuality(int level)
        {
			m_shadowQuality = level;
        }
		public void SetIlluminationDistance(int level)
        {
			m_illuminationDistance = level;
        }
		public void SetSSRQuality(int level)
        {
			m_ssr = level;
        }
		public void SetSSGIQuality(int level)
        {
			m_ssgi = level;
        }
		public void SetMaterialQuality(int level)
        {
			m_materialQuality = level;
        }
		public void SetEffectsQuality(int level)
        {
			m_effectsQuality = level;
        }
		public void SetMotionBlur(bool value)
        {
			m_mBlur = value;
        }		
		public void SetDOF(bool value)
        {
			m_dof = value;
        }
		public void SetChromaticAberration(bool value)
        {
			m_chromaticAberration = value;
        }
		public void SetEnhancedReflections(bool value)
        {
			m_enhancedReflections = value;
        }
    }
}
