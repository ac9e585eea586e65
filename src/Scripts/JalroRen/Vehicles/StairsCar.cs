/*
 * Drives a networked stair vehicle that raises and lowers its stairs, props itself on stop pipes
 * and docks to a nearby Plane. Public actions first run locally; when this instance is the server,
 * it repeats them on clients through observer RPCs that skip the server, so both sides apply the
 * same internal methods. Actions must happen in order: stairs move only while the pipes are
 * retracted and nothing is connected. Connecting needs a plane in range and the pipes fully out,
 * with their tween finished. While pipes are out and a plane is in range, barrier movements are
 * reported to the scenario system.
 */
using FishNet.Managing;
using FishNet.Object;
using JalroRen.Scenarios;
using JalroRen.UI;
using NWH.VehiclePhysics2;
using System.Collections.Generic;
using UnityEngine;

namespace JalroRen.Vehicles
{
    public class StairsCar : NetworkBehaviour, IAnimatorControl
    {
        #region vars

        public static List<Plane> PlanesNeedStairs = new List<Plane>();
        /// <summary>
        /// Sweep distance for every box cast, used both for stair collision checks and for the main
        /// cast when lowering.
        /// </summary>
        [SerializeField] private float collisionCheckingDistance = 0.2f;
        /// <summary>
        /// Duration in seconds of the stop pipe tween in either direction.
        /// </summary>
        [SerializeField] private float stopPipeTransitionTime = 1f;

        //sound
        [SerializeField] private FmodEvent stairsEventUp;
        [SerializeField] private FmodEvent stairsEventDown;
        [SerializeField] private FmodEvent leverEvent;
        [SerializeField] private FmodEvent barrierGrabEvent;
        [SerializeField] private FmodEvent barrierReleaseEvent;
        [SerializeField] private FmodEvent barrierMoveEvent;

        [SerializeField] private StairCarBarrier leftBarrier;
        [SerializeField] private StairCarBarrier rightBarrier;
        /// <summary>
        /// Not read by any method here; barrier work goes through leftBarrier and rightBarrier.
        /// </summary>
        [SerializeField] private List<StairCarBarrier> barriers;
        [SerializeField] private Animator stairsAnim;
        [SerializeField] private BoolValue stairsAreConnected;
        [SerializeField] private Transform stairsDirectionMarker;
        [SerializeField] private BoxCast[] boxCasts;
        [SerializeField] private BoxCast stairsMainBoxCast;
        [SerializeField] private Transform connectPoint;
        [SerializeField] private BoolValue isProppedUp;
        [SerializeField] private float stairsRiseSpeed = 0.25f;
        [SerializeField] private Transform stopPipe;
        [SerializeField] private Vector3 stopPipeRestPos;
        [SerializeField] private Vector3 stopPipeUsePos;
        [SerializeField] private Transform navMeshLinkConnectionPoint;

        [SerializeField] private VehicleConnectionLamps connectionLamps;

        /// <summary>
        /// Hashed once so the per-frame SetFloat on the animator's "Time" parameter avoids a string
        /// lookup.
        /// </summary>
        private static readonly int TimeHash = Animator.StringToHash("Time");
        private MaterialPropertyBlock redLampPB;
        private MaterialPropertyBlock greenLampPB;
        private Plane planeInRangeToConnect;
        private NWH.VehiclePhysics2.VehicleController vc;
        /// <summary>
        /// The project's own controller, which takes precedence over the imported NWH type of the
        /// same name; its NWH_Addon freezes and unfreezes the vehicle, and its static
        /// CollisionLayer masks the box casts.
        /// </summary>
        private VehicleController vehicleController;
        /// <summary>
        /// True for the whole stop pipe tween and blocks both toggling and connecting until the
        /// tween completes.
        /// </summary>
        private bool stopPipesAreMoving;
        /// <summary>
        /// Set only in the tween completion callbacks, so it lags isProppedUp by
        /// stopPipeTransitionTime.
        /// </summary>
        private bool areStopPipesPulledOut;
        /// <summary>
        /// Only DisconnectFromPlane checks this flag.
        /// </summary>
        private bool locked;
        /// <summary>
        /// Normalised stair animation position, clamped to 0..1, where 0 is fully lowered and 1
        /// fully raised.
        /// </summary>
        private float stairsTime;
        #endregion

