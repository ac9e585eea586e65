/*
 * Mirrors a locally controlled player onto a networked FishNet avatar that other clients see. On
 * the owning client, Update copies the local player's transform every frame and turns movement
 * input into animator blend values, while OnStartClient hides the objects listed for the owner.
 * Flashlight, crouch, marshalling and visibility changes start on a client, go to the server by
 * ServerRpc, and come back by an ObserversRpc that skips the owner, so only other clients apply
 * them. Nicknames start on the server, which sets them itself and then sends them to observers
 * without the server.
 */
using System.Collections;
using FishNet.Component.Animating;
using FishNet.Managing.Logging;
using FishNet.Object;
using JalroRen.Player;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using FishNet.Object.Synchronizing;

public class PlayerNetworkAvatar : NetworkBehaviour
{
    [SerializeField] private GameObject[] disabledInOwner;
    [SerializeField] private Transform snapPoint;

    [SerializeField] private GameObject flashlight;
    [SerializeField] private GameObject marshallStickLeft, marshallStickRight;

    [SerializeField] private TextMeshPro nicknameRenderer;
    [SerializeField] private Animator animator;
    [SerializeField] private RuntimeAnimatorController playerController;
    [SerializeField] private RuntimeAnimatorController marshallController;

    [SerializeField] private CapsuleCollider collider;
    /// <summary>
    /// Only the owner replaces this with the collider's height in OnStartClient; other clients,
    /// where the crouch RPC lands, keep this value.
    /// </summary>
    private float standingCapsuleHeight = 1.5f;

    private Transform playerTransform;
    private Character playerCharacter;
    private JalroRen.Ropes.RopeBase currentRope;
    /// <summary>
    /// Holds the pending stand-up coroutine so that a new crouch can cancel it.
    /// </summary>
    private IEnumerator crouchingCoroutine;

    private static readonly int BackwardsForwards = Animator.StringToHash("Backwards-Forwards");
    private static readonly int LeftRight = Animator.StringToHash("Left-Right");
    private static readonly int CarryingItemType = Animator.StringToHash("CarryingItemType");
    private static readonly int Left = Animator.StringToHash("Left");

    
    /// <summary>
    /// Values for the animator's CarryingItemType integer; the flashlight RPC writes the literal 1,
    /// the same value as the rope.
    /// </summary>
    private const int ItemTypeNone = 0;
    private const int ItemTypeRope = 1;
    
    private const float CrouchingCapsuleHeight = .5f;
    private const float StandWaitTime = .1f;

    [Server]
    public void ServerSetAvatarNickname(string name)
    {
        // The server applies the name itself, and ExcludeServer stops the RPC from setting it a
        // second time there.
        SetAvatarNickname(name);
        ObserverRpcSetAvatarNickname(name);
    }

    [ObserversRpc(ExcludeServer = true)]
    private void ObserverRpcSetAvatarNickname(string name)
    {
        SetAvatarNickname(name);
    }

    private void SetAvatarNickname(string name)
    {
        nicknameRenderer.text = name;
    }

    public override void OnStartClient()
    {
        base.OnStartClient();

        // The marshall sticks start hidden on every client, owner or not; only the steps after the
        // owner check are owner-only.
        if (marshallStickLeft != null)
        {
            marshallStickLeft.SetActive(false);
        }

        if (marshallStickRight != null)
        {
            marshallStickRight.SetActive(false);
        }
        
        if (!IsOwner) return;
        
        PlayerManager manager = PlayerManager.GetInstance();
        playerTransform = manager.transform;
        playerCharacter = manager.GetCharacter();

        standingCapsuleHeight = collider.height;
        
        foreach (GameObject go in disabledInOwner)
        {
            go.SetActive(false);
        }
    }

    [Client(Logging = LoggingType.Off)]
    private void Update()
    {
        // Does nothing until OnStartClient has stored the player references, which happens only on
        // the owner.
        if (!IsOwner || playerTransform == null || playerCharacter == null) return;

        transform.position = playerTransform.position;
        transform.rotation = playerTransform.rotation;

        // Each axis becomes -2, -1, 0, 1 or 2: for example, positive forward movement while
        // running gives 2, negative movement while walking gives -1, and zero gives 0 whether or
        // not the player is running.
        int backwardsForwardDirection = playerCharacter.ForwardMovement() > 0
            ? (playerCharacter.IsRunning() ? 2 : 1)
            : playerCharacter.ForwardMovement() < 0
            ? (playerCharacter.IsRunning() ? -2 : -1)
            : 0;


        int leftRightDirection = playerCharacter.RightMovement() > 0
            ? (playerCharacter.IsRunning() ? 2 : 1)
            : playerCharacter.RightMovement() < 0
                ? (playerCharacter.IsRunning() ? -2 : -1)
                : 0;

        animator.SetFloat(BackwardsForwards, backwardsForwardDirection);
        animator.SetFloat(LeftRight, leftRightDirection);
    }

