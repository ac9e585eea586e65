/*
 * Networking side of the vehicle controller. Client-only requests for the catering truck and
 * conveyor are sent as server RPCs to internal methods, and catering platform audio is played or
 * stopped on observers. Incoming sync-variable data is routed by index to setters for driver,
 * passenger and occupant count. Awake gathers the optional vehicle-role components, gives the
 * catering and truck parts a back-reference, and hooks door interactions, skid audio and collision
 * damage to this controller.
 */
using FMODUnity;
using FishNet.Connection;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using FishNet.Serializing;
using NWH.VehiclePhysics2;
using NWH.VehiclePhysics2.Input;
using UnityEngine;
using UnityEngine.Playables;

namespace JalroRen.Vehicles
{
    public partial class VehicleController : NetworkBehaviour, IVehicle, IAnimationReceiver, IPhysicalObject
    {
        /// <summary>
        /// Called on the server, this runs on every observing client and silences the catering
        /// platform's rise sound there.
        /// </summary>
        [ObserversRpc]
        private void ObserverRpcDisableCatering()
        {
            CateringCar.StopRisePlatformAudio();
        }

        [ObserversRpc]
        private void ObserverRpcToggleCateringDirection()
        {
            CateringCar.PlayRisePlatformAudio();
        }

        /// <summary>
        /// Sent from the client and run on the server, with the requested up/down direction passed
        /// through unchanged.
        /// </summary>
        [ServerRpc]
        private void ServerRpcToggleCateringDirection(bool up)
        {
            ToggleCateringDirection(up);
        }

        [ServerRpc]
        private void ServerRpcToggleCateringConnectionToPlane()
        {
            ToggleCateringConnectionToPlane();
        }

        [ServerRpc]
        private void ServerRpcDisableConveyor()
        {
            DisableConveyor();
        }

        [ServerRpc]
        private void ServerRpcToggleConveyorDirection(Enums.VerticalDirection verticalDirection)
        {
            ToggleConveyorDirection(verticalDirection);
        }

        [ServerRpc]
        private void ServerRpcToggleConveyorBelt()
        {
            ToggleConveyorBeltInternal();
        }

        [ServerRpc]
        private void ServerRpcToggleConveyorBeltDirection()
        {
            ToggleConveyorBeltDirectionInternal();
        }

        /// <summary>
        /// Sync variable indexes map as 0 to driverClientId, 1 to passengerClientId and 2 to
        /// numberOfPlayersInside. Each is read as a packed Int32, and the third argument is passed
        /// as the setter's asServer flag. Any other index returns false to report that it was not
        /// handled here.
        /// </summary>
        public override bool ReadSyncVar(PooledReader PooledReader0, uint UInt321, bool Boolean2)
        {
            if (UInt321 == 2u)
            {
                int x = PooledReader0.ReadInt32(AutoPackType.Packed);
                sync___set_value_numberOfPlayersInside(x, Boolean2);
                return true;
            }
            if (UInt321 == 1u)
            {
                int x = PooledReader0.ReadInt32(AutoPackType.Packed);
                sync___set_value_passengerClientId(x, Boolean2);
                return true;
            }
            if (UInt321 == 0u)
            {
                int x = PooledReader0.ReadInt32(AutoPackType.Packed);
                sync___set_value_driverClientId(x, Boolean2);
                return true;
            }

            return false;
        }