        #region funcs
        /// <summary>
        /// Both barriers get the same move condition and sounds, but separate callbacks so scenario
        /// events carry a Left or Right direction.
        /// </summary>
        public override void Awake()
        {
            stairsEventUp.Initialize();
            stairsEventDown.Initialize();
            connectionLamps.Initialize(this);
            vc = GetComponent<NWH.VehiclePhysics2.VehicleController>();
            vehicleController = GetComponent<VehicleController>();
            leftBarrier.SetCondition(MoveBarrierCondition);
            leftBarrier.Initialize(barrierGrabEvent, barrierReleaseEvent, barrierMoveEvent, LeftBarrierMaximum, LeftBarrierNotMaximum);
            rightBarrier.SetCondition(MoveBarrierCondition);
            rightBarrier.Initialize(barrierGrabEvent, barrierReleaseEvent, barrierMoveEvent, RightBarrierMaximum, RightBarrierNotMaximum);
        }

        public bool AreBarriersFullyHidden()
        {
            // True only when both barriers report Minimal; either barrier at any other state makes
            // it false.
            return leftBarrier.barrierPositionState == Enums.PositionState.Minimal && rightBarrier.barrierPositionState == Enums.PositionState.Minimal;
        }

        public StairCarBarrier[] GetBarriers()
        {
            // Builds a new two-element array on every call, so changing the returned array does
            // not affect the car.
            return new StairCarBarrier[] { leftBarrier, rightBarrier };
        }

        public bool IsProppedUp()
        {
            return isProppedUp.ObservableValue.Value;
        }

        public bool IsInRangeToConnect()
        {
            return planeInRangeToConnect != null;
        }

        public bool IsConnectedToPlane()
        {
            return stairsAreConnected.ObservableValue.Value;
        }

        /// <summary>
        /// Only the authority, meaning single player or the server, may change the in-range plane;
        /// clients receive the value through the observer RPC below.
        /// </summary>
        public void SetPlaneInRangeToConnect(Plane plane)
        {
            if (!LocalNetworkManager.GetInstance().MultiplayerEnabled || IsServer)
            {
                SetPlaneInRangeToConnectInternal(plane);
            }
        }

        [ObserversRpc(ExcludeServer = true)]
        private void ObserverRpcSetPlaneInRangeToConnect(Plane plane)
        {
            SetPlaneInRangeToConnectInternal(plane);
        }

        /// <summary>
        /// Lamps switch between in-range and out-of-range, and the server then forwards the same
        /// plane to its clients.
        /// </summary>
        private void SetPlaneInRangeToConnectInternal(Plane plane)
        {
            planeInRangeToConnect = plane;
            if (plane != null)
            {
                connectionLamps.SetInRangeState();
            }
            else
            {
                connectionLamps.SetOutOfRangeState();
            }
            if (IsServer)
            {
                ObserverRpcSetPlaneInRangeToConnect(plane);
            }
        }

        private void OnDrawGizmos()
        {
            leftBarrier.Debug();
            rightBarrier.Debug();
        }


        #region barriers
        /// <summary>
        /// Each barrier callback reports to the scenario only when a plane is in range and the stop
        /// pipes are fully out; otherwise the movement is silently ignored.
        /// </summary>
        private void LeftBarrierMaximum()
        {
            if (planeInRangeToConnect == null)
            {
                return;
            }
            if (!areStopPipesPulledOut)
            {
                return;
            }
            ScenarioSystem.GetInstance().SendEvent(planeInRangeToConnect, Enums.OperationStage.ConnectStairs_BarrierMaximum, Enums.Direction.Left);
        }

