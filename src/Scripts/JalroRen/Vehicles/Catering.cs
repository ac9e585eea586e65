/*
 * Controls a catering truck whose cargo box is raised and lowered by a normalized animationTime (0
 * to 1), which is fed to the Animator each frame. The box can only move once the stop pipes have
 * finished extending. It can connect to an in-range plane once it is high enough. Loading starts
 * only after both the plane door and the box have reported open, and each finished case cycle is
 * reported to the scenario system. Connect, disconnect and stop-pipe changes run locally first and
 * are then repeated on the other clients through observer RPCs that exclude the server.
 */
using FishNet.Object;
using FishNet.Object.Synchronizing;
using JalroRen.Scenarios;
using JalroRen.UI;
using UnityEngine;

namespace JalroRen.Vehicles
{
    public class CateringCar : NetworkBehaviour, IAnimatorControl, IAnimationReceiver
    {
        /// <summary>
        /// Minimum animationTime at which the box counts as level with the plane. At the default
        /// packRiseSpeed of 0.25 per second, rising from 0 takes about 2.08 seconds to reach it.
        /// </summary>
        private const float CateringBoxCorrectPosition = 0.52f;
        
        /// <summary>
        /// Parameter hashes are computed once and shared by both animators, which avoids a string
        /// lookup on every SetFloat or SetBool call.
        /// </summary>
        private static readonly int TimeHash = Animator.StringToHash("Time");
        private static readonly int OpenHash = Animator.StringToHash("Open");
        
        [SerializeField] private Animator anim;
        [SerializeField] private Animator doorAnim;
        
        [Header("Interactions")]
        [SerializeField] private BoolValue isProppedUp;
        [SerializeField] private Transform stopPipe;
        /// <summary>
        /// The local positions the stop pipe is tweened between, taking stopPipeTransitionTime
        /// seconds each way.
        /// </summary>
        [SerializeField] private Vector3 stopPipeRestPos;
        [SerializeField] private Vector3 stopPipeUsePos;
        [SerializeField] private float stopPipeTransitionTime = 1f;
        [SerializeField] private Transform connectPoint;
        
        /// <summary>
        /// Checked on every rise and lower step. The connection-line casts are checked only while
        /// rising with the box at or above CateringBoxCorrectPosition.
        /// </summary>
        [SerializeField] private BoxCast[] boxCasts;
        [SerializeField] private BoxCast[] boxCastConnectionLine;
        [SerializeField] private float collisionCheckingDistance = 0.2f;
        /// <summary>
        /// Change in animationTime per second. Because the full range is 0 to 1, the default 0.25
        /// gives a four-second full travel.
        /// </summary>
        [SerializeField] private float packRiseSpeed = 0.25f;

        [SerializeField] private VehicleConnectionLamps connectionLamps;
        [SerializeField] private CarDashboardSetter dashboardSetter;
        [SerializeField] private PathMovement casePathMovement;
        
        /// <summary>
        /// Written through SetPlaneInRangeToConnect. On clients the change hook only mirrors the
        /// lamp state and does not set up case movement.
        /// </summary>
        [SyncVar(OnChange = nameof(HandlePlaneInRangeToConnectChange))]
        [HideInInspector] public Plane planeInRangeToConnect;
        /// <summary>
        /// Set independently on each peer by ConnectToPlaneInternal and
        /// DisconnectFromPlaneInternal, whether they run directly or through an RPC.
        /// </summary>
        private bool isConnected;
        
        /// <summary>
        /// True while a stop-pipe tween runs. It blocks further toggles and any box movement until
        /// the tween completes.
        /// </summary>
        private bool stopPipesAreMoving;
        /// <summary>
        /// Only DisconnectFromPlane checks this; connecting and box movement ignore it.
        /// </summary>
        private bool locked;
        /// <summary>
        /// Normalized box height. RiseUp and RiseDown keep it clamped to 0..1 and push it to the
        /// Animator "Time" float; this class does not sync it over the network.
        /// </summary>
        private float animationTime;

        [SerializeField] private Transform CateringFloor;

        private VehicleController vehicleController;
        
        private System.Action onDisconnection;

        #region Catering Check Events

        /// <summary>
        /// Loading needs both this flag and boxOpened. Setting either to true retries the start, so
        /// the order of the two events does not matter.
        /// </summary>
        public void SetPlaneDoorState(bool opened)
        {
            planeDoorOpened = opened;
            if (opened) TryStartLoading();
        }

        private bool planeDoorOpened;

