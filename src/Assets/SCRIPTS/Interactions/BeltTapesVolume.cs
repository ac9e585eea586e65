/*
 * Keeps a shared list of capsule colliders and, whenever one is added or removed, hands a fresh
 * array copy of that list to every Cloth in belts, so all belts collide with the same set.
 */
using System.Collections.Generic;
using UnityEngine;

public class BeltTapesVolume : MonoBehaviour
{
    [SerializeField] private Cloth[] belts;

    private List<CapsuleCollider> colliders = new List<CapsuleCollider>();

    public void AddCollider(CapsuleCollider collider)
    {
        colliders.Add(collider);
        RefreshColliders();
    }

    public void RemoveCollider(CapsuleCollider collider)
    {
        colliders.Remove(collider);
        RefreshColliders();
    }

    public void RefreshColliders()
    {
        CapsuleCollider[] capsuleColliders = colliders.ToArray();

        for (int i = 0; i < belts.Length; i++)
        {
            belts[i].capsuleColliders = capsuleColliders;
        }
    }

}
