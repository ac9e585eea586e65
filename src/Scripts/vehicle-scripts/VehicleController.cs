/*
 * Runs the vehicle's driver-facing controls: lights, blinkers, follow-me and operation lamps,
 * wipers, engine start and stop, coupling links, shuttle bus doors, driver and passenger avatars,
 * restoring a towed chain's position, and the horn. Most networked actions share one shape. The
 * public entry runs the Internal method directly when multiplayer is off or this instance is the
 * server. Otherwise it sends a ServerRpc, and the server runs the Internal method and then an
 * ObserversRpc that excludes the server. State shared across these paths includes lightsStage,
 * lights, manualLights, _direction, EngineState and the front and back attached vehicles, which
 * engine, light and blinker changes are passed on to.
 */
using System.Collections;
using System.Collections.Generic;
using FishNet.Object;
using JalroRen.Interactions;
using JalroRen.Player;
using NWH.VehiclePhysics2;
using NWH.VehiclePhysics2.Effects;
using NWH.VehiclePhysics2.Input;
using NWH.VehiclePhysics2.Modules.Trailer;
using UnityEngine;
using UnityEngine.InputSystem;

namespace JalroRen.Vehicles
{
    public partial class VehicleController : NetworkBehaviour, IVehicle, IAnimationReceiver, IPhysicalObject
    {
        /// <summary>
        /// Cycles the light stage one step per press and wraps from Full back to Off. Stepping past
        /// Full gives a value greater than Full, which is reset to Off. Every stage above Off
        /// counts as lights on.
        /// </summary>
        private void ToggleLightsManuallyClientRpc()
        {
            lightsStage++;

            if (lightsStage > LightsStage.Full)
                lightsStage = LightsStage.Off;
            
            lights = lightsStage > LightsStage.Off;
            
            // Set on every manual press, including one that cycles back to Off. After this, the
            // automatic path returns early, so starting or stopping the engine no longer changes
            // these lights.
            manualLights = true;
            if (lights)
            {
                vehicleAudio.LightsOnEvent();
                // Brake lights are forced on for as long as the manual lights are on.
                vc.effectsManager.lightsManager.brakeLights.forcedState = true;
                
                lightsToggleOn.InvokeToDo();
                
                // Only the Traffic stage gives the traffic lights their long range. Every other
                // lit stage sets them back to the short range.
                ToggleTrafficLights(lightsStage == LightsStage.Traffic);
            }
            else
            {
                vehicleAudio.LightsOffEvent();
                vc.effectsManager.lightsManager.brakeLights.forcedState = false;
                // Clearing the forced flag alone would leave the brake lights lit. They are also
                // switched off and their light sources are pushed to match.
                vc.effectsManager.lightsManager.brakeLights.On = false;
                vc.effectsManager.lightsManager.brakeLights.ForceToggleSources();
                
                lightsToggleOff.InvokeToDo();
            }
        }
        
        /// <summary>
        /// Passes the automatic light state to this vehicle and to the vehicles directly coupled in
        /// front and behind. The neighbours get ToggleLightsAutomaticallyServerRpc rather than
        /// ToggleLights, so this call reaches only one vehicle in each direction.
        /// </summary>
        public void ToggleLights(bool state)
        {
            ToggleLightsAutomaticallyServerRpc(state);
            if (attachedVehicleFront != null) attachedVehicleFront.ToggleLightsAutomaticallyServerRpc(state);
            if (attachedVehicleBack != null) attachedVehicleBack.ToggleLightsAutomaticallyServerRpc(state);
        }

        private void ToggleTrafficLights(bool state)
        {
            // A null or empty traffic light array leaves the ranges untouched.
            if (trafficLights != null && trafficLights.Length > 0)
                foreach (Light light in trafficLights)
                    light.range = state ? longDistanceRange : shortDistanceRange;
        }

        /// <summary>
        /// Calls the client method directly on this instance.
        /// </summary>
        private void ToggleLightsAutomaticallyServerRpc(bool state)
        {
            ToggleLightsAutomaticallyClientRpc(state);
        }

        private void ToggleLightsAutomaticallyClientRpc(bool state)
        {
            // Manual control overrides engine-driven lights. When the manual stage is Off, the
            // brake light sources are still forced off, so an automatic call cannot leave them
            // lit.
            if (manualLights)
            {
                if (lightsStage == LightsStage.Off)
                    vc.effectsManager.lightsManager.brakeLights.ForceToggleSources(false);
                
                return;
            }
            
            if (state)
                lightsToggleOn.InvokeToDo();
            else
                lightsToggleOff.InvokeToDo();
            
            lights = state;
            // Automatic on always maps to the Basic stage, so the next manual press continues the
            // cycle from Basic.
            lightsStage = lights ? LightsStage.Basic : LightsStage.Off;
        }

