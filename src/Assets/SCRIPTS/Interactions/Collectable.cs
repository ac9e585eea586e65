/*
 * Pickup that, on its first interaction, adds one unit of its inventory item to the interacting
 * character, plays an optional sound, hides its popup and destroys its own GameObject; Spawn
 * reactivates an inactive instance.
 */
using UnityEngine;
using static Enums;

public class Collectable : Interactable
{
    [SerializeField] private InventoryItem inventoryItem;

    [SerializeField] private FmodEvent audioInteraction;

    public InventoryItem GetInventoryItem() => inventoryItem;

    public override bool InteractInternal(Character character, Interaction interaction, Interactable.ForceInteractionData forceInteractionData = default)
    {
        // Conditions are checked only for a real character, so a forced interaction with null
        // always goes through.
        if (character != null)
        {
            if (!CheckCondition(character))
            {
                return false;
            }
        }

        switch (interaction)
        {
            case Interaction.First:

                if (character != null)
                {
                    character.AddInventoryItem(inventoryItem, 1);
                    CallOnInteraction();
                }

                if (!audioInteraction.IsNull())
                {
                    audioInteraction.PlayOneShoot(transform.position);
                }

                // Hides this object's popup before the GameObject goes away; without a character
                // nothing is added but the object is still destroyed.
                ResetInteract(character);
                Destroy(this.gameObject);
                return true;

            default:
                return false;
        }
    }

    public override void ResetInteract(Character character)
    {
        base.ResetInteract(character);
        JalroRen.UI.InteractionPopupsManager.Instance.HidePopup(this);
    }
    public void Spawn() => this.gameObject.SetActive(true);

    public override void ShowInteract(Character character)
    {
        if (character == null)
        {
            return;
        }
        // Visibility uses GlobalCheck rather than the interaction condition, so the popup can show
        // while CheckCondition would refuse.
        if (GlobalCheck())
        {
            JalroRen.UI.InteractionPopupsManager.Instance.ShowPopup(popUpText, this, 0, InteractionType.Generic);
        }
    }
}
