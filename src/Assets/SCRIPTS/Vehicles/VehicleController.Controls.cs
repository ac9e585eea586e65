/*
 * Handles the in-cab controls of a networked vehicle: input callbacks for cameras, the tablet,
 * stairs and catering lifts, the luggage conveyor and support pipes. Most actions that change
 * shared state follow one pattern: when multiplayer is off or this instance is the server, the
 * local method runs directly; otherwise a server RPC is sent. Several server-side methods then
 * call observer RPCs so clients mirror the change. Continuous lift motion is driven by adding a
 * stairs or catering step method to PlayerManager's per-frame update list, and removing it to
 * stop. Camera changes keep UsingThirdPersonCam, the InOut audio parameter, the seated player
 * model's visibility and the speedometer in step.
 */
using System.Collections;
using Cinemachine;
using static Enums;
using JalroRen.Interactions;
using JalroRen.Player;
using JalroRen.UI;
using NWH.VehiclePhysics2;
using NWH.VehiclePhysics2.Modules.Trailer;
using UnityEngine;
using FishNet.Object;
using FishNet;
using UnityEngine.InputSystem;

namespace JalroRen.Vehicles
{
    public partial class VehicleController : NetworkBehaviour, IVehicle, IAnimationReceiver, IPhysicalObject
    {
        /// <summary>
        /// Unsubscribes this vehicle's handlers from InputManager. Bindings shared by driver and
        /// passenger are removed first. The driver-only set is removed only when the vehicle is not
        /// used as a passenger, and the stairs and catering bindings only when those components
        /// exist. These checks read isUsedAsPassenger, StairsCar and CateringCar at call time, so
        /// the removed set follows their current values.
        /// </summary>
        public void RemoveInput()
        {
            InputManager inputManager = InputManager.GetInstance();
            inputManager.RemovePerformed(Enums.Input.VehicleSwitchVehicleCamera, SwitchVehicleCamera);
            inputManager.RemovePerformed(Enums.Input.VehicleCameraControl, ChooseVehicleCamera);
            inputManager.RemovePerformed(Enums.Input.VehicleHeadphonesUsage, ToggleHeadphones);
            inputManager.RemovePerformed(Enums.Input.VehicleToggleTablet, ToggleTablet);
            inputManager.RemovePerformed(Enums.Input.VehicleRing, RingAction);

            if (!isUsedAsPassenger)
            {
                // The horn uses two callbacks on the same input, performed and canceled, so both
                // must be removed.
                inputManager.RemovePerformed(Enums.Input.VehicleBeep, PlayRpc);
                inputManager.RemoveCanceled(Enums.Input.VehicleBeep, StopRpc);
                inputManager.RemovePerformed(Enums.Input.VehicleHints, RemindHints);
                inputManager.RemovePerformed(Enums.Input.VehicleToggleLights, ToggleLights);
                inputManager.RemovePerformed(Enums.Input.VehicleRiseUpConveyorBelt, ToggleConveyorRiseUp);
                inputManager.RemovePerformed(Enums.Input.VehicleRiseDownConveyorBelt, ToggleConveyorRiseDown);
                if (StairsCar != null)
                {
                    inputManager.RemovePerformed(Enums.Input.VehicleRiseUpStairs, RiseUpStairs);
                    inputManager.RemovePerformed(Enums.Input.VehicleRiseDownStairs, RiseDownStairs);
                    inputManager.RemovePerformed(Enums.Input.VehicleTryConnectStairsToPlane, ToggleStairsConnectionToPlane);
                }
                if (CateringCar != null)
                {
                    inputManager.RemovePerformed(Enums.Input.VehicleRiseUpCatering, ToggleCateringRiseUp);
                    inputManager.RemovePerformed(Enums.Input.VehicleRiseDownCatering, ToggleCateringRiseDown);
                    inputManager.RemovePerformed(Enums.Input.VehicleTryConnectCateringToPlane, ToggleCateringConnectionToPlane);
                }
                inputManager.RemovePerformed(Enums.Input.VehicleToggleStopPipes, ToggleVehicleStopPipes);
                inputManager.RemovePerformed(Enums.Input.VehicleToggleConveyorBelt, ToggleConveyorBelt);
                inputManager.RemovePerformed(Enums.Input.VehicleToggleConveyorBeltDirection, ToggleConveyorBeltDirection);
                inputManager.RemovePerformed(Enums.Input.VehicleToggleFollowMeLights, ToggleFollowMeLights);
                inputManager.RemovePerformed(Enums.Input.VehicleToggleFollowMeStopLights, ToggleFollowMeStopLights);
                inputManager.RemovePerformed(Enums.Input.VehicleToggleOperationights, ToggleOperationLights);
                inputManager.RemovePerformed(Enums.Input.VehicleLeftBlinker, ToggleLeftBlinkers);
                inputManager.RemovePerformed(Enums.Input.VehicleRightBlinker, ToggleRightBlinkers);
                inputManager.RemovePerformed(Enums.Input.VehicleToggleWipers, ToggleWipers);
                inputManager.RemovePerformed(Enums.Input.VehicleLeftBusDoors, ToggleShuttleBusLeftDoors);
                inputManager.RemovePerformed(Enums.Input.VehicleRightBusDoors, ToggleShuttleBusRightDoors);
                inputManager.RemovePerformed(Enums.Input.VehicleToggleBusDoor_1, ToggleShuttleDoor1);
                inputManager.RemovePerformed(Enums.Input.VehicleToggleBusDoor_2, ToggleShuttleDoor2);
                inputManager.RemovePerformed(Enums.Input.VehicleToggleBusDoor_3, ToggleShuttleDoor3);
                inputManager.RemovePerformed(Enums.Input.VehicleToggleBusDoor_4, ToggleShuttleDoor4);
                inputManager.RemovePerformed(Enums.Input.VehicleToggleBusDoor_5, ToggleShuttleDoor5);
                inputManager.RemovePerformed(Enums.Input.VehicleToggleBusDoor_6, ToggleShuttleDoor6);
                inputManager.RemovePerformed(Enums.Input.VehicleEngineStartStop, ToggleEngine);
            }
        }

