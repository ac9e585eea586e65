/*
 * Implements a carryable physics object that a Character can pick up, stack other such objects
 * onto, drop one at a time, or charge and throw, in both single-player and FishNet multiplayer.
 * Interaction callbacks (Pick and PickCondition through the SingleInteraction, plus Interact,
 * InteractDown and InteractUp) lead into PickUp, Drop, DropOneStacked and Throw. Each action
 * checks MultiplayerEnabled and either runs its *Internal method directly or sends a ServerRpc
 * that fans out through an ObserversRpc, so each peer runs the same internal step. Stacked objects
 * live in stackedPickup as children offset along -forward, and the stack box collider grows with
 * the count. Ownership follows the carrier, a touched luggage cart or a touching vehicle, and
 * isKinematic is derived from stacked, picked-up and ownership state.
 */
using FishNet;
using FishNet.Component.Transforming;
using FishNet.Connection;
using FishNet.Managing;
using FishNet.Object;
using FishNet.Transporting;
using JalroRen.Player;
using JalroRen.Vehicles;
using PlayerController;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

namespace JalroRen.Interactions
{
    public class PickupObject : NetworkBehaviour, IBoolable, IPhysicalObject
    {
        /// <summary>
        /// Carried objects swap layers: every child transform on PickupObjectLayer moves to
        /// CarryingPickupObjectLayer in PickUp and back in DropInternal; children on any other
        /// layer are left as they are.
        /// </summary>
        private const int PickupObjectLayer = 18;
        private const int CarryingPickupObjectLayer = 19;

        #region Editable
        /// <summary>
        /// Ordered stack; the last element is the top, which is positioned from, dropped and
        /// removed first.
        /// </summary>
        [SerializeField] private List<PickupObject> stackedPickup = new List<PickupObject>();
        /// <summary>
        /// Backing field for PickedUp; IgnoreCollisionCor reads it directly on another instance to
        /// skip the setter.
        /// </summary>
        private bool pickedUp;

        /// <summary>
        /// Read by other objects' PickCondition through GetStackable to decide whether this object
        /// may join a held stack.
        /// </summary>
        [SerializeField] private bool stackable;
        /// <summary>
        /// Handed to a BeltTapesVolume on trigger enter and taken back on trigger exit.
        /// </summary>
        [SerializeField] private CapsuleCollider clothCollider;

        [field: SerializeField] public Rigidbody Rb { get; private set; }

        [field: SerializeField] public Collider Collider { get; set; }

        [SerializeField] protected SingleInteraction interaction;

        [SerializeField] private FmodEvent pickupEvent;

        /// <summary>
        /// Restored by SetRbValues(false) on drop; while carried the body uses fixed values (mass
        /// 1, drag 10) instead.
        /// </summary>
        [SerializeField] protected float mass = 1f;
        [SerializeField] protected float drag = .5f;
        [SerializeField] protected float angularDrag = .05f;

        /// <summary>
        /// Resized by UpdateColliderSize as the stack grows, and also ignored briefly by a dropped
        /// object in IgnoreStackCollision.
        /// </summary>
        [SerializeField] private BoxCollider stackCollider;
        [SerializeField] private CheckObject checkPickup;

        /// <summary>
        /// True while this object sits in another object's stack; it keeps Rb kinematic through the
        /// PickedUp setter and makes both ownership callbacks return early.
        /// </summary>
        [SerializeField] private bool isStacked;
        #endregion


        #region Private
        protected Character character;

        /// <summary>
        /// Z size of stackCollider captured in Start; UpdateColliderSize adds to this base.
        /// </summary>
        private float stackStartingSize;
        private float stackStartingPos;

        /// <summary>
        /// Seconds the click has been held, advanced by AccumulateForceCoroutine and fed to the
        /// character's PushForce curve in Throw.
        /// </summary>
        private float throwTime;

        /// <summary>
        /// Set by a BarrierOutside trigger and cleared by BarrierInside or a successful respawn;
        /// FixedUpdateInternal polls it.
        /// </summary>
        private bool isOutsideOfPlayableArea;

        private Coroutine accumulateForceCoroutine;

        /// <summary>
        /// Last conveyor belt entered; cleared on exit.
        /// </summary>
        protected ConveyorBelt conveyor;

        private Coroutine ignoreCollisionCor;

        [SerializeField] private PopupData initialHint;

        private bool serverReadyForThrow;
        private bool throwDataReceived;
        private Vector3 throwDirection;
        private float throwForce;

        /// <summary>
        /// Cached in StartMultiplayer; stacking and unstacking switch which properties it
        /// synchronizes.
        /// </summary>
        private NetworkTransform networkTransform;
        #endregion

        #region Reference
        #endregion

        #region Unity

        /// <summary>
        /// The setter derives isKinematic. Picked up: kinematic only when stacked, so a carried
        /// object stays dynamic. Dropped in multiplayer: kinematic when stacked, or when a valid
        /// owner exists and it is not this peer, leaving simulation to the owning peer.
        /// </summary>
        public bool PickedUp
        {
            get => pickedUp;
            private set
            {
                pickedUp = value;
                if (value)
                {
                    Rb.isKinematic = isStacked;
                }
                else
                {
                    Rb.isKinematic = isStacked || LocalNetworkManager.GetInstance().MultiplayerEnabled && Owner.IsValid && !IsOwner;
                }
            }
        }

