/*
 * Runs a drivable jet bridge that a player enters, steers and attaches to a plane in range. Most
 * state changes go through one pattern: with multiplayer on, a public method sends a ServerRpc,
 * the server relays an ObserversRpc, and every observer runs the matching Internal method; in
 * single-player the Internal method runs directly. Connecting and disconnecting set `locked` and
 * start the hood animation, and the lock stays until CompleteHoodExtension or CompleteHidingHood.
 * Awake must run first because it hands this controller to the movement module. Initialize must
 * run before UseByPlayer, because it creates the input receiver that AddInput registers.
 */
using System.Collections.Generic;
using FishNet;
using FishNet.Connection;
using FishNet.Managing;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using FishNet.Transporting;
using JalroRen.Graphics.Common;
using JalroRen.Interactions;
using JalroRen.Player;
using JalroRen.Scenarios;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Profiling;

namespace JalroRen.Vehicles
{
    /// <summary>
    /// IBoolable is satisfied by Value(), which reports whether a local player is using the jetway.
    /// IJetWayModule is satisfied by relaying each module callback to the `modules` array.
    /// </summary>
    public class JetWayController : NetworkBehaviour, IInitializableElement, IBoolable, IVehicle, IJetWayModule
    {
        /// <summary>
        /// Mirrors whether planeInRangeToConnection is non-null. Only
        /// SetPlaneInRangeToConnectionInternal writes it.
        /// </summary>
        public ObservableValue<bool> InRangeToConnect { get; private set; } = new ObservableValue<bool>(false);
        /// <summary>
        /// Becomes true only in CompleteHoodExtension and false only in CompleteHidingHood.
        /// ConnectedToPlane, by contrast, turns true as soon as the connect step starts.
        /// </summary>
        public ObservableValue<bool> FullConnectedToPlane { get; private set; } = new ObservableValue<bool>(false);

        [field: SerializeField]
        public JetwayAudio JetwayAudio { get; private set; }
        [field: SerializeField, Header("Lighting: ")]
        public JetWayLightsController LightsController { get; private set; }

        [field: SerializeField]
        public GameObject Tablet { get; private set; }

        [field: SerializeField]
        public Transform RestAreaCheckPos { get; private set; }

        /// <summary>
        /// Shown both when the door interaction fires and when the hints input is pressed.
        /// </summary>
        [SerializeField]
        private PopupData initialHint;
        [SerializeField]
        private JetWayMovementModule movementModule;
        /// <summary>
        /// These receive the begin, move, plane-status and wake callbacks. movementModule is driven
        /// separately and only gets OnBeginModules from here.
        /// </summary>
        [SerializeField]
        private JetWayModule[] modules;

        [Header("Doors: ")]
        [SerializeField]
        private Transform leftDoor;
        [SerializeField]
        private Transform rightDoor;

        [SerializeField, Header("Connection: ")]
        private VehicleConnectionLamps connectionLamps;
        [SerializeField]
        private JetWayHoodController hoodController;

        [Header("Interaction: ")]
        [SerializeField]
        private Interaction interaction;
        [SerializeField]
        private SingleInteraction doorInteraction;
        [SerializeField]
        private VehicleCamera interiorCamera;
        [SerializeField]
        private CheckArea passengerDespawnArea;

        [SerializeField]
        private Transform passengerSpawnPoint;
        [SerializeField]
        private Transform passengerDespawnPoint;
        [SerializeField]
        private List<PassengerAudioArea> passengerAudioAreas;

        [SerializeField]
        private Transform navMeshLinkConnectionPoint;
        [SerializeField]
        private CheckObject connectionPoint;

        [SerializeField,Header("Character visualisation: ")]
        private Transform driverParent;
        /// <summary>
        /// Written to the spawned driver's Animator when the driver model is first created.
        /// </summary>
        [SerializeField]
        private int animationVariant;

        /// <summary>
        /// True between UseByPlayer and StopUsingByPlayer. OnDestroy reads it to decide whether
        /// input must be unbound.
        /// </summary>
        private bool isBusy;
        /// <summary>
        /// Null when no plane is in range. The connect path returns early on null, while the
        /// disconnect path and the hood-completion callbacks use it directly.
        /// </summary>
        private Plane planeInRangeToConnection;