        /// <summary>
        /// Picks the entry or exit sound from the flag; vehicleAudio must be assigned.
        /// </summary>
        private void PlayVehicleEnterExitAudio(bool enter)
        {
            if (enter)
            {
                vehicleAudio.EnterVehicle();
            }
            else
            {
                vehicleAudio.ExitVehicle();
            }
        }

        /// <summary>
        /// Flips the engine from EngineState: true turns it off, false turns it on. The stairs,
        /// catering and conveyor lift handlers and the support-pipe toggle all check EngineState,
        /// so switching the engine off gates them.
        /// </summary>
        private void ToggleEngine(InputAction.CallbackContext callbackContext)
        {
            if (EngineState)
            {
                TurnOffEngine();
            }
            else
            {
                TurnOnEngine();
            }
        }

        /// <summary>
        /// Chooses the exit point by seat, ExitPointPassenger for passengers and ExitPointDriver
        /// for the driver. If the chosen point is null, the player stays where they are and an
        /// error is logged.
        /// </summary>
        private void ManagePlayerTeleportingOut()
        {
            if (isUsedAsPassenger)
            {
                if (ExitPointPassenger != null)
                {
                    interaction.TeleportPlayer(ExitPointPassenger);
                }
                else
                {
                    Debug.LogError("ExitPoint for passenger is not set.");
                }
            }
            else
            {
                if (ExitPointDriver != null)
                {
                    interaction.TeleportPlayer(ExitPointDriver);
                }
                else
                {
                    Debug.LogError("ExitPoint for driver is not set.");
                }
            }
        }

        /// <summary>
        /// Uses the driver exit point whatever the seat; ManagePlayerTeleportingOut is the
        /// seat-aware variant.
        /// </summary>
        public void TeleportPlayer()
        {
            interaction.TeleportPlayer(ExitPointDriver);
        }

        /// <summary>
        /// The null-conditional call skips the map icon update for vehicles without a
        /// teleportPoint.
        /// </summary>
        private void SetUsedByPlayerOnMap(bool state)
        {
            teleportPoint?.ToggleOccupiedIcon(state);
        }

        /// <summary>
        /// Looks for a Towbar on the vehicle attached through a trailer hitch, checking the front
        /// hitch before the back one. If the front hitch has a trailer whose vehicle lacks a
        /// Towbar, the back hitch is still checked. Returns null when neither hitch yields one.
        /// </summary>
        private Towbar TryGetConnectedTowbar()
        {
            if (trailerHitchModuleFront != null)
            {
                TrailerModule module = trailerHitchModuleFront.GetTrailerModule();
                if (module != null && module.VehicleController.gameObject.TryGetComponent(out Towbar towbar))
                {
                    return towbar;
                }
            }
            if (trailerHitchModuleBack != null)
            {
                TrailerModule module = trailerHitchModuleBack.GetTrailerModule();
                if (module != null && module.VehicleController.gameObject.TryGetComponent(out Towbar towbar))
                {
                    return towbar;
                }
            }
            return null;
        }

        /// <summary>
        /// Logs the name of the newly active control scheme.
        /// </summary>
        private void ControlsChanged(PlayerInput playerInput)
        {
            Debug.Log(playerInput.currentControlScheme);
        }

