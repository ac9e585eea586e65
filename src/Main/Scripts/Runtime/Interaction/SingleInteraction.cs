/*
 * Routes First and Click interactions to callbacks that other code registers through the setters.
 * A full interaction runs action or clickAction. Press and release run the Down and Up callbacks
 * and start or stop the matching hold callback. A press by a character marks the object in use, so
 * no other character can press it until release or reset. Character calls check the condition and
 * report through CallOnInteraction. Calls with a null character bypass the condition and the
 * in-use handling. Optionally the object resets itself after each full interaction.
 */
using JalroRen.UI;
using UnityEngine;
using UnityEngine.Events;

public class SingleInteraction : Interactable
{
    Delegates.ActionCallback action;
    Delegates.ActionCallback holdAction;
    Delegates.ActionCallback actionDown;
    Delegates.ActionCallback actionUp;
    
    Delegates.ActionCallback clickAction;
    Delegates.ActionCallback holdClickAction;
    Delegates.ActionCallback clickActionDown;
    Delegates.ActionCallback clickActionUp;

    /// <summary>
    /// When true, each successful First or Click interaction calls ResetInteract. That fires
    /// onResetInteraction, clears the in-use flag and hides the popup.
    /// </summary>
    bool resetAfterInteractionEnabled = false;
    
    public void SetAction(Delegates.ActionCallback action)
    {
        this.action = action;
    }    
    
    public void SetHoldAction(Delegates.ActionCallback action)
    {
        holdAction = action;
    }   
    
    public void SetActionDown(Delegates.ActionCallback action)
    {
        actionDown = action;
    }   
    
    public void SetActionUp(Delegates.ActionCallback action)
    {
        actionUp = action;
    }

    
    public void SetClickAction(Delegates.ActionCallback action)
    {
        clickAction = action;
    }    
    
    public void SetHoldClickAction(Delegates.ActionCallback action)
    {
        holdClickAction = action;
    }   
    
    public void SetClickActionDown(Delegates.ActionCallback action)
    {
        clickActionDown = action;
    }   
    
    public void SetClickActionUp(Delegates.ActionCallback action)
    {
        clickActionUp = action;
    }

    public void SetResetAfterInteractionEnabled(bool enabled)
    {
        resetAfterInteractionEnabled = enabled;
    }

    /// <summary>
    /// Returns true only when a callback exists for the interaction kind; a missing callback, or
    /// any kind other than First or Click, falls through to false.
    /// </summary>
    public override bool InteractInternal(Character character, Enums.Interaction interaction, ForceInteractionData forceInteractionData = new ForceInteractionData())
    {
        if (character != null && !CheckCondition(character))
        {
            return false;
        }
        
        
        switch (interaction)
        {
            case Enums.Interaction.First:
                if (action != null) 
                {
                    action(character, forceInteractionData);
                    // Only a real character triggers CallOnInteraction; a forced call with a null
                    // character runs the action without it.
                    if (character != null)
                    {
                        CallOnInteraction();
                    }

                    // The reset is given the same character, which may be null for forced calls.
                    if (resetAfterInteractionEnabled)
                    {
                        ResetInteract(character);
                    }
                    return true;
                }
                break;
            case Enums.Interaction.Click:
                if (clickAction != null)
                {
                    clickAction(character, forceInteractionData);
                    if (character != null)
                    {
                        CallOnInteraction();
                    }
                
                    if (resetAfterInteractionEnabled)
                    {
                        ResetInteract(character);
                    }
                    return true;
                }
                break;
        }
        return false;
    }

    /// <summary>
    /// Returns false on every path, even after callbacks have run. A null character skips the
    /// in-use and condition checks, so forced presses always reach the switch.
    /// </summary>
    protected override bool InteractDownInternal(Character character, Enums.Interaction interaction, ForceInteractionData forceInteractionData = new ForceInteractionData())
    {
        if (character != null)
        {
            // Refuses a second character's press while an earlier press has not been released.
            if (inUse)
            {
                return false;
            }
            if (!CheckCondition(character))
            {
                return false;
            }

            // Set only after the condition passes, so a refused press leaves the object free.
            ClientSetInUse(true);
        }
        switch (interaction)
        {
            case Enums.Interaction.First:
                actionDown?.Invoke(character, forceInteractionData);
                // Passes this kind's hold callback, which may be null, to StartHolding.
                // InteractUpInternal calls StopHolding for both kinds.
                StartHolding(holdAction, character);
                break;
            case Enums.Interaction.Click:
                clickActionDown?.Invoke(character, forceInteractionData);
                StartHolding(holdClickAction, character);
                break;
        }

        return false;
    }
    protected override bool InteractUpInternal(Character character, Enums.Interaction interaction, ForceInteractionData forceInteractionData = new ForceInteractionData())
    {
        if (character != null)
        {
            if (!CheckCondition(character))
            {
                return false;
            }
            
            // Clears the flag set on press, letting another character press next.
            ClientSetInUse(false);
        }
        switch (interaction)
        {
            case Enums.Interaction.First:
                // Holding stops before the Up callback runs, so the hold callback does not run
                // after release.
                StopHolding();
                actionUp?.Invoke(character, forceInteractionData);
                return true;
            case Enums.Interaction.Click: 
                StopHolding();
                clickActionUp?.Invoke(character, forceInteractionData);
                return true;
        }

        return false;
    }

    public override void ShowInteract(Character character)
    {
        // Shows no popup while a press is in progress.
        if (inUse)
        {
            return;
        }
        
        if (character == null) return;

        if (CheckCondition(character))
        {
            InteractionPopupsManager.Instance.ShowPopup(popUpText, this, 0);
        }
    }

    public override void ResetInteract(Character character)
    {
        base.ResetInteract(character);
        // onResetInteraction fires before the in-use flag clears. Hiding the popup is skipped when
        // no popup text is configured.
        onResetInteraction?.Invoke();
        ClientSetInUse(false);
        if (popUpText != Enums.PopUpText.None)
        {
            InteractionPopupsManager.Instance.HidePopup(this);
        }
    }
}