        private JetWayInputReceiver jetWayInputReceiver;
        /// <summary>
        /// Flipped on every camera switch and reset on exit. While true, the tablet cannot be
        /// opened.
        /// </summary>
        private bool thirdPersonCamera = false;

        /// <summary>
        /// Written through SetHorizontalMovementAudio and SetForwardMovementAudio, and read only by
        /// ManageMovementAudio.
        /// </summary>
        private bool horizontalMovementOccured = false;
        private bool forwardBackwardMovementOccured = false;

        /// <summary>
        /// While true, ToggleJetWayConnection ignores connect and disconnect requests. It is set at
        /// the start of each hood animation.
        /// </summary>
        private bool locked = false;

        /// <summary>
        /// Created lazily on the first switch to third person, then reused by toggling its active
        /// state.
        /// </summary>
        private GameObject driverObj;

        /// <summary>
        /// Filled only when multiplayer is enabled and stays null in single-player.
        /// </summary>
        private ArticulationBodyPreserve[] articulationBodyPreserves;
        private bool isArticulationBodyReady;

        /// <summary>
        /// Written on the server. Clients read it in MultiplayerDoorCondition so a second player
        /// cannot enter while the driver seat is held.
        /// </summary>
        [SyncVar]
        public bool isDriverSitOccupied;

        /// <summary>
        /// Still true during the disconnect animation. CompleteHidingHood clears it once the hood
        /// has retracted.
        /// </summary>
        public bool ConnectedToPlane { get; private set; } = false;
        public bool IsLocked => locked;

        public void SetHorizontalMovementAudio(bool state)
        {
            horizontalMovementOccured = state;
        }
        public void SetForwardMovementAudio(bool state)
        {
            forwardBackwardMovementOccured = state;
        }
        public Vector3 GetPassengerSpawnPoint()
        {
            return passengerSpawnPoint.position;
        }
        public Vector3 GetPassengerDespawnPoint()
        {
            return passengerDespawnPoint.position;
        }
        public List<PassengerAudioArea> GetPassengerAudioAreas()
        {
            return passengerAudioAreas;
        }
        public JetWayMovementModule MovementModule => movementModule;

        /// <summary>
        /// Example: with multiplayer on, a client calls this with a plane, the server relays it,
        /// and each observer stores the plane, lights the in-range lamps and sets InRangeToConnect
        /// to true.
        /// </summary>
        public void SetPlaneInRangeToConnection(Plane plane)
        {
            if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
            {
                ServerRpcSetPlaneInRangeToConnection(plane);
                return;
            }
            SetPlaneInRangeToConnectionInternal(plane);
        }
        /// <summary>
        /// The server does not store the plane itself. It only rebroadcasts, so every machine runs
        /// the same Internal method.
        /// </summary>
        [ServerRpc]
        private void ServerRpcSetPlaneInRangeToConnection(Plane plane)
        {
            ObserverRpcSetPlaneInRangeToConnection(plane);
        }
        [ObserversRpc]
        private void ObserverRpcSetPlaneInRangeToConnection(Plane plane)
        {
            SetPlaneInRangeToConnectionInternal(plane);
        }
        /// <summary>
        /// Passing null is how a plane leaving range is reported: the lamps switch to out-of-range
        /// and InRangeToConnect becomes false.
        /// </summary>
        private void SetPlaneInRangeToConnectionInternal(Plane plane)
        {
            planeInRangeToConnection = plane;
            if (plane != null)
            {
                connectionLamps.SetInRangeState();
                InRangeToConnect.Value = true;
            }
            else
            {
                connectionLamps.SetOutOfRangeState();
                InRangeToConnect.Value = false;
            }
        }

        /// <summary>
        /// Registration here is paired with removal in OnDestroy.
        /// </summary>
        private void Start()
        {
            VehicleManager.GetInstance().AddVehicle(this);
        }

        /// <summary>
        /// Unbinds input first when destroyed mid-use, so InputManager does not keep delegates
        /// pointing at this object.
        /// </summary>
        public void OnDestroy()
        {
            if (isBusy)
            {
                RemoveInput();
            }

            VehicleManager.GetInstance().RemoveVehicle(this);
        }

