/*
 * Runs the stage in which the GPU is disconnected from the plane, optionally after starting the
 * APU and waiting for it to come up. On start it lets the APU be turned on, activates the subtasks
 * and subscribes to the plane's GPUConnected value, while APU progress arrives through
 * ReceiveEvent. Each confirmation has a wrapper that, in multiplayer, sends a checkpoint instead
 * of acting, and an Internal method that changes task state. The Internal methods call
 * CheckComplete, which completes the stage once every present subtask is done.
 */
using UnityEngine;
using FishNet.Object;
using FishNet;
using JalroRen.UI;

namespace JalroRen.Scenarios
{
    public class OperationStage_DisconnectGPU : OperationStage
    {
        /// <summary>
        /// The two APU subtasks stay null unless the task has three subtasks; the disconnect
        /// subtask is set in both supported layouts.
        /// </summary>
        FlightTask subTask_turnOnAPU;
        FlightTask subTask_waitTillAPUIsEnabled;
        FlightTask subTask_disconnectGPU;

        public OperationStage_DisconnectGPU(string name, Operation operation, FlightTask flightTask) : base(name, operation, flightTask)
        {
            // One subtask means GPU disconnection only; three mean turn on the APU, wait for it,
            // then disconnect, in that index order.
            if (flightTask.SubTasks.Length == 1)
            {
                subTask_disconnectGPU = flightTask.SubTasks[0];
            }
            else if (flightTask.SubTasks.Length == 3)
            {
                subTask_turnOnAPU = flightTask.SubTasks[0];
                subTask_waitTillAPUIsEnabled = flightTask.SubTasks[1];
                subTask_disconnectGPU = flightTask.SubTasks[2];
            }
        }

        protected override void StartStageInternal()
        {
            {
                base.StartStageInternal();
                // APU turn-on is allowed only while this stage runs; Complete sets it back to
                // false.
                Operation.Plane.SetCanAPUBeTurnedOn(true);

                FlightTask.Active();

                // Only the three-subtask layout checks whether the APU is already up, so an APU
                // started before the stage still counts.
                if (subTask_waitTillAPUIsEnabled != null && subTask_turnOnAPU != null)
                {
                    if (Operation.Plane.IsAPUEnabled())
                    {
                        // In single-player this completes the turn-on subtask at once; in
                        // multiplayer it goes through Checkpoint2.
                        ConfirmAPUTurningOn();

                        // The APU is enabled but still starting, so the wait subtask stays open
                        // for later APU_Enabling and APU_Enabled events.
                        if (Operation.Plane.PlaneAudio.GetIsAPUActivationInProcess())
                        {
                            subTask_waitTillAPUIsEnabled.Active();
                        }
                        else
                        {
                            ConfirmAPUEnabled();
                        }
                    }
                    else
                    {
                        subTask_turnOnAPU.Active();
                        subTask_waitTillAPUIsEnabled.Active();
                    }
                }
                else
                {
                    // With the constructor's layouts both are null here, so these calls do
                    // nothing.
                    subTask_turnOnAPU?.Active();
                    subTask_waitTillAPUIsEnabled?.Active();
                }
                subTask_disconnectGPU.Active();

                // The observer receives each new GPUConnected value; only false moves the stage
                // forward.
                Operation.Plane.GPUConnected.AddObserver(ConfirmGPUDisconnection);

            }

            // If the GPU is already disconnected when the stage starts, every present subtask is
            // marked failed and the stage completes at once.
            if (!Operation.Plane.IsGPUConnected())
            {
                subTask_turnOnAPU?.Failed();
                subTask_waitTillAPUIsEnabled?.Failed();
                subTask_disconnectGPU.Failed();
                Complete();
            }
        }

        protected override Transform SetGPSTarget()
        {
            return Operation.Plane.GPUConnectPoint;
        }