        private void LeftBarrierNotMaximum()
        {
            if (planeInRangeToConnect == null)
            {
                return;
            }
            if (!areStopPipesPulledOut)
            {
                return;
            }
            ScenarioSystem.GetInstance().SendEvent(planeInRangeToConnect, Enums.OperationStage.ConnectStairs_BarrierNotMaximum, Enums.Direction.Left);
        }

        private void RightBarrierMaximum()
        {
            if (planeInRangeToConnect == null)
            {
                return;
            }
            if (!areStopPipesPulledOut)
            {
                return;
            }
            ScenarioSystem.GetInstance().SendEvent(planeInRangeToConnect, Enums.OperationStage.ConnectStairs_BarrierMaximum, Enums.Direction.Right);
        }

        private void RightBarrierNotMaximum()
        {
            if (planeInRangeToConnect == null)
            {
                return;
            }
            if (!areStopPipesPulledOut)
            {
                return;
            }
            ScenarioSystem.GetInstance().SendEvent(planeInRangeToConnect, Enums.OperationStage.ConnectStairs_BarrierNotMaximum, Enums.Direction.Right);
        }
        #endregion

        /// <summary>
        /// Passing true starts the event with "Pressed" set to 1 and attaches it to the car.
        /// Passing false only sets "Pressed" to 0 and leaves the event playing.
        /// </summary>
        public void StairsEventUp(bool value)
        {
            if (value)
            {
                stairsEventUp.Play();
                stairsEventUp.SetParameter("Pressed", 1f);
                stairsEventUp.AttachToTransfrom(transform);
            }
            else
            {
                stairsEventUp.SetParameter("Pressed", 0f);
            }
        }

        public void StairsEventDown(bool value)
        {
            if (value)
            {
                stairsEventDown.Play();
                stairsEventDown.SetParameter("Pressed", 1f);
                stairsEventDown.AttachToTransfrom(transform);
            }
            else
            {
                stairsEventDown.SetParameter("Pressed", 0f);
            }
        }

        /// <summary>
        /// Call once per frame while raising, because the step is scaled by Time.deltaTime. With
        /// stairsRiseSpeed 0.25 a full rise from 0 to 1 takes 4 seconds, about 0.0042 per frame at
        /// 60 fps. Movement is refused while pipes are out, while connected, or while any box cast
        /// hits.
        /// </summary>
        public void RiseUpStairs()
        {
            if (areStopPipesPulledOut)
            {
                return;
            }
            if (stairsAreConnected.ObservableValue.Value)
            {
                return;
            }

            if (CheckCollision())
            {
                return;
            }

            stairsTime = Mathf.Clamp(stairsTime + stairsRiseSpeed * Time.deltaTime, 0f, 1f);
            stairsAnim.SetFloat(TimeHash, stairsTime);
            // Once the clamp reaches an end, the up sound is released here and on clients.
            if (stairsTime == 0f || stairsTime == 1f)
            {
                stairsEventUp.SetParameter("Pressed", 0f);
                if (IsServer)
                {
                    ObserverRpcStairsSoundDisable(true);
                }
            }
        }

        /// <summary>
        /// The flag chooses which sound to release: true for the up event, false for the down
        /// event.
        /// </summary>
        [ObserversRpc(ExcludeServer = true)]
        private void ObserverRpcStairsSoundDisable(bool up)
        {
            if (up)
            {
                stairsEventUp.SetParameter("Pressed", 0f);
            }
            else
            {
                stairsEventDown.SetParameter("Pressed", 0f);
            }
        }

        /// <summary>
        /// Stops at the first hit and draws that cast red. Casts checked before it are drawn blue,
        /// and casts after it are neither checked nor drawn.
        /// </summary>
        private bool CheckCollision()
        {
            foreach (BoxCast c in boxCasts)
            {
                if (c.Check(stairsDirectionMarker.forward, collisionCheckingDistance, VehicleController.CollisionLayer))
                {
                    c.Draw(stairsDirectionMarker.forward, collisionCheckingDistance, Color.red);
                    return true;
                }
                c.Draw(stairsDirectionMarker.forward, collisionCheckingDistance, Color.blue);
            }
            return false;
        }