        /// <summary>
        /// Plays the matching hazard sound and fires the matching on or off action. Its only caller
        /// here is the operation lights toggle.
        /// </summary>
        private void ToggleHazardLights(bool state)
        {
            if (state)
            {
                vehicleAudio.HazardLightsOnEvent();
                hazardLightsToggleOn.InvokeToDo();
            }
            else
            {
                vehicleAudio.HazardLightsOffEvent();
                hazardLightsToggleOff.InvokeToDo();
            }
        }

        // Left blinkers:

        private void ToggleLeftBlinkersServerRpc()
        {
            // Calls the client method directly on this instance.
            ToggleLeftBlinkersClientRpc();
        }
        
        /// <summary>
        /// Input callback. The context is ignored, and every trigger toggles once.
        /// </summary>
        private void ToggleLeftBlinkers(InputAction.CallbackContext context)
        {
            ToggleLeftBlinkersServerRpc();
        }

        /// <summary>
        /// A second press in the same direction turns the blinkers off. Any other state, None or
        /// Right, switches to Left.
        /// </summary>
        private void ToggleLeftBlinkersClientRpc()
        {
            if (_direction == Enums.Direction.Left)
                DisableLeftBlinkers();
            else
                EnableLeftBlinkers();
        }

        /// <summary>
        /// _direction holds a single value, so left and right are mutually exclusive. Active right
        /// blinkers are stopped first, so their objects and loop sound do not stay on.
        /// </summary>
        private void EnableLeftBlinkers()
        {
            if (_direction == Enums.Direction.Right)
                DisableRightBlinkers();

            _direction = Enums.Direction.Left;
            // The start sound plays even with the engine off. The flashing loop itself waits for
            // the engine.
            if (vehicleAudio != null)
                vehicleAudio.BlinkerStart();
            

            TryToStartLeftBlinkerLoop();
            
            // Coupled vehicles copy the blinker change, and each one passes it on to its own
            // coupled vehicles.
            if (attachedVehicleFront != null)
                attachedVehicleFront.EnableLeftBlinkers();

            if (attachedVehicleBack != null)
                attachedVehicleBack.EnableLeftBlinkers();
        }

        private void DisableLeftBlinkers()
        {
            // The loop is stopped before the direction is cleared. The front and back vehicles are
            // then told to turn their left blinkers off too.
            StopLeftBlinkerLoop();

            _direction = Enums.Direction.None;
            if (vehicleAudio != null)
                vehicleAudio.BlinkerStop();
            
            if (attachedVehicleFront != null)
                attachedVehicleFront.DisableLeftBlinkers();

            if (attachedVehicleBack != null)
                attachedVehicleBack.DisableLeftBlinkers();
        }

        /// <summary>
        /// Called from EnableLeftBlinkers and again on engine start. A left turn chosen while the
        /// engine was off therefore starts flashing once the engine runs.
        /// </summary>
        private void TryToStartLeftBlinkerLoop()
        {
            if (_direction != Enums.Direction.Left) return;
            
            if (!EngineState) return;
            
            foreach (GameObject blinker in lBlinkers)
                blinker.SetActive(true);

            if (vehicleAudio != null)
                vehicleAudio.BlinkerLoopStart();
        }

        /// <summary>
        /// Hides every left blinker object and stops the loop sound without touching _direction.
        /// Engine stop relies on this, so the chosen direction comes back on the next engine start.
        /// </summary>
        private void StopLeftBlinkerLoop()
        {
            foreach (GameObject blinker in lBlinkers)
                blinker.SetActive(false);

            if (vehicleAudio != null)
                vehicleAudio.BlinkerLoopStop();
        }

        // Right blinkers:

        private void ToggleRightBlinkersServerRpc()
        {
            // Calls the client method directly on this instance.
            ToggleRightBlinkersClientRpc();
        }
        
        /// <summary>
        /// Input callback. The context is ignored, and every trigger toggles once.
        /// </summary>
        private void ToggleRightBlinkers(InputAction.CallbackContext context)
        {
            ToggleRightBlinkersServerRpc();
        }
        
        private void ToggleRightBlinkersClientRpc()
        {
            // Mirrors the left toggle. Pressing Right while Right is active clears it, and any
            // other state switches to Right.
            if (_direction == Enums.Direction.Right)
                DisableRightBlinkers();
            else 
                EnableRightBlinkers();
        }

