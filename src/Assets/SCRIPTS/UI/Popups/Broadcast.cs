using UnityEngine;

namespace JalroRen.UI
{
    /// <summary>A captions popup: the voice-over's text, shown with its animation.</summary>
    public class Broadcast : Popup
    {
        public AnimationClip Animation { get; private set; }

        public void Initialize(PopupData data, AnimationClip animation)
        {
            Initialize(data, (DataOverrides)null);
            Animation = animation;
        }
    }
}
