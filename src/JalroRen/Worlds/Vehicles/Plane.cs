using System;
using System.Collections;
using System.Collections.Generic;
using FishNet;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using JalroRen;
using JalroRen.Graphics;
using JalroRen.PathsTool;
using JalroRen.Player;
using JalroRen.Ropes;
using JalroRen.Scenarios;
using JalroRen.UI;
using JalroRen.Vehicles;
using NWH.VehiclePhysics2.Modules.Trailer;
using UnityEngine;
using UnityEngine.InputSystem;
using PlaneEngineState = Enums.PlaneEngineState;
using PathsTool = JalroRen.PathsTool;

/// <summary>
/// Implements IVehicle, IMoving and IAnimationReceiver. Animation clips on the plane call
/// ReceiveAnimationEvent to lock and unlock interactions, and ringArea lets the radial UI open
/// plane menus once Initialize has added their actions.
/// </summary>
public class Plane : NetworkBehaviour, IVehicle, IMoving, IAnimationReceiver
{
    /// <summary>
    /// Scales how strongly nose-up pitch cuts landing speed in SetLandingRotationClientRpc. At a
    /// pitch of 353 degrees the factor is |353 - 360| / 7 = 1, so with 0.85 the speed multiplier
    /// becomes 1 - 0.85 = 0.15.
    /// </summary>
    [SerializeField, Tooltip("0-1 1 means it almost wont be falling down")]
    private float fallingSpeedMulti = 0.85f;
    /// <summary>
    /// Seconds RotationCorroutine spends levelling verticalRotator back to zero after touchdown.
    /// </summary>
    [SerializeField] private float timeToAlignRotationLanding = 1.5f;
    /// <summary>
    /// Seconds the Departure branch of SetPlaneEngineState waits after switching the engines,
    /// before it reports success and runs the completion callback.
    /// </summary>
    [SerializeField] private float departureStartingTime = 19;
    /// <summary>
    /// Delay that the APU ring menu hands to StopAPU. Inside StopAPU, the parameter with the same
    /// name hides this field.
    /// </summary>
    [SerializeField] private float APUDeactivationDelayTime = 40f;
    [field: SerializeField] public int LoadingCateringTime { get; private set; } = 120;
    [field: SerializeField] public float SpeedModDuringTurnsInMarshall { get; private set; } = 0.33f;
    [field: SerializeField] public float WheelRotationDuringTurnsInMarshall { get; private set; } = 30;
    
    /// <summary>
    /// Deceleration per second used by SlowDown, which never lets speed fall below 0.1.
    /// </summary>
    [SerializeField] private float brakesWithSInMarshall = 5f;
    /// <summary>
    /// Acceleration per second toward maxSpeed in OutOfPathSpeedCalculation; with 5 and 0.02 s
    /// frames, speed rises by 0.1 per frame.
    /// </summary>
    [SerializeField] private float accelerationInMarshall = 5f;
    /// <summary>
    /// Deceleration per second in OutOfPathSpeedCalculation whenever movement is blocked or speed
    /// is not below maxSpeed; speed is clamped at 0.
    /// </summary>
    [SerializeField] private float brakesInMarshall = 3f;
    [field: SerializeField] public float TimeToMaxTurnSpeed { get; private set; } = 1;
    [field: SerializeField] public float TimeToMaxWheelRotation { get; private set; } = 1;
    [field: SerializeField] public float MaxSpeedInMarshall { get; private set; } = 1.5f;
    [field: SerializeField] public float MarshallLoosingRotationSpeed { get; private set; } = 1f;
    /// <summary>
    /// Exposed through GetMarshallWaitingTime for the marshalling flow.
    /// </summary>
    [SerializeField] private float MarshallWaitingTime = 30f;

    [SerializeField] private VehicleMovement vehicleMovement;
    [Header("Designer stuff")]
    [SerializeField] private PlaneData planeData;
    /// <summary>
    /// Yaw rate in degrees per second that MoveRotation applies at full wheel deflection; smaller
    /// deflections scale it down linearly.
    /// </summary>
    [SerializeField] private float rotationSpeedInMarshall;

    [Space(10)]
    [SerializeField] protected PlaneAudio planeAudio;
    [SerializeField] private Animator APUAnimator;
    [SerializeField] private AnimationCurve rotationDuringLanding;
    [SerializeField] private AnimationCurve rotationDuringDeparture;
    /// <summary>
    /// Pitch pivot of the fuselage. Landing, departure and RotationCorroutine rotate only this
    /// transform, never the moving root.
    /// </summary>
    [SerializeField] private Transform verticalRotator;
    [SerializeField] private Animator animator;
    [SerializeField] private Transform forwardMarker;
    [SerializeField] private CheckArea followMeCheckArea;
    [SerializeField] private PlaneSkinGraphics skinGraphics;
    [SerializeField] private PlaneEngine[] engines;
    /// <summary>
    /// Speed at or below which StopThrustReverse fires the EngineClose trigger and unsubscribes
    /// itself.
    /// </summary>
    [SerializeField] private float groundedSpeed;
    [Space]
    [Header("Others:")]
    [SerializeField] private Cargo[] cargos;
    [Space]
    [Header("JetWay:")]
    [SerializeField] private CheckArea jetWayConnectionArea;
    [SerializeField] private PlaneTanker[] wingsTankers;
    [SerializeField] private PlaneTanker centralTanker;
    [SerializeField] private CheckArea stairsConnectionArea;
    [SerializeField] private List<PassengerAudioArea> passengerAudioAreas;
    [SerializeField] private CheckArea cateringConnectionArea;
    [SerializeField] private Transform[] cateringCasePathMovementPoints;
    [SerializeField] private BollardPlace[] allBollardPlaces;
    [SerializeField] private Chock[] chocks;
    [SerializeField] private ToggleInteraction gpuPanelInteraction;
    [SerializeField] private ToggleInteraction gpuPanelCableInteraction;
    [SerializeField] protected ToggleInteraction fuelPanelInteraction;
    [SerializeField] protected ToggleInteraction connectFuelInteraction;
    [SerializeField] private ToggleInteraction groundingInteraction;
    [SerializeField] protected ToggleInteraction bypassPinInteraction;
    [SerializeField] protected SingleInteraction usePanelInteraction;
    [SerializeField] private PlaceItemInteraction frontChocks;
    [SerializeField] private PlaceItemInteraction leftChocks;
    [SerializeField] private PlaceItemInteraction RightChocks;
    [SerializeField] private AnimationClip gpuPanelCloseAnimation;
    [SerializeField] private AnimationClip gpuPanelOpenAnimation;
    [SerializeField] protected AnimationClip fuelPanelOpenAnimation;
    [SerializeField] protected AnimationClip fuelPanelCloseAnimation;
    [SerializeField] private Animation gpuPanelAnimation;
    [SerializeField] protected Animation fuelPanelAnimation;
    [SerializeField] private Transform fuelRopePistol;
    [SerializeField] private Transform groundingRopePoint;
    [SerializeField] private GameObject fuelPanelGO;
    [SerializeField] private CheckObject ringArea;
    [SerializeField] private CheckArea towbarConnect;
    [SerializeField] private CheckArea passengerDespawnArea;
    [SerializeField] private CheckArea vehicleFreeArea;
    [SerializeField] private TutorialInteractions tutorialInteractions;
    [SerializeField] private SingleInteraction rightChock;
    [SerializeField] private SingleInteraction leftChock;
    [SerializeField] private SingleInteraction frontChock;
    [SerializeField] private Transform passengerSpawnPoint;
    [SerializeField] private Transform passengerDespawnPoint;
    [SerializeField] private Walkaround walkaround;
    [SerializeField] private List<PlaneDoor> planeDoors;
    [SerializeField] public GameObject pushbackPhysicsPrefab;
    [SerializeField] private Collider[] collidersToDisableDuringPushback;
    [SerializeField] private Transform planeMesh;
    [SerializeField] private Vector3 pushbackOffset;
    [SerializeField] private Vector3 pushbackRotationOffset;
    [SerializeField] private List<PushbackPlace> pushbackPlaces;
    [SerializeField] private Transform bypassPin;
    [SerializeField] private Transform gpuFlapHandle;
    [SerializeField] private Transform gpuLeftHandFlapHandle;
    [SerializeField] private CheckArea topCheckArea;
    
    [field: SerializeField] public PlaneLightingController LightingController { get; private set; }
    [field: SerializeField] 
    public CisternParkArea CisternParkArea { get; private set; }
    [field: SerializeField] public Grounding FuelGrounding { get; private set; }
    [field: SerializeField] public GameObject ConnectFuelPistolTrigger { get; private set; }
    [field: SerializeField] public PlaneFuelPanel PlaneFuelPanel { get; private set; }
    [field: SerializeField] public AudioInstance FuelingAmbient { get; private set; }
    [field: SerializeField] public ObservableValue<bool> GPUConnected { get; private set; } = new ObservableValue<bool>(false);
    [field: SerializeField] public Transform StairsIdealConnectionPoint { get; private set; }

    [field: SerializeField, Header("Catering:"), Space]
    public Transform CateringIdealConnectionPoint { get; private set; }
    [field: SerializeField] public Transform BollardsParent { get; private set; }
    [field: SerializeField] public GameObject[] placeChocksInteractionTrigger { get; private set; }

    [Header("Characters: ")]
    [SerializeField] private CharacterSkinData pilotSkinData;
    [SerializeField] private Transform[] pilotSpawnPoints;
    
    [Header("Effects: ")]
    [SerializeField] private GameObject APUHeatFX;
    [field: SerializeField] public Lamp GPURunningLamp{ get; private set; }
    
    [SerializeField] protected LightInstance fuelPanelLight;
    [field: SerializeField] public Transform GPUConnectPoint { get; private set; }
    
    /// <summary>
    /// Current engine state. Start and Stop hold only while turbines spin up or down, then settle
    /// to Neutral or Idle; later Start, Stop and Departure requests check those settled states.
    /// </summary>
    private PlaneEngineState planeEngineState;

    private BoxCast[] forwardBoxCasts;
    private BoxCast[] backwardBoxCasts;
    /// <summary>
    /// Created in Initialize, so every marshalling call that forwards to it needs Initialize to
    /// have run first.
    /// </summary>
    private MarshallController marshallController;
    
    public JalroRen.PathsTool.Point CurrentPoint { get; set; }

    /// <summary>
    /// Backed by vehicleMovement, so reads and writes here and inside the movement component see
    /// the same point.
    /// </summary>
    public JalroRen.PathsTool.Point LastNonVirtualPoint
    {
        get => vehicleMovement.LastNonVirtualPoint;
        set => vehicleMovement.LastNonVirtualPoint = value;
    }
    
    public StairsCar ConnectedStairs { get; set; }
    
    /// <summary>
    /// Per-frame hook invoked by Update while the game is unpaused. It starts as an empty delegate,
    /// so it can be invoked without a null check while subscribers come and go.
    /// </summary>
    public Action OnUpdate = delegate { };
    public Action onDestinationReach = delegate { };
    
    /// <summary>
    /// Bags spawned for this plane. SendEvent and the unload cheat remove entries, and
    /// DestroyAllLuggageBags destroys what remains.
    /// </summary>
    private List<LuggageBag> luggageBags = new List<LuggageBag>();
    /// <summary>
    /// GPU whose cable is plugged in. Null means no cable, which IsGPUConnected and
    /// IsCableConnected both report.
    /// </summary>
    private GPU connectedGPU = null;
    private bool canMove = true;
    /// <summary>
    /// Callback run after any chock is taken. While it is null the three take conditions return
    /// false, so chocks can be taken only after SetChockTaken.
    /// </summary>
    private Action chockTaken;
    /// <summary>
    /// Together with the two rope fields below, holds the ropes currently plugged into the plane.
    /// Each disconnect handler hands its rope back to a character and sets the field to null.
    /// </summary>
    private RopeBase GPURope;
    private FuelRope fuelRope;
    private GroundingRope groundingRope;
    private BoxCollider leftFrontDoorInteractionCollider;
    /// <summary>
    /// Compared with each bag's code in SendEvent to decide whether a bag belongs to this plane.
    /// </summary>
    private string planeCode;
    private string arrivalTime;
    
    public Animator Animator => animator;
    public BollardPlace[] AllBollardPlaces => allBollardPlaces;
    public Cargo[] Cargos => cargos;
    public PlaneAudio PlaneAudio => planeAudio;
    public Vector3 FrontWheelPos => vehicleMovement.GetFrontWheel().position;
    public ObservableValue<bool> DoorsOpen { get; private set; } = new ObservableValue<bool>(false);
    /// <summary>
    /// Chocks currently placed. PlaceChock notifies observers after adding, while
    /// SpawnChocksClientRpc and DespawnChocksClientRpc change the list without a notify call.
    /// </summary>
    public ObservableValue<List<Chock>> PlacedChocks { get; private set; } = new ObservableValue<List<Chock>>(new List<Chock>());
    public ObservableValue<List<BollardPlace>> PlacedBollards { get; private set; } = new ObservableValue<List<BollardPlace>>(new List<BollardPlace>());
    public ObservableValue<CateringCar> ConnectedCateringCar { get; private set; } = new ObservableValue<CateringCar>(null);
    public ObservableValue<float> Fuel { get; private set; } = new ObservableValue<float>(0);
    public ObservableValue<bool> StairsConnected { get; private set; } = new ObservableValue<bool>(false);
    public bool IsCableConnected => connectedGPU != null;
    
    public event Action<Plane> OnFuelPanelClosing;
    
    /// <summary>
    /// Mask with bits 0 and 15 set, selecting those two physics layers.
    /// </summary>
    private static readonly LayerMask collisionLayer = new LayerMask { value = (1 << 0) | (1 << 15) };
    /// <summary>
    /// Animator parameter hashes are computed once, so triggers do not hash their names on every
    /// call.
    /// </summary>
    private static readonly int EngineCloseHash = Animator.StringToHash("EngineClose");
    private static readonly int FlasksHash = Animator.StringToHash("Flasks");
    private static readonly int OpenHash = Animator.StringToHash("Open");
    private static readonly int CloseHash = Animator.StringToHash("Close");
    private static readonly int Open4Hash = Animator.StringToHash("Open4");

    /// <summary>
    /// Front wheel world yaw saved by ResetWheelPosInLastFrame, normalised by
    /// StandardizeRotationAngle.
    /// </summary>
    private float targetFrontWheelRotation;
    /// <summary>
    /// Speed cap for OutOfPathSpeedCalculation, set only through OverrideMaxSpeed. While it is 0
    /// that method only brakes.
    /// </summary>
    private float maxSpeed;
    private float currentSpeed;
    /// <summary>
    /// Set to 180 or 0 by ToggleBackwardMove to mark reversed travel.
    /// </summary>
    private float additionalRotationDuringMovement;
    /// <summary>
    /// Seconds accumulated in AddFuel while fuel flows without FuelGrounding reporting a
    /// connection; it only increases here.
    /// </summary>
    private float fuelingWithOutGroundingTime;
    /// <summary>
    /// When true, OutOfPathSpeedCalculation brakes instead of accelerating.
    /// </summary>
    private bool inCollision;

    public Enums.Plane GetPlaneType()
    {
        return planeData.planeType;
    }

    /// <summary>
    /// True only when a cable is plugged in and that GPU reports output on it. APUTurnOffAction
    /// needs the same pair of checks before the APU may stop.
    /// </summary>
    public bool IsChargedByGPU() 
        => IsGPUConnected() && connectedGPU.HasOutputOnConnectedCable();
    
    public bool IsAPUEnabled() 
        => isAPUEnabled;

    public bool GetIsWhileFueling() => isWhileFueling;
    public float GetFuelingWithOutGroundingTime() => fuelingWithOutGroundingTime;
    public PlaneSkinGraphics GetPlaneSkinGraphics() => skinGraphics;
    public Cargo[] GetCargos() => cargos;
    public PlaneTanker[] GetWingTankers() => wingsTankers;
    public PlaneTanker GetCentralTanker() => centralTanker;

    public PlaceItemInteraction[] GetAllChocksInteractions()
        => new PlaceItemInteraction[] { frontChocks, leftChocks, RightChocks };

