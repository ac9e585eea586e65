/*
 * Implements a pushback towbar that a player can drag, turn and tilt by hand, pump up
 * hydraulically, hitch to a towing vehicle and lock onto a plane. Awake wires every interaction
 * callback. Pressing a drag handle subscribes input handlers that add per-frame steps to the
 * onUpdate delegate, and releasing the handle removes them. Connecting to a plane and attaching to
 * a vehicle both call OnFullConnection, whose main block runs only once both links exist: it moves
 * network ownership to the vehicle's owner and caps the vehicle's speed limit, and unlocking
 * restores that limit. VehicleConnectionLamps is a separate helper that shows red, green or
 * blinking green by setting emissive intensity through property blocks.
 */
using FishNet;
using NWH.VehiclePhysics2;
using NWH.VehiclePhysics2.Modules.Trailer;
using NWH.VehiclePhysics2.Modules.SpeedLimiter;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using JalroRen.Player;
using JalroRen.Scenarios;
using static NPCCharacter;
using UnityEngine.InputSystem;
using static Delegates;

namespace JalroRen.Vehicles
{
    /// <summary>
    /// Registered with VehicleManager for its whole lifetime and reached by other systems through
    /// the IVehicle members and the public getters below.
    /// </summary>
    public class Towbar : MonoBehaviour, IVehicle
    {
        [SerializeField]
        private FmodEvent planeConnectionEvent;
        [SerializeField]
        private FmodEvent planeDeconnectionEvent;

        [SerializeField]
        private TrailerHitchModuleWrapper trailerHitch;
        [SerializeField]
        private PushbackPomp pushbackPomp;

        [SerializeField]
        private DoubleInteraction pumpInteraction;
        [SerializeField]
        private SingleInteraction frontDrag;
        [SerializeField]
        private SingleInteraction backDrag;
        [SerializeField]
        private ToggleInteraction lockingMechanism;
        [SerializeField]
        private CheckObject planeConnect;

        [SerializeField]
        private Animator lockingMechanismAnimator;

        [SerializeField]
        private Transform pushbackGraphics;

        [SerializeField]
        private List<Collider> colliderList;
        [SerializeField]
        private List<PushbackPlace> pushbackPlaces;

        [Header("Animation Sockets: ")]
        [SerializeField]
        private NPCCharacterAnimation.IKPoints planeSideHandles;
        [SerializeField] 
        private NPCCharacterAnimation.IKPoints vehicleSideHandles;
        [SerializeField]
        private float dragForce = 150f;
        [SerializeField]
        private float rotationSpeed = 1f;
        [SerializeField]
        private float rotationMin = -17f;
        [SerializeField]
        private float dragMinDistance = 0.06f;
        [SerializeField]
        private float vehiclePushingSpeedLimit = 10f;

        /// <summary>
        /// Original size of the front drag handle's box collider, put back on a handle's box when
        /// it is released.
        /// </summary>
        private Vector3 rotationBox;

        private NWH.VehiclePhysics2.VehicleController vc;
        private NWH.VehiclePhysics2.VehicleController planeVC;
        private NWH.VehiclePhysics2.VehicleController attachedToVehicle;
        private Rigidbody rb;

        private Plane connectedPlane;

        private Coroutine rotateCoroutine;

        /// <summary>
        /// Enlarged handle box used while dragging, derived in Awake from the front handle only.
        /// For example, a size of (1, 1, 1) becomes (6, 0.1, 6), and the back handle gets the same
        /// values.
        /// </summary>
        private Vector3 rotationBoxUsingSize;
        private bool canBeConnected;

        /// <summary>
        /// Starts as an empty lambda so Update can invoke it without a null check. Each += adds one
        /// more call per frame and each -= removes one.
        /// </summary>
        private System.Action onUpdate = () => { };
        /// <summary>
        /// Starts as a no-op so FixedUpdate can invoke it unconditionally.
        /// </summary>
        private System.Action onFixedUpdate = () => { };

        /// <summary>
        /// The towing vehicle's speed limit saved just before it is capped, written back on vehicle
        /// detach or plane unlock.
        /// </summary>
        private float vehiclePreviousSpeedLimit;

        private float defaultRbDrag;
        private float defaultRbAngularDrag;

        private PlanePushbackPhysics pushbackPhysics;

        private NWH_VehicleControllerAddon vehicleControllerAddon;

        public NPCCharacterAnimation.IKPoints GetPlaneSideHandles()
        {
            return planeSideHandles;
        }

