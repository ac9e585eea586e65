/*
 * Wraps one cable link's collider, rigidbody and joint for CableBuilder. It provides the link's
 * length and mass and two ways to switch its physics state.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody), typeof(ConfigurableJoint), typeof(CapsuleCollider))]
public class CableSection : MonoBehaviour
{
    [SerializeField] CapsuleCollider col;
    [SerializeField] Rigidbody rb;
    [SerializeField] ConfigurableJoint joint;

    public CapsuleCollider Collider { get { return col; } }
    public Rigidbody RB { get { return rb; } }
    public ConfigurableJoint Joint { get { return joint; } }

    public float GetSize()
    {
        // Length along local Y; for example, a height of 2 at scale 0.5 gives 1.
        return col.height * transform.localScale.y;
    }

    public float GetMass()
    {
        return rb.mass; 
    }

    /// <summary>
    /// Unity calls Reset when the component is added or reset in the editor, so the serialized
    /// references fill themselves from the same object.
    /// </summary>
    private void Reset()
    {
        if(TryGetComponent(out CapsuleCollider tempCol))
            col = tempCol;

        if (TryGetComponent(out Rigidbody tempRB))
            rb = tempRB;

        if (TryGetComponent(out ConfigurableJoint tempJoint))
            joint = tempJoint;
    }

    /// <summary>
    /// Freezing makes the body kinematic without gravity; ToggleMovement instead keeps it dynamic
    /// and only locks position.
    /// </summary>
    public void ToggleFreeze(bool state)
    {
        rb.useGravity = !state;
        rb.isKinematic = state;
    }

    public void ToggleMovement(bool state)
    {
        rb.useGravity = state;
        rb.isKinematic = false;
        // With state false the position is locked but rotation stays free.
        rb.constraints = state ? RigidbodyConstraints.None : RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionY | RigidbodyConstraints.FreezePositionZ;
    }

    public void GiveMass(float amount)
    {
        rb.mass = amount;
    }
}
