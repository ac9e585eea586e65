/*
 * Component holding a Vector3 rotation set in the inspector, read-only elsewhere.
 */
using UnityEngine;

public class DefaultRotation : MonoBehaviour
{
    [field: SerializeField] public Vector3 Rotation { get; private set; }
}
