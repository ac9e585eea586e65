using System;
using FishNet.Connection;
using FishNet.Managing.Logging;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using FishNet.Transporting;
using JalroRen.Player;
using JalroRen.UI;
using NWH.VehiclePhysics2;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.InputSystem;
using Cursor = UnityEngine.Cursor;
using Ray = UnityEngine.Ray;
using Input = UnityEngine.Input;
using Object = UnityEngine.Object;

namespace JalroRen.Vehicles
{
    public partial class VehicleController : NetworkBehaviour, IVehicle, IAnimationReceiver, IPhysicalObject
    {
        #region VehicleRing

        [ContextMenu("CreateRingMenu")]
        private void RingAction(InputAction.CallbackContext context)
        {
            var uiManager = UIManager.Instance;

            if (uiManager.GetRing() != null)
            {
                uiManager.DestroyRing();
            }
            else
            {
                var playerManager = PlayerManager.GetInstance();
                playerManager.DisableStarterInputs(true);

                var inputManager = InputManager.GetInstance();
                inputManager.DisableInputs(true);
                inputManager.AddPerformed(Enums.Input.GlobalLook, uiManager.Look);
                inputManager.AddPerformed(Enums.Input.GlobalRMB, uiManager.Back);
                inputManager.AddPerformed(Enums.Input.GlobalLMB, uiManager.Select);
                inputManager.RemovePerformed(Enums.Input.VehicleToggleTablet, ToggleTablet);

                playerManager.AddCameraBlocking(Blocking.ConstantPosition);
                uiManager.ToggleCrosshair(false);

                Ring ring = uiManager.CreateEmptyRing();
                ring.Init();

                if (lights)
                {
                    ring.AddRingPiece(LightsTurnOnOff, TextManager.GetStaticText("CONTEXT_MENU_HEADLIGHTS_OFF"),
                        Enums.RingIconType.HeadlightsOff);
                }
                else
                {
                    ring.AddRingPiece(LightsTurnOnOff, TextManager.GetStaticText("CONTEXT_MENU_HEADLIGHTS_ON"),
                        Enums.RingIconType.HeadlightsOn);
                }

                ring.AddRingPiece(LeftBlinkersOn, TextManager.GetStaticText("CONTEXT_MENU_BLINKERS_LEFT_ON"),
                    Enums.RingIconType.BlinkersLeftOn);
                ring.AddRingPiece(RightBlinkersOn, TextManager.GetStaticText("CONTEXT_MENU_BLINKERS_RIGHT_ON"),
                    Enums.RingIconType.BlinkersRightOn);

                if (OperationLights)
                {
                    ring.AddRingPiece(OperationLightsOnOff,
                        TextManager.GetStaticText("CONTEXT_MENU_LIGHT_OPERATIONAL_OFF"),
                        Enums.RingIconType.LightOperationalOff);
                }
                else
                {
                    ring.AddRingPiece(OperationLightsOnOff,
                        TextManager.GetStaticText("CONTEXT_MENU_LIGHT_OPERATIONAL_ON"),
                        Enums.RingIconType.LightOperationalOn);
                }

                if (wipers != null && wipers.GetWorking())
                {
                    ring.AddRingPiece(WippersOnOff, TextManager.GetStaticText("CONTEXT_MENU_WIPES_OFF"),
                        Enums.RingIconType.WipersOff);
                }
                else
                {
                    ring.AddRingPiece(WippersOnOff, TextManager.GetStaticText("CONTEXT_MENU_WIPES_ON"),
                        Enums.RingIconType.WipersOn);
                }

                if (FollowMeVehicle != null)
                {
                    ring.AddRingPiece(CreateFollowMeMenu, TextManager.GetStaticText("CONTEXT_MENU_FOLLOWME_OPTIONS"),
                        Enums.RingIconType.FollowMeOptions);
                }

                if (ShuttleBus != null)
                {
                    if (ShuttleBus.IsLeftSideOpen())
                    {
                        ring.AddRingPiece(CobusDoorLeftOnOff,
                            TextManager.GetStaticText("CONTEXT_MENU_COBUS_DOOR_LEFT_OFF"),
                            Enums.RingIconType.CobusDoorLeftOff);
                    }
                    else
                    {
                        ring.AddRingPiece(CobusDoorLeftOnOff,
                            TextManager.GetStaticText("CONTEXT_MENU_COBUS_DOOR_LEFT_ON"),
                            Enums.RingIconType.CobusDoorLeftOn);
                    }

                    if (ShuttleBus.IsRightSideOpen())
                    {
                        ring.AddRingPiece(CobusDoorRightOnOff,
                            TextManager.GetStaticText("CONTEXT_MENU_COBUS_DOOR_RIGHT_OFF"),
                            Enums.RingIconType.CobusDoorRightOff);
                    }
                    else
                    {
                        ring.AddRingPiece(CobusDoorRightOnOff,
                            TextManager.GetStaticText("CONTEXT_MENU_COBUS_DOOR_RIGHT_ON"),
                            Enums.RingIconType.CobusDoorRightOn);
                    }
                }

                ring.InitElements();
                ring.ShowRing();
                ring.SetDestroyAction(DestroyVehicleRingAction);

                uiManager.SetActiveRing(ring);
            }
        }