        /// <summary>
        /// Counts overlapping conveyor triggers: incremented on ConveyorBelt enter, decremented on
        /// exit.
        /// </summary>
        public int MovedByConveyors { get; private set; }

        /// <summary>
        /// Falls back to the attached Rigidbody, binds Pick as the interaction with PickCondition
        /// as its gate, and marks the NetworkObject as networked only when multiplayer is enabled.
        /// </summary>
        public override void Awake()
        {
            if (Rb == null)
            {
                Rb = GetComponent<Rigidbody>();
            }
            interaction.SetAction(Pick);
            interaction.SetCondition(PickCondition);
            pickupEvent.Initialize();
            if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
            {
                NetworkObject.SetIsNetworked(true);
            }
        }

        /// <summary>
        /// Registers with PhysicalObjectManager, which RespawnPhysicalObj later uses; the base
        /// stack size is recorded before the first UpdateColliderSize so the size formula has its
        /// base.
        /// </summary>
        private void Start()
        {
            PhysicalObjectManager.GetInstance().AddDefaultObject(this);
            if (stackCollider != null)
            {
                stackStartingSize = stackCollider.size.z;
                UpdateColliderSize();
            }
            StartMultiplayer();
        }

        /// <summary>
        /// Pairs with the AddDefaultObject registration in Start.
        /// </summary>
        public void OnDestroy()
        {
            PhysicalObjectManager.GetInstance().RemoveDefaultObject(this);
        }

        /// <summary>
        /// In multiplayer only the server instance runs FixedUpdateInternal; since
        /// TryResetPositionToSpawnPoint also needs IsOwner, a reset there happens only when the
        /// server is also the owner.
        /// </summary>
        private void FixedUpdate()
        {
            if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
            {
                if (!IsServer)
                {
                    return;
                }

                FixedUpdateInternal();
            }
            else
            {
                FixedUpdateInternal();
            }
        }

        /// <summary>
        /// Virtual hook; the base version only retries the respawn while the object is flagged
        /// outside the playable area.
        /// </summary>
        protected virtual void FixedUpdateInternal()
        {
            if (isOutsideOfPlayableArea)
            {
                TryResetPositionToSpawnPoint();
            }
        }
        #endregion

        #region Stack

        /// <summary>
        /// Objects without a checkPickup reference skip this silently.
        /// </summary>
        public void SetCheckPickupActive(bool active)
        {
            checkPickup?.gameObject.SetActive(active);
        }

        public bool GetIsStacked()
        {
            return isStacked;
        }

        public bool IsInStackAlready(PickupObject pickupObject)
        {
            return stackedPickup.Contains(pickupObject);
        }

        public bool IsStacking()
        {
            return stackedPickup.Count > 0;
        }

        public int GetStackedPickupAmount()
        {
            return stackedPickup.Count;
        }

        /// <summary>
        /// In multiplayer, first asks the server to give the stacked object to this client, then
        /// the server relays to all observers so every peer runs AddStackedInternal in the same
        /// order.
        /// </summary>
        public void AddStacked(PickupObject pickupObject, bool moveUp = false)
        {
            if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
            {
                pickupObject.ServerRpcAssignOwnership(ClientManager.Connection);
                ServerRpcAddStacked(pickupObject, moveUp);
            }
            else
            {
                AddStackedInternal(pickupObject, moveUp);
            }
        }

        /// <summary>
        /// Same as AddStacked, but in multiplayer it invokes the observers RPC directly instead of
        /// going through ServerRpcAddStacked.
        /// </summary>
        public void AddStackedForce(PickupObject pickupObject, bool moveUp = false)
        {
            if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
            {
                pickupObject.ServerRpcAssignOwnership(ClientManager.Connection);
                ObserverRpcAddStacked(pickupObject, moveUp);
            }
            else
            {
                AddStackedInternal(pickupObject, moveUp);
            }
        }

        /// <summary>
        /// RequireOwnership = false lets any client request stacking, not only this object's owner.
        /// </summary>
        [ServerRpc(RequireOwnership = false)]
        private void ServerRpcAddStacked(PickupObject pickupObject, bool moveUp)
        {
            ObserverRpcAddStacked(pickupObject, moveUp);
        }

        [ObserversRpc]
        private void ObserverRpcAddStacked(PickupObject pickupObject, bool moveUp)
        {
            AddStackedInternal(pickupObject, moveUp);
        }

