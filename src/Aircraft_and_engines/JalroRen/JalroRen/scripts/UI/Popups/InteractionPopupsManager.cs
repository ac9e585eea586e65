/*
 * Shows one interaction prompt, made of text and an icon, at a time, and arbitrates between
 * callers by priority and by the context object that opened it. A request below the current
 * priority is dropped. An equal or higher request replaces the prompt, cancels any pending
 * auto-hide timer and takes ownership of the context. Untimed prompts stay until HidePopup is
 * called with the same context. Timed overloads start HidePopupAfterTime, which hides the prompt
 * with whatever context is current when the timer fires. Showing a keyed prompt hides the
 * crosshair, and hiding any prompt shows it again.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace JalroRen.UI
{
    public class InteractionPopupsManager : MonoBehaviour
    {
        /// <summary>
        /// Set to the most recently awakened instance.
        /// </summary>
        public static InteractionPopupsManager Instance;
        [SerializeField] private Image icon;
        [SerializeField] private GameObject popup;

        [Header("Settings: ")]
        [SerializeField] private Sprite genericInteractionIcon;
        [SerializeField] private Sprite openInteractionIcon;
        [SerializeField] private Sprite useInteractionIcon;
        [SerializeField] private Sprite notAvailableInteractionIcon;

        private TextMeshProUGUI popupText;
        /// <summary>
        /// -1 means nothing is shown, so a default priority of 0 always succeeds while the popup is
        /// closed.
        /// </summary>
        private int currentPrio = -1;
        private Coroutine popupCoroutine;

        /// <summary>
        /// Owner of the current prompt, and HidePopup ignores callers other than this object.
        /// </summary>
        private Object popupContext;

        private void Awake()
        {
            Initialize();
        }

        private void Initialize()
        {
            Instance = this;

            popupText = popup.GetComponentInChildren<TextMeshProUGUI>();
        }

        #region Show Popup
        public void ShowPopup(string textKey, Object context, int prio = 0, Enums.InteractionType type = Enums.InteractionType.Generic)
        {
            // Equal priority passes, so a new request of the same level replaces the current
            // prompt.
            if (prio < currentPrio)
                return;

            if (popupCoroutine != null)
                StopCoroutine(popupCoroutine);

            popupText.SetText(TextManager.GetStaticText(textKey));
            icon.sprite = GetInteractionIcon(type);
            popup.SetActive(true);

            popupContext = context;
            currentPrio = prio;

            UIManager.Instance.ToggleCrosshair(false);
        }

        public void ShowPopup(Enums.PopUpText textKey, Object context, int prio = 0, Enums.InteractionType type = Enums.InteractionType.Generic)
        {
            // None is treated as "no prompt" and changes nothing.
            if (textKey == Enums.PopUpText.None)
                return;

            if (prio < currentPrio)
                return;

            if (popupCoroutine != null)
                StopCoroutine(popupCoroutine);

            // The enum member's name is used as the text lookup key.
            popupText.SetText(TextManager.GetStaticText(textKey.ToString()));
            icon.sprite = GetInteractionIcon(type);
            popup.SetActive(true);

            popupContext = context;
            currentPrio = prio;

            UIManager.Instance.ToggleCrosshair(false);
        }

        public void ShowPopup(Enums.PopUpText textKey, float time, Object context, int prio = 0, Enums.InteractionType type = Enums.InteractionType.Generic)
        {
            // The checks are repeated here so that no timer starts when the untimed overload would
            // reject the request.
            if (textKey == Enums.PopUpText.None || prio < currentPrio)
                return;

            ShowPopup(textKey, context, prio, type);
            popupCoroutine = StartCoroutine(HidePopupAfterTime(time));
        }

        /// <summary>
        /// Shows text as given, without a TextManager lookup, and leaves the crosshair state
        /// unchanged, although the timed hide turns it back on.
        /// </summary>
        public void ShowPopupWithText(string text, float time, Object context, int prio = 0, Enums.InteractionType type = Enums.InteractionType.Generic)
        {
            if (prio < currentPrio)
                return;

            if (popupCoroutine != null)
                StopCoroutine(popupCoroutine);

            popupText.SetText(text);
            icon.sprite = GetInteractionIcon(type);
            popup.SetActive(true);

            popupContext = context;
            currentPrio = prio;

            popupCoroutine = StartCoroutine(HidePopupAfterTime(time));
        }
        #endregion

        public void HidePopup(Object context)
        {
            if (popupContext != context)
                return;

            popup.SetActive(false);
            // Resetting to -1 lets any priority show the next prompt.
            currentPrio = -1;

            UIManager.Instance.ToggleCrosshair(true);
        }

        public void ShowPopup(string textKey, float time, Object context = null, int prio = 0, Enums.InteractionType type = Enums.InteractionType.Generic)
        {
            if (prio < currentPrio)
                return;

            // StartCoroutine cannot run on an inactive object, so the request is dropped instead.
            if (!gameObject.activeInHierarchy)
                return;

            ShowPopup(textKey, context, prio, type);
            popupCoroutine = StartCoroutine(HidePopupAfterTime(time));
        }

        IEnumerator HidePopupAfterTime(float time)
        {
            yield return new WaitForSeconds(time);
            // Any new show stops this coroutine, so when it does fire, popupContext is still the
            // context of the call that started it.
            HidePopup(popupContext);
            popupCoroutine = null;
        }

        private Sprite GetInteractionIcon(Enums.InteractionType type)
        {
            switch(type)
            {
                case Enums.InteractionType.Generic: 
                    return genericInteractionIcon;

                case Enums.InteractionType.Open:
                    return openInteractionIcon;

                case Enums.InteractionType.Use:
                    return useInteractionIcon;

                case Enums.InteractionType.NotAvailable:
                    return notAvailableInteractionIcon;

                // Unknown interaction types fall back to the generic icon.
                default:
                    return genericInteractionIcon;
            }
        }
    }
}
