/*
 * Plays a broadcast popup's captions animation with the clip given at initialisation, each time
 * the popup opens.
 */
using UnityEngine;

namespace JalroRen.UI
{
    /// <summary>A radio broadcast shown as captions, played with its animation.</summary>
    public class Broadcast : Popup
    {
        [SerializeField] private Animation captionsAnimation;

        public void Initialize(PopupData data, AnimationClip animationClip)
        {
            // With no overrides, the title comes from the data's own title tag.
            base.Initialize(data, null);
            if (captionsAnimation != null && animationClip != null)
                captionsAnimation.clip = animationClip;
        }

        public override void Open()
        {
            base.Open();
            // Without an Animation component or a clip, the captions stay still.
            if (captionsAnimation != null && captionsAnimation.clip != null)
                captionsAnimation.Play();
        }
    }
}
