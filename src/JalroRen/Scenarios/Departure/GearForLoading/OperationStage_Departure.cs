/*
 * Starts the plane's departure and completes when it finishes. Offline, the completion callback is
 * Complete itself, while in multiplayer it sends Checkpoint1, which clients turn into Complete.
 */
using FishNet;
using FishNet.Managing;
using FishNet.Object;

namespace JalroRen.Scenarios
{
    public class OperationStage_Departure : OperationStage
    {
        public OperationStage_Departure(string name, Operation operation) : base(name, operation)
        {

        }

        protected override void StartStageInternal()
        {
            base.StartStageInternal();

            if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
            {
                Operation.Plane.StartDeparture(ClientSyncProgress);
            }
            else
            {
                Operation.Plane.StartDeparture(Complete);
            }
        }

        /// <summary>
        /// Parameterless wrapper so the checkpoint call fits the callback StartDeparture takes.
        /// </summary>
        void ClientSyncProgress()
        {
            ClientSyncProgress(Enums.MultiplayerStageCheckpoint.Checkpoint1);
        }

        // MULTIPLAYER SYNC //
        protected override void SetupCheckpointActions()
        {
            base.SetupCheckpointActions();

            if (InstanceFinder.IsClient)
            {
                // Only clients register Checkpoint1, so the multiplayer completion happens through
                // this lookup.
                observerCheckpointActionsLookup.Add(Enums.MultiplayerStageCheckpoint.Checkpoint1, ClientSyncCheckpoint);
            }
        }

        [Client]
        void ClientSyncCheckpoint(OperationStageMultiplayerSyncManager.SyncData syncData)
        {
            Complete();
        }
    }
}