        /// <summary>
        /// The door interaction's action and condition are set here, so the door does nothing until
        /// Initialize has run.
        /// </summary>
        public void Initialize()
        {
            connectionLamps.Initialize(this);

            jetWayInputReceiver = new JetWayInputReceiver(this);

            doorInteraction.SetAction(DoorInteract);
            doorInteraction.SetCondition(DoorCondition);

            OnBeginModules();
        }

        /// <summary>
        /// Blocks the player's own interactions and applies the graphics FOV to the interior
        /// camera. ExitJetway reverses both and restores the player camera FOV.
        /// </summary>
        public void EnterJetway()
        {
            PlayEnterExitAudio(true);

            PlayerManager.GetInstance().SetCanInteract(false);

            interiorCamera.SetFOV(GraphicsData.GraphicsSettings.fov);
        }

        public void ExitJetway()
        {
            PlayEnterExitAudio(false);

            PlayerManager.GetInstance().SetCanInteract(true);
            PlayerManager.GetInstance().UpdatePlayerCameraFOV();
        }

        private void PlayEnterExitAudio(bool enter)
        {
            if (enter)
            {
                JetwayAudio.PlayEnterEvent();
                return;
            }
            JetwayAudio.PlayExitEvent();
        }

        public void StartDespawnArea()
        {
            passengerDespawnArea.StartChecking();
        }

        public void StopDespawnArea()
        {
            passengerDespawnArea.StopChecking();
        }

        /// <summary>
        /// Despawns the passenger only when it has not been counted and the scenario accepts a
        /// PassengerLoadOut event for that passenger's plane. The cast assumes the area only
        /// reports NPCCharacter owners.
        /// </summary>
        private void PassengerDespawnAreaAdded(CheckObject checkObject)
        {
            NPCCharacter passenger = checkObject.GetOwner() as NPCCharacter;

            if (!passenger.GetCounted() && ScenarioSystem.GetInstance().SendEvent(passenger.GetPlane(), Enums.OperationStage.PassengerLoadOut, null))
            {
                passenger.Despawn();
                return;
            }
        }

        /// <summary>
        /// Resets the InOut audio parameter to 0 on entry. In multiplayer the doors are opened by
        /// the server in ServerRpcEnterVehicle instead of here.
        /// </summary>
        public void UseByPlayer()
        {
            GlobalAudioParams.Set(GlobalAudioParams.GlobalAudioParamName.InOut, 0);

            if (!LocalNetworkManager.GetInstance().MultiplayerEnabled)
            {
                TogglePassengerDoors(true);
            }

            AddInput();
            isBusy = true;

            // Driving stays disabled while locked or attached, so entering a connected jetway
            // cannot move it away from the plane.
            if (!locked && !ConnectedToPlane)
            {
                SetMovementActive(true);
            }

            // The tablet is moved first, then the seat is requested, then the modules are woken.
            ToggleJetway(true);

            EnterVehicleMultiplayer();
            OnWakeModules(true);
        }

        /// <summary>
        /// Doors close on exit only when not fully connected, so an attached bridge keeps its
        /// doorway open.
        /// </summary>
        public void StopUsingByPlayer()
        {
            if (!FullConnectedToPlane.Value && !LocalNetworkManager.GetInstance().MultiplayerEnabled)
            {
                TogglePassengerDoors(false);
            }

            RemoveInput();
            isBusy = false;
            // Movement is turned off on every exit, whatever the connection state.
            SetMovementActive(false);

            ToggleJetway(false);

            thirdPersonCamera = false;
            HideDriver();

            ExitVehicleMultiplayer();
            OnWakeModules(false);
        }