    [Client]
    public void ClientToggleAvatar(bool show)
    {
        ServerRpcToggleAvatar(show);
    }

    [ServerRpc]
    private void ServerRpcToggleAvatar(bool show)
    {
        ObserverRpcToggleAvatar(show);
    }

    [ObserversRpc(ExcludeOwner = true)]
    private void ObserverRpcToggleAvatar(bool show)
    {
        // The owner skips this, so objects it hid in OnStartClient stay hidden for it, while other
        // clients show or hide them.
        foreach (GameObject go in disabledInOwner)
        {
            go.SetActive(show);
        }
    }
    
    [Client]
    public void ClientPickUpRope(JalroRen.Ropes.RopeBase rope, bool reset = false)
    {
        // A rope that can't be picked up is ignored and leaves the held rope and the animator
        // unchanged.
        if (!rope.GetPickAble()) return;

        rope.PickUp(snapPoint, reset);
        currentRope = rope;
        

        // The animator value changes only on the calling client, because no RPC is sent here.
        animator.SetInteger(CarryingItemType, ItemTypeRope);
    }

    [Client]
    public void ClientDropRope()
    {
        if (currentRope == null) return;

        currentRope.Drop();
        currentRope = null;
    }

    [Client]
    public void ClientPutBackRope()
    {
        // Expects the rope stored by ClientPickUpRope; after this the avatar holds no rope and the
        // carry animation resets to none.
        currentRope.PutBack();
        currentRope = null;

        animator.SetInteger(CarryingItemType, ItemTypeNone);
    }

    [Client]
    public void ClientConnectRopeToPoint(Transform connectPoint, bool generateCollision = false)
    {
        // The rope stays attached at the point, so the avatar stops tracking it.
        currentRope.AttachRopeToSpacePoint(connectPoint, generateCollision);
        currentRope = null;
    }

    public void ToggleFlashlight(bool on)
    {
        ToggleFlashlightServerRpc(on);
    }

    [ServerRpc]
    private void ToggleFlashlightServerRpc(bool on)
    {
        ToggleFlashlightClientRpc(on);
    }

    [ObserversRpc(ExcludeOwner = true)]
    private void ToggleFlashlightClientRpc(bool on)
    {
        animator.SetInteger(CarryingItemType, on ? 1 : 0);

        flashlight.SetActive(on);
    }
    
    public void ToggleCrouch(bool on)
    {
        ToggleCrouchServerRpc(on);
    }

    [ServerRpc]
    private void ToggleCrouchServerRpc(bool on)
    {
        ToggleCrouchClientRpc(on);
    }

    [ObserversRpc(ExcludeOwner = true)]
    private void ToggleCrouchClientRpc(bool on)
    {
        // Crouching shrinks the capsule at once and cancels any pending stand-up. Standing waits
        // StandWaitTime (0.1 s). So an off then on within 0.1 s leaves the capsule crouched.
        if (on)
        {
            collider.height = CrouchingCapsuleHeight;
            
            if (crouchingCoroutine != null)
            {
                StopCoroutine(crouchingCoroutine);
                crouchingCoroutine = null;
            }
        }
        else
        {
            crouchingCoroutine = SetCapsuleHeightStanding();
            StartCoroutine(crouchingCoroutine);
        }
    }
    

    private IEnumerator SetCapsuleHeightStanding()
    {
        yield return new WaitForSeconds(StandWaitTime);
        collider.height = standingCapsuleHeight;
        // Clears the field so a later crouch doesn't try to stop a finished coroutine.
        crouchingCoroutine = null;
    }

    public void ToggleMarshallAnim(Enums.MarshallAnimationState state, int playerId)
    {
        ToggleMarshallAnimServerRpc(state, playerId);
    }

    [ServerRpc]
    private void ToggleMarshallAnimServerRpc(Enums.MarshallAnimationState state, int playerId)
    {
        ToggleMarshallAnimObserversRpc(state, playerId);
    }

    [ObserversRpc(ExcludeOwner = true)]
    private void ToggleMarshallAnimObserversRpc(Enums.MarshallAnimationState state, int playerId)
    {
        // Every non-owner observer gets this RPC; it acts only when the owner's ClientId of this
        // avatar equals playerId.
        if(base.Owner.ClientId != playerId)
            return;
        
        bool isMarshalling = state != Enums.MarshallAnimationState.None;
        
        if (marshallStickLeft != null)
        {
            marshallStickLeft.SetActive(isMarshalling);
        }

        if (marshallStickRight != null)
        {
            marshallStickRight.SetActive(isMarshalling);
        }

        // The controller is swapped before SetAnimations, so the marshall state is written to the
        // marshall controller.
        animator.runtimeAnimatorController = isMarshalling ? marshallController : playerController;
        
        if (isMarshalling)
        {
            JalroRen.Vehicles.MarshallController.SetAnimations(animator , state);
        }
    }
}
