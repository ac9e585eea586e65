/*
 * Runs the turnaround stage in which passengers leave the aircraft for the terminal, the jetway or
 * a shuttle bus, counts them and completes once all have reached the gate. In single player,
 * StartStageInternal picks the count and runs initialisation, spawning and area setup back to back
 * on this machine. In multiplayer the server picks the count and sends Checkpoint1. Clients
 * initialise and report readiness at Checkpoint2, and the server then spawns and rebroadcasts
 * Checkpoint2 so clients start their areas. Each progress event from ReceiveEvent either runs its
 * Internal method directly or, when multiplayer is enabled, sends a checkpoint whose observer
 * action runs that same Internal method on clients.
 */
using FishNet;
using FishNet.Object;
using JalroRen.Airport;
using JalroRen.Scenarios;
using static JalroRen.Scenarios.OperationStageMultiplayerSyncManager;
using JalroRen.UI;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Stage for turn around operation. This is where the passengers are loaded out of the aircraft (to the terminal, jetway or shuttle bus).
/// </summary>
public class OperationStage_LoadOutPassengers : OperationStage
{
    /// <summary>
    /// Random.Range with ints excludes the upper bound, so the rolled passenger count is 40 to 59.
    /// </summary>
    const int MinPassengerCount = 40;
    const int MaxPassengerCount = 60;

    ParkingSpot parkingSpot;

    FlightTask subtaskPassengerAmountToBus;
    FlightTask subtaskPassengerAmountToGate;
    FlightTask subtaskDriveBusToParkingSpot;

    PassengerGate passengerGate;

    Enums.PassengerType passengerType;

    int passengerAmount;

    int passengerAmountHandledGate;
    int passengerAmountHandledBus;

    FlightTask subtaskDriveBusToTerminal;

    public OperationStage_LoadOutPassengers(string name, Operation operation, FlightTask flightTask, ParkingSpot parkingSpot, PassengerGate passengerGate, Enums.PassengerType passengerType) : base(name, operation, flightTask)
    {
        this.parkingSpot = parkingSpot;
        this.passengerGate = passengerGate;
        this.passengerType = passengerType;

        // For terminal and jetway, the plane-amount subtask is the gate counter. For a bus it is
        // reused as the bus-loading counter, and the gate counter is reassigned to the bus-amount
        // subtask. The bus-only subtask fields stay null otherwise and are used only on bus paths.
        subtaskPassengerAmountToGate = flightTask.GetSubtask(Enums.SubtaskType.PassengerPlaneAmount);

        if (passengerType == Enums.PassengerType.Bus)
        {
            subtaskDriveBusToParkingSpot = flightTask.GetSubtask(Enums.SubtaskType.DriveBusToParkingSpot);
            subtaskPassengerAmountToBus = flightTask.GetSubtask(Enums.SubtaskType.PassengerPlaneAmount);
            subtaskDriveBusToTerminal = flightTask.GetSubtask(Enums.SubtaskType.DriveBusToTerminal);
            subtaskPassengerAmountToGate = flightTask.GetSubtask(Enums.SubtaskType.PassengerBusAmount);
        }
    }

    protected override void StartStageInternal()
    {
        base.StartStageInternal();

        // In multiplayer this whole path is skipped, and the same steps arrive through the
        // checkpoint methods below.
        if (LocalNetworkManager.GetInstance().MultiplayerEnabled == false)
        {
            passengerAmount = Random.Range(MinPassengerCount, MaxPassengerCount);

            InitializeStage();

            SpawnPassengersInternal();

            ClientSpawnPassengersInternal();
        }
    }

    /// <summary>
    /// For shuttle bus looks for parking spot bus area
    /// </summary>
    protected override Transform SetGPSTarget()
    {
        if (passengerType == Enums.PassengerType.Bus)
            return parkingSpot.GetBusArea().transform;
        // Terminal and jetway modes give no GPS target.
        return null;
    }
    void InitializeStage()
    {
        FlightTask.Active();
        // The front-left door stays non-interactive while passengers unload and is re-enabled in
        // Complete.
        Operation.Plane.GetDoor(Enums.DoorPlace.LeftFront).DisableInteraction();
    }

