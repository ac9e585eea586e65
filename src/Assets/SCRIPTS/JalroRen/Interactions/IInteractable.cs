using System;

namespace JalroRen.UI
{
    /// <summary>Something the player interacts with: others listen to its use and can make it usable only for them.</summary>
    public interface IInteractable
    {
        void ListenToInteraction(Action call);

        void RemoveInteractionListener(Action call);

        void SetCanUseInteractionExclusiveOn();

        void SetCanUseInteractionExclusiveOff();
    }
}
