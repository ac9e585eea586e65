/*
 * Relays one client's vehicle inputs to every other client, and lets a client ask the server to
 * run stairs and catering actions. Each input goes through a ServerRpc that forwards it unchanged
 * to a matching ObserversRpc by value type (float, int or bool). Each receiving client then
 * switches on the input name and writes the value into the matching property under vc. The stairs
 * observer RPCs drive StairsCar's up and down events on clients only, because they exclude the
 * server.
 */
using FishNet.Object;
using FishNet.Object.Synchronizing;
using UnityEngine;
using JalroRen;
using NWH.VehiclePhysics2;
using static Enums;

namespace JalroRen.Vehicles
{
    /// <summary>
    /// Handles all vehicle driving related functionality and state, contains references to some other components
    /// </summary>
    public partial class VehicleController : NetworkBehaviour, IVehicle, IAnimationReceiver, IPhysicalObject
    {
        //These methods pass the inputs of the owner through the server to the other clients

        [ServerRpc]
        public void ServerRpcPassFloatInput(Enums.VehicleInputName inputName, float value)
        {
            // The server does not apply the value itself. It only forwards it, so clients receive
            // the input only if this relay runs.
            ObserverRpcPassFloatInput(inputName, value);
        }
        /// <summary>
        /// Under FishNet's default ServerRpc settings, only the owning client can call this and the
        /// other two input relays.
        /// </summary>
        [ServerRpc]
        public void ServerRpcPassIntInput(Enums.VehicleInputName inputName, int value)
        {
            ObserverRpcPassIntInput(inputName, value);
        }
        [ServerRpc]
        public void ServerRpcPassBoolInput(Enums.VehicleInputName inputName, bool value)
        {
            ObserverRpcPassBoolInput(inputName, value);
        }


        //Observer for float methods
        [ObserversRpc(ExcludeOwner = true)]
        public void ObserverRpcPassFloatInput(Enums.VehicleInputName inputName, float value)
        {
            // ExcludeOwner keeps the value from being sent back to the owner, which produced it.
            // Any input name not listed here, such as an int or bool one sent through the float
            // path, falls to default and is ignored.
            switch (inputName)
            {
                case Enums.VehicleInputName.Throttle:
                    vc.input.Throttle = value;
                    break;
                case Enums.VehicleInputName.Brakes:
                    vc.input.Brakes = value;
                    break;
                case Enums.VehicleInputName.Steering:
                    vc.input.Steering = value;
                    break;
                case Enums.VehicleInputName.Clutch:
                    vc.input.Clutch = value;
                    break;
                case Enums.VehicleInputName.Handbrake:
                    vc.input.Handbrake = value;
                    break;
                case Enums.VehicleInputName.AngularVelocity:
                    // Unlike the other cases, this value goes straight into the engine's angular
                    // velocity rather than into an input property.
                    vc.powertrain.engine.angularVelocity = value;
                    break;
                default:
                    break;
            }
        }
        //Observer for int methods
        [ObserversRpc(ExcludeOwner = true)]
        public void ObserverRpcPassIntInput(Enums.VehicleInputName inputName, int value)
        {
            switch (inputName)
            {
                case Enums.VehicleInputName.LightsIntState:
                    // The lights arrive as one int and are applied through SetStateFromInt instead
                    // of being stored as an input.
                    vc.effectsManager.lightsManager.SetStateFromInt(value);
                    break;
                case Enums.VehicleInputName.ShiftInto:
                    vc.input.ShiftInto = value;
                    break;
                default:
                    break;
            }
        }
        //Observer for bool methods
        [ObserversRpc(ExcludeOwner = true)]
        public void ObserverRpcPassBoolInput(Enums.VehicleInputName inputName, bool value)
        {
            // The names handled here do not overlap with the float or int switches. Each name must
            // therefore be sent through the RPC whose value type matches it, or it has no effect.
            switch (inputName)
            {
                case Enums.VehicleInputName.EngineStartStop:
                    vc.input.EngineStartStop = value;
                    break;
                case Enums.VehicleInputName.Boost:
                    vc.input.Boost = value;
                    break;
                case Enums.VehicleInputName.CruiseControl:
                    vc.input.CruiseControl = value;
                    break;
                case Enums.VehicleInputName.FlipOver:
                    vc.input.FlipOver = value;
                    break;
                case Enums.VehicleInputName.Horn:
                    vc.input.Horn = value;
                    break;
                case Enums.VehicleInputName.TrailerAttachDetach:
                    vc.input.TrailerAttachDetach = value;
                    break;
                case Enums.VehicleInputName.ShiftUp:
                    vc.input.ShiftUp = value;
                    break;
                case Enums.VehicleInputName.ShiftDown:
                    vc.input.ShiftDown = value;
                    break;
                default:
                    break;
            }
        }

        //Event synchronization Server --> Observer

        //Disable stairs
        [ServerRpc]
        public void ServerRpcDisableStairs()
        {
            DisableStairs();
        }
        [ObserversRpc(ExcludeServer = true)]
        public void ObserverRpcDisableStairs()
        {
            // Both directions are switched off, so the stairs end in neither the up nor the down
            // state.
            StairsCar.StairsEventDown(false);
            StairsCar.StairsEventUp(false);
        }
        //Toggle stairs direction
        [ObserversRpc(ExcludeServer = true)]
        public void ObserverRpcToggleStairsDirection(bool up)
        {
            // The opposite direction is always cleared before the chosen one is raised. As a
            // result, only one of the two events is left true after the call.
            if (up)
            {
                StairsCar.StairsEventDown(false);
                StairsCar.StairsEventUp(true);
            }
            else
            {
                StairsCar.StairsEventUp(false);
                StairsCar.StairsEventDown(true);
            }
        }
        /// <summary>
        /// The client only passes the wanted direction. ToggleStairsDirection then runs on the
        /// server with that flag.
        /// </summary>
        [ServerRpc]
        public void ServerRpcToggleStairsDirection(bool up)
        {
            ToggleStairsDirection(up);
        }
        //Toggle stairs connection
        [ServerRpc]
        public void ServerRpcToggleStairsConnectionToPlane()
        {
            // This takes no arguments, so the server-side ToggleStairsConnectionToPlane decides
            // the new state from its own data.
            ToggleStairsConnectionToPlane();
        }
        //Toggle stop pipes -> stairs
        [ServerRpc]
        public void ServerRpcToggleStopPipesStairs()
        {
            // Already running on the server, this hands off to StairsCar's own
            // ToggleStopPipesServerRpc.
            StairsCar.ToggleStopPipesServerRpc();
        }
        //Toggle stop pipes -> catering
        [ServerRpc]
        public void ServerRpcToggleStopPipesCatering()
        {
            // This works the same way as the stairs version, but goes to CateringCar.
            CateringCar.ToggleStopPipesServerRpc();
        }
        //Disable catering
        [ServerRpc]
        public void ServerRpcDisableCatering()
        {
            // This forwards with no arguments to DisableCatering, which runs on the server.
            DisableCatering();
        }
    }

}