        /// <summary>
        /// Every binding here must have a matching RemovePerformed call in RemoveInput with the
        /// same delegate, or it stays attached after exit.
        /// </summary>
        private void AddInput()
        {
            InputManager inputManager = InputManager.GetInstance();
            inputManager.AddPerformed(Enums.Input.JetWayToggleTablet, ToggleTablet);
            inputManager.AddPerformed(Enums.Input.JetWayInteraction, TryInvokeInteraction);
            inputManager.AddPerformed(Enums.Input.JetWaySwitchVehicleCamera, SwitchVehicleCamera);

            inputManager.AddPerformed(Enums.Input.JetWayTryConnectToPlane, JetWayConnect);
            inputManager.AddPerformed(Enums.Input.JetWayToggleLights, ToggleLightsManual);
            inputManager.AddPerformed(Enums.Input.JetWayHints, RemindHints);

            inputManager.AddPerformed(Enums.Input.JetWayHeadphonesUsage, ToggleHeadphones);

            inputManager.SetJetWayInputReceiver(jetWayInputReceiver);
        }

        private void RemoveInput()
        {
            InputManager inputManager = InputManager.GetInstance();
            inputManager.RemovePerformed(Enums.Input.JetWayToggleTablet, ToggleTablet);
            inputManager.RemovePerformed(Enums.Input.JetWayInteraction, TryInvokeInteraction);
            inputManager.RemovePerformed(Enums.Input.JetWaySwitchVehicleCamera, SwitchVehicleCamera);

            inputManager.RemovePerformed(Enums.Input.JetWayTryConnectToPlane, JetWayConnect);
            inputManager.RemovePerformed(Enums.Input.JetWayToggleLights, ToggleLightsManual);
            inputManager.RemovePerformed(Enums.Input.JetWayHints, RemindHints);

            inputManager.RemovePerformed(Enums.Input.JetWayHeadphonesUsage, ToggleHeadphones);

            inputManager.SetJetWayInputReceiver(null);
        }

        /// <summary>
        /// With shouldOpen true, the left door rotates to -90 degrees and the right to +90 around
        /// local Y over 2 seconds. With false, both return to zero.
        /// </summary>
        private void TogglePassengerDoors(bool shouldOpen)
        {
            Vector3 toggledOpenAngle = Vector3.zero;
            Vector3 toggledCloseAngle = Vector3.zero;
            if (shouldOpen)
            {
                toggledOpenAngle = new Vector3(0, -90, 0);
                toggledCloseAngle = new Vector3(0, 90, 0);
            }
            LeanTween.rotateLocal(leftDoor.gameObject, toggledOpenAngle, 2f);
            LeanTween.rotateLocal(rightDoor.gameObject, toggledCloseAngle, 2f);
        }

        /// <summary>
        /// The InOut parameter alternates through (x + 1) % 2: a value of 0 becomes 1 and 1 becomes
        /// 0. In third person the driver model is shown so the camera sees someone at the controls.
        /// </summary>
        private void SwitchVehicleCamera(InputAction.CallbackContext context)
        {
            thirdPersonCamera = !thirdPersonCamera;
            PlayerManager.GetInstance().NextVehicleCamera();

            GlobalAudioParams.Set(GlobalAudioParams.GlobalAudioParamName.InOut, (GlobalAudioParams.Get(GlobalAudioParams.GlobalAudioParamName.InOut) + 1) % 2);

            if (thirdPersonCamera)
            {
                ShowDriver();
            }
            else
            {
                HideDriver();
            }
        }
        /// <summary>
        /// On entry the player's tablet is parented under the jetway Tablet object at a fixed local
        /// pose. On exit PlayerManager restores its parent, and then a different local rotation is
        /// applied.
        /// </summary>
        public void ToggleJetway(bool state)
        {
            UI.Tablet jetwayTablet = PlayerManager.GetInstance().GetTablet();

            PlayerManager.GetInstance().SetJetway(state);

            if (state)
            {
                jetwayTablet.transform.SetParent(Tablet.transform);
                jetwayTablet.GetComponent<RectTransform>().localPosition = new Vector3(0.01f, 0f, 0f);
                jetwayTablet.GetComponent<RectTransform>().localRotation = Quaternion.Euler(new Vector3(-180f, 90f, 90f));
                return;
            }

            PlayerManager.GetInstance().ResetTabletTransform();
            jetwayTablet.GetComponent<RectTransform>().localPosition = new Vector3(0.01f, 0f, 0f);
            jetwayTablet.GetComponent<RectTransform>().localRotation = Quaternion.Euler(new Vector3(0f, -90f, -90f));
        }
        public void TryInvokeInteraction(InputAction.CallbackContext context)
        {
            PlayerManager.GetInstance().TryInvokeInteractionAction();
        }
        /// <summary>
        /// IsMoving is set before the tween starts, so repeated presses are rejected during the 0.5
        /// second slide. The control map switches to "Tablet" only once the slide completes.
        /// </summary>
        public void ToggleTablet(InputAction.CallbackContext context)
        {
            if (UI.Tablet.IsMoving || !UI.Tablet.CanToggle || thirdPersonCamera) return;

            UI.UIManager.Instance.DestroyRing(true);
            // Global input stays disabled from here on. This method only switches the map when the
            // tween finishes.
            InputManager.GetInstance().EnableInput(Enums.Map.Global, false);

            if (!thirdPersonCamera)
            {
                UIAudio.Instance.TabletOpen();
                UI.Tablet.IsMoving = true;
                this.Tablet.SetActive(true);

                LeanTween.moveLocalY(this.Tablet, 0f, 0.5f).setOnComplete(() =>
                {
                    UI.Tablet.ToggleInteractive(this.Tablet.transform, PlayerManager.GetInstance().GetMainCam(), 0);


                    InputManager.GetInstance().SwitchControlsMap("Tablet");

                    PlayerManager.GetInstance().SetCrosshairAlpha(0);

                    UI.Tablet.IsMoving = false;

                    UI.Tablet.OpenTablet("JetWay");
                });
            }
        }

