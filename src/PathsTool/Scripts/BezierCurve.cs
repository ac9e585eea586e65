/*
 * Evaluates a cubic Bezier curve and turns a distance along it into a curve parameter, using a
 * table of cumulative chord lengths built in the constructor. Position and heading by distance
 * both go through GetTByDistance, which finds the table segment that holds the distance and
 * interpolates linearly inside it.
 */
using UnityEngine;

namespace JalroRen.PathsTool
{
    /// <summary>
    /// Cubic Bezier curve between two path points; positions and rotations are looked up by distance travelled along it.
    /// </summary>
    [System.Serializable]
    public class BezierCurve
    {
        /// <summary>
        /// More segments bring the table and Distance closer to the true arc length, at the cost of
        /// more evaluations in the constructor.
        /// </summary>
        private const int Segments = 32;

        [SerializeField] private Vector3 start;
        [SerializeField] private Vector3 startTangent;
        [SerializeField] private Vector3 endTangent;
        [SerializeField] private Vector3 end;
        /// <summary>
        /// lengths[i] is the polyline length from start to the point at t = i/32; lengths[0] stays
        /// 0.
        /// </summary>
        private float[] lengths;

        public float Distance { get; private set; }

        public BezierCurve(Vector3 start, Vector3 startTangent, Vector3 endTangent, Vector3 end)
        {
            this.start = start;
            this.startTangent = startTangent;
            this.endTangent = endTangent;
            this.end = end;

            lengths = new float[Segments + 1];
            Vector3 previous = start;
            for (int i = 1; i <= Segments; i++)
            {
                Vector3 current = GetPosition((float)i / Segments);
                lengths[i] = lengths[i - 1] + Vector3.Distance(previous, current);
                previous = current;
            }
            Distance = lengths[Segments];
        }

        public Vector3 GetPosition(float t)
        {
            float u = 1f - t;
            return u * u * u * start + 3f * u * u * t * startTangent + 3f * u * t * t * endTangent + t * t * t * end;
        }

        public Vector3 GetDerivative(float t)
        {
            float u = 1f - t;
            // Derivative of the cubic; its direction is the curve's tangent at t.
            return 3f * u * u * (startTangent - start) + 6f * u * t * (endTangent - startTangent) + 3f * t * t * (end - endTangent);
        }

        public Vector3 GetPositionOfBezierCurveByDistance(float distance) => GetPosition(GetTByDistance(distance));

        /// <summary>
        /// Heading (Y euler angle in degrees) of the curve at the given distance.
        /// </summary>
        public float GetRotationOfBezierCurveByDistance(float distance)
        {
            Vector3 direction = GetDerivative(GetTByDistance(distance));
            // A near-zero horizontal tangent gives no usable heading, as when a tangent sits on
            // its point at t = 0, so the straight start-to-end direction is used instead.
            if (direction.x * direction.x + direction.z * direction.z < 1e-8f)
                direction = end - start;
            // Atan2(x, z) measures from +Z towards +X: direction (1,0,0) gives 90 and (0,0,1)
            // gives 0.
            return Mathf.Atan2(direction.x, direction.z) * Mathf.Rad2Deg;
        }

        private float GetTByDistance(float distance)
        {
            // Distances at or below 0, or a zero-length curve, map to the start; distances past
            // the end map to t = 1.
            if (Distance <= 0f || distance <= 0f)
                return 0f;
            if (distance >= Distance)
                return 1f;

            int i = 1;
            while (lengths[i] < distance)
                i++;
            float segment = lengths[i] - lengths[i - 1];
            float part = segment > 0f ? (distance - lengths[i - 1]) / segment : 0f;
            // Example: lengths[3] = 30, lengths[4] = 40 and distance 35 give i = 4 and part = 0.5,
            // so t = 3.5 / 32.
            return (i - 1 + part) / Segments;
        }
    }
}
