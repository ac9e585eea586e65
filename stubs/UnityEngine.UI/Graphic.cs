// Stand-in for Unity's UnityEngine.UI graphics and layout: Graphic, MaskableGraphic, Image, RawImage, Text,
// RectMask2D, GridLayoutGroup, LayoutRebuilder, CanvasScaler, GraphicRaycaster. Plain holders of the values set.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] private Color m_Color = Color.white;
        public virtual Color color { get => m_Color; set => m_Color = value; }
        public RectTransform rectTransform => (RectTransform)transform;
        Material m_Material;
        /// <summary>This graphic's own blank material (the canvas's default UI material in Unity).</summary>
        public virtual Material materialForRendering => m_Material ??= new Material((Shader)null);
        /// <summary>The alpha a CrossFadeAlpha last asked for (the canvas renderer's alpha in Unity).</summary>
        public float crossFadeAlpha { get; private set; } = 1f;
        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) { crossFadeAlpha = alpha; }
    }

    public abstract class MaskableGraphic : Graphic
    {
        /// <summary>No mask changes the material here: the base material is the one drawn with.</summary>
        public virtual Material GetModifiedMaterial(Material baseMaterial) => baseMaterial;
    }

    public class Image : MaskableGraphic
    {
        [SerializeField] private Sprite m_Sprite;
        float fill = 1f;
        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
        public float fillAmount { get => fill; set => fill = Mathf.Clamp01(value); }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
    }

    public class Text : MaskableGraphic
    {
        [SerializeField] private string m_Text = "";
        public virtual string text { get => m_Text; set => m_Text = value ?? ""; }
    }

    public class RectMask2D : UIBehaviour { public Vector2Int softness { get; set; } }
    public abstract class LayoutGroup : UIBehaviour { }
    public class GridLayoutGroup : LayoutGroup { }

    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }

    public class CanvasScaler : UIBehaviour
    {
        public Vector2 referenceResolution { get; set; } = new Vector2(800f, 600f);
        public float matchWidthOrHeight { get; set; }
        public float referencePixelsPerUnit { get; set; } = 100f;
    }
    public class GraphicRaycaster : UIBehaviour { }
}