        /// <summary>
        /// Input wrapper around ShowHint; the context is not read.
        /// </summary>
        private void RemindHints(InputAction.CallbackContext context)
        {
            ShowHint();
        }

        /// <summary>
        /// Input entry for connecting the stairs to a plane, ignored when the vehicle has no stairs
        /// component. The toggle runs here in singleplayer or on the server, and is otherwise
        /// requested through a server RPC. Unlike the lift handlers, it does not check EngineState.
        /// </summary>
        private void ToggleStairsConnectionToPlane(InputAction.CallbackContext context)
        {
            if (StairsCar != null)
            {
                if (!LocalNetworkManager.GetInstance().MultiplayerEnabled || InstanceFinder.IsServer)
                {
                    ToggleStairsConnectionToPlane();
                }
                else
                {
                    ServerRpcToggleStairsConnectionToPlane();
                }
            }
        }
        /// <summary>
        /// Chooses the action from the current state: if connected, it disconnects; otherwise it
        /// calls TryConnectToPlane, whose outcome is not checked here. Callers must make sure
        /// StairsCar is not null.
        /// </summary>
        private void ToggleStairsConnectionToPlane()
        {
            if (StairsCar.IsConnectedToPlane())
            {
                StairsCar.DisconnectFromPlane();
            }
            else
            {
                StairsCar.TryConnectToPlane();
            }
        }

        /// <summary>
        /// Same routing as the stairs connection: local in singleplayer or on the server, a server
        /// RPC otherwise, and nothing without a catering component.
        /// </summary>
        private void ToggleCateringConnectionToPlane(InputAction.CallbackContext context)
        {
            if (CateringCar != null)
            {
                if (!LocalNetworkManager.GetInstance().MultiplayerEnabled || InstanceFinder.IsServer)
                {
                    ToggleCateringConnectionToPlane();
                }
                else
                {
                    ServerRpcToggleCateringConnectionToPlane();
                }
            }
        }
        /// <summary>
        /// Catering counterpart of the stairs toggle; CateringCar must not be null.
        /// </summary>
        private void ToggleCateringConnectionToPlane()
        {
            if (CateringCar.IsConnectedToPlane())
            {
                CateringCar.DisconnectFromPlane();
            }
            else
            {
                CateringCar.TryConnectToPlane();
            }
        }

        /// <summary>
        /// Turning the conveyor belt on or off needs a luggage loader and a running engine; without
        /// either it returns without feedback. The authority check here uses this behaviour's
        /// IsServer, not InstanceFinder.IsServer.
        /// </summary>
        private void ToggleConveyorBelt(InputAction.CallbackContext context)
        {
            if (LuggageLoader == null)
                return;

            if (!EngineState)
                return;

            if (!LocalNetworkManager.GetInstance().MultiplayerEnabled || IsServer)
            {
                ToggleConveyorBeltInternal();
            }
            else
            {
                ServerRpcToggleConveyorBelt();
            }
        }

        /// <summary>
        /// Reversing the belt direction needs only a luggage loader; EngineState is not checked.
        /// </summary>
        private void ToggleConveyorBeltDirection(InputAction.CallbackContext context)
        {
            if (LuggageLoader != null)
            {
                if (!LocalNetworkManager.GetInstance().MultiplayerEnabled || IsServer)
                {
                    ToggleConveyorBeltDirectionInternal();
                }
                else
                {
                    ServerRpcToggleConveyorBeltDirection();
                }
            }
        }

        /// <summary>
        /// Called directly when this instance has authority; otherwise the server RPC is the route.
        /// </summary>
        private void ToggleConveyorBeltInternal()
        {
            LuggageLoader.ToggleConveyorBelt();
        }

        private void ToggleConveyorBeltDirectionInternal()
        {
            LuggageLoader.ToggleConveyorBeltDirection();
        }

