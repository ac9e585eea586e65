/*
 * Turns a trigger volume into a parking slot for one bollard. Entering records the bollard's body,
 * and while it stays inside each check marks the bollard and the slot as placed once it is
 * upright, free and not stacked. Leaving clears both. Whenever the placed state changes, the
 * slot's visualization is toggled and the plane's PlacedBollards observable list is kept in sync.
 * The plane must be assigned before any bollard settles here, because the IsPlaced setter uses it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BollardPlace : MonoBehaviour
{
    [SerializeField] private GameObject visualization;
    [SerializeField] private Plane plane;
    public Bollard Bollard { get; set; }

    public Plane Plane
    {
        get => plane;
        set => plane = value;
    }

    private bool isPlaced;

    public bool IsPlaced
    {
        get => isPlaced;
        set
        {
            isPlaced = value;
            // The marker stays visible only while the slot is empty, so players see which slots
            // still need a bollard.
            visualization.SetActive(!isPlaced);

            if (value)
            {
                // The Contains check keeps the list free of duplicates, and observers are notified
                // only when membership really changes.
                if (!plane.PlacedBollards.Value.Contains(this))
                {
                    plane.PlacedBollards.Value.Add(this);
                    plane.PlacedBollards.NotifyObservers();
                }
            }
            else
            {
                if (plane.PlacedBollards.Value.Contains(this))
                {
                    plane.PlacedBollards.Value.Remove(this);
                    plane.PlacedBollards.NotifyObservers();
                }
            }
        }
    }

    public void LockBollard(bool locks = true)
    {
        Bollard.LockBollardServerRpc(locks);
    }

    private void OnTriggerEnter(Collider other)
    {
        // Once the slot is placed, another bollard entering does not replace the tracked one.
        if (isPlaced)
        {
            return;
        }

        var otherRigidbody = other.attachedRigidbody;
        if (otherRigidbody == null)
        {
            return;
        }
        
        var bollard = otherRigidbody.GetComponent<Bollard>();
        if (bollard == null)
        {
            return;
        }

        Bollard = bollard;
    }
    
    private void OnTriggerStay(Collider other)
    {
        if (IsPlaced)
        {
            return;
        }

        if (Bollard == null)
        {
            var otherRigidbody = other.attachedRigidbody;
            if (otherRigidbody == null)
            {
                return;
            }

            var bollard = otherRigidbody.GetComponent<Bollard>();
            if (bollard == null)
            {
                return;
            }

            Bollard = bollard;
            CheckBollardPlacement();
        }
        else
        {
            // Only colliders on the tracked bollard's own rigidbody re-run the check, so other
            // bodies passing through the trigger are ignored.
            if (other.attachedRigidbody != null && other.attachedRigidbody.gameObject.Equals(Bollard.gameObject))
            {
                CheckBollardPlacement();
            }
        }
    }
    
    private void CheckBollardPlacement()
    {
        // All five conditions must hold. Any that fails writes false to both flags, which leaves
        // PlacedBollards untouched if the slot was not in it.
        if (!Bollard.IsPlaced && !Bollard.PickedUp && !Bollard.GetIsStacked() && !Bollard.IsStacking() && Bollard.IsRotatedVertical())
        {
            Bollard.IsPlaced = true;
            IsPlaced = true;
        }
        else
        {
            Bollard.IsPlaced = false;
            IsPlaced = false;
        }
    }

    private void OnTriggerExit(Collider other)
    {
        // The bollard flag is cleared before the reference is dropped, because afterwards Bollard
        // is null and can no longer be reached.
        if (Bollard != null && other.attachedRigidbody != null && other.attachedRigidbody.gameObject.Equals(Bollard.gameObject))
        {
            Bollard.IsPlaced = false;
            Bollard = null;
            IsPlaced = false;
        }
    }
}
