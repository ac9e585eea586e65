/*
 * Runs a passenger gate for shuttle bus transfers. Boarding requests queue through AddBusTransfer,
 * and a coroutine pairs the oldest request with the first free bus in the bus area. It then spawns
 * passengers in the terminal to walk to that bus and reports a scenario event. A bus arriving with
 * passengers for this gate is unloaded toward the despawn point instead. NPCs reaching the despawn
 * area are despawned once the scenario accepts their load-out event.
 */
using JalroRen.Airport;
using JalroRen.Scenarios;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PassengerGate : DestinationPlace
{
    [SerializeField] private Enums.PassengerGate passengerExit;
    [SerializeField] private Transform spawnPoint;
    [SerializeField] private Transform despawnPoint;
    [SerializeField] private CheckArea despawnArea;
    [SerializeField] private List<Transform> pointsBeforePlane;
    [SerializeField] private List<Transform> pointsAfterPlane;

    /// <summary>
    /// Pending requests, served oldest first by the coroutine.
    /// </summary>
    private List<BusTransfer> busTransfers = new List<BusTransfer>();
    /// <summary>
    /// Buses waiting in the bus area, added and removed by the bus area callbacks.
    /// </summary>
    private List<ShuttleBus> freeBuses = new List<ShuttleBus>();
    /// <summary>
    /// Non-null while the transfer coroutine runs, so that only one is started at a time.
    /// </summary>
    private Coroutine busTransferCoroutine;

    public Enums.PassengerGate GetPassengerGate()
    {
        return passengerExit;
    }

    public Transform GetDespawnPoint() {
        return despawnPoint;
    }
    public Transform GetSpawnPoint()
    {
        return spawnPoint;
    }
    public CheckArea GetBusArea()
    {
        return busArea;
    }

    public List<Vector3> GetPointsBeforePlanePosition() {
        return GetListPosition(pointsBeforePlane);
    }
    public List<Vector3> GetPointsAfterPlanePosition() {
        return GetListPosition(pointsAfterPlane);
    }


    protected override void Awake() {
        base.Awake();
        // Both areas are optional, and only the despawn area begins checking here.
        if (busArea != null) {
            busArea.SetAddedAction(BusAreaAdded);
            busArea.SetRemovedAction(BusAreaRemoved);
        }

        if (despawnArea != null) {
            despawnArea.SetAddedAction(DespawnAreaAdded);
            despawnArea.StartChecking();
        }
    }

    /// <summary>
    /// Copies positions at call time, so later movement of the transforms does not change the
    /// returned list.
    /// </summary>
    List<Vector3> GetListPosition(List<Transform> transforms) {
        List<Vector3> transformsPosition = new List<Vector3>();
        foreach (Transform transform in transforms) {
            transformsPosition.Add(transform.position);
        }
        return transformsPosition;
    }

    #region Bus transfer

    public void AddBusTransfer(Plane plane, ParkingSpot parkingSpot, int amount, bool loadIn) {
        busTransfers.Add(new BusTransfer(plane, parkingSpot, amount, loadIn));
        // A running coroutine picks up the new entry on its next pass, so a second one is not
        // started.
        if (busTransferCoroutine == null) {
            busTransferCoroutine = StartCoroutine(BusTransfer());
        }
    }

    public void RemoveFirstBusTransfer() {
        busTransfers.RemoveAt(0);
    }

    /// <summary>
    /// Polls every 0.1 seconds until the queue is empty, and a request simply waits while no bus is
    /// free. Clearing the handle at the end lets the next AddBusTransfer restart it.
    /// </summary>
    IEnumerator BusTransfer() {
        while(busTransfers.Count > 0) {
            if (freeBuses.Count > 0) {
                ShuttleBus selectedBus = freeBuses[0];
                freeBuses.Remove(selectedBus);

                BusTransfer currentBusTransfer = busTransfers[0];

                // The bus is frozen and its seats reset before any passengers are spawned for it.
                selectedBus.Freeze();
                selectedBus.ResetSpawnSeats();

                // The request was already read into currentBusTransfer, so dequeuing it here still
                // leaves its plane and amount for the spawn call.
                RemoveFirstBusTransfer();
                PassengerManager.GetInstance().SpawnInTerminal(GetPointsBeforePlanePosition(),
                                                                spawnPoint.position,
                                                                selectedBus.GetPassengerDespawn().position,
                                                                currentBusTransfer.GetPlane(),
                                                                currentBusTransfer.GetAmount(),
                                                                selectedBus.AddPassengerForce,
                                                                5f);
                // The bus is told how many passengers to expect, matching the amount just spawned.
                selectedBus.StartDespawnArea(currentBusTransfer.GetAmount());
                ScenarioSystem.GetInstance().SendEvent(currentBusTransfer.GetPlane(), Enums.OperationStage.PassengerLoadIntoBusGateReached);
            }
            yield return new WaitForSeconds(0.1f);
        }
        busTransferCoroutine = null;
    }

    private void BusAreaAdded(CheckObject obj) {
        ShuttleBus shuttleBus = obj.GetOwner() as ShuttleBus;
        // Only a bus carrying passengers whose destination is this gate is unloaded. An empty bus,
        // or one bound elsewhere, joins the free list instead.
        if (shuttleBus.HasPassengers() && shuttleBus.GetDestinationPlace().Equals(this)) {
            ScenarioSystem.GetInstance().SendEvent(shuttleBus.GetPassengersPlane(), Enums.OperationStage.PassengerLoadOutBusGateReached);
            shuttleBus.Freeze();
            shuttleBus.ResetSpawnSeats();

            // The unloading route follows the after-plane points in list order and ends at
            // despawnPoint.
            List<Vector3> despawnPath = new List<Vector3>();
            foreach (var path in pointsAfterPlane) {
                despawnPath.Add(path.position);
            }
            despawnPath.Add(despawnPoint.position);
            shuttleBus.StartSpawningNPC(despawnPath, AddPassengerForce);
        } else {
            freeBuses.Add(shuttleBus);
        }
    }

    private void BusAreaRemoved(CheckObject obj) {
        // List.Remove returns false without error when the bus was never free, as with one that
        // was unloading.
        freeBuses.Remove(obj.GetOwner() as ShuttleBus);
    }

    #endregion

    #region Passenger despawn

    private void DespawnAreaAdded(CheckObject checkObject) {
        NPCCharacter npc = checkObject.GetOwner() as NPCCharacter;
        // The short-circuit means the event is sent only for NPCs not yet counted, and the despawn
        // happens only when SendEvent returns true.
        if (!npc.GetCounted() && ScenarioSystem.GetInstance().SendEvent(npc.GetPlane(), Enums.OperationStage.PassengerLoadOut)) {
            npc.Despawn();
        }
    }

    /// <summary>
    /// Applies the same check as the despawn area and is handed to StartSpawningNPC as a callback.
    /// </summary>
    public void AddPassengerForce(NPCCharacter npc) {
        if (!npc.GetCounted() && ScenarioSystem.GetInstance().SendEvent(npc.GetPlane(), Enums.OperationStage.PassengerLoadOut)) {
            npc.Despawn();
        }
    }

    #endregion
}
