using FMODUnity;
using Cinemachine;
using JalroRen;
using JalroRen.UI;
using JalroRen.Player;
using JalroRen.Interactions;
using JalroRen.Ropes;
using StarterAssets;
using System.Collections;
using TMPro;
using UnityEngine;
using static Enums;
using Interaction = Enums.Interaction;

/// <summary>
/// Main class for character in "Guide" role (Player).
/// </summary>
public class Character : MonoBehaviour
{
    [SerializeField]
    float pickupObjectCarryingSpeed = 3000f;
    [SerializeField]
    float forceMultiply = 200f;
    [SerializeField]
    float maxForceAtTime = 1f;
    [SerializeField]
    float pickupRotateSpeed = 0.1f;

    [SerializeField]
    float standingHeight = 1.7f;
    [SerializeField]
    float standingRadius = 0.5f;
    [SerializeField]
    float standingCameraPosY = 1.65f;
    [SerializeField]
    float crouchingHeight = 1f;
    [SerializeField]
    float crouchingRadius = 0.25f;
    [SerializeField]
    float crouchingCameraPosY = 1.4f;
    [SerializeField]
    int maxPickedUpObjects = 5;

    [SerializeField]
    CharacterController playerCharacterController;

    [SerializeField]
    Transform followCameraTransform;

    [SerializeField]
    Transform playerPositioner;

    [SerializeField]
    Transform tabletTransform;

    [SerializeField]
    MonoBehaviour vehicleInputReceiver;

    [SerializeField]
    CinemachineVirtualCamera playerTabletCamera;

    [SerializeField]
    CanvasGroup crosshair;

    [SerializeField]
    LayerMask interactionLayer;

    [SerializeField]
    LayerMask ringCheckLayer;

    [SerializeField]
    CheckArea CheckVehicle;

    [SerializeField]
    Transform ropeSnapPoint;

    [SerializeField]
    AnimationCurve pushForce;

    FirstPersonController firstPersonController;
    Transform mainCameraTransform;
    Transform playerCameraRoot;
    Camera mainCam;

    //Interaction variables
    Delegates.ActionCallback onUpdate = (Character aa, Interactable.ForceInteractionData bb) =>
    {
        return;
    };

    private bool canInteract = true;
    Interactable interactable;
    IHover hover;
    PickupObject pickupObjects;
    public RaycastHit InteractionHit { get; private set; }
    /// <summary>
    /// Holds up to five hits per ray; further hits are dropped.
    /// </summary>
    readonly RaycastHit[] raycastHits = new RaycastHit[5];
    CharacterInventory inventory;

    bool isInteractingWithPanel;
    bool holdingInteraction;

    //Crouching and standing
    bool crouching;

    float throwTime;

    //Ropes
    FuelRope fuelRope;
    GroundingRope groundingRope;
    RopeBase currentRope;

    //Object carrying
    Coroutine carryingCoroutine;

    //Animations
    /// <summary>
    /// Object role: For testing only
    /// </summary>
    [Header("Animation: ")]
    [SerializeField]
    Animation playerAnimation;
    /// <summary>
    /// Static animation component - set it with serialized field
    /// </summary>
    static Animation PlayerAnimation;

    //Achievements
    bool achievementMaratonUnlocked;
    bool isRunning;
    Vector3 runningStartPos;

    //Camera Blocking
    Vector3 targetCameraPos;
    const int InteractRaycastHitCount = 5;

    //Camera Interpolation
    const float MaxInterpolationDistance = 0.1f;

    #region Getters

    /// <summary>
    /// Gets the snap point of the player's rope.
    /// </summary>
    /// <returns></returns>
    public Transform GetRopeSnapPoint()
    {
        return ropeSnapPoint;
    }

    /// <summary>
    /// Adds an action to the updater.
    /// </summary>
    /// <param name="action"></param>
    public void AddOnUpdate(Delegates.ActionCallback action)
    {
        onUpdate += action;
    }

    /// <summary>
    /// Removes an action from the updater.
    /// </summary>
    /// <param name="action"></param>
    public void RemoveOnUpdate(Delegates.ActionCallback action)
    {
        onUpdate -= action;
    }

    /// <summary>
    /// Gets the player positioner that is used as a DefaultRigTarget.
    /// </summary>
    /// <returns></returns>
    public Transform GetPlayerPositioner()
    {
        return playerPositioner;
    }

    /// <summary>
    /// Gets the player tablet camera.
    /// </summary>
    /// <returns></returns>
    public CinemachineVirtualCamera GetPlayerTabletCamera()
    {
        return playerTabletCamera;
    }

    #endregion

    /// <summary>
    /// Enables or disables the vehicle input receiver.
    /// </summary>
    /// <param name="turn"></param>
    public void EnableVehicleInput(bool turn)
    {
        vehicleInputReceiver.enabled = turn;
    }

