/*
 * Plays interface sounds and spoken dialogue through FMOD. Awake publishes this component as the
 * static Instance that the caller scripts use, and each one-shot method fires a fixed
 * EventReference. Only one dialogue instance is kept: PlayDialogue replaces any current one and
 * schedules StopDialogue after the event's rounded-up length.
 */
using System.Collections;
using FMODUnity;
using UnityEngine;

public class UIAudio : MonoBehaviour
{
    public EventReference buttonHighlightRef;
    public EventReference buttonApplyRef;
    public EventReference buttonBackRef;
    public EventReference buttonClickRef;

    public EventReference tabletClickRef;
    public EventReference tabletHighlightRef;

    public EventReference tabletOpenRef;
    public EventReference tabletCloseRef;

    public EventReference maintaskCompleteRef;
    public EventReference subtaskCompleteRef;
    public EventReference taskFailedRef;

    public EventReference popupOpenRef;
    
    public static UIAudio Instance;
    
    private FMOD.Studio.EventInstance dialoguesAudioInstance;
    
    private Coroutine dialogueCoroutine;
    private LTDescr masterFadeTween;

    private void Awake()
    {
        Instance = this;
    }

    #region One-shot
    public void Highlight()
    {
        RuntimeManager.PlayOneShot(buttonHighlightRef);
    }

    public void Apply()
    {
        RuntimeManager.PlayOneShot(buttonApplyRef);
    }

    public void Back()
    {
        RuntimeManager.PlayOneShot(buttonBackRef);
    }

    public void Click()
    {
        RuntimeManager.PlayOneShot(buttonClickRef);
    }

    public void TabletClick()
    {
        RuntimeManager.PlayOneShot(tabletClickRef);
    }

    public void TabletHighlight()
    {
        RuntimeManager.PlayOneShot(tabletHighlightRef);
    }

    public void TabletOpen()
    {
        RuntimeManager.PlayOneShot(tabletOpenRef);
    }

    public void TabletClose()
    {
        RuntimeManager.PlayOneShot(tabletCloseRef);
    }
    
    public void CompleteMainTask()
    {
        RuntimeManager.PlayOneShot(maintaskCompleteRef);
    }

    public void CompleteSubTask()
    {
        RuntimeManager.PlayOneShot(subtaskCompleteRef);
    }

    public void TaskFailed()
    {
        RuntimeManager.PlayOneShot(taskFailedRef);
    }

    public void PopupOpen()
    {
        RuntimeManager.PlayOneShot(popupOpenRef);
    }

    #endregion

    /// <summary>
    /// Stops the pending timer and the previous instance before creating the new one, so an earlier
    /// dialogue's timer cannot cut this one short. The returned handle is the one stored here,
    /// which StopDialogue later stops and releases.
    /// </summary>
    public FMOD.Studio.EventInstance PlayDialogue(EventReference dialogueRef, float volumeMultiplier = 1, float ambientVolumeMultiplier = 0.25f)
    {
        if (dialogueCoroutine != null)
        {
            StopCoroutine(dialogueCoroutine);
        }

        dialoguesAudioInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
        dialoguesAudioInstance.release();
        
        dialoguesAudioInstance = RuntimeManager.CreateInstance(dialogueRef);
        dialoguesAudioInstance.start();
        dialogueCoroutine = StartCoroutine(DialogueCoroutine(dialogueRef));
        return dialoguesAudioInstance;
    }

    private IEnumerator DialogueCoroutine(EventReference dialogueRef)
    {
        yield return new WaitForSeconds(GetEventLength(dialogueRef));
        StopDialogue();
    }

    /// <summary>
    /// Integer-divides the milliseconds by 1000 and adds 1. So 2500 ms gives 3 s, an exact 3000 ms
    /// gives 4 s, and a null reference gives 1 s.
    /// </summary>
    public static int GetEventLength(EventReference reference)
    {
        if (reference.IsNull)
        {
            return 1;
        }

        RuntimeManager.GetEventDescription(reference).getLength(out int lengthInMs);
        int lengthInSeconds = lengthInMs / 1000 + 1;
        return lengthInSeconds;
    }

    public void StopDialogue()
    {
        dialoguesAudioInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
        dialoguesAudioInstance.release();
        // StopAllCoroutines ends every coroutine on this component, the dialogue timer among them.
        StopAllCoroutines();
    }

    #region Fade Master Volume
    /// <summary>
    /// Tweens the root bus volume from its current value to the target over time seconds. Each
    /// tweened value is written to the bus, and the tween is kept in masterFadeTween.
    /// </summary>
    private void FadeMasterVolume(float to, float time)
    {
        FMOD.Studio.Bus masterBus = RuntimeManager.GetBus("bus:/");
        masterBus.getVolume(out float currentMasterVolumeValue);
        masterFadeTween = LeanTween.value(currentMasterVolumeValue, to, time).setOnUpdate((float val) => { masterBus.setVolume(val); });
    }

    private void SetMasterVolume(float value)
    {
        SetBusVolume(RuntimeManager.GetBus("bus:/"), value);
    }

    private void SetBusVolume(FMOD.Studio.Bus bus, float value)
    {
        bus.setVolume(value);
    }
    #endregion
}