        /// <summary>
        /// Order matters: isStacked is set before PickupRb so the PickedUp setter keeps the child
        /// kinematic. Each child sits 0.06 behind the previous top along its -forward, and the
        /// first sits 0.06 behind this object, so three children end at about -0.06, -0.12 and
        /// -0.18. moveUp shifts this object 0.06 forward.
        /// </summary>
        private void AddStackedInternal(PickupObject pickupObject, bool moveUp = false)
        {
            float stackPosOffset = .06f; //float seetings child offset
            pickupObject.isStacked = true;
            pickupObject.Collider.isTrigger = true;
            pickupObject.transform.rotation = transform.rotation;
            pickupObject.transform.SetParent(transform);
            pickupObject.PickupRb();

            pickupObject.SetCheckPickupActive(false);
            pickupObject.interaction.gameObject.SetActive(false);
            if (stackedPickup.Count > 0)
            {
                pickupObject.transform.position = stackedPickup[stackedPickup.Count - 1].transform.position -
                                      stackedPickup[stackedPickup.Count - 1].transform.forward * stackPosOffset;
            }
            else
            {
                pickupObject.transform.position = transform.position - transform.forward * stackPosOffset;
            }

            if (moveUp)
            {
                transform.position = transform.position + transform.forward * stackPosOffset;
            }

            stackedPickup.Add(pickupObject);

            // Stacked children sync position and rotation only, without extrapolation or local
            // space, and their local rotation is reset to match the parent.
            if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
            {
                pickupObject.networkTransform.SetSynchronizedProperties(SynchronizedProperty.Position | SynchronizedProperty.Rotation);
                pickupObject.transform.localRotation = Quaternion.identity;
            }
            UpdateColliderSize();
        }

        /// <summary>
        /// With base size S and n stacked objects, z becomes S + 0.06·(n−1) and the collider shifts
        /// -0.032·(n−1); for n = 3 that is S + 0.12 at -0.064. One object leaves the base size, and
        /// an empty stack deactivates the collider.
        /// </summary>
        public void UpdateColliderSize()
        {
            if (stackedPickup.Count > 0)
            {
                stackCollider.gameObject.SetActive(true);
                stackCollider.size = new Vector3(stackCollider.size.x, stackCollider.size.y, stackStartingSize + 0.06f * Mathf.Max(stackedPickup.Count - 1, 0));
                stackCollider.transform.localPosition = new Vector3(0f, 0f, (-0.032f) * Mathf.Max(stackedPickup.Count - 1, 0));
            }
            else
            {
                stackCollider.gameObject.SetActive(false);
            }
        }


        #endregion

        #region Interact

        /// <summary>
        /// First drops the top stacked object if there is one, otherwise this object; Second always
        /// drops this object, with any stack still parented to it. Other interaction values are
        /// ignored.
        /// </summary>
        public virtual void Interact(Character character, Enums.Interaction interaction,
            Interactable.ForceInteractionData forceInteractionData = default)
        {
            switch (interaction)
            {
                case Enums.Interaction.First:
                    DropOneStackedOrDrop(character, forceInteractionData);
                    return;
                case Enums.Interaction.Second:
                    Drop(character, forceInteractionData);
                    return;
            }
        }

        private void DropOneStackedOrDrop(Character character, 
            Interactable.ForceInteractionData forceInteractionData)
        {
            if (IsStacking())
            {
                DropOneStacked(forceInteractionData);
                return;
            }
            Drop(character, forceInteractionData);
        }

        /// <summary>
        /// Pressing Click marks the character as holding and starts charging; the matching
        /// InteractUp decides between dropping one and throwing.
        /// </summary>
        public virtual void InteractDown(Character character, Enums.Interaction interaction,
            Interactable.ForceInteractionData forceInteractionData = default)
        {
            if (interaction == Enums.Interaction.Click)
            {
                character.SetHoldingInteraction(true);
                StartAccumulatingForce();
            }
        }

        /// <summary>
        /// Charging stops before DropOneOrThrow, so throwTime holds the duration at release when
        /// Throw reads it.
        /// </summary>
        public virtual void InteractUp(Character character, Enums.Interaction interaction,
            Interactable.ForceInteractionData forceInteractionData = default)
        {
            if (interaction == Enums.Interaction.Click)
            {
                character.SetHoldingInteraction(false);
                StopAccumulatingForce();
                DropOneOrThrow(character, forceInteractionData);
            }
        }

        /// <summary>
        /// With a stack, releasing drops only the top object; the multiplayer branch uses the
        /// connection overload, and both overloads relay to observers.
        /// </summary>
        private void DropOneOrThrow(Character character,
            Interactable.ForceInteractionData forceInteractionData)
        {
            if (IsStacking())
            {
                if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
                {
                    ServerRpcDropOneStacked(ClientManager.Connection, forceInteractionData);
                }
                else
                {
                    DropOneStacked(forceInteractionData);
                }
                return;
            }
            Throw(character, forceInteractionData);
        }


        /// <summary>
        /// Turns the object about the world up axis by vec.x and the world right axis by vec.y,
        /// pivoting on its own position.
        /// </summary>
        public void Rotate(Vector2 vec)
        {
            transform.RotateAround(Vector3.up, vec.x);
            transform.RotateAround(Vector3.right, vec.y);
        }

        /// <summary>
        /// Sets the local flag first, then asks the server to push the same flag to every other
        /// client (the caller is excluded). Stacked children are flagged too, and their transforms
        /// sync position and rotation.
        /// </summary>
        private void PickupRb()
        {
            PickedUp = true;
            if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
            {
                ServerRpcSetPickedUp(ClientManager.Connection, true);
            }
            SetRbValues(true);

            foreach (var pickupObject in stackedPickup)
            {
                pickupObject.PickedUp = true;
                if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
                {
                    pickupObject.ServerRpcSetPickedUp(ClientManager.Connection, true);
                    pickupObject.networkTransform.SetSynchronizedProperties(SynchronizedProperty.Position | SynchronizedProperty.Rotation);
                }
            }
        }

