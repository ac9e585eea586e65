/*
 * Runs the passenger boarding stage of an aircraft operation, in which a random number of
 * passengers board through the terminal, a jetway or a shuttle bus. In single player,
 * StartStageInternal picks the count and runs setup, spawning and audio-area start directly. In
 * multiplayer the server picks the count, and the same steps run on each machine through numbered
 * checkpoints. Each event handler reached from ReceiveEvent either calls its Internal method at
 * once or, in multiplayer, sends a checkpoint whose registered action calls that Internal method.
 * Bus boarding moves through drive to terminal, fill bus, drive to parking spot and board plane,
 * and the stage completes once the plane count reaches the chosen total.
 */
using System;
using System.Collections.Generic;
using FishNet;
using FishNet.Object;
using JalroRen.Airport;
using JalroRen.Scenarios;
using JalroRen.UI;
using UnityEngine;
using Random = UnityEngine.Random;

public class OperationStage_LoadInPassengers : OperationStage
{
    private readonly ParkingSpot parkingSpot;
    private readonly Enums.PassengerType passengerType;
    private readonly FlightTask subtaskPassengerBusAmount;
    private readonly FlightTask subtaskPassengerPlaneAmount;
    /// <summary>
    /// Unity's integer Random.Range excludes its upper bound, so the passenger count is drawn from
    /// 40 to 59.
    /// </summary>
    private const int MinPassengerCount = 40;
    private const int MaxPassengerCount = 60;
    /// <summary>
    /// Total chosen at stage start. Multiplayer clients receive it from the Checkpoint1 sync data
    /// instead of drawing their own.
    /// </summary>
    private int passengerAmount;
    /// <summary>
    /// Counts bus boarding events and only drives the bus subtask's progress text.
    /// </summary>
    private int passengerAmountHandledBus;
    /// <summary>
    /// Counts plane boarding events and decides when the stage completes.
    /// </summary>
    private int passengerAmountHandledPlane;

    public OperationStage_LoadInPassengers(string name, Operation operation, FlightTask flightTask, ParkingSpot parkingSpot, Enums.PassengerType passengerType) : base(name, operation, flightTask)
    {
        this.parkingSpot = parkingSpot;
        this.passengerType = passengerType;
        // Both subtasks are looked up once here, so later progress updates reuse the same objects.
        subtaskPassengerBusAmount = flightTask.GetSubtask(Enums.SubtaskType.PassengerBusAmount);
        subtaskPassengerPlaneAmount = flightTask.GetSubtask(Enums.SubtaskType.PassengerPlaneAmount);
    }

    protected override void StartStageInternal()
    {
        base.StartStageInternal();
        
        // Only single player starts here. In multiplayer the stage starts through ServerStartStage
        // and the checkpoint actions.
        if (LocalNetworkManager.GetInstance().MultiplayerEnabled == false)
        {
            passengerAmount = Random.Range(MinPassengerCount, MaxPassengerCount);
            InitializeStage();
            // Spawning runs before ClientSpawnPassengersInternal, matching the multiplayer order
            // where the server spawns before clients start their audio and bus areas.
            SpawnPassengersInternal();
            ClientSpawnPassengersInternal();
        }
    }

    /// <summary>
    /// Only bus boarding has a GPS target, the bus area of the gate for this parking spot. The
    /// terminal and jetway types return null.
    /// </summary>
    protected override Transform SetGPSTarget()
    {
        Transform targetTransform = null;
        
        if (passengerType == Enums.PassengerType.Bus)
        {
            targetTransform = PassengerManager.GetInstance().GetPassengerGate(parkingSpot).GetBusArea().transform;
        }
        
        return targetTransform;
    }

    private void InitializeStage()
    {
        FlightTask.Active();
        // The left front door is locked while boarding and unlocked again in Complete.
        Operation.Plane.GetDoor(Enums.DoorPlace.LeftFront).DisableInteraction();
    }