    public SingleInteraction[] GetAllChocksTakeInteractions()
        => new SingleInteraction[] { rightChock, leftChock, frontChock };

    /// <summary>
    /// Set through ReceiveAnimationEvent while the GPU or fuel flap animation plays, so the flap
    /// conditions refuse to toggle mid-animation.
    /// </summary>
    private bool isGpuPanelAnimationInProgress;
    protected bool isFuelPanelAnimationInProgress;
    /// <summary>
    /// Gate for FuelPanelCondition, set through ToggleFuelPanelInteraction. It is false until that
    /// call, so the fuel flap starts locked.
    /// </summary>
    protected bool canFuelPanelBeToggled;
    private bool isAPUEnabled;
    private bool canAPUBeTurnedOn;
    private bool canAPUBeTurnedOff;
    /// <summary>
    /// Lets StartHydraulicPump and StopHydraulicPump start or stop the pump audio only once per
    /// change.
    /// </summary>
    private bool isHydraulicPumpEnabled;
    /// <summary>
    /// Set by SetTankingUp. While true, the fuel hose and grounding conditions refuse and show the
    /// pump-must-be-disabled popup.
    /// </summary>
    private bool isTankingUp;
    private bool wheelB737;
    
    /// <summary>
    /// FishNet SyncVars, so the server's values reach clients. pushbackPumpIsMaxLevel caches the
    /// towbar pump result, and isUsePanelInUse marks that someone holds the fuel panel.
    /// </summary>
    [SyncVar] public bool pushbackPumpIsMaxLevel;
    [SyncVar] public bool isUsePanelInUse;

    /// <summary>
    /// True while a follow-me vehicle with a driver is inside followMeCheckArea; it gates
    /// FollowMeLightsAction and PassFollowMePathPoints.
    /// </summary>
    private bool followMeChasingEnabled;
    private FollowMeVehicle chasedFollowMe;
    
    private Action<Crossroad.FollowMeCrossroadPoints> onFollowMePathPointsPassed;
    private Action onFollowMeArrived;

    /// <summary>
    /// Pushback state filled by PreparePushbackMode and read every frame by FollowPushbackPhysics.
    /// </summary>
    private PlanePushbackPhysics planePushbackPhysics;
    private Rigidbody planePushbackRigidbody;
    private NetworkObject planePushbackPhysicsNetworkObject;
    private Towbar connectedTowbar;
    private Coroutine bollardOnTopCoroutine;
    private CheckObject topCheckAreaObj;
    
    /// <summary>
    /// Because &amp;&amp; binds before ||, the synced value is returned as-is when this peer is a
    /// non-owner in multiplayer or no towbar is attached. Otherwise it is refreshed from the
    /// towbar's pump, and the old value is kept if the towbar has no pump.
    /// </summary>
    public bool IsPushbackPumpMaxLevel
    {
        get
        {
            if (LocalNetworkManager.GetInstance().MultiplayerEnabled && !IsOwner ||
                connectedTowbar == null)
            {
                return pushbackPumpIsMaxLevel;
            }
            
            PushbackPomp pushbackPomp = connectedTowbar.GetPushbackPomp();
            if (pushbackPomp != null)
            {
                pushbackPumpIsMaxLevel = pushbackPomp.AchievedMaxLevel();
            }

            return pushbackPumpIsMaxLevel;
        }
    }

    /// <summary>
    /// Open means the flap's toggle interaction is in its active state.
    /// </summary>
    public bool IsGPUFlapOpened => gpuPanelInteraction.IsActive();
    public virtual bool IsFuelFlapOpened => PlaneFuelPanel.IsOpen.Value;
    public bool GetFuelRopeConnected() => fuelRope != null;

    public float GetDepartureEndOnY() => vehicleMovement.GetDepartureEndOnY();
    public Transform GetVerticalRotator() => verticalRotator;

    public void SetPlaneCode(string planeCode)
    {
        this.planeCode = planeCode;
    }

    public string GetPlaneCode() => planeCode;

    public void SetArrivalTime(string arrivalTime)
    {
        this.arrivalTime = arrivalTime;
    }

    public string GetArrivalTime() => arrivalTime;
    public TutorialInteractions GetTutorialInteractions() => tutorialInteractions;
    public Transform[] GetCateringCasePathMovementPoints() => cateringCasePathMovementPoints;

    /// <summary>
    /// Returns the world position of the matching connection area, or Vector3.zero for any other
    /// area type.
    /// </summary>
    public Vector3 GetConnectionPoint(Enums.AreaObject areaObject)
    {
        switch (areaObject)
        {
            case Enums.AreaObject.JetWayPlaneConnection:
                return jetWayConnectionArea.transform.position;
            case Enums.AreaObject.StairsPlaneConnection:
                return stairsConnectionArea.transform.position;
            case Enums.AreaObject.CateringPlaneConnection:
                return cateringConnectionArea.transform.position;
            default:
                return Vector3.zero;
        }
    }

    public void SetChockTaken(Action action)
    {
        chockTaken = action;
    }

    public void MarshallEnableStopping()
    {
        marshallController.EnableStopping();
    }

    public bool GetMarshallStopping() => marshallController.GetStopping();

    [ContextMenu("TestStartMove")]
    public void StartMove()
    {
        vehicleMovement.StartMove();
    }

    [ContextMenu("TestStopMove")]
    public void StopMove()
    {
        vehicleMovement.StopMove();
    }

    public void StartStoppingOnPoint()
    {
        vehicleMovement.StartStoppingOnPoint();
    }

    public void SetOnDestiantionReach(Action action)
    {
        vehicleMovement.SetOnDestinationReach(action);
    }

    public void SetWheelB737(bool wheelB737)
    {
        this.wheelB737 = wheelB737;
    }

    public bool GetWheelB737() => wheelB737;

    public void SetCurrentSpeed(float speed)
    {
        currentSpeed = speed;
    }

    public void SetTankingUp(bool isTankingUp)
    {
        this.isTankingUp = isTankingUp;
    }

    public void SetCanAPUBeTurnedOn(bool state)
    {
        canAPUBeTurnedOn = state;
    }

    public void SetCanAPUBeTurnedOff(bool state)
    {
        canAPUBeTurnedOff = state;
    }

    public void SetOnFollowMePathPointsPassed(Action<Crossroad.FollowMeCrossroadPoints> action)
    {
        onFollowMePathPointsPassed = action;
    }

    public void SetOnFollowMeArrived(Action action)
    {
        onFollowMeArrived = action;
    }

    public Transform GetMoving() => vehicleMovement.GetMoving();
    public float GetCurrentSpeed() => currentSpeed;
    public Transform GetFollowPoint() => vehicleMovement.GetFollowPoint();
    public Transform GetTowbarConnectPoint() => towbarConnect.transform;
    public Transform GetFrontWheel() => vehicleMovement.GetFrontWheel();
    public Transform GetBypassPinPoint() => bypassPin;
    public Transform GetFuelHosePoint() => connectFuelInteraction.transform;
    public float GetMarshallWaitingTime() => MarshallWaitingTime;
    public Transform GetGroundingInteractionTransform() => groundingInteraction.transform;
    public Transform GetPassengerSpawnPoint() => passengerSpawnPoint;
    public Transform GetPassengerDespawnPoint() => passengerDespawnPoint;
    public bool IsGPUConnected() => connectedGPU != null;
    public PlanePushbackPhysics GetPlanePushbackPhysics() => planePushbackPhysics;
    public ToggleInteraction GetGpuPanelInteraction() => gpuPanelInteraction;
    public ToggleInteraction GetBypassInteraction() => bypassPinInteraction;

    public void SetConnectedTowbar(Towbar connectedTowbar)
    {
        this.connectedTowbar = connectedTowbar;
    }

    public Towbar GetConnectedTowbar() => connectedTowbar;

    public void SetBollardPoints(BollardPlace[] bollardPlaces)
    {
        allBollardPlaces = bollardPlaces;
    }

    public void SetBackwardMovement(bool backwardMovement)
    {
        vehicleMovement.SetBackwardMovement(backwardMovement);
    }

    public PlaneEngineState GetPlaneEngineState() => planeEngineState;
    public float GetPlaneModelAcceleration() => vehicleMovement.GetPlaneModelAcceleration();

    public void SetPlaneModelAcceleration(float value)
    {
        vehicleMovement.SetPlaneModelAcceleration(value);
    }

    public Transform GetGPUFlapHandle() => gpuFlapHandle;
    public Transform GetGPULeftHandFlapHandle() => gpuLeftHandFlapHandle;

    /// <summary>
    /// Resolves an IK or interaction target. The Towbar cases dereference GetConnectedTowbar, so
    /// they need a towbar attached; an unlisted value throws ArgumentOutOfRangeException.
    /// </summary>
    public Transform GetTargetTransform(Enums.PushbackTargetTransform pushbackTargetTransform)
    {
        switch (pushbackTargetTransform)
        {
            case Enums.PushbackTargetTransform.None:
                return null;
            case Enums.PushbackTargetTransform.Towbar_PlaneSideHandleLeft:
                return GetConnectedTowbar().GetPlaneSideHandles().LIKPoint;
            case Enums.PushbackTargetTransform.Towbar_PlaneSideHandleRight:
                return GetConnectedTowbar().GetPlaneSideHandles().RIKPoint;
            case Enums.PushbackTargetTransform.Towbar_HandleGrip:
                return GetConnectedTowbar().GetPushbackPomp().GetHandleGrip();
            case Enums.PushbackTargetTransform.Plane_GpuFlapHandle:
                return GetGPUFlapHandle();
            case Enums.PushbackTargetTransform.Plane_GpuLeftHandFlapHandle:
                return GetGPULeftHandFlapHandle();
            case Enums.PushbackTargetTransform.Plane_BypassPinPoint:
                return GetBypassPinPoint();
            case Enums.PushbackTargetTransform.Plane_GpuPanelInteraction:
                return GetGpuPanelInteraction().transform;
            default:
                throw new ArgumentOutOfRangeException(nameof(pushbackTargetTransform), pushbackTargetTransform, null);
        }
    }

    /// <summary>
    /// Registers the plane with VehicleManager, makes it the owner of its UI ring area and gives
    /// each cargo a back reference. In multiplayer the NetworkObject is also flagged as networked
    /// here.
    /// </summary>
    private void Start()
    {
        VehicleManager.GetInstance().AddVehicle(this);
        
        ringArea.SetOwner(this);
        foreach (var t in cargos)
        {
            t.SetPlane(this);
        }

        if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
        {
            NetworkObject.SetIsNetworked(true);
        }
    }

    public void OnDestroy()
    {
        VehicleManager.GetInstance().RemoveVehicle(this);
    }

    /// <summary>
    /// vehicleMovement.Updater runs every frame even when paused, while OnUpdate subscribers run
    /// only when Time.timeScale is above zero.
    /// </summary>
    private void Update()
    {
        vehicleMovement.Updater();
        
        if (Time.timeScale > 0)
        {
            OnUpdate();
        }
    }

    private void OnDrawGizmos()
    {
        walkaround.OnDrawGizmos();
    }

    /// <summary>
    /// Server-only subscription to client connection changes; OnStopServer removes the same
    /// handler.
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

    /// <summary>
    /// When the client that owns this plane disconnects, the server removes its ownership.
    /// Disconnects of other clients, and all other connection states, are ignored.
    /// </summary>
    [Server]
    private void HandleRemoteClientConnectionState(
        FishNet.Connection.NetworkConnection connection, 
        FishNet.Transporting.RemoteConnectionStateArgs remoteConnectionStateArgs)
    {
        if (remoteConnectionStateArgs.ConnectionState is FishNet.Transporting.RemoteConnectionState.Stopped)
        {
            if (OwnerId != connection.ClientId)
            {
                return;
            }
            
            RemoveOwnership();
        }
    }

    /// <summary>
    /// Order matters. Tankers get capacities from planeData, marshallController is created, and
    /// each engine is initialized before SetEngineStateCoroutine touches the engines; movement
    /// points are set before vehicleMovement.Init. Neutral starts the hydraulic pump and the APU
    /// with no starting sound, Landing starts only the pump, and other states start neither.
    /// </summary>
    public virtual void Initialize(JalroRen.PathsTool.Point currentPoint, PlaneEngineState planeEngineState)
    {
        centralTanker?.SetStorageSize(planeData.centralTankerSize);
        foreach (var side in wingsTankers)
        {
            side.SetStorageSize(planeData.sideTankerSize);
        }

        marshallController = new MarshallController();
        
        //Engines setting
        for (int i = 0; i < engines.Length; i++)
        {
            // Engine i takes audio event i, so planeAudio must provide an event for every engine
            // index.
            engines[i].Initialize(this, planeAudio.GetEngineEvent(i));
        }

        // In multiplayer on a non-server peer this call does nothing, because forceClientCall is
        // false. On such peers the state can only arrive through
        // ObserverRpcSetEngineStateCoroutineInternal.
        SetEngineStateCoroutine(planeEngineState);

        if (planeEngineState == PlaneEngineState.Neutral)
        {
            StartHydraulicPump();
            StartAPU(true);
        }
        else if (planeEngineState == PlaneEngineState.Landing)
        {
            StartHydraulicPump();
        }

        CisternParkArea.Initialize(this);

        vehicleMovement.CurrentPoint = currentPoint;
        vehicleMovement.LastNonVirtualPoint = currentPoint;
        vehicleMovement.Init(this);
        //constrains setting
        var leftDoorFront = GetDoor(Enums.DoorPlace.LeftFront);
        // The front left door opens only while LeftFrontDoorCondition passes, which needs
        // connected stairs with hidden barriers.
        leftDoorFront?.SetCondition(LeftFrontDoorCondition);

        foreach (var doors in planeDoors)
        {
            doors.Init(this);
        }

        //interactions setting
        gpuPanelInteraction?.SetOpenAction(GpuPanelOpen);
        // Interactions are wired through ?. so a plane variant without one skips it. ringArea and
        // the check areas below are dereferenced directly and must be assigned.
        gpuPanelInteraction?.SetCloseAction(GpuPanelClose);
        gpuPanelInteraction?.SetCondition(GpuPanelCondition);

        gpuPanelCableInteraction?.SetOpenAction(GpuConnect);
        gpuPanelCableInteraction?.SetCloseAction(GpuDisconnect);
        gpuPanelCableInteraction?.SetCondition(GpuConnectCondition);

        fuelPanelInteraction?.SetOpenAction(FuelPanelOpen);
        fuelPanelInteraction?.SetCloseAction(FuelPanelClose);
        fuelPanelInteraction?.SetCondition(FuelPanelCondition);

        connectFuelInteraction?.SetOpenAction(ConnectFuelOpen);
        connectFuelInteraction?.SetCloseAction(ConnectFuelClose);
        connectFuelInteraction?.SetCondition(ConnectFuelCondition);

        bypassPinInteraction?.SetOpenAction(BypassPinOpen);
        bypassPinInteraction?.SetCloseAction(BypassPinClose);
        bypassPinInteraction?.SetCondition(BypassPinCondition);

        usePanelInteraction?.SetAction(UsePanelOpen);
        usePanelInteraction?.SetCondition(UsePanelCondition);

        frontChocks?.SetAction(PlaceChock);
        leftChocks?.SetAction(PlaceChock);
        RightChocks?.SetAction(PlaceChock);

        groundingInteraction?.SetOpenAction(GroundingOpen);
        groundingInteraction?.SetCloseAction(GroundingClose);
        groundingInteraction?.SetCondition(GroundingCondition);
        
        //UI
        ringArea.AddAction(Enums.UIRingActionFolder.APU, APURingAction);
        // Each ring folder opens a sub-ring built by the matching RingAction method.
        ringArea.AddAction(Enums.UIRingActionFolder.Walkaround, WalkaroundRingAction);
        ringArea.AddAction(Enums.UIRingActionFolder.Fuel, FuelRingAction);
        ringArea.AddAction(Enums.UIRingActionFolder.Engine, EngineRingAction);

        //CheckAreas
        stairsConnectionArea.SetAddedAction(SetPlaneInRangeOfStairs);
        // Range handlers only link or unlink the vehicle that owns the entering object; they do
        // not connect anything themselves.
        stairsConnectionArea.SetRemovedAction(UnsetPlaneInRangeOfStairs);

        cateringConnectionArea.SetAddedAction(SetPlaneInRangeOfCatering);
        cateringConnectionArea.SetRemovedAction(UnsetPlaneInRangeOfCatering);

        jetWayConnectionArea.SetAddedAction(SetPlaneInRangeOfJetWay);
        jetWayConnectionArea.SetRemovedAction(UnsetPlaneInRangeOfJetWay);

        // followMeCheckArea calls HandleFollowMeRemoved only once every object has left, and
        // admits only objects that pass FollowMeAddCheckAreaCondition.
        followMeCheckArea.SetAddedAction(HandleFollowMeAdded);
        followMeCheckArea.SetAllRemovedAction(HandleFollowMeRemoved);
        followMeCheckArea.SetAddedCondition(FollowMeAddCheckAreaCondition);        
        
        topCheckArea.SetAddedAction(BollardOnTopAdded);
        topCheckArea.SetAddedCondition(TopCheckAreaConditon);

        //chock interactions
        rightChock?.SetAction(RightChockTake);
        rightChock?.SetCondition(RightChokeTakeCondition);

        leftChock?.SetAction(LeftChockTake);
        leftChock?.SetCondition(LeftChokeTakeCondition);

        frontChock?.SetAction(FrontChockTake);
        frontChock?.SetCondition(FrontChokeTakeCondition);

        //towbar connect 
        towbarConnect.SetAddedAction(TowbarConnectAdded);
        towbarConnect.SetRemovedAction(TowbarConnectRemove);
        // TowbarConnectCondition decides which towbars enter the area and reach
        // TowbarConnectAdded.
        towbarConnect.SetAddedCondition(TowbarConnectCondition);


        passengerDespawnArea.SetAddedAction(PassengerDespawnAreaAdded);

        walkaround?.Initialize(this);
        
        // Cargo doors start openable, and the achievement check areas start only for achievements
        // still locked.
        EnableCargoDoors(true);
        UpdateAchievements();
    }