    private void Awake()
    {
        firstPersonController = GetComponent<FirstPersonController>();
        // Stand doubles as the jump action, so jumping while crouched tries to stand instead.
        firstPersonController.SetJumpAction(Stand);
        inventory = new CharacterInventory();

        playerCameraRoot = transform.Find("PlayerCameraRoot");
        targetCameraPos = new Vector3(0, standingCameraPosY, 0);
        if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
        {
            LocalNetworkManager.GetInstance().GetOwnedPlayer().SpawnPlayerAvatar();
        }
    }

    private void Start()
    {
        PlayerManager.GetInstance().SetCharacter(this);
        mainCam = GameObject.FindWithTag("MainCamera").GetComponent<Camera>();
        mainCameraTransform = mainCam.transform;

        // The static copy is shared by every Character; the last one to run Start sets it.
        PlayerAnimation = playerAnimation;
        CheckVehicle.SetAddedAction(VehicleAdded);
        CheckVehicle.SetRemovedAction(VehicleRemoved);
        CheckVehicle.StartChecking();

        // Read once here; while it is true, CheckAchievement does nothing.
        achievementMaratonUnlocked = PlatformManager.GetInstance().AchievementUnlocked(Enums.Achievement.ACH_MARATHON_RUNNER);
    }

    /// <summary>
    /// Fixed update connected to CharacterInteraction. Checks the interaction and runs updates from subscribed functions.
    /// </summary>
    public void Updater()
    {
        if (canInteract)
        {
            CheckInteraction();
        }
        // onUpdate starts as a no-op lambda that RemoveOnUpdate cannot remove, so this call never
        // hits a null delegate.
        onUpdate(this, GatherInteractionData());

        InterpolateCameraPos();
        CheckAchievement();
    }

    void InterpolateCameraPos()
    {
        if (playerCameraRoot.transform.localPosition != targetCameraPos)
        {
            // Moves at most 0.1 per call. Crouching from 1.65 to 1.4 takes three calls: 0.1, 0.1,
            // then 0.05.
            playerCameraRoot.transform.localPosition = Vector3.MoveTowards(playerCameraRoot.transform.localPosition, targetCameraPos, MaxInterpolationDistance);
        }
    }

    void CheckAchievement()
    {
        if (!SteamManager.Initialized) return;

        // Only a change in running state does anything. The start position is stored when a sprint
        // begins, and the distance is reported when it ends.
        if (achievementMaratonUnlocked || isRunning == firstPersonController.IsRunning) return;

        isRunning = firstPersonController.IsRunning;

        if (isRunning)
        {
            runningStartPos = transform.position;
        }
        else
        {
            // Straight-line distance between start and stop, truncated: a 42.9 m sprint reports
            // 42.
            int meters = (int)Vector3.Distance(runningStartPos, transform.position);

            PlatformManager.GetInstance().SetAchievementStat(Enums.AchievementStat.sprint_meters, meters);
        }
    }

    /// <summary>
    /// Teleports the player.
    /// </summary>
    /// <param name="position"></param>
    public void TeleportPlayer(Vector3 position)
    {
        // The CharacterController is disabled while the transform moves, because an enabled
        // controller can overwrite a directly set position.
        playerCharacterController.enabled = false;
        SetPlayerPosition(position);
        // The follow camera is snapped to the first child so it does not glide from the old spot.
        // This expects child 0 to be the camera anchor.
        followCameraTransform.position = this.transform.GetChild(0).position;
        playerCharacterController.enabled = true;
    }

    /// <summary>
    /// Teleports the player with rotation.
    /// </summary>
    /// <param name="position"></param>
    /// <param name="rotation"></param>
    public void TeleportPlayer(Vector3 position, Quaternion rotation)
    {
        TeleportPlayer(position);
        this.transform.rotation = rotation;
        followCameraTransform.rotation = transform.GetChild(0).rotation;
    }

    /// <summary>
    /// Teleports the player to a transform
    /// </summary>
    /// <param name="trans"></param>
    /// <param name="snapToGround"></param>
    /// <param name="keepWorldUp"></param>
    public void TeleportPlayer(Transform trans, bool snapToGround, bool keepWorldUp)
    {
        if (snapToGround)
        {
            RaycastHit hit;
            bool raycastHit;
            // Looks for ground up to 10 m below the target; with no hit, the target position is
            // used unchanged.
            raycastHit = Physics.Raycast(trans.position, Vector3.down, out hit, 10.0f);
            if (raycastHit)
            {
                TeleportPlayer(hit.point);
            }
            else
            {
                TeleportPlayer(trans.position);
            }
        }
        else
        {
            TeleportPlayer(trans.position);
        }

        if (keepWorldUp)
        {
            // Keeps only the target's yaw: a target pitched 30° and turned 90° gives a rotation of
            // (0, 90, 0).
            transform.rotation = Quaternion.LookRotation(trans.forward, Vector3.up);
            var newRotation = new Vector3(0, transform.rotation.eulerAngles.y, 0);
            transform.rotation = Quaternion.Euler(newRotation);
        }
        else
        {
            transform.rotation = trans.rotation;
        }
        // TeleportPlayer(Vector3) leaves rotation alone, so the follow camera is aligned here
        // after the new rotation is set.
        followCameraTransform.rotation = transform.GetChild(0).rotation;
    }

