/*
 * Sounds for a jetway. Awake initializes the persistent events. Entering starts ambience attached
 * to this transform, and exiting stops it. A movement sound starts with Play and Inout set to 1,
 * and ends by setting Inout to 0 instead of calling Stop. Move direction, left-right and siren
 * keep playing flags, so repeated calls with the same state do nothing; rotate, wheels and up-down
 * call Play on every true call.
 */
using UnityEngine;

public class JetwayAudio : MonoBehaviour
{
    [SerializeField]
    private FmodEvent EnterEvent, ExitEvent, JoystickMoveEvent, RotateEvent, WheelsMovementEvent;
    [SerializeField]
    private FmodEvent MoveDirectionEvent, LeftRightEvent, UpDownEvent, SirenEvent, AmbienceEvent;
    [SerializeField]
    private FmodEvent ConnectEvent, DisconnectEvent;

    /// <summary>
    /// Each flag is true between a started call and the next stop call for its event, and guards
    /// against starting or ending the event twice.
    /// </summary>
    private bool isPlayingMoveDirectionEvent, isPlayingLeftRightEvent, isPlayingSirenEvent;

    /// <summary>
    /// EnterEvent, ExitEvent and JoystickMoveEvent are not initialized because they are only played
    /// through PlayOneShoot.
    /// </summary>
    private void Awake()
    {
        RotateEvent.Initialize();
        MoveDirectionEvent.Initialize();
        WheelsMovementEvent.Initialize();
        LeftRightEvent.Initialize();
        UpDownEvent.Initialize();
        SirenEvent.Initialize();
        AmbienceEvent.Initialize();
        ConnectEvent.Initialize();
        DisconnectEvent.Initialize();
    }

    #region General moving
    public void PlayEnterEvent()
    {
        // The ambience is attached to this transform before Play, so it follows the jetway.
        AmbienceEvent.AttachToTransfrom(transform);
        AmbienceEvent.Play();

        EnterEvent.PlayOneShoot(transform.position);
    }

    public void PlayExitEvent()
    {
        // Stops only the ambience; a movement sound whose Inout is still 1 is not touched.
        AmbienceEvent.Stop();

        ExitEvent.PlayOneShoot(transform.position);
    }

    public void PlayJoystickMoveEvent()
    {
        JoystickMoveEvent.PlayOneShoot(transform.position);
    }

    public void PlayRotateEvent(bool shouldPlay)
    {
        if (shouldPlay)
        {
            // No flag guards this branch, so every true call calls Play again and sets Inout back
            // to 1.
            RotateEvent.Play();
            RotateEvent.AttachToTransfrom(transform);
            RotateEvent.SetParameter(FmodEvent.Parameters.Inout.ToString(), 1f);
            return;
        }

        // Ending only sets Inout to 0; Stop is never called for this event.
        RotateEvent.SetParameter(FmodEvent.Parameters.Inout.ToString(), 0f);
    }

    public void PlayWheelsMovementEvent(bool shouldPlay)
    {
        if (shouldPlay)
        {
            WheelsMovementEvent.Play();
            WheelsMovementEvent.AttachToTransfrom(transform);
            WheelsMovementEvent.SetParameter(FmodEvent.Parameters.Inout.ToString(), 1f);
            return;
        }
        WheelsMovementEvent.SetParameter(FmodEvent.Parameters.Inout.ToString(), 0f);
    }

    public void PlayMoveDirectionEvent(bool shouldPlay)
    {
        if (shouldPlay)
        {
            // When called with true again and again, only the first call starts the event.
            if (isPlayingMoveDirectionEvent)
            {
                return;
            }
            MoveDirectionEvent.Play();
            MoveDirectionEvent.AttachToTransfrom(transform);
            MoveDirectionEvent.SetParameter(FmodEvent.Parameters.Inout.ToString(), 1f);
            isPlayingMoveDirectionEvent = true;
            return;
        }

        // A false call without a start before it is ignored, so Inout is reset once for each
        // start.
        if (!isPlayingMoveDirectionEvent)
        {
            return;
        }

        MoveDirectionEvent.SetParameter(FmodEvent.Parameters.Inout.ToString(), 0f);
        isPlayingMoveDirectionEvent = false;
    }

    public void PlayLeftRightEvent(bool shouldPlay)
    {
        if (shouldPlay)
        {
            if (isPlayingLeftRightEvent)
            {
                return;
            }
            LeftRightEvent.Play();
            LeftRightEvent.AttachToTransfrom(transform);
            LeftRightEvent.SetParameter(FmodEvent.Parameters.Inout.ToString(), 1f);
            isPlayingLeftRightEvent = true;
            return;
        }

        if (!isPlayingLeftRightEvent)
        {
            return;
        }

        LeftRightEvent.SetParameter(FmodEvent.Parameters.Inout.ToString(), 0f);
        isPlayingLeftRightEvent = false;
    }

    public void PlayUpDownEvent(bool shouldPlay)
    {
        if (shouldPlay)
        {
            UpDownEvent.Play();
            UpDownEvent.AttachToTransfrom(transform);
            UpDownEvent.SetParameter(FmodEvent.Parameters.Inout.ToString(), 1f);
            return;
        }

        UpDownEvent.SetParameter(FmodEvent.Parameters.Inout.ToString(), 0f);
    }

    public void PlayWarningSignalEvent(bool shouldPlay)
    {
        if (shouldPlay)
        {
            if (isPlayingSirenEvent)
            {
                return;
            }
            // The siren is attached and given Inout 1 before Play, while the other movement events
            // call Play first.
            SirenEvent.AttachToTransfrom(transform);
            SirenEvent.SetParameter(FmodEvent.Parameters.Inout.ToString(), 1f);
            SirenEvent.Play();
            isPlayingSirenEvent = true;
            return;
        }

        if (!isPlayingSirenEvent)
        {
            return;
        }

        SirenEvent.SetParameter(FmodEvent.Parameters.Inout.ToString(), 0f);
        isPlayingSirenEvent = false;
    }
    #endregion

    /// <summary>
    /// Connection sounds use the caller's position rather than this transform's.
    /// </summary>
    public void PlayConnectionEvent(Vector3 position)
    {
        ConnectEvent.PlayOneShoot(position);
    }

    public void PlayDisconnectionEvent(Vector3 position)
    {
        DisconnectEvent.PlayOneShoot(position);
    }
}