        /// <summary>
        /// Reached through ReceiveAnimationEvent when the box-opened animation event fires.
        /// </summary>
        private void SetBoxState(bool opened) // Called by Animation Event [Server+Client]
        {
            boxOpened = opened;
            if (opened) TryStartLoading();
        }
        
        /// <summary>
        /// Cleared only by StopLoading, so a later loading run needs a new box-opened event.
        /// </summary>
        private bool boxOpened;

        #endregion --
        
        /// <summary>
        /// keepAnimatorStateOnDisable is set before disabling so that re-enabling continues from
        /// the current pose rather than the default state.
        /// </summary>
        public void ToggleAnimators(bool state)
        {
            anim.keepAnimatorStateOnDisable = true;
            anim.enabled = state;

            doorAnim.keepAnimatorStateOnDisable = true;
            doorAnim.enabled = state;
        }

        /// <summary>
        /// Because RiseUp and RiseDown clamp to exactly 0 or 1, the end states match precisely. For
        /// example, 0.4 gives Middle, 1 gives Maximal and 0 gives Minimal.
        /// </summary>
        public Enums.PositionState GetCargoPosition()
        {
            if (animationTime <= 0f) return Enums.PositionState.Minimal;
            if (animationTime >= 1f) return Enums.PositionState.Maximal;
            if (animationTime > 0f) return Enums.PositionState.Middle;
            return Enums.PositionState.Middle;
        }

        public bool IsProppedUp() => isProppedUp.ObservableValue.Value;
        public bool IsConnectedToPlane() => isConnected;
        public bool IsInRangeToConnect() => planeInRangeToConnect != null;

        public void SetVehicleController(VehicleController vehicleController)
        {
            this.vehicleController = vehicleController;
        }

        /// <summary>
        /// Lamps are initialized with this car before any range or connection state is applied to
        /// them.
        /// </summary>
        public override void Awake()
        {
            connectionLamps.Initialize(this);
        }

        /// <summary>
        /// Beyond storing the plane in the SyncVar, this updates the lamps and either builds the
        /// case path from the plane's points with the CateringNPC prefab or destroys it. The change
        /// hook skips the server, so the lamps on this side are set here.
        /// </summary>
        public void SetPlaneInRangeToConnect(Plane plane)
        {
            planeInRangeToConnect = plane;
            if (plane != null)
            {
                connectionLamps.SetInRangeState();
                casePathMovement.Initialize(this, plane.GetCateringCasePathMovementPoints(), Enums.Prefab.CateringNPC);
                casePathMovement.OnOneMovementCycleDone = HandleOneMovementCycleDone;
            }
            else
            {
                connectionLamps.SetOutOfRangeState();
                casePathMovement.Destroy();
            }
        }
        
        /// <summary>
        /// Runs only on clients and touches only the lamps, so casePathMovement is left unchanged
        /// there.
        /// </summary>
        private void HandlePlaneInRangeToConnectChange(Plane prev, Plane next, bool isServer)
        {
            if (isServer) return;
            if (next != null)
            {
                connectionLamps.SetInRangeState();
            }
            else
            {
                connectionLamps.SetOutOfRangeState();
            }
        }
        
        /// <summary>
        /// Passes the running count of finished cycles to the scenario, tagged with the plane
        /// currently in range.
        /// </summary>
        private void HandleOneMovementCycleDone(int movementCyclesDoneQuantity)
        {
            ScenarioSystem.GetInstance().SendEvent(planeInRangeToConnect, Enums.OperationStage.Catering_OneCaseLoaded, movementCyclesDoneQuantity);
        }

        public void SetOnCateringDisconnection(System.Action action)
        {
            onDisconnection = action;
        }
        
        private void OnDrawGizmos()
        {
            casePathMovement.DrawGizmos();
        }

        /// <summary>
        /// Ignored while the pipes are moving. Retracting is refused with a five-second popup while
        /// the pipes are propped and the box is above 0. The current propped value is passed as
        /// "hide", so propped pipes retract and unpropped pipes extend. Only the server forwards
        /// the change to observers.
        /// </summary>
        public void ToggleStopPipesServerRpc()
        {
            if(stopPipesAreMoving) return;

            if (isProppedUp.ObservableValue.Value && animationTime > 0f)
            {
                InteractionPopupsManager.Instance.ShowPopup(Enums.PopUpText.SUPPORTS_LOCKED, 5f, this);
                return;
            }
            
            ToggleStopPipes(isProppedUp.ObservableValue.Value);

            if (IsServer) ObserverRpcToggleStopPipes(isProppedUp.ObservableValue.Value);
        }

