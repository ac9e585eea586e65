/*
 * Friendly element offering calls to place, set and take a stored item.
 */
using UnityEngine;

public class InventoryItemContainer : FriendlyElement {
    public void PlaceInventoryItem(int itemName) {

    }

    public void SetInventoryItem(int RestoreOnDisconnectID) {

    }

    public void TakeStoredItem() {

    }
}