        public NPCCharacterAnimation.IKPoints GetVehicleSideHandles()
        {
            return vehicleSideHandles;
        }

        /// <summary>
        /// Reads the plane's controller, so it is only valid after ConnectToPlane has set planeVC.
        /// </summary>
        public float Speed
        {
            get
            {
                return planeVC.SpeedSigned;
            }
        }

        public void SetPlane(Plane plane)
        {
            connectedPlane = plane;
        }

        public Plane GetPlane()
        {
            return connectedPlane;
        }

        public ToggleInteraction GetLockingMechanism()
        {
            return lockingMechanism;
        }

        public PushbackPomp GetPushbackPomp()
        {
            return pushbackPomp;
        }

        /// <summary>
        /// All callback wiring happens here, so the interactions do nothing until Awake has run.
        /// </summary>
        private void Awake()
        {
            // Captured before any drag can enlarge the box, so DragUp always restores the true
            // original size.
            rotationBox = frontDrag.GetComponent<BoxCollider>().size;
            Vector3 newRotationBox = rotationBox;
            newRotationBox.x *= 6;
            newRotationBox.y *= 0.1f;
            newRotationBox.z *= 6;
            rotationBoxUsingSize = newRotationBox;

            vc = GetComponent<NWH.VehiclePhysics2.VehicleController>();
            rb = GetComponent<Rigidbody>();
            vehicleControllerAddon = GetComponent<NWH_VehicleControllerAddon>();

            defaultRbDrag = rb.drag;
            defaultRbAngularDrag = rb.angularDrag;

            // The vehicle controller reports hitching and unhitching through these two callbacks,
            // which track attachedToVehicle.
            vc.SetAttachAction(AttachToVehicleAction);
            vc.SetDetachAction(DetachToVehicleAction);

            // LockLockingMechanism relies on planeConnect.CallAction to decide whether a lock
            // attempt connects to a plane.
            planeConnect.SetOwner(this);

            pumpInteraction.SetAction(Pump);
            pumpInteraction.SetHoldAction(HoldPump);
            pumpInteraction.SetHoldSecondAction(HoldSecondPump);
            pumpInteraction.SetSecondActionUp(SecondPumpUp);
            pumpInteraction.SetSecondActionDown(SecondPumpDown);

            // Both pump buttons share the same rule: a character with free hands.
            pumpInteraction.SetCondition(FirstPumpCondition);
            pumpInteraction.SetSecondCondition(SecondPumpCondition);

            frontDrag.SetClickActionDown(DragFrontDown);
            frontDrag.SetHoldClickAction(DragFrontHold);
            frontDrag.SetClickActionUp(DragFrontUp);
            frontDrag.SetCondition(DragCondition);

            backDrag.SetClickActionDown(DragBackDown);
            backDrag.SetHoldClickAction(DragBackHold);
            backDrag.SetClickActionUp(DragBackUp);
            backDrag.SetCondition(DragCondition);

            // The toggle's open action runs LockLockingMechanism, which connects, and its close
            // action runs OpenLockingMechanism, which disconnects.
            lockingMechanism.SetOpenAction(LockLockingMechanism);
            lockingMechanism.SetCloseAction(OpenLockingMechanism);

            // Paired with RemoveVehicle in OnDestroy.
            VehicleManager.GetInstance().AddVehicle(this);
        }

        private void OnDestroy()
        {
            VehicleManager.GetInstance().RemoveVehicle(this);
        }

        private void Update()
        {
            onUpdate();
        }

        private void FixedUpdate()
        {
            onFixedUpdate();
        }
        
        /// <summary>
        /// In single player this returns at once. In multiplayer it asks the server to make the
        /// local client the owner, and drag callbacks repeat the request on every press and hold
        /// tick.
        /// </summary>
        private void TakeOwnership()
        {
            if (!LocalNetworkManager.GetInstance().MultiplayerEnabled)
            {
                return;
            }

            vehicleControllerAddon.ServerRpcAssignOwnership(InstanceFinder.ClientManager.Connection);
        }


        /// <summary>
        /// Requires connectedPlane to be set already. pushbackPhysics is fetched before
        /// OnFullConnection because that method moves its network ownership. Freeze and collider
        /// state are re-evaluated afterwards so they reflect the new plane link.
        /// </summary>
        public void ConnectToPlane()
        {
            pushbackPhysics = connectedPlane.GetPlanePushbackPhysics();
            pushbackPhysics.ConnectToTowbar(this);
            planeVC = pushbackPhysics.GetComponent<NWH.VehiclePhysics2.VehicleController>();
            planeVC.revertedTrailerConnectionWay = true;

            OnFullConnection();
            TryFreezeRotation();
            TryTurnColliders();
        }

