/*
 * Ties an NWH vehicle controller to FishNet networking. Freeze and unfreeze requests run directly
 * in single-player or on the server; otherwise they go to the server, which applies them and
 * repeats them to observing clients. Ownership comes from the server: entering or grabbing a
 * vehicle hands it, and every addon reachable through the attached list, to one connection. Each
 * ownership change switches the NWH controller between local and remote simulation. Awake caches
 * the controller that every other method uses and, in multiplayer, hooks the attach and removal
 * events that keep the synced attached list up to date.
 */
using FishNet.Object;
using NWH.VehiclePhysics2;
using NWH.VehiclePhysics2.Modules.Trailer;
using FishNet.Connection;
using FishNet.Object.Synchronizing;
using FishNet.Transporting;
using UnityEngine;

namespace JalroRen.Vehicles
{
    public class NWH_VehicleControllerAddon : NetworkBehaviour
    {
        [SerializeField] private VehicleAudio vehicleAudio;
        [SerializeField] private VehicleAttachComponent[] attachComponents;

        /// <summary>
        /// Changed only in server RPCs and synced to clients; GiveOwnership walks it so towed
        /// vehicles follow their tower's owner.
        /// </summary>
        [SyncObject]
        private readonly SyncList<NWH_VehicleControllerAddon> attachedVehicleAddons = new SyncList<NWH_VehicleControllerAddon>();

        /// <summary>
        /// Set in Awake and used without a null check, so a VehicleController must sit on the same
        /// GameObject.
        /// </summary>
        private NWH.VehiclePhysics2.VehicleController NWH_VehicleController;

        public void FreezeVehicle(NWH.VehiclePhysics2.VehicleController.VehicleFreezingType vehicleFreezingType = NWH.VehiclePhysics2.VehicleController.VehicleFreezingType.ByCode)
        {
            // A client that is not the server cannot apply the freeze with authority, so it asks
            // the server, which applies it and then sends it back out to observers.
            if (!LocalNetworkManager.GetInstance().MultiplayerEnabled || IsServer)
                FreezeVehicleInternal(vehicleFreezingType);
            else
                ServerRpcFreezeVehicle(vehicleFreezingType);
        }

        public void ToggleTrailerHitchLock(bool locked)
        {
            VehicleAttachComponent[] attachComponents = this.attachComponents;
            foreach (VehicleAttachComponent vehicleAttachComponent in attachComponents)
            {
                TrailerHitchModuleWrapper trailerHitch = vehicleAttachComponent.GetTrailerHitch();
                // Attach components without a hitch return null and are skipped.
                if (trailerHitch != null)
                {
                    trailerHitch.IsLocked = locked;
                }
            }
        }

        private void FreezeVehicleInternal(NWH.VehiclePhysics2.VehicleController.VehicleFreezingType vehicleFreezingType)
        {
            NWH_VehicleController.FreezeVehicle(vehicleFreezingType);

            // Only the server broadcasts, so a freeze that arrives through the server RPC still
            // reaches every other client.
            if (IsServer)
                ObserverRpcFreezeVehicle(vehicleFreezingType);
        }

        public void UnfreezeVehicle(NWH.VehiclePhysics2.VehicleController.VehicleFreezingType vehicleFreezingType = NWH.VehiclePhysics2.VehicleController.VehicleFreezingType.ByCode)
        {
            // Routed the same way as FreezeVehicle.
            if (!LocalNetworkManager.GetInstance().MultiplayerEnabled || IsServer)
                UnfreezeVehicleInternal(vehicleFreezingType);
            else
                ServerRpcUnfreezeVehicle(vehicleFreezingType);
        }

        private void UnfreezeVehicleInternal(NWH.VehiclePhysics2.VehicleController.VehicleFreezingType vehicleFreezingType)
        {
            NWH_VehicleController.UnfreezeVehicle(vehicleFreezingType);

            if (IsServer)
                ObserverRpcUnfreezeVehicle(vehicleFreezingType);
        }

        public override void OnStartServer()
        {
            base.OnStartServer();
            // Removed again in OnStopServer so the handler is not left attached to the
            // ServerManager after the server stops.
            ServerManager.OnRemoteConnectionState += HandleRemoteClientConnectionState;
        }

        public override void OnStopServer()
        {
            base.OnStopServer();
            ServerManager.OnRemoteConnectionState -= HandleRemoteClientConnectionState;
        }

        [Server]
        private void HandleRemoteClientConnectionState(NetworkConnection connection, RemoteConnectionStateArgs remoteConnectionStateArgs)
        {
            // Only a fully stopped connection matters; other connection states are ignored.
            if (remoteConnectionStateArgs.ConnectionState == RemoteConnectionState.Stopped)
            {
                /* If owner disconnects then return ownership to server. If
                 * not the owner leaving this does not concern us. */
                if (OwnerId != connection.ClientId)
                    return;

                // With no owner, OnOwnershipClient makes the server the instance that simulates
                // this vehicle.
                RemoveOwnership();
            }
        }

        /// <summary>
        /// RequireOwnership is false, so any client may ask to freeze this vehicle, not just its
        /// owner.
        /// </summary>
        [ServerRpc(RequireOwnership = false)]
        private void ServerRpcFreezeVehicle(NWH.VehiclePhysics2.VehicleController.VehicleFreezingType vehicleFreezingType)
        {
            FreezeVehicleInternal(vehicleFreezingType);
        }

