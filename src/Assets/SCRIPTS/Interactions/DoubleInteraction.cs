/*
 * Generic interactable whose two inputs, First and Second, run callbacks set by owning components:
 * taps run action or secondAction, while press and release start and stop holding with holdAction
 * or holdSecondAction, with optional extra down and up callbacks on Second. First is gated by the
 * base condition and Second by secondCondition. With a character, conditions are checked and the
 * in-use flag and interaction event are raised; with a null character, as in forced interactions,
 * the callbacks run without checks.
 */
using UnityEngine;
using static Enums;

public class DoubleInteraction : Interactable
{
    private Delegates.ActionCallback action;
    private Delegates.ActionCallback holdAction;
    private Delegates.ActionCallback secondAction;
    private Delegates.ActionCallback holdSecondAction;
    private Delegates.ActionCallback SecondActionDown;
    private Delegates.ActionCallback SecondActionUp;
    /// <summary>
    /// Gate for Second only; left null it lets every Second interaction through.
    /// </summary>
    private Delegates.Condition secondCondition;

    public void SetSecondCondition(Delegates.Condition condition) => secondCondition = condition;
    public void SetAction(Delegates.ActionCallback action) => this.action = action;
    public void SetSecondAction(Delegates.ActionCallback action) => secondAction = action;
    public void SetHoldAction(Delegates.ActionCallback action) => holdAction = action;
    public void SetHoldSecondAction(Delegates.ActionCallback action) => holdSecondAction = action;
    public void SetSecondActionUp(Delegates.ActionCallback action) => SecondActionUp = action;
    public void SetSecondActionDown(Delegates.ActionCallback action) => SecondActionDown = action;

    public PopUpText GetText() => popUpText;
    public void SetText(PopUpText text) => popUpText = text;

    public override bool InteractInternal(Character character, Interaction interaction, Interactable.ForceInteractionData forceInteractionData = default)
    {
        switch (interaction)
        {
            case Interaction.First:
                if (character != null)
                {
                    if (!CheckCondition(character))
                    {
                        return false;
                    }
                    CallOnInteraction();
                }

                // action must be set before the first tap arrives, since it is invoked directly.
                action.Invoke(character, forceInteractionData);
                return true;

            case Interaction.Second:

                if (character != null)
                {
                    if (!CheckSecondCondition(character))
                    {
                        return false;
                    }
                    CallOnInteraction();
                }


                // Likewise secondAction must be set before any Second tap.
                secondAction.Invoke(character, forceInteractionData);
                return true;
            default:
                return false;
        }
    }

    protected override bool InteractDownInternal(Character character, Interaction interaction, Interactable.ForceInteractionData forceInteractionData = default)
    {
        switch (interaction)
        {
            case Interaction.First:
                if (character != null)
                {
                    if (!CheckCondition(character))
                    {
                        return false;
                    }

                    // Marks the interactable in use only for a real character; holding starts
                    // either way.
                    ClientSetInUse(true);
                }
                StartHolding(holdAction, character);
                return true;

            case Interaction.Second:
                if (character != null)
                {
                    if (!CheckSecondCondition(character))
                    {
                        return false;
                    }
                    ClientSetInUse(true);
                }
                StartHolding(holdSecondAction, character);
                // The down callback runs after holding has started and is optional.
                SecondActionDown?.Invoke(character, forceInteractionData);
                return true;

            default:
                return false;
        }
    }

    protected override bool InteractUpInternal(Character character, Interaction interaction, Interactable.ForceInteractionData forceInteractionData = default)
    {
        switch (interaction)
        {
            case Interaction.First:

                if (character != null)
                {
                    // Release checks the same condition as press before clearing the in-use flag
                    // and stopping the hold.
                    if (!CheckCondition(character))
                    {
                        return false;
                    }

                    ClientSetInUse(false);
                }

                StopHolding();
                return true;

            case Interaction.Second:

                if (character != null)
                {
                    if (!CheckSecondCondition(character))
                    {
                        return false;
                    }
                    ClientSetInUse(false);
                }

                StopHolding();
                // The up callback runs after holding has stopped.
                SecondActionUp?.Invoke(character, forceInteractionData);
                return true;

            default:
                return false;
        }
    }

    public override void ShowInteract(Character character)
    {
        if (character == null)
        {
            return;
        }

        // The popup is shown only while the First condition passes; the Second condition plays no
        // part here.
        if (CheckCondition(character))
        {
            JalroRen.UI.InteractionPopupsManager.Instance.ShowPopup(popUpText, this, 0, InteractionType.Generic);
        }

    }

    /// <summary>
    /// Hides and reshows the popup so the new text appears immediately; the popup is shown without
    /// checking any condition.
    /// </summary>
    public void ChangePopup(Enums.PopUpText text)
    {
        JalroRen.UI.InteractionPopupsManager.Instance.HidePopup(this);
        popUpText = text;
        JalroRen.UI.InteractionPopupsManager.Instance.ShowPopup(popUpText, this, 0, InteractionType.Generic);
    }

    public override void ResetInteract(Character character)
    {
        // Clears base interaction state, then removes this object's popup.
        base.ResetInteract(character);
        JalroRen.UI.InteractionPopupsManager.Instance.HidePopup(this);
    }

    private bool CheckSecondCondition(Character character)
    {
        if (secondCondition == null)
            return true;


        return secondCondition(character);
    }
}
