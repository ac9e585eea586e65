using UnityEngine;

/// <summary>An object that falls under the ground can be put back at a spawn point.</summary>
public interface IPhysicalObject
{
    public Transform GetTransform();
    public Rigidbody GetRigidbody();
}