    private void SpawnPassengersInternal()
    {
        PassengerManager passengerManager = PassengerManager.GetInstance();

        // Progress text starts at zero out of the total, for example "0/47".
        subtaskPassengerPlaneAmount.UpdateExtraTextServerCall($"{0}/{passengerAmount}");
        
        switch (passengerType)
        {
            case Enums.PassengerType.Terminal:
                // Terminal and jetway boarding start the plane subtask at once. Bus boarding
                // starts DriveBusToTerminal instead and activates the plane subtask only after the
                // parking spot is reached.
                subtaskPassengerPlaneAmount.SetStateServerCall(FlightTask.TaskState.InProgress);
                passengerManager.SpawnInTerminal(parkingSpot, Operation.Plane, Operation.Plane.GetPassengerSpawnPoint().position, passengerAmount, Operation.Plane.AddPassengerForce);
                break;
            case Enums.PassengerType.Bus:
                subtaskPassengerBusAmount.UpdateExtraTextServerCall($"{0}/{passengerAmount}");
                FlightTask.GetSubtask(Enums.SubtaskType.DriveBusToTerminal).SetStateServerCall(FlightTask.TaskState.InProgress);
                passengerManager.SpawnToBus(Operation.Plane, parkingSpot, passengerAmount);
                break;
            case Enums.PassengerType.Jetway:
                subtaskPassengerPlaneAmount.SetStateServerCall(FlightTask.TaskState.InProgress);
                passengerManager.SpawnInJetWayToPlane(parkingSpot, Operation.Plane, passengerAmount, Operation.Plane.AddPassengerForce);
                break;
        }

        // The despawn area stays active for the whole stage and is stopped in Complete.
        Operation.Plane.StartPassengerDespawnArea();
    }

    /// <summary>
    /// Starts the per-machine checks. Bus boarding starts the gate bus area, jetway boarding starts
    /// the jetway audio areas, and terminal boarding only gets the plane and manager audio checks
    /// added below.
    /// </summary>
    private void ClientSpawnPassengersInternal()
    {
        PassengerManager passengerManager = PassengerManager.GetInstance();

        switch (passengerType)
        {
            case Enums.PassengerType.Bus:
                passengerManager.GetPassengerGate(parkingSpot).StartBusArea();
                break;
            case Enums.PassengerType.Jetway:
                AudioAreasStartChecking(parkingSpot.Jetway.GetPassengerAudioAreas());
                break;
        }
        
        AudioAreasStartChecking(Operation.Plane.GetPassengerAudioAreas());
        
        passengerManager.AudioAreasStartChecking();
    }

    private void UpdatePassengerAmount()
    {
        // In multiplayer the count is not changed here. Checkpoint3 is relayed by
        // ServerUpdatePassengersCount, so every client increments through
        // ClientUpdatePassengersCount.
        if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
        {
            ClientSyncProgress(Enums.MultiplayerStageCheckpoint.Checkpoint3);
            return;
        }
            
        UpdatePassengerAmountInternal();
    }
    
    private void UpdatePassengerAmountInBus()
    {
        // Multiplayer routes this bus count update through Checkpoint7, which ends in
        // ClientUpdatePassengersInBusCount on each client.
        if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
        {
            ClientSyncProgress(Enums.MultiplayerStageCheckpoint.Checkpoint7);
            return;
        }
        
        UpdatePassengerAmountInBusInternal();
    }

    private void PassengersLoadIntoBusFinished()
    {
        if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
        {
            ClientSyncProgress(Enums.MultiplayerStageCheckpoint.Checkpoint4);
            return;
        }
            
        PassengersLoadIntoBusFinishedInternal();
    }
    
    /// <summary>
    /// Runs when the bus is full. It starts the parking spot's bus area, closes the fill subtask,
    /// makes driving to the parking spot the active subtask and clears the flight's map path
    /// target.
    /// </summary>
    private void PassengersLoadIntoBusFinishedInternal()
    {
        parkingSpot.StartBusArea();
        subtaskPassengerBusAmount.Complete();
        FlightTask.GetSubtask(Enums.SubtaskType.DriveBusToParkingSpot).Active();
        MapViewController.RemovePathTarget(FlightTask.Flight);
    }

    private void PassengersParkingSpotReached()
    {
        if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
        {
            ClientSyncProgress(Enums.MultiplayerStageCheckpoint.Checkpoint5);
            return;
        }
            
        PassengersParkingSpotReachedInternal();
    }
    
