/*
 * Runs the refuelling stage of an operation as a fixed sequence: park the tanker in a marked area,
 * connect grounding, pump until a target fuel amount is reached, disconnect grounding, close the
 * fuel panel, then confirm. Events arrive through ReceiveEvent, and each step has a single-player
 * method that advances the subtasks. In multiplayer, the same step is sent as a numbered
 * checkpoint, and the client observer handlers call those single-player methods. The stored and
 * target amounts, the latest fuel reading and the current indicator are kept in fields shared by
 * all steps. On completion, any unfinished subtasks are failed, and the score compares the final
 * fuel with the target in steps of 50.
 */
namespace JalroRen.Scenarios
{
    using JalroRen.UI;
    using static Enums;
    using UnityEngine;
    using FishNet;
    using FishNet.Object;

    public class OperationStage_Fuel : OperationStage
    {
        /// <summary>
        /// Subtasks are looked up by type in the constructor, and each gets activated or completed
        /// by one step of the sequence.
        /// </summary>
        private FlightTask subTask_parkCistern;
        private FlightTask subTask_connectGrounding;
        private FlightTask subTask_refuel;
        private FlightTask subTask_disconnectGrounding;
        private FlightTask subTask_closeFuelPanel;
        private FlightTask subtask_confirmTask;
        /// <summary>
        /// Every subtask of the flight task, used both to fail the unfinished ones on completion
        /// and to check whether all of them were completed for scoring.
        /// </summary>
        private FlightTask[] subTasks;
        /// <summary>
        /// Marks the current interaction target: first the park area, then the grounding point.
        /// Each step destroys it before a new one is spawned.
        /// </summary>
        private Indicator indicator;
        /// <summary>
        /// Fuel added beyond the starting amount, equal to the latest reading minus storedFuel; it
        /// is reported as an achievement stat on completion.
        /// </summary>
        private float transferedFuel;
        private int storedFuel;
        /// <summary>
        /// Target amount for the tank; for example, 1000 stored plus 2500 to transfer gives 3500.
        /// </summary>
        private int endResultStoredFuel;
        /// <summary>
        /// Set on the first rope connection so that its points are awarded only once.
        /// </summary>
        private bool fuelRopeWasConnected;
        /// <summary>
        /// Set on the first grounding connection so that the grounding step and its points happen
        /// only once.
        /// </summary>
        private bool groundingWasConnected;
        /// <summary>
        /// Latest absolute fuel reading, compared with endResultStoredFuel in CalculateScore.
        /// </summary>
        private float currentFuelValue;
        /// <summary>
        /// Copied from the plane on every fuel update, so scoring uses the value read at the last
        /// update.
        /// </summary>
        private float fuelingWithOutGroundingTime;
        /// <summary>
        /// Clients may later overwrite storedFuel and endResultStoredFuel with the server's values
        /// at Checkpoint7.
        /// </summary>
        public OperationStage_Fuel(string name, Operation operation, FlightTask flightTask, int fuelToTransfer, int storedFuel) : base(name, operation, flightTask)
        {
            this.storedFuel = storedFuel;
            endResultStoredFuel = storedFuel + fuelToTransfer;
            subTask_parkCistern = flightTask.GetSubtask(SubtaskType.ParkCistern);
            subTask_connectGrounding = flightTask.GetSubtask(SubtaskType.ConnectGrounding);
            subTask_refuel = flightTask.GetSubtask(SubtaskType.Refuel);
            subTask_disconnectGrounding = flightTask.GetSubtask(SubtaskType.DisconnectGrounding);
            subTask_closeFuelPanel = flightTask.GetSubtask(SubtaskType.ClosePanel);
            subtask_confirmTask = flightTask.GetSubtask(SubtaskType.ConfirmTask);
            subTasks = flightTask.SubTasks;
        }