        /// <summary>
        /// In multiplayer only a client sends the request, and every observer, including the
        /// sender, then toggles through its own input receiver.
        /// </summary>
        public void JetWayConnect(InputAction.CallbackContext context)
        {
            if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
            {
                if (!IsClient) return;

                ServerRpcJetWayConnect();
                return;
            }
            jetWayInputReceiver.ToggleJetWayConnection();
        }

        [ServerRpc]
        private void ServerRpcJetWayConnect()
        {
            ObserverRpcJetWayConnect();
        }
        [ObserversRpc]
        private void ObserverRpcJetWayConnect()
        {
            jetWayInputReceiver.ToggleJetWayConnection();
        }

        public void ToggleLightsManual(InputAction.CallbackContext context)
        {
            jetWayInputReceiver.ToggleLightsManual();
        }

        private void ToggleHeadphones(InputAction.CallbackContext context)
        {
            PlayerManager.GetInstance().ToggleHeadphones();
        }

        /// <summary>
        /// The warning signal plays while either axis moves and stops only when both are idle.
        /// Example: horizontal true and forward false gives warning on, left-right on, and
        /// move-direction off.
        /// </summary>
        public void ManageMovementAudio()
        {
            if (horizontalMovementOccured)
            {
                JetwayAudio.PlayWarningSignalEvent(true);
                JetwayAudio.PlayLeftRightEvent(true);
            }
            else
            {
                JetwayAudio.PlayLeftRightEvent(false);
            }
            if (forwardBackwardMovementOccured)
            {
                JetwayAudio.PlayWarningSignalEvent(true);
                JetwayAudio.PlayMoveDirectionEvent(true);
            }
            else
            {
                JetwayAudio.PlayMoveDirectionEvent(false);
            }
            if (horizontalMovementOccured == false && forwardBackwardMovementOccured == false)
            {
                JetwayAudio.PlayWarningSignalEvent(false);
            }

        }

        public void ShowHint()
        {
            PopupsManager.GetInstance().TryAddPopup(initialHint);
        }
        private void RemindHints(InputAction.CallbackContext context)
        {
            ShowHint();
        }

        /// <summary>
        /// Does nothing without a driverParent. When PlayerManager provides no driver skin prefab,
        /// no model is created.
        /// </summary>
        private void ShowDriver()
        {
            if (!driverParent) return;

            if (driverObj)
            {
                driverObj.SetActive(true);
                return;
            }

            if (PlayerManager.GetInstance().GetPlayerSkinPrefab(Enums.PlayerCharacter.Driver, out var prefab))
            {
                driverObj = Instantiate(prefab, driverParent);
                driverObj.GetComponent<Animator>().SetInteger(VehicleController.ANIM_DRIVERVARIANT, animationVariant);
            }
        }