    /// <summary>
    /// Runs when the bus reaches the plane. It stops and clears the parking spot area, then hands
    /// progress to the plane boarding subtask.
    /// </summary>
    private void PassengersParkingSpotReachedInternal()
    {
        parkingSpot.StopBusArea();
        parkingSpot.ClearArea();
        FlightTask.GetSubtask(Enums.SubtaskType.DriveBusToParkingSpot).Complete();
        subtaskPassengerPlaneAmount.Active();
    }

    private void UpdatePassengerAmountInternal()
    {
        passengerAmountHandledPlane++;
        subtaskPassengerPlaneAmount.UpdateExtraTextServerCall($"{passengerAmountHandledPlane}/{passengerAmount}");

        // With a total of 47, the 47th boarding event completes both the subtask and the stage.
        if (passengerAmountHandledPlane >= passengerAmount)
        {
            subtaskPassengerPlaneAmount.Complete();
            Complete();
        }
    }
    
    private void UpdatePassengerAmountInBusInternal()
    {
        passengerAmountHandledBus++;
        // Only the text changes here. The bus fill subtask is completed by the
        // PassengerLoadIntoBusFinished event, not by this counter.
        subtaskPassengerBusAmount.UpdateExtraTextServerCall($"{passengerAmountHandledBus}/{passengerAmount}");
    }

    private void PassengersGateReached()
    {
        if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
        {
            ClientSyncProgress(Enums.MultiplayerStageCheckpoint.Checkpoint6);
            return;
        }
            
        PassengersGateReachedInternal();
    }

    /// <summary>
    /// Runs when the bus reaches the terminal gate. It stops the gate's bus area and starts the bus
    /// fill subtask.
    /// </summary>
    private void PassengersGateReachedInternal()
    {
        PassengerManager.GetInstance().GetPassengerGate(parkingSpot).StopBusArea();
        FlightTask.GetSubtask(Enums.SubtaskType.DriveBusToTerminal).Complete();
        subtaskPassengerBusAmount.Active();
    }

    public override bool ReceiveEvent(Enums.OperationStage operationStage, object ob = null)
    {
        // The base handler gets only the stage, not the extra object.
        base.ReceiveEvent(operationStage);

        switch (operationStage)
        {
            // The first four cases return true. The gate-reached and shuttle bus scoring cases
            // break and return false.
            case Enums.OperationStage.PassengerLoadIn:
                UpdatePassengerAmount();
                return true;
            case Enums.OperationStage.PassengerLoadIntoBus:
                UpdatePassengerAmountInBus();
                return true;
            case Enums.OperationStage.PassengerLoadIntoBusFinished:
                PassengersLoadIntoBusFinished();
                return true;
            case Enums.OperationStage.PassengerLoadIntoBusParkingSpotReached:
                PassengersParkingSpotReached();
                return true;
            case Enums.OperationStage.PassengerLoadIntoBusGateReached:
                PassengersGateReached();
                break;
            case Enums.OperationStage.ShuttleBusDoorOpened:
                // Each such event adds one action point to the stage score.
                operationScore.AddActionPoints(Enums.ScoreSystemAction.ShuttleBus_OpenDoorDriving, 1.0f);
                break;
            case Enums.OperationStage.ShuttleBusAggressiveDriver:
                operationScore.AddActionPoints(Enums.ScoreSystemAction.ShuttleBus_AggressivDriver, 1.0f);
                break;
        }
        
        return false;
    }

    /// <summary>
    /// Undoes the start-up steps: despawn area, door lock and every audio check that was started.
    /// base.Complete runs last.
    /// </summary>
    public override void Complete()
    {
        Operation.Plane.StopPassengerDespawnArea();
        FlightTask.Complete();
        UIAudio.Instance.CompleteMainTask();
        Operation.Plane.GetDoor(Enums.DoorPlace.LeftFront).EnableInteraction();
        
        if (passengerType == Enums.PassengerType.Jetway)
        {
            AudioAreasStopChecking(parkingSpot.Jetway.GetPassengerAudioAreas());
        }
        
        AudioAreasStopChecking(Operation.Plane.GetPassengerAudioAreas());
        
        PassengerManager.GetInstance().AudioAreasStopChecking();

        base.Complete();
    }
    
