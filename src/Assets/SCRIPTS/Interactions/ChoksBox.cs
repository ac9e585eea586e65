/*
 * Drives a box of chock collectables through a DoubleInteraction: the first interaction moves
 * every visible collectable into the character's inventory and hides it, and the second restores
 * hidden ones that the character can give back. Collectables are toggled with SetActive rather
 * than destroyed, so activeSelf is the box's only record of what is inside. TakeCollectable and
 * PutCollectable change one item by type without touching any inventory.
 */
using System.Collections.Generic;
using UnityEngine;

public class ChoksBox : MonoBehaviour
{

    [SerializeField] private List<Collectable> collectables;
    [SerializeField] private DoubleInteraction chocksInteraction;

    private void Awake()
    {
        // Only the first interaction gets CollectableCondition; no second condition is set, so
        // DoubleInteraction lets every second interaction through.
        chocksInteraction.SetAction(TakeCollectables);
        chocksInteraction.SetSecondAction(PutCollectables);
        chocksInteraction.SetCondition(CollectableCondition);
    }

    private void TakeCollectables(Character character, Interactable.ForceInteractionData forceInteractionData)
    {
        int takenCounter = 0;

        foreach (var collectable in collectables)
        {
            if (collectable.gameObject.activeSelf)
            {
                takenCounter++;

                // A null character, as in a forced interaction, still empties the box but adds
                // nothing to any inventory.
                if (character != null)
                {
                    character.AddInventoryItem(collectable.GetInventoryItem(), 1);
                }
                collectable.gameObject.SetActive(false);
            }
        }

        // The sound plays only when at least one collectable changed state.
        if (takenCounter > 0)
        {
            AudioManager.GetInstance().PlayOneShoot(Enums.Audio.ChocksBoxPut, transform.position);
        }
    }

    private void PutCollectables(Character character, Interactable.ForceInteractionData forceInteractionData)
    {
        int returnCounter = 0;


        foreach (var collectable in collectables)
        {
            if (!collectable.gameObject.activeSelf)
            {
                if (character != null)
                {
                    // A slot is refilled only when RemoveInventoryItem returns true for that item;
                    // without a character every hidden slot is refilled.
                    if (character.RemoveInventoryItem(collectable.GetInventoryItem(), 1))
                    {
                        returnCounter++;
                        collectable.gameObject.SetActive(true);
                    }
                }
                else
                {
                    returnCounter++;
                    collectable.gameObject.SetActive(true);
                }
            }
        }

        if (returnCounter > 0)
        {
            AudioManager.GetInstance().PlayOneShoot(Enums.Audio.ChocksBoxTaken, transform.position);
        }
    }

    public bool TakeCollectable(Enums.InventoryItem inventoryItem)
    {
        // Hides the first visible collectable of the given type and reports whether one was found.
        foreach (var collectable in collectables)
        {
            if (collectable.gameObject.activeSelf && collectable.GetInventoryItem() == inventoryItem)
            {
                collectable.gameObject.SetActive(false);
                return true;
            }
        }

        return false;
    }

    public bool PutCollectable(Enums.InventoryItem inventoryItem)
    {
        foreach (var collectable in collectables)
        {
            if (!collectable.gameObject.activeSelf && collectable.GetInventoryItem() == inventoryItem)
            {
                collectable.gameObject.SetActive(true);
                return true;
            }
        }

        return false;
    }

    private bool CollectableCondition(Character character)
    {
        if (character.HasPickupObject())
            return false;

        return true;
    }
}
