/*
 * Guides connecting a ground power unit to the plane and, when the task has that subtask, turning
 * off the APU. Each subtask completion goes through CompleteSubtask, which then checks whether
 * every subtask is done and, if so, completes the stage. GPU connection is observed on the plane
 * and also checked once at start. In multiplayer, GPU connection is reported as readiness for
 * Checkpoint2, which the server rebroadcasts for clients to confirm. APU shutdown is sent as
 * Checkpoint3 from the client side.
 */
using FishNet;
using FishNet.Managing;
using FishNet.Object;
using JalroRen.UI;
using UnityEngine;

namespace JalroRen.Scenarios
{
    public class OperationStage_ConnectGPU : OperationStage
    {
        private FlightTask subTask_connectGPU;
        private FlightTask subTask_turnOffAPU;

        /// <summary>
        /// Same task as passed to the base constructor, used for the subtask lookups below.
        /// </summary>
        private FlightTask flightTask;

        public OperationStage_ConnectGPU(string name, Operation operation, FlightTask flightTask) : base(name, operation, flightTask)
        {
            this.flightTask = flightTask;

            // With no subtasks both subtask fields stay null.
            if (flightTask.SubTasks == null || flightTask.SubTasks.Length == 0)
                return;

            subTask_connectGPU = flightTask.GetSubtask(Enums.SubtaskType.ConnectGPU);
            // Looked up by type, so the APU subtask may be absent; later code checks it for null.
            subTask_turnOffAPU = flightTask.GetSubtask(Enums.SubtaskType.TurnOffAPU);
        }

        protected override void StartStageInternal()
        {
            base.StartStageInternal();

            FlightTask.Active();
            subTask_connectGPU.Active();

            Operation.Plane.GPUConnected.AddObserver(CheckGPUConnected);

            // Checks the current value once, so a GPU already connected at start is handled
            // without waiting on the observer.
            if (Operation.Plane.GPUConnected.Value)
            {
                if (subTask_turnOffAPU != null)
                {
                    if (!Operation.Plane.IsAPUEnabled())
                    {
                        // The APU subtask is marked done here, before ConnectGPU, so the
                        // TryCompleteStage run by the ConnectGPU completion below sees both
                        // complete and ends the stage.
                        CompleteSubtask(Enums.SubtaskType.TurnOffAPU);
                    }
                    else
                    {
                        subTask_turnOffAPU.Active();
                    }
                }

                CompleteSubtask(Enums.SubtaskType.ConnectGPU);
            }
        }

        protected override Transform SetGPSTarget()
        {
            return Operation.Plane.GPUConnectPoint;
        }

        public override bool ReceiveEvent(Enums.OperationStage operationStage, object ob = null)
        {
            // The base result is ignored; all five handled events return true, everything else
            // false.
            base.ReceiveEvent(operationStage);

            switch (operationStage)
            {
                case Enums.OperationStage.GPU_Connecting:
                    operationScore.AddActionPoints(Enums.ScoreSystemAction.GPU_Connecting);
                    return true;
                case Enums.OperationStage.GPU_Connecting_ColdEngine:
                    operationScore.AddActionPoints(Enums.ScoreSystemAction.GPU_Connecting_ColdEngine);
                    return true;
                case Enums.OperationStage.GPU_Disconnecting:
                    operationScore.AddActionPoints(Enums.ScoreSystemAction.GPU_DisconnectingWhileCharging);
                    return true;
                case Enums.OperationStage.APU_StopWithOutGPU:
                    operationScore.AddActionPoints(Enums.ScoreSystemAction.APU_StopWithOutGPU);
                    return true;
                case Enums.OperationStage.APU_Stop:
                    operationScore.AddActionPoints(Enums.ScoreSystemAction.APU_Stop);
                    // Only APU_Stop moves the stage on; the other events just add score points.
                    ConfirmTurningOffAPU();
                    return true;
            }

            return false;
        }

