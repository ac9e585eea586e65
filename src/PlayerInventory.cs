/*
 * Keeps a static, shared inventory in which each item name maps to a first-in first-out list of
 * game objects. Clear empties it for every name.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlayerInventory
{
    private static Dictionary<InventoryItemName, List<GameObject>> items = new Dictionary<InventoryItemName, List<GameObject>>();

    public static void AddItem(InventoryItemName item, GameObject go) {
        if (items.ContainsKey(item)) {
            items[item].Add(go);
        }
        else {
            items.Add(item, new List<GameObject>() { go });
        }
    }

    /// <summary>
    /// Takes the oldest object for the name after calling RemoveFromRestore on its
    /// IRestoreOnDisconnect component. It returns null when the name is unknown or its list is
    /// empty.
    /// </summary>
    public static GameObject RemoveItem(InventoryItemName item) {
        if (items.ContainsKey(item)) {
            if (items[item].Count > 0) {
                items[item][0].GetComponent<IRestoreOnDisconnect>().RemoveFromRestore();
                GameObject result = items[item][0];
                items[item].RemoveAt(0);
                return result;
            }
        }
        return null;
    }

    public static void Clear() {
        items.Clear();
    }

    public static bool HasItem(InventoryItemName item) {
        // A name whose list RemoveItem has emptied stays as a key but still reports false.
        if (items.ContainsKey(item)) {
            if (items[item].Count > 0) {
                return true;
            }
        }
        return false;
    }
}