        private void EnableRightBlinkers()
        {
            // Active left blinkers are stopped before _direction is overwritten, keeping the two
            // sides mutually exclusive.
            if (_direction == Enums.Direction.Left)
                DisableLeftBlinkers();

            _direction = Enums.Direction.Right;
            if (vehicleAudio != null)
                vehicleAudio.BlinkerStart();
            
            // Starts flashing only if the engine is running. Otherwise the right loop waits for
            // TurnOnEngineInternal.
            TryToStartRightBlinkerLoop();
            
            if (attachedVehicleFront != null)
                attachedVehicleFront.EnableRightBlinkers();

            if (attachedVehicleBack != null)
                attachedVehicleBack.EnableRightBlinkers();
        }

        private void DisableRightBlinkers()
        {
            // The loop stops first, then the direction clears to None. The change is passed on to
            // the front and back vehicles.
            StopRightBlinkerLoop();

            _direction = Enums.Direction.None;
            
            if (vehicleAudio != null)
                vehicleAudio.BlinkerStop();

            if (attachedVehicleFront != null)
                attachedVehicleFront.DisableRightBlinkers();

            if (attachedVehicleBack != null)
                attachedVehicleBack.DisableRightBlinkers();
        }

        /// <summary>
        /// Requires both the Right direction and a running engine before any right blinker object
        /// is shown.
        /// </summary>
        private void TryToStartRightBlinkerLoop()
        {
            if (_direction != Enums.Direction.Right) return;
            
            if (!EngineState) return;
            
            foreach (GameObject blinker in rBlinkers)
                blinker.SetActive(true);

            if (vehicleAudio != null)
                vehicleAudio.BlinkerLoopStart();
        }

        /// <summary>
        /// Unconditional stop that keeps _direction, so engine stop can pause flashing and engine
        /// start can resume it.
        /// </summary>
        private void StopRightBlinkerLoop()
        {
            foreach (GameObject blinker in rBlinkers)
                blinker.SetActive(false);
            
            if (vehicleAudio != null)
                vehicleAudio.BlinkerLoopStop();
        }

        /// <summary>
        /// Does nothing when this vehicle has no follow-me component. The Internal method does not
        /// check that reference itself.
        /// </summary>
        private void ToggleFollowMeLights(InputAction.CallbackContext context)
        {
            if (FollowMeVehicle != null)
                ToggleFollowMeLights();
        }
        
        /// <summary>
        /// Offline or on the server, the toggle runs here. A client only sends the ServerRpc and
        /// sees the change when the server's observer broadcast arrives back.
        /// </summary>
        private void ToggleFollowMeLights()
        {
            if (!LocalNetworkManager.GetInstance().MultiplayerEnabled || IsServer)
            {
                ToggleFollowMeLightsInternal();
                return;
            }

            ServerRpcToggleFollowMeLights();
        }

        /// <summary>
        /// Each peer flips its own lamp state, so peers stay in step only while they start from the
        /// same state. Only the server re-broadcasts. Observers run with IsServer false and do not
        /// send again.
        /// </summary>
        private void ToggleFollowMeLightsInternal()
        {
            FollowMeVehicle.ToggleFollowMeLamp();
            if (IsServer)
                ObserverRpcToggleFollowMeLights();
        }
        
        [ServerRpc]
        private void ServerRpcToggleFollowMeLights()
        {
            ToggleFollowMeLightsInternal();
        }
        
        /// <summary>
        /// ExcludeServer keeps the server from toggling a second time after it already ran the
        /// Internal method.
        /// </summary>
        [ObserversRpc(ExcludeServer = true)]
        private void ObserverRpcToggleFollowMeLights()
        {
            ToggleFollowMeLightsInternal();
        }

        /// <summary>
        /// Does nothing when this vehicle has no follow-me component.
        /// </summary>
        private void ToggleFollowMeStopLights(InputAction.CallbackContext context)
        {
            if (FollowMeVehicle != null)
                ToggleFollowMeStopLights();
        }
        
        /// <summary>
        /// Same routing as the follow-me lamp: offline or server runs locally, and a client goes
        /// through the server.
        /// </summary>
        private void ToggleFollowMeStopLights()
        {
            if (!LocalNetworkManager.GetInstance().MultiplayerEnabled || IsServer)
            {
                ToggleFollowMeStopLightsInternal();
                return;
            }

            ServerRpcToggleFollowMeStopLights();
        }

        /// <summary>
        /// Toggles the stop light on this peer. The server then repeats the toggle on all observing
        /// clients.
        /// </summary>
        private void ToggleFollowMeStopLightsInternal()
        {
            FollowMeVehicle.ToggleStopLight();
            if (IsServer)
                ObserverRpcToggleFollowMeStopLights();
        }
        
