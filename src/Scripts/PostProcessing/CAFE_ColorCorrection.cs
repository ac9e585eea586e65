/*
 * HDRP volume component that draws a full-screen color-correction pass after the built-in post
 * processing. The volume's intensity and the global contrast and brightness shader values drive
 * the pass.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;

namespace JalroRen.Graphics.PostProcessing
{

[Serializable, VolumeComponentMenu("Post-processing/Global/ColorCorrection")]
public sealed class ColorCorrection : CustomPostProcessVolumeComponent, IPostProcessComponent
{
    public ClampedFloatParameter Intensity = new ClampedFloatParameter(0f, 0f, 1f);

    Material m_Material;

    /// <summary>
    /// Skipped when the shader was not found at setup or when intensity is zero.
    /// </summary>
    public bool IsActive() => m_Material != null && Intensity.value > 0f;

    public override CustomPostProcessInjectionPoint injectionPoint => CustomPostProcessInjectionPoint.AfterPostProcess;

    public override void Setup()
    {
        if (Shader.Find("Hidden/Shader/ColorCorrection") != null)
            m_Material = new Material(Shader.Find("Hidden/Shader/ColorCorrection"));
    }

    public override void Render(CommandBuffer cmd, HDCamera camera, RTHandle source, RTHandle destination)
    {

        if (m_Material == null)
        {
            return;
        }

        m_Material.SetFloat("_Intensity", Intensity.value);
        m_Material.SetTexture("_InputTexture", source);
        float _tmp = Shader.GetGlobalFloat("_CONTRAST");
        float _tmp2 = Shader.GetGlobalFloat("_BRIGHTNESS");
        // A zero global, as when nothing has set it, is passed as 1 instead.
        m_Material.SetFloat("_Contrast", _tmp == 0f ? 1f : _tmp);
        m_Material.SetFloat("_Brightness", _tmp2 == 0f ? 1f : _tmp2);
        HDUtils.DrawFullScreen(cmd, m_Material, destination, shaderPassId: 0);
    }

    public override void Cleanup()
    {
        // Releases the material created in Setup.
        CoreUtils.Destroy(m_Material);
    }

}
}
