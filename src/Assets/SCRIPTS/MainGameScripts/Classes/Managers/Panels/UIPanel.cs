/*
 * Shows and hides a panel only through its CanvasGroup's alpha, interactable and blocksRaycasts
 * flags, so the GameObject itself stays active. Opening registers the panel with UIPanelsManager
 * under every ComponentTag on the same object and pushes its close button onto the manager's
 * Escape list. Closing undoes both registrations. Open, Toggle and IsOpen read the CanvasGroup and
 * tags cached in Awake.
 */
using JalroRen.ComponentTags;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace JalroRen.UI
{
    [RequireComponent(typeof(CanvasGroup))]
    /// <summary>
    /// General component for panel UI's
    /// </summary>
    public class UIPanel : MonoBehaviour
    {
        [SerializeField]
        private Button closeBtn;
        [SerializeField]
        private TextMeshProUGUI[] texts;
        [SerializeField]
        private GameObject selectOnOpen;

        public event System.Action OnOpen;

        // Used for pausing and unpausing the game
        private CanvasGroup canvasGroup;

        // Used for list of this panel tags
        public ComponentTag[] Tags
        {
            get;
            private set;
        }

        public bool IsOpen
        {
            get
            {
                // The comparison is exact, so only an alpha of exactly 1 counts as open. A fading
                // value such as 0.5 reads as closed.
                return canvasGroup.alpha == 1f;
            }
        }

        public Button GetCloseButton()
        {
            return closeBtn;
        }

        public void SetSelectOnOpen(GameObject gameObject)
        {
            selectOnOpen = gameObject;
        }

        private void Awake()
        {
            canvasGroup = GetComponent<CanvasGroup>();
            Tags = GetComponents<ComponentTag>();
        }

        /// <summary>
        /// Opens this panel
        /// </summary>
        public void Open()
        {
            // Selection is applied on every call, even when the panel is already open.
            if (selectOnOpen != null)
            {
                EventSystem.current.SetSelectedGameObject(selectOnOpen);
            }

            // This is read before alpha changes, so reopening an open panel does not add it to the
            // tag lists a second time.
            bool wasOpen = IsOpen;
            canvasGroup.alpha = 1;
            canvasGroup.interactable = true;
            canvasGroup.blocksRaycasts = true;
            if (!wasOpen)
            {
                UIPanelsManager.RegisterPanelByTag(this);
            }

            if (closeBtn != null)
            {
                UIPanelsManager.RegisterCloseBtn(closeBtn);
            }

            OnOpen?.Invoke();
        }

        /// <summary>
        /// Closes the panel
        /// </summary>
        public void Close()
        {
            if (canvasGroup != null)
            {
                canvasGroup.alpha = 0;
                canvasGroup.interactable = false;
                canvasGroup.blocksRaycasts = false;
            }
            // This runs even if the panel was not open. The manager still fires its change handler
            // for each tag.
            UIPanelsManager.UnregisterPanelByTag(this);

            if (closeBtn != null)
            {
                UIPanelsManager.UnregisterCloseBtn(closeBtn);
            }
        }

        /// <summary>
        /// Toggles the panel open/closed
        /// </summary>
        public void Toggle(bool state)
        {
            if (state)
            {
                Open();
            }
            else
            {
                Close();
            }
        }

        /// <summary>
        /// Toggles the panel open/closed
        /// </summary>
        public void Toggle()
        {
            // Unlike IsOpen, this compares against 0, so an in-between alpha counts as open and
            // the panel closes.
            if (canvasGroup.alpha == 0)
            {
                Open();
            }
            else
            {
                Close();
            }
        }

        public void SetText(string value, int index = 0)
        {
            // index must lie within texts. The default of 0 writes the first text.
            texts[index].text = value;
        }
    }
}
