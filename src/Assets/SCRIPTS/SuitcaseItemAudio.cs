/*
 * On collision, sends position, squared speed and the other collider's tag to InteractionAudio,
 * skipping the call when no instance exists.
 */
using UnityEngine;

public class SuitcaseItemAudio : MonoBehaviour
{
    [SerializeField] private Rigidbody rb;

    private void OnCollisionEnter(Collision collision)
    {
        if (InteractionAudio.Instance)
        {
            InteractionAudio.Instance.SuitcaseItemHitServerRpc(transform.position, rb.velocity.sqrMagnitude, collision.collider.transform.tag);
        }
    }
}