        /// <summary>
        /// The hitch is attached before ConnectToPlane, so the trailer link exists when
        /// OnFullConnection runs.
        /// </summary>
        private void Attach(Character character)
        {
            trailerHitch.AttachTrailer();
            ConnectToPlane();

            PlaneConnectionEvent(lockingMechanism.transform);
        }

        /// <summary>
        /// Leaves connectedPlane set, so TryFreezeRotation and TryTurnColliders still treat the
        /// towbar as connected. OpenLockingMechanism clears the plane afterwards and switches
        /// colliders on itself.
        /// </summary>
        public void Detach(Character character)
        {
            trailerHitch.DetachTrailer();
            PlaneDeconnectionEvent(lockingMechanism.transform);
            TryFreezeRotation();
            TryTurnColliders();
        }

        /// <summary>
        /// Called from both ConnectToPlane and AttachToVehicleAction. Whichever link is made second
        /// completes the block below.
        /// </summary>
        private void OnFullConnection()
        {
            Character character = PlayerManager.GetInstance().GetCharacter();

            // Releasing both handles for the local character unsubscribes drag input and per-frame
            // steps. With no local character, both calls return early.
            DragFrontUp(character, default);
            DragBackUp(character, default);

            // Runs only when both a plane and a towing vehicle are present.
            if (connectedPlane != null && attachedToVehicle)
            {
                // Only the server hands ownership of the plane's pushback object, and of this
                // towbar if needed, to the owner of the towing vehicle.
                if (LocalNetworkManager.GetInstance().MultiplayerEnabled && InstanceFinder.IsServer)
                {
                    var c = attachedToVehicle.GetComponent<FishNet.Object.NetworkObject>().Owner;
                    pushbackPhysics.GetComponent<FishNet.Object.NetworkObject>().GiveOwnership(c);

                    if (vehicleControllerAddon.Owner != c)
                    {
                        vehicleControllerAddon.GiveOwnership(c);
                    }
                }

                // The current limit is saved before it is replaced with vehiclePushingSpeedLimit
                // (10 by default).
                vehiclePreviousSpeedLimit = attachedToVehicle.GetComponent<SpeedLimiterModuleWrapper>().module.speedLimit;
                attachedToVehicle.GetComponent<SpeedLimiterModuleWrapper>().module.speedLimit = vehiclePushingSpeedLimit;

                ScenarioSystem.GetInstance().SendEvent(connectedPlane, Enums.OperationStage.PushbackTowbarConnected, null);

                connectedPlane.SetConnectedTowbar(this);
            }
        }

        /// <summary>
        /// Records the towing vehicle first so OnFullConnection can see it. With no plane yet, the
        /// tilt is snapped level at once instead of easing back.
        /// </summary>
        private void AttachToVehicleAction(NWH.VehiclePhysics2.VehicleController vc)
        {
            attachedToVehicle = vc;

            OnFullConnection();

            if (connectedPlane == null)
            {
                ResetAngleForce();

            }
            TryFreezeRotation();

        }

        /// <summary>
        /// The limit is restored only when a plane is connected, because OnFullConnection caps it
        /// only when both links exist.
        /// </summary>
        private void DetachToVehicleAction(NWH.VehiclePhysics2.VehicleController vc)
        {
            if (connectedPlane != null)
            {
                attachedToVehicle.GetComponent<SpeedLimiterModuleWrapper>().module.speedLimit = vehiclePreviousSpeedLimit;
            }
            attachedToVehicle = null;
            TryFreezeRotation();
            TryTurnColliders();
        }



        /// <summary>
        /// Requires an attached vehicle. Passing true disables the locking toggle and locks the
        /// hitch on both this towbar and the vehicle.
        /// </summary>
        public void ToggleLockTowbarInteractions(bool locked)
        {
            lockingMechanism.SetCanInteract(!locked);
            trailerHitch.IsLocked = locked;
            attachedToVehicle.GetComponent<NWH_VehicleControllerAddon>().ToggleTrailerHitchLock(locked);
        }