        /// <summary>
        /// Mirrors PickupRb, but stacked children only change their local flag, with no RPC per
        /// child.
        /// </summary>
        protected virtual void DropRb()
        {
            PickedUp = false;
            if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
            {
                ServerRpcSetPickedUp(ClientManager.Connection, false);
            }
            SetRbValues(false);

            foreach (var pickupObject in stackedPickup)
            {
                pickupObject.PickedUp = false;
            }
        }

        /// <summary>
        /// Carry settings turn gravity off and raise drag and angular drag to 10 so the body
        /// settles quickly, with interpolation off. Drop settings restore gravity, the serialized
        /// mass and drags, and interpolation.
        /// </summary>
        protected void SetRbValues(bool pickup)
        {
            if (pickup)
            {
                Rb.useGravity = false;
                Rb.mass = 1f;
                Rb.drag = 10f;
                Rb.angularDrag = 10f;
                Rb.interpolation = RigidbodyInterpolation.None;
            }
            else
            {
                Rb.useGravity = true;
                Rb.mass = mass;
                Rb.drag = drag;
                Rb.angularDrag = angularDrag;
                Rb.interpolation = RigidbodyInterpolation.Interpolate;
            }
        }

        /// <summary>
        /// Physics and layers change first. With a character, ownership of this object and its
        /// stack is requested for this client, then the carry flag is set and TakeItem is called.
        /// The hint-reminder input is bound only if GetPickupAmount reads zero after TakeItem. A
        /// null character skips all character and ownership bookkeeping.
        /// </summary>
        public virtual void PickUp(Character character, Interactable.ForceInteractionData forceInteractionData)
        {
            PickupRb();
            foreach (var tran in gameObject.GetComponentsInChildren<Transform>())
            {
                if (tran.gameObject.layer == PickupObjectLayer)
                {
                    tran.gameObject.layer = CarryingPickupObjectLayer;
                }
            }

            if (character != null)
            {
                if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
                {
                    ServerRpcAssignOwnership(ClientManager.Connection);

                    foreach (var pickupObject in stackedPickup)
                    {
                        pickupObject.ServerRpcAssignOwnership(ClientManager.Connection);
                    }
                }

                this.character = character;
                FlagsManager.SetFlag(FlagName.PlayerIsCarringObject, true);
                character.TakeItem(this);
                if (character.GetPickupAmount() == 0)
                {
                    InputManager.GetInstance().AddPerformed(Enums.Input.PickupObjectHints,
                        new System.Action<InputAction.CallbackContext>(RemindHints));
                }
                ShowHint();
            }
            // Disabling the interaction object keeps this object from being picked again while
            // held; DropInternal re-enables it.
            interaction.gameObject.SetActive(false);
            PlayPickUpAudio(transform.position);
        }

        private void PlayPickUpAudio(Vector3 v)
        {
            InteractionAudio.Instance.PickUp(v);
        }

        /// <summary>
        /// In multiplayer the server relays to every observer, so each peer, the caller included,
        /// pops the same top object.
        /// </summary>
        public void DropOneStacked(Interactable.ForceInteractionData forceInteractionData = default)
        {
            if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
            {
                ServerRpcDropOneStacked(forceInteractionData);
            }
            else
            {
                DropOneStackedInternal(forceInteractionData);
            }
        }

        /// <summary>
        /// Does nothing on an empty stack. The top object is unparented and its network transform
        /// switched to local space with extrapolation, and isStacked is cleared before DropInternal
        /// so its PickedUp setter can release kinematic. Passing this object makes the dropped one
        /// ignore this object's colliders for a while, and firstOneDropped false keeps the
        /// character's held object set.
        /// </summary>
        private void DropOneStackedInternal(Interactable.ForceInteractionData forceInteractionData)
        {
            if (stackedPickup.Count == 0)
            {
                return;
            }
            stackedPickup[stackedPickup.Count - 1].transform.SetParent(null);
            if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
            {
                stackedPickup[stackedPickup.Count - 1].networkTransform.SetSynchronizedProperties(
                    SynchronizedProperty.Position | SynchronizedProperty.Rotation | SynchronizedProperty.Extrapolation | SynchronizedProperty.LocalSpace);
            }
            stackedPickup[stackedPickup.Count - 1].isStacked = false;
            stackedPickup[stackedPickup.Count - 1].DropInternal(character, this, forceInteractionData, false);
            stackedPickup.Remove(stackedPickup[stackedPickup.Count - 1]);
            UpdateColliderSize();
        }

        /// <summary>
        /// Returns unless the object is picked up or force is set. The character is dereferenced
        /// for GetPickUpObjects, so it must not be null here. In multiplayer the caller runs
        /// DropInternal locally first, then the server relays it to observers other than the owner.
        /// </summary>
        public virtual void Drop(Character character,
            Interactable.ForceInteractionData forceInteractionData = default, bool firstOneDropped = true, bool force = false)
        {
            if (!PickedUp && !force)
            {
                return;
            }
            if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
            {
                DropInternal(character, character.GetPickUpObjects(), forceInteractionData, firstOneDropped);
                ServerRpcDrop(ClientManager.Connection, character.GetPickUpObjects(), forceInteractionData, firstOneDropped);
            }
            else
            {
                DropInternal(character, character.GetPickUpObjects(), forceInteractionData, firstOneDropped);
            }
        }

