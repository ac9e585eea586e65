/*
 * Shows an interaction prompt and binds the player's interaction inputs to starting one or two
 * Interaction components. TryShowPopup checks flags and conditions, records its interaction in the
 * static popupedInteraction, and subscribes the start handlers once. HidePopup unsubscribes them.
 * Because the static field is shared by every trigger, a trigger with a popup text key can start
 * its interaction only while it is the most recently prompted one.
 */
using JalroRen.Conditions;
using UnityEngine;
using JalroRen.UI;
using JalroRen.Player;

namespace JalroRen.Interactions
{
    public class InteractionTrigger : MonoBehaviour
    {
        [SerializeField]
        private string popupTextKey;
        [SerializeField]
        private Condition[] conditionsToShowPopup;
        [SerializeField]
        private Interaction interaction;
        [SerializeField]
        private Interaction secondInteraction;

        public Interaction GetInteraction() { return interaction; }

        static Interaction popupedInteraction;
        /// <summary>
        /// Prevents double subscription when TryShowPopup is called repeatedly. ShowPopup is still
        /// called again on each pass.
        /// </summary>
        bool displayingPopup;

        public void TryShowPopup()
        {
            // Exclusive interactions bypass the InteractionsInactive flag.
            bool interactionsInactiveFlag = FlagsManager.GetFlag(FlagName.InteractionsInactive) && !interaction.GetCanUseInteractionExclusive();

            if (!CheckConditionsToShowPopup()
                || FlagsManager.GetFlag(FlagName.PlayerIsCarringObject)
                || FlagsManager.GetFlag(FlagName.PlayerInMarhallModeEnterZone)
                || !enabled
                || interactionsInactiveFlag)
            {
                HidePopup();
                return;
            }
            popupedInteraction = interaction;
            InteractionPopupsManager.Instance.ShowPopup(popupTextKey, this);

            if (displayingPopup)
                return;
            displayingPopup = true;
            if (interaction.Hold)
                PlayerManager.GetInstance().StartListenForInteractionHoldDownAction(TryStartInteraction);
            else
                PlayerManager.GetInstance().StartListenForInteractionAction(TryStartInteraction);

            if (secondInteraction != null)
            {
                if (secondInteraction.Hold)
                    PlayerManager.GetInstance().StartListenForInteractionHoldDownAction(TryStartSecondInteraction);
                else
                    PlayerManager.GetInstance().StartListenForSecondInteractionAction(TryStartSecondInteraction);
            }
        }
        public void HidePopup()
        {
            if (displayingPopup)
            {
                displayingPopup = false;
                InteractionPopupsManager.Instance.HidePopup(this);
                PlayerManager.GetInstance().StopListenForInteractionAction(TryStartInteraction);
                // Removes all four possible handlers, whichever ones were actually added.
                PlayerManager.GetInstance().StopListenForInteractionHoldDownAction(TryStartInteraction);
                PlayerManager.GetInstance().StopListenForSecondInteractionAction(TryStartSecondInteraction);
                PlayerManager.GetInstance().StopListenForInteractionHoldDownAction(TryStartSecondInteraction);
            }
        }
        protected bool CheckConditionsToShowPopup()
        {
            foreach (var c in conditionsToShowPopup)
            {
                // Disabled conditions are skipped, and an empty array passes.
                if(c.enabled)
                if (!c.Check())
                    return false;
            }
            return true;
        }

        public void TryStartInteraction()
        {
            // With an empty popup text key, as a click-only trigger may have, the popup check is
            // skipped.
            if (!string.IsNullOrEmpty(popupTextKey))
                if (popupedInteraction != interaction)
                    return;

            if (!interaction.CheckStartInteractionConditions())
                return;
            HidePopup();
            interaction.StartInteraction();
        }
        public void TryStartSecondInteraction()
        {
            // The second interaction is also gated on the first interaction being the prompted
            // one.
            if (!string.IsNullOrEmpty(popupTextKey))
                if (popupedInteraction != interaction)
                    return;

            if (!secondInteraction.CheckStartInteractionConditions())
                return;
            HidePopup();
            secondInteraction.StartInteraction();
        }

        /// <summary>
        /// Clears the shared field only when it still points at this trigger's interaction, leaving
        /// another trigger's prompt intact.
        /// </summary>
        private void OnDisable()
        {
            if (popupedInteraction == interaction)
                popupedInteraction = null;
        }

    }
}
