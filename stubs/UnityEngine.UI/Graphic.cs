// Stand-in for Unity's UnityEngine.UI graphics and layout: Graphic, MaskableGraphic, Image, RawImage, Text,
// RectMask2D, GridLayoutGroup, LayoutRebuilder, CanvasScaler, GraphicRaycaster. Plain holders of the values set.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] private Color m_Color = Color.white;
        public virtual Color color { get => m_Color; set => m_Color = value; }
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => (RectTransform)transform;
        public Canvas canvas => GetComponentInParent<Canvas>();
        /// <summary>The alpha a CrossFadeAlpha last asked for (the canvas renderer's alpha in Unity).</summary>
        public float crossFadeAlpha { get; private set; } = 1f;
        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) { crossFadeAlpha = alpha; }
    }

    public abstract class MaskableGraphic : Graphic
    {
        public bool maskable { get; set; } = true;
    }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        [SerializeField] private Sprite m_Sprite;
        float fill = 1f;
        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
        public Sprite overrideSprite { get; set; }
        public Type type { get; set; }
        public bool preserveAspect { get; set; }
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
        public int fontSize { get; set; } = 14;
    }

    public class RectMask2D : UIBehaviour { }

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
    }
    public class GraphicRaycaster : UIBehaviour { }
}
