/*
 * Holds per-area grass configuration in public fields with no logic of its own, pairing a
 * polygonal area with rendering values and a list of named grass types.
 */
using UnityEngine;

namespace JalroRen.Graphics
{
    public class GrassField : MonoBehaviour
    {
        [HideInNormalInspector]
        public PolygonalAreaField polyField;
        [HideInInspector]
        public bool castShadows;
        [HideInNormalInspector]
        public Material overrideMaterial;

        public struct AreaGrassType
        {
            public string name;
            public GrassType type;
        }

        public enum GrassType
        {
            Geometry,
            Parallax,
            Mixed,
        }

        /// <summary>
        /// HideInInspector keeps these public tuning values serialized while hiding them from the
        /// default inspector.
        /// </summary>
        [HideInInspector]
        public float tessellationFactor = 1.3f;
        [HideInInspector]
        public float minTessellationFactor = 0.2f;
        [HideInInspector]
        public float minDistance = 40f;
        [HideInInspector]
        public float maxDistance = 70f;
        [HideInInspector]
        public float maxRenderingDistance = 200f;

        public AreaGrassType[] grassTypes;
    }
}