        /// <summary>
        /// Lowering is checked only against stairsMainBoxCast, swept backwards along the direction
        /// marker, instead of the full boxCasts set used when raising.
        /// </summary>
        public void RiseDownStairs()
        {
            if (areStopPipesPulledOut)
            {
                return;
            }
            if (stairsAreConnected.ObservableValue.Value)
            {
                return;
            }
            if (!stairsMainBoxCast.Check(-stairsDirectionMarker.forward, collisionCheckingDistance, VehicleController.CollisionLayer))
            {
                stairsMainBoxCast.Draw(stairsDirectionMarker.forward, collisionCheckingDistance, Color.blue);
            }
            else
            {
                stairsMainBoxCast.Draw(stairsDirectionMarker.forward, collisionCheckingDistance, Color.red);
                return;
            }

            // Same rate as raising, in reverse: with speed 0.25, going from 1 to 0 takes 4
            // seconds.
            stairsTime = Mathf.Clamp(stairsTime - stairsRiseSpeed * Time.deltaTime, 0f, 1f);
            stairsAnim.SetFloat(TimeHash, stairsTime);
            if (stairsTime == 0f || stairsTime == 1f)
            {
                stairsEventDown.SetParameter("Pressed", 0f);
                if (IsServer)
                {
                    ObserverRpcStairsSoundDisable(false);
                }
            }
        }

        /// <summary>
        /// Does nothing if already connected, if no plane is in range, or if the pipes are not
        /// fully out or are still moving.
        /// </summary>
        public void TryConnectToPlane()
        {
            if (stairsAreConnected.ObservableValue.Value)
            {
                return;
            }
            if (planeInRangeToConnect == null)
            {
                return;
            }
            if (!areStopPipesPulledOut || stopPipesAreMoving)
            {
                return;
            }
            ConnectToPlaneInternal();
            if (IsServer)
            {
                ObserverRpcTryConnectToPlane();
            }
        }

        [ObserversRpc(ExcludeServer = true)]
        private void ObserverRpcTryConnectToPlane()
        {
            ConnectToPlaneInternal();
        }

        /// <summary>
        /// Clients run this through the RPC with their own planeInRangeToConnect, which the earlier
        /// in-range RPC must already have set.
        /// </summary>
        private void ConnectToPlaneInternal()
        {
            stairsAreConnected.ObservableValue.Value = true;
            planeInRangeToConnect.StairsConnected.Value = true;
            ScenarioSystem.GetInstance().SendEvent(planeInRangeToConnect, Enums.OperationStage.ConnectStairs_ConfirmConnection);
            planeInRangeToConnect.ConnectedStairs = this;
            connectionLamps.SetConnectedState();
            AudioManager.GetInstance().PlayOneShoot(Enums.Audio.StairCarConnected, connectPoint.position);
            // Scoring compares the plane's stairs connection point with this car's connectPoint
            // position.
            ScoreSystem.Instance.AddConnectionPointsToDefault(Enums.ScoreSystemAction.StairsCar_Connection, Enums.AreaObject.StairsPlaneConnection, planeInRangeToConnect.GetConnectionPoint(Enums.AreaObject.StairsPlaneConnection), connectPoint.position);
            // Moves the outer end of the plane's left front door nav mesh link to this car, so
            // agents can path between the door and the stairs.
            planeInRangeToConnect.GetDoor(Enums.DoorPlace.LeftFront).SetLinkOuterPointPosition(navMeshLinkConnectionPoint.position);
        }

