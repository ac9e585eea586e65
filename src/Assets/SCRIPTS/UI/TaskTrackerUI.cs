/*
 * Singleton panel that shows one active flight task and one row per subtask. TurnOn fills the
 * header labels, creates a Subtask row for each child and records it in subtasksLookup. FlightTask
 * state changes then look up their row there. Calls for tasks without a row are ignored. TurnOff
 * hides the panel, clears the labels, destroys the rows and empties the lookup.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace JalroRen.UI
{
    public class TaskTrackerUI : MonoBehaviour
    {
        [SerializeField]
        Subtask subtaskPrefab;
        [SerializeField]
        TextMeshProUGUI hourLabel;
        [SerializeField]
        TextMeshProUGUI flightCodeLabel;
        [SerializeField]
        TextMeshProUGUI parkingPlaceLabel;
        [SerializeField]
        TextMeshProUGUI taskNameLabel;
        [SerializeField]
        RectTransform subtasksContent;
        [SerializeField]
        TextMeshProUGUI extraTextLabel;
        [Space]
        [SerializeField]
        Animation anim;
        static TaskTrackerUI instance;
        FlightTask flightTask;
        CanvasGroup canvasGroup;
        /// <summary>
        /// Maps each displayed FlightTask to its row. The lookup is filled only by AddSubtasks and
        /// cleared only by TurnOff.
        /// </summary>
        Dictionary<FlightTask, Subtask> subtasksLookup;

        public FlightTask GetCurrentFlightTask() { return flightTask; }
        public bool IsOn { get; private set; }

        /// <summary>
        /// A second instance destroys its own GameObject, so GetInstance keeps returning the first
        /// one.
        /// </summary>
        void Awake()
        {
            if (instance != null)
                Destroy(gameObject);
            else
                instance = this;

            canvasGroup = GetComponent<CanvasGroup>();
            subtasksLookup = new Dictionary<FlightTask, Subtask>();
        }

        public static TaskTrackerUI GetInstance()
        {
            return instance;
        }

        /// <summary>
        /// TurnOff must run between two TurnOn calls. AddSubtasks uses Dictionary.Add, which throws
        /// when a key is already present, and the old rows would also stay under the new ones.
        /// </summary>
        public void TurnOn(string hour, string flightCode, string parkingPlace, FlightTask flightTask)
        {
            this.flightTask = flightTask;
            hourLabel.text = hour;
            flightCodeLabel.text = flightCode;
            parkingPlaceLabel.text = parkingPlace;
            taskNameLabel.text = flightTask.Name;
            extraTextLabel.text = flightTask.FlightTaskRaw.GetExtraText();
            AddSubtasks(flightTask.SubTasks);
            // Rewind before Play restarts the show animation from its first frame, even if it was
            // already playing.
            anim.Rewind();
            anim.Play();
            // The panel is hidden and shown through the CanvasGroup alpha, not by enabling or
            // disabling the GameObject.
            canvasGroup.alpha = 1;
            IsOn = true;
        }
            
        public void TurnOff()
        {
            canvasGroup.alpha = 0;
            hourLabel.text = "";
            flightCodeLabel.text = "";
            parkingPlaceLabel.text = "";
            taskNameLabel.text = "";
            extraTextLabel.text = "";

            // Destroy is deferred to the end of the frame. The child rows can therefore be removed
            // while iterating the transform.
            foreach (RectTransform t in subtasksContent)
                Destroy(t.gameObject);

            subtasksLookup.Clear();
            IsOn = false;
        }

        /// <summary>
        /// The five row methods look up the task first, so tasks not shown in the panel are a
        /// no-op.
        /// </summary>
        public void DeactivateSubtask(FlightTask flightTask)
        {
            if (!subtasksLookup.ContainsKey(flightTask))
                return;

            subtasksLookup[flightTask].Deactivate();
        }

        public void ActivateSubtask(FlightTask flightTask)
        {
            if (!subtasksLookup.ContainsKey(flightTask))
                return;

            subtasksLookup[flightTask].Activate();
        }

        public void CompleteSubtask(FlightTask flightTask)
        {
            if (!subtasksLookup.ContainsKey(flightTask))
                return;

            subtasksLookup[flightTask].Complete();
        }

        public void FailSubtask(FlightTask flightTask)
        {
            if (!subtasksLookup.ContainsKey(flightTask))
                return;

            subtasksLookup[flightTask].Fail();
        }

        public void SetSubtaskInWarningState(FlightTask flightTask)
        {
            if (!subtasksLookup.ContainsKey(flightTask))
                return;

            subtasksLookup[flightTask].SetWarning();
        }

        /// <summary>
        /// The parent task's text goes to the header label. A subtask's text goes to its row
        /// instead.
        /// </summary>
        public void UpdateExtraText(FlightTask flightTask, string text)
        {
            if (this.flightTask == flightTask)
            {
                this.extraTextLabel.text = text;
            }
            
            if (!subtasksLookup.ContainsKey(flightTask))
                return;

            subtasksLookup[flightTask].UpdateExtraText(text);
        }

        /// <summary>
        /// Each new row is styled from the task's current state. A panel opened partway through a
        /// flight therefore shows progress made earlier.
        /// </summary>
        void AddSubtasks(FlightTask[] flightTasks)
        {
            foreach (FlightTask task in flightTasks)
            {
                Subtask subtask = Instantiate(subtaskPrefab, subtasksContent);
                subtask.Initialize(task);

                switch (task.State)
                {
                    case FlightTask.TaskState.NotActive:
                        subtask.Deactivate();
                        break;
                    case FlightTask.TaskState.InProgress:
                        subtask.Activate();
                        break;
                    case FlightTask.TaskState.Completed:
                        subtask.Complete();
                        break;
                    case FlightTask.TaskState.Failed:
                        subtask.Fail();
                        break;
                }

                subtasksLookup.Add(task, subtask);
            }
        }
    }
}
