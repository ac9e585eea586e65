/*
 * Schedules roaming planes onto parking spots and lets queued planes use a single shared road one
 * at a time. AddSpawnPlane asks the scenario system to add an operation at a random free spot
 * while the free-spot and roaming-count limits allow. RemoveBlocked is called when a spot is
 * released; it lowers the counters and tries to spawn a replacement. Planes that want the road
 * join a priority list, and a coroutine sends one TakeRoad event each time the road is free. The
 * road stays taken until SetRaodTaken(false) is called.
 */
using FishNet;
using JalroRen.Airport;
using JalroRen.Scenarios;
using System.Collections.Generic;
using UnityEngine;

public class PlaneManager : MonoBehaviour
{
    [SerializeField] private List<ParkingSpotContainer> parkingSpots;

    /// <summary>
    /// While true, the queue coroutine sends no plane; it is set when a plane is sent and cleared
    /// from outside.
    /// </summary>
    private bool roadTaken;
    private Coroutine planeQueueCorroutine;
    private Enums.Settings settings;

    /// <summary>
    /// Counts planes spawned through AddSpawnPlane and not yet released through RemoveBlocked; it
    /// is compared with the config's maximum number of roaming planes.
    /// </summary>
    private int roamingPlanes;

    private List<PlaneQueue> planeRoadQueue = new();

    /// <summary>
    /// Only ever increments, so each spawned operation gets its own number.
    /// </summary>
    private int planeCounter;

    /// <summary>
    /// The subset of roaming planes spawned as task planes in free play, capped by the config's
    /// maximum number of task roaming planes.
    /// </summary>
    private int roamingTaskPlanes;

    private static PlaneManager instance;

    public static PlaneManager GetInstance()
    {
        return instance;
    }

    public bool GetRoadTaken()
    {
        return roadTaken;
    }

    public int GetPlaneCounter()
    {
        return planeCounter;
    }

    public void SetRaodTaken(bool roadTaken)
    {
        this.roadTaken = roadTaken;
    }

    /// <summary>
    /// Maps 0, 1 and 2 to Low, Medium and High; any other value leaves the current setting
    /// unchanged.
    /// </summary>
    public void SetSettings(int settings)
    {
        switch (settings)
        {
            case 0:
                this.settings = Enums.Settings.Low;
                break;

            case 1:
                this.settings = Enums.Settings.Medium;
                break;

            case 2:
                this.settings = Enums.Settings.High;
                break;

            default:
                break;
        }
    }

    private void Awake()
    {
        instance = this;
    }

    public void AddPlaneToQueue(Plane plane, int priority)
    {
        planeRoadQueue.Add(new PlaneQueue(plane, priority));
        // The field is null only when no drain loop is running, so a second loop is never started
        // while the first is alive.
        if (planeQueueCorroutine == null)
        {
            planeQueueCorroutine = StartCoroutine(UpdatePlaneQueue());
        }
    }

    private System.Collections.IEnumerator UpdatePlaneQueue()
    {
        while (planeRoadQueue.Count > 0)
        {
            if (!roadTaken)
            {
                roadTaken = true;
                PlaneQueue planeToSend = null;
                // The strict comparison keeps the earliest-added plane on a priority tie; for
                // priorities 2, 5, 5 the first 5 is sent.
                foreach (PlaneQueue plane in planeRoadQueue)
                {
                    if (planeToSend == null)
                    {
                        planeToSend = plane;
                    }
                    else if (plane.GetPriority() > planeToSend.GetPriority())
                    {
                        planeToSend = plane;
                    }
                }
                planeRoadQueue.Remove(planeToSend);
                ScenarioSystem.GetInstance().SendEvent(planeToSend.GetPlane(), Enums.OperationStage.TakeRoad);
            }
            // Waits a frame between passes, so at most one plane is sent per frame and a busy road
            // is polled every frame.
            yield return null;
        }
        // Cleared on exit so that the next AddPlaneToQueue starts a fresh loop.
        planeQueueCorroutine = null;
    }

