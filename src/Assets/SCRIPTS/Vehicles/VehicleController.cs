/*
 * Runs one drivable, networked vehicle on top of the NWH Vehicle Physics 2 controller held in vc.
 * Start registers the vehicle with the vehicle and physical-object managers and hooks steering
 * audio and freeze events. Each Update mirrors speed, plays or stops scraping audio from the
 * colliders recorded by the collision callbacks, and sinks the center of mass while the roll stays
 * past a limit. EnterVehicle and ExitVehicle are a matched pair: entering switches camera, input
 * map and seat-dependent bindings, marks the seat in singleplayer and unfreezes position, and
 * exiting undoes each of these and freezes the vehicle. Animator switching runs locally in
 * singleplayer or on the server, goes through a server RPC from clients, and is then mirrored to
 * observers.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using NWH.VehiclePhysics2;
using NWH.VehiclePhysics2.Input;
using UnityEngine.InputSystem;
using JalroRen.Vehicles;
using JalroRen.Conditions;
using Cinemachine;
using FishNet.Object;
using FishNet.Object.Synchronizing;

namespace JalroRen.Vehicles
{
    public partial class VehicleController : NetworkBehaviour, IVehicle, IAnimationReceiver, IPhysicalObject
    {
        [SerializeField]
        private PopupData initialHint;
        [field: SerializeField]
        public PendantGiver[] PendantGivers { get; private set; }
        [field: SerializeField]
        public Transform RainfallColliderAbovePlayer { get; private set; }
        [field: SerializeField]
        public VehicleCameraContainer CameraContainer { get; private set; }
        /// <summary>
        /// Reset to false on both entry and exit, so every session starts in the first-person
        /// vehicle camera state.
        /// </summary>
        public bool UsingThirdPersonCam { get; set; }
        public bool UsingTablet { get; set; }
        [SerializeField]
        private Transform tabletTransform;
        [SerializeField]
        private Vector3 tabletRotation;
        [SerializeField]
        private GameObject tabletCamera;
        [SerializeField]
        private DoEvent lightsToggleOn;
        [SerializeField]
        private DoEvent lightsToggleOff;
        [SerializeField]
        private DoEvent engineOn;
        [SerializeField]
        private DoEvent engineOff;
        [Header("Lighting: ")]
        [SerializeField]
        private GameObject[] lBlinkers;
        [SerializeField]
        private GameObject[] rBlinkers;
        [SerializeField]
        private DoEvent hazardLightsToggleOn;
        [SerializeField]
        private DoEvent hazardLightsToggleOff;
        [SerializeField]
        private Light[] trafficLights;
        [SerializeField]
        private Wipers wipers;
        public Transform TabletTransform { get => tabletTransform; }
        public Vector3 TabletRotation { get => tabletRotation; }
        public GameObject TabletCamera
        {
            get => tabletCamera;
        }
        [SerializeField]
        private Graphics.Mirrors mirrors;
        [SerializeField]
        private VehicleAudio vehicleAudio;
        [SerializeField]
        private ContinuesVehicleAudio continuesVehicleAudio;
        [SerializeField]
        private VehicleCamera currentVehicleCamera;
        [Header("Camera Input Solvers:")]
        [SerializeField]
        private CinemachineCameraInputSolver[] cameraInputSolvers;
        [SerializeField]
        private SingleInteraction doorInteraction;
        [SerializeField]
        private SingleInteraction passengerDoorInteraction;
        [SerializeField]
        private NWH.VehiclePhysics2.Modules.Trailer.TrailerHitchModuleWrapper trailerHitchModuleFront;
        [SerializeField]
        private NWH.VehiclePhysics2.Modules.Trailer.TrailerHitchModuleWrapper trailerHitchModuleBack;

        [SerializeField]
        Transform ExitPointDriver;

        [SerializeField]
        Transform ExitPointPassenger;


        [Header("Character visualisation: ")]
        [SerializeField]
        private Transform driverParent;
        [SerializeField]
        private Transform passengerParent;
        [SerializeField]
        private int animationVariant;
        [SerializeField]
        private Transform leftHandIKTarget;
        [SerializeField]
        private Transform rightHandIKTarget;
        [Header("Map: ")]
        [SerializeField]
        private TeleportPoint teleportPoint;
        [Header("DriverCollider: ")]
        [SerializeField]
        private Collider driverCollider;
        /// <summary>
        /// EnterVehicle and ExitVehicle call this without a null check on the driver seat, so it
        /// must be assigned before anyone drives.
        /// </summary>
        private Interactions.Interaction interaction;
        private bool lights = false;
        private bool manualLights = false;
        public LuggageLoader LuggageLoader { get; private set; }
        public StairsCar StairsCar { get; private set; }
        public CateringCar CateringCar { get; private set; }
        public Truck Truck { get; private set; }
        public FollowMeVehicle FollowMeVehicle { get; private set; }
        public ShuttleBus ShuttleBus { get; private set; }

        /// <summary>
        /// Used for the center-of-mass lowering while rolled and for freezing via isKinematic in
        /// ToggleVehicleMovement.
        /// </summary>
        private Rigidbody rb;
        private SteeringWheelInputProvider steeringWheelInputProvider;
        [SerializeField]
        private Transform steeringWheelParent;
        /// <summary>
        /// Start, Update and EnterVehicle dereference this without checks, so it must be set before
        /// Start runs.
        /// </summary>
        private NWH.VehiclePhysics2.VehicleController vc;
        private IAnimatorControl animatorControl;
        public VehicleController attachedVehicleFront;
        public VehicleController attachedVehicleBack;
        public NWH_VehicleControllerAddon NWH_Addon { get; set; }
        /// <summary>
        /// ExitVehicle clears all four lift flags, so the next entry always starts with no lift
        /// motion requested.
        /// </summary>
        private bool risingUpConveyor = false;
        private bool risingDownConveyor = false;
        private bool risingUpCatering = false;
        private bool risingDownCatering = false;
        /// <summary>
        /// Written by both Update and OnCollisionEnter; because Update refreshes it on every
        /// scraping frame, OnCollisionEnter's cooldown cannot elapse while the vehicle keeps
        /// sliding along something.
        /// </summary>
        private float lastCollisionTime;
        public bool EngineState { get; private set; } = false;
        public bool OperationLights { get; set; } = false;
        private Enums.Direction _direction = Enums.Direction.None;

        private bool isUsedAsPassenger;
        private GameObject driverObj;
        private GameObject passengerObj;
        private float speed;
        private SpeedometerPanel speedometerPanel;
        private Coroutine speedometerCoroutine;
        /// <summary>
        /// The speed thresholds below are in km/h because they are compared with values converted
        /// from m/s.
        /// </summary>
        private const float MinCollisionTime = 0.5f;
        private const float MinStayCollisionTime = 0.5f;
        private const float MinCollisionAudioSpeed = 1f;
        private const float MinCollisionPointsSpeed = 9f;
        /// <summary>
        /// Center of mass as it was before lowering began, written back when the roll returns
        /// within the limit.
        /// </summary>
        private Vector3 centerOfMassPos;
        private Coroutine centerOfMassCoroutine;
        private Coroutine cameraBlendCoroutine;

        private LightsStage lightsStage;

        /// <summary>
        /// Seat flags written only when multiplayer is disabled; in multiplayer, seat state is not
        /// tracked by these two fields.
        /// </summary>
        private bool isDriverSitOccupiedSingleplayer;
        private bool isPassengerSitOccupiedSingleplayer;

        private Condition_SphereCast exitConditionDriver;
        private Condition_SphereCast exitConditionPassenger;

        /// <summary>
        /// OnChange names the handler by string, so renaming HandleNumberOfPlayersInsideChange must
        /// also update this attribute.
        /// </summary>
        [SyncVar(OnChange = "HandleNumberOfPlayersInsideChange")]
        public int numberOfPlayersInside;

        public SyncVar<int> syncVar___driverClientId;
        public SyncVar<int> syncVar___passengerClientId;
        public SyncVar<int> syncVar___numberOfPlayersInside;

        /// <summary>
        /// Assigns twelve serialized references in one call; every other serialized field, such as
        /// mirrors, cameras, doors and exit points, keeps the value set in the Inspector.
        /// </summary>
        public void EditorInitialize(Transform tabletTransform, Vector3 tabletRotation, GameObject tabletCamera, 
            DoEvent lightsToggleOn, DoEvent lightsToggleOff, DoEvent engineOn, DoEvent engineOff, GameObject[] lBlinkers, GameObject[] rBlinkers,
            DoEvent hazardLightsToggleOn, DoEvent hazardLightsToggleOff, VehicleAudio vehicleAudio)
        {
            this.tabletTransform = tabletTransform;
            this.tabletRotation = tabletRotation;
            this.tabletCamera = tabletCamera;
            this.lightsToggleOn = lightsToggleOn;
            this.lightsToggleOff = lightsToggleOff;
            this.engineOn = engineOn;
            this.engineOff = engineOff;
            this.lBlinkers = lBlinkers;
            this.rBlinkers = rBlinkers;
            this.hazardLightsToggleOn = hazardLightsToggleOn;
            this.hazardLightsToggleOff = hazardLightsToggleOff;
            this.vehicleAudio = vehicleAudio;
        }
        public VehicleAudio GetVehicleAudio() { return vehicleAudio; }
        public VehicleCamera GetCurrentVehicleCamera() { return currentVehicleCamera; }
        /// <summary>
        /// True when IsDriverSitOccupied reports the driver seat as taken, whoever sits there.
        /// </summary>
        public bool HasDriver()
        {
            return IsDriverSitOccupied;
        }
        /// <summary>
        /// Runs once: registers with the managers that OnDestroy later unregisters from, then wires
        /// the NWH controller.
        /// </summary>
        private void Start()
        {
            VehicleManager.GetInstance().AddVehicle(this);
            PhysicalObjectManager.GetInstance().AddVehicleObject(this);
            // Without an assigned parent the NWH controller keeps its own steering wheel
            // reference.
            if (steeringWheelParent != null)
            {
                vc.steering.steeringWheel = steeringWheelParent;
            }
            // Requires vehicleAudio to be assigned, or Start throws here before the freeze handler
            // is attached.
            vc.steering.OnSteeringWheelRotate += vehicleAudio.PlaySteeringWheelEvent;
            // Calls the internal variant directly, so every instance switches its animators off
            // locally without an RPC; on the server this also tells observers. The animators stay
            // off until the vehicle is unfrozen.
            ToggleAnimatorsInternal(false);
            vc.OnVehicleFreezingStateChanged += HandleFreezingStateChange;
        }
        /// <summary>
        /// Returns false when no Mirrors component is assigned, so callers can tell that nothing
        /// was switched.
        /// </summary>
        public bool TryToggleMirrors(bool state)
        {
            if (mirrors != null)
            {
                mirrors.enabled = state;
                return true;
            }
            else
            {
                return false;
            }
        }
        private void Update()
        {
            // Copies the raw speed in m/s every frame, unlike the km/h value used below.
            vc.Sync_Speed = vc.Speed;
            // Real time since startup is not scaled by Time.timeScale, so the collision cooldown
            // keeps running while the game is slowed.
            float currentTime = Time.realtimeSinceStartup;
            // For example, 5 m/s becomes 18 km/h, which clears the 1 km/h audio threshold.
            speed = NWH.Common.Utility.UnitConverter.Speed_msToKph(vc.Speed);
            // Scraping plays while at least one recorded collider is touching and the vehicle
            // either moves faster than 1 km/h or has wheel spin, so a stationary vehicle spinning
            // its wheels against a wall still scrapes.
            if (lastCollisionObjects.Count > 0 && (speed > MinCollisionAudioSpeed || vc.powertrain.HasWheelSpin))
            {
                lastCollisionTime = currentTime;
                // The sound material comes from the most recently recorded collider; a collider
                // without a physic material gives an empty name.
                string soundMaterial = lastCollisionObjects[lastCollisionObjects.Count - 1].sharedMaterial != null ? lastCollisionObjects[lastCollisionObjects.Count - 1].sharedMaterial.name : "";
                vehicleAudio.PlayCrashSlide(speed, soundMaterial);
            }
            else
            {
                vehicleAudio.StopCrashSlide();
            }
            // localEulerAngles.z lies in 0 to 360, so this catches roll in either direction: with
            // a limit of 30, z = 45 and z = 315 both start lowering, while z = 10 and z = 350 stop
            // it.
            if (transform.localEulerAngles.z > rotationZLimit && transform.localEulerAngles.z < (360f - rotationZLimit))
            {
                StartChangingCenterOfMass();
            }
            else
            {
                StopChangingCenterOfMass();
            }
        }
        public void OnDestroy()
        {
            VehicleManager.GetInstance().RemoveVehicle(this);
            PhysicalObjectManager.GetInstance().RemoveVehicleObject(this);
        }
        /// <summary>
        /// Converts the impact's relative speed to km/h; impacts below 1 km/h return early and are
        /// not even recorded for scraping.
        /// </summary>
        private void OnCollisionEnter(Collision collision)
        {
            float speed = NWH.Common.Utility.UnitConverter.Speed_msToKph(collision.relativeVelocity.magnitude);
            if (speed < MinCollisionAudioSpeed)
            {
                return;
            }
            string soundMaterial = collision.collider.sharedMaterial != null ? collision.collider.sharedMaterial.name : "";
            // The cooldown allows at most one impact sound and score event per 0.5 s; e.g. two
            // hits 0.3 s apart yield one sound, and the second collider is still recorded.
            if (Time.realtimeSinceStartup > lastCollisionTime + MinCollisionTime)
            {
                // Points need more than 9 km/h, that is 2.5 m/s of relative speed; a 36 km/h hit
                // scores one point, while a 5 km/h bump only makes a sound.
                if (speed > MinCollisionPointsSpeed)
                {
                    // A vehicle with a Truck component reports the cistern-truck action instead of
                    // the generic collision action; nothing is scored when no ScoreSystem instance
                    // exists.
                    if (Truck != null && ScoreSystem.Instance != null)
                    {
                        ScoreSystem.Instance.AddActionPointsToDefault(Enums.ScoreSystemAction.Vehicle_CisternTruckCollizion, 1);
                    }
                    else if (ScoreSystem.Instance != null)
                    {
                        ScoreSystem.Instance.AddActionPointsToDefault(Enums.ScoreSystemAction.Vehicle_Collizion, 1);
                    }
                }
                lastCollisionTime = Time.realtimeSinceStartup;
                vehicleAudio.PlayCrashAudioParameter(speed, soundMaterial);
            }
            // Recorded even during the cooldown, so Update's scraping audio knows about every
            // current contact.
            lastCollisionObjects.Add(collision.collider);
        }
        private void OnCollisionExit(Collision collision)
        {
            // Stops scraping as soon as the last recorded contact leaves, instead of waiting for
            // the next Update.
            lastCollisionObjects.Remove(collision.collider);
            if (lastCollisionObjects.Count == 0)
            {
                vehicleAudio.StopCrashSlide();
            }
        }
        private void HandleFreezingStateChange(bool frozen)
        {
            // Animators run only while the NWH controller reports the vehicle as unfrozen.
            ToggleAnimators(!frozen);
        }
        private void ToggleAnimators(bool state)
        {
            // Singleplayer and the server apply the change directly; a client asks the server,
            // which then applies it and broadcasts it.
            if (!LocalNetworkManager.GetInstance().MultiplayerEnabled || IsServer)
            {
                ToggleAnimatorsInternal(state);
            }
            else
            {
                ServerRpcToggleAnimatorsInternal(state);
            }
        }
        private void ToggleAnimatorsInternal(bool state)
        {
            // When no animator control is present, the method returns before broadcasting, so a
            // server without it also sends nothing to observers.
            if (animatorControl == null)
            {
                return;
            }
            animatorControl.ToggleAnimators(state);
            // Observers run this same method with IsServer false, so the broadcast does not loop
            // back.
            if (IsServer)
            {
                ObserverRpcToggleAnimators(state);
            }
        }
        /// <summary>
        /// RequireOwnership is false, so any client, not only the owner, can request the toggle.
        /// </summary>
        [ServerRpc(RequireOwnership = false)]
        private void ServerRpcToggleAnimatorsInternal(bool state)
        {
            ToggleAnimatorsInternal(state);
        }
        /// <summary>
        /// ExcludeServer keeps a host, which already applied the change, from running it twice.
        /// </summary>
        [ObserversRpc(ExcludeServer = true)]
        private void ObserverRpcToggleAnimators(bool state)
        {
            ToggleAnimatorsInternal(state);
        }

        /// <summary>
        /// The guard keeps a single coroutine running and saves the original center only once;
        /// saving again mid-lowering would capture an already lowered value that then gets
        /// restored.
        /// </summary>
        private void StartChangingCenterOfMass()
        {
            if(centerOfMassCoroutine != null)
                return;

            centerOfMassPos = rb.centerOfMass;
            centerOfMassCoroutine = StartCoroutine(CenterOfMassCoroutine());
        }
        private void StopChangingCenterOfMass()
        {
            // Restores the saved center before stopping, so the lowering never outlives the roll.
            if(centerOfMassCoroutine != null)
            {
                rb.centerOfMass = centerOfMassPos;
                StopCoroutine(centerOfMassCoroutine);
                centerOfMassCoroutine = null;
            }
        }

        /// <summary>
        /// Lowers the center of mass by centerOfMassChangingSpeed per frame, without a bound, until
        /// stopped; the rate follows frame rate, e.g. 0.01 at 60 fps gives 0.6 units per second.
        /// </summary>
        private IEnumerator CenterOfMassCoroutine()
        {
            while (true)
            {
                rb.centerOfMass += new Vector3(0, -centerOfMassChangingSpeed, 0);
                yield return null;
            }
        }
        /// <summary>
        /// Freezing caches the velocity before the body turns kinematic; resuming adds the cached
        /// velocity as an instant velocity change, which restores the earlier motion when the body
        /// starts from rest. Call with false before true, or a stale cached value is applied.
        /// </summary>
        public void ToggleVehicleMovement(bool state)
        {
            if (!state)
            {
                cachedVelocity = rb.velocity;
            }
            rb.isKinematic = !state;
            if (state)
            {
                rb.AddForce(cachedVelocity, ForceMode.VelocityChange);
            }
        }
        #region Multiplayer
        private void SyncSpeedServerRpc(float value)
        {
            SyncSpeedClientRpc(value);
        }
        private void SyncSpeedClientRpc(float value)
        {
            vc.Sync_Speed = value;
        }
        /// <summary>
        /// Below 0.05 m/s the vehicle counts as standing still.
        /// </summary>
        private bool VehicleStay => rb.velocity.magnitude < 0.05f;
        /// <summary>
        /// Input callback that ignores the context and only forwards the toggle.
        /// </summary>
        private void ToggleLights(InputAction.CallbackContext context)
        {
            ToggleLightsManuallyServerRpc();
        }
        private void ToggleLightsManuallyServerRpc()
        {
            ToggleLightsManuallyClientRpc();
        }
        #region EnterVehicle
        /// <summary>
        /// The seat is decided by isUsedAsPassenger, which picks the camera, the bindings and
        /// whether vehicle input stays active.
        /// </summary>
        public void EnterVehicle()
        {
            EnableVehicleCamera(CameraContainer.GetCamera(VehicleCameraContainer.Fn.f1, isUsedAsPassenger));
            FlagsManager.SetFlag(FlagName.PlayerInVehicle, true);
            Player.PlayerManager.GetInstance().SetCanInteract(false);
            // Matched by the unsubscribe in ExitVehicle; leaving one out would stack handlers on
            // every entry.
            Player.PlayerManager.GetInstance().GetPlayerInput().onControlsChanged += ControlsChanged;
            SetUsedByPlayerOnMap(true);
            UsingThirdPersonCam = false;
            speedometerPanel = UI.UIManager.Instance.GetSpeedometerPanel();
            InputManager inputManager = InputManager.GetInstance();
            // The control map is switched before any binding is added.
            inputManager.SwitchControlsMap("Vehicle Controls");
            inputManager.AddPerformed(Enums.Input.VehicleSwitchVehicleCamera, SwitchVehicleCamera);
            inputManager.AddPerformed(Enums.Input.VehicleCameraControl, ChooseVehicleCamera);
            inputManager.AddPerformed(Enums.Input.VehicleHeadphonesUsage, ToggleHeadphones);
            inputManager.AddPerformed(Enums.Input.VehicleToggleTablet, ToggleTablet);
            inputManager.AddPerformed(Enums.Input.VehicleRing, RingAction);
            // Only the driver seat gets horn, lights, lifts, doors, blinkers, wipers and engine
            // bindings; stairs and catering bindings are added only when those components exist.
            if (!isUsedAsPassenger)
            {
                inputManager.AddPerformed(Enums.Input.VehicleBeep, PlayRpc);
                inputManager.AddCanceled(Enums.Input.VehicleBeep, StopRpc);
                inputManager.AddPerformed(Enums.Input.VehicleHints, RemindHints);
                inputManager.AddPerformed(Enums.Input.VehicleToggleLights, ToggleLights);
                inputManager.AddPerformed(Enums.Input.VehicleRiseUpConveyorBelt, ToggleConveyorRiseUp);
                inputManager.AddPerformed(Enums.Input.VehicleRiseDownConveyorBelt, ToggleConveyorRiseDown);
                if (StairsCar != null)
                {
                    inputManager.AddPerformed(Enums.Input.VehicleRiseUpStairs, RiseUpStairs);
                    inputManager.AddPerformed(Enums.Input.VehicleRiseDownStairs, RiseDownStairs);
                    inputManager.AddPerformed(Enums.Input.VehicleTryConnectStairsToPlane, ToggleStairsConnectionToPlane);
                }
                if (CateringCar != null)
                {
                    inputManager.AddPerformed(Enums.Input.VehicleRiseUpCatering, ToggleCateringRiseUp);
                    inputManager.AddPerformed(Enums.Input.VehicleRiseDownCatering, ToggleCateringRiseDown);
                    inputManager.AddPerformed(Enums.Input.VehicleTryConnectCateringToPlane, ToggleCateringConnectionToPlane);
                }
                inputManager.AddPerformed(Enums.Input.VehicleToggleStopPipes, ToggleVehicleStopPipes);
                inputManager.AddPerformed(Enums.Input.VehicleToggleConveyorBelt, ToggleConveyorBelt);
                inputManager.AddPerformed(Enums.Input.VehicleToggleConveyorBeltDirection, ToggleConveyorBeltDirection);
                inputManager.AddPerformed(Enums.Input.VehicleToggleFollowMeLights, ToggleFollowMeLights);
                inputManager.AddPerformed(Enums.Input.VehicleToggleFollowMeStopLights, ToggleFollowMeStopLights);
                inputManager.AddPerformed(Enums.Input.VehicleToggleOperationights, ToggleOperationLights);
                inputManager.AddPerformed(Enums.Input.VehicleLeftBlinker, ToggleLeftBlinkers);
                inputManager.AddPerformed(Enums.Input.VehicleRightBlinker, ToggleRightBlinkers);
                inputManager.AddPerformed(Enums.Input.VehicleToggleWipers, ToggleWipers);
                inputManager.AddPerformed(Enums.Input.VehicleLeftBusDoors, ToggleShuttleBusLeftDoors);
                inputManager.AddPerformed(Enums.Input.VehicleRightBusDoors, ToggleShuttleBusRightDoors);
                inputManager.AddPerformed(Enums.Input.VehicleToggleBusDoor_1, ToggleShuttleDoor1);
                inputManager.AddPerformed(Enums.Input.VehicleToggleBusDoor_2, ToggleShuttleDoor2);
                inputManager.AddPerformed(Enums.Input.VehicleToggleBusDoor_3, ToggleShuttleDoor3);
                inputManager.AddPerformed(Enums.Input.VehicleToggleBusDoor_4, ToggleShuttleDoor4);
                inputManager.AddPerformed(Enums.Input.VehicleToggleBusDoor_5, ToggleShuttleDoor5);
                inputManager.AddPerformed(Enums.Input.VehicleToggleBusDoor_6, ToggleShuttleDoor6);
                inputManager.AddPerformed(Enums.Input.VehicleEngineStartStop, ToggleEngine);
                interaction.SetVehicleController();
            }
            else
            {
                // Disabling NWH input keeps a passenger's keys from driving the vehicle;
                // ExitVehicle turns it back on.
                vc.input.SetInputActive(false);
                Player.PlayerManager.GetInstance().SetPassengerCurrentVehicleController(this);
            }
            Player.PlayerManager.GetInstance().SetCrosshairAlpha(0f);
            UpdeteMouseInversionMode(Player.PlayerManager.GetInstance().GetMoyseInversion());
            // Applies the configured FOV to the same seat camera enabled at the start of this
            // method.
            CameraContainer.GetCamera(VehicleCameraContainer.Fn.f1, isUsedAsPassenger).SetFOV(Graphics.Common.GraphicsData.GraphicsSettings.fov);
            // In singleplayer the seat, driver state and audio are set here; in multiplayer they
            // are not set in this method.
            if (!LocalNetworkManager.GetInstance().MultiplayerEnabled)
            {
                if (isUsedAsPassenger) { isPassengerSitOccupiedSingleplayer = true; }
                else
                {
                    isDriverSitOccupiedSingleplayer = true;
                    vc.SetHasDriver(true);
                }
                ToggleAudio(true);
                PlayVehicleEnterExitAudio(true);
            }
            // Every entry starts out of reverse and with position unfrozen; lights then follow the
            // current engine state, and the multiplayer part runs last.
            vc.SetReverseMode(false);
            NWH_Addon.UnfreezeVehicle(NWH.VehiclePhysics2.VehicleController.VehicleFreezingType.Position);
            ToggleLights(EngineState);
            EnterVehicleMultiplayer();
        }
        #endregion
        /// <summary>
        /// Switches both audio objects together; this method calls it only in singleplayer.
        /// </summary>
        private void ToggleAudio(bool enable)
        {
            vehicleAudio.gameObject.SetActive(enable);
            continuesVehicleAudio.gameObject.SetActive(enable);
        }
        /// <summary>
        /// Checks the sphere cast of the seat currently in use; a missing condition counts as free
        /// to exit, and a failed check shows its popup text for 1.5 s.
        /// </summary>
        public bool ExitCondition()
        {
            Condition_SphereCast condition = isUsedAsPassenger ? exitConditionPassenger : exitConditionDriver; 
            if (condition != null && !condition.Check())
            {
                if (!string.IsNullOrEmpty(condition.OnFalsePopupText))
                {
                    UI.InteractionPopupsManager.Instance.ShowPopup(condition.OnFalsePopupText, 1.5f);
                }
                return false;
            }
            return true;
        }
        /// <summary>
        /// Same as ExitCondition but fixed to the driver seat and logging when the component is
        /// missing, while still allowing the exit.
        /// </summary>
        public bool ExitConditionDriver()
        {
            Condition_SphereCast condition = exitConditionDriver;
            bool ret = true;
            if (condition == null)
            {
                Debug.Log("Missing Condition_SphereCast component");
                return ret;
            }
            ret = condition.Check();
            if (!ret && !string.IsNullOrEmpty(condition.OnFalsePopupText))
            {
                UI.InteractionPopupsManager.Instance.ShowPopup(condition.OnFalsePopupText, 1.5f);
            }
            return ret;
        }
        /// <summary>
        /// Passenger-seat counterpart of ExitConditionDriver, with the same logging and the same
        /// 1.5 s popup on failure.
        /// </summary>
        public bool ExitConditionPassenger()
        {
            Condition_SphereCast condition = exitConditionPassenger;
            bool ret = true;
            if (condition == null)
            {
                Debug.Log("Missing Condition_SphereCast component");
                return ret;
            }
            ret = condition.Check();
            if (!ret && !string.IsNullOrEmpty(condition.OnFalsePopupText))
            {
                UI.InteractionPopupsManager.Instance.ShowPopup(condition.OnFalsePopupText, 1.5f);
            }
            return ret;

        }
        #region ExitVehicle
        /// <summary>
        /// Undoes EnterVehicle: the camera is disabled and the player is teleported out before
        /// input, interaction and the singleplayer seat state are cleared.
        /// </summary>
        public void ExitVehicle()
        {
            DisableCurrentVehicleCamera();
            ManagePlayerTeleportingOut();
            SetUsedByPlayerOnMap(false);
            FlagsManager.SetFlag(FlagName.PlayerInVehicle, false);
            Player.PlayerManager.GetInstance().SetCanInteract(true);
            Player.PlayerManager.GetInstance().GetPlayerInput().onControlsChanged -= ControlsChanged;
            UsingThirdPersonCam = false;
            RemoveInput();
            if (!isUsedAsPassenger)
            {
                interaction.RemoveVehicleController();
            }
            else
            {
                // Reverses the passenger's input block from EnterVehicle, so the NWH controller
                // reads input again.
                vc.input.SetInputActive(true);
                Player.PlayerManager.GetInstance().RemovePassengerVehicleController();
            }
            // Clears any lift motion left running and turns the lights off before the vehicle is
            // left.
            risingUpConveyor = false;
            risingDownConveyor = false;
            risingUpCatering = false;
            risingDownCatering = false;
            ToggleLights(false);
            Player.PlayerManager.GetInstance().SetCrosshairAlpha(1f);
            Player.PlayerManager.GetInstance().UpdatePlayerCameraFOV();
            if (!LocalNetworkManager.GetInstance().MultiplayerEnabled)
            {
                if (isUsedAsPassenger) { isPassengerSitOccupiedSingleplayer = false; }
                else
                {
                    isDriverSitOccupiedSingleplayer = false;
                    vc.SetHasDriver(false);
                }
                PlayVehicleEnterExitAudio(false);
                ToggleAudio(false);
            }
            // Freezes position, so a vehicle left unattended stays in place until the next entry
            // unfreezes it.
            NWH_Addon.FreezeVehicle(NWH.VehiclePhysics2.VehicleController.VehicleFreezingType.Position);
            ExitVehicleMultiplayer();
            // When the vehicle leaves while a towbar is connected to a plane, the scenario system
            // receives the Pushback_LeavingVehicle stage for that plane.
            Towbar connectedTowbar = TryGetConnectedTowbar();
            if (connectedTowbar != null && connectedTowbar.IsConnectedToPlane())
            {
                JalroRen.Scenarios.ScenarioSystem.GetInstance().SendEvent(connectedTowbar.GetPlane(), Enums.OperationStage.Pushback_LeavingVehicle, null);
            }
            ToggleSpeedometer(false);
            // The Follow Me distance panel is force-closed only on vehicles that have that
            // component.
            if (FollowMeVehicle != null)
            {
                FollowMeVehicle.ClosePlaneDistancePanelForce();
            }
        }

        #endregion
        #endregion
    }
}
