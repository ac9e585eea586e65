/*
 * Shows a popup's localized title and description from its PopupData. Open starts a self-closing
 * timer only when Initialize has set data whose close type is Timeout. That timer waits the data's
 * timeout and then for SetCanClose(true), deregisters the popup and closes it. Close runs onClose
 * and destroys the object.
 */
using System;
using System.Collections;
using JalroRen.Tutorials;
using TMPro;
using UnityEngine;

namespace JalroRen.UI
{
    /// <summary>
    /// A popup on the player's screen (hint, notification, page, broadcast, overview): shows the texts of its
    /// PopupData, and closes by itself after the data's timeout when its close type is Timeout.
    /// </summary>
    public class Popup : MonoBehaviour
    {
        [SerializeField] protected TMP_Text titleText;
        [SerializeField] protected TMP_Text descriptionText;

        public Action onClose;

        private bool canClose = true;

        public PopupData Data { get; private set; }

        public bool IsActive { get; private set; }

        public virtual void Initialize(PopupData data, DataOverrides overrides)
        {
            Data = data;
            // An override title is used only when it is non-empty; the description always comes
            // from the data.
            string titleTag = overrides != null && !string.IsNullOrEmpty(overrides.TitleTag) ? overrides.TitleTag : data.TitleTag;
            SetTexts(titleTag, data.DescriptionTag);
        }

        protected void SetTexts(string titleTag, string descriptionTag)
        {
            if (titleText != null)
                titleText.text = TextManager.GetStaticText(titleTag);
            if (descriptionText != null)
                descriptionText.text = TextManager.GetStaticText(descriptionTag);
        }

        public virtual void Open()
        {
            IsActive = true;
            gameObject.SetActive(true);
            if (Data != null && Data.CloseType == Enums.PopupCloseType.Timeout)
                StartCoroutine(CloseAfterTimeout(Data.timeout));
        }

        private IEnumerator CloseAfterTimeout(float timeout)
        {
            yield return new WaitForSeconds(timeout);
            // After the timeout it keeps waiting while SetCanClose(false) holds, so a popup can
            // stay open past its timeout.
            yield return new WaitUntil(() => canClose);
            PopupsManager.GetInstance()?.DeregisterPopup(this);
            Close();
        }

        public void SetCanClose(bool canClose)
        {
            this.canClose = canClose;
        }

        public virtual void Close()
        {
            // Once the popup is inactive, a second Close does not invoke onClose or Destroy again.
            if (!IsActive)
                return;
            IsActive = false;
            onClose?.Invoke();
            Destroy(gameObject);
        }
    }
}