        /// <summary>
        /// Uses the Towbar freezing type. UnFreezeVehicle releases the same type during unlock.
        /// </summary>
        public void FreezeVehicle()
        {
            attachedToVehicle.GetComponent<NWH_VehicleControllerAddon>().FreezeVehicle(NWH.VehiclePhysics2.VehicleController.VehicleFreezingType.Towbar);
        }

        public void UnFreezeVehicle()
        {
            attachedToVehicle.GetComponent<NWH_VehicleControllerAddon>().UnfreezeVehicle(NWH.VehiclePhysics2.VehicleController.VehicleFreezingType.Towbar);
        }

        public void PlaneConnectionEvent(Transform t)
        {
            planeConnectionEvent.PlayOneShoot(t.position);
        }

        public void PlaneDeconnectionEvent(Transform t)
        {
            planeDeconnectionEvent.PlayOneShoot(t.position);
        }







        public bool IsConnectedToPlane()
        {
            return connectedPlane != null;
        }

        public bool VehicleIsMoving()
        {
            return attachedToVehicle.IsMoving();
        }

        /// <summary>
        /// Raises the pump by one level unless it is already at maximum. A null character still
        /// pumps, but the popup is left alone. Tracing from level 0 to 1 switches the text to
        /// PUSHBACK_POMP, and the step that reaches maximum switches it to PUSHBACK_LOOSE.
        /// </summary>
        private void Pump(Character character, Interactable.ForceInteractionData forceInteractionData)
        {
            if (pushbackPomp.AchievedMaxLevel())
            {
                return;
            }

            pushbackPomp.Pomp(1);

            if (character == null)
            {
                return;
            }

            if (pushbackPomp.GetCurrentLevel() != 0 && !pushbackPomp.AchievedMaxLevel())
            {
                if (ChangePumpText(Enums.PopUpText.PUSHBACK_POMP))
                {
                    return;
                }
            }

            if (pushbackPomp.AchievedMaxLevel())
            {
                ChangePumpText(Enums.PopUpText.PUSHBACK_LOOSE);
            }

        }