    void SpawnPassengersInternal()
    {
        PassengerManager passengerManager = PassengerManager.GetInstance();

        // The gate counter text starts at "0/N", e.g. "0/47".
        subtaskPassengerAmountToGate.UpdateExtraTextServerCall(0 + "/" + passengerAmount.ToString());

        switch(passengerType)
        {
            case Enums.PassengerType.Terminal:
                subtaskPassengerAmountToGate.SetStateServerCall(FlightTask.TaskState.InProgress);
                passengerManager.SpawnInPlaneToTerminal(parkingSpot, Operation.Plane, passengerAmount, passengerGate.AddPassengerForce);
                break;
            case Enums.PassengerType.Bus:
                // In bus mode the bus counter also starts at "0/N". Only the drive-to-stand
                // subtask is in progress, and loading is activated once the bus reaches the stand.
                subtaskPassengerAmountToBus.UpdateExtraTextServerCall(0 + "/" + passengerAmount.ToString());
                subtaskDriveBusToParkingSpot.SetStateServerCall(FlightTask.TaskState.InProgress);
                passengerManager.SpawnFromPlaneToBus(Operation.Plane, parkingSpot, passengerAmount);
                break;
            case Enums.PassengerType.Jetway:
                subtaskPassengerAmountToGate.SetStateServerCall(FlightTask.TaskState.InProgress);
                passengerManager.SpawnInPlaneToJetWay(parkingSpot, Operation.Plane, passengerAmount, passengerGate.AddPassengerForce);
                // The jetway despawn area started here is stopped in Complete.
                parkingSpot.Jetway.StartDespawnArea();
                break;
        }
    }

    /// <summary>
    /// Local setup that every client runs, and single player too: the stand's bus area for a bus,
    /// the jetway audio areas for a jetway, and the plane's and manager's audio areas in every
    /// mode.
    /// </summary>
    void ClientSpawnPassengersInternal()
    {
        PassengerManager passengerManager = PassengerManager.GetInstance();

        switch (passengerType)
        {
            case Enums.PassengerType.Bus:
                subtaskDriveBusToParkingSpot.Active();
                parkingSpot.StartBusArea();
                break;
            case Enums.PassengerType.Jetway:
                AudioAreasStartChecking(parkingSpot.Jetway.GetPassengerAudioAreas());
                break;
        }

        AudioAreasStartChecking(Operation.Plane.GetPassengerAudioAreas());


        passengerManager.AudioAreasStartChecking();
    }

    /// <summary>
    /// With multiplayer enabled, the local count is not changed here; it changes when the
    /// Checkpoint7 observer action runs.
    /// </summary>
    void UpdatePassengerAmountInBus()
    {
        if(LocalNetworkManager.GetInstance().MultiplayerEnabled == true)
        {
            ClientSyncProgress(Enums.MultiplayerStageCheckpoint.Checkpoint7);
            return;
        }

        UpdatePassengerAmountInBusInternal();
    }

    /// <summary>
    /// The bus count only updates the display; the bus subtask completes on the
    /// PassengerLoadIntoBusFinished event.
    /// </summary>
    void UpdatePassengerAmountInBusInternal()
    {
        passengerAmountHandledBus++;

        subtaskPassengerAmountToBus.UpdateExtraTextServerCall(passengerAmountHandledBus + "/" + passengerAmount.ToString());
    }

    /// <summary>
    /// Called when passenger audio ends in terminal or when is near bus.
    /// </summary>
    void UpdatePassengerAmountGate()
    {
        if (LocalNetworkManager.GetInstance().MultiplayerEnabled == true)
        {
            ClientSyncProgress(Enums.MultiplayerStageCheckpoint.Checkpoint3);
            return;
        }

        UpdatePassengerAmountGateInternal();
    }

    void UpdatePassengerAmountGateInternal()
    {
        passengerAmountHandledGate++;

        subtaskPassengerAmountToGate.UpdateExtraTextServerCall(passengerAmountHandledGate + "/" + passengerAmount.ToString());

        // With 47 passengers, the 47th call sets "47/47" and completes both the gate subtask and
        // the whole stage.
        if (passengerAmountHandledGate >= passengerAmount)
        {
            subtaskPassengerAmountToGate.Complete();
            Complete();
        }
    }