        public override bool ReceiveEvent(Enums.OperationStage operationStage, object ob = null)
        {
            // The base call gets no payload and its result is ignored; this switch decides the
            // return value.
            base.ReceiveEvent(operationStage);
            switch (operationStage)
            {
                case Enums.OperationStage.GPU_Disconnecting:
                    // Without APU subtasks, disconnecting is always scored as the plain action.
                    if (subTask_waitTillAPUIsEnabled == null || subTask_turnOnAPU == null)
                    {
                        operationScore.AddActionPoints(Enums.ScoreSystemAction.GPU_Disconnecting);
                        return true;
                    }

                    // Either APU subtask being completed earns the plain score; otherwise
                    // GPU_DisconnectingWhileTask is scored.
                    if (subTask_turnOnAPU.State == FlightTask.TaskState.Completed || subTask_waitTillAPUIsEnabled.State == FlightTask.TaskState.Completed)
                    {
                        operationScore.AddActionPoints(Enums.ScoreSystemAction.GPU_Disconnecting);
                    }
                    else
                    {
                        operationScore.AddActionPoints(Enums.ScoreSystemAction.GPU_DisconnectingWhileTask);
                    }
                    return true;
                case Enums.OperationStage.APU_Start:
                    operationScore.AddActionPoints(Enums.ScoreSystemAction.APU_Start);
                    // Points are added on every APU_Start, while the subtask change goes through
                    // ConfirmAPUTurningOn.
                    ConfirmAPUTurningOn();
                    return true;
                case Enums.OperationStage.APU_Stop:
                    operationScore.AddActionPoints(Enums.ScoreSystemAction.APU_Stop);
                    return true;
                case Enums.OperationStage.APU_Enabling:

                    // ob must hold a boxed int; for example 42 is shown as "42%" on the wait
                    // subtask.
                    UpdateAPUActivationPercent((int)ob);
                    return true;

                case Enums.OperationStage.APU_Enabled:
                    ConfirmAPUEnabled();
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// In multiplayer the confirmation is sent as Checkpoint2 with ClientSyncProgress and
        /// applied on clients by ClientConfirmAPUTurningOnMultiplayer; otherwise it is applied
        /// directly.
        /// </summary>
        void ConfirmAPUTurningOn()
        {
            if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
            {
                ClientSyncProgress(Enums.MultiplayerStageCheckpoint.Checkpoint2);
                return;
            }

            ConfirmAPUTurningOnInternal();
        }

        void ConfirmAPUTurningOnInternal()
        {
            // In the one-subtask layout there is nothing to mark, but completion is still checked.
            if (subTask_turnOnAPU == null || subTask_waitTillAPUIsEnabled == null) { CheckComplete(); return; }
            subTask_turnOnAPU.Complete();
            UIAudio.Instance.CompleteSubTask();
            // Resets the wait subtask's progress text to 0% ahead of the APU_Enabling updates.
            subTask_waitTillAPUIsEnabled.UpdateExtraTextServerCall("0%");

            CheckComplete();
        }

        void UpdateAPUActivationPercent(int percent)
        {
            if (subTask_waitTillAPUIsEnabled == null) return;


            subTask_waitTillAPUIsEnabled.UpdateExtraTextServerCall(percent.ToString() + "%");

            CheckComplete();
        }
        /// <summary>
        /// Multiplayer sends Checkpoint3; the server handler relays it with ServerSyncProgress and
        /// the client handler runs ConfirmAPUEnabledInternal.
        /// </summary>
        void ConfirmAPUEnabled()
        {
            if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
            {
                NotifyAboutReadiness(Enums.MultiplayerStageCheckpoint.Checkpoint3);
                return;
            }

            ConfirmAPUEnabledInternal();
        }

        void ConfirmAPUEnabledInternal()
        {
            if (subTask_waitTillAPUIsEnabled == null) return;

            subTask_waitTillAPUIsEnabled.Complete();
            UIAudio.Instance.CompleteSubTask();

            CheckComplete();
        }

        /// <summary>
        /// state is the new GPUConnected value; true is ignored.
        /// </summary>
        void ConfirmGPUDisconnection(bool state)
        {
            if (!state)
            {
                if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
                {
                    NotifyAboutReadiness(Enums.MultiplayerStageCheckpoint.Checkpoint4);
                    return;
                }

                ConfirmGPUDisconnectionInternal();
            }
        }

        void ConfirmGPUDisconnectionInternal()
        {
            subTask_disconnectGPU.Complete();
            // Unsubscribing stops later false values from completing the subtask again.
            Operation.Plane.GPUConnected.RemoveObserver(ConfirmGPUDisconnection);
            CheckComplete();
        }

        /// <summary>
        /// The stage finishes only when the GPU subtask is completed and, in the three-subtask
        /// layout, both APU subtasks are too; for example, disconnecting the GPU while the APU
        /// shows 60% waits for APU_Enabled before completing.
        /// </summary>
        void CheckComplete()
        {
            if (subTask_disconnectGPU.State == FlightTask.TaskState.Completed)
            {
                if (subTask_waitTillAPUIsEnabled == null || subTask_turnOnAPU == null)
                {
                    Complete();
                    return;
                }

                if (subTask_waitTillAPUIsEnabled.State == FlightTask.TaskState.Completed && subTask_turnOnAPU.State == FlightTask.TaskState.Completed)
                {
                    Complete();
                }
            }
        }
        public override void Complete()
        {
            // Closes the APU turn-on permission opened in StartStageInternal before the base
            // completion runs.
            Operation.Plane.SetCanAPUBeTurnedOn(false);
            FlightTask.Complete();
            UIAudio.Instance.CompleteMainTask();
            base.Complete();
        }

        protected override void SetOperationScore()
        {
            operationScore = new OperationScore(Enums.ScoreSystemOperation.DisconnectGPU);
        }

        protected override void SetupCheckpointActions()
        {
            base.SetupCheckpointActions();

            // A host is both server and client and registers both sets; this method registers no
            // server handler for Checkpoint2, which ConfirmAPUTurningOn sends with
            // ClientSyncProgress.
            if (InstanceFinder.IsServer)
            {
                serverCheckpointActionsLookup.Add(Enums.MultiplayerStageCheckpoint.Checkpoint3, ServerConfirmAPUEnabledMultiplayer);
                serverCheckpointActionsLookup.Add(Enums.MultiplayerStageCheckpoint.Checkpoint4, ServerConfirmGPUDisconnectionMultiplayer);
            }

            if (InstanceFinder.IsClient)
            {
                observerCheckpointActionsLookup.Add(Enums.MultiplayerStageCheckpoint.Checkpoint2, ClientConfirmAPUTurningOnMultiplayer);
                observerCheckpointActionsLookup.Add(Enums.MultiplayerStageCheckpoint.Checkpoint3, ClientConfirmAPUEnabledMultiplayer);
                observerCheckpointActionsLookup.Add(Enums.MultiplayerStageCheckpoint.Checkpoint4, ClientConfirmGPUDisconnectionMultiplayer);
            }
        }

        /// <summary>
        /// The server handlers for Checkpoint3 and Checkpoint4 relay the checkpoint with
        /// ServerSyncProgress without reading the sync data.
        /// </summary>
        [Server]
        void ServerConfirmAPUEnabledMultiplayer(OperationStageMultiplayerSyncManager.SyncData syncData)
        {
            ServerSyncProgress(Enums.MultiplayerStageCheckpoint.Checkpoint3);
        }

        [Server]
        void ServerConfirmGPUDisconnectionMultiplayer(OperationStageMultiplayerSyncManager.SyncData syncData)
        {
            ServerSyncProgress(Enums.MultiplayerStageCheckpoint.Checkpoint4);
        }

        /// <summary>
        /// The client handlers run the matching Internal step when their checkpoint arrives.
        /// </summary>
        [Client]
        void ClientConfirmAPUTurningOnMultiplayer(OperationStageMultiplayerSyncManager.SyncData syncData)
        {
            ConfirmAPUTurningOnInternal();
        }

        [Client]
        void ClientConfirmAPUEnabledMultiplayer(OperationStageMultiplayerSyncManager.SyncData syncData)
        {
            ConfirmAPUEnabledInternal();
        }

        [Client]
        void ClientConfirmGPUDisconnectionMultiplayer(OperationStageMultiplayerSyncManager.SyncData syncData)
        {
            ConfirmGPUDisconnectionInternal();
        }
    }
}
