/*
 * Base class for networked objects a character can interact with in three phases: press, down and
 * up, using FishNet. The multiplayer entry points run the subclass handler locally. Only if the
 * handler reports success do they ask the server to replay the same phase on every other connected
 * client, through target RPCs that call the Force methods with a null character. The singleplayer
 * entry points run the handler only. Interaction is gated by a global flag, a per-object exclusive
 * override and an optional condition delegate, while holds run a per-frame coroutine that feeds
 * synced data to a callback.
 */
using System;
using System.Collections;
using FishNet.Serializing;
using JalroRen.UI;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using UnityEngine;
using FishNet.Connection;
using FishNet.Managing.Logging;
using JalroRen.Ropes;

public abstract class Interactable : NetworkBehaviour, IInteractable
{
    /// <summary>
    /// Written only through ServerRpcSetHoldingForceInteractionData from the holding coroutine.
    /// Each frame the coroutine passes its current replicated value to the holding action.
    /// </summary>
    [HideInInspector][field: SyncVar] public ForceInteractionData holdingForceInteractionData;
    
    [SerializeField][Tooltip("If provided, will show a hint on interaction begin.")] PopupData interactionHint;
    
    [SerializeField][Tooltip("Used by UI to show sprite of corresponding type.")] Enums.InteractionType iconType;
    
    /// <summary>
    /// Starts as a no-op lambda, so CallOnInteraction never needs a null check. Outside callers
    /// can't remove that lambda, so the delegate stays non-null.
    /// </summary>
    private Action onInteraction = () => { };
    
    [SerializeField] protected Enums.PopUpText popUpText;

    [HideInInspector] [field: SyncVar] public bool inUse;

    /// <summary>
    /// Null means there is no extra condition, and CheckCondition treats that as passing.
    /// </summary>
    Delegates.Condition condition = null;
    protected Action onResetInteraction = null;

    /// <summary>
    /// When true, GlobalCheck lets this object work even while the InteractionsInactive flag is
    /// set.
    /// </summary>
    bool canUseInteractionExclusive = false;

    /// <summary>
    /// Called by inheritance when interaction needs to happen (client)
    /// </summary>
    public abstract bool InteractInternal(Character character, Enums.Interaction interaction, ForceInteractionData forceInteractionData = default);

    /// <summary>
    /// RequireOwnership is false, so any client holding the object, not only its owner, can push
    /// holding data.
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    void ServerRpcSetHoldingForceInteractionData(ForceInteractionData forceInteractionData)
    {
        holdingForceInteractionData = forceInteractionData;
    }

    public void SetCondition(Delegates.Condition action)
    {
        condition = action;
    }
    
    public void SetOnResetInteraction(Action action)
    {
        onResetInteraction = action;
    }

    /// <summary>
    /// activePopup is only filled by ShowHint. This returns false when no hint popup has been
    /// stored.
    /// </summary>
    public bool GetActivePopup(out Popup popup)
    {
        popup = activePopup;
        return activePopup != null;
    }

    public bool GetCanUseInteractionExclusive() { return canUseInteractionExclusive; }

    public void SetCanUseInteractionExclusiveOn() { canUseInteractionExclusive = true; }
    
    public void SetCanUseInteractionExclusiveOff() { canUseInteractionExclusive = false; }

    public void ListenToInteraction(Action call)
    {
        onInteraction += call;
    }

    public void RemoveInteractionListener(Action call)
    {
        onInteraction -= call;
    }

    protected void CallOnInteraction()
    {
        onInteraction();
    }

    /// <summary>
    /// Show interaction prompt (UI, ...)
    /// </summary>
    public virtual void ShowInteract(Character character)
    {
        
    }

    /// <summary>
    /// The default returns false, so the multiplayer down path never syncs anything unless a
    /// subclass overrides this. The same holds for InteractUpInternal.
    /// </summary>
    protected virtual bool InteractDownInternal(Character character, Enums.Interaction interaction, ForceInteractionData forceInteractionData = default)
    {
        return false;
    }
    
    protected virtual bool InteractUpInternal(Character character, Enums.Interaction interaction, ForceInteractionData forceInteractionData = default)
    {
        return false;
    }

    public void ShowHint()
    {
        // activePopup is overwritten on each call, so only the latest hint is reachable through
        // GetActivePopup.
        PopupsManager.GetInstance().TryAddPopup(interactionHint, out activePopup);
    }

