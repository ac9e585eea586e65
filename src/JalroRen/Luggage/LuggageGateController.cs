/*
 * Plays the luggage gate's open and close sounds at the position of a configured transform. It
 * does this by handling the OpenEvent and CloseEvent of the AnimationOnEnter component on the same
 * object. That component is fetched in Awake, its events are subscribed in Start and unsubscribed
 * in OnDestroy, so sounds play only while this object exists.
 */
using UnityEngine;

namespace JalroRen.Luggage
{
    public class LuggageGateController : MonoBehaviour
    {
        [SerializeField] private Transform audioSource;
        private AnimationOnEnter animationOnEnter;

        private void Awake()
        {
            animationOnEnter = GetComponent<AnimationOnEnter>();
        }

        /// <summary>
        /// Subscription happens in Start, so the reference fetched in Awake is already set.
        /// </summary>
        private void Start()
        {
            animationOnEnter.OpenEvent += HandleOpenEvent;
            animationOnEnter.CloseEvent += HandleCloseEvent;
        }

        private void OnDestroy()
        {
            animationOnEnter.OpenEvent -= HandleOpenEvent;
            animationOnEnter.CloseEvent -= HandleCloseEvent;
        }

        private void HandleOpenEvent()
        {
            AudioManager.GetInstance().PlayOneShoot(Enums.Audio.LuggageGateOpen, audioSource.position);
        }

        private void HandleCloseEvent()
        {
            AudioManager.GetInstance().PlayOneShoot(Enums.Audio.LuggageGateClose, audioSource.position);
        }
    }
}