        /// <summary>
        /// A null character is always allowed. Otherwise the barrier cannot move while the plane's
        /// left front door is animating, which also shows a 2-second popup, or while the character
        /// holds a rope or a pickup object.
        /// </summary>
        private bool MoveBarrierCondition(Character character)
        {
            if (character != null)
            {
                if (planeInRangeToConnect != null && planeInRangeToConnect.GetDoor(Enums.DoorPlace.LeftFront).GetAnimationInProgress())
                {
                    InteractionPopupsManager.Instance.ShowPopup(Enums.PopUpText.WAIT_FOR_ANIMATION_FINISH.ToString(), 2f);
                    return false;
                }
                if (character.IsHasRope() || character.HasPickupObject())
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// ClearStairsCheck runs only on the side that called this method, after the state and the
        /// client RPC are applied.
        /// </summary>
        public void DisconnectFromPlane()
        {
            if (locked)
            {
                return;
            }
            DisconnectFromPlaneInternal();
            if (IsServer)
            {
                ObserverRpcDisconnectFromPlane();
            }
            planeInRangeToConnect.ClearStairsCheck();
        }

        [ObserversRpc(ExcludeServer = true)]
        private void ObserverRpcDisconnectFromPlane()
        {
            DisconnectFromPlaneInternal();
        }

        private void DisconnectFromPlaneInternal()
        {
            stairsAreConnected.ObservableValue.Value = false;
            planeInRangeToConnect.StairsConnected.Value = false;
            planeInRangeToConnect.ConnectedStairs = null;
            // Lamps go back to in-range rather than out-of-range, since the plane reference is
            // kept after disconnecting.
            connectionLamps.SetInRangeState();
            AudioManager.GetInstance().PlayOneShoot(Enums.Audio.StairCarConnected, connectPoint.position);
        }

        /// <summary>
        /// Refused while connected or while the pipes are still moving, so the pipes cannot change
        /// under a docked car or in the middle of a tween.
        /// </summary>
        public void ToggleStopPipesServerRpc()
        {
            if (stairsAreConnected.ObservableValue.Value)
            {
                return;
            }
            if (stopPipesAreMoving)
            {
                return;
            }

            ToggleStopPipes();
            if (IsServer)
            {
                ObserverRpcToggleStopPipes();
            }
        }

        [ObserversRpc(ExcludeServer = true)]
        private void ObserverRpcToggleStopPipes()
        {
            ToggleStopPipes();
        }

        /// <summary>
        /// isProppedUp flips at once, but areStopPipesPulledOut and the vehicle freeze change only
        /// after the tween. Retracting therefore unfreezes the car only after the pipes are fully
        /// up. Deploying freezes it only after they are fully down. Freezing runs only on the
        /// authority.
        /// </summary>
        private void ToggleStopPipes()
        {
            leverEvent.PlayOneShoot(transform.position);
            if (isProppedUp.ObservableValue.Value)
            {
                stopPipesAreMoving = true;
                isProppedUp.ObservableValue.Value = false;
                LeanTween.moveLocal(stopPipe.gameObject, stopPipeRestPos, stopPipeTransitionTime).setOnComplete(() =>
                {
                    stopPipesAreMoving = false;
                    areStopPipesPulledOut = false;
                    if (!LocalNetworkManager.GetInstance().MultiplayerEnabled || IsServer)
                    {
                        vehicleController.NWH_Addon.UnfreezeVehicle(NWH.VehiclePhysics2.VehicleController.VehicleFreezingType.ByCode);
                    }
                });
            }
            else
            {
                stopPipesAreMoving = true;
                isProppedUp.ObservableValue.Value = true;
                LeanTween.moveLocal(stopPipe.gameObject, stopPipeUsePos, stopPipeTransitionTime).setOnComplete(() =>
                {
                    stopPipesAreMoving = false;
                    areStopPipesPulledOut = true;
                    if (!LocalNetworkManager.GetInstance().MultiplayerEnabled || IsServer)
                    {
                        vehicleController.NWH_Addon.FreezeVehicle(NWH.VehiclePhysics2.VehicleController.VehicleFreezingType.ByCode);
                    }
                });
            }
        }

        public void ToggleAnimators(bool state)
        {
            // Keeps the animator's current pose when it is disabled, so the stairs keep their
            // position when the animator is enabled again.
            stairsAnim.keepAnimatorStateOnDisable = true;
            stairsAnim.enabled = state;
        }

        public void Lock()
        {
            locked = true;
        }

        public void Unlock()
        {
            locked = false;
        }
        #endregion
    }
}