    public void InitialiseMarshallController()
    {
        marshallController.InitialiseMarshallController(this);
    }

    public void StopMarshall()
    {
        marshallController.ToggleStop();
    }
    
    public void SetNewDestination(List<PathElement> path,
        bool slowdownBeforeDestination, Action onDestionationReach)
    {
        vehicleMovement.SetNewDestination(path, slowdownBeforeDestination, onDestionationReach);
    }

    public void RotateWheelsAngle(float angle)
    {
        vehicleMovement.RotateWheelsAngle(angle);
    }

    /// <summary>
    /// Sets the front wheel yaw relative to its parent, replacing any earlier local rotation.
    /// </summary>
    private void SetFrontWheelLocalRotationClientRpc(float angle)
    {
        vehicleMovement.GetFrontWheel().localRotation = Quaternion.Euler(0, angle, 0);
    }

    public void SetGroundingIterationActive(bool active)
    {
        groundingInteraction.gameObject.SetActive(active);
    }

    /// <summary>
    /// Applies the angle locally through SetFrontWheelLocalRotationClientRpc.
    /// </summary>
    public void SetFrontWheelLocalRotationServerRpc(float angle)
    {
        SetFrontWheelLocalRotationClientRpc(angle);
    }

    /// <summary>
    /// RotateTowards with Time.deltaTime as the step limits the wheel to 1 degree per second, so a
    /// 30-degree change takes 30 seconds.
    /// </summary>
    public void RotateMarshallWheelInTime(float angle)
    {
        vehicleMovement.GetFrontWheel().localRotation = Quaternion.RotateTowards((vehicleMovement.GetFrontWheel().localRotation), 
            Quaternion.Euler(0, angle, 0), Time.deltaTime);
    }

    public void ToggleBackwardMove(bool state)
    {
        additionalRotationDuringMovement = state ? 180 : 0;
    }

    /// <summary>
    /// Advances currentSpeed for marshalling outside a path. When movement is allowed and speed is
    /// below maxSpeed it accelerates and clamps at maxSpeed; otherwise it brakes and clamps at 0.
    /// Example: maxSpeed 1.5, acceleration 5 and 0.1 s frames give 0.5, 1.0, then 1.5 after
    /// clamping.
    /// </summary>
    public void OutOfPathSpeedCalculation(bool hasInput)
    {
        if (canMove && !inCollision)
        {
            if (currentSpeed < maxSpeed)
            {
                currentSpeed += accelerationInMarshall * Time.deltaTime;

                if (currentSpeed > (maxSpeed))
                {
                    currentSpeed = maxSpeed;
                }
            }
            else
            {
                currentSpeed -= brakesInMarshall * Time.deltaTime;
                if (currentSpeed < 0)
                {
                    currentSpeed = 0;
                }
            }
        }
        else
        {
            currentSpeed -= brakesInMarshall * Time.deltaTime;
            if (currentSpeed < 0)
            {
                currentSpeed = 0;
            }
        }
    }

    public void OverrideMaxSpeed(float value)
    {
        maxSpeed = value;
    }

    /// <summary>
    /// Runs from OnUpdate during landing and removes itself when done. While the moving root is
    /// above y = 0, the pitch comes from rotationDuringLanding evaluated at the current height;
    /// Lerp with Time.timeScale as t snaps straight to it at normal speed. Euler X reads nose-up as
    /// values just below 360. Between 350 and 356.5 the landing speed multiplier shrinks: at 353,
    /// |353 - 360| / 7 = 1, so the multiplier is 1 - fallingSpeedMulti.
    /// </summary>
    public void SetLandingRotationClientRpc()
    {
        if (!vehicleMovement.GetWarpSpeed())
        {
            if (vehicleMovement.GetMoving().position.y > 0)
            {
                float fallingVerticalEulerAngles =
                    rotationDuringLanding.Evaluate(vehicleMovement.GetMoving().position.y);
                verticalRotator.localEulerAngles = Vector3.Lerp(verticalRotator.localEulerAngles,
                    new Vector3(fallingVerticalEulerAngles, 0, 0), Time.timeScale);
                if (verticalRotator.localRotation.eulerAngles.x < 356.5f)
                {
                    if (verticalRotator.localRotation.eulerAngles.x > 350f)
                    {
                        vehicleMovement.SetLandingSpeedMulti(1 -
                                                 (Math.Abs((verticalRotator.localEulerAngles.x - 360) / 7) *
                                                  fallingSpeedMulti));
                    }
                }
            }
            else
            {
                // Touchdown: full landing speed is restored, this handler leaves OnUpdate, the
                // engines switch to Neutral and the pitch eases back to level.
                vehicleMovement.SetLandingSpeedMulti(1);
                OnUpdate -= SetLandingRotationClientRpc;
                SetEngineStateCoroutine(PlaneEngineState.Neutral);
                StartCoroutine(RotationCorroutine(Vector3.zero, timeToAlignRotationLanding));
            }
        }
        else
        { 
            // At warp speed the pitch is zeroed at once and the plane goes Neutral without easing.
            verticalRotator.localEulerAngles = new Vector3(0, 0, 0);
            SetEngineStateCoroutine(PlaneEngineState.Neutral);
            OnUpdate -= SetLandingRotationClientRpc;
        }
    }

    /// <summary>
    /// Interpolates verticalRotator from its current local rotation to targetRotation over
    /// timeForRotation seconds; with 1.5 seconds it is halfway after 0.75. Warp speed ends the loop
    /// early, but the final rotation is always set exactly and action runs afterwards.
    /// </summary>
    public IEnumerator RotationCorroutine(Vector3 targetRotation, float timeForRotation, Action action = null)
    {
        float deltaTime = 0;
        Quaternion startingPoint = verticalRotator.localRotation;
        while (deltaTime < timeForRotation && !vehicleMovement.GetWarpSpeed())
        {
            deltaTime += Time.deltaTime;
            verticalRotator.localRotation =
                Quaternion.Lerp(startingPoint, Quaternion.Euler(targetRotation), deltaTime / timeForRotation);
            yield return null;
        }

        verticalRotator.localRotation = Quaternion.Euler(targetRotation);
        action?.Invoke();
    }

    private void SetDepartureRotationClientRpc()
    {
    }
    
    /// <summary>
    /// Subscribes the departure rotation handler and requests Departure. That request needs the
    /// engines in Neutral, and if it is refused invokeOnCompletion never runs.
    /// </summary>
    public void StartDeparture(System.Action invokeOnCompletion)
    {
        OnUpdate += SetDepartureRotationClientRpc;
        SetEngineStateCoroutine(PlaneEngineState.Departure, invokeOnCompletion);
    }

    public void FinishFollowMe()
    {
        
    }

    /// <summary>
    /// With 0, each cargo calculates its own count and the sum is returned. Otherwise the given
    /// total is split: the first cargo takes the rounded-up half, and each later cargo takes the
    /// rounded-down half plus what the previous cargo could not hold. Example with 7 bags and caps
    /// 3 and 10: cargo 0 wants 4, keeps 3 and passes 1; cargo 1 wants 3 + 1 = 4 and keeps 4.
    /// Overflow left after the last cargo is not placed, yet the requested total is still returned.
    /// </summary>
    public int StartLuggageUnloading(int luggageBagsCount = 0)
    {
        if (luggageBagsCount == 0)
        {
            foreach (var cargo in cargos)
            {
                luggageBagsCount += cargo.CalculateLuggageCount(true);
                cargo.SpawnLuggages();
                cargo.SetUnloadingScenarioEnabled(true);
            }
        }
        else
        {
            int remainder = 0;
            for (int i = 0; i < cargos.Length; i++)
            {
                int luggageAmount = (i == 0
                                        ? Mathf.CeilToInt(luggageBagsCount / 2f)
                                        : Mathf.FloorToInt(luggageBagsCount / 2)) +
                                    remainder;
                int cargoLuggagesMax = cargos[i].GetLuggageMaxCount();
                remainder = luggageAmount > cargoLuggagesMax ? luggageAmount - cargoLuggagesMax : 0;
                cargos[i].CalculateLuggageCount(false, luggageAmount - remainder);
            }

            foreach (var cargo in cargos)
            {
                cargo.SpawnLuggages();
                cargo.SetUnloadingScenarioEnabled(true);
            }
        }
    
        return luggageBagsCount;
    }

    public void StopLuggageUnloading()
    {
        foreach (var cargo in cargos)
        {
            cargo.SetUnloadingScenarioEnabled(false);
        }
    }
    
