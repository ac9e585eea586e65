/*
 * Holds one spline control point: position, direction, up vector, 2D scale and roll. Each setter
 * raises Changed only when the new value differs from the stored one. When a Transform is
 * assigned, Position reads the transform's live localPosition, and the stored field becomes a
 * fallback that TransferPositionFromFollowPoint can refresh.
 */
using System;
using UnityEngine;

[Serializable]
public class SplineNode
{
    [SerializeField] private Transform transform;
    [SerializeField] private Vector3 position;
    [SerializeField] private Vector3 direction;
    [SerializeField] private Vector3 up = Vector3.up;
    [SerializeField] private Vector2 scale = Vector2.one;
    [SerializeField] private float roll;

    public Transform Transform
    {
        set
        {
            transform = value;
            TransferPositionFromFollowPoint();
        }
        get { return transform; }
    }

    /// <summary>
    /// Position of a clone that is in scene, not the 3D models themselves.
    /// </summary>
    public Vector3 Position
    {
        get
        {
            // While a transform is set, the stored position is ignored by this getter, so writes
            // to Position do not affect what it returns.
            if (transform != null)
                return transform.localPosition; //use local position so that we can directly add cables to chains without having to manually move the cables
            
            return position;
        }
        set
        {
            // Exact equality test, so writing the same vector again raises no Changed event.
            if (position.Equals(value))
                return;

            position.x = value.x;
            position.y = value.y;
            position.z = value.z;
            Changed?.Invoke(this, EventArgs.Empty);
        }
    } 
    
    /// <summary>
    /// Copies the transform's localPosition into the stored field through the setter, raising
    /// Changed if it differs.
    /// </summary>
    public void TransferPositionFromFollowPoint()
    {
        if(transform != null)
            Position = transform.localPosition;
    }
    public Vector3 Direction
    {
        get { return direction; }
        set
        {
            if (direction.Equals(value))
                return;

            direction.x = value.x;
            direction.y = value.y;
            direction.z = value.z;
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }
    public Vector3 Up
    {
        get { return up; }
        set
        {
            if (up.Equals(value))
                return;

            up.x = value.x;
            up.y = value.y;
            up.z = value.z;
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }
    public Vector2 Scale
    {
        get { return scale; }
        set
        {
            if (scale.Equals(value))
                return;

            scale.x = value.x;
            scale.y = value.y;
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }
    public float Roll
    {
        get { return roll; }
        set
        {
            if (roll == value)
                return;
            roll = value;
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }
    
    /// <summary>
    /// Subscribers can only attach after construction, so the setter calls made in the constructors
    /// notify no one.
    /// </summary>
    [HideInInspector] public event EventHandler Changed;

    public SplineNode(Vector3 position, Vector3 direction)
    {
        Position = position;
        Direction = direction;
    }
    
    /// <summary>
    /// Constructor to initialize from a Transform
    /// </summary>
    public SplineNode(Transform transform)
    {
        // The Transform setter first stores localPosition. The next line overwrites the stored
        // field with the world position, which Position does not return while the transform is
        // non-null.
        Transform = transform;
        Position = transform.position;
        Direction = transform.forward;
    }
}
