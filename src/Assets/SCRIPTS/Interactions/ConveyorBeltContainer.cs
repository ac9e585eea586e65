/*
 * Lets one toggle button drive a group of conveyor belts: the button's open and close actions are
 * routed to ButtonOpen and ButtonClose, which forward the call, character and force data to every
 * belt in list order.
 */
using JalroRen.Interactions;
using System.Collections.Generic;
using UnityEngine;

public class ConveyorBeltContainer : MonoBehaviour
{
    [SerializeField] private List<ConveyorBelt> conveyorBelts;
    [SerializeField] private ToggleInteraction buttonInteraction;

    private void Awake()
    {
        // Without an assigned button the methods can still be called directly.
        if (buttonInteraction != null)
        {
            buttonInteraction.SetOpenAction(ButtonOpen);
            buttonInteraction.SetCloseAction(ButtonClose);
        }
    }

    public void ButtonOpen(Character character, Interactable.ForceInteractionData forceInteractionData)
    {
        foreach (var beltInteraction in conveyorBelts)
        {
            beltInteraction.ButtonOpen(character, forceInteractionData);
        }
    }

    public void ButtonClose(Character character, Interactable.ForceInteractionData forceInteractionData)
    {
        foreach (var beltInteraction in conveyorBelts)
        {
            beltInteraction.ButtonClose(character, forceInteractionData);
        }
    }
}