    /// <summary>
    /// Sets the player position.
    /// </summary>
    /// <param name="playerPosition"></param>
    public void SetPlayerPosition(Vector3 playerPosition)
    {
        transform.position = playerPosition;
    }

    /// <summary>
    /// Opens tablet.
    /// </summary>
    public void ToggleTablet()
    {
        // No toggle while the tablet moves or is locked, during an animation, with the ring open,
        // or while player input is inactive.
        if (Tablet.IsMoving || !Tablet.CanToggle || PlayerManager.GetInstance().IsDuringAnim() || UIManager.Instance.GetRing() != null || !PlayerManager.GetInstance().GetPlayerInput().inputIsActive)
        {
            return;
        }
        if (!IsGrounded())
        {
            return;
        }

        // These steps run before the 0.5 s tween. Tablet.IsMoving stays true until the tween
        // completes, so the guard above rejects repeated toggles meanwhile.
        IndicatorSpawner.Instance.gameObject.SetActive(false);
        UIManager.Instance.DestroyRing(true);
        InputManager.GetInstance().EnableInput(Enums.Map.Global, false);
        UIAudio.Instance.TabletOpen();
        Tablet.IsMoving = true;

        playerTabletCamera.enabled = true;
        tabletTransform.gameObject.SetActive(true);
        InputManager.GetInstance().SwitchControlsMap("Tablet");

        LeanTween.moveLocalY(tabletTransform.gameObject, 0, 0.5f).setOnComplete(delegate ()
        {
            StopCameraMovement();
            Tablet.ToggleInteractive(tabletTransform, mainCam);
            crosshair.alpha = 0;
            Tablet.IsMoving = false;

            Tablet.OpenTablet("Player");
        });
    }

    /// <summary>
    /// Adds item to inventory.
    /// </summary>
    /// <param name="inventoryItem"></param>
    /// <param name="amount"></param>
    public void AddInventoryItem(InventoryItem inventoryItem, int amount = 1)
    {
        inventory.AddInventoryItem(inventoryItem, amount);
    }

    /// <summary>
    /// Removes item from inventory.
    /// </summary>
    /// <param name="inventoryItem"></param>
    /// <param name="amount"></param>
    /// <returns></returns>
    public bool RemoveInventoryItem(InventoryItem inventoryItem, int amount = 1)
    {
        return inventory.RemoveInventoryItem(inventoryItem, amount);
    }

    /// <summary>
    /// Checks if user have item in inventory.
    /// </summary>
    /// <param name="inventoryItem"></param>
    /// <param name="amount"></param>
    /// <returns></returns>
    public bool HasInventoryItem(InventoryItem inventoryItem, int amount = 1)
    {
        return inventory.HasInventoryItem(inventoryItem, amount);
    }

    /// <summary>
    /// Connected to interaction system. Tries to interact with the object. If there is none, then calls carrying interaction.
    /// </summary>
    /// <param name="interaction"></param>
    public void Interact(Interaction interaction)
    {
        if (interactable != null)
        {
            if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
            {
                // A true return means the interactable handled it; otherwise the input falls
                // through to the held pickup object.
                if (interactable.InteractMultiplayer(this, interaction, GatherInteractionData())) return;
            }
            else
            {
                if (interactable.InteractSingleplayer(this, interaction)) return;
            }
        }
        if (HasPickupObject())
        {
            pickupObjects.Interact(this, interaction, GatherInteractionData());
        }
    }

    /// <summary>
    /// Connected to interaction system. Tries to interact down with the object. If there is none, then calls carrying interaction.
    /// </summary>
    /// <param name="interaction"></param>
    public void InteractDown(Interaction interaction)
    {
        if (interactable != null)
        {
            if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
            {
                if (interactable.InteractDownMultiplayer(this, interaction, GatherInteractionData())) return;
            }
            else
            {
                if (interactable.InteractDownSingleplayer(this, interaction)) return;
            }
        }
        if (HasPickupObject())
        {
            pickupObjects.InteractDown(this, interaction, GatherInteractionData());
        }
    }

    /// <summary>
    /// Connected to interaction system. Tries to interact up with the object. If there is none, then calls carrying interaction.
    /// </summary>
    /// <param name="interaction"></param>
    public void InteractUp(Interaction interaction)
    {
        if (interactable != null)
        {
            if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
            {
                if (interactable.InteractUpMultiplayer(this, interaction, GatherInteractionData())) return;
            }
            else
            {
                if (interactable.InteractUpSingleplayer(this, interaction)) return;
            }
        }
        if (HasPickupObject())
        {
            pickupObjects.InteractUp(this, interaction, GatherInteractionData());
        }
    }

