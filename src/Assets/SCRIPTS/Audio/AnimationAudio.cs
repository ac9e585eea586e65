/*
 * Plays the FMOD event at index as a one-shot at this object's position; index must lie within
 * events.
 */
using FMODUnity;
using UnityEngine;

public class AnimationAudio : MonoBehaviour
{
    public int index;
    [EventRef]
    public string[] events;

    public void Play()
    {
        RuntimeManager.PlayOneShot(events[index], transform.position);
    }
}