        private void HideDriver()
        {
            if (driverObj)
            {
                driverObj.SetActive(false);
            }
        }

        /// <summary>
        /// A request that arrives while locked and connected is reported to the scenario as a
        /// disconnect during loading and then dropped. When unlocked, the request connects or
        /// disconnects depending on ConnectedToPlane.
        /// </summary>
        public void ToggleJetWayConnection()
        {
            if (locked && ConnectedToPlane)
            {
                AddDisconnectWhileLoadingScore();
            }
            
            if (locked) return;

            if(ConnectedToPlane)
            {
                DisconnectJetwayServerRpc();
                
            }
            else
            {
                ConnectJetwayServerRpc();
            }
            
        }

        private void AddDisconnectWhileLoadingScore()
        {
            ScenarioSystem.GetInstance().SendEvent(planeInRangeToConnection, Enums.OperationStage.JetWayDisconnectWhileLoading);
        }

        /// <summary>
        /// Runs locally with no network hop and only forwards to DisconnectJetwayClientRpc.
        /// </summary>
        private void DisconnectJetwayServerRpc()
        {
            DisconnectJetwayClientRpc();
        }

        /// <summary>
        /// Locks until CompleteHidingHood runs, closes the plane's left front door, plays the
        /// disconnection sound at the jetway's position, starts retracting the hood, and sets the
        /// lamps to out of range.
        /// </summary>
        private void DisconnectJetwayClientRpc()
        {
            Lock();
            planeInRangeToConnection.LeftFrontDoorJetwayClose();
            JetwayAudio.PlayDisconnectionEvent(transform.position);
            hoodController.AnimateHood(true);
            connectionLamps.SetOutOfRangeState();
        }

        private void ConnectJetwayServerRpc()
        {
            ConnectJetwayClientRpc();
        }

        /// <summary>
        /// Without a plane in range nothing happens. The door opening, hood extension and
        /// connection sound are skipped when a full connection already exists, while the lock,
        /// lamps, score and door link are applied either way.
        /// </summary>
        private void ConnectJetwayClientRpc()
        {
            if (!planeInRangeToConnection) return;

            Lock();
            SetMovementActive(false);
            connectionLamps.SetConnectedState();
            ConnectedToPlane = true;

            if(!FullConnectedToPlane.Value)
            {
                planeInRangeToConnection.LeftFrontDoorJetwayOpen();
                hoodController.AnimateHood(false);
                JetwayAudio.PlayConnectionEvent(transform.position);
            }

            // Passes the plane's jetway connection point and this jetway's own connection point
            // position to the score system.
            ScoreSystem.Instance.AddConnectionPointsToDefault(Enums.ScoreSystemAction.JetWay_Connection, Enums.AreaObject.JetWayPlaneConnection, planeInRangeToConnection.GetConnectionPoint(Enums.AreaObject.JetWayPlaneConnection), connectionPoint.transform.position);

            // Places the outer link point of the plane's left front door at this jetway's link
            // point.
            planeInRangeToConnection.GetDoor(Enums.DoorPlace.LeftFront).SetLinkOuterPointPosition(navMeshLinkConnectionPoint.position);
        }

        /// <summary>
        /// Ends the connect sequence: lifts the lock set in ConnectJetwayClientRpc, marks the full
        /// connection, and sends the scenario its confirmation event.
        /// </summary>
        public void CompleteHoodExtension()
        {
            Unlock();
            FullConnectedToPlane.Value = true;
            ScenarioSystem.GetInstance().SendEvent(planeInRangeToConnection, Enums.OperationStage.ConnectJetway_ConfirmConnection);
        }

