/*
 * Wraps Unity box queries that use this transform's position and rotation. The size field holds
 * full extents and is halved into the half-extents that Physics expects, and both checks include
 * trigger colliders. One overload sweeps the box along a direction, the other checks whether any
 * collider already inside the box has a given tag, and Draw shows the sweep for debugging.
 */
using UnityEngine;

public class BoxCast : MonoBehaviour
{
    public Vector3 size;

    public bool Check(Vector3 direction, float distance, int collisionLayer)
    {
        return Physics.BoxCast(transform.position, size / 2, direction , transform.rotation, distance, collisionLayer, QueryTriggerInteraction.Collide);
    }

    public bool Check(Vector3 direction, int collisionLayer, string tag)
    {
        var collidersInBox = Physics.OverlapBox(transform.position, size / 2, transform.rotation, collisionLayer, QueryTriggerInteraction.Collide);

        if (collidersInBox != null)
        {
            foreach (var collider in collidersInBox)
            {
                if (collider.CompareTag(tag))
                {
                    return true;
                }
            }
        }
        return false;
    }

    public void Draw(Vector3 direction, float distance, Color color)
    {
        DrawDebug.DrawBoxCastBox(transform.position, size / 2, transform.rotation, direction, distance, color);
    }
}
