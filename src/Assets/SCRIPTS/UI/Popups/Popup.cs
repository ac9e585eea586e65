using System;
using System.Collections;
using JalroRen.Tutorials;
using TMPro;
using UnityEngine;

namespace JalroRen.UI
{
    /// <summary>A popup shown by the PopupsManager: the title and description of its PopupData, closed by its close type.</summary>
    public class Popup : MonoBehaviour
    {
        [SerializeField] protected TextMeshProUGUI titleText;
        [SerializeField] protected TextMeshProUGUI descriptionText;

        public event Action onClose;

        public PopupData Data { get; private set; }
        public bool IsActive { get; private set; }

        private bool canClose = true;

        public void Initialize(PopupData data, DataOverrides overrides)
        {
            Data = data;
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

        public void SetCanClose(bool value)
        {
            canClose = value;
        }

        public virtual void Open()
        {
            IsActive = true;
            gameObject.SetActive(true);
            if (Data != null && Data.CloseType == Enums.PopupCloseType.Timeout)
                StartCoroutine(CloseAfter(Data.timeout));
        }

        private IEnumerator CloseAfter(float time)
        {
            yield return new WaitForSeconds(time);
            while (!canClose)
                yield return null;
            PopupsManager.GetInstance()?.DeregisterPopup(this);
            Close();
        }

        public virtual void Close()
        {
            if (!IsActive || !canClose)
                return;
            IsActive = false;
            onClose?.Invoke();
            Destroy(gameObject);
        }
    }
}