        /// <summary>
        /// Opens the vehicle tablet unless it is moving and cannot be toggled, or the third-person
        /// camera is active. It closes the ring menu, turns off the Global input map and plays the
        /// open sound. It then marks the tablet as moving, makes the Cinemachine brain ignore time
        /// scale, enables the tablet's virtual camera and moves the tablet into view over 0.5
        /// seconds. Finally it switches to the Tablet control map and hides the crosshair.
        /// </summary>
        private void ToggleTablet(InputAction.CallbackContext context)
        {
            if (JalroRen.UI.Tablet.IsMoving && !JalroRen.UI.Tablet.CanToggle)
                return;

            if (!UsingThirdPersonCam)
            {
                UIManager.Instance.DestroyRing(true);
                InputManager.GetInstance().EnableInput(Enums.Map.Global, false);
                UIAudio.Instance.TabletOpen();

                JalroRen.UI.Tablet.IsMoving = true;

                PlayerManager.GetInstance().GetCinemachineBrain().m_IgnoreTimeScale = true;
                TabletCamera.GetComponent<CinemachineVirtualCamera>().enabled = true;
                JalroRen.UI.Tablet.ToggleInteractive(TabletTransform, PlayerManager.GetInstance().GetMainCam(), 0.5f);
                InputManager.GetInstance().SwitchControlsMap("Tablet");
                PlayerManager.GetInstance().SetCrosshairAlpha(0);

                // After 0.5 unscaled seconds, matching the ToggleInteractive duration, it clears
                // the moving flag, lets the brain follow time scale again and opens the vehicle
                // controls page. The unscaled delay still completes when time scale is zero.
                CoroutineCaller.Instance.UnscaledDelayedCall(0.5f, () =>
                {
                    JalroRen.UI.Tablet.IsMoving = false;
                    PlayerManager.GetInstance().GetCinemachineBrain().m_IgnoreTimeScale = false;
                    JalroRen.UI.Tablet.OpenTablet("Vehicle Controls");
                });
                // Runs right away, before the delayed callback above fires.
                JalroRen.UI.Tablet.JustShow();
            }
        }

        /// <summary>
        /// Forwards the reverse flag to vc.
        /// </summary>
        public void SetReverseMode(bool reverseMode)
        {
            vc.SetReverseMode(reverseMode);
        }

        /// <summary>
        /// One of a pair of input callbacks that switch reverse on and off; the context is not
        /// read.
        /// </summary>
        public void ReverseModeOn(InputAction.CallbackContext context)
        {
            vc.SetReverseMode(true);
        }

        public void ReverseModeOff(InputAction.CallbackContext context)
        {
            vc.SetReverseMode(false);
        }


