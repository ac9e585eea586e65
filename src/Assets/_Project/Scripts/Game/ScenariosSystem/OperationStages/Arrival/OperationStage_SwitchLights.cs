/*
 * Runs one lighting action on the operation's plane and finishes at once. In single player
 * Complete goes straight to the base completion. In multiplayer the server starts the stage, and
 * Complete broadcasts Checkpoint1 instead, so each client completes through
 * ClientCompleteMultiplayer.
 */
using FishNet;
using FishNet.Managing;
using FishNet.Object;
using UnityEngine;

namespace JalroRen.Scenarios
{
    public class OperationStage_SwitchLights : OperationStage
    {
        private PlaneLightingController.LightAction lightAction;

        public OperationStage_SwitchLights(string name, Operation operation, PlaneLightingController.LightAction lightAction) : base(name, operation)
        {
            this.lightAction = lightAction;
        }


        protected override void StartStageInternal()
        {
            base.StartStageInternal();

            // A plane without a lighting controller skips the action, but the stage still
            // completes.
            Operation.Plane.LightingController?.ExecuteLightAction(lightAction);

            Complete();
        }

        public override void Complete()
        {
            if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
            {
                ServerSyncProgress(Enums.MultiplayerStageCheckpoint.Checkpoint1, new OperationStageMultiplayerSyncManager.SyncData());
                return;
            }

            CompleteInternal();
        }

        /// <summary>
        /// Lets the client handler reach the base completion, which the Complete override would
        /// otherwise redirect to the sync.
        /// </summary>
        private void CompleteInternal()
        {
            base.Complete();
        }

        [Server]
        protected override void ServerStartStage()
        {
            // The server runs the same start path as single player and does not call
            // base.ServerStartStage.
            StartStageInternal();
        }

        protected override void SetupCheckpointActions()
        {
            base.SetupCheckpointActions();
            if (InstanceFinder.IsClient)
            {
                observerCheckpointActionsLookup.Add(Enums.MultiplayerStageCheckpoint.Checkpoint1, ClientCompleteMultiplayer);
            }
        }

        [Client]
        private void ClientCompleteMultiplayer(OperationStageMultiplayerSyncManager.SyncData obj)
        {
            CompleteInternal();
        }
    }
}