        /// <summary>
        /// Runs on clients only, because the server has already applied the change locally before
        /// sending.
        /// </summary>
        [Server]
        [ObserversRpc(ExcludeServer = true)]
        private void ObserverRpcToggleStopPipes(bool hide)
        {
            ToggleStopPipes(hide);
        }

        /// <summary>
        /// When retracting, the dashboard turns off and isProppedUp clears only after the tween
        /// ends. When extending, the dashboard turns on at once but isProppedUp is set only after
        /// the tween, so the box stays locked until the pipes are fully down.
        /// </summary>
        private void ToggleStopPipes(bool hide)
        {
            if (hide)
            {
                vehicleController.GetVehicleAudio().PlayCateringSupportsOffEvent();
                stopPipesAreMoving = true;
                LeanTween.moveLocal(stopPipe.gameObject, stopPipeRestPos, stopPipeTransitionTime).setOnComplete(() =>
                {
                    isProppedUp.ObservableValue.Value = false;
                    stopPipesAreMoving = false;
                
                    dashboardSetter.Use(false);
                });
            }
            else
            {
                vehicleController.GetVehicleAudio().PlayCateringSupportsOnEvent();
                stopPipesAreMoving = true;
                dashboardSetter.Use(true);
                LeanTween.moveLocal(stopPipe.gameObject, stopPipeUsePos, stopPipeTransitionTime).setOnComplete(() =>
                {
                    isProppedUp.ObservableValue.Value = true;
                    stopPipesAreMoving = false;
                });
            }
        }
        
        /// <summary>
        /// Expected to be called once per frame, since the step uses Time.deltaTime. Every failed
        /// check calls DisableCatering to end the action. At animationTime 0.6 the connection-line
        /// casts are also checked, so the box cannot rise into the plane.
        /// </summary>
        public void RiseUp()
        {
            bool invalidConditions = stopPipesAreMoving || !isProppedUp.ObservableValue.Value || isConnected;
            if (invalidConditions || CheckCollision(Vector3.up, boxCasts))
            {
                vehicleController.DisableCatering();
                return;
            }
            
            if (IsCateringBoxInTheCorrectPosition()) 
            {
                if(CheckCollision(Vector3.up, boxCastConnectionLine))
                {
                    vehicleController.DisableCatering();
                    return;
                }
            }

            animationTime += packRiseSpeed * Time.deltaTime;
            anim.SetFloat(TimeHash, animationTime);

            // An overshoot is clamped and stops the action. For example, 0.99 + 0.25 × 0.05 =
            // 1.0025 becomes 1.
            if (animationTime > 1f)
            {
                animationTime = 1f;
                vehicleController.DisableCatering();
            }
        }
        
        /// <summary>
        /// Mirrors RiseUp but checks only the downward box casts; the connection-line casts do not
        /// apply when lowering.
        /// </summary>
        public void RiseDown()
        {
            if (stopPipesAreMoving || !isProppedUp.ObservableValue.Value || isConnected || CheckCollision(Vector3.down, boxCasts))
            {
                vehicleController.DisableCatering();
                return;
            }
            
            animationTime -= packRiseSpeed * Time.deltaTime;
            anim.SetFloat(TimeHash, animationTime);
            
            if (animationTime < 0f)
            {
                animationTime = 0f;
                vehicleController.DisableCatering();
            }
        }

        /// <summary>
        /// No sound when the box is already at the top; PlayRisePlatformDownAudio does the same at
        /// the bottom.
        /// </summary>
        public void PlayRisePlatformUpAudio()
        {
            if(Mathf.Approximately(animationTime, 1)) return;
            
            PlayRisePlatformAudio();
        }
        
        public void PlayRisePlatformDownAudio()
        {
            if(Mathf.Approximately(animationTime, 0)) return;
            
            PlayRisePlatformAudio();
        }

        public void PlayRisePlatformAudio()
        {
            vehicleController.GetVehicleAudio().PlayRisePlatformEvent();
        }
        
        public void StopRisePlatformAudio()
        {
            vehicleController.GetVehicleAudio().StopRisePlatformEvent();
        }

        /// <summary>
        /// Requires a plane in range, propped pipes and the box at or above 0.52. The connection is
        /// applied locally first and then repeated on the other clients.
        /// </summary>
        public void TryConnectToPlane()
        {
            if (planeInRangeToConnect == null) return;
            if (!isProppedUp.ObservableValue.Value) return;
            if (!IsCateringBoxInTheCorrectPosition()) return;

            ConnectToPlaneInternal();
            ObserverRpcConnectToPlane();
        }