    /// <summary>
    /// Bypasses check if given interaction is valid
    /// </summary>
    public void ForceInteraction(Enums.Interaction interaction, ForceInteractionData forceInteractionData = default)
    {
        // The character is null here, so subclass handlers reached through forced or remotely
        // synced interactions must cope with a missing character.
        InteractInternal(null, interaction, forceInteractionData);
    }
    
    public void ForceInteractionDown(Enums.Interaction interaction, ForceInteractionData forceInteractionData = default)
    {
        InteractDownInternal(null, interaction, forceInteractionData);
    }
    
    public void ForceInteractionUp(Enums.Interaction interaction, ForceInteractionData forceInteractionData = default)
    {
        InteractUpInternal(null, interaction, forceInteractionData);
    }

    public bool InteractMultiplayer(Character character, Enums.Interaction interaction, ForceInteractionData forceInteractionData)
    {
        // The local handler runs with default force data. The forceInteractionData argument only
        // travels to the other clients.
        bool interacted = InteractInternal(character, interaction);

        if(interacted)
            ServerRpcSyncInteraction(ClientManager.Connection.ClientId, interaction, forceInteractionData);
        
        return interacted;
    }

    /// <summary>
    /// Used when local mode is used
    /// </summary>
    public bool InteractSingleplayer(Character character, Enums.Interaction interaction)
    {
        return InteractInternal(character, interaction);
    }
    
    public bool InteractDownMultiplayer(Character character, Enums.Interaction interaction, ForceInteractionData forceInteractionData)
    {
        bool interacted = InteractDownInternal(character, interaction);

        if(interacted)
            ServerRpcSyncInteractionDown(ClientManager.Connection.ClientId, interaction, forceInteractionData);
        
        return interacted;
    }

    /// <summary>
    /// Used when local mode is used
    /// </summary>
    public bool InteractDownSingleplayer(Character character, Enums.Interaction interaction)
    {
        return InteractDownInternal(character, interaction);
    }

    public bool InteractUpMultiplayer(Character character, Enums.Interaction interaction, ForceInteractionData forceInteractionData)
    {
        bool interacted = InteractUpInternal(character, interaction);

        if(interacted)
            ServerRpcSyncInteractionUp(ClientManager.Connection.ClientId, interaction, forceInteractionData);
        
        return interacted;
    }
    
    /// <summary>
    /// Used when local mode is used
    /// </summary>
    public bool InteractUpSingleplayer(Character character, Enums.Interaction interaction)
    {
        return InteractUpInternal(character, interaction);
    }

    /// <summary>
    /// Hides interaction prompt after leaving radius of interactable
    /// </summary>
    public virtual void ResetInteract(Character character)
    {
        // Leaving the radius stops any running holding coroutine, and subclasses that override
        // this lose that unless they call base.
        StopHolding();
    }

    /// <summary>
    /// Shows mobile UI tooltips
    /// </summary>
    public void ShowTempPopUp(Enums.PopUpText popUp)
    {
        // Uses the enum member name of the argument as the text, not the popUpText field, shown
        // for 2 seconds with this object's icon type.
        InteractionPopupsManager.Instance.ShowPopup(popUp.ToString(), 2.0f, null, 1, iconType);
    }
    
    public bool CheckCondition(Character character)
    {
        // The global gate runs first, so when interactions are inactive and there is no exclusive
        // override, the condition delegate is never invoked.
        if (!GlobalCheck())
            return false;
        
        return condition == null || condition(character);
    }

    protected bool GlobalCheck()
    {
        // With the flag set and exclusive off this is false, and with the flag set and exclusive
        // on it is true. With the flag clear it is always true.
        return (!FlagsManager.GetFlag(FlagName.InteractionsInactive) || GetCanUseInteractionExclusive());
    }

    protected void StartHolding(Delegates.ActionCallback holdingAction, Character character)
    {
        // A null action returns before anything changes, leaving any running coroutine and its
        // action in place.
        if (holdingAction == null)
            return;

        this.holdingAction = holdingAction;

        // Stopping the previous coroutine keeps two loops from invoking the action every frame.
        if (holdingCoroutine != null)
            StopCoroutine(holdingCoroutine);

        // On an inactive object no coroutine starts, though the new holdingAction is still stored.
        if (gameObject.activeInHierarchy)
            holdingCoroutine = StartCoroutine(HoldingCoroutine(character));
    }
    
    protected void StopHolding()
    {
        // With no coroutine running, this returns early and does not clear holdingAction.
        if (holdingCoroutine == null)
            return;
        
        StopCoroutine(holdingCoroutine);
        holdingCoroutine = null;
        holdingAction = null;
    }