        private void DestroyVehicleRingAction()
        {
            InputManager.GetInstance().AddPerformed(Enums.Input.VehicleToggleTablet, ToggleTablet);
        }

        private void LightsTurnOnOff(Ring ring)
        {
            ToggleLightsManuallyServerRpc();
            UIManager.Instance.DestroyRing();
        }

        private void CobusDoorLeftOnOff(Ring ring)
        {
            ToggleShuttleBusLeftDoors();
            UIManager.Instance.DestroyRing();
        }

        private void CobusDoorRightOnOff(Ring ring)
        {
            ToggleShuttleBusRightDoors();
            UIManager.Instance.DestroyRing();
        }

        private void CreateFollowMeMenu(Ring ring)
        {
            Ring followMeRing = UIManager.Instance.CreateRing(null);

            if (FollowMeVehicle.FollowMeLights)
            {
                followMeRing.AddRingPiece(FollowMePanelOff, TextManager.GetStaticText("CONTEXT_MENU_FOLLOWME_OFF"),
                    Enums.RingIconType.FollowMeOff);
                followMeRing.AddRingPiece(FollowMePanelStop, TextManager.GetStaticText("CONTEXT_MENU_FOLLOWME_STOP"),
                    Enums.RingIconType.FollowMeStop);
            }
            else if (FollowMeVehicle.StopLights)
            {
                followMeRing.AddRingPiece(FollowMePanelFollowMe, TextManager.GetStaticText("CONTEXT_MENU_FOLLOWME_FOLLOWME"),
                    Enums.RingIconType.FollewMeFollowMe);
                followMeRing.AddRingPiece(FollowMePanelOff, TextManager.GetStaticText("CONTEXT_MENU_FOLLOWME_OFF"),
                    Enums.RingIconType.FollowMeOff);
            }
            else
            {
                followMeRing.AddRingPiece(FollowMePanelFollowMe, TextManager.GetStaticText("CONTEXT_MENU_FOLLOWME_FOLLOWME"),
                    Enums.RingIconType.FollewMeFollowMe);
                followMeRing.AddRingPiece(FollowMePanelStop, TextManager.GetStaticText("CONTEXT_MENU_FOLLOWME_STOP"),
                    Enums.RingIconType.FollowMeStop);
            }

            followMeRing.InitElements();
            followMeRing.SetPrevRing(ring);
            followMeRing.ShowRing(null, true);
        }

        private void FollowMePanelFollowMe(Ring ring)
        {
            ToggleFollowMeLights();
            UIManager.Instance.DestroyRing();
        }

        private void FollowMePanelOff(Ring ring)
        {
            if (FollowMeVehicle.FollowMeLights)
            {
                ToggleFollowMeLights();
            }

            if (FollowMeVehicle.StopLights)
            {
                ToggleFollowMeStopLights();
            }

            UIManager.Instance.DestroyRing();
        }

