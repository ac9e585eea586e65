/*
 * On each collision that begins, sends position, speed and the other collider's tag to
 * InteractionAudio.Instance.SuitcaseHitServerRpc.
 */
using UnityEngine;

public class SuitcaseAudio : MonoBehaviour
{
    private Rigidbody rb;

    private void Awake()
    {
        rb = GetComponent<Rigidbody>();
    }

    private void OnCollisionEnter(Collision collision)
    {
        InteractionAudio.Instance.SuitcaseHitServerRpc(transform.position, rb.velocity.magnitude, collision.collider.gameObject.tag);
    }
}