    /// <summary>
    /// Calls StartChecking on each area in the list, in list order.
    /// </summary>
    private static void AudioAreasStartChecking(List<PassengerAudioArea> passengerAudioAreas)
    {
        foreach (var passengerAudioArea in passengerAudioAreas)
        {
            passengerAudioArea.StartChecking();
        }
    }
    
    private static void AudioAreasStopChecking(List<PassengerAudioArea> passengerAudioAreas)
    {
        foreach (var passengerAudioArea in passengerAudioAreas)
        {
            passengerAudioArea.StopChecking();
        }
    }

    protected override void SetOperationScore()
    {
        // Scores for this stage are recorded under the LoadInPassengers operation.
        operationScore = new OperationScore(Enums.ScoreSystemOperation.LoadInPassengers);
    }

    protected override void CalculateScore()
    {
        // Only jetway boarding earns an action point here. Terminal and bus boarding add nothing
        // in this method.
        if (passengerType == Enums.PassengerType.Jetway)
        {
            operationScore.AddActionPoints(Enums.ScoreSystemAction.JetWay_LoadInPassengers, 1);
        }
    }
    
    /*
     * Multiplayer Methods
     */

    [Server]
    protected override void ServerStartStage()
    {
        if (!InstanceFinder.IsServer)
        {
            InstanceFinder.NetworkManager.LogWarning($"Cannot complete action {nameof(ServerStartStage)} because server is not active.");
            return;
        }

        // The server draws the count once and sends it with Checkpoint1 before the base start
        // logic runs, so every client uses the same total.
        ServerSyncProgress(Enums.MultiplayerStageCheckpoint.Checkpoint1, new OperationStageMultiplayerSyncManager.SyncData
        {
            IntFirstValue = Random.Range(MinPassengerCount, MaxPassengerCount)
        });
        
        base.ServerStartStage();
    }

    /// <summary>
    /// The server handles Checkpoints 2 and 3, while clients handle 1 to 7. Checkpoint1 initializes
    /// each client and stores the count, then the client reports ready for Checkpoint2. The server
    /// spawns and broadcasts Checkpoint2, which starts the client audio and bus areas.
    /// </summary>
    protected override void SetupCheckpointActions()
    {
        base.SetupCheckpointActions();
        
        if (InstanceFinder.IsServer)
        {
            serverCheckpointActionsLookup.Add(Enums.MultiplayerStageCheckpoint.Checkpoint2, ServerSpawnPassengers);
            serverCheckpointActionsLookup.Add(Enums.MultiplayerStageCheckpoint.Checkpoint3, ServerUpdatePassengersCount);
        }
        
        if (InstanceFinder.IsClient)
        {
            observerCheckpointActionsLookup.Add(Enums.MultiplayerStageCheckpoint.Checkpoint1, ClientInitializeStage);
            observerCheckpointActionsLookup.Add(Enums.MultiplayerStageCheckpoint.Checkpoint2, ClientSpawnPassengers);
            observerCheckpointActionsLookup.Add(Enums.MultiplayerStageCheckpoint.Checkpoint3, ClientUpdatePassengersCount);
            observerCheckpointActionsLookup.Add(Enums.MultiplayerStageCheckpoint.Checkpoint4, ClientPassengersLoadIntoBusFinished);
            observerCheckpointActionsLookup.Add(Enums.MultiplayerStageCheckpoint.Checkpoint5, ClientPassengersParkingSpotReached);
            observerCheckpointActionsLookup.Add(Enums.MultiplayerStageCheckpoint.Checkpoint6, ClientPassengersGateReachedReached);
            observerCheckpointActionsLookup.Add(Enums.MultiplayerStageCheckpoint.Checkpoint7, ClientUpdatePassengersInBusCount);
        }
    }