    public override bool ReceiveEvent(Enums.OperationStage operationStage, object ob = null)
    {
        // Handled passenger events return true. The score events and the remaining listed stages
        // break out and return false.
        base.ReceiveEvent(operationStage);

        switch (operationStage)
        {
            case Enums.OperationStage.PassengerLoadIntoBus:
                UpdatePassengerAmountInBus();

                return true;
            case Enums.OperationStage.PassengerLoadOut:
                UpdatePassengerAmountGate();

                return true;
            case Enums.OperationStage.PassengerLoadIntoBusFinished:
                PassengersLoadIntoBusFinished();
                return true;
            case Enums.OperationStage.PassengerLoadOutBusParkingSpotReached:

                PassengerLoadOutBusParkingSpotReached();

                return true;
            case Enums.OperationStage.PassengerLoadOutBusGateReached:

                PassengerLoadOutBusGateReached();

                return true;
            case Enums.OperationStage.ShuttleBusDoorOpened:

                // Driving with the bus door open or driving aggressively only adds action points
                // here; CalculateScore later sums them for the achievement check.
                operationScore.AddActionPoints(Enums.ScoreSystemAction.ShuttleBus_OpenDoorDriving);

                break;
            case Enums.OperationStage.ShuttleBusAggressiveDriver:

                operationScore.AddActionPoints(Enums.ScoreSystemAction.ShuttleBus_AggressivDriver);

                break;
            case Enums.OperationStage.TakeRoad:

                break;
            case Enums.OperationStage.CompleteCurrentTask:

                break;
            case Enums.OperationStage.TakeConesBypassPin:

                break;
        }

        return false;
    }

    void PassengersLoadIntoBusFinished()
    {
        if (LocalNetworkManager.GetInstance().MultiplayerEnabled == true)
        {
            ClientSyncProgress(Enums.MultiplayerStageCheckpoint.Checkpoint4);
            return;
        }

        PassengersLoadIntoBusFinishedInternal();
    }

    /// <summary>
    /// After the bus is loaded, the gate's bus area starts, the loading subtask completes, driving
    /// to the terminal activates, and the map path points at the gate's bus area.
    /// </summary>
    void PassengersLoadIntoBusFinishedInternal()
    {
        passengerGate.StartBusArea();

        subtaskPassengerAmountToBus.Complete();
        subtaskDriveBusToTerminal.Active();

        MapViewController.SetPathTarget(passengerGate.GetBusArea().transform, FlightTask.Flight);
    }

    void PassengerLoadOutBusParkingSpotReached()
    {
        if (LocalNetworkManager.GetInstance().MultiplayerEnabled == true)
        {
            ClientSyncProgress(Enums.MultiplayerStageCheckpoint.Checkpoint6);
            return;
        }

        PassengerLoadOutBusParkingSpotReachedInternal();
    }

    void PassengerLoadOutBusParkingSpotReachedInternal()
    {
        // Once the bus is at the stand, the stand's bus area is switched off and the bus-loading
        // counter becomes the active subtask.
        parkingSpot.StopBusArea();
        subtaskDriveBusToParkingSpot.Complete();
        subtaskPassengerAmountToBus.Active();
    }

    void PassengerLoadOutBusGateReached()
    {
        if (LocalNetworkManager.GetInstance().MultiplayerEnabled == true)
        {
            ClientSyncProgress(Enums.MultiplayerStageCheckpoint.Checkpoint5);
            return;
        }

        PassengerLoadOutBusGateReachedInternal();
    }

    void PassengerLoadOutBusGateReachedInternal()
    {
        // The gate is looked up from PassengerManager for this parking spot; its bus area is
        // stopped and cleared before gate counting begins.
        PassengerGate gate = PassengerManager.GetInstance().GetPassengerGate(parkingSpot);
        gate.StopBusArea();
        gate.ClearArea();

        subtaskPassengerAmountToGate.Active();
        subtaskDriveBusToTerminal.Complete();
    }

    /// <summary>
    /// Jetway-only teardown runs first, then the task and door updates and the base completion, and
    /// finally the plane's audio areas stop. The manager's audio areas stop only in single player
    /// or on the server.
    /// </summary>
    public override void Complete()
    {
        if(passengerType == Enums.PassengerType.Jetway)
        {
            parkingSpot.Jetway.StopDespawnArea();
            AudioAreasStopChecking(parkingSpot.Jetway.GetPassengerAudioAreas());
        }

        FlightTask.Complete();
        UIAudio.Instance.CompleteMainTask();

        Operation.Plane.GetDoor(Enums.DoorPlace.LeftFront).EnableInteraction();

        base.Complete();

        AudioAreasStopChecking(Operation.Plane.GetPassengerAudioAreas());

        if (LocalNetworkManager.GetInstance().MultiplayerEnabled == false || InstanceFinder.IsServer == true)
            PassengerManager.GetInstance().AudioAreasStopChecking();
    }

