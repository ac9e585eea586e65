/*
 * Clock panel UI. The slider and minute buttons edit TimeData.PreviewDateTime and switch on manual
 * mode, which stops TimeSystem from rewriting the panel and skips the timed sky refreshes. Apply
 * copies the preview into DateTime and sends it to clients through TimeSystemMultiplayer; Revert
 * discards it. Both then lock their buttons and switch manual mode off. Labels show local time,
 * with UTC in brackets.
 */
using JalroRen.UI;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace JalroRen.EvleZa
{
    public class TimeSystemMenu : MonoBehaviour
    {
        [SerializeField] Slider hoursSlider;
        [SerializeField] TextMeshProUGUI hoursText, hoursTextTopBar, hoursUTCText;
        [SerializeField] CalendarController calendarController;
        [SerializeField] CanvasGroup dateSelectionGroup;
        [SerializeField] Button revertButton, applyButton;
        
        /// <summary>
        /// The slider value is fractional UTC hours: the whole part is the hour, and the fractional
        /// part becomes minutes through the MathSpace helpers. The date comes from the current
        /// preview.
        /// </summary>
        public void UpdateHours(float value)
        {
            EnableManualChange();
            DateTime dateTime = new(TimeSystem.TimeData.PreviewDateTime.Year, TimeSystem.TimeData.PreviewDateTime.Month, TimeSystem.TimeData.PreviewDateTime.Day, (int)value, MathSpace.Math.PercentToMinutes(MathSpace.Math.GetDecimalPartAsInt(value)), 0);
            // Marked as UTC because the slider works in UTC; ConvertToLocalTime then adds the
            // location offset for display.
            dateTime = DateTime.SpecifyKind(dateTime, DateTimeKind.Utc);
            TimeSystem.TimeData.PreviewDateTime = dateTime;
            hoursText.SetText(TimeSystem.ConvertToLocalTime(TimeSystem.TimeData.PreviewDateTime).ToShortTimeString());
            hoursUTCText.SetText($" ({TimeSystem.TimeData.PreviewDateTime.ToShortTimeString()} UTC)");
            // Goes through the cooldown, so dragging the slider cannot refresh volumes on every
            // event.
            TimeSystem.RefreshSkyVolumesRespectingCooldown();
            TimeSystem.OnTimeUpdate();
        }

        public void UpdateMenuValuesFromData()
        {
            // While manual mode is on, nothing is rewritten, so an edit in progress survives the
            // once-per-second update.
            if (TimeSystem.GetIsManualChangingEnabled()) return;
            // The slider follows DateTime, while the top bar and hour text show PreviewDateTime.
            // For example, 14:45 becomes 14.75.
            hoursSlider.SetValueWithoutNotify(TimeSystem.TimeData.DateTime.Hour + TimeSystem.TimeData.DateTime.Minute / 60f);
            hoursTextTopBar.SetText(TimeSystem.ConvertToLocalTime(TimeSystem.TimeData.PreviewDateTime).ToShortTimeString() + " " + TimeSystem.ConvertToLocalTime(TimeSystem.TimeData.PreviewDateTime).ToShortDateString());
            hoursText.SetText(TimeSystem.ConvertToLocalTime(TimeSystem.TimeData.PreviewDateTime).ToShortTimeString());
            hoursUTCText.SetText($" ({TimeSystem.TimeData.DateTime.ToShortTimeString()} UTC)");
            calendarController.SetDate(TimeSystem.TimeData.DateTime);
        }

        public void SetLiveMode(bool value)
        {
            TimeSystem.ToggleLiveMode(value);
        }

        public void LiveMode_LockSettings(bool value)
        {
            bool interactable = !value;
            // Only the slider is locked; AddMinutes stays usable.
            hoursSlider.interactable = interactable;
        }

        public void AddMinutes(int value)
        {
            EnableManualChange();
            // Negative values move back, and crossing midnight changes the preview date. Unlike
            // UpdateHours, this neither refreshes the sky nor fires OnTimeUpdate.
            TimeSystem.TimeData.PreviewDateTime = TimeSystem.TimeData.PreviewDateTime.AddMinutes(value);
            hoursSlider.SetValueWithoutNotify(TimeSystem.TimeData.PreviewDateTime.Hour + TimeSystem.TimeData.PreviewDateTime.Minute / 60f);
            hoursTextTopBar.SetText(TimeSystem.ConvertToLocalTime(TimeSystem.TimeData.PreviewDateTime).ToShortTimeString() + " " + TimeSystem.ConvertToLocalTime(TimeSystem.TimeData.PreviewDateTime).ToShortDateString());
            hoursText.SetText(TimeSystem.ConvertToLocalTime(TimeSystem.TimeData.PreviewDateTime).ToShortTimeString());
            hoursUTCText.SetText($" ({TimeSystem.TimeData.PreviewDateTime.ToShortTimeString()} UTC)");
        }

        public void EnableManualChange()
        {
            TimeSystem.ToggleManualChange(true);
        }        
        
        public void InitializeCalendar()
        {
            calendarController.Initialize();
        }

        public void UnlockRevertApplyButtons()
        {
            revertButton.interactable = true;
            applyButton.interactable = true;
        }

        public void RevertTimeChanges()
        {
            TimeSystem.ResetPreviewData();
            revertButton.interactable = false;
            applyButton.interactable = false;
            TimeSystem.ToggleManualChange(false);
        }

        public void ApplyTimeChanges()
        {
            TimeSystem.ApplyPreviewData();
            revertButton.interactable = false;
            applyButton.interactable = false;
            // Sent after ApplyPreviewData, so clients get the newly applied time.
            TimeSystemMultiplayer.Instance.UpdateTime(TimeSystem.TimeData.DateTime);
            TimeSystem.ToggleManualChange(false);
        }
    }
}