        protected override void StartStageInternal()
        {
            base.StartStageInternal();
  
            // Gives the plane its starting amount before any fuel updates arrive.
            Operation.Plane.InitializeFuelClientRpc(storedFuel);

            // transferedFuel is still zero here, so the refuel text starts as the stored amount
            // over the target, floored to steps of 50.
            FlightTask.Active();
            //update the additional tank capacity fo refuel subtask
            subTask_refuel.UpdateExtraTextServerCall(MetricsSystem.ConvertAndRoundWeight(transferedFuel + storedFuel, 50, RoundingOption.Floor) +
                "/" + MetricsSystem.ConvertAndRoundWeight(endResultStoredFuel, 50, RoundingOption.Floor) + " " + MetricsSystem.WeightShortcut);

            // The confirm subtask is active from the start, so confirming can be tried at any
            // time; CompleteTaskSingleplayer decides whether it succeeds.
            subTask_parkCistern.Active();
            subtask_confirmTask.Active();

            // The park area is enabled together with its indicator, and both are turned off when
            // the position is confirmed.
            indicator = IndicatorSpawner.Instance.SpawnIndicator(Operation.Plane.CisternParkArea.transform);
            
            Operation.Plane.CisternParkArea.gameObject.SetActive(true);
            Operation.Plane.ToggleFuelPanelInteraction(true);

        }

        protected override Transform SetGPSTarget()
        {
            return Operation.Plane.CisternParkArea.transform;
        }