        [ObserversRpc(ExcludeServer = true)]
        private void ObserverRpcConnectToPlane()
        {
            ConnectToPlaneInternal();
        }
        
        /// <summary>
        /// Opens both animators and registers this car on the plane. Both connection positions are
        /// passed to ScoreSystem, which scores the connection. planeInRangeToConnect must be
        /// non-null here.
        /// </summary>
        private void ConnectToPlaneInternal()
        {
            anim.SetBool(OpenHash, true);
            doorAnim.SetBool(OpenHash, true);

            vehicleController.GetVehicleAudio().PlayCateringDoorOpenEvent(CateringFloor.position);

            isConnected = true;
            planeInRangeToConnect.ConnectedCateringCar.Value = this;
            connectionLamps.SetConnectedState();

            ScoreSystem.Instance.AddConnectionPointsToDefault(Enums.ScoreSystemAction.Catering_Connection,
                Enums.AreaObject.CateringPlaneConnection, planeInRangeToConnect.GetConnectionPoint(Enums.AreaObject.CateringPlaneConnection), connectPoint.position);
        }

        /// <summary>
        /// A locked car ignores disconnect requests; otherwise this runs locally and then on the
        /// other clients.
        /// </summary>
        public void DisconnectFromPlane()
        {
            if(locked) return;
            
            DisconnectFromPlaneInternal();
            ObserverRpcDisconnectFromPlane();
        }
        
        [ObserversRpc(ExcludeServer = true)]
        private void ObserverRpcDisconnectFromPlane()
        {
            DisconnectFromPlaneInternal();
        }
        
        /// <summary>
        /// The lamps go back to in-range because the plane is still in range. onDisconnection runs
        /// before the plane's catering check is cleared, and planeInRangeToConnect must be
        /// non-null.
        /// </summary>
        private void DisconnectFromPlaneInternal()
        {
            vehicleController.GetVehicleAudio().PlayCateringDoorCloseEvent(CateringFloor.position);
            
            doorAnim.SetBool(OpenHash, false);
            anim.SetBool(OpenHash, false);
            connectionLamps.SetInRangeState();
            isConnected = false;
            planeInRangeToConnect.ConnectedCateringCar.Value = null;
            
            onDisconnection?.Invoke();

            planeInRangeToConnect.ClearCateringCheck();
        }

        /// <summary>
        /// Stops at the first cast that hits and draws it in red. An empty array always returns
        /// false.
        /// </summary>
        private bool CheckCollision(Vector3 direction, BoxCast[] boxCastsToCheck)
        {
            foreach (var c in boxCastsToCheck)
            {
                if (c.Check(direction, collisionCheckingDistance, VehicleController.CollisionLayer))
                {
                    c.Draw(direction, collisionCheckingDistance, Color.red);
                    return true;
                }
            }

            return false;
        }

        private bool IsCateringBoxInTheCorrectPosition()
        {
            return animationTime >= CateringBoxCorrectPosition;
        }

        /// <summary>
        /// In multiplayer only the server proceeds, while single-player runs locally. Both open
        /// flags must be set. The vehicle is then frozen before the cases start moving.
        /// </summary>
        private void TryStartLoading()
        {
            if (LocalNetworkManager.GetInstance().MultiplayerEnabled &&
                !IsServer) return;
            
            if (!planeDoorOpened || !boxOpened) return;

            vehicleController.NWH_Addon.FreezeVehicle();
            casePathMovement.StartObjectMovement();
            vehicleController.GetVehicleAudio().PlayCateringLoadingEvent(CateringFloor);
        }

        /// <summary>
        /// Uses the same server-only rule as TryStartLoading. It resets both open flags so the next
        /// loading run waits for both events again.
        /// </summary>
        public void StopLoading()
        {
            if (LocalNetworkManager.GetInstance().MultiplayerEnabled &&
                !IsServer) return;
            
            vehicleController.NWH_Addon.UnfreezeVehicle();
            casePathMovement.StopObjectMovement();
            vehicleController.GetVehicleAudio().StopCateringLoadingEvent();
            planeDoorOpened = false;
            boxOpened = false;
        }

        public void Lock()
        {
            locked = true;
        }
        
        public void Unlock()
        {
            locked = false;
        }

        /// <summary>
        /// Only CateringBoxOpened is handled; any other event is ignored.
        /// </summary>
        public void ReceiveAnimationEvent(Enums.AnimationEvent eventName)
        {
            if (eventName == Enums.AnimationEvent.CateringBoxOpened) SetBoxState(true);
        }
    }
}