    static void AudioAreasStartChecking(List<PassengerAudioArea> passengerAudioAreas)
    {
        foreach(PassengerAudioArea area in passengerAudioAreas)
        {
            area.StartChecking();
        }
    }

    static void AudioAreasStopChecking(List<PassengerAudioArea> passengerAudioAreas)
    {
        foreach (PassengerAudioArea area in passengerAudioAreas)
        {
            area.StopChecking();
        }
    }

    protected override void SetOperationScore()
    {
        operationScore = new OperationScore(Enums.ScoreSystemOperation.LoadOutPassengers);
    }

    protected override void CalculateScore()
    {
        if(passengerType == Enums.PassengerType.Jetway)
        {
            operationScore.AddActionPoints(Enums.ScoreSystemAction.JetWay_LoadOutPassengers);
        }

        if (passengerType == Enums.PassengerType.Bus)
        {
            // The check is skipped once the achievement is unlocked. Otherwise it unlocks when the
            // two penalties add up below -20: -15 and -10 give -25 and unlock it, while -10 and
            // -10 give -20 and do not.
            if(!PlatformManager.GetInstance().AchievementUnlocked(Enums.Achievement.ACH_RECKLESS_DRIVER))
            {
                int aggressiveDriverPoints = operationScore.GetActionScorePoints(Enums.ScoreSystemAction.ShuttleBus_AggressivDriver);
                int openDoorPoints = operationScore.GetActionScorePoints(Enums.ScoreSystemAction.ShuttleBus_OpenDoorDriving);

                if (aggressiveDriverPoints + openDoorPoints < -20)
                {
                    PlatformManager.GetInstance().UnlockAchievement(Enums.Achievement.ACH_RECKLESS_DRIVER);
                }
            }
        }
    }



    #region Multiplayer Methods

    #region Server Single Methods
    [Server]
    protected override void ServerStartStage()
    {
        if(InstanceFinder.IsServer == false)
        {
            this.LogWarning(LocalNetworkManager.LOG_NETWORK_COMP_INACTIVE);

            return;
        }

        // The server rolls the count once and sends it with Checkpoint1, so every client shows and
        // counts against the same number.
        ServerSyncProgress(Enums.MultiplayerStageCheckpoint.Checkpoint1, new SyncData()
        {
            IntFirstValue = Random.Range(MinPassengerCount, MaxPassengerCount)
        });

        base.ServerStartStage();
    }
    #endregion

    #region Setup Checkpoint Actions
    protected override void SetupCheckpointActions()
    {
        // The server registers only the spawn step (Checkpoint2) and the gate-count relay
        // (Checkpoint3). Clients register handlers for Checkpoints 1 to 7.
        base.SetupCheckpointActions();

        if (InstanceFinder.IsServer == true)
        {
            serverCheckpointActionsLookup.Add(Enums.MultiplayerStageCheckpoint.Checkpoint2, ServerSpawnPassengers);
            serverCheckpointActionsLookup.Add(Enums.MultiplayerStageCheckpoint.Checkpoint3, ServerUpdatePassengersCount);
        }

        if (InstanceFinder.IsClient == true)
        {
            observerCheckpointActionsLookup.Add(Enums.MultiplayerStageCheckpoint.Checkpoint1, ClientInitializeStage);
            observerCheckpointActionsLookup.Add(Enums.MultiplayerStageCheckpoint.Checkpoint2, ClientSpawnPassengers);
            observerCheckpointActionsLookup.Add(Enums.MultiplayerStageCheckpoint.Checkpoint3, ClientUpdatePassengersCount);

            observerCheckpointActionsLookup.Add(Enums.MultiplayerStageCheckpoint.Checkpoint7, ClientUpdatePassengersCountInBus);
            observerCheckpointActionsLookup.Add(Enums.MultiplayerStageCheckpoint.Checkpoint4, ClientPassengersLoadIntoBusFinished);
            observerCheckpointActionsLookup.Add(Enums.MultiplayerStageCheckpoint.Checkpoint5, ClientPassengerLoadOutBusGateReached);
            observerCheckpointActionsLookup.Add(Enums.MultiplayerStageCheckpoint.Checkpoint6, ClientPassengerLoadOutBusParkingSpotReached);
        }
    }
    #endregion

