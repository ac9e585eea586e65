/*
 * Relays multiplayer stage checkpoints between clients and the server by handing each one to
 * ScenarioSystem.SendStageCheckpoint, with a flag saying which side received it. Readiness
 * notifications arrive on the server with the flag true, while progress broadcasts reach observers
 * with it false. A failed hand-off is only logged, not retried.
 */
using UnityEngine;
using FishNet;
using FishNet.Object;

namespace JalroRen.Scenarios
{
    public class OperationStageMultiplayerSyncManager : NetworkBehaviour
    {
        /// <summary>
        /// Shared payload for every checkpoint; callers fill only the fields a given checkpoint
        /// needs and leave the rest at their defaults.
        /// </summary>
        public struct SyncData
        {
            public NetworkBehaviour NetworkBehaviour { get; set; }
            public float FloatValue { get; set; }
            public int IntFirstValue { get; set; }
            public int IntSecondValue { get; set; }
            public string StringValue { get; set; }
        }

        /// <summary>
        /// RequireOwnership=false lets any client call this, not just the owner, which per-player
        /// readiness counting needs.
        /// </summary>
        [ServerRpc(RequireOwnership=false)]
        public void ServerRpcReceiveNotification(int operationStageId, 
            Enums.MultiplayerStageCheckpoint checkpoint,
            SyncData syncData = new())
        {
            ScenarioSystem scenarioSystem = ScenarioSystem.GetInstance();
            if (!scenarioSystem.SendStageCheckpoint(true, operationStageId, checkpoint, syncData)) 
            {
                Debug.LogError("Server: Sending checkpoint failed:\n"
                    + $"Checkpoint: {checkpoint}\n"
                    + $"OperationStageId: {operationStageId}");
            }
        }

        /// <summary>
        /// Skips the server-side readiness count and rebroadcasts the checkpoint straight to all
        /// observers.
        /// </summary>
        [ServerRpc(RequireOwnership = false)]
        public void ServerRpcSyncProgress(int operationStageId, 
            Enums.MultiplayerStageCheckpoint checkpoint,
            SyncData syncData = new())
        {
            ObserverRpcSyncProgress(operationStageId, checkpoint, syncData);
        }

        public override void OnStartClient()
        {
            base.OnStartClient();

            // A host is both server and client and returns here, so only a pure client registers
            // itself with the local network manager and moves under its transform.
            if (InstanceFinder.IsServer)
            {
                return;
            }

            LocalNetworkManager networkManager = LocalNetworkManager.GetInstance();
            networkManager.OperationStageMultiplayerSyncManager = this;
            transform.parent = networkManager.transform;
        }

        [ObserversRpc]
        public void ObserverRpcSyncProgress(int operationStageId,
            Enums.MultiplayerStageCheckpoint checkpoint,
            SyncData syncData = new())
        {
            ScenarioSystem scenarioSystem = ScenarioSystem.GetInstance();
            if (!scenarioSystem.SendStageCheckpoint(false, operationStageId, checkpoint, syncData))
            {
                Debug.LogError("Client: Sending checkpoint failed:\n"
                    + $"Checkpoint: {checkpoint}\n"
                    + $"OperationStageId: {operationStageId}");
            }
        }
    }
}
