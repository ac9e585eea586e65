/*
 * Relays animation events to every IAnimationReceiver component on a holder object. Start collects
 * them once. OnAnimationEventPlay maps an index through the inspector array to an enum value and
 * passes it to each receiver in component order. With no holder set, Start logs a message and the
 * list stays empty, so calls do nothing.
 */
using System.Collections.Generic;
using UnityEngine;

public class AnimationSender : MonoBehaviour
{
    [SerializeField]
    private GameObject animationHolder;
    [SerializeField]
    private Enums.AnimationEvent[] animationEventName;

    private List<IAnimationReceiver> animationReceiver;

    private void Start()
    {
        animationReceiver = new();
        if (animationHolder != null)
        {
            IAnimationReceiver[] receivers = animationHolder.GetComponents<IAnimationReceiver>();
            for (int i = 0; i < receivers.Length; i++)
            {
                animationReceiver.Add(receivers[i]);
            }
        }
        else
        {
            Debug.Log("AnimationSender error on object " + gameObject.name);
        }
    }

    /// <summary>
    /// animationIndex must lie within animationEventName; index 2 sends animationEventName[2] to
    /// every receiver.
    /// </summary>
    public void OnAnimationEventPlay(int animationIndex)
    {
        foreach (IAnimationReceiver an in animationReceiver)
        {
            an.ReceiveAnimationEvent(animationEventName[animationIndex]);
        }
    }
}