        /// <summary>
        /// Ends the disconnect sequence. Movement is re-enabled only in single-player or on the
        /// owning client, so only the driver issues the movement RPC.
        /// </summary>
        public void CompleteHidingHood()
        {
            ConnectedToPlane = false;
            FullConnectedToPlane.Value = false;

            Unlock();
            ScenarioSystem.GetInstance().SendEvent(planeInRangeToConnection, Enums.OperationStage.DisconnectJetway_ConfirmDisconnection);

            planeInRangeToConnection.ClearJetWayCheck();

            if (LocalNetworkManager.GetInstance().MultiplayerEnabled && !IsOwner) return;
            SetMovementActive(true);
        }

        public bool Value()
        {
            return isBusy;
        }

        /// <summary>
        /// Does nothing for a null character. Otherwise it starts the jetway interaction and shows
        /// the hint popup.
        /// </summary>
        private void DoorInteract(Character character, Interactable.ForceInteractionData forceInteractionData)
        {
            if (character != null)
            {
                interaction.StartInteraction();
                ShowHint();
            }
        }
        
        /// <summary>
        /// Entry needs a character holding neither a rope nor a pickup object. In multiplayer the
        /// driver seat must also be free.
        /// </summary>
        private bool DoorCondition(Character character)
        {
            if (!character.IsHasRope() && !character.HasPickupObject())
            {
                if (!LocalNetworkManager.GetInstance().MultiplayerEnabled)
                {
                    return true;
                }

                return MultiplayerDoorCondition();
            }
            return false;
        }

        /// <summary>
        /// No events are handled here; every call returns false.
        /// </summary>
        public bool SendEvent(Enums.Event events, object ob)
        {
            return false;
        }

        public void Lock()
        {
            ToggleLock(true);
        }

        public void Unlock()
        {
            ToggleLock(false);
        }

        /// <summary>
        /// Uses the same routing as the other state changes. Because RequireOwnership is false on
        /// the server RPC, any client can set the lock, and every observer ends with the same
        /// value.
        /// </summary>
        private void ToggleLock(bool isLocked)
        {
            if(LocalNetworkManager.GetInstance().MultiplayerEnabled)
            {
                ToggleLockServerRpc(isLocked);
                return;
            }
            ToggleLockInternal(isLocked);
        }
        [ServerRpc(RequireOwnership = false)]
        private void ToggleLockServerRpc(bool isLocked)
        {
            ToggleLockObserversRpc(isLocked);
        }
        [ObserversRpc]
        private void ToggleLockObserversRpc(bool isLocked)
        {
            ToggleLockInternal(isLocked);
        }

        private void ToggleLockInternal(bool isLocked)
        {
            locked = isLocked;
        }

        /// <summary>
        /// The modules begin first, and the movement module begins last.
        /// </summary>
        public void OnBeginModules()
        {
            foreach (var item in modules)
            {
                item.OnBeginModules();
            }

            movementModule.OnBeginModules();
        }

        public void OnMoveModules(JetWayMovementModule movementModule, Vector4 moveValues)
        {
            foreach (var item in modules)
            {
                item.OnMoveModules(movementModule, moveValues);
            }
        }

        public void OnPlaneChangeStatus(Operation operation, Enums.JetwayStage stage)
        {
            foreach (var item in modules)
            {
                item.OnPlaneChangeStatus(operation, stage);
            }
        }

        public void OnWakeModules(bool awake)
        {
            foreach (var item in modules)
            {
                item.OnWakeModules(awake);
            }
        }

        /// <summary>
        /// When the disconnecting remote client owns this jetway, the seat is freed and ownership
        /// dropped, so another player can enter. Disconnects by other clients are ignored.
        /// </summary>
        [Server]
        void HandleRemoteClientConnectionState(NetworkConnection connection, RemoteConnectionStateArgs remoteConnectionStateArgs)
        {
            if (remoteConnectionStateArgs.ConnectionState == RemoteConnectionState.Stopped)
            {
                if (OwnerId != connection.ClientId)
                {
                    return;
                }

                isDriverSitOccupied = false;
                RemoveOwnership();
            }
        }

        /// <summary>
        /// Single-player skips all of this, so articulationBodyPreserves stays null there.
        /// </summary>
        private void AwakeMultiplayer()
        {
            if (!LocalNetworkManager.GetInstance().MultiplayerEnabled) return;

            NetworkObject.SetIsNetworked(true);

            articulationBodyPreserves = GetComponentsInChildren<ArticulationBodyPreserve>();
        }