        /// <summary>
        /// Applies mouse inversion to the current camera, if there is one, and to every entry in
        /// cameraInputSolvers.
        /// </summary>
        public void UpdeteMouseInversionMode(bool value)
        {
            if (currentVehicleCamera != null)
            {
                currentVehicleCamera.SetMouseInversionMode(value);
            }
            foreach (var v in cameraInputSolvers)
            {
                v.SetMouseInversionMode(value);
            }
        }
        /// <summary>
        /// Leaves the vehicle camera view, and currentVehicleCamera must not be null. It disables
        /// the camera, clears the third-person flag, tells PlayerManager and sets InOut to 1, the
        /// value camera switching uses when the camera is not in the cabin. It then hides the
        /// seated model for the current seat.
        /// </summary>
        public void DisableCurrentVehicleCamera()
        {
            currentVehicleCamera.Disable();
            UsingThirdPersonCam = false;

            PlayerManager.GetInstance().DisableCurrentVehicleCamera();

            GlobalAudioParams.Set(GlobalAudioParams.GlobalAudioParamName.InOut, 1f);

            if (isUsedAsPassenger)
            {
                HidePassenger();
            }
            else
            {
                HideDriver();
            }
        }
        /// <summary>
        /// Only stores and enables the given camera. The previous camera is not disabled here, and
        /// UsingThirdPersonCam is not updated.
        /// </summary>
        public void EnableVehicleCamera(VehicleCamera vehicleCamera)
        {
            currentVehicleCamera = vehicleCamera;
            currentVehicleCamera.Enable();
        }
        /// <summary>
        /// Start or stop rising stairs; nothing happens while the engine is off. If the down input
        /// is also pressed, holding both stops the stairs. Otherwise, if up is not pressed, the
        /// stairs stop. Otherwise, if down is neither in progress nor pressed, the stairs start
        /// rising. Example: pressing up alone starts ToggleStairsDirection(true); pressing up while
        /// down is held stops the stairs instead.
        /// </summary>
        private void RiseUpStairs(InputAction.CallbackContext context)
        {
            if (EngineState)
            {
                if (InputManager.GetInstance().IsPressed(Enums.Input.VehicleRiseDownStairs))
                {
                    // Each branch routes the same way: local call in singleplayer or on the
                    // server, server RPC otherwise.
                    if (!LocalNetworkManager.GetInstance().MultiplayerEnabled || InstanceFinder.IsServer){
                        DisableStairs();
                    }
                    else
                    {
                        ServerRpcDisableStairs();
                    }
                }
                else if (!InputManager.GetInstance().IsPressed(Enums.Input.VehicleRiseUpStairs))
                {
                    // Reached when the up input is no longer pressed, so the stairs stop.
                    if (!LocalNetworkManager.GetInstance().MultiplayerEnabled || InstanceFinder.IsServer)
                    {
                        DisableStairs();
                    }
                    else
                    {
                        ServerRpcDisableStairs();
                    }
                }
                else if (!InputManager.GetInstance().InProgress(Enums.Input.VehicleRiseDownStairs) && !InputManager.GetInstance().IsPressed(Enums.Input.VehicleRiseDownStairs))
                {
                    // Only up is active here, so the stairs start rising.
                    if (!LocalNetworkManager.GetInstance().MultiplayerEnabled || InstanceFinder.IsServer)
                    {
                        ToggleStairsDirection(true);
                    }
                    else
                    {
                        ServerRpcToggleStairsDirection(true);
                    }
                }
            }
        }
        /// <summary>
        /// Mirror of RiseUpStairs with up and down swapped: if both are pressed the stairs stop, if
        /// down is not pressed they stop, and if up is not active they start lowering.
        /// </summary>
        private void RiseDownStairs(InputAction.CallbackContext context)
        {
            if (EngineState)
            {
                if (InputManager.GetInstance().IsPressed(Enums.Input.VehicleRiseUpStairs)){
                    if (!LocalNetworkManager.GetInstance().MultiplayerEnabled || InstanceFinder.IsServer)
                    {
                        DisableStairs();
                    }
                    else
                    {
                        ServerRpcDisableStairs();
                    }
                }
                else if (!InputManager.GetInstance().IsPressed(Enums.Input.VehicleRiseDownStairs))
                {
                    if (!LocalNetworkManager.GetInstance().MultiplayerEnabled || InstanceFinder.IsServer)
                    {
                        DisableStairs();
                    }
                    else
                    {
                        ServerRpcDisableStairs();
                    }
                }
                else if (!InputManager.GetInstance().InProgress(Enums.Input.VehicleRiseUpStairs) && !InputManager.GetInstance().IsPressed(Enums.Input.VehicleRiseUpStairs))
                {
                    if (!LocalNetworkManager.GetInstance().MultiplayerEnabled || InstanceFinder.IsServer)
                    {
                        ToggleStairsDirection(false);
                    }
                    else
                    {
                        ServerRpcToggleStairsDirection(false);
                    }
                }
            }
        }
        /// <summary>
        /// Stops the stairs by clearing both event flags and removing both per-frame step methods.
        /// On the server it also sends an observer RPC so clients stop too. Without StairsCar it
        /// does nothing.
        /// </summary>
        private void DisableStairs()
        {
            if (StairsCar != null)
            {
                StairsCar.StairsEventDown(false);
                StairsCar.StairsEventUp(false);
                PlayerManager.GetInstance().RemoveOnUpdate(StairsCar.RiseDownStairs);
                PlayerManager.GetInstance().RemoveOnUpdate(StairsCar.RiseUpStairs);
                if (IsServer)
                {
                    ObserverRpcDisableStairs();
                }
            }
        }
        /// <summary>
        /// Clears the opposite event before setting the new one, and removes the opposite step
        /// method before adding the new one, so only one direction steps each frame. The server
        /// then broadcasts the chosen direction to observers.
        /// </summary>
        private void ToggleStairsDirection(bool up)
        {
            if (StairsCar == null) return;
            if (up)
            {
                StairsCar.StairsEventDown(false);
                StairsCar.StairsEventUp(true);
                PlayerManager.GetInstance().RemoveOnUpdate(StairsCar.RiseDownStairs);
                PlayerManager.GetInstance().AddOnUpdate(StairsCar.RiseUpStairs);
            }
            else
            {
                StairsCar.StairsEventUp(false);
                StairsCar.StairsEventDown(true);
                PlayerManager.GetInstance().RemoveOnUpdate(StairsCar.RiseUpStairs);
                PlayerManager.GetInstance().AddOnUpdate(StairsCar.RiseDownStairs);
            }
            if (IsServer)
            {
                ObserverRpcToggleStairsDirection(up);
            }
        }
        /// <summary>
        /// Cycles to the next camera after the current one, passing the seat. InOut is 0, meaning
        /// camera in cabin, only when the new camera is first-person and CabineAudioMute is set;
        /// otherwise it is 1. Third-person shows the seated model and the speedometer; first-person
        /// hides both. Nothing happens without a current camera.
        /// </summary>
        private void SwitchVehicleCamera(InputAction.CallbackContext context)
        {
            if (currentVehicleCamera != null)
            {
                currentVehicleCamera = currentVehicleCamera.NextCam(isUsedAsPassenger);
                UsingThirdPersonCam = currentVehicleCamera.IsThirdPersonCam;

                if(!UsingThirdPersonCam && CabineAudioMute)
                {
                    IsCameraInVehicle = true;
                    GlobalAudioParams.Set(GlobalAudioParams.GlobalAudioParamName.InOut, 0);
                }
                else
                {
                    IsCameraInVehicle = false;
                    GlobalAudioParams.Set(GlobalAudioParams.GlobalAudioParamName.InOut, 1);
                }

                if (UsingThirdPersonCam)
                {
                    if (isUsedAsPassenger)
                    {
                        ShowPassenger();
                    }
                    else
                    {
                        ShowDriver();
                    }
                    ToggleSpeedometer(true);
                }
                else
                {
                    if (isUsedAsPassenger)
                    {
                        HidePassenger();
                    }
                    else
                    {
                        HideDriver();
                    }
                    ToggleSpeedometer(false);
                }
            }
        }
        /// <summary>
        /// Selects a camera directly from the name of the control that fired, mapped by
        /// CameraContainer for this seat. A null result leaves the current camera unchanged. Unlike
        /// SwitchVehicleCamera, this method disables the old camera and enables the new one itself,
        /// and it does not update IsCameraInVehicle.
        /// </summary>
        private void ChooseVehicleCamera(InputAction.CallbackContext ctx)
        {
            if (currentVehicleCamera == null || CameraContainer == null)
            {
                return;
            }

            VehicleCamera nextCam = CameraContainer.GetCameraIDX(ctx.control.name, isUsedAsPassenger);

            if(nextCam != null)
            {
                currentVehicleCamera.Disable();
                currentVehicleCamera = nextCam;

                currentVehicleCamera.Enable();
                UsingThirdPersonCam = currentVehicleCamera.IsThirdPersonCam;

                // Example: first-person with CabineAudioMute true gives 0; first-person with it
                // false gives 1; third-person always gives 1.
                GlobalAudioParams.Set(GlobalAudioParams.GlobalAudioParamName.InOut, !UsingThirdPersonCam && CabineAudioMute ? 0 : 1);

                if (UsingThirdPersonCam)
                {
                    if (isUsedAsPassenger)
                    {
                        ShowPassenger();
                    }
                    else
                    {
                        ShowDriver();
                    }
                    ToggleSpeedometer(true);
                }
                else
                {
                    if (isUsedAsPassenger)
                    {
                        HidePassenger();
                    }
                    else
                    {
                        HideDriver();
                    }
                    ToggleSpeedometer(false);//always turnoff speedometer in first person cameras
                }
            }
        }