    [Server]
    private void ServerSpawnPassengers(OperationStageMultiplayerSyncManager.SyncData syncData)
    {
        if (!InstanceFinder.IsServer)
        {
            InstanceFinder.NetworkManager.LogWarning($"Cannot complete action {nameof(ServerSpawnPassengers)} because server is not active.");
            return;
        }
        
        // Passengers spawn only on the server. The broadcast that follows lets clients start their
        // local checks.
        SpawnPassengersInternal();
        ServerSyncProgress(Enums.MultiplayerStageCheckpoint.Checkpoint2);
    }
    
    [Server]
    private void ServerUpdatePassengersCount(OperationStageMultiplayerSyncManager.SyncData syncData)
    {
        if (!InstanceFinder.IsServer)
        {
            InstanceFinder.NetworkManager.LogWarning($"Cannot complete action {nameof(ServerSpawnPassengers)} because server is not active.");
            return;
        }
        
        // The server does no counting itself. It forwards Checkpoint3 so each client's counter
        // advances.
        ServerSyncProgress(Enums.MultiplayerStageCheckpoint.Checkpoint3);
    }
    
    [Client]
    private void ClientInitializeStage(OperationStageMultiplayerSyncManager.SyncData syncData)
    {
        if (!InstanceFinder.IsClient)
        {
            InstanceFinder.NetworkManager.LogWarning($"Cannot complete action {nameof(ClientInitializeStage)} because client is not active.");
            return;
        }
        
        InitializeStage();
        // The count is stored after InitializeStage but before readiness is reported, so it is set
        // before the server spawns and broadcasts Checkpoint2.
        passengerAmount = syncData.IntFirstValue;
        NotifyAboutReadiness(Enums.MultiplayerStageCheckpoint.Checkpoint2);
    }
    
    [Client]
    private void ClientUpdatePassengersCount(OperationStageMultiplayerSyncManager.SyncData syncData)
    {
        if (!InstanceFinder.IsClient)
        {
            InstanceFinder.NetworkManager.LogWarning($"Cannot complete action {nameof(ClientInitializeStage)} because client is not active.");
            return;
        }
        
        // Each client keeps its own plane counter and completes the stage when it reaches the
        // synced total.
        UpdatePassengerAmountInternal();
    }
    
    [Client]
    private void ClientSpawnPassengers(OperationStageMultiplayerSyncManager.SyncData syncData)
    {
        if (!InstanceFinder.IsClient)
        {
            InstanceFinder.NetworkManager.LogWarning($"Cannot complete action {nameof(ClientInitializeStage)} because client is not active.");
            return;
        }
        
        ClientSpawnPassengersInternal();
    }

    [Client]
    private void ClientPassengersParkingSpotReached(OperationStageMultiplayerSyncManager.SyncData syncData)
    {
        if (!InstanceFinder.IsClient)
        {
            InstanceFinder.NetworkManager.LogWarning($"Cannot complete action {nameof(ClientInitializeStage)} because client is not active.");
            return;
        }
        
        // Each client applies the parking spot transition locally after the server's broadcast.
        PassengersParkingSpotReachedInternal();
    }
    
    [Client]
    private void ClientPassengersGateReachedReached(OperationStageMultiplayerSyncManager.SyncData obj)
    {
        if (!InstanceFinder.IsClient)
        {
            InstanceFinder.NetworkManager.LogWarning($"Cannot complete action {nameof(ClientInitializeStage)} because client is not active.");
            return;
        }
        
        PassengersGateReachedInternal();
    }

    [Client]
    private void ClientPassengersLoadIntoBusFinished(OperationStageMultiplayerSyncManager.SyncData syncData)
    {
        if (!InstanceFinder.IsClient)
        {
            InstanceFinder.NetworkManager.LogWarning($"Cannot complete action {nameof(ClientInitializeStage)} because client is not active.");
            return;
        }
        
        // Each client applies the bus-full transition locally, including clearing its map path
        // target.
        PassengersLoadIntoBusFinishedInternal();
    }
    
    [Client]
    private void ClientUpdatePassengersInBusCount(OperationStageMultiplayerSyncManager.SyncData syncData)
    {
        if (!InstanceFinder.IsClient)
        {
            InstanceFinder.NetworkManager.LogWarning($"Cannot complete action {nameof(ClientInitializeStage)} because client is not active.");
            return;
        }
        
        UpdatePassengerAmountInBusInternal();
    }
}
