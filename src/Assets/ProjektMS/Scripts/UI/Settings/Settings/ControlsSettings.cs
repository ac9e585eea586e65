/*
 * Keeps mouse sensitivity and mouse inversion in fields and persists them to PlayerPrefs under the
 * keys used here. Init loads the stored values, shows them on the slider, label and toggle through
 * Apply, then subscribes the change handlers, which Deinit removes again. The handlers only update
 * the fields and set hasChanges, so nothing reaches PlayerPrefs until Apply runs. Revert throws
 * away unapplied edits by reading PlayerPrefs again and reapplying.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace JalroRen.Settings
{
    /// <summary>The controls page of the settings: mouse sensitivity and mouse inversion.</summary>
    public class ControlsSettings : MonoBehaviour, ISettings
    {
        [SerializeField] private Slider mouseSensitivitySlider;
        [SerializeField] private TextMeshProUGUI mouseSensitivityText;
        [SerializeField] private Toggle mouseInversionToggle;

        private float mouseSensitivity;
        private bool mouseInversion;

        private bool hasChanges;

        public bool HasChanges()
        {
            return hasChanges;
        }

        public void SetHasChanges(bool value)
        {
            hasChanges = value;
        }

        public void Init()
        {
            mouseSensitivity = PlayerPrefs.GetFloat("SETTINGS_MOUSE_SENSITIVITY", 50f);
            // A missing key reads as 0, so inversion starts off and only a stored 1 turns it on.
            mouseInversion = PlayerPrefs.GetInt("SETTINGS_MOUSE_INVERSION") == 1;
            Apply();
            mouseSensitivitySlider.onValueChanged.AddListener(SensitivityChanged);
            mouseInversionToggle.onValueChanged.AddListener(InversionChanged);
        }

        public void Deinit()
        {
            mouseSensitivitySlider.onValueChanged.RemoveListener(SensitivityChanged);
            mouseInversionToggle.onValueChanged.RemoveListener(InversionChanged);
        }

        public void Apply()
        {
            PlayerPrefs.SetFloat("SETTINGS_MOUSE_SENSITIVITY", mouseSensitivity);
            PlayerPrefs.SetInt("SETTINGS_MOUSE_INVERSION", mouseInversion ? 1 : 0);

            // The WithoutNotify setters keep the handlers from firing and marking the page changed
            // again. Sensitivity is cut to a whole number for display: 42.7 shows as 42 while 42.7
            // stays stored.
            mouseSensitivitySlider.SetValueWithoutNotify((int)mouseSensitivity);
            mouseSensitivityText.text = ((int)mouseSensitivity).ToString();
            mouseInversionToggle.SetIsOnWithoutNotify(mouseInversion);

            // Cleared both after a real apply and after Revert, since Revert goes through here.
            hasChanges = false;
        }

        public void Revert()
        {
            mouseSensitivity = PlayerPrefs.GetFloat("SETTINGS_MOUSE_SENSITIVITY", 50f);
            mouseInversion = PlayerPrefs.GetInt("SETTINGS_MOUSE_INVERSION") == 1;
            Apply();
        }

        /// <summary>
        /// Nothing to close, as this page has no dropdowns.
        /// </summary>
        public void CloseDropdowns()
        {
        }

        void SensitivityChanged(float value)
        {
            mouseSensitivity = value;
            // The label shows the truncated value while the field keeps any fraction.
            mouseSensitivityText.text = ((int)value).ToString();
            hasChanges = true;
        }

        void InversionChanged(bool value)
        {
            mouseInversion = value;
            hasChanges = true;
        }
    }
}