        /// <summary>
        /// Runs on every peer for one drop: it restores solid collision, check object, physics and
        /// layers. Only when a character still holds something does it clear the carry flag and
        /// call DropItem. firstOneDropped additionally unsets the held object, releases holding and
        /// stops any force charge.
        /// </summary>
        private void DropInternal(Character character, PickupObject pickupObject, 
            Interactable.ForceInteractionData forceInteractionData, bool firstOneDropped)
        {
            if (Collider != null)
            {
                Collider.isTrigger = false;
            }

            SetCheckPickupActive(true);
            DropRb();
            foreach (var tran in gameObject.GetComponentsInChildren<Transform>())
            {
                if (tran.gameObject.layer == CarryingPickupObjectLayer)
                {
                    tran.gameObject.layer = PickupObjectLayer;
                }
            }

            if (character != null && character.HasPickupObject())
            {
                this.character = null;
                FlagsManager.SetFlag(FlagName.PlayerIsCarringObject, false);
                character.DropItem(firstOneDropped);
                if (firstOneDropped)
                {
                    character.UnsetPickupObject();
                    character.SetHoldingInteraction(false);
                    Dropped();
                }
                InputManager.GetInstance().RemovePerformed(Enums.Input.PickupObjectHints,
                    new System.Action<InputAction.CallbackContext>(RemindHints));
            }
            // Interaction is re-enabled and collisions with the carrier's stack are suppressed
            // before ownership is handed over.
            interaction.gameObject.SetActive(true);

            IgnoreStackCollision(pickupObject);

            // A luggage cart entered while carrying is remembered in OnTriggerEnter; on drop, this
            // object and its stack pass to the cart's owner if that differs.
            if (luggageCartNetworked != null)
            {
                if (luggageCartNetworked.Owner != Owner)
                {
                    LuggageCartAssignOwnership(luggageCartNetworked);
                }
            }
        }

        /// <summary>
        /// Returns when either collider is missing. A still-running previous ignore is cancelled
        /// and its pairs restored before the new pair (the other object's stack collider, then its
        /// main collider) is ignored, so only one ignore set is active at a time.
        /// </summary>
        private void IgnoreStackCollision(PickupObject pickupObject)
        {
            if (Collider == null || pickupObject == null)
            {
                return;
            }
            if (ignoreCollisionCor != null)
            {
                StopCoroutine(ignoreCollisionCor);
                ignoreCollisionCor = null;
                if (collidersToIgnore != null && collidersToIgnore.Count > 0)
                {
                    foreach (var col in collidersToIgnore)
                    {
                        Physics.IgnoreCollision(Collider, col, false);
                    }
                }
                collidersToIgnore.Clear();
            }

            collidersToIgnore.Add(pickupObject.stackCollider);
            collidersToIgnore.Add(pickupObject.Collider);
            foreach (var col in collidersToIgnore)
            {
                Physics.IgnoreCollision(Collider, col, true);
            }

            ignoreCollisionCor = StartCoroutine(IgnoreCollisionCor(pickupObject));
        }

        /// <summary>
        /// Filled in IgnoreStackCollision, where the first entry is always the other object's stack
        /// collider; IgnoreCollisionCor measures distance to it.
        /// </summary>
        private List<Collider> collidersToIgnore = new List<Collider>();

        /// <summary>
        /// Checks every 0.1 s and ends once this object is more than 0.6 from the first ignored
        /// collider or the other object is no longer picked up. For example, a dropped box rolling
        /// 0.7 away has collisions restored on the next tick.
        /// </summary>
        private IEnumerator IgnoreCollisionCor(PickupObject pickupObject)
        {
            bool stopDist = false;
            while(!stopDist)
            {
                yield return new WaitForSeconds(.1f);
                if (Vector3.Distance(gameObject.transform.position, collidersToIgnore[0].transform.position) > .6f
                    || !pickupObject.pickedUp)
                {
                    stopDist = true;
                }
            }
            foreach (var col in collidersToIgnore)
            {
                Physics.IgnoreCollision(Collider, col, false);
            }
            collidersToIgnore.Clear();
            ignoreCollisionCor = null;
        }

