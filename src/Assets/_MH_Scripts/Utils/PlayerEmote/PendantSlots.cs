/*
 * Exposes the capsule transforms that PendantReceiver copies local poses from.
 */
using UnityEngine;

public class PendantGiver : MonoBehaviour
{
    [field: SerializeField] public Transform[] Capsules { get; private set; }
}