        #region Overrides
        /// <summary>
        /// Subscribes for the server's lifetime. OnStopServer removes the same handler.
        /// </summary>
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
        #endregion

        /// <summary>
        /// FishNet fills the connection parameter with the calling client's connection. The first
        /// request takes the seat, and later requests return while it is held.
        /// </summary>
        [ServerRpc(RequireOwnership = false)]
        private void ServerRpcEnterVehicle(NetworkConnection connection = null)
        {
            if (isDriverSitOccupied)
            {
                return;
            }

            isDriverSitOccupied = true;

            GiveOwnership(connection);
            Debug.Log($"Ownership of {name} changed to the {connection.ClientId}.");

            // Doors and enter audio run on every machine. Modules are woken only on the server
            // here, and locally on the client by UseByPlayer.
            ObserverRpcTogglePassengerDoors(true);
            ServerPlayEnterExitAudio(true);

            OnWakeModules(true);
        }

        [ObserversRpc]
        private void ObserverRpcTogglePassengerDoors(bool shouldOpen)
        {
            TogglePassengerDoors(shouldOpen);
        }

        /// <summary>
        /// Plays on the server, then on clients with the server excluded, so a host hears the sound
        /// once.
        /// </summary>
        [Server]
        private void ServerPlayEnterExitAudio(bool enter)
        {
            PlayEnterExitAudio(enter);

            ObserverRpcPlayEnterExitAudio(enter);
        }

        [ObserversRpc(ExcludeServer = true)]
        private void ObserverRpcPlayEnterExitAudio(bool enter)
        {
            PlayEnterExitAudio(enter);
        }

        /// <summary>
        /// Only the current owner can call this. Doors stay open when fully connected, matching the
        /// single-player rule in StopUsingByPlayer.
        /// </summary>
        [ServerRpc(RequireOwnership = true)]
        private void ServerRpcExitVehicle()
        {
            OnWakeModules(false);

            isDriverSitOccupied = false;
            Debug.Log($"Ownership of {name} removed.");

            if(!FullConnectedToPlane.Value)
            {
                ObserverRpcTogglePassengerDoors(false);
            }

            ServerPlayEnterExitAudio(false);
        }

        [Client]
        private void EnterVehicleMultiplayer()
        {
            ServerRpcEnterVehicle();
        }

        [Client]
        private void ExitVehicleMultiplayer()
        {
            ServerRpcExitVehicle();
        }

        /// <summary>
        /// Reads the value the server writes when a seat is taken or freed.
        /// </summary>
        [Client]
        private bool MultiplayerDoorCondition()
        {
            return !isDriverSitOccupied;
        }

        /// <summary>
        /// Asks each cached articulation body preserver to synchronise itself.
        /// </summary>
        [Client]
        private void SyncArticulationBody()
        {
            foreach (var item in articulationBodyPreserves)
            {
                item.MultiplayerSync();
            }
        }

        /// <summary>
        /// Routing works as in ToggleLock, so every observer's movement module ends in the same
        /// active state.
        /// </summary>
        private void SetMovementActive(bool isActive)
        {
            if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
            {
                ServerRpcSetMovementActive(isActive);
                return;
            }
            SetMovementActiveInternal(isActive);
        }
        [ServerRpc(RequireOwnership = false)]
        private void ServerRpcSetMovementActive(bool isActive)
        {
            ObserverRpcSetMovementActive(isActive);
        }
        [ObserversRpc]
        private void ObserverRpcSetMovementActive(bool isActive)
        {
            SetMovementActiveInternal(isActive);
        }

        private void SetMovementActiveInternal(bool isActive)
        {
            movementModule.SetActive(isActive);
        }

        /// <summary>
        /// The movement module receives this controller before the multiplayer setup runs. The
        /// despawn-area callback is hooked here, but checking only starts once StartDespawnArea is
        /// called.
        /// </summary>
        public override void Awake()
        {
            movementModule.Init(this);

            AwakeMultiplayer();

            passengerDespawnArea.SetAddedAction(PassengerDespawnAreaAdded);
        }
    }
}