    /// <summary>
    /// Connected to interaction system. Turns on/off robot flashlight on player model, if in multiplayer.
    /// </summary>
    /// <param name="on"></param>
    public void ToggleFlashlightMultiplayer(bool on)
    {
        if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
        {
            LocalNetworkManager.GetInstance().GetOwnedPlayer().GetNetworkAvatar().ToggleFlashlight(on);
        }
    }

    /// <summary>
    /// Gathers data necessary for interaction.
    /// </summary>
    /// <returns></returns>
    public Interactable.ForceInteractionData GatherInteractionData()
    {
        // Stays null in singleplayer or when no owned player exists yet.
        PlayerNetworkAvatar ownedPNA = null;
        if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
        {
            var ownedPlayer = LocalNetworkManager.GetInstance().GetOwnedPlayer();

            if (ownedPlayer != null)
            {
                ownedPNA = ownedPlayer.GetNetworkAvatar();
            }
        }

        FishNet.Object.NetworkBehaviour networkBehaviour = null;

        // InteractionHit is default until something interactable has been hit, so its transform
        // can be null.
        if (InteractionHit.transform != null)
        {
            networkBehaviour = InteractionHit.transform.GetComponent<FishNet.Object.NetworkBehaviour>();
        }

        return new Interactable.ForceInteractionData { RaycastHitPoint = InteractionHit.point, CurrentlyHeldRope = currentRope, PlayerNetworkAvatar = ownedPNA, NetworkBehaviour = networkBehaviour };
    }

    #region Animation Functions

    /// <summary>
    /// Plays an animation clip on the player animation component.
    /// </summary>
    /// <param name="animation"></param>
    public void PlayPlayerAnimation(AnimationClip animation)
    {
        PlayerAnimation.clip = animation;
        PlayerAnimation.Play();
    }

    #endregion

    #region Player Camera Functions
    public void CenterCamera(float time)
    {
    }

    /// <summary>
    /// MANUALLY assigned to open door. Looks at transform over time.
    /// </summary>
    /// <param name="lookAt"></param>
    /// <param name="time"></param>
    public void PlayerLookAt(Transform lookAt, float time, bool manageInput = true)
    {
        if (manageInput)
        {
            // Turns off all player input except escape and switches to an empty map. The callback
            // passed to LookAt restores input when the look finishes.
            InputManager.GetInstance().TurnOffPlayerInput(new System.Collections.Generic.List<Enums.Input> { Enums.Input.PlayerEscape });
            InputManager.GetInstance().SwitchControlsMap("None");
        }
        else
        {
            // Without input management, only camera motion is stopped and no callback restores
            // anything.
            StopCameraMovement();
        }

        System.Action action = null;
        if (manageInput)
        {
            action = () =>
            {
                InputManager.GetInstance().RestoreInput();
                InputManager.GetInstance().EnablePanelClose();
            };
        }

        firstPersonController.LookAt(lookAt, time, action);
    }

    /// <summary>
    /// Stops the camera movement.
    /// </summary>
    public void StopCameraMovement()
    {
        firstPersonController.StopMovement();
    }

    #endregion
    /// <summary>
    /// Connected to interaction system. Adds objects modifier while holding it.
    /// </summary>
    public void CameraModifierDown()
    {
        // Only added while something is held. CameraModifierUp removes it unconditionally, so
        // releasing after a drop still clears it.
        if (pickupObjects != null)
        {
            AddCameraBlocking(Blocking.Modifier);
        }
    }
    /// <summary>
    /// Connected to interaction system. Removes objects modifier as player lets go of it.
    /// </summary>
    public void CameraModifierUp()
    {
        RemoveCameraBlocking(Blocking.Modifier);
    }

    /// <summary>
    /// Inherited by object like wrench that hog 100% of wheel movement.
    /// </summary>
    /// <param name="movementBlock"></param>
    public void SetMovementBlock(bool movementBlock)
    {
        firstPersonController.SetMovementBlock(movementBlock);
    }

    /// <summary>
    /// Adds blocking.
    /// </summary>
    /// <param name="blocking"></param>
    public void AddCameraBlocking(Blocking blocking)
    {
        firstPersonController.AddBlocking(blocking);
    }

    /// <summary>
    /// Removes blocking.
    /// </summary>
    /// <param name="blocking"></param>
    public void RemoveCameraBlocking(Blocking blocking)
    {
        firstPersonController.RemoveBlocking(blocking);
    }

