using System;
using FMOD.Studio;
using FMODUnity;
using UnityEngine;

/// <summary>The game's wrapper over one FMOD event: the event chosen in the inspector and the instance made from it.</summary>
[Serializable]
public class FmodEvent
{
    public enum Parameters
    {
        Active,
        EngineOff,
        Ignition,
        Inout,
        IsHandbrake,
        Movement,
        RPM,
        Reverse,
        RollingSpeed,
        SkidsSpeed,
        StartingSound,
        SurfaceID,
        Trailer,
        first
    }

    [SerializeField] private EventReference eventReference;

    private EventInstance eventInstance;
    private Transform attachedTransform;
    private Vector3 position;

    public EventReference EventReference => eventReference;
    public Transform AttachedTransform => attachedTransform;
    /// <summary>Where the event sounds: on the transform it follows, else at the position last set.</summary>
    public Vector3 Position => attachedTransform != null ? attachedTransform.position : position;

    public bool IsNull()
    {
        return eventReference.IsNull;
    }

    /// <summary>Makes the event's instance (once); the event is not played yet.</summary>
    public void Initialize()
    {
        if (IsNull() || eventInstance.isValid())
            return;
        eventInstance = RuntimeManager.CreateInstance(eventReference);
    }

    public void AttachToTransfrom(Transform transform)
    {
        attachedTransform = transform;
    }

    public void Set3DAttributes(Vector3 position)
    {
        attachedTransform = null;
        this.position = position;
    }

    public void Set3DAttributes(Transform transform)
    {
        AttachToTransfrom(transform);
    }

    public void Play()
    {
        Initialize();
        eventInstance.start();
    }

    public void Play(Transform transform)
    {
        AttachToTransfrom(transform);
        Play();
    }

    public void Stop(STOP_MODE stopMode = STOP_MODE.ALLOWFADEOUT)
    {
        eventInstance.stop(stopMode);
    }

    public bool IsPlaying()
    {
        eventInstance.getPlaybackState(out PLAYBACK_STATE state);
        return state == PLAYBACK_STATE.PLAYING || state == PLAYBACK_STATE.STARTING || state == PLAYBACK_STATE.SUSTAINING;
    }

    public void SetParameter(string parameter, float value)
    {
        Initialize();
        eventInstance.setParameterByName(parameter, value);
    }

    public void PlayOneShoot(Vector3 position)
    {
        if (!IsNull())
            RuntimeManager.PlayOneShot(eventReference, position);
    }

    /// <summary>Plays the event once more at the position with the given parameters, apart from the held instance; false when no event is set.</summary>
    public bool PlayOneShotWithParameters(Vector3 position, params (string name, float value)[] parameters)
    {
        if (IsNull())
            return false;
        EventInstance oneShot = RuntimeManager.CreateInstance(eventReference);
        oneShot.set3DAttributes(RuntimeUtils.To3DAttributes(position));
        foreach ((string name, float value) in parameters)
            oneShot.setParameterByName(name, value);
        oneShot.start();
        oneShot.release();
        return true;
    }

    /// <summary>The event's length in seconds.</summary>
    public float GetLength()
    {
        RuntimeManager.GetEventDescription(eventReference).getLength(out int milliseconds);
        return milliseconds / 1000f;
    }
}
