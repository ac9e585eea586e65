/*
 * Describes a landing runway by name, plane spawn point and path points. Initialize asks the
 * pathfinder for a route from the path point on the spawn point's object to the ground point, and
 * the callback stores the result in LandingPath.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JalroRen.Airport
{
    public class LandingRunway : MonoBehaviour, IInitializableElement
    {
        [field: SerializeField] public int ExtraTimeToArrivalTime {get; private set;} = 5;

        [SerializeField] private string runwayName;
        [SerializeField] private PlaneSpawnPoint planeSpawnPoint;
        [SerializeField] private PathsTool.Point landingStartPoint;
        [SerializeField] private PathsTool.Point groundPoint;
        [SerializeField] private PathsTool.Point waitForFolowMePoint;

        public string RunwayName => runwayName;
        public PlaneSpawnPoint PlaneSpawnPoint => planeSpawnPoint;
        /// <summary>
        /// Stays null until the pathfinding callback started by Initialize has run, so readers
        /// should not assume it is set as soon as Initialize returns.
        /// </summary>
        public List<PathElement> LandingPath { get; private set; }
        public List<PathElement> CirclePath { get; private set; }
        public PathsTool.Point WaitForFollowMePoint => waitForFolowMePoint;

        public void Initialize()
        {
            Pathfinding.GetPathAsync(planeSpawnPoint.GetComponent<PathsTool.Point>(), groundPoint,
                AssignLandingPath);
        }

        private void AssignLandingPath(List<PathElement> path)
        {
            LandingPath = path;
        }
        private void AssignCirclePath(List<PathElement> path)
        {
            CirclePath = path;
        }
    }
}
