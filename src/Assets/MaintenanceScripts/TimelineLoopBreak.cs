/*
 * Lets timeline signals end a loop: Break arms a flag, and ResolveBreak fires onBreak and clears
 * the flag. SetPlayerAnim forwards the flag to the player manager.
 */
using JalroRen.Player;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Playables;

public class TimelineLoopBreak : MonoBehaviour
{
    public PlayableDirector director;
    [SerializeField]
    bool doOnce;
    [SerializeField]
    UnityEvent onBreak;
    bool value;

    public void Break()
    {
        value = true;
    }

    public void ResolveBreak()
    {
        // With doOnce set, every call fires onBreak, whether or not Break was called.
        if (value || doOnce)
        {
            value = false;
            onBreak.Invoke();
        }
    }

    public void SetPlayerAnim(bool anim)
    {
        PlayerManager.GetInstance().SetDuringAnim(anim);
    }
}
