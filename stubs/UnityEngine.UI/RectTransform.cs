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
            if (!(t is RectTransform) || old is RectTransform) return old;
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

    public static class RectTransformUtility
    {
        /// <summary>The screen point in rect's local space: directly for an overlay canvas (no camera), else where the
        /// camera's ray through the point meets the rect's plane; false when the ray never meets it.</summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            var world = (Vector3)screenPoint;
            if (cam != null)
            {
                var ray = cam.ScreenPointToRay(screenPoint);
                var normal = rect.forward;
                float along = Vector3.Dot(ray.direction, normal);
                if (Mathf.Abs(along) < 1e-6f) return false;
                float d = Vector3.Dot(rect.position - ray.origin, normal) / along;
                if (d < 0f) return false;
                world = ray.GetPoint(d);
            }
            localPoint = rect.InverseTransformPoint(world);
            return true;
        }
        /// <summary>Whether the screen point falls inside rect (on a screen-overlay canvas).</summary>
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint)
            => ScreenPointToLocalPointInRectangle(rect, screenPoint, null, out var local) && rect.rect.Contains(local);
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
