/*
 * Joins two path points with a Bezier curve whose control points are, in order, the first point,
 * the first tangent, the second tangent and the second point. Direction limits which way the
 * connection can be travelled.
 */
using UnityEngine;

namespace JalroRen.PathsTool
{
    /// <summary>
    /// Bezier connection between two path points; the tangents shape the curve.
    /// </summary>
    public class PointsConnection : MonoBehaviour
    {
        public Point firstPoint;
        public Point secondPoint;
        public PointTangent firstPointTangent;
        public PointTangent secondPointTangent;
        public float speedMod = 1f;
        [SerializeField] private ConnectionDirection direction;
        [field: SerializeField] public float AccelerationMod { get; set; } = -1f;
        [field: SerializeField] public float BreakingMod { get; set; } = -1f;

        public ConnectionDirection Direction { get => direction; set => direction = value; }

        /// <summary>
        /// Builds a new curve on each read from the current transforms, so it follows moved points;
        /// each read costs 32 evaluations and needs all four references set.
        /// </summary>
        public float Distance => new BezierCurve(firstPoint.transform.position, firstPointTangent.transform.position,
                                                 secondPointTangent.transform.position, secondPoint.transform.position).Distance;
    }
}
