/*
 * Wraps one FmodEvent for a GameObject. With initializeOnAwake set, the event is initialized once
 * in Awake. Otherwise each Play initializes it and attaches it to this transform first. Play then
 * either fires a one-shot at the current position or starts the event itself.
 */
using UnityEngine;

public class AudioInstance : MonoBehaviour
{
    [SerializeField]
    private FmodEvent audioEvent;
    [SerializeField]
    private bool playOneShot;
    [SerializeField]
    private bool initializeOnAwake = true;

    public void Play()
    {
        if (!initializeOnAwake)
        {
            audioEvent.Initialize();
            audioEvent.AttachToTransfrom(transform);
        }

        if (playOneShot)
        {
            // Returning here keeps the persistent event from also being started.
            audioEvent.PlayOneShoot(transform.position);
            return;
        }

        audioEvent.Play();
    }

    public void Stop()
    {
        audioEvent.Stop();
    }

    public void SetParameter(string parameterName, float value)
    {
        audioEvent.SetParameter(parameterName, value);
    }

    public bool IsNull()
    {
        return audioEvent.IsNull();
    }

    private void Awake()
    {
        if (!initializeOnAwake)
        {
            return;
        }
        // Logs the object name so a missing inspector reference can be found.
        if (audioEvent == null)
        {
            Debug.LogError("not initialized event " + gameObject.name);
            return;
        }
        audioEvent.Initialize();
    }
}
