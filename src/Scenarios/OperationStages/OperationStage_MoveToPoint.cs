/*
 * Moves the plane straight to a world position by sliding its follow point toward that position,
 * then stops it there. The plane's destination-reached callback completes the stage, in
 * multiplayer through a Checkpoint1 relay from client to server to clients.
 */
using FishNet;
using FishNet.Object;
using JalroRen.PathsTool;
using System.Collections;
using UnityEngine;

namespace JalroRen.Scenarios
{
    public class OperationStage_MoveToPoint : OperationStage
    {
        Vector3 destination;

        public OperationStage_MoveToPoint(string name, Operation operation, Vector3 destination) : base(name, operation)
        {
            this.destination = destination;
        }

        protected override void StartStageInternal()
        {
            base.StartStageInternal();
            this.Operation.Plane.StartMove();
            this.Operation.Plane.SetOnDestiantionReach(Complete);

            this.Operation.Plane.StartCoroutine(CheckDistance());
        }

        /// <summary>
        /// Each frame the follow point moves toward the destination at up to 3 units per second, so
        /// a point 6 units away needs 2 s. Once the front wheel is within 1.0 of the destination,
        /// the plane starts stopping on that point and the loop ends.
        /// </summary>
        IEnumerator CheckDistance()
        {
            while (true)
            {
                this.Operation.Plane.GetFollowPoint().position = Vector3.MoveTowards(this.Operation.Plane.GetFollowPoint().position, destination, Time.deltaTime * 3.0f);
                if (Vector3.Distance(this.Operation.Plane.GetFrontWheel().position, destination) < 1.0f)
                {
                    this.Operation.Plane.StartStoppingOnPoint();
                    break;
                }
                yield return null;
            }
        }

        /// <summary>
        /// In multiplayer Checkpoint1 is sent with ClientSyncProgress. The server handler
        /// rebroadcasts it and each client's handler runs CompleteInternal.
        /// </summary>
        public override void Complete()
        {
            if (LocalNetworkManager.GetInstance().MultiplayerEnabled == true)
            {
                ClientSyncProgress(Enums.MultiplayerStageCheckpoint.Checkpoint1);
            }
            else
            {
                CompleteInternal();
            }
        }

        private void CompleteInternal()
        {
            if (FlightTask != null)
            {
                FlightTask.Complete();
            }
            base.Complete();
        }

        [Server]
        protected override void ServerStartStage()
        {
            StartStageInternal();
        }

        protected override void SetupCheckpointActions()
        {
            base.SetupCheckpointActions();

            // The same checkpoint number sits in both lookups: the server entry relays it and the
            // client entry finishes the stage.
            if (InstanceFinder.IsServer == true)
            {
                serverCheckpointActionsLookup.Add(Enums.MultiplayerStageCheckpoint.Checkpoint1, ServerCompleteMultiplayer);
            }

            if (InstanceFinder.IsClient == true)
            {
                observerCheckpointActionsLookup.Add(Enums.MultiplayerStageCheckpoint.Checkpoint1, ClientCompleteMultiplayer);
            }
        }

        [Server]
        private void ServerCompleteMultiplayer(OperationStageMultiplayerSyncManager.SyncData obj)
        {
            ServerSyncProgress(Enums.MultiplayerStageCheckpoint.Checkpoint1);
        }

        [Client]
        private void ClientCompleteMultiplayer(OperationStageMultiplayerSyncManager.SyncData obj)
        {
            CompleteInternal();
        }
    }
}
