/*
 * Displays one task of a flight on the tablet and reflects its state through four status icons and
 * the name's font style. Activate makes the row trackable. Deactivate and Complete make it
 * untrackable. Fail and SetWarning change only the visuals and leave trackability as it was. Click
 * and submit invoke the onClick callback only while the row is trackable, while select and scroll
 * events are always forwarded. Initialize stores the FlightTask, the parent FlightTabletRaw and
 * the callbacks, and unpins the row.
 */
using JalroRen.EvleZa;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace JalroRen.UI
{
    public class FlightTaskRaw : MonoBehaviour, IPointerClickHandler, ISubmitHandler, ISelectHandler, IScrollHandler
    {
        //Skins
        [SerializeField] private TextMeshProUGUI taskName;
        [SerializeField] private TextMeshProUGUI extraText;
        [SerializeField] private GameObject doneIcon, inProgressIcon, failedIcon, warningIcon;
        [SerializeField] private Image pin;

        /// <summary>
        /// False until Activate, so a freshly initialized row ignores clicks.
        /// </summary>
        private bool canBeTracked;

        /// <summary>
        /// field: targets the auto-property's backing field, so the sub-task container can be
        /// assigned in the inspector while staying read-only to other code.
        /// </summary>
        [field: SerializeField] public Transform SubTasks { get; private set; }
        /// <summary>
        /// Returns the label's current text, which is whatever UpdateExtraText last set.
        /// </summary>
        public string GetExtraText() { return extraText.text; }

        private Action<FlightTaskRaw> onClick;
        private Action<BaseEventData> onSelect;
        private Action<PointerEventData> onScroll;

        public FlightTask FlightTask { get; private set; }
        public FlightTabletRaw FlightTabletRaw { get; private set; }

        public void Initialize(FlightTask flightTask, FlightTabletRaw flightTabletRaw, Action<BaseEventData> onSelect = null, Action<PointerEventData> onScroll = null, Action<FlightTaskRaw> onClick = null)
        {
            this.FlightTask = flightTask;
            this.taskName.text = flightTask.Name;
            this.FlightTabletRaw = flightTabletRaw;

            this.onClick = onClick;
            this.onSelect = onSelect;
            this.onScroll = onScroll;

            Unpin();
        }

        /// <summary>
        /// Leaves warningIcon untouched, unlike the other state methods.
        /// </summary>
        public void Deactivate()
        {
            inProgressIcon.SetActive(false);
            doneIcon.SetActive(false);
            failedIcon.SetActive(false);

            taskName.fontStyle = FontStyles.Normal;

            canBeTracked = false;
        }

        public void Activate()
        {
            inProgressIcon.SetActive(true);
            doneIcon.SetActive(false);
            failedIcon.SetActive(false);
            warningIcon.SetActive(false);

            taskName.fontStyle = FontStyles.Normal;

            canBeTracked = true;
        }

        public void Complete()
        {
            inProgressIcon.SetActive(false);
            doneIcon.SetActive(true);
            failedIcon.SetActive(false);
            warningIcon.SetActive(false);

            taskName.fontStyle = FontStyles.Strikethrough;

            // A completed task can no longer be clicked to track it.
            canBeTracked = false;
        }

        /// <summary>
        /// Does not change canBeTracked, so a row that was active before failing still accepts
        /// clicks.
        /// </summary>
        public void Fail()
        {
            inProgressIcon.SetActive(false);
            doneIcon.SetActive(false);
            failedIcon.SetActive(true);
            warningIcon.SetActive(false);

            taskName.fontStyle = FontStyles.Strikethrough;
        }

        /// <summary>
        /// Also keeps canBeTracked, so a warning on an active task does not block tracking.
        /// </summary>
        public void SetWarning()
        {
            inProgressIcon.SetActive(false);
            doneIcon.SetActive(false);
            failedIcon.SetActive(false);
            warningIcon.SetActive(true);

            taskName.fontStyle = FontStyles.Normal;
        }

        public void UpdateExtraText(string text)
        {
            extraText.SetText(text);
        }

        /// <summary>
        /// Mouse clicks and UI submit share the same gate and callback.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            if (canBeTracked == false)
                return;

            onClick?.Invoke(this);
        }

        public void OnSubmit(BaseEventData eventData)
        {
            if (canBeTracked == false)
                return;

            onClick?.Invoke(this);
        }

        public void OnSelect(BaseEventData eventData)
        {
            onSelect?.Invoke(eventData);
        }

        public void OnScroll(PointerEventData eventData)
        {
            onScroll?.Invoke(eventData);
        }

        /// <summary>
        /// The pin image is optional here, unlike in FlightTabletRaw, so both pin methods do
        /// nothing when it is not assigned.
        /// </summary>
        public void Pin()
        {
            if (pin == null)
                return;

            pin.enabled = true;
        }

        public void Unpin()
        {
            if (pin == null)
                return;

            pin.enabled = false;
        }
    }
}
