/*
 * Inspector-editable asset, created from the Game/Settings/Graphics Settings menu, that holds
 * default option levels; GraphicsSettingsData copies them field by field when it is built through
 * ConstructNewData.
 */
using UnityEngine;
namespace JalroRen.Graphics.Common
{
	[CreateAssetMenu(fileName = "GraphicsSettings", menuName = "Game/Settings/Graphics Settings", order = 0)]
	public class GraphicsSettingsPreset : ScriptableObject 
	{
		/// <summary>
		/// GraphicsSettingsData does not read this field; it sets the quality to Custom.
		/// </summary>
		public GraphicsSettingsData.QualityLevel m_quality = GraphicsSettingsData.QualityLevel.Custom;
		public int m_antialiasingMethod;
		/// <summary>
		/// Copied into GraphicsSettingsData's dlssQuality.
		/// </summary>
		public int m_dlss = 1;
		public int m_antialiasingQuality = 1;
		public int m_textureQuality = 2;
		public int m_geometryQuality = 2;
		public int m_volumetricsQuality = 1;
		public int m_shadowDistance = 2;
		public int m_shadowQuality = 2;
		public int m_illuminationDistance = 2;
		public int m_ssr = 3;
		public int m_ssgi = 0;
		public int m_materialQuality = 2;
		public int m_effectsQuality = 1;
		public bool m_mBlur = true;
		public bool m_dof = true;
		public bool m_chromaticAberration = true;
		public bool m_enhancedReflections = false;
	}
}