        [ServerRpc(RequireOwnership = false)]
        private void ServerRpcUnfreezeVehicle(NWH.VehiclePhysics2.VehicleController.VehicleFreezingType vehicleFreezingType)
        {
            UnfreezeVehicleInternal(vehicleFreezingType);
        }

        [ServerRpc(RequireOwnership = false)]
        private void ServerRpcAddAttachedVehicleAddon(NWH_VehicleControllerAddon addon, NetworkConnection connection)
        {
            // The newly attached vehicle, and whatever it tows in turn, goes to the connection the
            // client passed, which is its own Owner.
            attachedVehicleAddons.Add(addon);
            GiveOwnership(addon, connection);
        }

        /// <summary>
        /// Example: truck A tows trailer B, which tows C; giving A to connection X also gives B and
        /// then C to X, depth first.
        /// </summary>
        private static void GiveOwnership(NWH_VehicleControllerAddon addon, NetworkConnection connection)
        {
            addon.GiveOwnership(connection);

            // Recursively give ownership to all attached vehicles
            foreach (NWH_VehicleControllerAddon attachedVehicle in addon.attachedVehicleAddons)
            {
                GiveOwnership(attachedVehicle, connection);
            }
        }

        [ServerRpc(RequireOwnership = false)]
        private void ServerRpcRemoveAttachedVehicleAddon(NWH_VehicleControllerAddon addon)
        {
            // Only unlinks the addon; the detached vehicle keeps its current owner.
            attachedVehicleAddons.Remove(addon);
        }

        [ServerRpc(RequireOwnership = false)]
        public void ServerRpcGrabVehicle(NetworkConnection connection = null)
        {
            GiveOwnership(this, connection);
        }

        [Server]
        public void EnterVehicle(NetworkConnection connection)
        {
            GiveOwnership(this, connection);
        }

        [ServerRpc(RequireOwnership = false)]
        public void ServerRpcAssignOwnership(NetworkConnection networkConnection)
        {
            // Uses the instance GiveOwnership, so only this object changes owner and attached
            // vehicles are left as they are.
            GiveOwnership(networkConnection);
        }

        public override void OnOwnershipClient(NetworkConnection prevOwner)
        {
            base.OnOwnershipClient(prevOwner);

            // Local when this instance owns the vehicle, or when nobody owns it and this is the
            // server; all others run it as Remote, so one instance simulates the physics.
            NWH_VehicleController.SetMultiplayerInstanceType(
                IsOwner || (!Owner.IsValid && IsServer) ?
                    NWH.Vehicle.MultiplayerInstanceType.Local :
                    NWH.Vehicle.MultiplayerInstanceType.Remote, true);
        }

        /// <summary>
        /// ExcludeServer stops a host from freezing twice, since FreezeVehicleInternal already ran
        /// there.
        /// </summary>
        [ObserversRpc(ExcludeServer = true)]
        private void ObserverRpcFreezeVehicle(NWH.VehiclePhysics2.VehicleController.VehicleFreezingType vehicleFreezingType)
        {
            NWH_VehicleController.FreezeVehicle(vehicleFreezingType);
        }
        
        [ObserversRpc(ExcludeServer = true)]
        private void ObserverRpcUnfreezeVehicle(NWH.VehiclePhysics2.VehicleController.VehicleFreezingType vehicleFreezingType)
        {
            NWH_VehicleController.UnfreezeVehicle(vehicleFreezingType);
        }

        [Client]
        private void AddAttachedVehicleAddon(NWH.VehiclePhysics2.VehicleController vehicleController)
        {
            // The attached vehicle must carry its own addon; without one the error is logged and
            // nothing is sent.
            NWH_VehicleControllerAddon addon = vehicleController.GetComponent<NWH_VehicleControllerAddon>();
            if (addon == null)
            {
                Debug.LogError("NWH_Vehicle doesn't have any addon script.");
                return;
            }

            ServerRpcAddAttachedVehicleAddon(addon, Owner);
        }

        [Client]
        private void RemoveAttachedVehicleAddon(NWH.VehiclePhysics2.VehicleController vehicleController)
        {
            NWH_VehicleControllerAddon addon = vehicleController.GetComponent<NWH_VehicleControllerAddon>();
            if (addon == null)
            {
                Debug.LogError("NWH_Vehicle doesn't have any addon script.");
                return;
            }

            ServerRpcRemoveAttachedVehicleAddon(addon);
        }

        public override void Awake()
        {
            base.Awake();
            // Each attach component gets this vehicle's audio before anything can attach.
            foreach (VehicleAttachComponent attachComponent in attachComponents)
            {
                attachComponent.Init(vehicleAudio);
            }

            NWH_VehicleController = GetComponent<NWH.VehiclePhysics2.VehicleController>();

            // Events are hooked only in multiplayer, so attaching in single-player never sends
            // RPCs and the synced list stays empty.
            if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
            {
                NetworkObject.SetIsNetworked(true);
                NWH_VehicleController.OnVehicleAttachedAddition += AddAttachedVehicleAddon;
                NWH_VehicleController.OnVehicleAttachedRemoval += RemoveAttachedVehicleAddon;
            }
        }
    }
}