        /// <summary>
        /// Opening always restarts the update coroutine, stopping any running one first so only one
        /// updates the panel. Closing stops it. A null speedometerCoroutine means none is running.
        /// </summary>
        private void ToggleSpeedometer(bool value)
        {
            if (value)
            {
                speedometerPanel.Open();
                if (speedometerCoroutine != null)
                {
                    StopCoroutine(speedometerCoroutine);
                    speedometerCoroutine = null;
                }

                speedometerCoroutine = StartCoroutine(SpeedometerCoroutine());
            }
            else
            {
                speedometerPanel.Close();
                if (speedometerCoroutine != null)
                {
                    StopCoroutine(speedometerCoroutine);
                    speedometerCoroutine = null;
                }
            }
        }

        /// <summary>
        /// Runs until stopped, pushing speed to the panel every 0.1 seconds, about ten times a
        /// second. WaitForSeconds uses scaled time, so updates pause when time scale is zero.
        /// </summary>
        private IEnumerator SpeedometerCoroutine()
        {
            while (true)
            {
                speedometerPanel.SetSpeedValue(speed);

                yield return new WaitForSeconds(0.1f);
            }
        }

        /// <summary>
        /// Raises the luggage conveyor; it needs a loader and a running engine. If the down input
        /// is pressed, lifting stops. Then, if up is not pressed, lifting stops. Otherwise, if down
        /// is neither in progress nor pressed, lifting starts upward. Each action runs locally in
        /// singleplayer or on the server, or through a server RPC otherwise.
        /// </summary>
        private void ToggleConveyorRiseUp(InputAction.CallbackContext context)
        {
            if (LuggageLoader != null && EngineState)
            {
                if (InputManager.GetInstance().IsPressed(Enums.Input.VehicleRiseDownConveyorBelt))
                {
                    if (!LocalNetworkManager.GetInstance().MultiplayerEnabled || InstanceFinder.IsServer)
                    {
                        DisableConveyor();
                    }
                    else
                    {
                        ServerRpcDisableConveyor();
                    }
                }

                if (!InputManager.GetInstance().IsPressed(Enums.Input.VehicleRiseUpConveyorBelt))
                {
                    if (!LocalNetworkManager.GetInstance().MultiplayerEnabled || InstanceFinder.IsServer)
                    {
                        DisableConveyor();
                    }
                    else
                    {
                        ServerRpcDisableConveyor();
                    }
                }
                else if (!InputManager.GetInstance().InProgress(Enums.Input.VehicleRiseDownConveyorBelt) && !InputManager.GetInstance().IsPressed(Enums.Input.VehicleRiseDownConveyorBelt))
                {
                    if (!LocalNetworkManager.GetInstance().MultiplayerEnabled || InstanceFinder.IsServer)
                    {
                        ToggleConveyorDirection(VerticalDirection.Up);
                    }
                    else
                    {
                        ServerRpcToggleConveyorDirection(VerticalDirection.Up);
                    }
                }
            }
        }
        /// <summary>
        /// Mirror of ToggleConveyorRiseUp for lowering, written as a single else-if chain: if up is
        /// pressed lifting stops, if down is not pressed lifting stops, and if up is not active
        /// lifting starts downward.
        /// </summary>
        private void ToggleConveyorRiseDown(InputAction.CallbackContext context)
        {
            if (LuggageLoader != null && EngineState)
            {
                if (InputManager.GetInstance().IsPressed(Enums.Input.VehicleRiseUpConveyorBelt))
                {
                    if (!LocalNetworkManager.GetInstance().MultiplayerEnabled || InstanceFinder.IsServer)
                    {
                        DisableConveyor();
                    }
                    else
                    {
                        ServerRpcDisableConveyor();
                    }
                }
                else
                if (!InputManager.GetInstance().IsPressed(Enums.Input.VehicleRiseDownConveyorBelt))
                {
                    if (!LocalNetworkManager.GetInstance().MultiplayerEnabled || InstanceFinder.IsServer)
                    {
                        DisableConveyor();
                    }
                    else
                    {
                        ServerRpcDisableConveyor();
                    }
                }
                else if (!InputManager.GetInstance().InProgress(Enums.Input.VehicleRiseUpConveyorBelt) && !InputManager.GetInstance().IsPressed(Enums.Input.VehicleRiseUpConveyorBelt))
                {
                    if (!LocalNetworkManager.GetInstance().MultiplayerEnabled || InstanceFinder.IsServer)
                    {
                        ToggleConveyorDirection(VerticalDirection.Down);
                    }
                    else
                    {
                        ServerRpcToggleConveyorDirection(VerticalDirection.Down);
                    }
                }
            }
        }
        /// <summary>
        /// Clears both rising flags and tells the loader to stop lifting; without a loader it does
        /// nothing.
        /// </summary>
        private void DisableConveyor()
        {
            if (LuggageLoader != null)
            {
                risingUpConveyor = false;
                risingDownConveyor = false;
                LuggageLoader.StopLifting();
            }
        }
        /// <summary>
        /// Starts lifting in the given direction; LuggageLoader must not be null, which the input
        /// handlers check first.
        /// </summary>
        private void ToggleConveyorDirection(VerticalDirection verticalDirection)
        {
            LuggageLoader.StartLifting(verticalDirection);
        }
        /// <summary>
        /// Raises the catering platform; it needs a catering component and a running engine. If
        /// both inputs are pressed, or up is not pressed, the platform stops. If down is not
        /// active, the platform starts rising. The routing is the same as for the stairs.
        /// </summary>
        private void ToggleCateringRiseUp(InputAction.CallbackContext context)
        {
            if (CateringCar != null && EngineState)
            {
                if (InputManager.GetInstance().IsPressed(Enums.Input.VehicleRiseDownCatering))
                {
                    if (!LocalNetworkManager.GetInstance().MultiplayerEnabled || InstanceFinder.IsServer)
                    {
                        DisableCatering();
                    }
                    else
                    {
                        ServerRpcDisableCatering();
                    }
                }
                else if (!InputManager.GetInstance().IsPressed(Enums.Input.VehicleRiseUpCatering))
                {
                    if (!LocalNetworkManager.GetInstance().MultiplayerEnabled || InstanceFinder.IsServer)
                    {
                        DisableCatering();
                    }
                    else
                    {
                        ServerRpcDisableCatering();
                    }
                }
                else if (!InputManager.GetInstance().InProgress(Enums.Input.VehicleRiseDownCatering) && !InputManager.GetInstance().IsPressed(Enums.Input.VehicleRiseDownCatering))
                {
                    if (!LocalNetworkManager.GetInstance().MultiplayerEnabled || InstanceFinder.IsServer)
                    {
                        ToggleCateringDirection(true);
                    }
                    else
                    {
                        ServerRpcToggleCateringDirection(true);
                    }
                }
            }
        }
        /// <summary>
        /// Mirror of ToggleCateringRiseUp with up and down swapped.
        /// </summary>
        private void ToggleCateringRiseDown(InputAction.CallbackContext context)
        {
            if (CateringCar != null && EngineState)
            {
                if (InputManager.GetInstance().IsPressed(Enums.Input.VehicleRiseUpCatering))
                {
                    if (!LocalNetworkManager.GetInstance().MultiplayerEnabled || InstanceFinder.IsServer)
                    {
                        DisableCatering();
                    }
                    else
                    {
                        ServerRpcDisableCatering();
                    }
                }
                else if (!InputManager.GetInstance().IsPressed(Enums.Input.VehicleRiseDownCatering))
                {
                    if (!LocalNetworkManager.GetInstance().MultiplayerEnabled || InstanceFinder.IsServer)
                    {
                        DisableCatering();
                    }
                    else
                    {
                        ServerRpcDisableCatering();
                    }
                }
                else if (!InputManager.GetInstance().InProgress(Enums.Input.VehicleRiseUpCatering) && !InputManager.GetInstance().IsPressed(Enums.Input.VehicleRiseUpCatering))
                {
                    if (!LocalNetworkManager.GetInstance().MultiplayerEnabled || InstanceFinder.IsServer)
                    {
                        ToggleCateringDirection(false);
                    }
                    else
                    {
                        ServerRpcToggleCateringDirection(false);
                    }
                }
            }
        }

