/*
 * Runs a networked shuttle bus that takes NPC passengers on board, scores how they are driven and
 * lets them off again. StartDespawnArea arms the check area and sets a target count. Each NPC that
 * enters the area, or is passed to AddPassengerForce, is added to the passengers list, hidden, and
 * shown as a seated crowd instance. The first passenger also starts the PassengerScore loop.
 * NPCAdded unfreezes the bus once the target is reached. StartSpawningNPC later releases riders
 * one at a time. Freeze and Unfreeze set the doorsLocked flag that every door toggle checks,
 * directly or through OpenSide.
 */
using FishNet;
using FishNet.Connection;
using FishNet.Object;
using JalroRen.Graphics.Simulation;
using JalroRen.Scenarios;
using JalroRen.Vehicles;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ShuttleBus : NetworkBehaviour, IAnimatorControl
{

    [SerializeField] private FmodEvent openSingleDoorEvent;
    [SerializeField] private FmodEvent closeSingleDoorEvent;
    [SerializeField] private FmodEvent openLeftDoorsEvent;
    [SerializeField] private FmodEvent closeLeftDoorsEvent;
    [SerializeField] private FmodEvent openRightDoorsEvent;
    [SerializeField] private FmodEvent closeRightDoorsEvent;

    /// <summary>
    /// ToggleDoor treats these two arrays as one flat index: left doors come first, then right
    /// doors.
    /// </summary>
    [SerializeField] private ShuttleBusDoor[] leftDoors;
    [SerializeField] private ShuttleBusDoor[] rightDoors;

    [SerializeField] private Transform passengerDespawn;
    [SerializeField] private Transform[] passengerSpawnPositions;

    [SerializeField] private CheckArea despawnArea;

    [SerializeField] private VehicleAudio vehicleAudio;
    /// <summary>
    /// Passenger count at which the ambience parameter reaches its top value of 10, so 15 riders
    /// out of 30 give 5.
    /// </summary>
    [SerializeField] private int maxPassengerAudio = 30;

    [SerializeField, Tooltip("Passenger animation manager reference for spawning passengers inside the bus.")] private Crowd crowd;

    /// <summary>
    /// NPCs now on board, in the order they were added. Unloading takes the last one first.
    /// GetPassengersPlane and GetDestinationPlace read index 0, so they need at least one entry.
    /// </summary>
    List<NPCCharacter> passengers = new List<NPCCharacter>();

    private NWH.VehiclePhysics2.VehicleController vc;
    private VehicleController vehicleController;

    /// <summary>
    /// Set by StartDespawnArea and compared in NPCAdded and IsFullyLoaded. Until it is set it stays
    /// 0, so IsFullyLoaded returns true even with no passengers.
    /// </summary>
    private int passengerFinalAmount;

    private bool occupied;
    private bool doorsLocked;
    /// <summary>
    /// Holds the running scoring loop so that only one is started. It is cleared when the loop ends
    /// or when unloading begins.
    /// </summary>
    private Coroutine passengerScoreCoroutine;

    public void SetDoorsLocked(bool value)
    {
        doorsLocked = value;
    }

    public bool HasOpenedDoors()
    {
        return HowManyOpen(leftDoors) > 0 || HowManyOpen(rightDoors) > 0;
    }

    public Transform[] GetPassengerSpawn()
    {
        return passengerSpawnPositions;
    }

    public Transform GetPassengerDespawn()
    {
        return passengerDespawn;
    }

    public Plane GetPassengersPlane()
    {
        return passengers[0].GetPlane();
    }

    public DestinationPlace GetDestinationPlace()
    {
        return passengers[0].GetDestinationPlace();
    }

    public bool GetOccupied()
    {
        return occupied;
    }

    public void OpenSingleDoorEvent(Transform t)
    {
        openSingleDoorEvent.PlayOneShoot(t.position);
    }

    public void CloseSingleDoorEvent(Transform t)
    {
        closeSingleDoorEvent.PlayOneShoot(t.position);
    }

    public void OpenLeftDoorsEvent()
    {
        openLeftDoorsEvent.PlayOneShoot(transform.position);
    }

    public void CloseLeftDoorsEvent()
    {
        closeLeftDoorsEvent.PlayOneShoot(transform.position);
    }

    public void OpenRightDoorsEvent()
    {
        openRightDoorsEvent.PlayOneShoot(transform.position);
    }

    public void CloseRightDoorsEvent()
    {
        closeRightDoorsEvent.PlayOneShoot(transform.position);
    }

    /// <summary>
    /// Hands every riding NPC to the bus's new owner so that passengers follow the bus's ownership.
    /// An OwnerId of -1 means the bus has no owner, so nothing is transferred.
    /// </summary>
    public override void OnOwnershipServer(NetworkConnection prevOwner)
    {
        base.OnOwnershipServer(prevOwner);

        if (OwnerId == -1)
        {
            return;
        }

        foreach (NPCCharacter npc in passengers)
        {
            npc.GiveOwnership(Owner);
        }
    }
        

    public bool HasPassengers()
    {
        if (passengers.Count > 0)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// The bus counts as stopped only when its speed is under 1 and the vertical input is within
    /// 0.01 of zero. Either movement or throttle input makes it count as moving.
    /// </summary>
    public bool IsMoving()
    {
        if (vc.vehicleNRigidbody.velocity.magnitude < 1 && Mathf.Abs(vc.input.Vertical) <= 0.01f)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Locking the doors here means that door toggles do nothing while the vehicle is frozen, until
    /// Unfreeze clears the flag.
    /// </summary>
    public void Freeze()
    {
        vehicleController.NWH_Addon.FreezeVehicle(NWH.VehiclePhysics2.VehicleController.VehicleFreezingType.FullyFrozen);
        SetDoorsLocked(true);
    }

    public void Unfreeze()
    {
        vehicleController.NWH_Addon.UnfreezeVehicle(NWH.VehiclePhysics2.VehicleController.VehicleFreezingType.FullyFrozen);
        SetDoorsLocked(false);
    }

    #region Passenger Management

    /// <summary>
    /// Call this before passengers arrive. The target count recorded here decides when NPCAdded
    /// finishes loading.
    /// </summary>
    public void StartDespawnArea(int finalAmount)
    {
        despawnArea.StartChecking();
        passengerFinalAmount = finalAmount;
    }

    public void StopDespawnArea()
    {
        despawnArea.StopChecking();
    }

    /// <summary>
    /// Registered in Awake as the area's added callback. The Contains check ignores an NPC that is
    /// already on board. Steps: request ownership, add the NPC to the list, start scoring if no
    /// loop is running, hide the NPC with NPCAdded as its completion callback, add a crowd instance
    /// and update the ambience.
    /// </summary>
    private void DespawnAreaAdded(CheckObject obj)
    {
        NPCCharacter npc = obj.GetOwner() as NPCCharacter;
        if (!passengers.Contains(npc))
        {
            if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
            {
                ServerRpcGiveOwnership(npc.GetComponent<NetworkObject>(), InstanceFinder.ClientManager.Connection);
            }

            AddPassenger(npc.gameObject);

            if (passengerScoreCoroutine == null)
            {
                passengerScoreCoroutine = StartCoroutine(PassengerScore());
            }

            npc.Hide(NPCAdded);

            SpawnPassengerInBusRandom();
            AmbienceEventSetup();
        }
    }

    /// <summary>
    /// Runs the same boarding steps as DespawnAreaAdded, for an NPC handed in directly instead of
    /// one detected by the area.
    /// </summary>
    public void AddPassengerForce(NPCCharacter npc)
    {
        if (!passengers.Contains(npc))
        {
            if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
            {
                ServerRpcGiveOwnership(npc.GetComponent<NetworkObject>(), InstanceFinder.ClientManager.Connection);
            }

            AddPassenger(npc.gameObject);

            if (passengerScoreCoroutine == null)
            {
                passengerScoreCoroutine = StartCoroutine(PassengerScore());
            }

            npc.Hide(NPCAdded);

            SpawnPassengerInBusRandom();
            AmbienceEventSetup();
        }
    }

    /// <summary>
    /// In multiplayer the add is sent as an observers RPC so observing clients append it too.
    /// Offline, the NPC is appended directly.
    /// </summary>
    void AddPassenger(GameObject obj)
    {
        if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
        {
            AddPassengerObserversRpc(obj);
        }
        else
        {
            AddPassengerInternal(obj);
        }
    }

    [ObserversRpc]
    void AddPassengerObserversRpc(GameObject obj)
    {
        AddPassengerInternal(obj);
    }

    void AddPassengerInternal(GameObject obj)
    {
        passengers.Add(obj.GetComponent<NPCCharacter>());
    }

    /// <summary>
    /// The server transfers the NPC only when the object is an NPCCharacter and the requesting
    /// connection owns this bus. Any other request is ignored.
    /// </summary>
    [ServerRpc]
    void ServerRpcGiveOwnership(NetworkObject networkObject, NetworkConnection connection)
    {
        if (networkObject == null || networkObject.GetComponent<NPCCharacter>() == null || connection != Owner)
        {
            return;
        }

        networkObject.GiveOwnership(connection);
    }

    /// <summary>
    /// Releases ownership only when the NPC is currently owned by the bus's owner.
    /// </summary>
    [ServerRpc]
    void ServerRpcRemoveOwnership(NetworkObject networkObject)
    {
        if (networkObject == null || networkObject.GetComponent<NPCCharacter>() == null || networkObject.Owner != Owner)
        {
            return;
        }

        networkObject.RemoveOwnership();
    }

    /// <summary>
    /// Runs once per frame while passengers remain. Roll beyond 2, 1.5 or 1 degrees adds 5, 2.5 or
    /// 1 times the frame time. For example, a 3 degree roll held for 0.2 s adds 1.0 and raises one
    /// aggressive-driver event. Each counter drops by 1 rather than resetting, so leftover time
    /// carries over. Each counter raises at most one event per frame.
    /// </summary>
    private IEnumerator PassengerScore()
    {
        float drivingTime = 0;
        float doorTime = 0;
        float breakingTime = 0;


        while (passengers.Count > 0) 
        {
            // Unity's euler angles run from 0 to 360, so a slight roll one way reads near 360. The
            // angle is passed through Utility.NormalizeAngle before its magnitude is tested.
            if (Mathf.Abs(Utility.NormalizeAngle(transform.rotation.eulerAngles.z)) > 2)
            {
                drivingTime += Time.deltaTime * 5;
            }
            else if (Mathf.Abs(Utility.NormalizeAngle(transform.rotation.eulerAngles.z)) > 1.5f)
            {
                drivingTime += Time.deltaTime * 2.5f;
            }
            else if(Mathf.Abs(Utility.NormalizeAngle(transform.rotation.eulerAngles.z)) > 1)
            {
                drivingTime += Time.deltaTime * 1;
            }


            if (Mathf.Abs(Utility.NormalizeAngle(transform.rotation.eulerAngles.x)) > 0.1f)
            {
                breakingTime += Time.deltaTime * 1;
            }

            // Door time grows in proportion to the number of open doors, and only above a speed of
            // 2. Two open doors held for 0.5 s reach 1.0 and report one door-opened event.
            int doorsOpen = HowManyOpen(leftDoors) + HowManyOpen(rightDoors);
            if(doorsOpen > 0)
            {
                if (vc.Velocity.magnitude > 2f)
                {
                    doorTime += Time.deltaTime * doorsOpen;
                }
            }


            if (drivingTime >= 1)
            {
                ScenarioSystem.GetInstance().SendEvent(GetPassengersPlane(), Enums.OperationStage.ShuttleBusAggressiveDriver);
                drivingTime--;
            }

            if(breakingTime >= 1)
            {
                ScenarioSystem.GetInstance().SendEvent(GetPassengersPlane(), Enums.OperationStage.ShuttleBusAggressiveDriver);
                breakingTime--;
            }

            if(doorTime >= 1)
            {
                ScenarioSystem.GetInstance().SendEvent(GetPassengersPlane(), Enums.OperationStage.ShuttleBusDoorOpened);
                doorTime--;
            }

            yield return null;
        }

        // Cleared so that the next passenger to board starts a fresh loop.
        passengerScoreCoroutine = null;
    }

    /// <summary>
    /// Called when an NPC's hide completes. It reports the load, clears the NPC's path and despawn
    /// timer, and disables its nav agent so it stays put while riding. When the count reaches the
    /// target, for example the fourth NPC with a target of 4, the bus unfreezes after 3 s, the area
    /// stops checking and loading is reported as finished.
    /// </summary>
    public void NPCAdded(NPCCharacter npc)
    {
        ScenarioSystem.GetInstance().SendEvent(npc.GetPlane(), Enums.OperationStage.PassengerLoadIntoBus);
        npc.ResetDestination();
        npc.StopDespawnTimer();
        npc.GetAgent().enabled = false;
        if (passengers.Count >= passengerFinalAmount)
        {
            StartCoroutine(WaitForUnfreeze(3));

            StopDespawnArea();
            ScenarioSystem.GetInstance().SendEvent(npc.GetPlane(), Enums.OperationStage.PassengerLoadIntoBusFinished);
        }
    }

    /// <summary>
    /// In multiplayer the reset runs locally and then on the other clients. The RPC excludes the
    /// server, so the server's crowd is not reset twice.
    /// </summary>
    public void ResetSpawnSeats()
    {
        if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
        {
            ResetSpawnSeatsInternal();
            ObserverRpcResetSpawnSeats();
        }
        else
        {
            ResetSpawnSeatsInternal();
        }
    }

    /// <summary>
    /// The crowd is initialized lazily when it has no Field. Then its meshes are rebuilt and its
    /// seats are cleared.
    /// </summary>
    void ResetSpawnSeatsInternal()
    {
        if (crowd.Field == null)
        {
            crowd.Initialize();
        }

        crowd.Field.UpdateMeshes();
        crowd.ResetTakenSeats();
    }

    [ObserversRpc(ExcludeServer = true)]
    void ObserverRpcResetSpawnSeats()
    {
        ResetSpawnSeatsInternal();
    }

    void SpawnPassengerInBusRandom()
    {
        if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
        {
            SpawnPassengerInBusRandomObserversRpc();
        }
        else
        {
            SpawnPassengerInBusRandomInternal();
        }
    }

    [ObserversRpc]
    void SpawnPassengerInBusRandomObserversRpc()
    {
        SpawnPassengerInBusRandomInternal();
    }

    void SpawnPassengerInBusRandomInternal()
    {
        crowd.ConstructInstanceInRandomPlace();
    }

    /// <summary>
    /// In multiplayer only the server removes the instance and then tells the clients. A client
    /// calling this does nothing, so client crowds change only through the RPC.
    /// </summary>
    void RemovePassengerFromBusRandom()
    {
        if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
        {
            if (!IsServer)
                return;

            RemovePassengerFromBusRandomInternal();
            ObserverRpcRemovePassengerFromBusRandom();
        }
        else
        {
            RemovePassengerFromBusRandomInternal();
        }
    }

    [ObserversRpc(ExcludeServer = true)]
    void ObserverRpcRemovePassengerFromBusRandom()
    {
        RemovePassengerFromBusRandomInternal();
    }

    void RemovePassengerFromBusRandomInternal()
    {
        crowd.RemoveLastInstance();
    }

    /// <summary>
    /// The bus stays occupied for the whole unload. The coroutine clears the flag once the list is
    /// empty.
    /// </summary>
    public void StartSpawningNPC(List<Vector3> destinations, System.Action<NPCCharacter> onForceDespawn)
    {
        occupied = true;
        StartCoroutine(SpawningCorroutine(destinations, onForceDespawn));
    }

    /// <summary>
    /// Scoring stops first so that no events fire while riders leave. For each passenger in turn,
    /// the last one is moved to a random spawn point, given its force-despawn timer, reactivated,
    /// and sent along every destination in order. It is then shown, removed from the list and the
    /// crowd, and released from ownership, and the loop waits the manager's spawn delay before the
    /// next one.
    /// </summary>
    private IEnumerator SpawningCorroutine(List<Vector3> destinations, System.Action<NPCCharacter> onForceDespawn)
    {
        if(passengerScoreCoroutine != null)
        {
            StopCoroutine(passengerScoreCoroutine);
            passengerScoreCoroutine = null;
        }

        while (passengers.Count > 0)
        {
            NPCCharacter npc = passengers[passengers.Count - 1];
            npc.transform.position = passengerSpawnPositions[Random.Range(0, passengerSpawnPositions.Length)].position;
            npc.StartForceDespawnTimer(onForceDespawn);
            npc.GetAgent().enabled = true;
            foreach (Vector3 p in destinations)
            {
                npc.AddDestinationPoint(p);
            }
            npc.StartMoving();

            npc.Show(null);
            passengers.Remove(npc);

            RemovePassengerFromBusRandom();
            ServerRpcRemoveOwnership(npc.gameObject.GetComponent<NetworkObject>());

            AmbienceEventSetup();
            yield return new WaitForSeconds(PassengerManager.GetInstance().GetSpawnDelay());
        }

        // Occupied is cleared as soon as the last rider leaves. The unfreeze happens 3 s later.
        StartCoroutine(WaitForUnfreeze(3));
        occupied = false;
    }

    private IEnumerator WaitForUnfreeze(int seconds)
    {
        yield return new WaitForSeconds(seconds);
        Unfreeze();
    }

    public bool IsFullyLoaded()
    {
        return passengers.Count >= passengerFinalAmount;
    }

    #endregion
    #region Door Management

    /// <summary>
    /// Opens the whole side when any door on it is closed, so a partly open side opens fully. It
    /// closes the side only when every door on it is open.
    /// </summary>
    public void ToggleLeftDoors()
    {
        if (doorsLocked)
            return;

        if (HowManyOpen(leftDoors) < leftDoors.Length)
        {
            OpenSide(leftDoors, true);
            OpenLeftDoorsEvent();
        }
        else
        {
            OpenSide(leftDoors, false);
            CloseLeftDoorsEvent();
        }
    }

    /// <summary>
    /// This toggle does not check the lock itself. While the doors are locked, OpenSide leaves them
    /// unchanged.
    /// </summary>
    public void ToggleRightDoors()
    {
        if (HowManyOpen(rightDoors) < rightDoors.Length)
        {
            OpenSide(rightDoors, true);
            OpenRightDoorsEvent();
        }
        else
        {
            OpenSide(rightDoors, false);
            CloseRightDoorsEvent();
        }
    }

    /// <summary>
    /// A side counts as open only when every door on it is open. With an empty array, 0 &lt; 0 is
    /// false, so the side counts as open.
    /// </summary>
    public bool IsLeftSideOpen()
    {
        if(HowManyOpen(leftDoors) < leftDoors.Length)
        {
            return false;
        }
        return true;
    }

    public bool IsRightSideOpen()
    {
        if (HowManyOpen(rightDoors) < rightDoors.Length)
        {
            return false;
        }
        return true;
    }

    int HowManyOpen(ShuttleBusDoor[] doors)
    {
        int amount = 0;
        foreach (ShuttleBusDoor door in doors)
        {
            if (door.IsOpen)
            {
                amount++;
            }
        }
        return amount;
    }

    void OpenSide(ShuttleBusDoor[] doors, bool open)
    {
        if (doorsLocked)
            return;

        foreach (ShuttleBusDoor door in doors)
        {
            if(open)
            {
                door.Open();
            }
            else
            {
                door.Close();
            }
        }
    }

    /// <summary>
    /// With 3 left doors, index 4 becomes 4 - 3 = 1 and toggles right door 1. Indices 0 to 2 toggle
    /// left doors.
    /// </summary>
    public void ToggleDoor(int index)
    {
        if (doorsLocked)
            return;

        if(index >= leftDoors.Length)
        {
            index -= leftDoors.Length;
            if(!rightDoors[index].IsOpen)
            {
                rightDoors[index].Open();
                OpenSingleDoorEvent(rightDoors[index].transform);
            }
            else
            {
                rightDoors[index].Close();
                CloseSingleDoorEvent(rightDoors[index].transform);
            }

            return;
        }

        if (!leftDoors[index].IsOpen)
        {
            leftDoors[index].Open();
            OpenSingleDoorEvent(leftDoors[index].transform);
        }
        else
        {
            leftDoors[index].Close();
            CloseSingleDoorEvent(leftDoors[index].transform);
        }
    }

    #endregion

    /// <summary>
    /// Maps the rider count onto an integer from 0 to 10. With the default of 30, 14 riders give
    /// 4.67, which truncates to 4, and 45 riders give 15, which clamps to 10.
    /// </summary>
    void AmbienceEventSetup()
    {
        int count = passengers.Count;
        vehicleAudio.SetAmbienceParameter("Passengers_Ambience_Cobuse", (int)Mathf.Clamp((((float)count) / maxPassengerAudio) * 10f, 0f, 10f));
        Debug.Log(count + " " + (int)Mathf.Clamp((((float)count) / maxPassengerAudio) * 10f, 0f, 10f));
    }

    public void ToggleAnimators(bool state)
    {
        foreach (ShuttleBusDoor door in leftDoors)
        {
            // With keepAnimatorStateOnDisable set, disabling an animator holds each door in its
            // current pose instead of resetting it.
            door.Anim.keepAnimatorStateOnDisable = true;
            door.Anim.enabled = state;
        }

        foreach (ShuttleBusDoor door in rightDoors)
        {
            door.Anim.keepAnimatorStateOnDisable = true;
            door.Anim.enabled = state;
        }
    }

    /// <summary>
    /// Wires the area callback and caches both controllers before use. IsMoving and PassengerScore
    /// read vc, and Freeze and Unfreeze use vehicleController.
    /// </summary>
    public override void Awake()
    {
        despawnArea.SetAddedAction(DespawnAreaAdded);
        vc = GetComponent<NWH.VehiclePhysics2.VehicleController>();
        vehicleController = GetComponent<VehicleController>();
    }
}