        private void FollowMePanelStop(Ring ring)
        {
            ToggleFollowMeStopLights();
            UIManager.Instance.DestroyRing();
        }

        private void LeftBlinkersOn(Ring ring)
        {
            ToggleLeftBlinkersServerRpc();
            UIManager.Instance.DestroyRing();
        }

        private void RightBlinkersOn(Ring ring)
        {
            ToggleRightBlinkersServerRpc();
            UIManager.Instance.DestroyRing();
        }

        private void OperationLightsOnOff(Ring ring)
        {
            ToggleOperationLights();
            UIManager.Instance.DestroyRing();
        }

        private void WippersOnOff(Ring ring)
        {
            ToggleWipersServerRpc();
            UIManager.Instance.DestroyRing();
        }

        #endregion

        #region VehicleCable

        private void CableCollision(Collider collider)
        {
            if (collider.TryGetComponent<RopeCable>(out RopeCable ropeCable))
            {
                if (vc.Speed > 0.1f)
                {
                    ropeCable.SendCollisionEvent();
                }
            }

            print("Collided with: " + collider.name);
        }

        #endregion
        
        #region BoardPassengers

        private bool IsDriverSitOccupied
        {
            get
            {
                if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
                {
                    return driverClientId != EmptyClientId;
                }

                return isDriverSitOccupiedSingleplayer;
            }
        }

        private bool IsPassengerSitOccupied
        {
            get
            {
                if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
                {
                    return passengerClientId != EmptyClientId;
                }

                return isPassengerSitOccupiedSingleplayer;
            }
        }

        public override void OnStartServer()
        {
            base.OnStartServer();
            ServerManager.OnRemoteConnectionState += HandleRemoteClientConnectionState;
        }

        public override void OnStopServer()
        {
            base.OnStopServer();
            ServerManager.OnRemoteConnectionState -= HandleRemoteClientConnectionState;
        }

        [Server]
        private void HandleRemoteClientConnectionState(NetworkConnection connection,
            RemoteConnectionStateArgs remoteConnectionStateArgs)
        {
            // Check if player left
            if (remoteConnectionStateArgs.ConnectionState == RemoteConnectionState.Stopped)
            {
                // If the leaving player is the owner, handle it
                if (OwnerId == connection.ClientId)
                {
                    // Try to exit the vehicle manually if the player is leaving.
                    ServerExitVehicle(connection);

                    // Remove ownership of the remote vehicle from the leaving player.
                    RemoveOwnership();
                }
                else if (passengerClientId == connection.ClientId)
                {
                    // Try to kick the passenger out before they leave.
                    ServerExitVehicle(connection, true);
                }
            }
        }

        private void HandleNumberOfPlayersInsideChange(int prev, int next, bool asServer)
        {
            if (!asServer && !IsClientOnly)
            {
                // If this is the server handling the change then the server must be the owner, otherwise we play
                // for regular clients (no networking, but also host, because host will be also assigned driver seat
                // on start)
                return;
            }

            // if number of players in the vehicle changed just before then all others should know about it
            // Most importantly, they need to know if they should hear the engine sound or not
            if (prev == 0)
            {
                // Previously nobody was inside, someone has just come in.
                ToggleAudio(true);
            }
            else if (next == 0)
            {
                // Previously someone was inside, but they just exited the vehicle
                ToggleAudio(false);
            }
        }

