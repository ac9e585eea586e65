/*
 * Groups the GPU sounds. Flap, knob, power and button events are fired as one-shots at a given
 * transform or position. The public EngineEvent, FunEvent and HumEvent are only initialized here;
 * no method here plays them.
 */
using UnityEngine;

public class GPUAudio : MonoBehaviour
{
    [SerializeField]
    private FmodEvent closeFlapEvent, openFlapEvent;
    [SerializeField]
    private FmodEvent knobOffEvent, knobOnEvent;
    [SerializeField]
    private FmodEvent powerOnEvent, powerOffEvent;
    [SerializeField]
    private FmodEvent buttonClickEvent;

    [SerializeField]
    public FmodEvent EngineEvent, FunEvent, HumEvent;

    /// <summary>
    /// Only the three persistent events are initialized; the others are used only through
    /// PlayOneShoot.
    /// </summary>
    private void Awake()
    {
        EngineEvent.Initialize();
        FunEvent.Initialize();
        HumEvent.Initialize();
    }

    public void CloseFlapEvent(Transform t)
    {
        closeFlapEvent.PlayOneShoot(t.position);
    }

    public void OpenFlapEvent(Transform t)
    {
        openFlapEvent.PlayOneShoot(t.position);
    }

    public void KnobOffEvent(Transform t)
    {
        knobOffEvent.PlayOneShoot(t.position);
    }

    public void KnobOnEvent(Transform t)
    {
        knobOnEvent.PlayOneShoot(t.position);
    }

    public void PowerOnEvent(Transform t)
    {
        powerOnEvent.PlayOneShoot(t.position);
    }

    public void PowerOffEvent(Transform t)
    {
        powerOffEvent.PlayOneShoot(t.position);
    }

    /// <summary>
    /// Unlike the other one-shot methods, this takes a world position rather than a transform.
    /// </summary>
    public void PlayButtonClickEvent(Vector3 position)
    {
        buttonClickEvent.PlayOneShoot(position);
    }
}
