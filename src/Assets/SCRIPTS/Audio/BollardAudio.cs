/*
 * Reports each collision to InteractionAudio's BollardHitServerRpc with this object's position,
 * its Rigidbody's squared speed and the other collider's tag. Reports are skipped while no
 * InteractionAudio instance exists. A Rigidbody must be on the same object.
 */
using UnityEngine;

public class BollardAudio : MonoBehaviour
{
    Rigidbody rb;

    private void Awake()
    {
        rb = GetComponent<Rigidbody>();
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (InteractionAudio.Instance == null)
        {
            return;
        }
        InteractionAudio.Instance.BollardHitServerRpc(transform.position, rb.velocity.sqrMagnitude, collision.collider.transform.tag);
    }
}