        [ServerRpc]
        private void ServerRpcToggleFollowMeStopLights()
        {
            ToggleFollowMeStopLightsInternal();
        }
        
        [ObserversRpc(ExcludeServer = true)]
        private void ObserverRpcToggleFollowMeStopLights()
        {
            ToggleFollowMeStopLightsInternal();
        }
        
        /// <summary>
        /// Input callback for the operation lights. Unlike the follow-me handlers it has no null
        /// check, because the Internal method handles both vehicle kinds.
        /// </summary>
        private void ToggleOperationLights(InputAction.CallbackContext context)
        {
            ToggleOperationLights();
        }
        
        private void ToggleOperationLights()
        {
            if (!LocalNetworkManager.GetInstance().MultiplayerEnabled || IsServer)
            {
                ToggleOperationLightsInternal();
                return;
            }

            ServerRpcToggleOperationLights();
        }

        private void ToggleOperationLightsInternal()
        {
            // The flag is flipped before use, so the explicit state passed on is the new one. The
            // first call after false passes true.
            OperationLights = !OperationLights;
            if (FollowMeVehicle != null)
                FollowMeVehicle.ToggleOperationLights(OperationLights);
            else if (hazardLightsToggleOn)
                ToggleHazardLights(OperationLights);
            
            if (IsServer)
                ObserverRpcToggleOperationLights();
        }
        
        [ServerRpc]
        private void ServerRpcToggleOperationLights()
        {
            ToggleOperationLightsInternal();
        }
        
        [ObserversRpc(ExcludeServer = true)]
        private void ObserverRpcToggleOperationLights()
        {
            ToggleOperationLightsInternal();
        }

        // Wipers:
        private void ToggleWipers(InputAction.CallbackContext context)
        {
            // Input callback. The context is ignored.
            ToggleWipersServerRpc();
        }

        private void ToggleWipersServerRpc()
        {
            ToggleWipersClientRpc();
        }
        
        private void ToggleWipersClientRpc()
        {
            // A vehicle without wipers ignores the request.
            wipers?.ToggleWipers();
        }

        public void ToggleWindshieldEffects(bool state)
        {
            // Sets the windshield effects to an explicit state. Nothing happens when there are no
            // wipers.
            wipers?.ToggleWindshieldEffects(state);
        }

        /// <summary>
        /// Public entry that follows the same offline, server or client routing as the other
        /// networked toggles.
        /// </summary>
        public void TurnOnEngine()
        {
            if (!LocalNetworkManager.GetInstance().MultiplayerEnabled || IsServer)
            {
                TurnOnEngineInternal();
                return;
            }
            
            ServerRpcTurnOnEngine();
        }

        private void TurnOnEngineInternal()
        {
            // Makes repeated starts no-ops. EngineState is set before the coupled vehicles are
            // called, so a link that leads back to this vehicle stops here.
            if (EngineState) return;
            
            vehicleAudio.StartEngine();
            // Blocks vehicle input for engineStartDelay seconds while the start sound plays.
            StartCoroutine(EngineBlockCoroutine());
            EngineState = true;
            if (attachedVehicleFront != null) attachedVehicleFront.TurnOnEngine();
            if (attachedVehicleBack != null) attachedVehicleBack.TurnOnEngine();
            // Starts the physics engine only if it is not already running, so a start triggered
            // elsewhere is not repeated.
            if (!vc.powertrain.engine.IsRunning) vc.powertrain.engine.Start();
            
            engineOn?.InvokeToDo();

            // Turns the lights on unless the player has taken manual control of them.
            ToggleLights(true);
            vc.ToggleActiveLightsManager(true);

            // Resumes whichever blinker side _direction still holds from before the engine was
            // stopped. The other side's guard returns at once.
            TryToStartRightBlinkerLoop();
            TryToStartLeftBlinkerLoop();

            if (LuggageLoader != null)
                LuggageLoader.OnEngineStart();
            
            if (IsServer)
                ObserverRpcTurnOnEngine();
        }
        
        [ServerRpc]
        private void ServerRpcTurnOnEngine()
        {
            TurnOnEngineInternal();
        }
        
        [ObserversRpc(ExcludeServer = true)]
        private void ObserverRpcTurnOnEngine()
        {
            TurnOnEngineInternal();
        }

        /// <summary>
        /// Unblocks input after the delay. This still happens if the engine is stopped during the
        /// wait, because nothing stops this coroutine.
        /// </summary>
        private IEnumerator EngineBlockCoroutine()
        {
            vc.input.SetBlocking(true);
            yield return new WaitForSeconds(engineStartDelay);
            vc.input.SetBlocking(false);
        }
        
