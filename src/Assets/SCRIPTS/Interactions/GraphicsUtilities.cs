using JalroRen;
using JalroRen.Graphics.Common;
using System;
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;

/// <summary>
/// Helpers that apply graphics settings to lights at runtime.
/// </summary>
public class GraphicsUtilities : MonoBehaviour
{
    /// <summary>
    /// Changes the shadow resolution level of the light (directional light)
    /// </summary>
    /// <param name="data">Directional light</param>
    /// <param name="level">Shadow quality level, -1 uses the current graphics settings</param>
    public static void SetShadowQuality(HDAdditionalLightData data, int level)
    {
        // The catch-all also covers the settings not being ready yet. In that case the message is
        // printed and the light keeps its current resolution.
        try
        {
            if (level == -1)
            {
                level = GraphicsData.GraphicsSettings.shadowQuality;
            }

            data.SetShadowResolutionLevel(level);
        }
        catch
        {
            print("Graphics settings data not initialized.");
        }
    }

    /// <summary>
    /// Changes the visible distance of the light (directional light)
    /// </summary>
    /// <param name="data">Directional light</param>
    /// <param name="distance">Value that will be set on the light</param>
    public static void SetIlluminationDistance(HDAdditionalLightData data, int distance)
    {
        // The int is assigned as a float with no clamping.
        data.fadeDistance = distance;
    }

    /// <summary>
    /// Changes usage of volumetrics (directional light)
    /// </summary>
    /// <param name="data">Directional light</param>
    /// <param name="use">Value that will be set on the light</param>
    public static void SetVolumetricsUsage(HDAdditionalLightData data, bool use)
    {
        data.affectsVolumetric = use;
    }

    /// <summary>
    /// Changes the volumetrics distance (directional light)
    /// </summary>
    /// <param name="data">Directional light</param>
    /// <param name="distance">Value that will be set on the light</param>
    public static void SetVolumetricsDistance(HDAdditionalLightData data, int distance)
    {
        data.volumetricFadeDistance = distance;
    }

    /// <summary>
    /// Per-quality-level light distances, serializable so they can be edited in the inspector.
    /// </summary>
    [Serializable]
    public struct RenderingDistance
    {
        public GraphicsSettingsData.QualityLevel level;

        public int distance;

        public int volumetricDistance;

        public bool useVolumetrics;
    }
}
