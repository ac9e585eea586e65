/*
 * Plays attach and detach one-shots at the position of the transform passed in, not at this
 * object's own position.
 */
using UnityEngine;

public class BisonAudio : MonoBehaviour
{
    [SerializeField]
    private FmodEvent attachEvent, detachEvent;

    public void AttachEvent(Transform t)
    {
        attachEvent.PlayOneShoot(t.position);
    }

    public void DetachEvent(Transform t)
    {
        detachEvent.PlayOneShoot(t.position);
    }
}