    /// <summary>
    /// Connected to interaction system. Creates/destroys ring on this function - basically ring menu toggle.
    /// </summary>
    public void Ring()
    {
        if (UIManager.Instance.GetRing() == null)
        {
            UIManager.Instance.CreateRing();
        }
        else
        {
            UIManager.Instance.DestroyRing(false);
        }
    }

    /// <summary>
    /// Connected to interaction system. Rotates object while holding it (origin vs targeted rotation).
    /// </summary>
    /// <param name="vec"></param>
    public void Rotate(Vector2 vec)
    {
        if (pickupObjects != null)
        {
            // Scaled by frame time so rotation speed does not depend on frame rate.
            Vector2 rotation = vec * pickupRotateSpeed * Time.deltaTime;
            pickupObjects.Rotate(rotation);
        }
    }

    /// <summary>
    /// Connected to interaction system. Resets rotation of a held object to origin.
    /// </summary>
    public void ResetRotation()
    {
        if (pickupObjects == null)
            return;

        var defaultRot = pickupObjects.GetComponent<DefaultRotation>();
        if (defaultRot != null)
        {
            var objectRef = pickupObjects.gameObject;
            // The target is the player's Euler rotation plus the object's stored offset, reached
            // over 0.3 s.
            var rot = transform.rotation.eulerAngles + defaultRot.Rotation;
            LeanTween.rotate(objectRef, rot, 0.3f);
        }
    }