        public override bool ReceiveEvent(Enums.OperationStage operationStage, object ob = null)
        {
            // The payload is not passed to the base handler.
            base.ReceiveEvent(operationStage);
            switch (operationStage)
            {
                case Enums.OperationStage.Fuel_CisternInArea:
                    ConfirmCisternPosition();
                    return true;
                case Enums.OperationStage.Fuel_GroundingConnection:
                    if (!groundingWasConnected)
                    {
                        groundingWasConnected = true;
                        CheckGrounding();
                        operationScore.AddActionPoints(ScoreSystemAction.Fuel_GroundingConnection, 1f);
                    }
                    return true;
                case Enums.OperationStage.Fuel_GroundingDisconnection:
                    CheckGroundingDisconnected();
                    return true;
                case Enums.OperationStage.Fuel_PanelClose:
                    ConfirmPanelClosing();
                    return true;
                case Enums.OperationStage.Fuel_UpdatingFuelLevel:
                    // The payload must be a boxed float; any other type, or null, makes this cast
                    // throw.
                    UpdateFuelLevel((float)ob);
                    return true;
                case Enums.OperationStage.Fuel_TaskIsActive:
                    // A query rather than an action: it reports whether the stage is running and
                    // not yet finished.
                    return Started && !IsCompleted;
                case Enums.OperationStage.Fuel_TaskConfirm:
                    TryComplete();
                    return true;
                case Enums.OperationStage.Fuel_RopeConnection:
                    if (!fuelRopeWasConnected)
                    {
                        fuelRopeWasConnected = true;
                        operationScore.AddActionPoints(ScoreSystemAction.Fuel_RopeConnection, 1f);
                    }

                    return true;
                case Enums.OperationStage.Fuel_RopeCollision:
                    // A rope collision while the pump runs is scored under a separate action from
                    // one while it is idle.
                    if (Operation.Plane.GetIsWhileFueling())
                    {
                        operationScore.AddActionPoints(ScoreSystemAction.Fuel_CollizionFuelRope_PompOn, 1f);
                    }
                    else
                    {
                        operationScore.AddActionPoints(ScoreSystemAction.Fuel_CollizionFuelRope, 1f);
                    }
                    Debug.Log("Cable collision");
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Each step below branches the same way: in multiplayer it only reports a checkpoint, and
        /// the state change happens when the checkpoint comes back to the observers.
        /// </summary>
        private void ConfirmCisternPosition()
        {
            if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
            {
                NotifyAboutReadiness(MultiplayerStageCheckpoint.Checkpoint1);
            }
            else
            {
                ConfirmCisternPositionSingleplayer();
            }
        }

        private void ConfirmCisternPositionSingleplayer()
        {
            Operation.Plane.CisternParkArea.gameObject.SetActive(false);

            // The park-area indicator is removed before a new one is spawned at the grounding
            // point.
            indicator.Destroy();
            subTask_parkCistern.Complete();
            UIAudio.Instance.CompleteSubTask();
            subTask_connectGrounding.Active();

            Operation.Plane.SetGroundingIterationActive(true);
            indicator = IndicatorSpawner.Instance.SpawnIndicator(Operation.Plane.GetGroundingInteractionTransform());
        }

        private void CheckGrounding()
        {
            if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
            {
                NotifyAboutReadiness(MultiplayerStageCheckpoint.Checkpoint2);
            }
            else
            {
                CheckGroundingSinglePlayer();
            }
        }

        private void CheckGroundingSinglePlayer()
        {
            subTask_connectGrounding.Complete();
            UIAudio.Instance.CompleteSubTask();
            indicator.Destroy();
            subTask_refuel.Active();
            // Grounding interaction stays off during pumping and is turned back on once the target
            // is reached, for disconnection.
            Operation.Plane.SetGroundingIterationActive(false);

        }

        private void UpdateFuelLevel(float value)
        {
            if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
            {
                OperationStageMultiplayerSyncManager.SyncData syncData = new OperationStageMultiplayerSyncManager.SyncData
                {
                    FloatValue = value,
                };

                // Fuel readings go straight to ServerSyncProgress with Checkpoint3, and no server
                // action is registered for that checkpoint.
                ServerSyncProgress(MultiplayerStageCheckpoint.Checkpoint3, syncData);
            }
            else
            {
                UpdateFuelLevelSingleplayer(value);
            }
        }

        private void UpdateFuelLevelSingleplayer(float value)
        {
            currentFuelValue = value;
            // For example, a reading of 3200 with 1000 stored gives 2200 transferred.
            transferedFuel = value - storedFuel;
            subTask_refuel.UpdateExtraTextServerCall(MetricsSystem.ConvertAndRoundWeight(transferedFuel + storedFuel, 50, RoundingOption.Floor) +
                "/" + MetricsSystem.ConvertAndRoundWeight(endResultStoredFuel, 50, RoundingOption.Floor) + " " + MetricsSystem.WeightShortcut);
            fuelingWithOutGroundingTime = Operation.Plane.GetFuelingWithOutGroundingTime();
            // The refuel subtask completes once, on the first reading at or above the target.
            // Later readings still update the fields and text, so overfilling is still recorded
            // for scoring.
            if (value >= endResultStoredFuel && subTask_refuel.State != FlightTask.TaskState.Completed)
            {
                subTask_refuel.Complete();
                UIAudio.Instance.CompleteSubTask();

                subTask_disconnectGrounding.Active();
                // Grounding is re-enabled here so it can now be disconnected.
                Operation.Plane.SetGroundingIterationActive(true);

            }
        }

        private void CheckGroundingDisconnected()
        {
            if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
            {
                NotifyAboutReadiness(MultiplayerStageCheckpoint.Checkpoint4);
            }
            else
            {
                CheckGroundingDisconnectedSingleplayer();
            }
        }

        private void CheckGroundingDisconnectedSingleplayer()
        {
            subTask_disconnectGrounding.Complete();
            UIAudio.Instance.CompleteSubTask();

            Operation.Plane.SetGroundingIterationActive(false);
        }

        private void ConfirmPanelClosing()
        {
            if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
            {
                NotifyAboutReadiness(MultiplayerStageCheckpoint.Checkpoint5);
            }
            else
            {
                ConfirmPanelClosingSingleplayer();
            }
        }

        /// <summary>
        /// Only completes the subtask; the flap state itself is checked again when the task is
        /// confirmed.
        /// </summary>
        private void ConfirmPanelClosingSingleplayer()
        {
            subTask_closeFuelPanel.Complete();
        }

        private void TryComplete()
        {
            if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
            {
                ClientSyncProgress(MultiplayerStageCheckpoint.Checkpoint6);
            }
            else
            {
                CompleteTaskSingleplayer();
            }
        }

        private void CompleteTaskSingleplayer()
        {
            // The checks run in order, cables before flap. A failed confirm shows a popup, adds a
            // penalty and leaves the stage open, so every failed attempt is penalised again.
            if (Operation.Plane.FuelGrounding.Value() || Operation.Plane.GetFuelRopeConnected())
            {
                InteractionPopupsManager.Instance.ShowPopup(PopUpText.FUEL_TANKER_MUST_BE_DISCONNECTED.ToString(), 2f, null, 1, InteractionType.Generic);
                operationScore.AddActionPoints(ScoreSystemAction.Fuel_IncorrectCompleate_Cables, 1f);
            }
            else if (Operation.Plane.IsFuelFlapOpened)
            {
                InteractionPopupsManager.Instance.ShowPopup(PopUpText.SUBTASK_CLOSE_FUEL_PANEL.ToString(), 2f, null, 1, InteractionType.Generic);
                operationScore.AddActionPoints(ScoreSystemAction.Fuel_IncorrectCompleate_Flaps, 1f);
            }
            else
            {
                subtask_confirmTask.Complete();
                Complete();
            }
        }

        public override void Complete()
        {
            // Steps the player skipped are marked failed rather than left pending.
            foreach (FlightTask subTask in subTasks)
            {
                if (subTask.State != FlightTask.TaskState.Completed)
                {
                    subTask.Failed();
                }
            }

            Operation.Plane.ToggleFuelPanelInteraction(false);
            // Panel and grounding interaction are both turned off so nothing can change the plane
            // after the stage ends.
            Operation.Plane.SetGroundingIterationActive(false);

            FlightTask.Complete();
            UIAudio.Instance.CompleteMainTask();
            base.Complete();

            Operation.Plane.CisternParkArea.gameObject.SetActive(false);

            // The cast truncates any fraction. If no fuel update ever arrived, the value is still
            // zero.
            PlatformManager.GetInstance().SetAchievementStat(AchievementStat.refuel_value, (int)transferedFuel);
        }

        protected override void SetOperationScore()
        {
            operationScore = new OperationScore(ScoreSystemOperation.Fuel);
        }

        protected override void CalculateScore()
        {
            // Exact float equality, so only a reading equal to the target counts as correct.
            if (currentFuelValue == endResultStoredFuel)
            {
                operationScore.AddActionPoints(ScoreSystemAction.Fuel_FuelingCorrectAmount, 1f);
            }
            else if (currentFuelValue < endResultStoredFuel)
            {
                // One point per whole 50 missed; for example, a target of 3500 with 3420 reached
                // gives 80/50 = 1.6, truncated to 1. A shortfall under 50 scores 0 here.
                int score = (int)((endResultStoredFuel - currentFuelValue) / 50f);
                operationScore.AddActionPoints(ScoreSystemAction.Fuel_FuelingLowerAmount, score);
            }
            else
            {
                int score = (int)((currentFuelValue - endResultStoredFuel) / 50f);
                operationScore.AddActionPoints(ScoreSystemAction.Fuel_FuelingHigherAmount, score);
            }

            if (fuelingWithOutGroundingTime > 0f)
            {
                // Time fuelled without grounding is truncated to a whole number for the points.
                operationScore.AddActionPoints(ScoreSystemAction.Fuel_FuelingWithOutGrounding, (int)fuelingWithOutGroundingTime);
            }

            if (IsAllSubTasksFinished())
            {
                operationScore.AddActionPoints(ScoreSystemAction.Fuel_CorrectCompleate, 1f);
            }

        }

        /// <summary>
        /// Returns false as soon as any subtask is not in the Completed state; failed subtasks also
        /// count as not finished.
        /// </summary>
        private bool IsAllSubTasksFinished()
        {
            foreach (FlightTask subTask in subTasks)
            {
                if (subTask.State != FlightTask.TaskState.Completed)
                {
                    return false;
                }
            }
            return true;
        }

        protected override void ServerStartStage()
        {
            // Sends the server's stored and target amounts to clients before the base start, so
            // client progress text and scoring use the same numbers.
            ServerSyncProgress(MultiplayerStageCheckpoint.Checkpoint7, new OperationStageMultiplayerSyncManager.SyncData { IntFirstValue = storedFuel, IntSecondValue = endResultStoredFuel });
            base.ServerStartStage();
        }

        protected override void SetupCheckpointActions()
        {
            base.SetupCheckpointActions();

            // A host is both server and client, so it registers both tables.
            if (InstanceFinder.IsServer)
            {
                // Each server action just re-broadcasts its checkpoint so observers apply the
                // step.
                serverCheckpointActionsLookup.Add(MultiplayerStageCheckpoint.Checkpoint1, ServerConfirmCisternPositionMultiplayer);
                serverCheckpointActionsLookup.Add(MultiplayerStageCheckpoint.Checkpoint2, ServerCheckGroundingMultiplayer);
                // We don't have DO checkpoint in fuel stage, refueling is working as long as it's needed.
                serverCheckpointActionsLookup.Add(MultiplayerStageCheckpoint.Checkpoint4, ServerCheckGroundingDisconnectedMultiplayer);
                serverCheckpointActionsLookup.Add(MultiplayerStageCheckpoint.Checkpoint5, ServerConfirmPanelClosingMultiplayer);
            }

            if (InstanceFinder.IsClient)
            {
                // Checkpoints 3 and 6 have only observer actions here, and 7 carries the starting
                // values.
                observerCheckpointActionsLookup.Add(MultiplayerStageCheckpoint.Checkpoint7, ClientStartStage);
                observerCheckpointActionsLookup.Add(MultiplayerStageCheckpoint.Checkpoint1, ClientConfirmCisternPositionMultiplayer);
                observerCheckpointActionsLookup.Add(MultiplayerStageCheckpoint.Checkpoint2, ClientCheckGroundingMultiplayer);
                observerCheckpointActionsLookup.Add(MultiplayerStageCheckpoint.Checkpoint3, ClientUpdateFuelLevelMultiplayer);
                observerCheckpointActionsLookup.Add(MultiplayerStageCheckpoint.Checkpoint4, ClientCheckGroundingDisconnectedMultiplayer);
                observerCheckpointActionsLookup.Add(MultiplayerStageCheckpoint.Checkpoint5, ClientConfirmPanelClosingMultiplayer);
                observerCheckpointActionsLookup.Add(MultiplayerStageCheckpoint.Checkpoint6, ClientConfirmTaskMultiplayer);
            }
        }

        [Server]
        private void ServerConfirmCisternPositionMultiplayer(OperationStageMultiplayerSyncManager.SyncData syncData)
        {
            ServerSyncProgress(MultiplayerStageCheckpoint.Checkpoint1);
        }

        [Server]
        private void ServerCheckGroundingMultiplayer(OperationStageMultiplayerSyncManager.SyncData syncData)
        {
            ServerSyncProgress(MultiplayerStageCheckpoint.Checkpoint2);
        }

        [Server]
        private void ServerCheckGroundingDisconnectedMultiplayer(OperationStageMultiplayerSyncManager.SyncData syncData)
        {
            ServerSyncProgress(MultiplayerStageCheckpoint.Checkpoint4);
        }

        [Server]
        private void ServerConfirmPanelClosingMultiplayer(OperationStageMultiplayerSyncManager.SyncData syncData)
        {
            ServerSyncProgress(MultiplayerStageCheckpoint.Checkpoint5);
        }

        [Client]
        private void ClientStartStage(OperationStageMultiplayerSyncManager.SyncData syncData)
        {
            // A host already holds the server's values, so only pure clients copy them.
            if (InstanceFinder.IsServer) return;

            storedFuel = syncData.IntFirstValue;
            endResultStoredFuel = syncData.IntSecondValue;
        }

        [Client]
        private void ClientConfirmCisternPositionMultiplayer(OperationStageMultiplayerSyncManager.SyncData syncData)
        {
            // Client handlers reuse the single-player methods, so each observer applies the same
            // subtask changes locally.
            ConfirmCisternPositionSingleplayer();
        }

        [Client]
        private void ClientCheckGroundingMultiplayer(OperationStageMultiplayerSyncManager.SyncData syncData)
        {
            CheckGroundingSinglePlayer();
        }

        [Client]
        private void ClientUpdateFuelLevelMultiplayer(OperationStageMultiplayerSyncManager.SyncData syncData)
        {
            // FloatValue carries the absolute reading sent in UpdateFuelLevel.
            UpdateFuelLevelSingleplayer(syncData.FloatValue);
        }

        [Client]
        private void ClientCheckGroundingDisconnectedMultiplayer(OperationStageMultiplayerSyncManager.SyncData syncData)
        {
            CheckGroundingDisconnectedSingleplayer();
        }

        [Client]
        private void ClientConfirmPanelClosingMultiplayer(OperationStageMultiplayerSyncManager.SyncData syncData)
        {
            ConfirmPanelClosingSingleplayer();
        }

        [Client]
        private void ClientConfirmTaskMultiplayer(OperationStageMultiplayerSyncManager.SyncData syncData)
        {
            // Each observer runs the confirm checks against its own view of cables and flap.
            CompleteTaskSingleplayer();
        }
    }
}