    /// <summary>
    /// An empty cargo array counts as all closed.
    /// </summary>
    public bool AllCargoAreClosed()
    {
        for (int i = 0; i < cargos.Length; i++)
        {
            if (cargos[i].IsOpen.Value)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Registers the same observer on every cargo door. RemoveObserverToCargoDoors must get the
    /// same delegate instance to detach it.
    /// </summary>
    public void AddObserverToCargoDoors(Action<bool> action)
    {
        for (var i = 0; i < cargos.Length; i++)
        {
            cargos[i].IsOpen.AddObserver(action);
        }
    }
    
    public void RemoveObserverToCargoDoors(Action<bool> action)
    {
        for (var i = 0; i < cargos.Length; i++)
        {
            cargos[i].IsOpen.RemoveObserver(action);
        }
    }

    public void EnableCargoDoors(bool enable)
    {
        foreach (var cargo in cargos)
        {
            cargo.SetCanOpen(enable);
        }
    }
    
    public void DropLuggageBag(LuggageBag bag)
    {
        luggageBags.Remove(bag);
    }
    
    public void AddLuggageBag(LuggageBag bag)
    {
        luggageBags.Add(bag);
    }

    /// <summary>
    /// Destroys every tracked bag object, then empties the list.
    /// </summary>
    public void DestroyAllLuggageBags()
    {
        foreach (var bag in luggageBags)
        {
            Destroy(bag.gameObject);
        }
        luggageBags.Clear();
    }

    /// <summary>
    /// Moves the root along forwardMarker's forward axis by currentSpeed units per second, so
    /// forwardMarker's orientation sets the travel direction.
    /// </summary>
    public void MoveForward()
    {
        vehicleMovement.GetMoving().position += forwardMarker.forward * (Time.deltaTime * currentSpeed);
    }
    /// <summary>
    /// Brakes at brakesWithSInMarshall per second but never below 0.1, so the plane keeps creeping
    /// instead of stopping. With 5 and 0.02 s frames, speed drops by 0.1 per frame.
    /// </summary>
    public void SlowDown()
    {
        currentSpeed -= brakesWithSInMarshall * Time.deltaTime;
        if (currentSpeed < 0.1f)
        {
            currentSpeed = 0.1f;
        }
    }
    /// <summary>
    /// Turns the root from the front wheel's local yaw. Integer division by 90 gives the quadrant.
    /// In even quadrants the yaw is positive and scales with angle / 90, clamped to 1; in odd
    /// quadrants it is negative and scales with (90 - angle % 90) / 90. A wheel at 30 degrees yaws
    /// positively at a third of rotationSpeedInMarshall; at 330 degrees (angle % 90 = 60) it yaws
    /// negatively at a third.
    /// </summary>
    public void MoveRotation()
    {
        float rotationAngle = vehicleMovement.GetFrontWheel().localEulerAngles.y;
        int test = (int)rotationAngle / 90;
        if (test % 2 == 0)
        {
            vehicleMovement.GetMoving().Rotate(
                new Vector3(0, rotationSpeedInMarshall * Time.deltaTime * Mathf.Clamp((rotationAngle)/90f, 0f  , 1f), 0),
                Space.Self);
        }
        else
        {
            vehicleMovement.GetMoving().Rotate(new Vector3(0,
                -rotationSpeedInMarshall * Time.deltaTime * Mathf.Clamp((90 - (rotationAngle % 90))/90f, 0f  , 1f), 0),
                Space.Self);
        }
    }

    public void ChangeSteering(float multi)
    {
        marshallController.ChangeSteering(multi);
    }

    public void MarshallEmergencyStop()
    {
        marshallController.EmergencyStop();
    }

    /// <summary>
    /// Spawns pilots once. The first enable instantiates one random prefab per spawn point, each
    /// with an animation Speed between 0.8 and 1.1; later calls only activate or deactivate the
    /// spawn point objects that hold them.
    /// </summary>
    public void TogglePilots(bool state)
    {
        if (state)
        {
            if (!pilotsSpawned)
            {
                var prefabs = pilotSkinData.GetRandom(false, pilotSpawnPoints.Length);
                for (int i = 0; i < pilotSpawnPoints.Length; i++)
                {
                    var go = Instantiate(prefabs[i], pilotSpawnPoints[i]);
                    var anim = go.GetComponent<Animator>();
                    anim.SetFloat("Speed", UnityEngine.Random.Range(0.8f, 1.1f));
                }

                pilotsSpawned = true;
            }
            else
            {
                foreach (var sp in pilotSpawnPoints)
                {
                    sp.gameObject.SetActive(true);
                }
            }
        }
        else
        {
            foreach (var sp in pilotSpawnPoints)
            {
                sp.gameObject.SetActive(false);
            }
        }
    }

    public void Stop()
    {
        currentSpeed = 0;
    }

    [ContextMenu("TurnOnPlane")]
    private void TestPlaneTurnOn()
    {
        SetEngineStateCoroutine(PlaneEngineState.Start);
    }
    
    [ContextMenu("TurnOffPlane")]
    private void TestPlaneTurnOff()
    {
        SetEngineStateCoroutine(PlaneEngineState.Stop);
    }
    
    [ContextMenu("StartLanding")]
    private void TestPlaneStartLanding()
    {
        SetEngineStateCoroutine(PlaneEngineState.Landing);
    }
    
    [ContextMenu("StartDeparturePlane")]
    private void TestPlaneStartDeparture()
    {
        SetEngineStateCoroutine(PlaneEngineState.Departure);
    }
    
    [ContextMenu("SetNeutral")]
    private void TestPlaneSetNeutral()
    {
        SetEngineStateCoroutine(PlaneEngineState.Neutral);
    }
    
    [ContextMenu("SetIdle")]
    private void TestPlaneSetIdle()
    {
        SetEngineStateCoroutine(PlaneEngineState.Idle);
    }

    /// <summary>
    /// forceClientCall makes a non-server client forward the request to the server instead of
    /// dropping it.
    /// </summary>
    public void ToggleEngineMarshall(bool state)
    {
        SetEngineStateCoroutine(state ? PlaneEngineState.Start : PlaneEngineState.Stop, 
            forceClientCall: true);
    }

    public void ToggleEngine(bool state, System.Action invokeOnCompletion = null)
    {
        SetEngineStateCoroutine(state ? PlaneEngineState.Start : PlaneEngineState.Stop, invokeOnCompletion);
    }

    /// <summary>
    /// Single entry point for engine state changes. Offline, the change runs locally. In
    /// multiplayer the server runs it, then replays it on clients through an ObserversRpc that
    /// excludes the server; only a flag for whether a completion was requested is sent, since a
    /// delegate cannot be. A client returns without acting unless forceClientCall is set; then it
    /// asks the server through a ServerRpc, and any completion callback it passed does not run.
    /// </summary>
    private void SetEngineStateCoroutine(PlaneEngineState planeEngineState,
        System.Action invokeOnCompletion = null, bool forceClientCall = false)
    {
        if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
        {
            if (IsServer == false)
            {
                if (forceClientCall)
                {
                    ServerRpcSetEngineStateCoroutine(planeEngineState);
                }
                
                return;
            }
            
            SetEngineStateCoroutineInternal(planeEngineState, invokeOnCompletion);
            ObserverRpcSetEngineStateCoroutineInternal(planeEngineState, invokeOnCompletion != null);
        }
        else
        {
            SetEngineStateCoroutineInternal(planeEngineState, invokeOnCompletion);
        }
    }

    /// <summary>
    /// Ownership is not required, so any client may call this. It re-enters SetEngineStateCoroutine
    /// on the server, which then broadcasts.
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    private void ServerRpcSetEngineStateCoroutine(PlaneEngineState planeEngineState)
    {
        SetEngineStateCoroutine(planeEngineState);
    }
    
    /// <summary>
    /// Client-side replay of a server state change. If the server caller wanted a completion, each
    /// client reports back only after its own coroutine succeeds; otherwise it reports as soon as
    /// the coroutine starts. Either way the server gets one PlaneEngineStateSet event per client.
    /// </summary>
    [ObserversRpc(ExcludeServer = true)]
    private void ObserverRpcSetEngineStateCoroutineInternal(PlaneEngineState planeEngineState,
        bool informOnCompletion)
    {
        if (informOnCompletion)
        {
            SetEngineStateCoroutineInternal(planeEngineState, ServerRpcNotifyEngineStateSet);
            return;
        }
        
        SetEngineStateCoroutineInternal(planeEngineState);
        ServerRpcNotifyEngineStateSet();
    }

    [ServerRpc(RequireOwnership = false)]
    private void ServerRpcNotifyEngineStateSet()
    {
        ScenarioSystem.GetInstance().SendEvent(this, Enums.OperationStage.PlaneEngineStateSet);
    }
    
    /// <summary>
    /// Starts the queueing wrapper, so overlapping requests run one after another.
    /// </summary>
    private void SetEngineStateCoroutineInternal(PlaneEngineState planeEngineState, 
        System.Action invokeOnCompletion = null)
    {
        StartCoroutine(SetEngineStateCoroutineAsync(planeEngineState, invokeOnCompletion));
    }
    
    /// <summary>
    /// Handle of the running state coroutine. SetPlaneEngineState clears it at the end, so a
    /// non-null value means a change is in progress.
    /// </summary>
    Coroutine setEngineStateCoroutine = null;
    private IEnumerator SetEngineStateCoroutineAsync(PlaneEngineState planeEngineState, 
        System.Action invokeOnCompletion = null)
    {
        if (setEngineStateCoroutine != null)
        {
            // A request arriving while another runs waits for that coroutine to finish before
            // starting its own.
            yield return setEngineStateCoroutine;
        }
        
        setEngineStateCoroutine = StartCoroutine(SetPlaneEngineState(planeEngineState, invokeOnCompletion));
    }

    /// <summary>
    /// Engine state machine. Idle, Neutral and Landing apply immediately to every engine. Start
    /// requires Idle, spins the turbines up and ends in Neutral; Stop requires Neutral, spins them
    /// down and ends in Idle; Departure requires Neutral, then waits departureStartingTime. A
    /// failed precondition logs a warning, leaves the state unchanged and skips the completion
    /// callback.
    /// </summary>
    private IEnumerator SetPlaneEngineState(PlaneEngineState planeEngineState, System.Action invokeOnCompletion)
    {
        bool succeed = false;
        switch (planeEngineState)
        {
            case (PlaneEngineState.Idle):
                this.planeEngineState = planeEngineState;
                foreach (var e in engines)
                {
                    e.SetIdleStateImmediately();
                }

                succeed = true;
                break;
            case (PlaneEngineState.Start):
                if (this.planeEngineState != PlaneEngineState.Idle)
                {
                    Debug.LogWarning("Plane must be on in Idle state.");
                    break;
                }
                
                // The intermediate Start state is visible to readers such as EngineTurnOnCondition
                // while the turbines spin.
                this.planeEngineState = planeEngineState;
                yield return ToggleEnginesCoroutine(true);
                Debug.Log("Engines on.");
                this.planeEngineState = PlaneEngineState.Neutral;
                
                succeed = true;
                break;
            case (PlaneEngineState.Stop):
                if (this.planeEngineState != PlaneEngineState.Neutral)
                {
                    Debug.LogWarning("Plane must be on in Neutral state.");
                    break;
                }
                
                this.planeEngineState = planeEngineState;
                yield return ToggleEnginesCoroutine(false);
                Debug.Log("Engines off.");
                this.planeEngineState = PlaneEngineState.Idle;

                succeed = true;
                break;
            case (PlaneEngineState.Neutral):
                this.planeEngineState = planeEngineState;
                foreach (var e in engines)
                {
                    e.SetNeutralStateImmediately();
                }

                succeed = true;
                break;
            case (PlaneEngineState.Landing):
                this.planeEngineState = planeEngineState;
                foreach (var e in engines)
                {
                    e.SetLandingState();
                }

                succeed = true;
                break;
            case (PlaneEngineState.Departure):
                if (this.planeEngineState != PlaneEngineState.Neutral)
                {
                    Debug.LogWarning("Plane must be on in Neutral state.");
                    break;
                }

                this.planeEngineState = planeEngineState;
                foreach (var e in engines)
                {
                    e.SetDepartureState();
                }

                yield return new WaitForSeconds(departureStartingTime);
                succeed = true;
                break;
            default:
                Debug.LogError("There is no such state");
                break;
        }

        if (succeed)
        {
            invokeOnCompletion?.Invoke();
        }

        // Cleared after every outcome, refusals included, so queued requests can proceed.
        setEngineStateCoroutine = null;
        Debug.Log($"SetPlaneEngineState: {this.planeEngineState}");

        // Whenever the plane ends up in Departure here, the hitchhiker check runs, and an open
        // fuel or GPU flap unlocks the forget-something achievement.
        if (this.planeEngineState == PlaneEngineState.Departure)
        {
            CheckBollardInCargo();
            
            if (PlaneFuelPanel != null && gpuPanelInteraction != null)
            {
                if (IsFuelFlapOpened || IsGPUFlapOpened)
                {
                    PlatformManager.GetInstance().UnlockAchievement(Enums.Achievement.ACH_FORGET_SMTHN);
                }
            }
        }
    }

    /// <summary>
    /// Toggles the engines in sequence; each ToggleTurbine coroutine finishes before the next
    /// engine starts.
    /// </summary>
    private IEnumerator ToggleEnginesCoroutine(bool state)
    {
        foreach (var e in engines)
        {
            yield return e.ToggleTurbine(state);
            if (state)
            {
                Debug.Log("1 engine on.");
            }
            else
            {
                Debug.Log("1 engine off.");
            }
        }
    }

    /// <summary>
    /// Starts the pump audio only on the first call; the completion callback runs either way.
    /// </summary>
    public void StartHydraulicPump(System.Action invokeOnCompletion = null)
    {
        if (isHydraulicPumpEnabled == false)
        {
            planeAudio.StartHydraulicPumpEvent();
            isHydraulicPumpEnabled = true;
        }

        invokeOnCompletion?.Invoke();
        Debug.Log("StartHydraulicPump");
    }

    public void StopHydraulicPump(System.Action invokeOnCompletion = null)
    {
        if (isHydraulicPumpEnabled)
        {
            planeAudio.StopHydraulicPumpEvent();
            isHydraulicPumpEnabled = false;
        }

        invokeOnCompletion?.Invoke();
        Debug.Log("StopHydraulicPump");
    }

    /// <summary>
    /// Saves the front wheel's world yaw, normalised by StandardizeRotationAngle, into
    /// targetFrontWheelRotation.
    /// </summary>
    public void ResetWheelPosInLastFrame()
    {
        targetFrontWheelRotation = vehicleMovement.GetFrontWheel().eulerAngles.y;
        targetFrontWheelRotation = JalroRen.MathSpace.Math.StandardizeRotationAngle(targetFrontWheelRotation);
    }

    /// <summary>
    /// First flap stage: sets the Flasks bool, fires EngineOpen and gives FlasksTime a 0 to 0.5
    /// range. SetFlaskSecondStageClientRpc continues from 0.5 to 1.
    /// </summary>
    public void SetFlaskFirstStageClientRpc()
    {
        animator.SetBool(FlasksHash, true);

        animator.SetTrigger("EngineOpen");
        new UpdaterElement_AnimParam(animator, "FlasksTime", 0f, 0.5f);
    }

    public void SetFlaskSecondStageClientRpc()
    {
        new UpdaterElement_AnimParam(animator, "FlasksTime", 0.5f, 1f);
    }

    /// <summary>
    /// Sets the reported total, then fills the tankers. Each wing gets an equal share, whatever
    /// each wing then holds is subtracted, and the rest, never negative, goes to the central
    /// tanker. Example: 10000 over two wings that each end up holding 3000 leaves 10000 - 6000 =
    /// 4000 for the centre.
    /// </summary>
    public void InitializeFuelClientRpc(float value)
    {
        Fuel.Value = value;
        float valuePerWing = value / wingsTankers.Length;
        for (int i = 0; i < wingsTankers.Length; i++)
        {
            wingsTankers[i].AddAndReturnRest(valuePerWing);
            value -= wingsTankers[i].InStorage;
        }

        value = Math.Max(value, 0);
        centralTanker.AddAndReturnRest(value);
    }

    /// <summary>
    /// Distributes a fuel delivery and updates totals. Only the server or an offline game runs it,
    /// and 0 is ignored. Open wing tankers that want fuel share the amount; only if no wing wants
    /// fuel does an open central tanker get all of it. Every call then re-sums all tankers into
    /// Fuel and reports the total to ScenarioSystem.
    /// </summary>
    public virtual void AddFuel(float value)
    {
        if (InstanceFinder.IsClientOnly)
        {
            return;
        }

        if (value == 0)
        {
            return;
        }

        List<PlaneTanker> wantedFuelTanks = new List<PlaneTanker>();
        for(int i = 0; i < wingsTankers.Length; i++)
        {
            if (wingsTankers[i].IsOpen && wingsTankers[i].WantFuel)
            {
                wantedFuelTanks.Add(wingsTankers[i]);
            }
        }

        if (wantedFuelTanks.Count > 0)
        {
            value /= wantedFuelTanks.Count;
            // Each wanting tank gets at least 1 per call, so small deliveries round up: 0.5 split
            // over two tanks becomes 1 and 1.
            value = Math.Max(value, 1);
            for (int i = 0; i < wantedFuelTanks.Count; i++)
            {
                wantedFuelTanks[i].AddWantedFuel(value);
            }
        }
        else if (centralTanker.IsOpen)
        {
            centralTanker.AddWantedFuel(value);
        }
        
        float globalFuelStatus = 0;
        for (int i = 0; i < wingsTankers.Length; i++)
        {
            globalFuelStatus += wingsTankers[i].InStorage;
        }

        globalFuelStatus += centralTanker.InStorage;
        // Fueling counts as active while any open wing or the open central tanker wants fuel. Each
        // such call without grounding adds one frame's deltaTime, so the counter assumes one call
        // per frame.
        if (wantedFuelTanks.Count > 0 ||
            (centralTanker.IsOpen && centralTanker.WantFuel))
        {
            isWhileFueling = true;
            if (!FuelGrounding.Value())
            {
                fuelingWithOutGroundingTime += Time.deltaTime;
            }
        }
        else
        {
            isWhileFueling = false;
        }

        Fuel.Value = globalFuelStatus;
        ScenarioSystem.GetInstance().SendEvent(this, Enums.OperationStage.Fuel_UpdatingFuelLevel, globalFuelStatus);
    }

    /// <summary>
    /// In multiplayer the close is replayed on every observer through an ObserversRpc; offline it
    /// runs directly. Either way, the given interaction is closed on the bypass pin toggle.
    /// </summary>
    public void ForceInteractionBypass(Enums.Interaction interaction)
    {
        if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
        {
            ForceInteractionBypassObserversRpc(interaction);
        }
        else
        {
            ForceInteractionBypassInternal(interaction);
        }
    }

    [ObserversRpc]
    private void ForceInteractionBypassObserversRpc(Enums.Interaction interaction)
    {
        ForceInteractionBypassInternal(interaction);
    }
    
    private void ForceInteractionBypassInternal(Enums.Interaction interaction)
    {
        GetBypassInteraction().ForceInteractionClose(interaction, new Interactable.ForceInteractionData());
    }

    /// <summary>
    /// Same replay pattern as the bypass: open or close the GPU flap's first interaction on every
    /// observer, or locally when offline.
    /// </summary>
    public void ForceInteractionGpu(bool open)
    {
        if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
        {
            ForceInteractionGpuObserversRpc(open);
        }
        else
        {
            ForceInteractionGpuInternal(open);
        }
    }
    
    [ObserversRpc]
    private void ForceInteractionGpuObserversRpc(bool open)
    {
        ForceInteractionGpuInternal(open);
    }
    
    private void ForceInteractionGpuInternal(bool open)
    {
        if (open)
        {
            GetGpuPanelInteraction().ForceInteractionOpen(Enums.Interaction.First, new Interactable.ForceInteractionData());
        }
        else
        {
            GetGpuPanelInteraction().ForceInteractionClose(Enums.Interaction.First, new Interactable.ForceInteractionData());
        }
    }

    /// <summary>
    /// Pumps the towbar's pushback pump. Offline, speedMult is passed on; the networked
    /// ObserversRpc path always uses the default multiplier of 1.
    /// </summary>
    public void PushbackPomp(float speedMult = 1)
    {
        if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
        {
            PushbackPompObserversRpc();
        }
        else
        {
            PushbackPompInternal(speedMult);
        }
    }

    [ObserversRpc]
    private void PushbackPompObserversRpc()
    {
        PushbackPompInternal();
    }

    /// <summary>
    /// Stores whether the pump reached its top level; IsPushbackPumpMaxLevel returns this value.
    /// </summary>
    private void PushbackPompInternal(float speedMult = 1)
    {
        pushbackPumpIsMaxLevel = GetConnectedTowbar().GetPushbackPomp().Pomp(speedMult);
    }

    /// <summary>
    /// In multiplayer the server broadcasts the start to all observers, and a client asks the
    /// server, which then broadcasts. Offline it starts locally.
    /// </summary>
    public void StartAPU(bool ignoreStartingAudio)
    {
        if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
        {
            if (InstanceFinder.IsServer)
            {
                ObserverRpcStartAPU(ignoreStartingAudio);
            }
            else
            {
                ServerRpcStartAPU(ignoreStartingAudio);
            }
        }
        else
        {
            StartAPUInternal(ignoreStartingAudio);
        }
    }

    [ServerRpc(RequireOwnership = false)]
    private void ServerRpcStartAPU(bool ignoreStartingAudio)
    {
        ObserverRpcStartAPU(ignoreStartingAudio);
    }
    
    [ObserversRpc]
    private void ObserverRpcStartAPU(bool ignoreStoppingAudio)
    {
        StartAPUInternal(ignoreStoppingAudio);
    }
    
    /// <summary>
    /// If the APU is already running, only APU_Enabled is re-sent. Otherwise any running APU
    /// coroutine, such as a stop still playing, is halted before the start coroutine wraps the
    /// audio. isAPUEnabled turns true at once, before the audio and the APU_Enabled event finish.
    /// </summary>
    private void StartAPUInternal(bool ignoreStartingAudio)
    {
        if (isAPUEnabled)
        {
            ScenarioSystem.GetInstance().SendEvent(this, Enums.OperationStage.APU_Enabled);
            return;
        }

        if (APUCoroutine != null)
        {
            StopCoroutine(APUCoroutine);
        }
        APUCoroutine = StartCoroutine(
            PerformAPUCoroutine(planeAudio.StartAPUEvent(ignoreStartingAudio, plane: this)));
        isAPUEnabled = true;
        Debug.Log("StartAPU");
    }

    /// <summary>
    /// Current start or stop coroutine; PerformAPUCoroutine clears it when it ends.
    /// </summary>
    private Coroutine APUCoroutine;
    public void StopAPU(bool ignoreStoppingAudio, float APUDeactivationDelayTime)
    {
        if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
        {
            if (InstanceFinder.IsServer)
            {
                ObserverRpcStopAPU(ignoreStoppingAudio, APUDeactivationDelayTime);
            }
            else
            {
                ServerRpcStopAPU(ignoreStoppingAudio, APUDeactivationDelayTime);
            }
        }
        else
        {
            StopAPUInternal(ignoreStoppingAudio, APUDeactivationDelayTime);
        }
    }
    
    [ServerRpc(RequireOwnership = false)]
    private void ServerRpcStopAPU(bool ignoreStoppingAudio, float APUDeactivationDelayTime)
    {
        ObserverRpcStopAPU(ignoreStoppingAudio, APUDeactivationDelayTime);
    }

    [ObserversRpc]
    private void ObserverRpcStopAPU(bool ignoreStoppingAudio, float APUDeactivationDelayTime)
    {
        StopAPUInternal(ignoreStoppingAudio, APUDeactivationDelayTime);
    }

    /// <summary>
    /// If the APU is already off, only APU_Disabled is re-sent. With ignoreStoppingAudio the audio
    /// stops at once and no close coroutine runs, so the heat effect, the Close trigger and the
    /// APU_Disabled event are not produced here. Otherwise the stop audio runs with the given delay
    /// inside PerformAPUCoroutine.
    /// </summary>
    private void StopAPUInternal(bool ignoreStoppingAudio, float APUDeactivationDelayTime)
    {
        if (!isAPUEnabled)
        {
            ScenarioSystem.GetInstance().SendEvent(this, Enums.OperationStage.APU_Disabled);
            return;
        }
        
        if (APUCoroutine != null)
        {
            StopCoroutine(APUCoroutine);
        }
        
        if (ignoreStoppingAudio)
        {
            planeAudio.StopAPUEventImmediately();
        }
        else
        {
            APUCoroutine = StartCoroutine(
                PerformAPUCoroutine(planeAudio.StopAPUEvent(APUDeactivationDelayTime),
                    close: true));
        }
        
        isAPUEnabled = false;
        Debug.Log("StopAPU");
    }

    /// <summary>
    /// Opening effects and the Open trigger fire before the wrapped audio coroutine, closing ones
    /// after it. Then the matching APU scenario event is sent and the handle is cleared.
    /// </summary>
    private IEnumerator PerformAPUCoroutine(IEnumerator coroutine, bool close = false)
    {
        Enums.OperationStage operationStage = Enums.OperationStage.None;
        if (!close)
        {
            APUHeatFX.SetActive(true);
            APUAnimator.SetTrigger(OpenHash);
            operationStage = Enums.OperationStage.APU_Enabled;
        }
        yield return coroutine;
        if (close)
        {
            APUHeatFX.SetActive(false);
            APUAnimator.SetTrigger(CloseHash);
            operationStage = Enums.OperationStage.APU_Disabled;
        }
        ScenarioSystem.GetInstance().SendEvent(this, operationStage);
        APUCoroutine = null;
    }

    /// <summary>
    /// Moves chocks from the box onto the plane; a chock is shown and listed only when the box
    /// hands over its inventory item.
    /// </summary>
    public void SpawnChocksClientRpc(ChoksBox chocksBox)
    {
        foreach (var chock in chocks)
        {
            if (chocksBox.TakeCollectable(chock.GetInventoryItem()))
            {
                chock.gameObject.SetActive(true);
                PlacedChocks.Value.Add(chock);
            }
        }
    }

    /// <summary>
    /// Puts every chock's item back into the box and hides it, whether or not that chock was
    /// placed.
    /// </summary>
    public void DespawnChocksClientRpc(ChoksBox chocksBox)
    {
        foreach (var checks in chocks)
        {
            chocksBox.PutCollectable(checks.GetInventoryItem());
            checks.gameObject.SetActive(false);
            PlacedChocks.Value.Remove(checks);
        }
    }

    /// <summary>
    /// Server or offline only. Fills bollard places in order, taking from the end of the list, and
    /// stops when the list is empty or its last entry is null. A picked-up bollard is dropped from
    /// the list and that place index is skipped. For a stack, the top bollard is taken off and
    /// placed while the base stays last in the list, so one stack fills several places.
    /// </summary>
    public void SetUpBollards(List<Bollard> bollards)
    {
        if (LocalNetworkManager.GetInstance().MultiplayerEnabled && InstanceFinder.IsServer == false)
        {
            return;
        }
        
        Quaternion rot = Quaternion.Euler(-90, 0, 0);
        Bollard b = null;
        for (int i = 0; i < allBollardPlaces.Length; i++)
        {
            if (bollards.Count == 0)
            {
                return;
            }

            b = bollards[bollards.Count - 1];
            if (b == null)
            {
                return;
            }

            if (b.PickedUp)
            {
                bollards.Remove(b);
                continue;
            }

            if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
            {
                // In multiplayer the bollard's ownership is removed before it is moved.
                b.RemoveOwnership();
            }
            
            if (b.IsStacking())
            {
                b = (Bollard)b.RemoveStacked();
            }
            bollards.Remove(b);

            Vector3 pos = allBollardPlaces[i].transform.position;

            b.SetOrigin(false);
            b.transform.position = pos; 
            // Each placed bollard gets the same fixed rotation of -90 degrees about X.
            b.transform.rotation = rot;
            allBollardPlaces[i].IsPlaced = true;
            allBollardPlaces[i].Bollard = b;
        }
    }

    /// <summary>
    /// Server or offline only. Returns placed bollards to their origin on X and Z, keeping their
    /// current height, and in multiplayer gives ownership to this peer's client connection. They
    /// are restacked in the order met: the first becomes a base with pickup checking on, the next
    /// four are stacked onto it, then a new base starts. Seven bollards end as a stack of five and
    /// a stack of two. Places without a bollard, or with a picked-up one, stay active.
    /// </summary>
    public void ResetBollards()
    {
        if (LocalNetworkManager.GetInstance().MultiplayerEnabled && InstanceFinder.IsServer == false)
        {
            return;
        }
        
        Bollard prev = null;
        int stackCounter = 0;
        foreach (var place in allBollardPlaces)
        {
            Bollard bollard = place.Bollard;
            if (bollard == null || bollard.PickedUp)
            {
                continue;
            }

            if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
            {
                bollard.GiveOwnership(ClientManager.Connection);
            }
            
            place.IsPlaced = false;
            place.Bollard = null;
            if (bollard.HasOrigin)
            {
                Vector3 origin = new Vector3(bollard.originPosition.x,
                    bollard.transform.position.y, bollard.originPosition.z);
                bollard.transform.position = origin;
                bollard.transform.rotation = bollard.originRotation;
            }

            bollard.SetOrigin(true);
            if (prev == null)
            {
                prev = bollard;
                prev.SetCheckPickupActive(true);
            }
            else
            {
                prev.AddStackedForce(bollard, moveUp: true);
                stackCounter++;
                if (stackCounter >= 4)
                {
                    prev = null;
                    stackCounter = 0;
                }
            }

            place.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Plays the open clip and shows the cable interaction, so a cable can be plugged in only while
    /// the flap is open.
    /// </summary>
    private void GpuPanelOpen(Character character, Interactable.ForceInteractionData forceInteractionData)
    {
        gpuPanelAnimation.clip = gpuPanelOpenAnimation;
        gpuPanelAnimation.Play();

        planeAudio.GpuFlapOpenEvent(gpuPanelAnimation.transform);
        gpuPanelCableInteraction.gameObject.SetActive(true);
    }

    /// <summary>
    /// Plays the close clip and hides the cable interaction.
    /// </summary>
    private void GpuPanelClose(Character character, Interactable.ForceInteractionData forceInteractionData)
    {
        gpuPanelAnimation.clip = gpuPanelCloseAnimation;
        gpuPanelAnimation.Play();

        planeAudio.GpuFlapCloseEvent(gpuPanelAnimation.transform);
        gpuPanelCableInteraction.gameObject.SetActive(false);
    }

    /// <summary>
    /// The flap stays put while the character carries something, while the cable interaction is
    /// active (a cable plugged in), or while its animation runs; the last case shows a wait popup.
    /// </summary>
    private bool GpuPanelCondition(Character character)
    {
        if (character.HasPickupObject())
        {
            return false;
        }
        else if (gpuPanelCableInteraction.IsActive())
        {
            return false;
        }
        else if (isGpuPanelAnimationInProgress)
        {
            InteractionPopupsManager.Instance.ShowPopup(Enums.PopUpText.WAIT_FOR_ANIMATION_FINISH.ToString(), 2f);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Plugs in the GPU nearest to the front wheel. A character supplies its held rope; with no
    /// character, as in forced or networked calls, the rope and avatar come from
    /// forceInteractionData. The scenario event differs by whether the GPU engine temperature is
    /// correct.
    /// </summary>
    private void GpuConnect(Character character, Interactable.ForceInteractionData forceInteractionData)
    {
        gpuPanelInteraction.gameObject.SetActive(false);
        connectedGPU = VehiclesRegister.GetNearestAvaibleGPU(FrontWheelPos);
        if (connectedGPU == null)
        {
            return;
        }
        
        RopeBase rope = null;
        if (character != null)
        {
            rope = character.GetCurrentHeldRope();
            character.ConnectRopeToPoint(GPUConnectPoint);
        }
        else
        {
            rope = forceInteractionData.CurrentlyHeldRope;
            forceInteractionData.PlayerNetworkAvatar.ClientConnectRopeToPoint(GPUConnectPoint);
        }

        GPURope = rope;

        connectedGPU.ConnectToPlane(this);

        planeAudio.CabelConnectionEvent(gpuPanelCableInteraction.transform);
        if (connectedGPU.IsEngineTempCorrect())
            ScenarioSystem.GetInstance().SendEvent(this, Enums.OperationStage.GPU_Connecting);
        else
            ScenarioSystem.GetInstance().SendEvent(this, Enums.OperationStage.GPU_Connecting_ColdEngine);
    }

    /// <summary>
    /// Undoes GpuConnect. The rope goes back to the character or avatar, the lamp and GPUConnected
    /// turn off, and the GPU is released. GPURope and connectedGPU must both be set.
    /// </summary>
    private void GpuDisconnect(Character character, Interactable.ForceInteractionData forceInteractionData)
    {
        gpuPanelInteraction.gameObject.SetActive(true);
        if (character != null)
        {
            character.PickUpRope(GPURope);
        }
        else
        {
            forceInteractionData.PlayerNetworkAvatar.ClientPickUpRope(GPURope);
        }

        GPURope.SetConnected(false);
        GPURope = null;

        GPUConnected.Value = false;
        GPURunningLamp.Toggle(false);
        
        connectedGPU.DisconnectFromPlane();
        connectedGPU = null;
        
        planeAudio.CabelDisconnectionEvent(gpuPanelCableInteraction.transform);
        ScenarioSystem.GetInstance().SendEvent(this, Enums.OperationStage.GPU_Disconnecting);
    }

    /// <summary>
    /// Refuses when the character carries an object, when it has no rope and nothing is connected,
    /// or when it holds a rope while a GPU is already connected. Otherwise it allows the toggle if
    /// no flap animation runs, or during an animation only if the cable interaction is already
    /// active.
    /// </summary>
    private bool GpuConnectCondition(Character character)
    {
        if (character.HasPickupObject())
        {
            return false;
        }
        else if (character.GetCurrentHeldRope() == null &&
                 connectedGPU == null)
        {
            return false;
        }
        else if (character.GetCurrentHeldRope() != null &&
                 connectedGPU != null)
        {
            return false;
        }
        else if (isGpuPanelAnimationInProgress == false)
        {
            return true;
        }
        else if (gpuPanelCableInteraction.IsActive())
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Shows the hose and panel interactions, lights and opens the panel, then plays the open clip.
    /// </summary>
    protected virtual void FuelPanelOpen(Character character, Interactable.ForceInteractionData forceInteractionData)
    {
        connectFuelInteraction.gameObject.SetActive(true);
        usePanelInteraction.gameObject.SetActive(true);

        fuelPanelLight.SwitchLightManual(true);
        PlaneFuelPanel.Open();
        fuelPanelAnimation.clip = fuelPanelOpenAnimation;
        fuelPanelAnimation.Play();

        planeAudio.FuelFlapOpenEvent(fuelPanelInteraction.transform);
    }

    public void ForceFuelPanelOpen()
    {
        fuelPanelInteraction.ForceInteractionOpen(Enums.Interaction.First, new Interactable.ForceInteractionData());
    }

    /// <summary>
    /// Hides the hose and panel interactions, closes the panel and sends Fuel_PanelClose. Last of
    /// all it raises OnFuelPanelClosing through OnPanelClose.
    /// </summary>
    protected virtual void FuelPanelClose(Character character, Interactable.ForceInteractionData forceInteractionData)
    {
        connectFuelInteraction.gameObject.SetActive(false);
        usePanelInteraction.gameObject.SetActive(false);
        PlaneFuelPanel.Close();
        fuelPanelLight.SwitchLightManual(false);

        ScenarioSystem.GetInstance().SendEvent(this, Enums.OperationStage.Fuel_PanelClose);
        fuelPanelAnimation.clip = fuelPanelCloseAnimation;
        fuelPanelAnimation.Play();

        planeAudio.FuelFlapCloseEvent(fuelPanelInteraction.transform);

        OnPanelClose();
    }

    protected void OnPanelClose()
    {
        OnFuelPanelClosing?.Invoke(this);
    }

    /// <summary>
    /// The fuel flap toggles only when: nothing is carried, ToggleFuelPanelInteraction allowed it,
    /// nobody uses the panel, every tanker switch is closed, no flap animation runs and the hose
    /// interaction is inactive. Open switches and a running animation show popups.
    /// </summary>
    protected virtual bool FuelPanelCondition(Character character)
    {
        if (character.HasPickupObject())
        {
            return false;
        }
        else if (canFuelPanelBeToggled == false)
        {
            return false;
        }
        else if (isUsePanelInUse)
        {
            return false;
        }
        else if (centralTanker.IsOpen)
        {
            InteractionPopupsManager.Instance.ShowPopup(Enums.PopUpText.ALL_FUEL_SWITCHES_MUST_BE_CLOSED.ToString(), 2f);
            return false;
        }
        else
        {
            foreach (var fuelTank in wingsTankers)
            {
                if (fuelTank.IsOpen)
                {
                    InteractionPopupsManager.Instance.ShowPopup(Enums.PopUpText.ALL_FUEL_SWITCHES_MUST_BE_CLOSED.ToString(), 2f);
                    return false;
                }
            }
        }
        
        if (isFuelPanelAnimationInProgress)
        {
            InteractionPopupsManager.Instance.ShowPopup(Enums.PopUpText.WAIT_FOR_ANIMATION_FINISH.ToString(), 2f);
            return false;
        }
        else if (connectFuelInteraction.IsActive() == false)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Shows the pin and sends PlaceConesBypassPin; the sound depends on whether this plane is a
    /// PlaneNeo.
    /// </summary>
    private void BypassPinOpen(Character character, Interactable.ForceInteractionData forceInteractionData)
    {
        bypassPin.gameObject.SetActive(true);
        
        ScenarioSystem.GetInstance().SendEvent(this, Enums.OperationStage.PlaceConesBypassPin);

        if (this is PlaneNeo)
        {
            AudioManager.GetInstance().PlayOneShoot(Enums.Audio.ByPassPinNEOIn, bypassPinInteraction.transform.position);
        }
        else
        {
            AudioManager.GetInstance().PlayOneShoot(Enums.Audio.ByPassPinBoingIn, bypassPinInteraction.transform.position);
        }
    }

    private void BypassPinClose(Character character, Interactable.ForceInteractionData forceInteractionData)
    {
        bypassPin.gameObject.SetActive(false);
        
        ScenarioSystem.GetInstance().SendEvent(this, Enums.OperationStage.TakeConesBypassPin);

        if (this is PlaneNeo)
        {
            AudioManager.GetInstance().PlayOneShoot(Enums.Audio.ByPassPinNEOOut, bypassPinInteraction.transform.position);
        }
        else
        {
            AudioManager.GetInstance().PlayOneShoot(Enums.Audio.ByPassPinBoingOut, bypassPinInteraction.transform.position);
        }
    }

    private bool BypassPinCondition(Character character)
    {
        return true;
    }
    
    public void ToggleFuelPanelInteraction(bool enabled)
    {
        canFuelPanelBeToggled = enabled;
    }
    
    /// <summary>
    /// Hooks the fuel hose to the pistol point. A character supplies its fuel rope; a forced call
    /// uses the rope held in forceInteractionData. The Plane found above the pistol in the
    /// hierarchy is connected to the rope's cistern before the rope is marked connected.
    /// </summary>
    private void ConnectFuelOpen(Character character, Interactable.ForceInteractionData forceInteractionData)
    {
        ScenarioSystem.GetInstance().SendEvent(this, Enums.OperationStage.Fuel_RopeConnection);

        if (character != null)
        {
            fuelRope = character.GetFuelRope();
            character.ConnectRopeToPoint(fuelRopePistol);
        }
        else
        {
            fuelRope = forceInteractionData.CurrentlyHeldRope as FuelRope;
            fuelRope.AttachRopeToSpacePoint(fuelRopePistol);
        }

        Plane plane = fuelRopePistol.GetComponentInParent<Plane>();
        fuelRope.GetCistern().ConnectPlane(plane);
        fuelRope.SetConnected(true);

        planeAudio.PlayTruckTankerHoseConnectToPlaneEvent(fuelRopePistol.position);
    }
    
    /// <summary>
    /// Reverse of ConnectFuelOpen: the cistern is released first, then the rope returns to the
    /// character or avatar.
    /// </summary>
    private void ConnectFuelClose(Character character, Interactable.ForceInteractionData forceInteractionData)
    {
        fuelRope.GetCistern().DisconnectPlane();
        if (character != null)
        {
            character.PickUpRope(fuelRope);
        }
        else
        {
            forceInteractionData.PlayerNetworkAvatar.ClientPickUpRope(fuelRope);
        }
        fuelRope.SetConnected(false);
        fuelRope = null;
        planeAudio.PlayTruckTankerHoseDisconnectFromPlaneEvent(fuelRopePistol.position);
    }
    
    /// <summary>
    /// Refuses while the cistern pump runs (with a popup) or while the character holds a grounding
    /// rope. It also refuses when neither the character nor the plane has a fuel rope, or when a
    /// rope is in hand while a hose is already connected. Any other case may toggle.
    /// </summary>
    private bool ConnectFuelCondition(Character character)
    {
        if (isTankingUp)
        {
            InteractionPopupsManager.Instance.ShowPopup(Enums.PopUpText.CISTERN_POMP_MUST_BE_DISABLED.ToString(), 2f);
            return false;
        }
        else if (character.GetGroundingRope() != null)
        {
            return false;
        }
        else if (character.GetFuelRope() == null &&
                 fuelRope == null)
        {
            return false;
        }
        else if (character.GetFuelRope() != null &&
                 fuelRope != null)
        {
            return false;
        }
        else if (character.GetCurrentHeldRope() != null &&
                 fuelRope != null)
        {
            return false;
        }
        
        return true;
    }
    
    /// <summary>
    /// Set by AddFuel on each call; true while some open tanker still wants fuel.
    /// </summary>
    bool isWhileFueling;
    /// <summary>
    /// Only the server writes the isUsePanelInUse SyncVar. For a local character, the panel UI
    /// opens, the crosshair and cursor hide, and controls switch to the Panel map. The
    /// PanelInteraction input is bound to UsePanelClose, which must run to restore player controls.
    /// </summary>
    protected virtual void UsePanelOpen(Character character, Interactable.ForceInteractionData forceInteractionData)
    {
        if (IsServer)
        {
            isUsePanelInUse = true;
        }
        
        if (character != null)
        {
            fuelPanelGO.SetActive(true);
            usePanelInteraction.gameObject.SetActive(false);
            fuelPanelInteraction.gameObject.SetActive(false);
        
            UIManager.Instance.ToggleCrosshair_ControlledByVehicles(false);
            PlayerManager.GetInstance().ToggleCursorState(false);
            PlayerManager.GetInstance().SwitchControlsMap("Panel");
            PlayerManager.GetInstance().GetCharacter().SetIsInteractingWithPanel(true);
            PlayerManager.GetInstance().ShowVirtualCursorPanel();

            InputManager.GetInstance().AddPerformed(Enums.Input.PanelInteraction, UsePanelClose);
        }
    }

    /// <summary>
    /// Clears the in-use flag on the server, directly or through ServerRpcUsePanelClose. It then
    /// reverses everything UsePanelOpen did, including unbinding this handler and removing the
    /// panel's popup.
    /// </summary>
    protected virtual void UsePanelClose(InputAction.CallbackContext context)
    {
        if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
        {
            if (IsServer)
            {
                isUsePanelInUse = false;
            }
            else
            {
                ServerRpcUsePanelClose();
            }
        }
        
        fuelPanelGO.SetActive(false);
        usePanelInteraction.gameObject.SetActive(true);
        fuelPanelInteraction.gameObject.SetActive(true);

        UIManager.Instance.ToggleCrosshair_ControlledByVehicles(true);
        PlayerManager.GetInstance().ToggleCursorState(true);
        PlayerManager.GetInstance().SwitchControlsMap("Player");
        PlayerManager.GetInstance().GetCharacter().SetIsInteractingWithPanel(false);
        PlayerManager.GetInstance().CloseVirtualCursorPanel();

        InputManager.GetInstance().RemovePerformed(Enums.Input.PanelInteraction, UsePanelClose);

        if (usePanelInteraction.GetActivePopup(out Popup popup))
        {
            PopupsManager.GetInstance().RemovePopup(popup);
        }
    }

    [ServerRpc (RequireOwnership = false)]
    private void ServerRpcUsePanelClose()
    {
        isUsePanelInUse = false;
    }

    /// <summary>
    /// Refused while carrying an object or a rope, and in multiplayer while someone already has the
    /// panel open.
    /// </summary>
    private bool UsePanelCondition(Character character)
    {
        if (character.HasPickupObject() || character.IsHasRope())
        {
            return false;
        }
        else if (LocalNetworkManager.GetInstance().MultiplayerEnabled && 
                 isUsePanelInUse)
        {
            return false;
        }
        
        return true;
    }

    /// <summary>
    /// Plugs in the grounding rope the same way as the fuel hose and turns FuelGrounding on, which
    /// stops AddFuel counting ungrounded fueling time.
    /// </summary>
    private void GroundingOpen(Character character, Interactable.ForceInteractionData forceInteractionData)
    {
        if (character != null)
        {
            groundingRope = character.GetGroundingRope();
            character.ConnectRopeToPoint(groundingRopePoint);
        }
        else
        {
            groundingRope = forceInteractionData.CurrentlyHeldRope as GroundingRope;
            groundingRope.AttachRopeToSpacePoint(groundingRopePoint);
        }
        groundingRope.SetConnected(true);
        FuelGrounding.SetGrounding(true);

        ScenarioSystem.GetInstance().SendEvent(this, Enums.OperationStage.Fuel_GroundingConnection);
        planeAudio.GroundingAttachEvent(groundingInteraction.transform);
    }

    /// <summary>
    /// Returns the rope to the character or avatar and turns FuelGrounding off.
    /// </summary>
    private void GroundingClose(Character character, Interactable.ForceInteractionData forceInteractionData)
    {
        if (character != null)
        {
            character.PickUpRope(groundingRope);
        }
        else
        {
            forceInteractionData.PlayerNetworkAvatar.ClientPickUpRope(groundingRope);
        }
        groundingRope.SetConnected(false);
        groundingRope = null;
        FuelGrounding.SetGrounding(false);

        ScenarioSystem.GetInstance().SendEvent(this, Enums.OperationStage.Fuel_GroundingDisconnection);
        planeAudio.GroundingDetachEvent(groundingInteraction.transform);
    }

    /// <summary>
    /// Mirrors ConnectFuelCondition with the roles swapped: a held fuel rope blocks grounding, and
    /// so do carried objects and a running pump.
    /// </summary>
    private bool GroundingCondition(Character character)
    {
        if (character.HasPickupObject())
        {
            return false;
        }
        else if (isTankingUp)
        {
            InteractionPopupsManager.Instance.ShowPopup(Enums.PopUpText.CISTERN_POMP_MUST_BE_DISABLED.ToString(), 2f);
            return false;
        }
        else if (character.GetFuelRope() != null)
        {
            return false;
        }
        else if (character.GetGroundingRope() == null &&
                 groundingRope == null)
        {
            return false;
        }
        else if (character.GetGroundingRope() != null &&
                 groundingRope != null)
        {
            return false;
        }
        else if (character.GetCurrentHeldRope() != null &&
                 groundingRope != null)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// GetDoor returns null when no door has that place; this and the other door shortcuts use its
    /// result without a check.
    /// </summary>
    public void LeftFrontDoorJetwayOpen()
    {
        GetDoor(Enums.DoorPlace.LeftFront).Open();
    }

    public void LeftFrontDoorJetwayClose()
    {
        GetDoor(Enums.DoorPlace.LeftFront).Close();
    }

    /// <summary>
    /// When StairsConnected is true, ConnectedStairs must be set, because its barriers are read
    /// next.
    /// </summary>
    private bool LeftFrontDoorCondition(Character character)
    {
        if (character.HasPickupObject())
        {
            return false;
        }
        else if (StairsConnected.Value == false)
        {
            InteractionPopupsManager.Instance.ShowPopup(Enums.PopUpText.STAIRSCAR_MUST_BE_CONNECTED.ToString(), 2f);
            return false;
        }
        else if (ConnectedStairs.AreBarriersFullyHidden() == false)
        {
            InteractionPopupsManager.Instance.ShowPopup(Enums.PopUpText.STAIRSCAR_BARRIERS_MUST_BE_HIDDEN.ToString(), 2f);
            return false;
        }

        return true;
    }
    
    public void RightBackDoorOpen()
    {
        GetDoor(Enums.DoorPlace.RightBack).Open();
    }

    public void RightBackDoorClose()
    {
        GetDoor(Enums.DoorPlace.RightBack).Close();
    }
    
    /// <summary>
    /// Registers the Chock on the placed graphics, hides the placing interaction and notifies
    /// observers of the list change.
    /// </summary>
    private void PlaceChock(PlaceItemInteraction interaction)
    {
        PlacedChocks.Value.Add(interaction.GetGraphics().GetComponent<Chock>());
        interaction.gameObject.SetActive(false);
        PlacedChocks.NotifyObservers();
    }

    /// <summary>
    /// Gives one Chocks item to the character without touching the plane's chock objects.
    /// </summary>
    public void TakeRightChock(Character character)
    {
        character.AddInventoryItem(Enums.InventoryItem.Chocks, 1);
    }

    /// <summary>
    /// Returns the first cargo with that place, or null.
    /// </summary>
    public Cargo GetCargo(Enums.CargoPlace cargoPlace)
    {
        foreach (var cargo in cargos)
        {
            if (cargo.GetCargoPlace() == cargoPlace)
            {
                return cargo;
            }
        }

        return null;
    }
    
    /// <summary>
    /// Builds a sub-ring with APU on and off pieces, gated by UIManager's PlaneCondition, and links
    /// it to the current ring so the UI can step back.
    /// </summary>
    private void APURingAction()
    {
        Ring lastRing = UIManager.Instance.GetRing();
        Ring ring = UIManager.Instance.CreateRing(null);
        ring.SetCondition(UIManager.Instance.PlaneCondition);
        ring.AddRingPiece(APUCreateTurnOnRingPiece());
        ring.AddRingPiece(APUCreateTurnOffRingPiece());
        ring.InitElements();
        ring.SetPrevRing(lastRing);
        ring.ShowRing();
    }

    private RingPiece APUCreateTurnOnRingPiece()
    {
        RingPiece ringPiece = new RingPiece(APUTurnOnAction, APUTurnOnCondition, (TextManager.GetStaticText("CONTEXT_MENU_APU_TURN_ON")),
            Enums.RingIconType.APUTurnOn);
        return ringPiece;
    }

    /// <summary>
    /// Sends APU_Start, starts the APU with its normal sound, then closes the ring. Does nothing if
    /// the APU is already running.
    /// </summary>
    private void APUTurnOnAction(Ring ring)
    {
        if(isAPUEnabled)
        {
            return;
        }
        
        ScenarioSystem.GetInstance().SendEvent(this, Enums.OperationStage.APU_Start);
        StartAPU(false);
        UIManager.Instance.DestroyRing();
    }

    /// <summary>
    /// Requests Start, which succeeds only from Idle, and closes the ring.
    /// </summary>
    private void EngineTurnOnAction(Ring ring)
    {
        ToggleEngine(true);
        UIManager.Instance.DestroyRing();
    }

    private bool APUTurnOnCondition()
    {
        if (!isAPUEnabled)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Engine start is offered only with a towbar attached and while a start is not already
    /// running.
    /// </summary>
    private bool EngineTurnOnCondition()
    {
        if (connectedTowbar != null && planeEngineState != PlaneEngineState.Start)
        {
            return true;
        }

        return false;
    }

    private RingPiece APUCreateTurnOffRingPiece()
    {
        RingPiece ringPiece = new RingPiece(APUTurnOffAction, APUTurnOffCondition, (TextManager.GetStaticText("CONTEXT_MENU_APU_TURN_OFF")),
            Enums.RingIconType.APUTurnOff);
        return ringPiece;
    }

    /// <summary>
    /// Stopping needs a connected GPU with output. Without it, APU_StopWithOutGPU is sent and a
    /// popup shown; with it, APU_Stop is sent and the APU stops using the configured delay. The
    /// ring closes in both cases.
    /// </summary>
    private void APUTurnOffAction(Ring ring)
    {        
        if (!isAPUEnabled)
        {
            return;
        }
        
        if (!IsGPUConnected() || !connectedGPU.HasOutputOnConnectedCable())
        {
            ScenarioSystem.GetInstance().SendEvent(this, Enums.OperationStage.APU_StopWithOutGPU);
            InteractionPopupsManager.Instance.ShowPopup(Enums.PopUpText.GPU_MUST_BE_CONNECTED.ToString(), 2f);
            UIManager.Instance.DestroyRing();
        }
        else
        {
            ScenarioSystem.GetInstance().SendEvent(this, Enums.OperationStage.APU_Stop);
            StopAPU(false, APUDeactivationDelayTime);
            UIManager.Instance.DestroyRing();
        }
    }

    private bool APUTurnOffCondition()
    {
        if (isAPUEnabled)
        {
            return true;
        }

        return false;
    }
    
    private void WalkaroundRingAction()
    {
        Ring lastRing = UIManager.Instance.GetRing();
        Ring ring = UIManager.Instance.CreateRing(null);
        ring.SetCondition(UIManager.Instance.PlaneCondition);
        ring.AddRingPiece(walkaround.GetRingPiece(Enums.UIRingAction.ConfirmWalkaround));
        ring.InitElements();
        ring.SetPrevRing(lastRing);
        ring.ShowRing();
    }

    
    /// <summary>
    /// Offers a single piece that confirms the fuel task.
    /// </summary>
    private void FuelRingAction()
    {
        var lastRing = UIManager.Instance.GetRing();
        var ring = UIManager.Instance.CreateRing(null);
        ring.SetCondition(UIManager.Instance.PlaneCondition);

        RingPiece pis = new RingPiece(ConfirmFuelTaskAction, ConfirmFuelTaskCondition,
            (TextManager.GetStaticText("CONTEXT_MENU_FUEL_CONFIRM")),
            Enums.RingIconType.FuelTask);
        ring.AddRingPiece(pis);

        ring.InitElements();
        ring.SetPrevRing(lastRing);
        ring.ShowRing();
    }

    private void EngineRingAction()
    {
        Ring lastRing = UIManager.Instance.GetRing();
        Ring ring = UIManager.Instance.CreateRing(null);
        ring.SetCondition(UIManager.Instance.PlaneCondition);

        
        RingPiece ringPieceTurnOn = new RingPiece(EngineTurnOnAction,
            EngineTurnOnCondition,
            TextManager.GetStaticText("CONTEXT_MENU_ENGINE_TURN_ON"),
             Enums.RingIconType.Engine);

        ring.AddRingPiece(ringPieceTurnOn);

        ring.InitElements();
        ring.SetPrevRing(lastRing);
        ring.ShowRing();
    }

    /// <summary>
    /// Closes the ring (argument true) and confirms the fuel task.
    /// </summary>
    private void ConfirmFuelTaskAction(Ring ring)
    {
        UIManager.Instance.DestroyRing(true);
        ScenarioSystem.GetInstance().SendEvent(this, Enums.OperationStage.Fuel_TaskConfirm);
    }

    /// <summary>
    /// Uses SendEvent's return value as a query: the piece is enabled only while the scenario
    /// reports an active fuel task.
    /// </summary>
    private bool ConfirmFuelTaskCondition()
    {
        return ScenarioSystem.GetInstance().SendEvent(this, Enums.OperationStage.Fuel_TaskIsActive);
    }

    /// <summary>
    /// Moves the follow point to pos and places the root behind it, along its new forward, at the
    /// original distance. With distance 20, pos (0, 0, 100) and forward +Z, the root lands at (0,
    /// 0, 80).
    /// </summary>
    public void TeleportPlane(Vector3 pos, Quaternion rot)
    {
        Transform move = vehicleMovement.GetMoving();
        Transform followPoint = vehicleMovement.GetFollowPoint();
        float dis = Vector3.Distance(move.position, followPoint.position);
        followPoint.position = pos;
        move.rotation = rot;
        move.position = pos - (move.forward * dis);
    }

    /// <summary>
    /// Same as the overload above, but keeps the current rotation.
    /// </summary>
    public void TeleportPlane(Vector3 pos)
    {
        Transform move = vehicleMovement.GetMoving();
        Transform followPoint = vehicleMovement.GetFollowPoint();
        float dis = Vector3.Distance(move.position, followPoint.position);
        followPoint.position = pos;
        move.position = pos - (move.forward * dis);
    }

    /// <summary>
    /// Handles BagsUnloaded. A bag already hiding returns true. A bag with this plane's code is
    /// removed from tracking, hidden, and destroyed when hiding completes. A bag of another plane
    /// returns false, as do all other events.
    /// </summary>
    public bool SendEvent(Enums.Event events, object ob)
    {
        switch (events)
        {
            case Enums.Event.BagsUnloaded:
                LuggageBag luggageBag = ob as LuggageBag;
                if (luggageBag.GetDuringCoroutine())
                {
                    return true;
                }

                if (luggageBag.GetPlaneCode().Equals(planeCode))
                {
                    luggageBag.SetDuringCoroutine(true);
                    DropLuggageBag(luggageBag);
                    luggageBag.Hide(DestroyBag);
                    
                    return true;
                }
                
                return false;
        }

        return false;
    }

    private void DestroyBag(object o)
    {
        Destroy((o as LuggageBag).gameObject);
    }

    /// <summary>
    /// Animation clips call this at keyframes to lock and unlock interactions; the back right door
    /// event needs a connected catering car.
    /// </summary>
    public virtual void ReceiveAnimationEvent(Enums.AnimationEvent eventName)
    {
        switch (eventName)
        {
            case Enums.AnimationEvent.PlaneFrontLeftDoorDisableInteraction:
                GetDoor(Enums.DoorPlace.LeftFront).DisableInteraction();
                break;
            case Enums.AnimationEvent.PlaneFrontLeftDoorEnableInteraction:
                GetDoor(Enums.DoorPlace.LeftFront).EnableInteraction();
                break;
            case Enums.AnimationEvent.PlaneGpuPanelDisableInteraction:
                isGpuPanelAnimationInProgress = true;
                break;
            case Enums.AnimationEvent.PlaneGpuPanelEnableInteraction:
                isGpuPanelAnimationInProgress = false;
                break;
            case Enums.AnimationEvent.PlaneBackRightDoorOpened:
                ConnectedCateringCar.Value.SetPlaneDoorState(true);
                break;
            case Enums.AnimationEvent.PlaneFuelPanelEnableInteraction:
                isFuelPanelAnimationInProgress = false;
                break;
            case Enums.AnimationEvent.PlaneFuelPanelDisableInteraction:
                isFuelPanelAnimationInProgress = true;
                break;
        }
    }

    public void EnableWholeMovement()
    {
        vehicleMovement.ToggleVehicleMovement(true);
    }

    public void EnableFollowPointMovement()
    {
        vehicleMovement.ToggleFollowPointMovement(true);
    }

    public void DisableWholeMovement()
    {
        vehicleMovement.ToggleVehicleMovement(false);
    }
    
    public void DisableFollowPointMovement()
    {
        vehicleMovement.ToggleFollowPointMovement(false);
    }

    /// <summary>
    /// Server-authoritative: the server runs the event and replays it on clients, a client ignores
    /// the call, and offline it runs locally.
    /// </summary>
    public void InvokePlanePointReachEvent(Enums.PlanePointReachEvent planePointReachEvent)
    {
        if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
        {
            if (IsServer == false)
            {
                return;
            }
            
            InvokePlanePointReachEventInternal(planePointReachEvent);
            ObserverRpcInvokePlanePointReachEvent(planePointReachEvent);
        }
        else
        {
            InvokePlanePointReachEventInternal(planePointReachEvent);
        }
    }

    [ObserversRpc(ExcludeServer = true)]
    private void ObserverRpcInvokePlanePointReachEvent(Enums.PlanePointReachEvent planePointReachEvent)
    {
        InvokePlanePointReachEventInternal(planePointReachEvent);
    }

    private void InvokePlanePointReachEventInternal(Enums.PlanePointReachEvent planePointReachEvent)
    {
        switch (planePointReachEvent)
        {
            // Thrust reverse plays its sound, opens the first flap stage and subscribes
            // StopThrustReverse to watch speed each frame.
            case Enums.PlanePointReachEvent.PlayThrustReverse:
                planeAudio.PlayThrustReverseEvent();
                SetFlaskFirstStageClientRpc();

                OnUpdate += StopThrustReverse;
                break;
            case Enums.PlanePointReachEvent.DisableFlaps:
                animator.SetBool(FlasksHash, false);
                break;
            case Enums.PlanePointReachEvent.APUStart:
                StartAPU(false);
                break;
            default:
                Debug.LogError("There is no such an event to invoke.");
                break;
        }
    }

    /// <summary>
    /// Reads vehicleMovement's speed, not currentSpeed, which only tracks marshalling speed.
    /// </summary>
    private void StopThrustReverse()
    {
        if (vehicleMovement.GetCurrentSpeed() <= groundedSpeed)
        {
            Animator.SetTrigger(EngineCloseHash);
            OnUpdate -= StopThrustReverse;
        }
    }

    bool pilotsSpawned = false;

    public int AmountLuggageToUnload()
    {
        int count = 0;
        foreach (var cargo in cargos)
        {
            count += cargo.GetLuggageToUnload();
        }

        return count;
    }

    public int GetCurrentLuggageCount()
    {
        int count = 0;
        foreach (var cargo in cargos)
        {
            count += cargo.GetCurrentLuggageCount();
        }

        return count;
    }

    /// <summary>
    /// Only a StairsCar owner reacts; other objects in the area are ignored. The matching unset
    /// handler passes null to clear the link.
    /// </summary>
    private void SetPlaneInRangeOfStairs(CheckObject obj)
    {
        StairsCar stairsCar = obj.GetOwner() as StairsCar;
        if (stairsCar == null) return;
        stairsCar.SetPlaneInRangeToConnect(this);
    }

    private void UnsetPlaneInRangeOfStairs(CheckObject obj)
    {
        StairsCar stairsCar = obj.GetOwner() as StairsCar;
        if (stairsCar == null) return;
        stairsCar.SetPlaneInRangeToConnect(null);
    }

    private void SetPlaneInRangeOfCatering(CheckObject obj)
    {
        CateringCar cateringCar = obj.GetOwner() as CateringCar;
        if (cateringCar == null) return;
        cateringCar.SetPlaneInRangeToConnect(this);
    }

    private void UnsetPlaneInRangeOfCatering(CheckObject obj)
    {
        CateringCar cateringCar = obj.GetOwner() as CateringCar;
        if (cateringCar == null) return;
        cateringCar.SetPlaneInRangeToConnect(null);
    }

    private void SetPlaneInRangeOfJetWay(CheckObject obj)
    {
        JetWayController jetWayController = obj.GetOwner() as JetWayController;
        if (jetWayController == null) return;
        jetWayController.SetPlaneInRangeToConnection(this);
    }

    private void UnsetPlaneInRangeOfJetWay(CheckObject obj)
    {
        JetWayController jetWayController = obj.GetOwner() as JetWayController;
        if (jetWayController == null) return;
        jetWayController.SetPlaneInRangeToConnection(null);
    }
    
    /// <summary>
    /// Lights on while a follow-me is being chased resumes follow point movement and reports
    /// arrival; any other case stops that movement.
    /// </summary>
    public void FollowMeLightsAction(bool isOn)
    {
        if (isOn && followMeChasingEnabled)
        {
            EnableFollowPointMovement();
            onFollowMeArrived?.Invoke();
        }
        else
        {
            DisableFollowPointMovement();
        }
    }
    
    /// <summary>
    /// FollowMeAddCheckAreaCondition has already guaranteed a FollowMeVehicle with a driver and no
    /// current chase, so the cast is used unchecked. Follow movement starts at once if its lights
    /// are on.
    /// </summary>
    private void HandleFollowMeAdded(CheckObject obj)
    {
        chasedFollowMe = obj.GetOwner() as FollowMeVehicle;
        chasedFollowMe.SetGuidedPlane(this);
        followMeChasingEnabled = true;
        onFollowMeArrived?.Invoke();

        if (chasedFollowMe.FollowMeLights)
        {
            EnableFollowPointMovement();
        }
    }

    /// <summary>
    /// Runs when the area empties. The guide link and follow movement end. If the vehicle left with
    /// lights on and more than 120 units away, the out-of-area event and popup fire.
    /// </summary>
    private void HandleFollowMeRemoved()
    {
        chasedFollowMe.SetGuidedPlane(null);
        followMeChasingEnabled = false;
        DisableFollowPointMovement();

        float dist = Vector3.Distance(chasedFollowMe.transform.position, vehicleMovement.GetMoving().position);
        if (chasedFollowMe.FollowMeLights && dist > 120)
        {
            ScenarioSystem.GetInstance().SendEvent(this, Enums.OperationStage.FollowMe_OutOfArea);
            InteractionPopupsManager.Instance.ShowPopup("FOLLOW_ME_TOO_FAR_FROM_PLANE", 3f, PlayerManager.GetInstance(), 0);
        }
        chasedFollowMe = null;
    }
    
    /// <summary>
    /// Admits one follow-me at a time, and only one that has a driver.
    /// </summary>
    private bool FollowMeAddCheckAreaCondition(CheckObject checkObject)
    {
        if (chasedFollowMe != null)
        {
            return false;
        }
        
        FollowMeVehicle followMeVehicle = checkObject.GetOwner() as FollowMeVehicle;
        
        if (followMeVehicle == null)
        {
            return false;
        }

        if (followMeVehicle.GetVehicleController().HasDriver() == false)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Hides the wheel chock, plays its sound, gives a character one Chocks item and runs
    /// chockTaken. The left take does the same, and the front one gives ChocksSmall instead.
    /// </summary>
    private void RightChockTake(Character character, Interactable.ForceInteractionData forceInteractionData)
    {
        rightChock.gameObject.SetActive(false);
        planeAudio.WheelChockEvent(rightChock.transform);
        if (character != null)
        {
            character.AddInventoryItem(Enums.InventoryItem.Chocks, 1);
        }
        chockTaken?.Invoke();
    }
    
    private bool RightChokeTakeCondition(Character character)
    {
        if (character.HasPickupObject())
        {
            return false;
        }
        else if (chockTaken == null)
        {
            return false;
        }

        return true;
    }
    
    private void LeftChockTake(Character character, Interactable.ForceInteractionData forceInteractionData)
    {
        leftChock.gameObject.SetActive(false);
        planeAudio.WheelChockEvent(leftChock.transform);
        if (character != null)
        {
            character.AddInventoryItem(Enums.InventoryItem.Chocks, 1);
        }
        chockTaken?.Invoke();
    }

    private bool LeftChokeTakeCondition(Character character)
    {
        if (character.HasPickupObject())
        {
            return false;
        }
        else if (chockTaken == null)
        {
            return false;
        }

        return true;
    }

    private void FrontChockTake(Character character, Interactable.ForceInteractionData forceInteractionData)
    {
        frontChock.gameObject.SetActive(false);
        planeAudio.WheelChockEvent(frontChocks.transform);
        if (character != null)
        {
            character.AddInventoryItem(Enums.InventoryItem.ChocksSmall, 1);
        }
        chockTaken?.Invoke();
    }

    private bool FrontChokeTakeCondition(Character character)
    {
        if (character.HasPickupObject())
        {
            return false;
        }
        else if (chockTaken == null)
        {
            return false;
        }

        return true;
    }
    
    public void StartDepartureMoving()
    {
        vehicleMovement.StartDepartureMoving();
    }

    public void TowbarConnectStartChecking()
    {
        towbarConnect.StartChecking();
    }
    
    /// <summary>
    /// Tells the towbar it may connect and sets the check object's action, so activating it
    /// attaches this plane.
    /// </summary>
    private void TowbarConnectAdded(CheckObject checkObject)
    {
        Towbar towbar = (checkObject.GetOwner() as Towbar);
        towbar.CanBeConnected();
        checkObject.SetAction(TowbarConnectAddPlane);
    }
    
    private void TowbarConnectRemove(CheckObject checkObject)
    {
        Towbar towbar = (checkObject.GetOwner() as Towbar);
        towbar.CannotBeConnected();
    }
    
    /// <summary>
    /// Accepts a towbar whose forward is within about 36.9 degrees of the front wheel's forward:
    /// for unit vectors, a dot product above 0.8 means the cosine of the angle is above 0.8.
    /// </summary>
    private bool TowbarConnectCondition(CheckObject checkObject)
    {
        Debug.Log(Vector3.Dot(GetFrontWheel().forward, checkObject.transform.forward));
        if (Vector3.Dot(GetFrontWheel().forward, checkObject.transform.forward) > 0.8f)
        {
            return true;
        }

        return false;
       
    }

    private bool TowbarConnectAddPlane(CheckObject checkObject)
    {
        Towbar towbar = (checkObject.GetOwner() as Towbar);
        towbar.SetPlane(this);
        return true;
    }

    public void StartStairsCheck()
    {
        stairsConnectionArea.StartChecking();
    }
    
    public void StopStairsCheck()
    {
        stairsConnectionArea.StopChecking();
    }

    public void ClearStairsCheck()
    {
        stairsConnectionArea.ClearAll();
    }

    public void StartCateringCheck()
    {
        cateringConnectionArea.StartChecking();
    }

    public void StopCateringCheck()
    {
        cateringConnectionArea.StopChecking();
    }

    public void ClearCateringCheck()
    {
        cateringConnectionArea.ClearAll();
    }

    public void StartJetWayCheck()
    {
        jetWayConnectionArea.StartChecking();
    }

    public void StopJetWayCheck()
    {
        jetWayConnectionArea.StopChecking();
    }

    public void ClearJetWayCheck()
    {
        jetWayConnectionArea.ClearAll();
    }

    public void StartPassengerDespawnArea()
    {
        passengerDespawnArea.StartChecking();
    }

    public void StopPassengerDespawnArea()
    {
        passengerDespawnArea.StopChecking();
    }

    /// <summary>
    /// The counted flag makes each passenger count once toward PassengerLoadIn before it despawns;
    /// AddPassengerForce applies the same rule without the area.
    /// </summary>
    private void PassengerDespawnAreaAdded(CheckObject checkObject)
    {
        NPCCharacter npcCharacter = checkObject.GetOwner() as NPCCharacter;
        if (npcCharacter.GetCounted() == false)
        {
            npcCharacter.SetCounted(true);
            ScenarioSystem.GetInstance().SendEvent(this, Enums.OperationStage.PassengerLoadIn);
            npcCharacter.Despawn();
        }
    }

    public void AddPassengerForce(NPCCharacter npc)
    {
        if (npc.GetCounted() == false)
        {
            npc.SetCounted(true);
            ScenarioSystem.GetInstance().SendEvent(this, Enums.OperationStage.PassengerLoadIn);
            npc.Despawn();
        }
    }
 
    /// <summary>
    /// Follow point movement stays off until a follow-me with lights on enters the area;
    /// StopFollowMeCheck turns it back on.
    /// </summary>
    public void StartFollowMeCheck()
    {
        followMeCheckArea.StartChecking();
        DisableFollowPointMovement();
        vehicleMovement.SetFollowMeMovement(true);
    }

    public void StopFollowMeCheck()
    {
        followMeCheckArea.StopChecking();
        EnableFollowPointMovement();
        vehicleMovement.SetFollowMeMovement(false);
    }

    public void FollowMeSetForceWholeAreaChecking(bool state)
    {
        followMeCheckArea.SetForceWholeAreaChecking(state);
    }
    
    public void PassFollowMePathPoints(Crossroad.FollowMeCrossroadPoints pathPoints)
    {
        if (!followMeChasingEnabled)
        {
            return;
        }
        
        onFollowMePathPointsPassed?.Invoke(pathPoints);
    }
    
    public void WalkaroundStart()
    {
        walkaround.Start();
    }
    
    public void WalkaroundStop()
    {
        walkaround.Stop();
    }
    
    public int WalkaroundGetItemsToCheckQuantity()
    {
        return walkaround.GetItemsToCheckQuantity();
    }

    [ObserversRpc]
    public void ObserverRpcWalkaroundSpawnPickableItems(SingleInteraction singleInteraction)
    {
        walkaround.ClientSpawnPickableItems(singleInteraction);
    }
    
    /// <summary>
    /// A client asks the server, which replays the disconnect on all observers; offline it runs
    /// directly. The internal step unlocks the towbar, unfreezes the vehicle and force-closes its
    /// locking mechanism, and does nothing when no towbar is attached.
    /// </summary>
    public void DisconnectTowbar()
    {
        if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
        {
            DisconnectTowbarServerRpc();
        }
        else
        {
            DisconnectTowbarInternal();
        }
    }

    [ServerRpc(RequireOwnership = false)]
    private void DisconnectTowbarServerRpc()
    {
        DisconnectTowbarObserversRpc();
    }
    
    [ObserversRpc]
    private void DisconnectTowbarObserversRpc()
    {
        DisconnectTowbarInternal();
    }

    private void DisconnectTowbarInternal()
    {
        if (connectedTowbar == null) return;
        connectedTowbar.ToggleLockTowbarInteractions(false);
        connectedTowbar.UnFreezeVehicle();
        connectedTowbar.GetLockingMechanism()
            .ForceInteractionClose(Enums.Interaction.First, new Interactable.ForceInteractionData());
    }

    [ObserversRpc]
    public void ObserverRpcWalkaroundMakeRandomActions(float randomValue, int cargoIndex)
    {
        walkaround.ClientMakeRandomActions(randomValue, cargoIndex);
    }

    /// <summary>
    /// Plays the door sound for any door. Only the front left door changes DoorsOpen and sends the
    /// stairs confirmation event; CloseDoor follows the same rule.
    /// </summary>
    public void OpenDoor(Enums.DoorPlace doorPlace, Transform trans)
    {
        planeAudio.DoorOpenEvent(trans);

        if (doorPlace == Enums.DoorPlace.LeftFront)
        {
            DoorsOpen.Value = true;
            ScenarioSystem.GetInstance().SendEvent(this, Enums.OperationStage.ConnectStairs_ConfirmDoorsOpening);
        }
    }

    public void CloseDoor(Enums.DoorPlace doorPlace, Transform trans)
    {
        planeAudio.DoorCloseEvent(trans);

        if (doorPlace == Enums.DoorPlace.LeftFront)
        {
            DoorsOpen.Value = false;
            ScenarioSystem.GetInstance().SendEvent(this, Enums.OperationStage.DisconnectStairs_ConfirmDoorsClosing);
        }
    }

    public PlaneDoor GetDoor(Enums.DoorPlace doorPlace)
    {
        foreach (var door in planeDoors)
        {
            if (door.GetDoorPlace() == doorPlace)
            {
                return door;
            }
        }

        return null;
    }

    public List<PassengerAudioArea> GetPassengerAudioAreas() => passengerAudioAreas;

    public void PushbackDisableColliders()
    {
        for (var i = 0; i < collidersToDisableDuringPushback.Length; i++)
        {
            collidersToDisableDuringPushback[i].enabled = false;
        }
    }

    /// <summary>
    /// Caches the physics object's NetworkObject and Rigidbody, registers it with the NWH
    /// TrailerHitchModule, links it back to the plane and starts following it each frame.
    /// CompletePushback undoes these steps.
    /// </summary>
    public void PreparePushbackMode(PlanePushbackPhysics physics)
    {
        planePushbackPhysics = physics;
        planePushbackPhysicsNetworkObject = physics.GetComponent<NetworkObject>();
        planePushbackRigidbody = physics.GetComponent<Rigidbody>();

        TrailerHitchModule.AddTrailer(planePushbackPhysics.GetComponent<NWH.VehiclePhysics2.Modules.Trailer.TrailerModuleWrapper>());

        planePushbackPhysics.Plane = this;
        OnUpdate += FollowPushbackPhysics;
    }

    /// <summary>
    /// In multiplayer the server gives this plane to whoever owns the physics object. The rigidbody
    /// is kinematic on every peer except that owner, so only one peer simulates it, and only the
    /// plane's owner copies the pose. The plane root takes the physics position plus
    /// pushbackOffset, and the physics rotation followed by pushbackRotationOffset.
    /// </summary>
    private void FollowPushbackPhysics()
    {
        if (LocalNetworkManager.GetInstance().MultiplayerEnabled &&
            InstanceFinder.IsServer &&
            Owner != planePushbackPhysicsNetworkObject.Owner)
        {
            GiveOwnership(planePushbackPhysicsNetworkObject.Owner);
        }

        if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
        {
            if (!planePushbackPhysicsNetworkObject.IsOwner &&
                !planePushbackRigidbody.isKinematic)
            {
                planePushbackRigidbody.isKinematic = true;
            }
        
            if (planePushbackPhysicsNetworkObject.IsOwner &&
                planePushbackRigidbody.isKinematic)
            {
                planePushbackRigidbody.isKinematic = false;
            }
            
            if (!IsOwner)
                return;
        }

        GetMoving().position = planePushbackPhysics.transform.position + pushbackOffset;
        GetMoving().rotation = planePushbackPhysics.transform.rotation * Quaternion.Euler(pushbackRotationOffset);
    }

    /// <summary>
    /// Stops following and unregisters the trailer. In multiplayer the server also removes
    /// ownership and despawns the physics object over the network; then the object is destroyed
    /// locally on whichever peer runs this.
    /// </summary>
    public void CompletePushback()
    {
        OnUpdate -= FollowPushbackPhysics;
        TrailerHitchModule.RemoveTrailer(planePushbackPhysics.GetComponent<NWH.VehiclePhysics2.Modules.Trailer.TrailerModuleWrapper>());

        if (LocalNetworkManager.GetInstance().MultiplayerEnabled && InstanceFinder.IsServer)
        {
            RemoveOwnership();
            Despawn(planePushbackPhysics.gameObject, FishNet.Object.DespawnType.Destroy);
        }
        
        Destroy(planePushbackPhysics.gameObject);
    }

    /// <summary>
    /// Returns the first place registered for that state, or null.
    /// </summary>
    public Transform GetPushbackPlace(Enums.PushbackState state)
    {
        foreach (var pushbackTarget in pushbackPlaces)
        {
            if (pushbackTarget.GetState() == state)
            {
                return pushbackTarget.GetPlace();
            }
        }

        return null;
    }

    public void StartVehicleFreeArea()
    {
        vehicleFreeArea.StartChecking();
    }

    public void StopVehicleFreeArea()
    {
        vehicleFreeArea.StopChecking();
    }

    public void SetVehicleFreeAreaAdded(Delegates.AreaAction checkAction)
    {
        vehicleFreeArea.SetAddedAction(checkAction);
    }
    
    public void SetVehicleFreeAreaRemoved(Delegates.AreaAction checkAction)
    {
        vehicleFreeArea.SetRemovedAction(checkAction);
    }

    public void SetVehicleFreeAreaAllRemoved(Action action)
    {
        vehicleFreeArea.SetAllRemovedAction(action);
    }

    public List<CheckObject> VehicleFreeAreaSubscribed()
    {
        return vehicleFreeArea.GetSubscribedObject();
    }

    /// <summary>
    /// Because &amp;&amp; binds before ||, top checking starts when this is a PlaneNeo with the
    /// unicorn achievement locked, or whenever the wizard achievement is locked. Bollards are
    /// admitted into cargo check areas while the hitchhiker achievement is locked, so
    /// CheckBollardInCargo can see them.
    /// </summary>
    private void UpdateAchievements()
    {
        if(this is PlaneNeo && !PlatformManager.GetInstance().AchievementUnlocked(Enums.Achievement.ACH_UNICORN) ||
           !PlatformManager.GetInstance().AchievementUnlocked(Enums.Achievement.ACH_WIZZARD))
        {
            topCheckArea.StartChecking();
        }

        if (!PlatformManager.GetInstance().AchievementUnlocked(Enums.Achievement.ACH_HITCHHIKER))
        {
            foreach (var cargo in cargos)
            {
                cargo.GetCheckArea().AddAllowed(Enums.AreaObject.Bollard);
            }
        }
    }

    /// <summary>
    /// Each new bollard on top restarts the 2 second timer and becomes the object that must still
    /// be there when the timer ends.
    /// </summary>
    private void BollardOnTopAdded(CheckObject checkObject)
    {
        topCheckAreaObj = checkObject;
        if (bollardOnTopCoroutine != null)
        {
            StopCoroutine(bollardOnTopCoroutine);
        }

        bollardOnTopCoroutine = StartCoroutine(BollardOnTopCoroutine(2f));
    }

    /// <summary>
    /// Only bollards that are not being carried count.
    /// </summary>
    private bool TopCheckAreaConditon(CheckObject checkObject)
    {
        Bollard bollard = checkObject.GetOwner() as Bollard;
        if (bollard != null && !bollard.PickedUp)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// If the last bollard that entered is still in the area after the wait, the achievement for
    /// this plane type unlocks and top checking stops.
    /// </summary>
    private IEnumerator BollardOnTopCoroutine(float time)
    {
        yield return new WaitForSeconds(time);

        List<CheckObject> subscribed = topCheckArea.GetSubscribedObject();
        if (subscribed.Count != 0 && topCheckAreaObj != null)
        {
            foreach (var checkObject in subscribed)
            {
                if (checkObject.Equals(topCheckAreaObj))
                {
                    UnlockBollardOnTopAchievement();
                    topCheckArea.StopChecking();
                }
            }
        }

        bollardOnTopCoroutine = null;
    }

    private void UnlockBollardOnTopAchievement()
    {
        if (this is PlaneNeo)
        {
            PlatformManager.GetInstance().UnlockAchievement(Enums.Achievement.ACH_UNICORN);
        }
        else
        {
            PlatformManager.GetInstance().UnlockAchievement(Enums.Achievement.ACH_WIZZARD);
        }
    }

    /// <summary>
    /// Runs at departure: any bollard inside any cargo area unlocks the hitchhiker achievement.
    /// Skipped once that achievement is unlocked.
    /// </summary>
    private void CheckBollardInCargo()
    {
        if (PlatformManager.GetInstance().AchievementUnlocked(Enums.Achievement.ACH_HITCHHIKER))
        {
            return;
        }

        foreach (var cargo in cargos)
        {
            List<CheckObject> subscribed = cargo.GetCheckArea().GetSubscribedObject();
            if (subscribed.Count == 0)
            {
                continue;
            }

            foreach (var checkObject in subscribed)
            {
                if (checkObject.GetOwner() as Bollard != null)
                {
                    PlatformManager.GetInstance().UnlockAchievement(Enums.Achievement.ACH_HITCHHIKER);
                }
            }
        }
    }

    [ContextMenu("OpenLeftDoor")]
    public void CheatDoorOpen()
    {
        GetDoor(Enums.DoorPlace.LeftFront).Open();
    }

    [ContextMenu("CloseLeftDoor")]
    public void CheatDoorClose()
    {
        GetDoor(Enums.DoorPlace.LeftFront).Close();
    }

    /// <summary>
    /// Editor shortcuts; each needs a cargo with the named place, since GetCargo may return null.
    /// </summary>
    [ContextMenu("StartUnloadingBack")]
    public void CheatLuggageBack()
    {
        GetCargo(Enums.CargoPlace.Back).CalculateLuggageCount(true, 0);
        GetCargo(Enums.CargoPlace.Back).SpawnLuggages();
    }

    [ContextMenu("StartUnloadingFront")]
    public void CheatLuggageFront()
    {
        GetCargo(Enums.CargoPlace.Front).CalculateLuggageCount(true, 0);
        GetCargo(Enums.CargoPlace.Front).SpawnLuggages();
    }

    [ContextMenu("OpenBackCargo")]
    public void CheatOpenBackCargo()
    {
        GetCargo(Enums.CargoPlace.Back).CheatOpenDoor();
    }

    [ContextMenu("CloseBackCargo")]
    public void CheatCloseBackCargo()
    {
        GetCargo(Enums.CargoPlace.Back).CheatCloseDoor();
    }

    [ContextMenu("OpenFrontCargo")]
    public void CheatOpenFrontCargo()
    {
        GetCargo(Enums.CargoPlace.Front).CheatOpenDoor();
    }

    [ContextMenu("CloseFrontCargo")]
    public void CheatCloseFrontCargo()
    {
        GetCargo(Enums.CargoPlace.Front).CheatCloseDoor();
    }

    /// <summary>
    /// Zeroes the unload targets, hands the tracked bags to the scenario with the plane code as
    /// sender, then clears the list without destroying the bags.
    /// </summary>
    [ContextMenu("CompleteLuggageUnload")]
    public void CheatCompleteLuggageUnload()
    {
        foreach (var cargo in cargos)
        {
            cargo.SetLuggageToUnload(0);
        }

        ScenarioSystem.GetInstance().SendEvent(planeCode, Enums.OperationStage.Luggage_CheatAllBagsLoadedToTerminal, luggageBags);
        luggageBags.Clear();
    }

    /// <summary>
    /// Zeroes the load targets and makes each cargo re-send its open state.
    /// </summary>
    [ContextMenu("CompleteLuggageLoad")]
    public void CheatCompleteLuggageLoad()
    {
        foreach (var cargo in cargos)
        {
            cargo.SetLuggagesToLoad(0);
            cargo.CheatNotifyIsOpen();
        }
    }

    [ContextMenu("Complete current task")]
    public void CheatCompleteCurrentTask()
    {
        ScenarioSystem.GetInstance().SendEvent(this, Enums.OperationStage.CompleteCurrentTask);
    }

    /// <summary>
    /// Runs the thrust reverse event through the same server-authoritative path used in gameplay.
    /// </summary>
    [ContextMenu("PlayThrustReverse_Test")]
    private void PlayThrustReverse_Test()
    {
        InvokePlanePointReachEvent(Enums.PlanePointReachEvent.PlayThrustReverse);
    }
}