        void CheckGPUConnected(bool state)
        {
            if (state)
            {
                // In multiplayer nothing is confirmed here; the peer only reports readiness for
                // Checkpoint2 and waits for the server.
                if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
                {
                    NotifyAboutReadiness(Enums.MultiplayerStageCheckpoint.Checkpoint2);
                }
                else
                {
                    ConfirmGPUConnectionInternal();
                }
            }
        }

        void ConfirmGPUConnectionInternal()
        {
            CompleteSubtask(Enums.SubtaskType.ConnectGPU);

            if (subTask_turnOffAPU != null)
            {
                if (!Operation.Plane.IsAPUEnabled())
                {
                    CompleteSubtask(Enums.SubtaskType.TurnOffAPU);
                }
                else
                {
                    subTask_turnOffAPU.Active();
                }
            }
        }

        void ConfirmTurningOffAPU()
        {
            if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
            {
                // Sent as a client-side sync for Checkpoint3, which clients apply through
                // ClientConfirmTurningOffAPUMultiplayer.
                ClientSyncProgress(Enums.MultiplayerStageCheckpoint.Checkpoint3);
            }
            else
            {
                ConfirmTurningOffAPUInternal();
            }
        }

        void ConfirmTurningOffAPUInternal()
        {
            CompleteSubtask(Enums.SubtaskType.TurnOffAPU);
        }

        public override void Complete()
        {
            // The observer added in StartStageInternal is removed before the task completes.
            Operation.Plane.GPUConnected.RemoveObserver(CheckGPUConnected);
            FlightTask.Complete();
            UIAudio.Instance.CompleteMainTask();
            base.Complete();
        }

        protected override void SetOperationScore()
        {
            operationScore = new OperationScore(Enums.ScoreSystemOperation.ConnectGPU);
        }


        // SUBTASKS CHECK //
        private void CompleteSubtask(Enums.SubtaskType subtaskType)
        {
            var subtask = flightTask.GetSubtask(subtaskType);

            // A subtask type not in the task is skipped without checking for stage completion.
            if (subtask == null)
                return;

            subtask.Complete();

            TryCompleteStage();
        }

        private void TryCompleteStage()
        {
            // The stage completes only when every subtask is Completed; if SubTasks is empty the
            // loop does nothing and Complete runs.
            foreach (var subtask in flightTask.SubTasks)
            {
                if (subtask.State != FlightTask.TaskState.Completed)
                    return;
            }

            Complete();
        }

        protected override void SetupCheckpointActions()
        {
            base.SetupCheckpointActions();

            if (InstanceFinder.IsServer)
            {
                // The server handles Checkpoint2 readiness by broadcasting it, and clients then
                // run the shared confirm step.
                serverCheckpointActionsLookup.Add(Enums.MultiplayerStageCheckpoint.Checkpoint2, ServerConfirmGPUConnectionMultiplayer);
            }

            if (InstanceFinder.IsClient)
            {
                observerCheckpointActionsLookup.Add(Enums.MultiplayerStageCheckpoint.Checkpoint2, ClientConfirmGPUConnectionMultiplayer);
                observerCheckpointActionsLookup.Add(Enums.MultiplayerStageCheckpoint.Checkpoint3, ClientConfirmTurningOffAPUMultiplayer);
            }
        }

        [Server]
        void ServerConfirmGPUConnectionMultiplayer(OperationStageMultiplayerSyncManager.SyncData syncData)
        {
            ServerSyncProgress(Enums.MultiplayerStageCheckpoint.Checkpoint2);
        }

        [Client]
        void ClientConfirmGPUConnectionMultiplayer(OperationStageMultiplayerSyncManager.SyncData syncData)
        {
            ConfirmGPUConnectionInternal();
        }

        [Client]
        void ClientConfirmTurningOffAPUMultiplayer(OperationStageMultiplayerSyncManager.SyncData syncData)
        {
            ConfirmTurningOffAPUInternal();
        }
    }
}
