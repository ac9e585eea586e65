/*
 * Displays one flight as a row on the tablet: Initialize fills in the time, flight, city and
 * parking texts from a Flight, keeps the owning Tablet, and stores optional select and scroll
 * callbacks that the UI event handlers forward to. Task rows belonging to the flight are added
 * with AddTask, and ToggleTasks asks the tablet to hide all tasks and record this row as the last
 * opened before showing this row's tasks. The pin image acts as an on/off marker and starts
 * hidden.
 */
using JalroRen.EvleZa;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace JalroRen.UI
{
    public class FlightTabletRaw : MonoBehaviour, ISelectHandler, IScrollHandler
    {
        // skins
        [SerializeField] private TextMeshProUGUI time;
        [SerializeField] private TextMeshProUGUI flightName;
        [SerializeField] private TextMeshProUGUI cityName;
        [SerializeField] private Image pin;
        [SerializeField] private TextMeshProUGUI parkingName;

        private Tablet tablet;

        public Flight Flight { get; private set; }
        /// <summary>
        /// Filled only through AddTask, and GetTasks returns this same list, so callers share and
        /// can modify it.
        /// </summary>
        private List<GameObject> tasks = new List<GameObject>();

        public Action<BaseEventData> onSelect;
        public Action<PointerEventData> onScroll;

        public void Initialize(Tablet tablet, Flight flight, Action<BaseEventData> onSelect = null, Action<PointerEventData> onScroll = null)
        {
            this.tablet = tablet;

            DateTime coordinatedUniversalTime = flight.Date;
            // flight.Date is treated as UTC and converted with TimeSystem before it is shown.
            DateTime localTime = EvleZa.TimeSystem.ConvertToLocalTime(coordinatedUniversalTime);

            time.text = localTime.ToShortTimeString();
            flightName.text = flight.Name;
            cityName.text = flight.CityName;
            parkingName.text = flight.ParkingName;

            this.Flight = flight;
            this.onSelect = onSelect;
            this.onScroll = onScroll;

            // Every row starts unpinned, even when it is initialized again.
            Unpin();
        }

        public void ToggleTasks()
        {
            // The tablet is called first, so other flights' tasks are hidden before this row's
            // tasks are activated.
            tablet.HideAllTasks();
            tablet.SetLastOpenedTask(this);

            for (int i = 0; i < tasks.Count; i++)
            {
                var task = tasks[i];
                task.SetActive(true);
            }
        }

        public void AddTask(GameObject taskRaw)
        {
            tasks.Add(taskRaw);
        }

        public void Pin()
        {
            pin.enabled = true;
        }

        public void Unpin()
        {
            pin.enabled = false;
        }

        public List<GameObject> GetTasks()
        {
            return tasks;
        }

        public void OnSelect(BaseEventData eventData)
        {
            // The callbacks are optional, and a null one makes these events do nothing.
            onSelect?.Invoke(eventData);
        }

        public void OnScroll(PointerEventData eventData)
        {
            onScroll?.Invoke(eventData);
        }
    }
}
