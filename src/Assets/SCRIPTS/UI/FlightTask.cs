/*
 * Models one task or subtask of a flight and routes its state changes to the screen. Each instance
 * registers with FlightTasksMultiplayerSync when it is built and gets an ID from it. State and
 * extra-text changes go through the *ServerCall methods, which send them either to a server RPC or
 * straight to the sync object's internal setter. SetState and UpdateExtraText then apply the
 * change to three places: the TaskTrackerUI row, the State property, and the linked FlightTaskRaw.
 * Initialize must run before any state change, because those methods use FlightTaskRaw.
 */
using static Enums;
using FishNet;
using FishNet.Object;
using UnityEngine;

namespace JalroRen.UI
{
    public class FlightTask
    {
        public enum TaskState
        {
            NotActive,
            InProgress,
            Completed,
            Failed,
            InWarning
        }

        public Flight Flight { get; private set; }
        public int ID { get; private set; }
        public string Name { get; private set; }
        public TaskState State { get; private set; }

        /// <summary>
        /// This getter reads FlightTaskRaw, so it fails before Initialize has linked the raw
        /// object.
        /// </summary>
        public Transform SubTasksParent => FlightTaskRaw.SubTasks;
        public FlightTask[] SubTasks { get; private set; }
        /// <summary>
        /// The delegate starts as an empty lambda, so calling it never needs a null check, even
        /// when nobody has subscribed.
        /// </summary>
        private System.Action onComplete = () => { };
        private bool playerTask = true;
        public FlightTaskRaw FlightTaskRaw { get; private set; }
        private bool activeStateReplicated = false;
        private bool completedStateReplicated = false;
        private SubtaskType subtaskType = SubtaskType.None;

        public SubtaskType GetSubtaskType()
        {
            return subtaskType;
        }

        public bool GetPlayerTask()
        {
            return playerTask;
        }

        /// <summary>
        /// Builds a leaf subtask. The sync object registers the raw key name, while Name stores the
        /// localized text. SubTasks is set to an empty array so that GetSubtask and the UI loop
        /// over nothing.
        /// </summary>
        public FlightTask(string name, string[] nameContexts, SubtaskType subtaskType = SubtaskType.None, bool playerTask = true) // subtask
        {
            ID = FlightTasksMultiplayerSync.Instance.AddTask(this, name);
            Name = TextManager.GetStaticText(name, nameContexts);
            State = TaskState.NotActive;
            SubTasks = new FlightTask[0];
            this.subtaskType = subtaskType;
            this.playerTask = playerTask;
        }

        /// <summary>
        /// Builds a parent task. Its subtaskType stays None and its playerTask stays true, because
        /// this overload never sets them.
        /// </summary>
        public FlightTask(string name, string[] nameContexts, FlightTask[] subTasks) // task
        {
            ID = FlightTasksMultiplayerSync.Instance.AddTask(this, name);
            Name = TextManager.GetStaticText(name, nameContexts);
            State = TaskState.NotActive;
            SubTasks = subTasks;
        }

        public void Initialize(Flight flight, FlightTaskRaw flightTaskRaw)
        {
            FlightTaskRaw = flightTaskRaw;
            Flight = flight;
        }

        /// <summary>
        /// Returns the first child whose type matches, or null if none does. A leaf subtask always
        /// returns null, because its SubTasks array is empty.
        /// </summary>
        public FlightTask GetSubtask(SubtaskType subtaskType)
        {
            foreach (FlightTask subtask in SubTasks)
            {
                if (subtask.GetSubtaskType() == subtaskType)
                    return subtask;
            }

            return null;
        }

        /// <summary>
        /// With multiplayer on, only the server forwards the change through the RPC, and clients do
        /// nothing here. Offline, the sync object applies the change locally instead.
        /// </summary>
        public void SetStateServerCall(TaskState taskState)
        {
            if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
            {
                if (InstanceFinder.IsServer)
                {
                    FlightTasksMultiplayerSync.Instance.SetTaskStateServerRpc(taskState, ID);
                }
            }
            else
            {
                FlightTasksMultiplayerSync.Instance.SetTaskStateInternal(taskState, ID);
            }
        }

        /// <summary>
        /// Maps each enum value to its handler. Any value outside the five named ones changes
        /// nothing.
        /// </summary>
        public void SetState(TaskState taskState)
        {
            switch (taskState)
            {
                case TaskState.NotActive:
                    Deactivate();
                    break;
                case TaskState.InProgress:
                    Active();
                    break;
                case TaskState.Completed:
                    Complete();
                    break;
                case TaskState.Failed:
                    Failed();
                    break;
                case TaskState.InWarning:
                    SetWarning();
                    break;
            }
        }

        /// <summary>
        /// Each state handler follows the same order: update the tracker row, which is skipped if
        /// the task is not shown, then set State, then restyle the raw object.
        /// </summary>
        public void Deactivate()
        {
            TaskTrackerUI.GetInstance().DeactivateSubtask(this);
            State = TaskState.NotActive;
            FlightTaskRaw.Deactivate();
        }

        public void Active()
        {
            TaskTrackerUI.GetInstance().ActivateSubtask(this);
            State = TaskState.InProgress;
            FlightTaskRaw.Activate();

            if (!activeStateReplicated)
            {
                activeStateReplicated = true;
            }
        }

        public void SetWarning()
        {
            TaskTrackerUI.GetInstance().SetSubtaskInWarningState(this);
            State = TaskState.InWarning;
            FlightTaskRaw.SetWarning();
        }

        /// <summary>
        /// Activates the task only from NotActive. A task that is completed, failed or in warning
        /// keeps its state.
        /// </summary>
        public void ActiveIfNotActive()
        {
            if (State == TaskState.NotActive)
                Active();
        }

        public void ListenToCompletion(System.Action call)
        {
            onComplete += call;
        }

        /// <summary>
        /// Listeners run on every call, so completing the task twice notifies them twice.
        /// </summary>
        public void Complete()
        {
            TaskTrackerUI.GetInstance().CompleteSubtask(this);
            State = TaskState.Completed;
            FlightTaskRaw.Complete();

            if (!completedStateReplicated)
            {
                completedStateReplicated = true;
            }

            onComplete();
        }

        /// <summary>
        /// Failure also fires the onComplete listeners. Subscribers therefore hear about any
        /// finish, whether success or failure.
        /// </summary>
        public void Failed()
        {
            TaskTrackerUI.GetInstance().FailSubtask(this);
            State = TaskState.Failed;
            FlightTaskRaw.Fail();

            if (!completedStateReplicated)
            {
                completedStateReplicated = true;
            }

            onComplete();
        }

        public void UpdateExtraTextServerCall(string text)
        {
            if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
            {
                if (InstanceFinder.IsServer)
                {
                    FlightTasksMultiplayerSync.Instance.UpdateExtraTextServerRpc(text, ID);
                }
            }
            else
            {
                FlightTasksMultiplayerSync.Instance.UpdateExtraTextInternal(text, ID);
            }
        }

        /// <summary>
        /// The tracker updates both its header and the task's row when the task is on screen.
        /// </summary>
        public void UpdateExtraText(string text)
        {
            FlightTaskRaw.UpdateExtraText(text);
            TaskTrackerUI.GetInstance().UpdateExtraText(this, text);
        }
    }
}
