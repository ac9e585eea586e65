/*
 * Turns a press-and-hold interaction into a one-time walkaround check. Initialize connects four
 * handlers to the serialized SingleInteraction. Pressing resets the hold timer and shows the
 * shared ThrowPowerBar at zero. Each hold tick advances the timer and the bar, and releasing or
 * resetting the interaction hides the bar. Once the held time reaches the threshold, the item
 * completes once, either locally or through a server RPC that relays to observers; completion
 * hides the object and reports the check to the scenario system.
 */
using UnityEngine;
using FishNet.Connection;
using FishNet.Transporting;
using FishNet.Object;
using FishNet.Object.Delegating;
using JalroRen.Scenarios;


public class WalkaroundItem : NetworkBehaviour
{
    [SerializeField] private SingleInteraction interaction;
    
    private Plane plane;
    private float holdingTime;
    private float holdTimer;
    private bool complete = false;

    public void Initialize(Plane plane, float holdingTime)
    {
        this.plane = plane;
        this.holdingTime = holdingTime;
        
        // Initialize must run before the interaction is used, since the handlers are attached only
        // here.
        interaction.SetClickActionDown(ActionDown);
        interaction.SetClickActionUp(ActionUp);
        interaction.SetHoldClickAction(ActionHold);
        interaction.SetOnResetInteraction(ResetInteraction);
    }
    
     private void ActionDown(Character character, Interactable.ForceInteractionData forceInteractionData)
     {
         if (character == null) return;
         
         holdTimer = 0f;
         ThrowPowerBar.GetInstance().UpdateValue(0f);
         ThrowPowerBar.GetInstance().Show();
     }

     private void ActionUp(Character character, Interactable.ForceInteractionData forceInteractionData)
     {
         if (character == null) return;
         
         ThrowPowerBar.GetInstance().Hide();
     }
    
     private void ActionHold(Character character,  Interactable.ForceInteractionData forceInteractionData)
    {
        if (character == null) return;
        
        // The threshold is checked before the timer grows, so completion lands on the tick after
        // the sum reaches holdingTime. The complete flag keeps later ticks from completing again.
        if (!complete && holdTimer >= holdingTime)
        {
            complete = true;
            ThrowPowerBar.GetInstance().Hide();
            Complete();
        }
        
        holdTimer += Time.deltaTime;
        ThrowPowerBar.GetInstance().UpdateValue(holdTimer / holdingTime);
    }

    private void ResetInteraction()
    {
        ThrowPowerBar.GetInstance().Hide();
    }
    
    private void Complete()
    {
        if (LocalNetworkManager.GetInstance().MultiplayerEnabled)  ServerRpcComplete();
        else CompleteInternal();
    }

    /// <summary>
    /// RequireOwnership is off, so any client, not only the owner, can ask the server to broadcast
    /// completion.
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    private void ServerRpcComplete()
    {
        ObserverRpcComplete();
    }

    [ObserversRpc]
    private void ObserverRpcComplete()
    {
        CompleteInternal();
    }

    private void CompleteInternal()
    {
        this.ToggleInteraction(false);
        ScenarioSystem.GetInstance().SendEvent(plane, Enums.OperationStage.Walkaround_ItemChecked);
        InteractionAudio.Instance.PlayWalkaroundItemCompleate(transform.position);
    }

    public void ToggleInteraction(bool enable)
    {
        gameObject.SetActive(enable);
    }
}
