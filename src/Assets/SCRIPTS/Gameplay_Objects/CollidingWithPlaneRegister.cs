/*
 * Caches the transforms of CollidingWithPlane objects in a static list on Initialize, so any code
 * can ask whether one lies within a given distance.
 */
using JalroRen.ComponentTags;
using System.Collections.Generic;
using UnityEngine;

public class CollidingWithPlaneRegister : MonoBehaviour, IInitializableElement
{
    private static List<Transform> collidingWithPlanes;
    public void Initialize()
    {
        var c = FindObjectsOfType<CollidingWithPlane>();
        collidingWithPlanes = new List<Transform>();
        for (int i = 0; i < c.Length; i++)
        {
            collidingWithPlanes.Add(c[i].transform);
        }
    }
    public static bool IsCollidingElementInRange(Vector3 pos, float range)
    {
        // A linear scan with a strict distance test; Initialize must have run first, or the list
        // is null.
        for (int i = 0; i < collidingWithPlanes.Count; i++)
        {
            if(Vector3.Distance(collidingWithPlanes[i].position, pos) < range)
            {
                return true;
            }
        }
        return false;
    }
}