        public void TurnOffEngine()
        {
            if (!LocalNetworkManager.GetInstance().MultiplayerEnabled || IsServer)
            {
                TurnOffEngineInternal();
                return;
            }
            
            ServerRpcTurnOffEngine();
        }

        private void TurnOffEngineInternal()
        {
            // Makes repeated stops no-ops. EngineState is cleared before the coupled vehicles are
            // called, so a link that leads back returns at once.
            if (!EngineState) return;
            
            vehicleAudio.StopEngine();
            EngineState = false;
            if (attachedVehicleFront != null) attachedVehicleFront.TurnOffEngine();
            if (attachedVehicleBack != null) attachedVehicleBack.TurnOffEngine();
            // Stops the physics engine only while its ignition is on.
            if (vc.powertrain.engine.ignition) vc.powertrain.engine.Stop();
            
            engineOff?.InvokeToDo();

            // Engine stop also shuts down the stairs, catering and conveyor equipment.
            DisableStairs();
            DisableCatering();
            DisableConveyor();

            ToggleLights(false);

            // Both loops stop but _direction is kept, so TurnOnEngineInternal can resume the
            // chosen blinker.
            StopLeftBlinkerLoop();
            StopRightBlinkerLoop();

            vc.ToggleActiveLightsManager(false);

            // Both luggage loader steps depend on the same null check: the belt is stopped first,
            // then the loader gets its engine-stop notice.
            if (LuggageLoader != null)
                LuggageLoader.StopConveyorBelt();
            
            if (LuggageLoader != null)
                LuggageLoader.OnEngineStop();
            
            if (IsServer)
                ObserverRpcTurnOffEngine();
        }
        
        [ServerRpc]
        private void ServerRpcTurnOffEngine()
        {
            TurnOffEngineInternal();
        }
        
        [ObserversRpc(ExcludeServer = true)]
        private void ObserverRpcTurnOffEngine()
        {
            TurnOffEngineInternal();
        }

        public void RegisterVehicleAttachmentFront()
        {
            // Resolves the VehicleController of the vehicle coupled to the front hitch. The result
            // is null when there is no front hitch module.
            attachedVehicleFront = trailerHitchModuleFront?.GetTrailerModule().VehicleController.gameObject
                .GetComponent<VehicleController>();
        }

        public void RegisterVehicleAttachmentBack()
        {
            // Same lookup through the back hitch. The result is null when there is no back hitch
            // module.
            attachedVehicleBack = trailerHitchModuleBack?.GetTrailerModule().VehicleController.gameObject
                .GetComponent<VehicleController>();
        }

        /// <summary>
        /// Clearing the link stops engine, light and blinker changes from reaching the uncoupled
        /// vehicle.
        /// </summary>
        public void UnregisterVehicleAttachmentFront()
        {
            attachedVehicleFront = null;
        }

        public void UnregisterVehicleAttachmentBack()
        {
            attachedVehicleBack = null;
        }
        
        public void EnableSteeringWheel()
        {
            // Connects the steering wheel input provider to this vehicle's physics controller.
            // Passing null disconnects it again.
            steeringWheelInputProvider.SetVehicle(vc);
        }
        
        public void DisableSteeringWheel()
        {
            steeringWheelInputProvider.SetVehicle(null);
        }
        
        /// <summary>
        /// Input callback. The context is ignored.
        /// </summary>
        private void ToggleShuttleBusLeftDoors(InputAction.CallbackContext context)
        {
            ToggleShuttleBusLeftDoors();
        }

        private void ToggleShuttleBusLeftDoors()
        {
            // Offline or server toggles the left doors here. A client goes through the ServerRpc.
            if (!LocalNetworkManager.GetInstance().MultiplayerEnabled || IsServer)
            {
                ToggleShuttleBusLeftDoorsInternal();
                return;
            }

            ServerRpcToggleShuttleBusLeftDoors();
        }

        private void ToggleShuttleBusLeftDoorsInternal()
        {
            // A vehicle without a shuttle bus component skips the door toggle, but the server
            // still sends the observer broadcast.
            if (ShuttleBus != null)
                ShuttleBus.ToggleLeftDoors();

            if (IsServer)
                ObserverRpcToggleShuttleBusLeftDoors();
        }
        
        [ServerRpc]
        private void ServerRpcToggleShuttleBusLeftDoors()
        {
            ToggleShuttleBusLeftDoorsInternal();
        }
        
        [ObserversRpc(ExcludeServer = true)]
        private void ObserverRpcToggleShuttleBusLeftDoors()
        {
            ToggleShuttleBusLeftDoorsInternal();
        }

        /// <summary>
        /// Input callback. The context is ignored.
        /// </summary>
        private void ToggleShuttleBusRightDoors(InputAction.CallbackContext context)
        {
            ToggleShuttleBusRightDoors();
        }

