/*
 * Spawns and tracks NPC passengers for aircraft boarding and unloading, and ticks each of them
 * every frame through Updater. Removal is deferred: NPCs are queued in toDestroy and removed and
 * destroyed at the start of the next Update. Most route methods first find the PassengerGate whose
 * gate matches the parking spot, then start a coroutine that creates the requested number of NPCs
 * one at a time, spawnDelay seconds apart. On a multiplayer server each NPC is also spawned over
 * the network. Bus transfers are handed to the gate or the parking spot, and the audio areas can
 * be switched on and off together.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using FishNet;
using JalroRen.Airport;
using UnityEngine;

public class PassengerManager : MonoBehaviour
{
    /// <summary>
    /// Set unconditionally in Awake, so the most recently awakened manager becomes the instance.
    /// </summary>
    private static PassengerManager instance;

    /// <summary>
    /// Seconds between consecutive NPCs in a spawn batch.
    /// </summary>
    [SerializeField]
    private float spawnDelay = 1.5f;

    [SerializeField]
    private List<PassengerGate> spawnPoints;

    [SerializeField]
    private List<PassengerAudioArea> passengerAudioAreas;

    /// <summary>
    /// Each batch NPC is created from a randomly chosen entry in this list.
    /// </summary>
    [SerializeField]
    private List<Enums.Prefab> npcPrefabs;

    [SerializeField]
    private bool terminalSpawn;

    private List<NPCCharacter> npcList = new();
    /// <summary>
    /// NPCs waiting to be removed from npcList and destroyed at the start of the next Update.
    /// </summary>
    private List<NPCCharacter> toDestroy = new();

    public static PassengerManager GetInstance()
    {
        return instance;
    }

    public List<PassengerGate> GetSpawnPoints()
    {
        return spawnPoints;
    }

    public bool GetTerminalSpawn()
    {
        return terminalSpawn;
    }

    public void AddToDestroy(NPCCharacter character)
    {
        // Queuing lets an NPC ask for removal from inside its own Updater call without npcList
        // changing during the foreach, which would throw.
        toDestroy.Add(character);
    }

    public bool ContainsPassenger(NPCCharacter character)
    {
        return npcList.Contains(character);
    }

    public float GetSpawnDelay()
    {
        return spawnDelay;
    }

    private void Awake()
    {
        instance = this;
    }

    private void Update()
    {
        // Removal runs before the tick loop, so an NPC queued in one frame never gets Updater
        // again.
        foreach (var npc in toDestroy)
        {
            npcList.Remove(npc);
            Destroy(npc.gameObject);
        }
        
        toDestroy.Clear();
        
        foreach (var npc in npcList)
        {
            npc.Updater();
        }
    }

    public PassengerGate GetPassengerGate(ParkingSpot parkingSpot)
    {
        foreach (var point in spawnPoints)
        {
            // Gates are matched by comparing the gate value from each spawn point with the parking
            // spot's; the first match wins, and null sends callers into an error log and early
            // return.
            if (point.GetPassengerGate() == parkingSpot.GetPassengerGate())
            {
                return point;                
            }
        }

        return null;
    }

    public void AddToNPCList(NPCCharacter npc)
    {
        npcList.Add(npc);
    }

    public void SpawnInTerminal(ParkingSpot parkingSpot, Plane plane, Vector3 finalPoint, int amount, Action<NPCCharacter> onForceDespawn, float startDelay = 5)
    {
        PassengerGate gate = GetPassengerGate(parkingSpot);
        if (gate == null)
        {
            Debug.LogError(" Passenger Gate wasnt set for " + parkingSpot.name);
            return;
        }
        
        // Boarding route: start at the gate's spawn point, walk the points before the plane, end
        // at finalPoint, beginning after the default 5-second delay.
        StartCoroutine(SpawnNPC(Enums.OperationStage.PassengerLoadIn, gate.GetPointsBeforePlanePosition(), gate.GetSpawnPoint().position, finalPoint, plane, amount, onForceDespawn, null, startDelay));
    }

    public void SpawnInTerminal(List<Vector3> beforePoints, Vector3 spawnPoint, Vector3 finalPoint, Plane plane, int amount, Action<NPCCharacter> onForceDespawn, float startDelay = 5)
    {
        StartCoroutine(SpawnNPC(Enums.OperationStage.PassengerLoadIn, beforePoints, spawnPoint, finalPoint, plane, amount, onForceDespawn, null, startDelay));
    }
    
    public void SpawnInPlaneToTerminal(ParkingSpot parkingSpot, Plane plane, int amount, Action<NPCCharacter> onForceDespawn)
    {
        PassengerGate gate = GetPassengerGate(parkingSpot);
        if (gate == null)
        {
            Debug.LogError(" Passenger Gate wasnt set for " + parkingSpot.name);
            return;
        }

        // Unloading route: start at the plane's passenger spawn point, follow the gate's
        // after-plane points, end at the gate's despawn point.
        StartCoroutine(SpawnNPC(Enums.OperationStage.PassengerLoadOut, gate.GetPointsAfterPlanePosition(), plane.GetPassengerSpawnPoint().position, gate.GetDespawnPoint().position, plane, amount, onForceDespawn));
    }

    public void SpawnInPlaneToBus(Vector3 destination, Plane plane, int amount, ParkingSpot parkingSpot, Action<NPCCharacter> onForceDespawn)
    {
        PassengerGate gate = GetPassengerGate(parkingSpot);
        if (gate == null)
        {
            Debug.LogError(" Passenger Gate wasnt set for " + parkingSpot.name);
            return;
        }

        // No intermediate points; the gate is passed as the destination place along with the bus
        // destination.
        StartCoroutine(SpawnNPC(Enums.OperationStage.PassengerLoadOut, null, plane.GetPassengerSpawnPoint().position, destination, plane, amount, onForceDespawn, gate));
    }

    public void SpawnInPlaneToJetWay(ParkingSpot parkingSpot, Plane plane, int amount, Action<NPCCharacter> onForceDespawn)
    {
        // The gate is only checked for existence; the route itself runs from the plane to the
        // jetway's despawn point.
        if (GetPassengerGate(parkingSpot) == null)
        {
            Debug.LogError(" Passenger Gate wasnt set for " + parkingSpot.name);
            return;
        }
        StartCoroutine(SpawnNPC(Enums.OperationStage.PassengerLoadOut, null, plane.GetPassengerSpawnPoint().position, parkingSpot.Jetway.GetPassengerDespawnPoint(), plane, amount, onForceDespawn)); 
    }
    
    public void SpawnInJetWayToPlane(ParkingSpot parkingSpot, Plane plane, int amount, Action<NPCCharacter> onForceDespawn)
    {
        StartCoroutine(SpawnNPC(Enums.OperationStage.PassengerLoadOut, null, parkingSpot.Jetway.GetPassengerSpawnPoint(), plane.GetPassengerDespawnPoint().position, plane, amount, onForceDespawn)); 
    }

    public NPCCharacter SpawnNPC(Vector3 spawnPoint, Transform destinationPoint, Enums.Prefab prefabs, Action<NPCCharacter> onForceDespawn)
    {
        var npc = EntityManager.GetInstance().CreateObject(prefabs, spawnPoint, transform).GetComponent<NPCCharacter>();
        // The NPC is tracked before the network spawn and before its own Spawn, so it is ticked
        // from the next frame on.
        npcList.Add(npc);
        
        // Only the server in multiplayer mode spawns over the network; single-player instances
        // keep a local object only.
        if (LocalNetworkManager.GetInstance().MultiplayerEnabled && InstanceFinder.IsServer)
            InstanceFinder.ServerManager.Spawn(npc.gameObject);
        
        npc.Spawn();
        npc.StartForceDespawnTimer(onForceDespawn);
        npc.SetDestinationTransform(destinationPoint);
        return npc;
    }

    public NPCCharacter SpawnNPC(Plane plane, Vector3 spawnPoint, Transform destinationPoint, Enums.Prefab prefabs, Action<NPCCharacter> onForceDespawn)
    {
        var npc = EntityManager.GetInstance().CreateObject(prefabs, spawnPoint, transform).GetComponent<NPCCharacter>();
        npcList.Add(npc);
        // Same as the overload above, except the plane code is set before the NPC is spawned.
        npc.SetPlaneCode(plane);
        
        if (LocalNetworkManager.GetInstance().MultiplayerEnabled && InstanceFinder.IsServer)
            InstanceFinder.ServerManager.Spawn(npc.gameObject);
        
        npc.Spawn();
        npc.StartForceDespawnTimer(onForceDespawn);
        npc.SetDestinationTransform(destinationPoint);
        return npc;
    }

    private IEnumerator SpawnNPC(Enums.OperationStage stage, List<Vector3> beforePoints, Vector3 spawnPoint, Vector3 finalPoint, Plane plane, int amount, Action<NPCCharacter> onForceDespawn, DestinationPlace destinationPlace = null, float startDelay = 0) 
    {
        // The coroutine's default delay is 0; the SpawnInTerminal overloads pass 5 seconds.
        yield return new WaitForSeconds(startDelay);
        
        EntityManager entityManager = EntityManager.GetInstance();

        int spawned = 0;

        while (spawned < amount)
        {
            // Random.Range with int arguments excludes the upper bound, giving 0 to Count-1; an
            // empty prefab list makes the indexer throw.
            var index = UnityEngine.Random.Range(0, npcPrefabs.Count);
            var npc = entityManager.CreateObject(npcPrefabs[index], spawnPoint, transform).GetComponent<NPCCharacter>();
            npcList.Add(npc);
            spawned++;

            // Route order: the before-points in sequence, then the final point last.
            if (beforePoints != null)
            {
                npc.AddDestinationPoints(beforePoints);
            }
            
            npc.AddDestinationPoint(finalPoint);
            
            npc.SetPlaneCode(plane);
            npc.SetDestinationPlace(destinationPlace);
            npc.StartMoving();
            
            // The network spawn happens after the route, plane and destination place are set.
            if (LocalNetworkManager.GetInstance().MultiplayerEnabled && InstanceFinder.IsServer)
                InstanceFinder.ServerManager.Spawn(npc.gameObject);
            
            npc.Spawn();
            npc.StartForceDespawnTimer(onForceDespawn);
            
            // Example: amount 3 and spawnDelay 1.5 create NPCs at startDelay, +1.5 and +3.0
            // seconds, then wait once more before ending; an amount of 0 or less creates none.
            yield return new WaitForSeconds(spawnDelay);
        }
    }
    
    public void SpawnToBus(Plane plane, ParkingSpot parkingSpot, int amount)
    {
        PassengerGate gate = GetPassengerGate(parkingSpot);
        if (gate == null)
        {
            Debug.LogError(" Passenger Gate wasnt set for " + parkingSpot.name);
            return;
        }
        
        // The gate takes over the bus transfer; nothing is spawned here.
        gate.AddBusTransfer(plane, parkingSpot, amount, true);
    }
    
    public void SpawnFromPlaneToBus(Plane plane, ParkingSpot parkingSpot, int amount)
    {
        if (GetPassengerGate(parkingSpot) == null)
        {
            Debug.LogError(" Passenger Gate wasnt set for " + parkingSpot.name);
            return;
        }
        
        // The gate is only checked for existence; the transfer is queued on the parking spot
        // itself.
        parkingSpot.AddBusTransfer(plane, parkingSpot, amount, true);
    }

    public void AudioAreasStartChecking()
    {
        foreach (var passengerAudioArea in passengerAudioAreas)
        {
            // Entries whose objects have been destroyed compare equal to null; they are logged and
            // skipped, and the loop continues with the rest.
            if (passengerAudioArea != null)
            {
                passengerAudioArea.StartChecking();
                continue;
            }
            
            Debug.LogError("There is Removed Audio Area on scene which should be repaired or removed");
        }
    }
    
    public void AudioAreasStopChecking()
    {
        foreach (var passengerAudioArea in passengerAudioAreas)
        {
            // Uses the same null handling as AudioAreasStartChecking, but stops checking instead.
            if (passengerAudioArea != null)
            {
                passengerAudioArea.StopChecking();
                continue;
            }
            Debug.LogError("There is Removed Audio Area on scene which should be repaired or removed");
        }
    }
}
