/*
 * Handles entering and leaving a networked vehicle's driver and passenger seats through FishNet
 * RPCs. A client asks the server for a seat; the server turns the request away if that seat is
 * taken, otherwise records the caller's client id and tells the other clients to show the new
 * occupant. Exit requests go straight to ServerExitVehicle.
 */
using UnityEngine;
using FishNet.Managing;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using FMODUnity;
using UnityEngine.Animations.Rigging;
using NWH.VehiclePhysics2;
using NWH.WheelController3D;
using FishNet.Connection;
using NWH;

namespace JalroRen.Vehicles
{
    public partial class VehicleController : NetworkBehaviour, IVehicle, IAnimationReceiver, IPhysicalObject
    {
        /// <summary>
        /// Skips the owner and the server, so only other observing clients show the driver model
        /// and turn on its collider.
        /// </summary>
        [ObserversRpc(IncludeOwner = false, ExcludeServer = true)]
        public void ObserverRpcShowDriver()
        {
            ShowDriver();
            EnableDriverCollider(true);
        }

        [TargetRpc]
        public void TargetRpcShowPassenger(NetworkConnection connection)
        {
            ShowPassenger();
        }

        /// <summary>
        /// Any client may call this; FishNet fills the trailing connection parameter with the
        /// caller's connection.
        /// </summary>
        [ServerRpc(RequireOwnership =false)]
        public void ServerRpcEnterVehicle(bool asPassenger, NetworkConnection connection = null)
        {
            if(asPassenger)
            {
                if(IsPassengerSitOccupied)
                {
                    //Already in use
                    return;
                }

                // The loop below sends to each connected client except the one taking the seat.
                passengerClientId = connection.ClientId;

                foreach (var netClient in ServerManager.Clients)
                {
                    if (netClient.Value.ClientId != connection.ClientId)
                    {
                        TargetRpcShowPassenger(netClient.Value);
                    }

                }
            }
            else 
            {
                if (IsDriverSitOccupied)
                {
                    //Already in use
                    return;
                }

                driverClientId = connection.ClientId;
                
                Debug.Log($"Ownership of {name} changed to the {connection.ClientId}.");


                // The driver's connection goes to NWH_Addon.EnterVehicle before observers are told
                // to show the driver.
                NWH_Addon.EnterVehicle(connection);


                ObserverRpcShowDriver();
            }

            // Reached only when a seat was free, because both occupied checks return before the
            // count and the enter audio.
            numberOfPlayersInside++;

            ServerPlayVehicleEnterExitAudio(true);

        }

        [ObserversRpc]
        public void ObserverRpcPlayVehicleEnterExitAudio(bool enter)
        {
            PlayVehicleEnterExitAudio(enter);
        }

        [ObserversRpc(IncludeOwner = false, ExcludeServer = true)]
        public void ObserverRpcHideDriver()
        {
            HideDriver();
            EnableDriverCollider(false);

        }

        [ObserversRpc(IncludeOwner = false)]
        public void ObserverRpcHidePassenger()
        {
            HidePassenger();
        }

        #region Exit Section
        [ServerRpc(RequireOwnership = false)]
        public void ServerRpcExitVehicle(NetworkConnection connection, bool asPassenger, Vector3 position, Quaternion rotation)
        {
            ServerExitVehicle(connection, asPassenger);
        }
        #endregion
    }
}