        [Client(Logging = LoggingType.Off)]
        private void LateUpdate()
        {
            // Let server know about changed input (optimize for the case input wasn't changed)
            if (IsOwner)
            {
                SynchronizeInputFloatValue(Enums.VehicleInputName.Throttle, vc.input.Throttle);
                SynchronizeInputFloatValue(Enums.VehicleInputName.Brakes, vc.input.Brakes);
                SynchronizeInputFloatValue(Enums.VehicleInputName.Steering, vc.input.Steering);
                SynchronizeInputFloatValue(Enums.VehicleInputName.Clutch, vc.input.Clutch);
                SynchronizeInputFloatValue(Enums.VehicleInputName.Handbrake, vc.input.Handbrake);
                SynchronizeInputFloatValue(Enums.VehicleInputName.AngularVelocity,
                    vc.powertrain.engine.angularVelocity);

                SynchronizeInputIntValue(Enums.VehicleInputName.LightsIntState,
                    vc.effectsManager.lightsManager.GetIntState());
                SynchronizeInputIntValue(Enums.VehicleInputName.ShiftInto, vc.input.ShiftInto);

                SynchronizeInputBoolValue(Enums.VehicleInputName.EngineStartStop, vc.input.EngineStartStop);
                SynchronizeInputBoolValue(Enums.VehicleInputName.Boost, vc.input.Boost);
                SynchronizeInputBoolValue(Enums.VehicleInputName.CruiseControl, vc.input.CruiseControl);
                SynchronizeInputBoolValue(Enums.VehicleInputName.FlipOver, vc.input.FlipOver);
                SynchronizeInputBoolValue(Enums.VehicleInputName.Horn, vc.input.Horn);
                SynchronizeInputBoolValue(Enums.VehicleInputName.TrailerAttachDetach, vc.input.TrailerAttachDetach);
                SynchronizeInputBoolValue(Enums.VehicleInputName.ShiftUp, vc.input.ShiftUp);
                SynchronizeInputBoolValue(Enums.VehicleInputName.ShiftDown, vc.input.ShiftDown);
            }
        }

        #endregion
        
        #region MultiplayerEnterVehicle

        [Client(Logging = LoggingType.Off)]
        private void EnterVehicleMultiplayer()
        {
            LocalNetworkManager.GetInstance().GetOwnedPlayer().GetNetworkAvatar().ClientToggleAvatar(false);
            ServerRpcEnterVehicle(isUsedAsPassenger);

            if (!isUsedAsPassenger)
            {
                // If player is entering as driver, drive the vehicle from the client right now for lower latency.
                // Inputs will be synchronized in LateUpdate by SynchronizeInputFloatValue. Server knowledge of who is
                // the driver will be synchronized by SyncVars (driverClientId and passengerClientId).
                vc.SetHasDriver(true);
            }
        }

        [Server]
        private void ServerPlayVehicleEnterExitAudio(bool enter)
        {
            if (enter)
            {
                vehicleAudio.EnterVehicle();
            }
            else
            {
                vehicleAudio.ExitVehicle();
            }

            ObserverRpcPlayVehicleEnterExitAudio(enter);
        }

        #endregion
        
        #region MultiplayerExitVehicle

        [Client(Logging = LoggingType.Off)]
        private void ExitVehicleMultiplayer()
        {
            // Enable player's avatar in client.
            LocalNetworkManager.GetInstance().GetOwnedPlayer().GetNetworkAvatar().ClientToggleAvatar(true);

            // Exit the vehicle on server and other clients.
            Transform playerTransform = transform;
            ServerRpcExitVehicle(ClientManager.Connection, isUsedAsPassenger, playerTransform.position,
                playerTransform.rotation);

            if (!isUsedAsPassenger)
            {
                // If player is exiting as a driver, exit the vehicle from the client right now for lower
                // latency.
                vc.SetHasDriver(false);
            }
        }

        [Server]
        private void ServerExitVehicle(NetworkConnection connection, bool asPassenger = false)
        {
            if (asPassenger)
            {
                // Set passenger ClientId to empty.
                passengerClientId = EmptyClientId;

                // Hide the passenger in each client.
                ObserverRpcHidePassenger();
            }
            else
            {
                // Set driver ClientId to empty.
                driverClientId = EmptyClientId;

                // Hide the driver in each client.
                ObserverRpcHideDriver();
            }

            // Decrease the number of players inside the vehicle on server.
            numberOfPlayersInside--;
            ServerPlayVehicleEnterExitAudio(false);
        }

