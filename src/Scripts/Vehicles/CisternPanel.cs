using UnityEngine;

namespace JalroRen.Vehicles
{
    public class CisternPanel : MonoBehaviour, IBoolable
    {
        [SerializeField] private GameObject openInteractionTrigger;
        [SerializeField] private GameObject closeInteractionTrigger;

        /// <summary>
        /// Changes only when a rotation tween finishes, so during the one-second swing it still
        /// holds the previous state.
        /// </summary>
        private bool isOpen;
        
        public void Open()
        {
            // Swings the panel to -90 degrees on Z over one second, and enables the close trigger
            // only once it arrives.
            LeanTween.rotateZ(gameObject, -90f, 1).setOnComplete(() =>
            {
                closeInteractionTrigger.SetActive(true);
                isOpen = true;
            });
        }
        
        public void Close()
        {
            // Returns to 0 degrees on Z over one second, and re-enables the open trigger only on
            // completion.
            LeanTween.rotateZ(gameObject, 0f, 1).setOnComplete(() =>
            {
                openInteractionTrigger.SetActive(true);
                isOpen = false;
            });
        }

        public bool Value() => isOpen;
    }
}
