/*
 * Defines one airport's configuration asset: scene names, geographic position and time offset,
 * roaming plane timing, and per-settings density limits. It also holds the free-play task sets,
 * the origin and destination airports, parking spot data and player spawn points. Free-play task
 * sets are chosen by matching a bitmask of available spot types against each set's required spots,
 * then picking one match at random. Parking spot infos and spawn points can be cleared and
 * refilled through methods that change the serialized lists in place.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "AirportSceneReferences", menuName = "Game/Airport Scene References")]
public class AirportSceneReferences : ScriptableObject
{
    /// <summary>
    /// Groups the arrival and departure delay ranges with the concurrency caps for roaming planes;
    /// the free spot and roaming plane limits are looked up per settings value through the
    /// densities list.
    /// </summary>
    [System.Serializable]
    public class RoamingPlaneConfig
    {
        [Tooltip("in seconds")]
        [SerializeField] private int minArrivalDelay;
        [Tooltip("in seconds")]
        [SerializeField] private int maxArrivalDelay;
        [Tooltip("in seconds")]
        [SerializeField] private int minDepartureDelay;
        [Tooltip("in seconds")]
        [SerializeField] private int maxDepartureDelay;


        [SerializeField]
        int freePlayMaxDepartureNoTaskPlanes = 2; // max concurrent plannes on departure for free play no task

        [SerializeField]
        int freePlayMaxDepartureTaskPlanes = 2; // max concurrent plannes on departure for free play tasks

        [SerializeField]
        int maxTaskRoamingPlanes;

        [SerializeField]
        private List<Density> densities = new List<Density>();


        public int GetMinArrivalDelay() {  return minArrivalDelay; }
        public int GetMaxArrivalDelay() {  return maxArrivalDelay; }
        public int GetMinDepartureDelay() { return minDepartureDelay; }
        public int GetMaxDepartureDelay() { return maxDepartureDelay; }
        public int GetMaxTaskRoamingPlanes() { return maxTaskRoamingPlanes; }
        public int GetFreePlayMaxDepartureNoTaskPlanes() { return freePlayMaxDepartureNoTaskPlanes; }
        public int GetFreePlayMaxDepartureTaskPlanes() { return freePlayMaxDepartureTaskPlanes; }
        /// <summary>
        /// Both density lookups need a Density entry for the given settings value; without one,
        /// GetDensity returns null and these calls throw.
        /// </summary>
        public int GetMinFreeSpots(Enums.Settings settings) { return GetDensity(settings).GetMinFreeSpots(); }
        public int GetMaxRoamingPlanes(Enums.Settings settings) { return GetDensity(settings).GetMaxRoamingPlanes(); }
        /// <summary>
        /// Linear scan in which the first entry with matching settings wins, so a duplicate
        /// settings entry later in the list is never reached.
        /// </summary>
        public Density GetDensity(Enums.Settings settings)
        {
            foreach (Density density in densities)
            {
                if(density.GetSettings().Equals(settings))
                    return density;
            }
            return null;
        }

    }

    /// <summary>
    /// One density preset per settings value, with defaults of at least 1 free spot and at most 5
    /// roaming planes.
    /// </summary>
    [System.Serializable]
    public class Density
    {
        [SerializeField] private Enums.Settings settings;
        [SerializeField] int minFreeSpots = 1;
        [SerializeField] int maxRoamingPlanes = 5;

        public Enums.Settings GetSettings() { return settings; }
        public int GetMinFreeSpots() { return minFreeSpots; }
        public int GetMaxRoamingPlanes() { return maxRoamingPlanes; }
    }

    [SerializeField] EAirportType airportType;

    [SerializeField] string airportICAO;
    [SerializeField] string country;
    [SerializeField] string airportLogicScene;
    [SerializeField] string airportEnviroScene;
    [SerializeField] string airportTutorialsScene;

    [SerializeField] double airportLatitude;
    [SerializeField] double airportLongitude;
    [SerializeField] int gmtTimeOffset;
    [SerializeField, Tooltip("In degrees")] float sceneOrientationOffset;
    [SerializeField] RoamingPlaneConfig roamingPlaneConfig;
    [SerializeField] List<string> runways;
    [SerializeField] List<string> freePlayFakeScenario;
    [SerializeField] FreePlayTask[] freePlayTasks;
    [SerializeField] FreePlayTask[] freePlayTasksDeparture;
    [SerializeField] string[] arrivalAirport;
    [SerializeField] string[] departureAirport;
    [SerializeField] List<ParkingSpotInfo> parkingSpotInfos;
    [SerializeField] List<string> playerSpawnPoints;

    public string AirportICAO { get { return airportICAO; } }
    public string Country { get { return country; } }
    public string AirportLogicScene { get { return airportLogicScene; } }
    public string AirportEnviroScene { get { return airportEnviroScene; } }
    public string AirportTutorialsScene { get { return airportTutorialsScene; } }

    public double AirportLatitude { get { return airportLatitude; } }
    public double AirportLongitude { get { return airportLongitude; } }
    public int GMTTimeOffset { get { return gmtTimeOffset; } }
    public float SceneOrientationOffset { get { return sceneOrientationOffset; } }

    public RoamingPlaneConfig GetRoamingPlaneConfig() { return roamingPlaneConfig; }

    public List<string> GetFreePlayFakeScenario() { return freePlayFakeScenario; }

    public EAirportType GetAirportType() { return airportType; }

    public List<string> GetRunways() { return runways; }

    /// <summary>
    /// taskBytes is a bitmask of available spot types in the same encoding as
    /// FreePlayTask.GetRequiredSpots. A set qualifies when all of its required bits are present in
    /// taskBytes and the bits from position 2 upward are equal in both. An empty result yields a
    /// new empty list rather than null.
    /// </summary>
    private List<string> GetFreePlayTasks(int taskBytes, FreePlayTask[] taskList)
    {
        List<FreePlayTask> tasks = new List<FreePlayTask>();
        foreach(FreePlayTask task in taskList)
        {
            int reqSpots = task.GetRequiredSpots();
            int reqSpotsCount = reqSpots >> 2; //Cannot have more than 4 required spots
            int playerbytesCount = taskBytes >> 2;
            // Example: required spots 0 and 1 give reqSpots 3. With taskBytes 3 the set matches,
            // since 3 & 3 == 3 and both shifted values are 0. With taskBytes 7 it fails, because 7
            // >> 2 is 1 while 3 >> 2 is 0.
            if (reqSpots == (reqSpots & taskBytes) && reqSpotsCount == playerbytesCount )
            {
                tasks.Add(task);
            }
        }
        if (tasks.Count == 0)
            return new List<string>();
        // The integer Random.Range excludes its upper bound, so every index from 0 to Count - 1
        // can be picked.
        return tasks[Random.Range(0, tasks.Count)].GetTasks();
    }

    public List<string> GetFreePlayTask(int taskBytes)
    {
        return GetFreePlayTasks(taskBytes, freePlayTasks);
    }

    public List<string> GetFreePlayTaskDeparture(int taskBytes)
    {
        return GetFreePlayTasks(taskBytes, freePlayTasksDeparture);
    }

    /// <summary>
    /// Both random pickers need a non-empty array; with length 0, Random.Range(0, 0) returns 0 and
    /// the index is out of range.
    /// </summary>
    public string GetRandomArrivalAirport() { return arrivalAirport[Random.Range(0, arrivalAirport.Length)]; }
    public string GetRandomDepartureAirport() { return departureAirport[Random.Range(0, departureAirport.Length)]; }

    public List<ParkingSpotInfo> GetParkingSpotInfos() { return parkingSpotInfos ; }
    public List<string> GetPlayerSpawnPoints() { return playerSpawnPoints; }

    /// <summary>
    /// The clear and add methods change the serialized lists in place, so a caller rebuilding the
    /// data should clear before adding.
    /// </summary>
    public void ClearParkingSpotInfo()
    {
        parkingSpotInfos.Clear();
    }
    public void AddParkingSpotInfo(string designation, List<Enums.FreePlayRequiredSpot> spots)
    {
        parkingSpotInfos.Add(new(designation, spots));
    }

    public void ClearPlayerSpawnPoints()
    {
        playerSpawnPoints.Clear();
    }
    public void AddPlayerSpawnPoint(string designation)
    {
        playerSpawnPoints.Add(designation);
    }

    /// <summary>
    /// Only the first ParkingSpotInfo whose designation matches is consulted; an unknown
    /// designation returns false.
    /// </summary>
    public bool HasRequiredSpot(string designation, Enums.FreePlayRequiredSpot spot)
    {
        foreach (ParkingSpotInfo info in parkingSpotInfos)
        {
            if (designation == info.GetDesignation())
                return info.HasRequiredSpot(spot);
        }
        return false;
    }


    [System.Serializable]
    public class FreePlayTask
    {
        [SerializeField] List<Enums.FreePlayRequiredSpot> freePlayRequiredSpots;
        [SerializeField] List<string> tasks;

        public List<string> GetTasks() { return tasks; }
        /// <summary>
        /// Builds a bitmask by adding 1 &lt;&lt; spot for each entry; for example, spots with
        /// values 0 and 2 give 1 + 4 = 5.
        /// </summary>
        public int GetRequiredSpots()
        {
            int sum = 0;
            foreach(Enums.FreePlayRequiredSpot spot in freePlayRequiredSpots)
                sum += 1 << (int)spot;
            return sum;
        }
    }

    [System.Serializable]
    public class ParkingSpotInfo
    {
        [SerializeField] string designation;
        [SerializeField] List<Enums.FreePlayRequiredSpot> requiredSpots;
        public string GetDesignation() { return designation; }
        /// <summary>
        /// Copies the given spots into a new list, so later changes to the caller's list do not
        /// affect this info.
        /// </summary>
        public ParkingSpotInfo(string designation, List<Enums.FreePlayRequiredSpot> spots)
        {
            this.designation = designation;
            requiredSpots = new();
            foreach (Enums.FreePlayRequiredSpot spot in spots)
            {
                requiredSpots.Add(spot);
            }
        }
        public bool HasRequiredSpot(Enums.FreePlayRequiredSpot spot) { return requiredSpots.Contains(spot); }
    }
}
