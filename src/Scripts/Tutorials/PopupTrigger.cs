/*
 * Starts the DynamicPopup on the same object when a collider on a selected layer, and optionally
 * with a given tag, enters or stays in this trigger. The trigger arms itself in OnEnable unless
 * the popup is queued; in that case the popup's SetListeners arms it. Each check calls
 * BeginWithConditions, and a successful one-time trigger removes its BoxCollider.
 */
using Cinemachine;
using UnityEngine;

namespace JalroRen.Tutorials
{
    public class PopupTrigger : MonoBehaviour
    {
        /// <summary>
        /// The default mask selects layer 20 only.
        /// </summary>
        [SerializeField] private LayerMask layerMask = 1 << 20;
        [SerializeField] private bool isOneTimer = true;
        [SerializeField] [Header("Optional: ")] [TagField] private string tagToCheck = "Untagged";

        private DynamicPopup dp;
        private bool isActive;

        private void OnEnable()
        {
            dp = GetComponent<DynamicPopup>();

            if (!dp.IsQueued) Initialize();
        }

        public void Initialize() => isActive = true;

        private void OnTriggerEnter(Collider other)
        {
            // Enter disarms after a successful start. Stay keeps retrying while armed, so a player
            // already inside starts the popup once the conditions hold.
            if (isActive && Check(other)) isActive = false;
        }
        private void OnTriggerStay(Collider other)
        {
            if (isActive) Check(other);
        }

        private bool Check(Collider other) {
            // For example, an object on layer 20 gives 1 << 20, which overlaps the default mask.
            if ((layerMask.value & (1 << other.gameObject.layer)) > 0)
                {
                    // The tag filter applies only when a tag other than "Untagged" is set.
                    if (tagToCheck != "Untagged" && !string.IsNullOrEmpty(tagToCheck) && !other.CompareTag(tagToCheck)) return false;
                    if (!dp.CanUseTriggers) return false;
                    if (dp.BeginWithConditions())
                    {
                        if (isOneTimer) Destroy(GetComponent<BoxCollider>());
                        return true;
                    }
                }
                return false;
        }
    }
}
