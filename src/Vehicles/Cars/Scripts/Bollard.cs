/*
 * A pickup object that can record an origin pose and be locked by making its Rigidbody kinematic.
 * Locking also sets the linked SimpleBool, so other code can read the lock state.
 */
using System;
using JalroRen.Interactions;
using JalroRen.Vehicles;
using UnityEngine;

public class Bollard : PickupObject
{
    [SerializeField] private SimpleBool locked;

    public bool IsPlaced;

    public Vector3 originPosition { get; private set; }
    public Quaternion originRotation { get; private set; }

    public bool HasOrigin { get; private set; } = false;

    public bool IsRotatedVertical()
    {
        // Rounds each axis of forward to one decimal, so a near-vertical facing such as (0.04,
        // 0.98, -0.03) becomes (0, 1, 0) and counts as up.
        var rot = transform.forward;
        rot.x = (float)Math.Round(rot.x, 1);
        rot.y = (float)Math.Round(rot.y, 1);
        rot.z = (float)Math.Round(rot.z, 1);

        return rot == Vector3.up;
    }

    public void SetOrigin(bool reset = false)
    {
        if (!reset)
        {
            originPosition = transform.position;
            originRotation = transform.rotation;
        }

        // A reset clears HasOrigin but keeps the last stored position and rotation.
        HasOrigin = !reset;
    }

    private void LockBollardClientRpc(bool value)
    {
        // A stacked bollard can be locked but not unlocked; any other request applies.
        if (GetIsStacked() && !value)
            return;

        Rb.isKinematic = value;
        locked._Value = value;
    }

    public void LockBollardServerRpc(bool value)
    {
        // Applies the lock locally through the same method, with no network call in between.
        LockBollardClientRpc(value);
    }
}
