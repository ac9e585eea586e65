using UnityEngine;

namespace JalroRen.PathsTool
{
    /// <summary>
    /// A node of the airport's path graph; PointsConnections join the points.
    /// </summary>
    public class Point : MonoBehaviour
    {
        public bool IsOnFollowMePath { get; set; }

        /// <summary>
        /// Connection leading from this point to the next one.
        /// </summary>
        public PointsConnection GetNextConnection()
        {
            PointsConnection backward = null;
            foreach (PointsConnection connection in FindObjectsOfType<PointsConnection>(true))
            {
                if (connection.firstPoint == this && connection.Direction != ConnectionDirection.SecondToFirst)
                    return connection;
                if (connection.secondPoint == this && connection.Direction != ConnectionDirection.FirstToSecond && backward == null)
                    backward = connection;
            }
            return backward;
        }

        /// <summary>
        /// True when a crossroad's road leads through this point.
        /// </summary>
        public bool IsCrossroadPoint()
        {
            foreach (Road road in FindObjectsOfType<Road>(true))
            {
                if (road.GetPathPoint() == this)
                    return true;
            }
            return false;
        }
    }
}
