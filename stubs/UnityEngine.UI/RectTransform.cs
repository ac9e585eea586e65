// Stand-in for the Unity engine's UI-side types in namespace UnityEngine: RectTransform (a Transform with anchors,
// pivot and size; it takes the Transform's place on its GameObject), RectTransformUtility, Canvas, CanvasGroup.
namespace UnityEngine
{
    public partial class GameObject
    {
        /// <summary>Puts t in the place of this object's Transform, as Unity does on adding a RectTransform.</summary>
        internal Component UseTransform(Transform t)
        {
            var old = transform;
            if (old.GetType() == t.GetType()) return old;
            t.gameObjectValue = this;
            t.parentValue = old.parentValue;
            if (old.parentValue != null) old.parentValue.children[old.parentValue.children.IndexOf(old)] = t;
            t.children = old.children;
            foreach (var c in t.children) c.parentValue = t;
            t.localPosition = old.localPosition; t.localRotation = old.localRotation; t.localScale = old.localScale;
            components[0] = t;
            old.destroyed = true;
            return t;
        }
    }

    public partial class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

        Rect ParentRect => parent is RectTransform p ? p.rect : Rect.zero;
        Vector2 AnchorReference()
        {
            var pr = ParentRect;
            var a = anchorMin + Vector2.Scale(anchorMax - anchorMin, pivot);
            return pr.position + Vector2.Scale(pr.size, a);
        }

        public Rect rect
        {
            get
            {
                var size = sizeDelta + Vector2.Scale(ParentRect.size, anchorMax - anchorMin);
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }
        public Vector2 anchoredPosition
        {
            get => (Vector2)localPosition - AnchorReference();
            set { var r = AnchorReference(); localPosition = new Vector3(value.x + r.x, value.y + r.y, localPosition.z); }
        }
    }

    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    [RequireComponent(typeof(RectTransform))]
    public partial class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public bool pixelPerfect { get; set; }
    }

    public partial class CanvasGroup : Behaviour
    {
        float alphaValue = 1f;
        public float alpha { get => alphaValue; set => alphaValue = Mathf.Clamp01(value); }
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }
}
