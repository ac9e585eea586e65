/*
 * A placeable chock whose placed state drives both the GameObject's active state and its
 * membership in the plane's observed PlacedChocks list.
 */
using UnityEngine;

public class Chock : MonoBehaviour
{
    [SerializeField]
    private Plane plane;
    [SerializeField]
    private Enums.InventoryItem inventoryItem;
    private bool isPlaced;

    public Enums.InventoryItem GetInventoryItem() { return inventoryItem; }
    public bool IsPlaced { get => isPlaced; 
        set 
        {
            isPlaced = value;
            gameObject.SetActive(isPlaced);
            // The Contains checks keep the list free of duplicates and notify observers only when
            // membership actually changes.
            if(value == true)
            {
                if (!plane.PlacedChocks.Value.Contains(this))
                {
                    plane.PlacedChocks.Value.Add(this);
                    plane.PlacedChocks.NotifyObservers();
                }
            }
            else
            {
                if(plane.PlacedChocks.Value.Contains(this))
                {
                    plane.PlacedChocks.Value.Remove(this);
                    plane.PlacedChocks.NotifyObservers();
                }               
            }

        } 
    }


}