        public override void Awake___UserLogic()
        {
            // These lookups may return null on vehicles without that role, which is why the later
            // calls check before use.
            vc = GetComponent<NWH.VehiclePhysics2.VehicleController>();
            rb = GetComponent<Rigidbody>();
            LuggageLoader = GetComponent<LuggageLoader>();
            StairsCar = GetComponent<StairsCar>();
            CateringCar = GetComponent<CateringCar>();
            Truck = GetComponent<Truck>();
            FollowMeVehicle = GetComponent<FollowMeVehicle>();
            ShuttleBus = GetComponent<ShuttleBus>();
            NWH_Addon = GetComponent<NWH_VehicleControllerAddon>();
    
            if (ExitPointDriver != null)
            {
                exitConditionDriver = ExitPointDriver.GetComponent<Conditions.Condition_SphereCast>();
            }
            if (ExitPointPassenger != null)
            {
                exitConditionPassenger = ExitPointPassenger.GetComponent<Conditions.Condition_SphereCast>();
            }
    
            // A scene-wide search that returns the first provider found, or null if there is none.
            steeringWheelInputProvider = FindObjectOfType<SteeringWheelInputProvider>();
            
            // A Unity object tests false when it is missing or destroyed, so only vehicles that
            // have a catering or truck part get the back-reference.
            if (CateringCar)
            {
                CateringCar.SetVehicleController(this);
            }
            
            if (Truck)
            {
                Truck.SetVehicleController(this);
            }
            
            if (continuesVehicleAudio != null)
            {
                // vc is dereferenced here and at the collision hook without a null check, so the
                // NWH VehicleController must be on the same object. The skid observer is attached
                // before the audio is initialized.
                vc.skidmarksAudio.AddObserver(continuesVehicleAudio.ToggleSkidmarks);
                continuesVehicleAudio.Initialize();
            }

            if (driverCollider != null)
            {
                // The driver collider starts hidden.
                driverCollider.gameObject.SetActive(false);
            }
            
            interaction = GetComponent<JalroRen.Interactions.Interaction>();
            // The null-conditional calls skip door wiring when a door interaction is not assigned.
            doorInteraction?.SetAction(DoorInteract);
            passengerDoorInteraction?.SetAction(PassengerDoorInteract);
            doorInteraction?.SetCondition(DriverDoorCondition);
            passengerDoorInteraction?.SetCondition(PassengerDoorCondition);
            // CableCollision is registered as the callback for damaging collisions reported by the
            // physics controller.
            vc.AddOnDamagingCollision(CableCollision);
        
            animatorControl = GetComponent<IAnimatorControl>();
        }

        #region SyncVareble
        // Generated method. Prefixed with sync___get, and then the property name.
[System.Runtime.CompilerServices.SpecialName]
public int sync___get_value_driverClientId() =>
driverClientId;

// Generated method. Prefixed with sync___Set, and then the property name.
        [System.Runtime.CompilerServices.SpecialName]
        public void sync___set_value_driverClientId(int value, bool asServer)
        {
            // The local field is written when called as server, or on any instance that is not the
            // server. A host's client-side call therefore does not overwrite the value the server
            // already holds.
            if (asServer || !base.IsServer)
            {
                driverClientId = value;
            }
            // The SyncVar object is only updated in play mode, not in the editor.
            if (Application.isPlaying)
            {
                syncVar___driverClientId.SetValue(value, asServer);
            }
        }


        // Generated method. Prefixed with sync___get, and then the property name.
[System.Runtime.CompilerServices.SpecialName]
public int sync___get_value_passengerClientId() =>
passengerClientId;

// Generated method. Prefixed with sync___Set, and then the property name.
        [System.Runtime.CompilerServices.SpecialName]
        public void sync___set_value_passengerClientId(int value, bool asServer)
        {
            // This follows the same rule as the driver setter.
            if (asServer || !base.IsServer)
            {
                passengerClientId = value;
            }
            if (Application.isPlaying)
            {
                syncVar___passengerClientId.SetValue(value, asServer);
            }
        }


        // Generated method. Prefixed with sync___get, and then the property name.
[System.Runtime.CompilerServices.SpecialName]
public int sync___get_value_numberOfPlayersInside() =>
numberOfPlayersInside;

// Generated method. Prefixed with sync___Set, and then the property name.
        [System.Runtime.CompilerServices.SpecialName]
        public void sync___set_value_numberOfPlayersInside(int value, bool asServer)
        {
            // This follows the same rule as the driver setter.
            if (asServer || !base.IsServer)
            {
                numberOfPlayersInside = value;
            }
            if (Application.isPlaying)
            {
                syncVar___numberOfPlayersInside.SetValue(value, asServer);
            }
        }
        #endregion
        /// <summary>
        /// A plain holder that pairs a position with a rotation.
        /// </summary>
        public class SavedTransform
        {
            public Vector3 pos;
            public Quaternion rotation;
        }
    }  
}