        private void ToggleShuttleBusRightDoors()
        {
            // Same routing as the left doors.
            if (!LocalNetworkManager.GetInstance().MultiplayerEnabled || IsServer)
            {
                ToggleShuttleBusRightDoorsInternal();
                return;
            }

            ServerRpcToggleShuttleBusRightDoors();
        }

        private void ToggleShuttleBusRightDoorsInternal()
        {
            // A vehicle without a shuttle bus component skips the toggle. The server still sends
            // the broadcast.
            if (ShuttleBus != null)
                ShuttleBus.ToggleRightDoors();
            
            if (IsServer)
                ObserverRpcToggleShuttleBusRightDoors();
        }
        
        [ServerRpc]
        private void ServerRpcToggleShuttleBusRightDoors()
        {
            ToggleShuttleBusRightDoorsInternal();
        }
        
        [ObserversRpc(ExcludeServer = true)]
        private void ObserverRpcToggleShuttleBusRightDoors()
        {
            ToggleShuttleBusRightDoorsInternal();
        }

        /// <summary>
        /// The six door bindings map to zero-based door indices. Door1 sends 0 and Door6 sends 5.
        /// </summary>
        private void ToggleShuttleDoor1(InputAction.CallbackContext context)
        {
            ToggleShuttleBusDoor(0);
        }

        private void ToggleShuttleDoor2(InputAction.CallbackContext context)
        {
            ToggleShuttleBusDoor(1);
        }

        private void ToggleShuttleDoor3(InputAction.CallbackContext context)
        {
            ToggleShuttleBusDoor(2);
        }

        private void ToggleShuttleDoor4(InputAction.CallbackContext context)
        {
            ToggleShuttleBusDoor(3);
        }

        private void ToggleShuttleDoor5(InputAction.CallbackContext context)
        {
            ToggleShuttleBusDoor(4);
        }

        private void ToggleShuttleDoor6(InputAction.CallbackContext context)
        {
            ToggleShuttleBusDoor(5);
        }

        /// <summary>
        /// The door index travels unchanged through the ServerRpc and the observer broadcast, so
        /// every peer toggles the same door.
        /// </summary>
        private void ToggleShuttleBusDoor(int value)
        {
            if (!LocalNetworkManager.GetInstance().MultiplayerEnabled || IsServer)
            {
                ToggleShuttleBusDoorInternal(value);
                return;
            }
            
            ServerRpcToggleShuttleBusDoor(value);
        }
        
        private void ToggleShuttleBusDoorInternal(int value)
        {
            if (ShuttleBus != null)
                ShuttleBus.ToggleDoor(value);

            if (IsServer)
                ObserverRpcToggleShuttleBusDoor(value);
        }
        
        [ServerRpc]
        private void ServerRpcToggleShuttleBusDoor(int value)
        {
            ToggleShuttleBusDoorInternal(value);
        }

        [ObserversRpc(ExcludeServer = true)]
        private void ObserverRpcToggleShuttleBusDoor(int value)
        {
            ToggleShuttleBusDoorInternal(value);
        }

        private void ToggleHeadphones(InputAction.CallbackContext context)
        {
            // Toggles the player's headphones locally without any network call.
            PlayerManager.GetInstance().ToggleHeadphones();
        }
        
        /// <summary>
        /// Nothing happens without a driver seat parent. An avatar that already exists is shown
        /// through the dithered transition. Otherwise the driver skin is instantiated under the
        /// seat, its animation variant is set, and SetDriver continues the setup over later frames.
        /// </summary>
        private void ShowDriver()
        {
            if (!driverParent) return;

            if (driverObj)
            {
                ToggleAvatarRespectingTransition(driverObj, true);
                return;
            }

            PlayerManager.GetInstance().GetPlayerSkinPrefab(Enums.PlayerCharacter.Driver, out var skinPrefab);
            // The first creation does not use ToggleAvatarRespectingTransition. Only later shows
            // of the existing avatar blend in.
            driverObj = Instantiate(skinPrefab, driverParent);
            var animator = driverObj.GetComponent<Animator>();
            animator.SetInteger(ANIM_DRIVERVARIANT, animationVariant);

            StartCoroutine(SetDriver(animator));
        }

        private void EnableDriverCollider(bool isActive)
        {
            // Shows or hides the driver collider's object. A vehicle without one ignores the call.
            if (driverCollider != null)
                driverCollider.gameObject.SetActive(isActive);
        }

        private void HideDriver()
        {
            // Hides the driver avatar through the same blend, which stops any blend still running.
            ToggleAvatarRespectingTransition(driverObj, false);
        }