    /// <summary> UI bool for first time blocks. If player is not on "T" spot then they are stopped. </summary>
    /// <returns></returns>
    public bool CheckAreaCondition(Enums.AreaObject areaObject)
    {
        // Half extents of one give a 2 m cube around the positioner, aligned with its rotation.
        Collider[] objects = Physics.OverlapBox(playerPositioner.position, Vector3.one, playerPositioner.rotation, ringCheckLayer);

        foreach (var coll in objects)
        {
            CheckObject co = coll.GetComponent<CheckObject>();
            if (co != null)
            {
                if (areaObject == co.GetAreaObject())
                    return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Calls the added action of the check object of the area object and runs the given UI ring action.
    /// </summary>
    /// <param name="areaObject"></param>
    /// <param name="uiRingActionFolder"></param>
    public void CallCheckArea(Enums.AreaObject areaObject, Enums.UIRingActionFolder uiRingActionFolder)
    {
        Collider[] objects = Physics.OverlapBox(playerPositioner.position, Vector3.one, playerPositioner.rotation, ringCheckLayer);

        var list = new System.Collections.Generic.List<CheckObject>();

        foreach (var coll in objects)
        {
            CheckObject co = coll.GetComponent<CheckObject>();
            if (co != null)
            {
                if (areaObject == co.GetAreaObject())
                    list.Add(co);
            }
        }

        // With several matches, the one nearest the player gets the action. Callers must ensure at
        // least one match exists, for example with CheckAreaCondition.
        if (list.Count == 1)
        {
            list[0].CallAddedAction(uiRingActionFolder);
            return;
        }
        else
        {
            float shortestDistance = 99999;
            CheckObject nearest = null;
            foreach (CheckObject item in list)
            {
                var currDistance = Vector3.Distance(transform.position, item.transform.position);
                if (currDistance < shortestDistance)
                {
                    shortestDistance = currDistance;
                    nearest = item;
                }
            }
            nearest.CallAddedAction(uiRingActionFolder);
        }
    }

    #region Interaction Functions

    /// <summary>
    /// Resets the interaction of the player.
    /// </summary>
    /// <param name="interactable"></param>
    private void ResetInteract(Interactable interactable)
    {
        //No interaction with a held item while holding an item
        if (!holdingInteraction)
        {
            // The old target is reset before being replaced; passing null just clears it.
            this.interactable?.ResetInteract(this);
            this.interactable = interactable;
        }
    }

    /// <summary>
    /// Unfreezes the vehicle that entered the check area.
    /// </summary>
    /// <param name="obj"></param>
    private void VehicleAdded(CheckObject obj)
    {
        obj.GetOwner().GetComponent<JalroRen.Vehicles.NWH_VehicleControllerAddon>().UnfreezeVehicle();
    }

    /// <summary>
    /// Freezes the vehicle that left the check area.
    /// </summary>
    /// <param name="obj"></param>
    private void VehicleRemoved(CheckObject obj)
    {
        obj.GetOwner().GetComponent<JalroRen.Vehicles.NWH_VehicleControllerAddon>().FreezeVehicle();
    }

    public void SetIsInteractingWithPanel(bool isInteractingWithPanel)
    {
        this.isInteractingWithPanel = isInteractingWithPanel;
    }

    public void SetHoldingInteraction(bool holdingInteraction)
    {
        this.holdingInteraction = holdingInteraction;
    }

    public void SetCanInteract(bool canInteract)
    {
        this.canInteract = canInteract;
        // The current target is dropped whether interaction is being enabled or disabled.
        if (interactable != null)
        {
            interactable.ResetInteract(this);
            interactable = null;
        }
    }

    #endregion

    #region Movement Actions

    /// <summary>
    /// Stands up if player is crouching.
    /// </summary>
    /// <returns>If player managed to stand.</returns>
    bool Stand()
    {
        // Headroom test: a 0.3 m sphere at standing camera height above the feet, checked against
        // ground layers only and ignoring triggers.
        if (Physics.OverlapSphere(transform.position + new Vector3(0f, standingCameraPosY, 0f), 0.3f,
        firstPersonController.GetGroundLayers(), QueryTriggerInteraction.Ignore).Length == 0)
        {
            playerCharacterController.height = standingHeight;
            playerCharacterController.radius = standingRadius;
            targetCameraPos = new Vector3(0, standingCameraPosY, 0);

            crouching = false;
            firstPersonController.SetCrouching(false);

            AudioManager.GetInstance().PlayOneShoot(Audio.PlayerStandUp, playerPositioner.position);

            if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
            {
                LocalNetworkManager.GetInstance().GetOwnedPlayer().GetNetworkAvatar().ToggleCrouch(false);
            }

            // Lifts the body by standingHeight - crouchingHeight, which is 0.7 m with the
            // defaults.
            transform.position += new Vector3(0f, standingHeight - crouchingHeight, 0f);
            return true;
        }
        else
        {
            // A blocked stand shows a popup for 2 s and leaves the player crouched.
            InteractionPopupsManager.Instance.ShowPopup(Enums.PopUpText.CANNOT_STAND.ToString(), 2.0f, null, 1, Enums.InteractionType.Generic);
            return false;
        }
    }

    /// <summary>
    /// Crouches the avatar down.
    /// </summary>
    void Crouch()
    {
        playerCharacterController.height = crouchingHeight;
        playerCharacterController.radius = crouchingRadius;
        targetCameraPos = new Vector3(0, crouchingCameraPosY, 0);

        crouching = true;
        AudioManager.GetInstance().PlayOneShoot(Audio.PlayerCrouch, playerPositioner.position);
        firstPersonController.SetCrouching(true);
        if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
        {
            LocalNetworkManager.GetInstance().GetOwnedPlayer().GetNetworkAvatar().ToggleCrouch(true);
        }
    }

    /// <summary>
    /// Toggles crouching and standing. Cannot do that if player is not grounded.
    /// </summary>
    public void ToggleCrouch()
    {
        // Crouch state never changes while airborne.
        if (IsGrounded())
        {
            if (crouching)
            {
                Stand();
            }
            else
            {
                Crouch();
            }
        }
    }

    public bool IsGrounded()
    {
        return firstPersonController.Grounded;
    }

    #endregion

    #region Interactions

    public bool IsCanInteract()
    {
        return canInteract;
    }

    /// <summary>
    /// Raycast from the center of the screen that checks if the player aimed at object from interaction layer.
    /// </summary>
    /// <returns></returns>
    public RaycastHit Raycast()
    {
        // Returns a default hit when nothing on interactionLayer is within 3 m.
        Physics.Raycast(mainCameraTransform.position, mainCameraTransform.forward, out var hit, 3f, interactionLayer);
        return hit;
    }

    /// <summary>
    /// Checks interaction by raycasting from camera to its forward. Hits interactable item from interactionLayer.
    /// </summary>
    public void CheckInteraction()
    {
        var rayOrigin = mainCameraTransform.position;
        Vector3 rayDirection;
        float rayDistance = 3f;

        if (isInteractingWithPanel)
        {
            // While using a panel, the ray goes through the mouse cursor toward a point
            // rayDistance in front of the camera instead of the screen center.
            rayDirection = mainCam.ScreenToWorldPoint(new Vector3(UnityEngine.Input.mousePosition.x, UnityEngine.Input.mousePosition.y, rayDistance)) - rayOrigin;
        }
        else
        {
            rayDirection = mainCameraTransform.forward;
        }

        // RaycastNonAlloc only overwrites as many entries as it hits, and both loops below scan
        // the whole buffer, so stale hits from the previous check must be cleared first.
        for (int i = 0; i < raycastHits.Length; i++)
        {
            raycastHits[i] = default;
        }

        if (Physics.RaycastNonAlloc(rayOrigin, rayDirection, raycastHits, rayDistance, interactionLayer) > 0)
        {
            // A starting distance of 99 is beyond the 3 m ray, so the first real hit always
            // replaces it.
            var nearestHit = new RaycastHit { distance = 99 };
            Interactable nearestInteractable = null;
            // RaycastNonAlloc does not sort its results, so each hit is compared with the closest
            // one seen so far.
            foreach (var hit in raycastHits)
            {
                if (hit.collider != null && hit.distance < nearestHit.distance)
                {
                    nearestHit = hit;

                    var interactable = hit.collider.GetComponent<Interactable>();
                    if (interactable)
                    {
                        nearestInteractable = interactable;
                    }
                }
            }

            if (nearestInteractable != null)
            {
                // InteractionHit changes only when an interactable is hit; otherwise it keeps the
                // previous hit, which GatherInteractionData still reports.
                InteractionHit = nearestHit;

                // ShowInteract runs once when the target changes, not on every check while the
                // same object stays aimed at.
                if (nearestInteractable != interactable)
                {
                    ResetInteract(nearestInteractable);
                    nearestInteractable.ShowInteract(this);
                }
            }
            else if (interactable != null)
            {
                ResetInteract(null);
            }
        }
        else if (interactable != null)
        {
            ResetInteract(null);
        }

        IHover hovered = null;
        float hoveredDistance = float.MaxValue;
        // The hover target is the nearest hit of any kind; if that collider has no IHover, nothing
        // is hovered even when a farther hit has one.
        foreach (var hit in raycastHits)
            if (hit.collider != null && hit.distance < hoveredDistance) { hoveredDistance = hit.distance; hovered = hit.collider.GetComponent<IHover>(); }
        // Exit goes only to a hover that was replaced, while Over is called on every check for the
        // current one.
        if (hover != hovered) hover?.Exit();
        hover = hovered;
        hover?.Over();
    }

    #endregion

    #region Rope Functions
    public bool IsHasRope()
    {
        // Requires both the controller flag and a held rope reference.
        return firstPersonController.haveRope && currentRope != null;
    }

    public void SetHasRope(bool rope)
    {
        firstPersonController.haveRope = rope;
        if (rope)
        {
            // Reads currentRope, so it must be assigned before this is called with true.
            firstPersonController.SetRopeData(currentRope.GetMaxRopeLength(), currentRope.GetHeadStartPoint().position);
        }
    }

    public FuelRope GetFuelRope()
    {
        return fuelRope;
    }

    public GroundingRope GetGroundingRope()
    {
        return groundingRope;
    }

    public RopeBase GetCurrentHeldRope()
    {
        return currentRope;
    }

    public void SetCurrentRope(RopeBase rope)
    {
        // The typed fields keep the last rope of each kind. Picking another kind leaves the other
        // field set; only null clears both.
        if (rope is FuelRope)
        {
            fuelRope = rope as FuelRope;
        }
        if (rope is GroundingRope)
        {
            groundingRope = rope as GroundingRope;

        }
        // Assigned before SetHasRope, which reads it.
        currentRope = rope;
        if (rope == null)
        {
            fuelRope = null;
            groundingRope = null;
        }
        SetHasRope(rope != null);
    }

    public void ConnectRopeToPoint(Transform snapPoint, bool generateCollision = false)
    {
        // The rope is attached while still referenced, and SetCurrentRope(null) then drops it.
        // PutBackRope and DropRope follow the same order.
        currentRope.AttachRopeToSpacePoint(snapPoint, generateCollision);
        SetCurrentRope(null);
    }

    public void PickUpRope(RopeBase rope, bool reset = false)
    {
        // A rope that cannot be picked leaves the current rope untouched.
        if (!rope.GetPickAble())
        {
            return;
        }
        SetCurrentRope(rope);
        rope.PickUp(ropeSnapPoint, reset);
    }


    public void PutBackRope()
    {
        currentRope.PutBack();
        SetCurrentRope(null);
    }

    public void DropRope()
    {
        currentRope.Drop();
        SetCurrentRope(null);
    }
    #endregion

    public bool IsInMovement()
    {
        return firstPersonController.IsInMovement;
    }

    public float ForwardMovement()
    {
        return firstPersonController.ForwardMovement;
    }

    public float RightMovement()
    {
        return firstPersonController.RightMovement;
    }

    public bool IsRunning()
    {
        return firstPersonController.IsRunning;
    }

    public void SetCrosshairAlpha(float alpha)
    {
        crosshair.alpha = alpha;
    }

    #region Pickup Objects

    /// <summary>
    /// Sets a pickup object.
    /// </summary>
    /// <param name="pickupObject"></param>
    public void SetPickupObject(PickupObject pickupObject)
    {
        // The first object becomes the stack head and later ones join its stack. The head itself,
        // or an object already stacked, returns before the target is reset.
        if (GetPickupAmount() != 0)
        {
            if (pickupObject == pickupObjects)
            {
                return;
            }

            if (pickupObjects.IsInStackAlready(pickupObject))
            {
                return;
            }

            pickupObjects.AddStacked(pickupObject, false);
        }
        else
        {
            pickupObjects = pickupObject;
        }

        // Expects a current interactable; it is reset and cleared so the picked object is no
        // longer targeted.
        interactable.ResetInteract(this);
        interactable = null;
    }

    /// <summary>
    /// Is carrying anything.
    /// </summary>
    /// <returns></returns>
    public bool IsCarrying()
    {
        if (HasPickupObject())
        {
            if (!pickupObjects.GetStackable())
            {
                return true;
            }
            else
            {
                // The head counts as one: with 4 stacked and maxPickedUpObjects at 5, the total of
                // 5 means full.
                if (pickupObjects.GetStackedPickupAmount() + 1 >= maxPickedUpObjects)
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Is collecting cones.
    /// </summary>
    /// <returns></returns>
    public bool IsCollectCones()
    {
        if (HasPickupObject())
        {
            // For stackables this is the complement of IsCarrying: true while the total stays
            // below the limit.
            if (pickupObjects.GetStackedPickupAmount() + 1 < maxPickedUpObjects && pickupObjects.GetStackable())
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Has pickup object.
    /// </summary>
    /// <returns></returns>
    public bool HasPickupObject()
    {
        // Uses Unity's object-to-bool conversion, which is false for a destroyed object as well as
        // for null.
        return pickupObjects;
    }

    /// <summary>
    /// Is interacting with a panel.
    /// </summary>
    /// <returns></returns>
    public bool IsInteractingWithPanel()
    {
        return isInteractingWithPanel;
    }

    public PickupObject GetPickUpObjects()
    {
        return pickupObjects;
    }

    /// <summary>
    /// Gets pickup amount (aka stack size).
    /// </summary>
    /// <returns></returns>
    public int GetPickupAmount()
    {
        // The head plus its stacked objects; 0 when nothing is held.
        if (pickupObjects != null)
            return pickupObjects.GetStackedPickupAmount() + 1;
        else
            return 0;
    }

    /// <summary>
    /// Removes pickup object.
    /// </summary>
    public void UnsetPickupObject()
    {
        pickupObjects = null;
    }

    /// <summary>
    /// Takes an item, not an object or gameObject.
    /// </summary>
    /// <param name="pickupObject"></param>
    public void TakeItem(PickupObject pickupObject)
    {
        // Only takes an item when empty-handed; otherwise nothing happens.
        if (GetPickupAmount() == 0)
        {
            StartCarrying(pickupObject);
            // Also parented to the carry point, while Carry pulls it there with forces.
            pickupObject.transform.SetParent(PlayerManager.GetInstance().GetCarryObjectPoint());
        }
    }

    /// <summary>
    /// Makes the pickup object carried.
    /// </summary>
    /// <param name="pickupObject"></param>
    void StartCarrying(PickupObject pickupObject)
    {
        // Only one Carry loop may push an object at a time.
        if (carryingCoroutine != null)
        {
            StopCoroutine(carryingCoroutine);
        }
        carryingCoroutine = StartCoroutine(Carry(pickupObject, PlayerManager.GetInstance().GetCarryObjectPoint()));
    }

    /// <summary>
    /// Makes the player not carry the pickup object anymore.
    /// </summary>
    /// <param name="firstOneDropped"></param>
    public void DropItem(bool firstOneDropped)
    {
        // Only the first dropped object stops the carry and is unparented; a held object is
        // expected.
        if (firstOneDropped)
        {
            StopCarrying();

            //After positions has been properly updated, make object not carried anymore
            pickupObjects.transform.SetParent(null);
        }
    }

    /// <summary>
    /// Stops the pickup object from being carried.
    /// </summary>
    void StopCarrying()
    {
        if (carryingCoroutine == null)
        {
            return;
        }
        StopCoroutine(carryingCoroutine);
        carryingCoroutine = null;
    }

    /// <summary>
    /// Moves the pickup object to the carrying point, instead of attaching it, thanks to which this will have normal colliders and behaviour.
    /// </summary>
    /// <param name="pickupObject"></param>
    /// <param name="carryingPoint"></param>
    /// <returns></returns>
    IEnumerator Carry(PickupObject pickupObject, Transform carryingPoint)
    {
        // Runs until StopCarrying stops it; it never ends on its own.
        while (true)
        {
            // Force grows with the squared distance. At 0.5 m off, sqrMag is 0.25, so with a 0.02
            // s step the push is 0.02 × 3000 × 0.25 = 15 N. Within 3 cm (0.0009 squared) no force
            // is applied.
            var diff = carryingPoint.position - pickupObject.transform.position;
            var sqrMag = diff.sqrMagnitude;
            if (sqrMag > 0.0009f)
            {
                pickupObject.Rb.AddForce(Time.deltaTime * pickupObjectCarryingSpeed * sqrMag * diff.normalized, ForceMode.Force);
            }
            yield return null;
        }
    }
    #endregion

    public AnimationCurve PushForce
    {
        get
        {
            return pushForce;
        }
    }

    public float ForceMultiply
    {
        get
        {
            return forceMultiply;
        }
    }

    public float MaxForceAtTime
    {
        get
        {
            return maxForceAtTime;
        }
    }
}