    Coroutine holdingCoroutine;
    Delegates.ActionCallback holdingAction;
    Popup activePopup;

    IEnumerator HoldingCoroutine(Character character)
    {
        while (true)
        {
            // Only in multiplayer with a real character, each frame sends freshly gathered data to
            // the server. The callback below reads whatever has been replicated so far, not this
            // frame's gathered data.
            if(character != null && LocalNetworkManager.GetInstance().MultiplayerEnabled)
                ServerRpcSetHoldingForceInteractionData(character.GatherInteractionData());
            
            holdingAction?.Invoke(character, holdingForceInteractionData);
            // Resumes next frame. The loop only ends through StopCoroutine in StartHolding or
            // StopHolding.
            yield return null;
        }
        
        // ReSharper disable once IteratorNeverReturns
    }

    public override void Awake()
    {
        AwakeMultiplayer();
    }

    void AwakeMultiplayer()
    {
        // In local mode the NetworkObject is left untouched.
        if (!LocalNetworkManager.GetInstance().MultiplayerEnabled) 
            return;

        if(!NetworkObject.IsNetworked)
            NetworkObject.SetIsNetworked(true);
    }
    
    [ServerRpc(RequireOwnership = false)]
    void ServerRpcSyncInteraction(int callerClientId, Enums.Interaction interaction, ForceInteractionData forceInteractionData)
    {
        // The server fans out to every client in its list except the caller, one TargetRpc per
        // connection.
        foreach (var client in ServerManager.Clients.Values)
        {
            if(client.ClientId == callerClientId)
                continue;
            
            TargetRpcSyncInteraction(client, interaction, forceInteractionData);
        }
    }
    
    [ServerRpc(RequireOwnership = false)]
    void ServerRpcSyncInteractionDown(int callerClientId, Enums.Interaction interaction, ForceInteractionData forceInteractionData)
    {
        foreach (var client in ServerManager.Clients.Values)
        {
            if(client.ClientId == callerClientId)
                continue;
            
            TargetRpcSyncInteractionDown(client, interaction, forceInteractionData);
        }
    }
    
    [ServerRpc(RequireOwnership = false)]
    void ServerRpcSyncInteractionUp(int callerClientId, Enums.Interaction interaction, ForceInteractionData forceInteractionData)
    {
        foreach (var client in ServerManager.Clients.Values)
        {
            if(client.ClientId == callerClientId)
                continue;
            
            TargetRpcSyncInteractionUp(client, interaction, forceInteractionData);
        }
    }

    [ServerRpc(RequireOwnership = false)]
    void ServerRpcSetInUse(bool state)
    {
        // inUse is a SyncVar set on the server, so clients change it through ClientSetInUse rather
        // than writing it directly.
        inUse = state;
    }
    
    [TargetRpc]
    void TargetRpcSyncInteraction(NetworkConnection connection, Enums.Interaction interaction, ForceInteractionData forceInteractionData)
    {
        ForceInteraction(interaction, forceInteractionData);
    }
    
    [TargetRpc]
    void TargetRpcSyncInteractionDown(NetworkConnection connection, Enums.Interaction interaction, ForceInteractionData forceInteractionData)
    {
        ForceInteractionDown(interaction, forceInteractionData);
    }
    
    [TargetRpc]
    void TargetRpcSyncInteractionUp(NetworkConnection connection, Enums.Interaction interaction, ForceInteractionData forceInteractionData)
    {
        ForceInteractionUp(interaction, forceInteractionData);
    }

    /// <summary>
    /// Call this from anywhere to set inUse
    /// </summary>
    [Client(Logging = LoggingType.Off)]
    protected void ClientSetInUse(bool state)
    {
        // Returns silently when not a client, and the Client attribute's logging is off too, so
        // calls from a server-only context do nothing without a warning.
        if (!IsClient)
            return;
        
        ServerRpcSetInUse(state);
    }
    
    /// <summary>
    /// Extra context passed with forced or synced interactions and handed to holding actions. A
    /// default value means no extra data.
    /// </summary>
    public struct ForceInteractionData
    {
        public Vector3 RaycastHitPoint { get; set; }
        public RopeBase CurrentlyHeldRope { get; set; }
        public PlayerNetworkAvatar PlayerNetworkAvatar { get; set; }
        public NetworkBehaviour NetworkBehaviour { get; set; }
    }
}