        #endregion
        
        #region MultiplayerVehicleInputSynchronization

        /// <summary>
        /// Synchronizes float input values with server. Server then updates lookup for given client id that can be used to
        /// move other clients vehicles via syncvars on server and rb transform syncing (transforms of vehicles are
        /// synchronised by FN3, rigidbodies are synced by server as well). By using syncvars and transform syncing
        /// server becomes single source of authority to model physics and drive vehicles.
        /// </summary>
        /// <param name="inputName"></param>
        /// <param name="value"></param>
        [Client]
        private void SynchronizeInputFloatValue(Enums.VehicleInputName inputName, float value)
        {
            if (!previousVehicleFloatInputLookup.ContainsKey(inputName))
            {
                previousVehicleFloatInputLookup[inputName] = 0.0f;
            }

            if (Math.Abs(value - previousVehicleFloatInputLookup[inputName]) > Mathf.Epsilon)
            {
                // Only pass an input value to server when it has actually changed.
                previousVehicleFloatInputLookup[inputName] = value;
                ServerRpcPassFloatInput(inputName, value);
            }
        }

        /// <summary>
        /// Synchronizes int input values with server. Server then updates lookup for given client id that can be used to
        /// move other clients vehicles via syncvars on server and rb transform syncing (transforms of vehicles are
        /// synchronised by FN3, rigidbodies are synced by server as well). By using syncvars and transform syncing
        /// server becomes single source of authority to model physics and drive vehicles.
        /// </summary>
        /// <param name="inputName"></param>
        /// <param name="value"></param>
        [Client]
        private void SynchronizeInputIntValue(Enums.VehicleInputName inputName, int value)
        {
            if (!previousVehicleIntInputLookup.ContainsKey(inputName))
            {
                previousVehicleIntInputLookup[inputName] = 0;
            }

            if (value != previousVehicleIntInputLookup[inputName])
            {
                // Only pass an input value to server when it has actually changed.
                previousVehicleIntInputLookup[inputName] = value;
                ServerRpcPassIntInput(inputName, value);
            }
        }

        /// <summary>
        /// Synchronizes bool input values with server. Server then updates lookup for given client id that can be used to
        /// move other clients vehicles via syncvars on server and rb transform syncing (transforms of vehicles are
        /// synchronised by FN3, rigidbodies are synced by server as well). By using syncvars and transform syncing
        /// server becomes single source of authority to model physics and drive vehicles.
        /// </summary>
        /// <param name="inputName"></param>
        /// <param name="value"></param>
        [Client]
        private void SynchronizeInputBoolValue(Enums.VehicleInputName inputName, bool value)
        {
            if (!previousVehicleBoolInputLookup.ContainsKey(inputName))
            {
                previousVehicleBoolInputLookup[inputName] = false;
            }

            if (value != previousVehicleBoolInputLookup[inputName])
            {
                // Only pass an input value to server when it has actually changed.
                previousVehicleBoolInputLookup[inputName] = value;
                ServerRpcPassBoolInput(inputName, value);
            }
        }

        #endregion
        
        #region MultiplayerDoorConditions

        /// <summary>
        /// Driver's door opening condition used when the vehicle is multiplayer. Returns false when someone is
        /// already sitting in the driver's seat.
        /// </summary>
        /// <returns></returns>
        [Client]
        private bool MultiplayerDriverDoorCondition()
        {
            return !IsDriverSitOccupied;
        }

        /// <summary>
        /// Passenger's door opening condition used when the vehicle is multiplayer. Returns false when someone is
        /// already sitting in the passenger seat.
        /// </summary>
        /// <returns></returns>
        [Client]
        private bool MultiplayerPassengerDoorCondition()
        {
            return !IsPassengerSitOccupied;
        }
        
        #endregion
        
        #region MultiplayerStairInteractions
        
        #endregion

        #region MultiplayerCateringInteractions
        
        #endregion
        
        #region MultiplayerConveyorConditions
        
        #endregion
    }
}