    #region Client Observer Methods
    [Client]
    void ClientInitializeStage(SyncData syncData)
    {
        // Every networked handler repeats this guard, logging a warning and doing nothing when it
        // is not running on the expected side.
        if (InstanceFinder.IsClient == false)
        {
            this.LogWarning(LocalNetworkManager.LOG_NETWORK_COMP_INACTIVE);

            return;
        }
        InitializeStage();

        // passengerAmount must be set before the counter text is written, or it would show the
        // unset value.
        passengerAmount = syncData.IntFirstValue;

        FlightTask.Active();
        subtaskPassengerAmountToGate.UpdateExtraTextServerCall(0 + "/" + passengerAmount.ToString());

        // Readiness at Checkpoint2 lets the server spawn passengers once clients have initialised.
        NotifyAboutReadiness(Enums.MultiplayerStageCheckpoint.Checkpoint2);
    }

    [Client]
    void ClientSpawnPassengers(SyncData syncData)
    {
        if (InstanceFinder.IsClient == false)
        {
            this.LogWarning(LocalNetworkManager.LOG_NETWORK_COMP_INACTIVE);

            return;
        }

        ClientSpawnPassengersInternal();
    }

    [Server]
    void ServerSpawnPassengers(SyncData syncData)
    {
        if (InstanceFinder.IsServer == false)
        {
            this.LogWarning(LocalNetworkManager.LOG_NETWORK_COMP_INACTIVE);

            return;
        }

        // Spawning happens on the server, and the Checkpoint2 broadcast then makes each client run
        // its local area setup.
        SpawnPassengersInternal();

        ServerSyncProgress(Enums.MultiplayerStageCheckpoint.Checkpoint2);
    }

    /// <summary>
    /// Gets called when passenger is near bus or when audio area counter hits 0
    /// </summary>
    [Server]
    void ServerUpdatePassengersCount(SyncData syncData)
    {
        if (InstanceFinder.IsServer == false)
        {
            this.LogWarning(LocalNetworkManager.LOG_NETWORK_COMP_INACTIVE);

            return;
        }

        // The server does not count here; it rebroadcasts Checkpoint3 so each client increments
        // its own gate counter and completes the stage when the total is reached.
        ServerSyncProgress(Enums.MultiplayerStageCheckpoint.Checkpoint3);
    }

    [Client]
    void ClientUpdatePassengersCount(SyncData syncData)
    {
        if (InstanceFinder.IsClient == false)
        {
            this.LogWarning(LocalNetworkManager.LOG_NETWORK_COMP_INACTIVE);

            return;
        }

        UpdatePassengerAmountGateInternal();
    }

    [Client]
    void ClientUpdatePassengersCountInBus(SyncData syncData)
    {
        if (InstanceFinder.IsClient == false)
        {
            this.LogWarning(LocalNetworkManager.LOG_NETWORK_COMP_INACTIVE);

            return;
        }

        // Clients apply the bus count locally for Checkpoint7. The handlers below do the same for
        // Checkpoints 4, 5 and 6 by calling the matching Internal methods.
        UpdatePassengerAmountInBusInternal();
    }

    [Client]
    void ClientPassengersLoadIntoBusFinished(SyncData syncData)
    {
        if (InstanceFinder.IsClient == false)
        {
            this.LogWarning(LocalNetworkManager.LOG_NETWORK_COMP_INACTIVE);

            return;
        }

        PassengersLoadIntoBusFinishedInternal();
    }

    [Client]
    void ClientPassengerLoadOutBusGateReached(SyncData syncData)
    {
        if (InstanceFinder.IsClient == false)
        {
            this.LogWarning(LocalNetworkManager.LOG_NETWORK_COMP_INACTIVE);

            return;
        }

        PassengerLoadOutBusGateReachedInternal();
    }

    [Client]
    void ClientPassengerLoadOutBusParkingSpotReached(SyncData syncData)
    {
        if (InstanceFinder.IsClient == false)
        {
            this.LogWarning(LocalNetworkManager.LOG_NETWORK_COMP_INACTIVE);

            return;
        }

        PassengerLoadOutBusParkingSpotReachedInternal();
    }
    #endregion

    #endregion
}