        /// <summary>
        /// Change pushback text in interactable, return true when text changed, false when remains same.
        /// </summary>
        private bool ChangePumpText(Enums.PopUpText text)
        {
            // Comparing first means repeated hold ticks don't reapply an identical popup.
            if (pumpInteraction.GetText() != text)
            {
                pumpInteraction.ChangePopup(text);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Every hold tick pumps one more level, so holding climbs steadily until the maximum stops
        /// it.
        /// </summary>
        private void HoldPump(Character character, Interactable.ForceInteractionData forceInteractionData)
        {
            Pump(character, forceInteractionData);
        }

        /// <summary>
        /// Pressing the second button starts loosening and releasing it stops. HoldSecondPump calls
        /// Loose on each tick in between.
        /// </summary>
        private void SecondPumpUp(Character character, Interactable.ForceInteractionData forceInteractionData)
        {
            pushbackPomp.StopLoose();
        }

        private void SecondPumpDown(Character character, Interactable.ForceInteractionData forceInteractionData)
        {
            pushbackPomp.StartLoose();
        }

        /// <summary>
        /// Loose runs first, so the text reflects the level after releasing. Level 0 shows
        /// PRESS_F_TO_USE, a level between 0 and maximum shows PUSHBACK_POMP, and maximum shows
        /// PUSHBACK_LOOSE.
        /// </summary>
        private void HoldSecondPump(Character character, Interactable.ForceInteractionData forceInteractionData)
        {
            pushbackPomp.Loose();

            if (character == null)
            {
                return;
            }

            if (pushbackPomp.AchievedMaxLevel())
            {
                ChangePumpText(Enums.PopUpText.PUSHBACK_LOOSE);
            }

            if (pushbackPomp.GetCurrentLevel() == 0)
            {
                ChangePumpText(Enums.PopUpText.PRESS_F_TO_USE);
            }
            else
            {
                if (!pushbackPomp.AchievedMaxLevel())
                {
                    ChangePumpText(Enums.PopUpText.PUSHBACK_POMP);
                }
            }
        }

        /// <summary>
        /// Allowed only for a non-null character holding neither a rope nor a picked-up object.
        /// </summary>
        private bool FirstPumpCondition(Character character)
        {
            if (character != null && !character.IsHasRope() && !character.HasPickupObject())
            {
                return true;
            }

            return false;
        }

        private bool SecondPumpCondition(Character character)
        {
            if (character != null && !character.IsHasRope() && !character.HasPickupObject())
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Marks the character as holding before DragDown subscribes input, and DragFrontUp clears
        /// the mark again.
        /// </summary>
        private void DragFrontDown(Character character, Interactable.ForceInteractionData forceInteractionData)
        {
            if (character == null)
            {
                return;
            }

            TakeOwnership();
            character.SetHoldingInteraction(true);
            DragDown(frontDrag.GetComponent<BoxCollider>());
        }

        private void DragBackDown(Character character, Interactable.ForceInteractionData forceInteractionData)
        {
            if (character == null)
            {
                return;
            }

            TakeOwnership();
            character.SetHoldingInteraction(true);
            DragDown(backDrag.GetComponent<BoxCollider>());
        }

        /// <summary>
        /// Swaps in the enlarged box, subscribes the eight rise and rotate key handlers, and
        /// cancels any pending ResetAngle so the tilt doesn't ease back while a handle is held.
        /// </summary>
        private void DragDown(BoxCollider box)
        {
            box.size = rotationBoxUsingSize;

            InputManager.GetInstance().AddPerformed(Enums.Input.PlayerRiseUpTowbarDown, RiseUpPress);
            InputManager.GetInstance().AddPerformed(Enums.Input.PlayerRiseUpTowbarUp, RiseUpRelease);
            InputManager.GetInstance().AddPerformed(Enums.Input.PlayerRiseDownTowbarDown, RiseDownPress);
            InputManager.GetInstance().AddPerformed(Enums.Input.PlayerRiseDownTowbarUp, RiseDownRelease);

            InputManager.GetInstance().AddPerformed(Enums.Input.PlayerTowbarLeftDown, RotateLeftDown);
            InputManager.GetInstance().AddPerformed(Enums.Input.PlayerTowbarLeftUp, RotateLeftUp);
            InputManager.GetInstance().AddPerformed(Enums.Input.PlayerTowbarRightDown, RotateRightDown);
            InputManager.GetInstance().AddPerformed(Enums.Input.PlayerTowbarRightUp, RotateRightUp);

            if (rotateCoroutine != null)
            {
                StopCoroutine(rotateCoroutine);
                rotateCoroutine = null;
            }
        }

        private void DragFrontHold(Character character, Interactable.ForceInteractionData forceInteractionData)
        {
            if (character == null)
            {
                return;
            }

            TakeOwnership();
            DragHold(character, frontDrag.transform.position);
        }

        private void DragBackHold(Character character, Interactable.ForceInteractionData forceInteractionData)
        {
            if (character == null)
            {
                return;
            }

            TakeOwnership();
            DragHold(character, backDrag.transform.position);
        }

        /// <summary>
        /// Moves the towbar along its own forward axis toward or away from where the character is
        /// aiming, and only while no plane is connected. Points within dragMinDistance are ignored,
        /// and so are aims within about 5.7° of perpendicular, where the dot product lies between
        /// -0.1 and 0.1. With dragForce 150 at a 0.02 s frame, it moves 3 units per frame.
        /// </summary>
        private void DragHold(Character character, Vector3 pos)
        {
            if (character == null)
            {
                return;
            }

            TakeOwnership();

            RaycastHit ray = character.Raycast();

            Vector3 dir = ray.point - pos;

            if (connectedPlane == null && ray.collider != null && Vector3.Distance(ray.point, pos) > dragMinDistance)
            {
                float dot = Vector3.Dot(dir.normalized, transform.forward);
                if (dot > 0.1f)
                {
                    Vector3 appliedForce = transform.forward * dragForce * Time.deltaTime;
                    // Zeroing y keeps the move horizontal even when the towbar is tilted.
                    appliedForce.y = 0;
                    transform.position += appliedForce;
                }
                else if (dot < -0.1f)
                {
                    Vector3 appliedForce = -transform.forward * dragForce * Time.deltaTime;
                    appliedForce.y = 0;
                    transform.position += appliedForce;
                }
            }
        }

        private void DragFrontUp(Character character, Interactable.ForceInteractionData forceInteractionData)
        {
            if (character == null)
            {
                return;
            }

            character.SetHoldingInteraction(false);
            DragUp(frontDrag.GetComponent<BoxCollider>());
        }

        private void DragBackUp(Character character, Interactable.ForceInteractionData forceInteractionData)
        {
            if (character == null)
            {
                return;
            }

            character.SetHoldingInteraction(false);
            DragUp(backDrag.GetComponent<BoxCollider>());
        }

        /// <summary>
        /// Restores the box, unsubscribes all key handlers and removes all four per-frame steps, so
        /// a key still held at release stops acting. Unless canBeConnected is set, it then
        /// schedules the tilt reset.
        /// </summary>
        private void DragUp(BoxCollider box)
        {
            box.size = rotationBox;

            InputManager.GetInstance().RemovePerformed(Enums.Input.PlayerRiseUpTowbarDown, RiseUpPress);
            InputManager.GetInstance().RemovePerformed(Enums.Input.PlayerRiseUpTowbarUp, RiseUpRelease);
            InputManager.GetInstance().RemovePerformed(Enums.Input.PlayerRiseDownTowbarDown, RiseDownPress);
            InputManager.GetInstance().RemovePerformed(Enums.Input.PlayerRiseDownTowbarUp, RiseDownRelease);

            InputManager.GetInstance().RemovePerformed(Enums.Input.PlayerTowbarLeftDown, RotateLeftDown);
            InputManager.GetInstance().RemovePerformed(Enums.Input.PlayerTowbarLeftUp, RotateLeftUp);
            InputManager.GetInstance().RemovePerformed(Enums.Input.PlayerTowbarRightDown, RotateRightDown);
            InputManager.GetInstance().RemovePerformed(Enums.Input.PlayerTowbarRightUp, RotateRightUp);

            onUpdate -= RiseUp;
            
            onUpdate -= RiseDown;
            
            onUpdate -= RotateLeft;
            
            onUpdate -= RotateRight;

            if (rotateCoroutine != null)
            {
                StopCoroutine(rotateCoroutine);
            }

            if (!canBeConnected)
            {
                rotateCoroutine = StartCoroutine(ResetAngle());
            }
        }

        /// <summary>
        /// A handle can be dragged only with free hands, no towing vehicle and no plane.
        /// </summary>
        private bool DragCondition(Character character)
        {
            if (!character.IsHasRope() && !attachedToVehicle && !character.HasPickupObject() && connectedPlane == null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Waits 2 seconds, then eases the tilt back to level over 1 second. At 0.5 s into the ease
        /// it is halfway. The final assignment sets exact identity whatever the last frame's
        /// fraction was.
        /// </summary>
        private IEnumerator ResetAngle()
        {
            float deltaTime = 0f;

            while (deltaTime < 2f)
            {
                deltaTime += Time.deltaTime;
                yield return null;
            }

            deltaTime = 0f;

            Quaternion start = pushbackGraphics.localRotation;
            Quaternion finish = Quaternion.identity;
            while (deltaTime < 1f)
            {
                deltaTime += Time.deltaTime;
                pushbackGraphics.localRotation = Quaternion.Lerp(start, finish, deltaTime / 1f);
                yield return null;
            }

            pushbackGraphics.localRotation = finish;
        }
        /// <summary>
        /// Cancels a pending ease and levels the tilt immediately.
        /// </summary>
        private void ResetAngleForce()
        {
            if (rotateCoroutine != null)
            {
                StopCoroutine(rotateCoroutine);
            }

            Quaternion start = pushbackGraphics.localRotation;
            Quaternion finish = Quaternion.identity;
            pushbackGraphics.localRotation = finish;
        }

        /// <summary>
        /// Rotation is frozen whenever a plane or a vehicle is linked, and freed only when both are
        /// absent.
        /// </summary>
        private void TryFreezeRotation()
        {
            if (connectedPlane != null || attachedToVehicle)
            {
                rb.freezeRotation = true;
                return;
            }
            rb.freezeRotation = false;
        }

        /// <summary>
        /// Same rule as TryFreezeRotation: the listed colliders are off while any link exists.
        /// </summary>
        private void TryTurnColliders()
        {
            if (connectedPlane != null || attachedToVehicle)
            {
                TurnColliders(false);
                return;
            }
            TurnColliders(true);
        }

        private void RiseUpRelease(InputAction.CallbackContext context)
        {
            onUpdate -= RiseUp;
        }

        /// <summary>
        /// Each press and release pair below adds or removes one per-frame step on onUpdate.
        /// </summary>
        private void RiseUpPress(InputAction.CallbackContext context)
        {
            onUpdate += RiseUp;
        }

        private void RiseDownRelease(InputAction.CallbackContext context)
        {
            onUpdate -= RiseDown;
        }

        private void RiseDownPress(InputAction.CallbackContext context)
        {
            onUpdate += RiseDown;
        }

        private void RotateLeftDown(InputAction.CallbackContext context)
        {
            onUpdate += RotateLeft;
        }

        private void RotateLeftUp(InputAction.CallbackContext context)
        {
            onUpdate -= RotateLeft;
        }

        private void RotateRightDown(InputAction.CallbackContext context)
        {
            onUpdate += RotateRight;
        }

        private void RotateRightUp(InputAction.CallbackContext context)
        {
            onUpdate -= RotateRight;
        }

        /// <summary>
        /// Yaws the whole towbar at rotationSpeed degrees per second, so the default of 1 turns it
        /// 1° per second. RotateRight is the mirror.
        /// </summary>
        private void RotateLeft()
        {
            Vector3 easure = transform.localEulerAngles;
            transform.localRotation = Quaternion.Euler(easure.x, easure.y - rotationSpeed * Time.deltaTime, easure.z);
        }

        private void RotateRight()
        {
            Vector3 easure = transform.localEulerAngles;
            transform.localRotation = Quaternion.Euler(easure.x, easure.y + rotationSpeed * Time.deltaTime, easure.z);
        }

        /// <summary>
        /// Acts only while HalfMaxLevel is true. Eases the tilt toward level by at most
        /// rotationSpeed degrees per second.
        /// </summary>
        private void RiseUp()
        {
            if (pushbackPomp.HalfMaxLevel())
            {
                pushbackGraphics.localRotation = Quaternion.RotateTowards(pushbackGraphics.localRotation, Quaternion.Euler(Vector3.zero), Time.deltaTime * rotationSpeed);
            }
        }

        /// <summary>
        /// Eases the tilt toward a pitch of rotationMin, -17 by default, which takes 17 seconds at
        /// 1° per second from level.
        /// </summary>
        private void RiseDown()
        {
            if (pushbackPomp.HalfMaxLevel())
            {
                pushbackGraphics.localRotation = Quaternion.RotateTowards(pushbackGraphics.localRotation, Quaternion.Euler(rotationMin, 0f, 0f), Time.deltaTime * rotationSpeed);
            }
        }

        /// <summary>
        /// The animation plays on every use, but a connection happens only when
        /// planeConnect.CallAction returns true.
        /// </summary>
        private void LockLockingMechanism(Character character, Interactable.ForceInteractionData forceInteractionData)
        {
            lockingMechanismAnimator.SetTrigger("Use");
            if (planeConnect.CallAction())
            {
                TurnColliders(false);

                Attach(character);

                PlaneConnectionEvent(lockingMechanism.transform);
            }
        }

        /// <summary>
        /// Detach runs while the plane is still set. Then the scenario is notified, colliders come
        /// back, the physics link is cut and both plane references are cleared. If a vehicle is
        /// still hitched, its speed limit, tilt, freeze and interaction lock are restored too.
        /// </summary>
        private void OpenLockingMechanism(Character character, Interactable.ForceInteractionData forceInteractionData)
        {
            lockingMechanismAnimator.SetTrigger("Use");
            Detach(character);
            if (connectedPlane != null)
            {
                ScenarioSystem.GetInstance().SendEvent(connectedPlane, Enums.OperationStage.Pushback_TowbarDisconnected, null);

                TurnColliders(true);

                pushbackPhysics.DisconnectFromTowbar();

                connectedPlane.SetConnectedTowbar(null);
                connectedPlane = null;

                if (attachedToVehicle != null)
                {
                    attachedToVehicle.GetComponent<SpeedLimiterModuleWrapper>().module.speedLimit = vehiclePreviousSpeedLimit;
                    pushbackGraphics.localRotation = Quaternion.identity;

                    UnFreezeVehicle();

                    ToggleLockTowbarInteractions(false);
                }
            }

            PlaneDeconnectionEvent(lockingMechanism.transform);
        }

        private void TurnColliders(bool active)
        {
            foreach (Collider c in colliderList)
            {
                c.enabled = active;
            }
        }

        /// <summary>
        /// While this flag is set, releasing a handle doesn't schedule the tilt reset, and any
        /// reset already pending is cancelled here.
        /// </summary>
        public void CanBeConnected()
        {
            canBeConnected = true;

            if (rotateCoroutine != null)
            {
                StopCoroutine(rotateCoroutine);
                rotateCoroutine = null;
            }
        }

        public void CannotBeConnected()
        {
            canBeConnected = false;
        }

        /// <summary>
        /// Returns the first place whose state matches, or null if none match.
        /// </summary>
        public Transform GetPushbackPlace(Enums.PushbackState state)
        {
            foreach (PushbackPlace p in pushbackPlaces)
            {
                if (p.GetState() == state)
                {
                    return p.GetPlace();
                }
            }

            return null;
        }

        /// <summary>
        /// Handles only GlobalLogicLoaded, which requires ob to be a boxed bool. It returns false
        /// for any other event.
        /// </summary>
        public bool SendEvent(Enums.Event events, System.Object ob)
        {
            switch (events)
            {
                case Enums.Event.GlobalLogicLoaded:

                    vc.SetCanSetMultiplayerInstanceType((bool)ob);

                    return true;
            }
            return false;
        }
    }

    /// <summary>
    /// A serializable helper with no MonoBehaviour of its own, so it runs its blink coroutine on
    /// the owner passed to Initialize.
    /// </summary>
    [System.Serializable]
    public class VehicleConnectionLamps
    {
        [SerializeField]
        private MeshRenderer redLamp;
        [SerializeField]
        private MeshRenderer greenLamp;
        [SerializeField]
        private float waitTimeBetweenBlinks = 0.2f;

        /// <summary>
        /// The shader property ID is looked up once and shared by all instances.
        /// </summary>
        private static readonly int EmissiveIntensityHash = Shader.PropertyToID("_EmissiveIntensity");

        private MonoBehaviour owner;

        private MaterialPropertyBlock redLampPB;
        private MaterialPropertyBlock greenLampPB;

        private Coroutine greenLampBlinkingCoroutine;

        /// <summary>
        /// Must run before any state setter, because it creates the owner reference and the
        /// property blocks. It reads each lamp's existing block for material 0, so other overrides
        /// already there are kept, and it starts in the out-of-range state.
        /// </summary>
        public void Initialize(MonoBehaviour vehicle)
        {
            owner = vehicle;

            redLampPB = new MaterialPropertyBlock();
            greenLampPB = new MaterialPropertyBlock();

            redLamp.GetPropertyBlock(redLampPB, 0);
            greenLamp.GetPropertyBlock(greenLampPB, 0);

            SetOutOfRangeState();
        }

        public void SetConnectedState()
        {
            ToggleBlinkingGreenLamp(false);
            ToggleGreenLamp(true);
            ToggleRedLamp(false);
        }

        public void SetOutOfRangeState()
        {
            ToggleBlinkingGreenLamp(false);
            ToggleGreenLamp(false);
            ToggleRedLamp(true);
        }

        /// <summary>
        /// Green is left to the blink coroutine instead of being set directly.
        /// </summary>
        public void SetInRangeState()
        {
            ToggleBlinkingGreenLamp(true);
            ToggleRedLamp(false);
        }

        /// <summary>
        /// Both directions are idempotent: a second start is ignored while blinking runs, and a
        /// stop with no coroutine does nothing.
        /// </summary>
        private void ToggleBlinkingGreenLamp(bool state)
        {
            if (state)
            {
                if (greenLampBlinkingCoroutine != null) return;

                greenLampBlinkingCoroutine = owner.StartCoroutine(GreenLampBlinkingCoroutine());
                return;
            }

            if (greenLampBlinkingCoroutine == null) return;

            owner.StopCoroutine(greenLampBlinkingCoroutine);
            greenLampBlinkingCoroutine = null;
        }

        /// <summary>
        /// Realtime waits keep it blinking when Time.timeScale is 0. At 0.2 s per phase, one on-off
        /// cycle takes 0.4 s.
        /// </summary>
        private IEnumerator GreenLampBlinkingCoroutine()
        {
            while (true)
            {
                ToggleGreenLamp(true);
                yield return new WaitForSecondsRealtime(waitTimeBetweenBlinks);
                ToggleGreenLamp(false);
                yield return new WaitForSecondsRealtime(waitTimeBetweenBlinks);
            }
        }

        /// <summary>
        /// Sets emissive intensity to 10 when on and 0 when off, applied to material 0 only.
        /// </summary>
        private void ToggleRedLamp(bool state)
        {
            redLampPB.SetFloat(EmissiveIntensityHash, state ? 10 : 0);
            redLamp.SetPropertyBlock(redLampPB, 0);
        }

        private void ToggleGreenLamp(bool state)
        {
            greenLampPB.SetFloat(EmissiveIntensityHash, state ? 10 : 0);
            greenLamp.SetPropertyBlock(greenLampPB, 0);
        }
    }
}