        /// <summary>
        /// Pops the top object without DropInternal; the stack must be non-empty or the index
        /// lookup throws.
        /// </summary>
        public PickupObject RemoveStacked()
        {
            PickupObject pickup = stackedPickup[stackedPickup.Count - 1];
            RemoveStackedInternal(pickup);
            return pickup;
        }
        /// <summary>
        /// On multiplayer clients the removed object gets carry physics values and stays kinematic;
        /// on the server or in single-player it gets drop values and becomes dynamic. The server
        /// then replays the removal on clients, and ExcludeServer stops a host from running it
        /// twice.
        /// </summary>
        private void RemoveStackedInternal(PickupObject pickup)
        {
            stackedPickup.Remove(pickup);
            UpdateColliderSize();
            pickup.isStacked = false;
            if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
            {
                pickup.networkTransform.SetSynchronizedProperties(
                    SynchronizedProperty.Position | SynchronizedProperty.Rotation | SynchronizedProperty.Extrapolation | SynchronizedProperty.LocalSpace);
            }
            pickup.interaction.gameObject.SetActive(true);
            var kinematic = LocalNetworkManager.GetInstance().MultiplayerEnabled && !IsServer;
            pickup.SetRbValues(kinematic);
            pickup.Rb.isKinematic = kinematic;
            pickup.Collider.isTrigger = false;
            pickup.transform.SetParent(null);
            pickup.SetCheckPickupActive(true);

            if (LocalNetworkManager.GetInstance().MultiplayerEnabled && IsServer)
            {
                ObserverRpcRemoveStackedInternal(pickup);
            }
        }
        [ObserversRpc(ExcludeServer = true)]
        private void ObserverRpcRemoveStackedInternal(PickupObject pickup)
        {
            RemoveStackedInternal(pickup);
        }

        private void Dropped()
        {
            StopAccumulatingForce();
        }

        /// <summary>
        /// Dispatches on trigger tag. For a luggage cart, only the owner acts in multiplayer: while
        /// carried it just remembers the cart for DropInternal, otherwise it hands ownership to a
        /// valid cart owner that differs from its own. The other collider is assumed to have an
        /// attached Rigidbody.
        /// </summary>
        protected virtual void OnTriggerEnter(Collider other)
        {
            if (other.CompareTag("ConveyorBelt"))
            {
                ConveyorBelt belt = other.GetComponent<ConveyorBelt>();
                belt.RegisterRigidbody(this);
                conveyor = belt;
                MovedByConveyors++;
            }
            else if (other.CompareTag("BeltTapesVolume"))
            {
                other.GetComponent<BeltTapesVolume>().AddCollider(clothCollider);
            }
            else if (other.CompareTag("LuggageCart"))
            {
                if (LocalNetworkManager.GetInstance().MultiplayerEnabled && IsOwner)
                {
                    var networked = other.attachedRigidbody.GetComponent<NetworkObject>();
                    if (networked == null) { return; }
                    if (PickedUp)
                    {
                        luggageCartNetworked = networked;
                        return;
                    }
                    if (networked.Owner.IsValid)
                    {
                        if (networked.Owner != Owner)
                        {
                            LuggageCartAssignOwnership(networked);
                        }
                    }
                }
            }
            else if (other.CompareTag("BarrierOutside"))
            {
                isOutsideOfPlayableArea = true;
            }
            else if (other.CompareTag("BarrierInside"))
            {
                isOutsideOfPlayableArea = false;
            }
        }

        private NetworkObject luggageCartNetworked = null;

