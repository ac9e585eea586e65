/*
 * Keeps a count for every InventoryItem value and pushes each change to the UI manager.
 */
using JalroRen.UI;
using System;
using System.Collections.Generic;
using UnityEngine;
using static Enums;

namespace JalroRen.Player
{
    public class CharacterInventory
    {

        private Dictionary<InventoryItem, int> inventory;

        //Constructor
        public CharacterInventory()
        {
            inventory = new Dictionary<InventoryItem, int>();
            // Every enum value starts at zero, so the indexer in the methods below never meets a
            // missing key.
            foreach (InventoryItem inventoryItem in Enum.GetValues(typeof(InventoryItem)))
            {
                inventory.Add(inventoryItem, 0);
            }
        }

        public void AddInventoryItem(InventoryItem inventoryItem, int amount = 1)
        {
            inventory[inventoryItem] = inventory[inventoryItem] + amount;
            UIManager.Instance.UpdateInventoryItem(inventoryItem, inventory[inventoryItem]);
        }

        public bool RemoveInventoryItem(InventoryItem inventoryItem, int amount = 1)
        {
            // Removal fails and changes nothing when the count is below amount; for example,
            // holding 2 and removing 3 returns false.
            if (inventory[inventoryItem] >= amount)
            {
                inventory[inventoryItem] = Mathf.Max(inventory[inventoryItem] - amount, 0);
                UIManager.Instance.UpdateInventoryItem(inventoryItem, inventory[inventoryItem]);
                return true;
            }
            else
            {
                return false;
            }
        }

        public bool HasInventoryItem(InventoryItem inventoryItem, int amount = 1)
        {
            // With the default amount, this asks whether at least one is held.
            return inventory[inventoryItem] >= amount;
        }
    }
}
