/*
 * Keeps a static registry of FriendlyElement objects keyed by ID, filled by
 * Interaction.InitializeOnMulti. It sets an inventory item on the element with a given ID; the
 * call passes from the public method to the ServerRpc method to the ClientRpc method, each
 * forwarding directly.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JalroRen.Interactions
{
    public class FriendlyElementManager : MonoBehaviour
    {
        public static Dictionary<string,FriendlyElement> FriendlyElements = new Dictionary<string, FriendlyElement>();
        public static FriendlyElementManager Instance;

        private void Awake()
        {
            Instance = this;
        }

        public void InventoryItemContainer_SetInventoryItem(string friendlyID, int itemID)
        {
            InventoryItemContainer_SetInventoryItem_ServerRpc(friendlyID, itemID);
        }

        public void InventoryItemContainer_SetInventoryItem_ServerRpc(string friendlyID, int itemID)
        {
            InventoryItemContainer_SetInventoryItem_ClientRpc(friendlyID, itemID);
        }

        public void InventoryItemContainer_SetInventoryItem_ClientRpc(string friendlyID, int itemID)
        {
            // The indexer throws if the ID is not registered, and the element needs an
            // InventoryItemContainer.
            FriendlyElements[friendlyID].GetComponent<InventoryItemContainer>().SetInventoryItem(itemID);
        }
    }
}