        /// <summary>
        /// A free, unstacked object hit in multiplayer by a vehicle body with a valid owner other
        /// than its own passes ownership of itself and each stacked object to that vehicle's owner.
        /// </summary>
        protected virtual void OnCollisionEnter(Collision other)
        {
            if (!PickedUp && !isStacked && other.rigidbody != null)
            {
                if(LocalNetworkManager.GetInstance().MultiplayerEnabled && IsOwner)
                {
                    var vehicle = other.rigidbody.GetComponent<NWH_VehicleControllerAddon>();
                    if (vehicle != null && vehicle.Owner.IsValid && vehicle.Owner != Owner)
                    {
                        ServerRpcAssignOwnership(vehicle.Owner);
                        foreach (var pickupObject in stackedPickup)
                        {
                            pickupObject.ServerRpcAssignOwnership(vehicle.Owner);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Skipped for non-owners in multiplayer and while carried, stacked or kinematic. The
        /// outside flag then stays set, so FixedUpdateInternal retries every physics step until a
        /// respawn succeeds.
        /// </summary>
        protected virtual void TryResetPositionToSpawnPoint()
        {
            if (LocalNetworkManager.GetInstance().MultiplayerEnabled && !IsOwner)
            {
                return;
            }
            if (PickedUp || isStacked || Rb.isKinematic)
            {
                return;
            }
            PhysicalObjectManager.GetInstance().RespawnPhysicalObj(this);
            isOutsideOfPlayableArea = false;

            Debug.Log("Reseted Position To Spawn Point: "+name);
        }

        /// <summary>
        /// Sets Rb kinematic and asks the server to give this object and every stacked object to
        /// the cart's owner.
        /// </summary>
        private void LuggageCartAssignOwnership(NetworkObject otherNetworked)
        {
            Rb.isKinematic = true;
            ServerRpcAssignOwnership(otherNetworked.Owner);
            foreach (var pickupObject in stackedPickup)
            {
                Rb.isKinematic = true;
                pickupObject.ServerRpcAssignOwnership(otherNetworked.Owner);
            }
        }

        /// <summary>
        /// Mirrors OnTriggerEnter for conveyors and belt tapes; leaving a cart only forgets it,
        /// without changing ownership.
        /// </summary>
        protected virtual void OnTriggerExit(Collider other)
        {
            if (other.CompareTag("ConveyorBelt"))
            {
                other.GetComponent<ConveyorBelt>().UnregisterRigidbody(this);
                MovedByConveyors--;
                conveyor = null;
            }
            else if (other.CompareTag("BeltTapesVolume"))
            {
                other.GetComponent<BeltTapesVolume>().RemoveCollider(clothCollider);
            }
            else if (other.CompareTag("LuggageCart"))
            {
                luggageCartNetworked = null;
            }
        }
        #endregion

        #region Conditions
        /// <summary>
        /// Bound action from Awake; re-checks PickedUp in case another path picked the object up
        /// after the condition ran, then plays the FMOD event after the InteractionAudio cue from
        /// PickUp.
        /// </summary>
        private void Pick(Character character, Interactable.ForceInteractionData forceInteractionData)
        {
            if (PickedUp)
            {
                return;
            }

            PickUp(character, forceInteractionData);
            if (character != null)
            {
                character.SetPickupObject(this);
            }
            PlayPickupSound();
        }

        public void PlayPickupSound()
        {
            pickupEvent.PlayOneShoot(transform.position);
        }

        /// <summary>
        /// Refuses when already carried, or when the character has a rope or is carrying. If the
        /// character already holds objects, a non-stackable object is refused while the held one is
        /// stackable, and an object carrying its own stack is always refused.
        /// </summary>
        private bool PickCondition(Character character)
        {
            if (PickedUp)
            {
                return false;
            }
            if (character.IsHasRope())
            {
                return false;
            }
            if (character.IsCarrying())
            {
                return false;
            }
            if (character.GetPickupAmount() > 0)
            {
                if (!stackable && character.GetPickUpObjects() != null && character.GetPickUpObjects().GetStackable())
                {
                    return false;
                }
                if (this.stackedPickup.Count > 0)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// IBoolable value: true while the object is picked up.
        /// </summary>
        public bool Value()
        {
            return PickedUp;
        }

        public Transform GetTransform()
        {
            return transform;
        }

        public Rigidbody GetRigidbody()
        {
            return Rb;
        }
        #endregion

        #region Throw
        /// <summary>
        /// No charge while a stack exists, because release then drops one instead of throwing. Any
        /// running charge is restarted from zero.
        /// </summary>
        private void StartAccumulatingForce()
        {
            if(GetStackedPickupAmount() != 0) { return; }
            throwTime = 0;
            ThrowPowerBar.GetInstance().Show();
            if (accumulateForceCoroutine != null)
            {
                StopCoroutine(accumulateForceCoroutine);
            }

            accumulateForceCoroutine = StartCoroutine(AccumulateForceCoroutine());
        }

        /// <summary>
        /// A no-op when no charge is running, so the bar is hidden only if StartAccumulatingForce
        /// showed it.
        /// </summary>
        private void StopAccumulatingForce()
        {
            if(accumulateForceCoroutine == null) { return; }
            
            ThrowPowerBar.GetInstance().Hide();
            StopCoroutine(accumulateForceCoroutine);
            accumulateForceCoroutine = null;
        }

        /// <summary>
        /// The bar value is throwTime divided by the local player's MaxForceAtTime, unclamped here;
        /// with MaxForceAtTime 2, one second held shows 0.5.
        /// </summary>
        private IEnumerator AccumulateForceCoroutine()
        {
            while (true)
            {
                throwTime += Time.deltaTime;
                ThrowPowerBar.GetInstance().
                    UpdateValue(throwTime / PlayerManager.GetInstance().GetCharacter().MaxForceAtTime);
                yield return null;
            }
        }

        /// <summary>
        /// Drop runs first so gravity and normal physics are back before the push. Force is
        /// PushForce evaluated at the held time times ForceMultiply, applied once along
        /// camera→carry point; a curve value of 300 with multiplier 2 gives 600. The local
        /// throwForce hides the field of the same name.
        /// </summary>
        private void Throw(Character character, 
            Interactable.ForceInteractionData forceInteractionData)
        {
            if (!PickedUp)
            {
                return;
            }
            Drop(character, forceInteractionData);
            float throwForce = character.PushForce.Evaluate(throwTime) * character.ForceMultiply;
            var x = (PlayerManager.GetInstance().GetCarryObjectPoint().position
                    - PlayerManager.GetInstance().GetMainCam().transform.position).normalized;
            Rb.AddForce(x * throwForce);
        }
        #endregion

        #region Pickup settings
        /// <summary>
        /// Queues initialHint through PopupsManager; RemindHints reuses it for the hint input.
        /// </summary>
        public void ShowHint()
        {
            PopupsManager.GetInstance().TryAddPopup(initialHint);
        }

        private void RemindHints(InputAction.CallbackContext context)
        {
            ShowHint();
        }
        public bool GetStackable()
        {
            return stackable;
        }
        #endregion

        #region networking
        /// <summary>
        /// Subscribes to remote connection changes while the server runs; OnStopServer removes the
        /// handler again.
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
        /// When a client's connection stops, an object owned by that client loses its owner;
        /// objects owned by anyone else are untouched.
        /// </summary>
        [Server]
        private void HandleRemoteClientConnectionState(NetworkConnection connection, RemoteConnectionStateArgs remoteConnectionStateArgs)
        {
            if (remoteConnectionStateArgs.ConnectionState == RemoteConnectionState.Stopped)
            {
                if (OwnerId != connection.ClientId)
                {
                    return;
                }

                RemoveOwnership();
            }
        }

        /// <summary>
        /// Called from Start. Pure clients begin kinematic until an ownership callback changes it,
        /// and the NetworkTransform is cached here for the stacking code.
        /// </summary>
        private void StartMultiplayer()
        {
            if (IsClientOnly)
            {
                Rb.isKinematic = true;
            }
            networkTransform = GetComponent<NetworkTransform>();
        }

        /// <summary>
        /// Stacked objects and the server instance are ignored. If this client became owner, the
        /// body is dynamic; otherwise it is kinematic unless currently picked up.
        /// </summary>
        public override void OnOwnershipClient(NetworkConnection prevOwner)
        {
            base.OnOwnershipClient(prevOwner);
            if (isStacked)
            {
                return;
            }
            if (IsServer)
            {
                return;
            }

            if (Owner.ClientId == ClientManager.Connection.ClientId)
            {
                Rb.isKinematic = false;
                return;
            }
            Rb.isKinematic = !PickedUp;
        }

        /// <summary>
        /// A host (IsClient) makes the body dynamic when it owns the object itself or no one does.
        /// A dedicated server does so only when no one owns it. Otherwise the body is kinematic
        /// unless picked up, and stacked objects are skipped.
        /// </summary>
        public override void OnOwnershipServer(NetworkConnection prevOwner)
        {
            base.OnOwnershipServer(prevOwner);
            var clientId = Owner.ClientId;
            if (isStacked)
            {
                return;
            }

            if (IsClient)
            {
                if (clientId == ClientManager.Connection.ClientId || clientId == NetworkManager.EmptyConnection.ClientId)
                {
                    Rb.isKinematic = false;
                    return;
                }
                Rb.isKinematic = !PickedUp;
                return;
            }

            if (Owner.ClientId == NetworkManager.EmptyConnection.ClientId)
            {
                Rb.isKinematic = false;
                return;
            }
            Rb.isKinematic = !PickedUp;
        }

        #region ServerRpcs
        /// <summary>
        /// callerConn is not used; both overloads just relay the drop to all observers.
        /// </summary>
        [ServerRpc(RequireOwnership = false)]
        private void ServerRpcDropOneStacked(NetworkConnection callerConn,
            Interactable.ForceInteractionData forceInteractionData)
        {
            ObserversRpcDropOneStacked(forceInteractionData);
        }

        /// <summary>
        /// The caller already ran DropInternal in Drop; the relay skips the owner to avoid
        /// repeating it there.
        /// </summary>
        [ServerRpc(RequireOwnership = false)]
        private void ServerRpcDrop(NetworkConnection callerConn, PickupObject pickupObject,
            Interactable.ForceInteractionData forceInteractionData, bool firstOneDropped)
        {
            ObserversRpcDrop(callerConn, pickupObject, forceInteractionData, firstOneDropped);
        }

        /// <summary>
        /// Each observer passes its local character only when it is the calling connection; the
        /// rest pass null, so only the character-free steps (physics, layers, interaction,
        /// collision ignore) run.
        /// </summary>
        [ObserversRpc(ExcludeOwner = true)]
        private void ObserversRpcDrop(NetworkConnection connection, PickupObject pickupObject,
            Interactable.ForceInteractionData forceInteractionData, bool firstOneDropped)
        {
            DropInternal(ClientManager.Connection == connection ? PlayerManager.GetInstance().GetCharacter() : null,
                pickupObject, forceInteractionData, firstOneDropped);
        }

        /// <summary>
        /// Lets any client ask the server to move ownership, including to another client's
        /// connection.
        /// </summary>
        [ServerRpc(RequireOwnership = false)]
        private void ServerRpcAssignOwnership(NetworkConnection networkConnection)
        {
            GiveOwnership(networkConnection);
        }

        [ServerRpc(RequireOwnership = false)]
        private void ServerRpcDropOneStacked(
            Interactable.ForceInteractionData forceInteractionData)
        {
            ObserversRpcDropOneStacked(forceInteractionData);
        }

        [ObserversRpc]
        private void ObserversRpcDropOneStacked(
            Interactable.ForceInteractionData forceInteractionData)
        {
            DropOneStackedInternal(forceInteractionData);
        }

        /// <summary>
        /// Sends the flag to every client except the caller, which already set it locally.
        /// </summary>
        [ServerRpc(RequireOwnership = false)]
        private void ServerRpcSetPickedUp(NetworkConnection callerConn, bool isPickedUp)
        {
            foreach (var conn in ServerManager.Clients.Values)
            {
                if (conn == callerConn) { continue; }
                TargetRpcSetPickedUp(conn, isPickedUp);
            }
        }
        #endregion

        #region Observers
        /// <summary>
        /// Goes through the PickedUp setter, so the receiving peer also recomputes isKinematic.
        /// </summary>
        [TargetRpc]
        private void TargetRpcSetPickedUp(NetworkConnection conn, bool isPickedUp)
        {
            PickedUp = isPickedUp;
        }
        #endregion
        #endregion
    }
}