        /// <summary>
        /// Stops the platform by clearing both rising flags, removing both per-frame step methods
        /// and stopping the platform audio. On the server it also broadcasts to observers. Without
        /// CateringCar it does nothing.
        /// </summary>
        public void DisableCatering()
        {
            if (CateringCar != null)
            {
                risingUpCatering = false;
                risingDownCatering = false;
                PlayerManager.GetInstance().RemoveOnUpdate(CateringCar.RiseDown);
                PlayerManager.GetInstance().RemoveOnUpdate(CateringCar.RiseUp);
                CateringCar.StopRisePlatformAudio();
                if (IsServer)
                {
                    ObserverRpcDisableCatering();
                }
            }
        }
        /// <summary>
        /// CateringCar must not be null; the input handlers check it first. The opposite step
        /// method is removed before the new one is added, and the matching audio plays. The
        /// observer RPC sent on the server carries no direction.
        /// </summary>
        private void ToggleCateringDirection(bool up)
        {           
            if (up)
            {
                PlayerManager.GetInstance().RemoveOnUpdate(CateringCar.RiseDown);
                PlayerManager.GetInstance().AddOnUpdate(CateringCar.RiseUp);
                CateringCar.PlayRisePlatformUpAudio();
            }
            else
            {
                PlayerManager.GetInstance().RemoveOnUpdate(CateringCar.RiseUp);
                PlayerManager.GetInstance().AddOnUpdate(CateringCar.RiseDown);
                CateringCar.PlayRisePlatformDownAudio();
            }
            if (IsServer)
            {
                ObserverRpcToggleCateringDirection();
            }
        }
        /// <summary>
        /// Toggles the support pipes, with the catering component taking precedence over the stairs
        /// when both exist. The toggle needs VehicleStay and a running engine. When VehicleStay is
        /// false, a 1.5-second popup says supports can't move during driving; when the engine is
        /// off, a popup asks to turn it on. With authority, the component's own
        /// ToggleStopPipesServerRpc is called directly; clients go through this vehicle's RPC.
        /// </summary>
        private void ToggleVehicleStopPipes(InputAction.CallbackContext context)
        {
            if (CateringCar != null)
            {
                if (VehicleStay)
                {
                    if(EngineState)
                    {
                        if (!LocalNetworkManager.GetInstance().MultiplayerEnabled || InstanceFinder.IsServer)
                        {
                            CateringCar.ToggleStopPipesServerRpc();
                        }
                        else
                        {
                            ServerRpcToggleStopPipesCatering();
                        }
                    }
                    else
                    {
                        InteractionPopupsManager.Instance.ShowPopup("TURN_ON_ENGINE", 1.5f, CateringCar, 0, Enums.InteractionType.Generic);
                    }
                }
                else
                {
                    InteractionPopupsManager.Instance.ShowPopup("CANNOT_MOVE_SUPPORTS_DURING_DRIVING", 1.5f, CateringCar, 0, Enums.InteractionType.Generic);
                }
            }
            else if (StairsCar != null)
            {
                if (VehicleStay)
                {
                    if (EngineState)
                    {
                        if (!LocalNetworkManager.GetInstance().MultiplayerEnabled || InstanceFinder.IsServer)
                        {
                            StairsCar.ToggleStopPipesServerRpc();
                        }
                        else
                        {
                            ServerRpcToggleStopPipesStairs();
                        }
                    }
                    else
                    {
                        InteractionPopupsManager.Instance.ShowPopup("TURN_ON_ENGINE", 1.5f, StairsCar, 0, Enums.InteractionType.Generic);
                    }
                }
                else
                {
                    InteractionPopupsManager.Instance.ShowPopup("CANNOT_MOVE_SUPPORTS_DURING_DRIVING", 1.5f, StairsCar, 0, Enums.InteractionType.Generic);
                }
            }
        }
    }
}
