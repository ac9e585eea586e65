using UnityEngine;

namespace JalroRen
{
    /// <summary>Marks a Vector2 field as a range: x is the minimum, y the maximum, both within [min, max].</summary>
    public class MinMaxRangeAttribute : PropertyAttribute
    {
        public readonly float min;
        public readonly float max;

        public MinMaxRangeAttribute(float min, float max)
        {
            this.min = min;
            this.max = max;
        }
    }

    /// <summary>Marks an int field as a layer index.</summary>
    public class LayerAttribute : PropertyAttribute { }

    /// <summary>Marks a string field as a tag name.</summary>
    public class TagFieldAttribute : PropertyAttribute { }
}
