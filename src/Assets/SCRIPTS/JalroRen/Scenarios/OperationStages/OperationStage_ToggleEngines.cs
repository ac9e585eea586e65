/*
 * Asks the plane to switch its engines on or off, then finishes the stage once that change is
 * confirmed. Confirmation comes from one of three places: the ToggleEngine callback, right after
 * the request, or a PlaneEngineStateSet event. In single-player, confirmation completes the stage
 * directly. In multiplayer it reports readiness at Checkpoint1. The server's handler then syncs
 * that checkpoint, and each client's handler completes the stage.
 */
using UnityEngine.Assertions;
using FishNet.Object;
using JalroRen.EvleZa;
using FishNet;

namespace JalroRen.Scenarios
{
    public class OperationStage_ToggleEngines : OperationStage
    {
        /// <summary>
        /// The requested engine state, passed unchanged to ToggleEngine.
        /// </summary>
        bool shouldBeTurnedOn;
        /// <summary>
        /// When true, completion waits for the plane's callback. When false, the stage confirms as
        /// soon as the request is issued.
        /// </summary>
        bool waitForComplete;
        public OperationStage_ToggleEngines(string name, Operation operation, bool shouldBeTurnedOn, bool waitForComplete = false) : base(name, operation)
        {
            this.shouldBeTurnedOn = shouldBeTurnedOn;
            this.waitForComplete = waitForComplete;
        }

        protected override void StartStageInternal()
        {
            base.StartStageInternal();

            // ConfirmPlaneEngineStateSet is handed to the plane as its callback, so the stage
            // stays open until the plane reports the state change.
            if (waitForComplete == true)
            {
                Operation.Plane.ToggleEngine(shouldBeTurnedOn, ConfirmPlaneEngineStateSet);
            }
            else
            {
                // The request is made without a callback and confirmed on the next line, so the
                // stage ends without waiting for the engines to finish changing.
                Operation.Plane.ToggleEngine(shouldBeTurnedOn);
                ConfirmPlaneEngineStateSet();
            }
        }
        /// <summary>
        /// A PlaneEngineStateSet event is another way to confirm; it is reported as handled. Every
        /// other event falls through to the base class.
        /// </summary>
        public override bool ReceiveEvent(Enums.OperationStage operationStage, object ob = null)
        {
            if (operationStage == Enums.OperationStage.PlaneEngineStateSet)
            {
                ConfirmPlaneEngineStateSet();
                return true;
            }
            return base.ReceiveEvent(operationStage, ob);
        }
        /// <summary>
        /// Routes confirmation: multiplayer goes through the checkpoint sync, and single-player
        /// completes immediately.
        /// </summary>
        void ConfirmPlaneEngineStateSet()
        {
            if (LocalNetworkManager.GetInstance().MultiplayerEnabled == true)
            {
                NotifyAboutReadiness(Enums.MultiplayerStageCheckpoint.Checkpoint1);
            }
            else
            {
                Complete();
            }
        }

        /// <summary>
        /// On the server, multiplayer start runs the same request logic as a local start.
        /// </summary>
        [Server]
        protected override void ServerStartStage()
        {
            StartStageInternal();
        }

        /// <summary>
        /// Handlers are registered by role. A process that is both server and client, such as a
        /// host, gets both handlers for Checkpoint1.
        /// </summary>
        protected override void SetupCheckpointActions()
        {
            base.SetupCheckpointActions();
            if (InstanceFinder.IsServer == true)
            {
                serverCheckpointActionsLookup.Add(Enums.MultiplayerStageCheckpoint.Checkpoint1, ServerPlaneEngineStateSetMultiplayer);
            }

            if (InstanceFinder.IsClient == true)
            {
                observerCheckpointActionsLookup.Add(Enums.MultiplayerStageCheckpoint.Checkpoint1, ClientConfirmPlaneEngineStateSetMultiplayer);
            }
        }

        /// <summary>
        /// Server side of Checkpoint1: it forwards the readiness through ServerSyncProgress so that
        /// client observers run their completion handler.
        /// </summary>
        [Server]
        void ServerPlaneEngineStateSetMultiplayer(OperationStageMultiplayerSyncManager.SyncData obj)
        {
            ServerSyncProgress(Enums.MultiplayerStageCheckpoint.Checkpoint1);
        }
        [Client]
        void ClientConfirmPlaneEngineStateSetMultiplayer(OperationStageMultiplayerSyncManager.SyncData obj)
        {
            Complete();
        }
    }
}
