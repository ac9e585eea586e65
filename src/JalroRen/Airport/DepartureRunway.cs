/*
 * Holds an inspector-set runway name and the two path points where a departing plane's run starts
 * and ends, exposing all three read-only.
 */
using UnityEngine;

namespace JalroRen.Airport
{
    public class DepartureRunway : MonoBehaviour
    {
        [SerializeField] private string runwayName;
        [SerializeField] private PathsTool.Point startDeparturePoint;
        [SerializeField] private PathsTool.Point departureEndPoint;

        public string RunwayName => runwayName;
        public PathsTool.Point StartDeparturePoint => startDeparturePoint;
        public PathsTool.Point DepartureEndPoint => departureEndPoint;
    }
}
