/*
 * Turns an interactable into a two-state switch for First and Click interactions, each with its
 * own open and close callbacks and state flag. A normal interaction flips the matching flag: a
 * closed switch opens and an open one closes. ForceInteractionOpen and ForceInteractionClose use
 * the same path with a null character and a fixed direction, skipping the condition and
 * canInteract checks. After each toggle the popup is hidden and shown again, and toggles made by a
 * character report through CallOnInteraction.
 */
using JalroRen.UI;
using UnityEngine;
using UnityEngine.Events;

public class ToggleInteraction : Interactable
{
    Delegates.ActionCallback openAction;
    Delegates.ActionCallback closeAction;
    
    Delegates.ActionCallback openClickAction;
    Delegates.ActionCallback closeClickAction;

    [SerializeField] Enums.PopUpText closeText;
    /// <summary>
    /// active tracks the First toggle and activeClick the Click toggle; SetActive and
    /// SetClickActive change them without running any callback.
    /// </summary>
    bool active = false;
    bool activeClick = false;

    /// <summary>
    /// When false, character toggles and popups are refused; forced calls with a null character
    /// still toggle.
    /// </summary>
    bool canInteract = true;

    public void SetOpenAction(Delegates.ActionCallback action)
    {
        openAction = action;
    }
    
    public void SetCloseAction(Delegates.ActionCallback action)
    {
        closeAction = action;
    }
    
    public void SetOpenClickAction(Delegates.ActionCallback action)
    {
        openClickAction = action;
    }
    
    public void SetCloseClickAction(Delegates.ActionCallback action)
    {
        closeClickAction = action;
    }

    public void SetCanInteract(bool canInteract)
    {
        this.canInteract = canInteract;
    }

    public void SetActive(bool active)
    {
        this.active = active;
    }

    public bool IsActive()
    {
        return active;
    }    
    
    public void SetClickActive(bool active)
    {
        activeClick = active;
    }

    public bool IsActiveClick()
    {
        return activeClick;
    }

    /// <summary>
    /// Forcing open when already open runs openAction again, and active simply stays true.
    /// </summary>
    public void ForceInteractionOpen(Enums.Interaction interaction, ForceInteractionData forceInteractionData = new ForceInteractionData())
    {
        Interact(null, interaction, forceInteractionData, true);
    }
    
    public void ForceInteractionClose(Enums.Interaction interaction, ForceInteractionData forceInteractionData = new ForceInteractionData())
    {
        Interact(null, interaction, forceInteractionData, false);
    }

    public override bool InteractInternal(Character character, Enums.Interaction interaction, ForceInteractionData forceInteractionData = new ForceInteractionData())
    {
        switch (interaction)
        {
            case Enums.Interaction.First:
                // The direction is the inverse of the current state. For example, active false
                // gives open true, so openAction runs and active becomes true.
                return Interact(character, interaction, forceInteractionData, !active);
            case Enums.Interaction.Click:
                return Interact(character, interaction, forceInteractionData, !activeClick);
        }
        return false;
    }
    
    /// <summary>
    /// Returns true only when the open callback of the matching kind is set. That one check gates
    /// both the open and the close direction.
    /// </summary>
    private bool Interact(Character character, Enums.Interaction interaction, ForceInteractionData forceInteractionData, bool open)
    {
        if (character != null)
        {
            if (!CheckCondition(character))
            {
                return false;
            }

            if (!canInteract)
            {
                return false;
            }
        }
        switch (interaction)
        {
            case Enums.Interaction.First:
                if (openAction != null)
                {
                    if (open)
                    {
                        openAction(character, forceInteractionData);
                        // The flag changes after the callback, so the callback still sees the
                        // previous state through IsActive.
                        active = true;
                    }
                    else
                    {
                        closeAction(character, forceInteractionData);
                        active = false;
                    }
                    // Hiding and then showing again swaps the prompt to the text for the new
                    // state; with a null character both calls return early.
                    ResetInteract(character);
                    ShowInteract(character);
                    if (character != null)
                    {
                        CallOnInteraction();
                    }
                    return true;
                }
                break;
            case Enums.Interaction.Click:
                if (openClickAction != null)
                {
                    
                    // Same flow as First, but it uses the click callbacks and activeClick.
                    if (open)
                    {
                        openClickAction(character, forceInteractionData);
                        activeClick = true;
                    }
                    else
                    {
                        closeClickAction(character, forceInteractionData);
                        activeClick = false;
                    }

                    ResetInteract(character);
                    ShowInteract(character);
                    if (character != null)
                    {
                        CallOnInteraction();
                    }
                    return true;
                }
                break;
        }

        return false;
    }
    
    public override void ShowInteract(Character character)
    {
        if (character == null) return;
        if (CheckCondition(character) && canInteract)
        {
            // The prompt text follows only the First state, even after a Click toggle: popUpText
            // while closed, closeText while open.
            if (!active)
            {
                InteractionPopupsManager.Instance.ShowPopup(popUpText, this);
            }
            else
            {
                InteractionPopupsManager.Instance.ShowPopup(closeText, this);
            }
        }
    }

    public override void ResetInteract(Character character)
    {
        // Returning on null keeps forced toggles away from the base reset and the popup.
        if (character == null) return;
        base.ResetInteract(character);
        InteractionPopupsManager.Instance.HidePopup(this);
    }
}