        /// <summary>
        /// Nothing happens without a passenger seat parent. The passenger is built from the Driver
        /// character skin with its own animation variant. It is not given the SetDriver coroutine,
        /// and its IK rig is turned off.
        /// </summary>
        private void ShowPassenger()
        {
            if (!passengerParent) return;

            if (passengerObj)
            {
                ToggleAvatarRespectingTransition(passengerObj, true);
                return;
            }

            PlayerManager.GetInstance().GetPlayerSkinPrefab(Enums.PlayerCharacter.Driver, out var skinPrefab);
            passengerObj = Instantiate(skinPrefab, passengerParent);
            
            var animator = passengerObj.GetComponent<Animator>();
            animator.SetInteger(ANIM_DRIVERVARIANT, passengerAnimationVariant);
            passengerObj.GetComponent<Driver>().ToggleIKRig(false);
        }

        private void HidePassenger()
        {
            // Hides the passenger avatar through the shared blend, which stops any blend still
            // running.
            ToggleAvatarRespectingTransition(passengerObj, false);
        }

        /// <summary>
        /// Driver and passenger share one blend coroutine. Starting a blend stops the previous one,
        /// so hiding the passenger right after showing the driver cancels the driver's unfinished
        /// blend. The dither value defaults to 1.75.
        /// </summary>
        private void ToggleAvatarRespectingTransition(GameObject avatarObj, bool activeState, float ditherValue = 1.75f)
        {
            if (cameraBlendCoroutine != null)
                StopCoroutine(cameraBlendCoroutine);
            
            cameraBlendCoroutine = StartCoroutine(BlendCameraToggleAvatar(avatarObj, activeState, ditherValue));
        }

        public void TeleportVehicleAttachmentsServerRpc()
        {
            // Luggage is moved back before the vehicles. Both come from the positions stored by
            // SaveVehicleAttachmentsTransform.
            TeleportVehicleAttachmentsLuggages();
            TeleportVehicleAttachmentsClientRpc();
        }
        
        /// <summary>
        /// Each saved vehicle is placed back, its velocity is reset, and it is made kinematic, so
        /// leftover forces do not throw it on arrival. EnablePhysicsDelayed later turns physics
        /// back on for that body. The vehicle entries stay in the dictionary.
        /// </summary>
        private void TeleportVehicleAttachmentsClientRpc()
        {
            foreach (var item in vehiclesAttachmentsSavedTransform)
            {
                item.Key.transform.position = item.Value.pos;
                item.Key.transform.rotation = item.Value.rotation;
                item.Key.ResetVelocity();
                item.Key.vehicleRigidbody.isKinematic = true;
                StartCoroutine(EnablePhysicsDelayed(item.Key.vehicleRigidbody));
            }
            
            vehiclesAttachmentsLuggagesSavedTransform.Clear();
        }

        private void TeleportVehicleAttachmentsLuggages()
        {
            // Only position and rotation are restored for bags. Their velocity is left as it was.
            foreach (var item in vehiclesAttachmentsLuggagesSavedTransform)
            {
                item.Key.transform.position = item.Value.pos;
                item.Key.transform.rotation = item.Value.rotation;
            }
            
            vehiclesAttachmentsLuggagesSavedTransform.Clear();
        }

        /// <summary>
        /// Walks the towed chain by following GetAttachedVehicle from this vehicle until it returns
        /// null. For each vehicle it stores the pose and the luggage bags found nearby. Both
        /// dictionaries are cleared first, so only the latest save is kept.
        /// </summary>
        public void SaveVehicleAttachmentsTransform()
        {
            var curVehicle = vc.GetAttachedVehicle();
            vehiclesAttachmentsSavedTransform.Clear();
            vehiclesAttachmentsLuggagesSavedTransform.Clear();
            while (curVehicle != null)
            {
                var itemVehicle = new SavedTransform
                {
                    pos = curVehicle.transform.position,
                    rotation = curVehicle.transform.rotation
                };
                vehiclesAttachmentsSavedTransform.Add(curVehicle, itemVehicle);

                // Searches a sphere of radius 2 centred one unit above the vehicle's pivot, and
                // only on the luggage layer.
                var colliders = Physics.OverlapSphere(curVehicle.transform.position + Vector3.up, 2f,
                    luggageLayer);
                foreach (var item in colliders)
                {
                    var bag = item.GetComponentInParent<LuggageBag>();
                    // A bag with several colliders, or one inside the spheres of two neighbouring
                    // vehicles, is stored only once, keeping its first pose. Colliders without a
                    // LuggageBag parent are skipped.
                    if (bag == null || vehiclesAttachmentsLuggagesSavedTransform.ContainsKey(bag)) continue;

                    var itemLuggage = new SavedTransform
                    {
                        pos = bag.transform.position,
                        rotation = bag.transform.rotation
                    };
                    vehiclesAttachmentsLuggagesSavedTransform.Add(bag, itemLuggage);
                }

                curVehicle = curVehicle.GetAttachedVehicle();
            }
        }
        
