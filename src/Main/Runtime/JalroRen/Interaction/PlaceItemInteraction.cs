/*
 * Lets a character place a required inventory item at this spot, once. A First interaction from a
 * character removes the item from the character's inventory, runs the callback registered through
 * SetAction, shows the placed graphics and hides the visualisation, plays an optional sound, and
 * makes the spot inactive. After that, interactions and popups do nothing. If the character lacks
 * the item, a missing-item popup appears instead. A call with a null character skips the inventory
 * step and places the item directly.
 */
using JalroRen.UI;
using UnityEngine;

public class PlaceItemInteraction : Interactable
{
    public delegate void ItemAction(PlaceItemInteraction interaction);

    [SerializeField] private Enums.InventoryItem inventoryItem;
    [SerializeField] private Enums.PopUpText missItem;
    [SerializeField] private GameObject graphics;
    [SerializeField] private GameObject visualisation;

    private ItemAction action;
    [SerializeField] private FmodEvent putChocksEvent;

    /// <summary>
    /// Only DoInteraction changes this, setting it to false, so each spot accepts a single
    /// placement.
    /// </summary>
    private bool active = true;

    public void SetAction(ItemAction action)
    {
        this.action = action;
    }

    public GameObject GetGraphics()
    {
        return graphics;
    }

    public override bool InteractInternal(Character character, Enums.Interaction interaction, ForceInteractionData forceInteractionData = new ForceInteractionData())
    {
        // Character calls that fail the condition stop here, and no inventory is touched.
        if (character != null && !CheckCondition(character))
        {
            return false;
        }
    
        if (!CheckCondition(character))
        {
            return false;
        }
        if (active)
        {
            if (interaction == Enums.Interaction.First)
            {
                if (character != null)
                {
                    // The item is consumed only when removal succeeds; a failed removal leads to
                    // the popup branch.
                    if (character.RemoveInventoryItem(inventoryItem))
                    {
                        DoInteraction();
                        CallOnInteraction();
                    }
                    else
                    {
                        InteractionPopupsManager.Instance.ShowPopup(missItem.ToString(), this);
                    }
                    // Returns true whether or not the item was missing, so the attempt counts as
                    // handled once the popup is shown.
                    return true;
                }
                else
                {
                    // Forced placement: no item is removed and CallOnInteraction is not called.
                    DoInteraction();
                    return true;
                }
            }
        }

        return false;
    }

    void DoInteraction()
    {
        // The callback runs before the visuals switch and before active is cleared.
        action?.Invoke(this);

        graphics.SetActive(true);
        visualisation.SetActive(false);
    
        if(!putChocksEvent.IsNull())
            putChocksEvent.PlayOneShoot(transform.position);
    
        active = false;
    }

    public override void ResetInteract(Character character)
    {
        base.ResetInteract(character);
        InteractionPopupsManager.Instance.HidePopup(this);
    }

    public void Spawn()
    {
        gameObject.SetActive(true);
    }

    public override void ShowInteract(Character character)
    {
        if (character == null) return;
        if (!CheckCondition(character))
        {
            return;
        }

        // Once placed, the spot shows no popup at all.
        if (active)
            InteractionPopupsManager.Instance.ShowPopup(popUpText, this);
    }
}