    public bool AddSpawnPlane(bool firstSpawn = false)
    {
        AirportSceneReferences.RoamingPlaneConfig roamingPlaneConfig = ScenarioSystem.GetInstance().GetAirportSceneReferences().GetRoamingPlaneConfig();

        // Spawning stops when free spots are at or below the minimum or when the roaming count has
        // reached its maximum; with a minimum of 2, two free spots refuse a spawn and three allow
        // it.
        if (roamingPlaneConfig.GetMinFreeSpots(settings) >= FreeSpotsAmount() ||
            roamingPlaneConfig.GetMaxRoamingPlanes(settings) <= roamingPlanes)
        {
            return false;
        }

        // Random.Range with ints excludes its upper bound, so the +1 makes the maximum delay
        // reachable; a min of 30 and a max of 60 give 30 to 60.
        int nextArrivalDelay = Random.Range(roamingPlaneConfig.GetMinArrivalDelay(), roamingPlaneConfig.GetMaxArrivalDelay() + 1);
        int nextLeaveDelay = Random.Range(roamingPlaneConfig.GetMinDepartureDelay(), roamingPlaneConfig.GetMaxDepartureDelay() + 1);

        // The spot is only picked here; this method does not block it.
        ParkingSpot targetParkingSpot = GetRandomNotBlockedSpot().GetParkingSpot();

        planeCounter++;

        // In free play, until the task cap is reached, AddOperation receives true and
        // roamingTaskPlanes grows; otherwise it receives false.
        if (ScenarioSystem.GetInstance().GetFreePlay() && roamingTaskPlanes < roamingPlaneConfig.GetMaxTaskRoamingPlanes())
        {
            // First one spawns asap
            if (roamingTaskPlanes == 0)
            {
                nextArrivalDelay = 0;
            }

            ScenarioSystem.GetInstance().AddOperation(nextArrivalDelay, nextLeaveDelay, targetParkingSpot, true, firstSpawn, planeCounter);
            roamingTaskPlanes++;
        }
        else
        {
            ScenarioSystem.GetInstance().AddOperation(nextArrivalDelay, nextLeaveDelay, targetParkingSpot, false, firstSpawn, planeCounter);
        }

        roamingPlanes++;

        return true;
    }

    /// <summary>
    /// Editor context-menu action that rebuilds the spot list from direct children carrying a
    /// ParkingSpot, in child order, with every block count starting at zero.
    /// </summary>
    [ContextMenu("FindAllSpots")]
    public void FindAllSpots()
    {
        parkingSpots = new List<ParkingSpotContainer>();
        parkingSpots.Clear();

        foreach (Transform child in transform)
        {
            ParkingSpot parkingSpot = child.GetComponent<ParkingSpot>();

            if (parkingSpot != null)
            {
                parkingSpots.Add(new ParkingSpotContainer(parkingSpot));
            }
        }
    }

    public int FreeSpotsAmount()
    {
        int size = 0;
        foreach (ParkingSpotContainer spot in parkingSpots)
        {
            if (!spot.IsBlocked())
            {
                size++;
            }
        }
        return size;
    }

    /// <summary>
    /// Only the first container holding this spot is counted; a spot that is not in the list is
    /// ignored.
    /// </summary>
    public void BlockSpot(ParkingSpot parkingSpot)
    {
        foreach (ParkingSpotContainer spot in parkingSpots)
        {
            if (spot.GetParkingSpot() == parkingSpot)
            {
                spot.AddBlocked();
                return;
            }
        }
    }

    /// <summary>
    /// Releases one block on the spot, then, for Roaming or TaskRoaming planes, frees their slot in
    /// the counters.
    /// </summary>
    public void RemoveBlocked(ParkingSpot parkingSpot, Enums.Roaming roaming)
    {
        foreach (ParkingSpotContainer spot in parkingSpots)
        {
            if (spot.GetParkingSpot() == parkingSpot)
            {
                spot.RemoveBlocked();
                break;
            }
        }

        if (roaming == Enums.Roaming.Roaming || roaming == Enums.Roaming.TaskRoaming)
        {
            roamingPlanes--;
            if (roaming == Enums.Roaming.TaskRoaming)
            {
                roamingTaskPlanes--;
            }
        }

        // A replacement is spawned only in single player or on the server; multiplayer clients
        // skip this step.
        if (!LocalNetworkManager.GetInstance().MultiplayerEnabled || InstanceFinder.IsServer)
        {
            AddSpawnPlane();
        }
    }

    public ParkingSpotContainer GetRandomNotBlockedSpot()
    {
        List<ParkingSpotContainer> notBlockedParkingSpots = new List<ParkingSpotContainer>();
        for (int i = 0; i < parkingSpots.Count; i++)
        {
            if (!parkingSpots[i].IsBlocked())
            {
                notBlockedParkingSpots.Add(parkingSpots[i]);
            }
        }

        // Needs at least one unblocked spot, because an empty list has no index to pick.
        return notBlockedParkingSpots[Random.Range(0, notBlockedParkingSpots.Count)];
    }

    [System.Serializable]
    public class ParkingSpotContainer
    {
        [SerializeField] private ParkingSpot parkingSpot;
        private int blocked;

        public ParkingSpot GetParkingSpot()
        {
            return parkingSpot;
        }

        public ParkingSpotContainer(ParkingSpot parkingSpot)
        {
            this.parkingSpot = parkingSpot;
            blocked = 0;
        }

        public void AddBlocked()
        {
            blocked++;
        }

        public void RemoveBlocked()
        {
            blocked--;
        }

        public bool IsBlocked()
        {
            if (blocked > 0)
            {
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// A plane waiting for the road together with its priority; higher values are sent first.
    /// </summary>
    private class PlaneQueue
    {
        private Plane plane;
        private int priority;

        public Plane GetPlane()
        {
            return plane;
        }

        public int GetPriority()
        {
            return priority;
        }

        public PlaneQueue(Plane plane, int priority)
        {
            this.plane = plane;
            this.priority = priority;
        }
    }
}