        public void ShowHint()
        {
            // Asks the popup manager to add this vehicle's initial hint.
            PopupsManager.GetInstance().TryAddPopup(initialHint);
        }

        // Honk:
        private void PlayBeepServerRpc()
        {
            // Calls the client method directly on this instance.
            PlayBeapClientRpc();
        }
        /// <summary>
        /// Input callback that starts the honk loop. The context is ignored.
        /// </summary>
        private void PlayRpc(InputAction.CallbackContext context)
        {
            PlayBeepServerRpc();
        }

        private void PlayBeapClientRpc()
        {
            // Starts the looping horn sound. It plays until StopHonkLoopEvent is called.
            vehicleAudio.HonkLoopEvent();
        }

        private void StopBeepServerRpc()
        {
            StopBeepClientRpc();
        }
        
        /// <summary>
        /// Input callback that stops the honk loop. The context is ignored.
        /// </summary>
        private void StopRpc(InputAction.CallbackContext context)
        {
            StopBeepServerRpc();
        }

        private void StopBeepClientRpc()
        {
            vehicleAudio.StopHonkLoopEvent();
        }

        /// <summary>
        /// Ignores a null character. The passenger flag is cleared before StartInteraction, so the
        /// driver role is in place when the interaction begins, and then the hint popup is shown.
        /// </summary>
        private void DoorInteract(Character character, Interactable.ForceInteractionData forceInteractionData)
        {
            if (character != null)
            {
                isUsedAsPassenger = false;   
                interaction.StartInteraction();
                ShowHint();
            }
        }

        /// <summary>
        /// Same as the driver door, except the passenger flag is set to true before the interaction
        /// starts.
        /// </summary>
        private void PassengerDoorInteract(Character character, Interactable.ForceInteractionData forceInteractionData)
        {
            if (character != null)
            {
                isUsedAsPassenger = true;
                interaction.StartInteraction();
                ShowHint();
            }
        }

        /// <summary>
        /// Holding a rope or a picked-up object blocks the door. In multiplayer the result comes
        /// from MultiplayerDriverDoorCondition. In single player the door is otherwise always
        /// allowed.
        /// </summary>
        private bool DriverDoorCondition(Character character)
        {
            if (character.IsHasRope()) return false;
            
            if (character.HasPickupObject()) return false;
            
            if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
                return MultiplayerDriverDoorCondition();
            
            return true;
        }

        /// <summary>
        /// Same checks as the driver door, with the multiplayer decision coming from
        /// MultiplayerPassengerDoorCondition.
        /// </summary>
        private bool PassengerDoorCondition(Character character)
        {
            if (character.IsHasRope()) return false;
            
            if (character.HasPickupObject()) return false;
            
            if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
                return MultiplayerPassengerDoorCondition();
            
            return true;
        }

        /// <summary>
        /// Handles only GlobalLogicLoaded and returns true for it. Every other event returns false.
        /// The payload is unboxed as a bool, so a null or non-bool payload throws.
        /// </summary>
        public bool SendEvent(Enums.Event events, object ob)
        {
            switch (events)
            {
                case Enums.Event.GlobalLogicLoaded:
                    vc.SetCanSetMultiplayerInstanceType((bool)ob);
                    return true;
            }

            return false;
        }

        /// <summary>
        /// The five vehicle-specific wiper events all play the same wiper sound at the wipers'
        /// position. Any other animation event is ignored.
        /// </summary>
        public void ReceiveAnimationEvent(Enums.AnimationEvent eventName)
        {
            switch (eventName)
            {
                case Enums.AnimationEvent.StairsWipers:
                case Enums.AnimationEvent.LuggageCarWipers:
                case Enums.AnimationEvent.FollowMeWipers:
                case Enums.AnimationEvent.TruckWipers:
                case Enums.AnimationEvent.CobusWipers:
                    vehicleAudio.PlayWiperEvent(wipers.transform.position);
                    break;
            }
        }

        /// <summary>
        /// Returns the transform of this component's own object.
        /// </summary>
        public Transform GetTransform()
        {
            return this.transform;
        }

        /// <summary>
        /// Returns the rigidbody stored in rb for callers that use this vehicle as a physical
        /// object.
        /// </summary>
        public Rigidbody GetRigidbody()
        {
            return rb;
        }
    }
}
