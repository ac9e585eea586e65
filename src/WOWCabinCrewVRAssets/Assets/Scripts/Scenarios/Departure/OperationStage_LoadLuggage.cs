/*
 * Runs the departure stage in which bags are sent to a slide, taken from its starting place,
 * loaded into each cargo hold of the plane, and the cargo doors are closed. The stage picks a bag
 * count and has the luggage system spawn bags on carts or push them onto a belt. It splits the
 * count into one CargoTask per cargo hold; each CargoTask tracks its hold's progress and calls
 * back into the stage, which opens the close-doors subtask once all holds are full and completes
 * when every door is shut. In multiplayer the server does the spawning and observes cargo events,
 * and progress reaches clients as numbered checkpoints whose handlers are registered in
 * SetupCheckpointActions. Loaded bags are tracked through ReceiveEvent, and their health and
 * wetness feed the score.
 */
using FishNet;
using FishNet.Object;
using JalroRen;
using JalroRen.Interactions;
using JalroRen.EvleZa;
using JalroRen.Scenarios;
using JalroRen.UI;
using System.Collections.Generic;
using UnityEngine;
using static Enums;

namespace JalroRen.Scenarios
{
    /// <summary>
    /// Subtasks advance in this order: start luggage, take luggage, one load subtask per cargo
    /// hold, then close cargo doors.
    /// </summary>
    public class OperationStage_LoadLuggage : OperationStage
    {
        /// <summary>
        /// Total bags for the stage, chosen at start by the single player or the server, and
        /// received by pure clients through Checkpoint1; both the per-hold split and the final
        /// score divide by it.
        /// </summary>
        private int bagsToLoadIn;
        private int loadedInBags;
        /// <summary>
        /// Bags currently inside the plane, added and removed through ReceiveEvent; CalculateScore
        /// averages over this list.
        /// </summary>
        private List<LuggageBag> loadedBags = new List<LuggageBag>();
        /// <summary>
        /// Counts cart spawn callbacks so that the luggage check starts once, when the count
        /// reaches bagsToLoadIn.
        /// </summary>
        private int spawned;
        /// <summary>
        /// Set by InitializeSlides in single-player or on the server, or on pure clients from the
        /// slide code in Checkpoint1; it stays null when no slide was obtained, which the monitor
        /// and UI methods check for.
        /// </summary>
        private LuggageSlide slide;
        /// <summary>
        /// Set only on the belt path, so that Complete can stop this belt's luggage check.
        /// </summary>
        private ConveyorBelt conveyorBelt;
        private List<CargoTask> cargoTasks = new List<CargoTask>();
        private string flightCode;
        private string departureTime;
        /// <summary>
        /// A luggageToLoad of zero means a random count between these bounds is used instead.
        /// </summary>
        private int minLuggageToLoad;
        private int maxLuggageToLoad;
        private int luggageToLoad;
        /// <summary>
        /// Bags waiting at the starting place, raised and lowered by ReceiveEvent; reaching zero
        /// completes the take-luggage subtask.
        /// </summary>
        private int bagsOnStartingPlace;

        private FlightTask subtask_startLuggage;
        private FlightTask subtask_takeLuggage;
        private FlightTask subtask_closeDoors;

        public OperationStage_LoadLuggage(string name, Operation operation, FlightTask flightTask, string flightCode, string departureTime, int minLuggageToLoad, int maxLuggageToLoad, int luggageToLoad) : base(name, operation, flightTask)
        {
            this.flightCode = flightCode;
            this.departureTime = departureTime;
            this.minLuggageToLoad = minLuggageToLoad;
            this.maxLuggageToLoad = maxLuggageToLoad;
            this.luggageToLoad = luggageToLoad;

            subtask_startLuggage = FlightTask.GetSubtask(SubtaskType.StartLuggage);
            subtask_takeLuggage = FlightTask.GetSubtask(SubtaskType.TakeLuggage);
            subtask_closeDoors = FlightTask.GetSubtask(SubtaskType.CloseCargoDoors);
        }

        protected override void StartStageInternal()
        {
            base.StartStageInternal();
            cargoTasks = new List<CargoTask>();

            FlightTask.Active();

            // In multiplayer the count and slides come from ServerStartStage and the Checkpoint1
            // handler instead, so the split below uses whatever bagsToLoadIn holds at this point.
            // Unity's integer Random.Range excludes the maximum, so a minimum of 5 and a maximum
            // of 10 give 5 to 9.
            if (LocalNetworkManager.GetInstance().MultiplayerEnabled == false)
            {
                //if loadluggage is set to 0, choose a random luggage number. if not 0, the luggage number is determined by loadluggage number. 
                bagsToLoadIn = luggageToLoad == 0 ? Random.Range(minLuggageToLoad, maxLuggageToLoad) : luggageToLoad;

                InitializeSlides();
                ShowFlightOnMonitors();
            }

            UpdateUI();

            Cargo[] cargos = Operation.Plane.GetCargos();
            // Each hold gets the integer share and the front hold also gets the remainder: 7 bags
            // over 2 holds gives 3 to the back and 4 to the front.
            int cargoBags = bagsToLoadIn / cargos.Length;
            foreach (var cargo in cargos)
            {
                int cb = cargoBags;
                if (cargo.GetCargoPlace() == CargoPlace.Front)
                {
                    cb += bagsToLoadIn % cargos.Length;
                }
                // Each CargoTask sets its hold's target, subscribes to the hold and activates its
                // own load subtask when it is constructed.
                cargoTasks.Add(new CargoTask(this, cargo, FlightTask, GetSubtaskType(cargo.GetCargoPlace()), cb, 0));
            }
        }

        private void InitializeSlides()
        {
            // Only single-player or the server spawns bags; pure clients learn the slide code from
            // Checkpoint1.
            if (LocalNetworkManager.GetInstance().MultiplayerEnabled == false || InstanceFinder.IsServer)
            {
                // Carts report each spawned bag through OnLuggageSpawn, while the belt reports
                // once through OnLuggagePushed.
                if (LuggageSystem.Instance.IsUsingCarts())
                {
                    slide = LuggageSystem.Instance.AddSpawnTaskCart(bagsToLoadIn, Operation.PlaneCode, OnLuggageSpawn);
                }
                else
                {
                    slide = LuggageSystem.Instance.AddSpawnTaskBelt(bagsToLoadIn, Operation.PlaneCode, departureTime, OnLuggagePushed);
                }
            }
        }

        private void UpdateUI()
        {
            // The slide code is shown as the start-luggage subtask's extra text only when a slide
            // is known.
            if (slide != null)
            {
                subtask_startLuggage.UpdateExtraTextServerCall(slide.SlideCode);
            }

            subtask_startLuggage.Active();
        }

        protected override Transform SetGPSTarget()
        {
            return LuggageSystem.Instance.GetMapPathTargetDeparture();
        }

        private SubtaskType GetSubtaskType(CargoPlace cargoPlace)
        {
            // Cargo places other than front or back log an error and map to SubtaskType.None.
            switch (cargoPlace)
            {
                case CargoPlace.Front:
                    return SubtaskType.LoadCargoFront;
                case CargoPlace.Back:
                    return SubtaskType.LoadCargoBack;
            }
            Debug.LogError("invalid cargo subtask");
            return SubtaskType.None;
        }

        private void OnLuggageSpawn(GameObject bag)
        {
            // Each bag is tagged with this plane and departure time before it is counted.
            bag.GetComponent<LuggageBag>().Initialize(Operation.Plane.GetPlaneCode(), departureTime, false);

            spawned++;
            // Equality makes the check start only on the last spawned bag; in multiplayer
            // Checkpoint4 makes clients run CompleteLuggageStart.
            if (spawned == bagsToLoadIn)
            {
                slide.StartLuggageCheck(Operation.PlaneCode);

                if (LocalNetworkManager.GetInstance().MultiplayerEnabled == true)
                {
                    ServerSyncProgress(MultiplayerStageCheckpoint.Checkpoint4, new OperationStageMultiplayerSyncManager.SyncData());
                }
                else
                {
                    CompleteLuggageStart();
                }
            }
        }

        private void OnLuggagePushed(ConveyorBelt conveyorBelt)
        {
            this.conveyorBelt = conveyorBelt;
            conveyorBelt.StartLuggageCheck(Operation.PlaneCode);

            // Same branching as OnLuggageSpawn: multiplayer goes through Checkpoint4,
            // single-player completes directly.
            if (LocalNetworkManager.GetInstance().MultiplayerEnabled == true)
            {
                ServerSyncProgress(MultiplayerStageCheckpoint.Checkpoint4, new OperationStageMultiplayerSyncManager.SyncData());
            }
            else
            {
                CompleteLuggageStart();
            }
        }

        /// <summary>
        /// Ends the start-luggage subtask and opens take-luggage.
        /// </summary>
        private void CompleteLuggageStart()
        {
            SetSubtaskState(subtask_startLuggage.GetSubtaskType(), FlightTask.TaskState.Completed);
            subtask_takeLuggage.Active();
        }

        private void ConfirmBagRemovedFromStartingPlace()
        {
            // The remaining count is shown as the take-luggage subtask's extra text.
            bagsOnStartingPlace--;
            subtask_takeLuggage.UpdateExtraTextServerCall(bagsOnStartingPlace.ToString());
            // When the starting place empties, take-luggage completes; in multiplayer Checkpoint5
            // carries the subtask type and Completed state, which clients apply through
            // SetSubtaskState.
            if (bagsOnStartingPlace == 0)
            {
                if (LocalNetworkManager.GetInstance().MultiplayerEnabled == true)
                {
                    ServerSyncProgress(MultiplayerStageCheckpoint.Checkpoint5, new OperationStageMultiplayerSyncManager.SyncData { IntFirstValue = ((int)subtask_takeLuggage.GetSubtaskType()), IntSecondValue = ((int)FlightTask.TaskState.Completed) });
                }
                else
                {
                    subtask_takeLuggage.Complete();
                    // Single-player also removes the flight's map path target here.
                    MapViewController.RemovePathTarget(FlightTask.Flight);
                }
            }
        }

        private void ConfirmBagAddedToStartingPlace()
        {
            bagsOnStartingPlace++;
            subtask_takeLuggage.UpdateExtraTextServerCall(bagsOnStartingPlace.ToString());
            // A bag put back after take-luggage completed turns that subtask into a warning; in
            // multiplayer the InWarning state travels through Checkpoint5.
            if (subtask_takeLuggage.State == FlightTask.TaskState.Completed)
            {
                if (bagsOnStartingPlace > 0)
                {
                    if (LocalNetworkManager.GetInstance().MultiplayerEnabled == true)
                    {
                        ServerSyncProgress(MultiplayerStageCheckpoint.Checkpoint5, new OperationStageMultiplayerSyncManager.SyncData { IntFirstValue = ((int)subtask_takeLuggage.GetSubtaskType()), IntSecondValue = ((int)FlightTask.TaskState.InWarning) });
                    }
                    else
                    {
                        subtask_takeLuggage.SetWarning();
                    }
                }
            }

        }

        private void ShowFlightOnMonitors()
        {
            if (slide == null)
            {
                return;
            }
            for (int i = 0; i < slide.Monitors.Length; i++)
            {
                // The departure time is converted to local time before it is displayed.
                slide.Monitors[i].ShowFlight(flightCode, TimeSystem.ConvertTimeStringToLocalTime(departureTime));
            }
        }

        private void HideFlightOnMonitors()
        {
            if (slide == null)
            {
                return;
            }
            for (int i = 0; i < slide.Monitors.Length; i++)
            {
                slide.Monitors[i].HideFlight();
            }
        }

        /// <summary>
        /// Called by every CargoTask that fills its hold; it returns until all CargoTasks report
        /// completed, then opens close-doors and starts watching the doors.
        /// </summary>
        public void CompleteLoadingIn()
        {
            foreach (var cargoTask in cargoTasks)
            {
                if (!cargoTask.IsCompleted())
                {
                    return;
                }
            }

            UIAudio.Instance.CompleteSubTask();

            subtask_closeDoors.Active();

            Operation.Plane.AddObserverToCargoDoors(CargoDoorClosed);
        }

        /// <summary>
        /// The passed value is not used; each door change re-checks all doors, completing the
        /// subtask and the whole stage when all are closed and re-activating close-doors otherwise.
        /// </summary>
        private void CargoDoorClosed(bool value)
        {
            if (Operation.Plane.AllCargoAreClosed())
            {
                subtask_closeDoors.Complete();
                Complete();
            }
            else
            {
                subtask_closeDoors.Active();
            }
        }

        /// <summary>
        /// Unsubscribes the cargo and door observers and stops whichever luggage check was started,
        /// before completing the flight task and the base stage.
        /// </summary>
        public override void Complete()
        {
            foreach (var cargoTask in cargoTasks)
            {
                cargoTask.RemoveObservers();
            }
            Operation.Plane.RemoveObserverToCargoDoors(CargoDoorClosed);

            if (slide != null)
            {
                slide.StopLuggageCheck();
            }
            if (conveyorBelt != null)
            {
                conveyorBelt.StopLuggageCheck();
            }

            FlightTask.Complete();

            UIAudio.Instance.CompleteMainTask();

            HideFlightOnMonitors();

            base.Complete();
        }

        /// <summary>
        /// Looks the subtask up by type so checkpoint handlers can set any subtask's state from
        /// synced integers.
        /// </summary>
        private void SetSubtaskState(SubtaskType subtaskType, FlightTask.TaskState taskState)
        {
            var subtask = FlightTask.GetSubtask(subtaskType);
            subtask.SetState(taskState);
        }

        /// <summary>
        /// Returns true for the four luggage events handled here and false for any other event.
        /// Load and unload events carry Cargo.LuggageEventData whose bag is added to or removed
        /// from loadedBags.
        /// </summary>
        public override bool ReceiveEvent(Enums.OperationStage operationStage, object ob = null)
        {
            switch (operationStage)
            {
                case Enums.OperationStage.Luggage_BagLoaded:
                    var ldBagData = (Cargo.LuggageEventData)ob;
                    var ldBag = ldBagData.LuggageBag;
                    loadedBags.Add(ldBag);
                    return true;
                case Enums.OperationStage.Luggage_BagUnloaded:
                    var luBagData = (Cargo.LuggageEventData)ob;
                    var luBag = luBagData.LuggageBag;
                    // List.Remove drops the first matching entry and does nothing when the bag is
                    // not in the list.
                    loadedBags.Remove(luBag);
                    return true;
                case Enums.OperationStage.Luggage_BagRemovedFromStartingPlace:
                    ConfirmBagRemovedFromStartingPlace();
                    return true;
                case Enums.OperationStage.Luggage_BagAddedToStartingPlace:
                    ConfirmBagAddedToStartingPlace();
                    return true;
                default:
                    return false;
            }
        }

        protected override void SetOperationScore()
        {
            operationScore = new OperationScore(ScoreSystemOperation.LoadLuggage);
        }

        protected override void CalculateScore()
        {
            float healthPoints = 0;
            float wetnessPoints = 0;

            foreach (var luggage in loadedBags)
            {
                healthPoints += luggage.GetHealth();
                wetnessPoints += luggage.GetWetnessInside();
            }

            // Two bags with health 8 and wetness 4 each give health 16 and wetness 8, so (160 + 8)
            // / 2 / 2 = 42.
            float bagsPoints = ((healthPoints * 10f) + wetnessPoints) / loadedBags.Count / 2;
            operationScore.SetActionPoints(ScoreSystemAction.Luggage_BagsLoaded, (int)bagsPoints);
            var bagsScoreData = operationScore.GetActionScoreData(ScoreSystemAction.Luggage_BagsLoaded);
            // If no score data exists for the action, the unscaled points stay as set.
            if (bagsScoreData == null)
            {
                return;
            }

            //Reduce the points because not all bags were loaded in
            float newBagsPoints = Mathf.Floor(bagsScoreData.points * loadedBags.Count) / (float)bagsToLoadIn;
            // The reported points are scaled by loaded over expected bags: 42 points with 2 of 4
            // bags loaded gives floor(84) / 4 = 21.
            operationScore.SetActionPoints(ScoreSystemAction.Luggage_BagsLoaded, (int)newBagsPoints);
        }


        /// <summary>
        /// Server counterpart of the single-player start: it picks the count and sets up slides and
        /// monitors, then broadcasts the count and slide code (an empty string when there is no
        /// slide) in Checkpoint1 before base.ServerStartStage runs.
        /// </summary>
        [Server]
        protected override void ServerStartStage()
        {
            //if loadluggage is set to 0, choose a random luggage number. if not 0, the luggage number is determined by loadluggage number. 
            bagsToLoadIn = luggageToLoad == 0 ? Random.Range(minLuggageToLoad, maxLuggageToLoad) : luggageToLoad;

            InitializeSlides();

            ShowFlightOnMonitors();

            ServerSyncProgress(MultiplayerStageCheckpoint.Checkpoint1, new OperationStageMultiplayerSyncManager.SyncData { IntFirstValue = bagsToLoadIn, StringValue = slide != null ? slide.SlideCode : "" });

            base.ServerStartStage();
        }

        /// <summary>
        /// Only clients register handlers; Checkpoint2 and Checkpoint3 carry a hold's remaining
        /// count and subtask type, Checkpoint4 completes luggage start, and Checkpoint5 carries a
        /// subtask type and state.
        /// </summary>
        protected override void SetupCheckpointActions()
        {
            base.SetupCheckpointActions();
            if (InstanceFinder.IsClient)
            {
                observerCheckpointActionsLookup.Add(MultiplayerStageCheckpoint.Checkpoint1, MultiplayerInitBagsToLoadAndSlidesClient);
                observerCheckpointActionsLookup.Add(MultiplayerStageCheckpoint.Checkpoint2, MultiplayerBagLoadedInPlaneClient);
                observerCheckpointActionsLookup.Add(MultiplayerStageCheckpoint.Checkpoint3, MultiplayerBagUnloadedFromPlaneClient);
                observerCheckpointActionsLookup.Add(MultiplayerStageCheckpoint.Checkpoint4, MultiplayerCompleteLuggageStartClient);
                observerCheckpointActionsLookup.Add(MultiplayerStageCheckpoint.Checkpoint5, MultiplayerCompleteSubtaskClient);
            }
        }

        [Client]
        private void MultiplayerInitBagsToLoadAndSlidesClient(OperationStageMultiplayerSyncManager.SyncData syncData)
        {
            // A host already holds these values from ServerStartStage, so only pure clients
            // overwrite them.
            if (InstanceFinder.IsClientOnly)
            {
                bagsToLoadIn = syncData.IntFirstValue;

                slide = LuggageSystem.Instance.GetSlide(syncData.StringValue);
            }
        }

        [Client]
        private void MultiplayerBagLoadedInPlaneClient(OperationStageMultiplayerSyncManager.SyncData syncData)
        {
            int value = syncData.IntFirstValue;
            SubtaskType subtaskType = (SubtaskType)syncData.IntSecondValue;

            // Routes the update to the CargoTask whose load subtask matches the synced type.
            foreach (var cargoTask in cargoTasks)
            {
                if (cargoTask.SubtaskType == subtaskType)
                {
                    cargoTask.BagLoadedInPlaneInternal(value);
                }
            }
        }

        [Client]
        private void MultiplayerBagUnloadedFromPlaneClient(OperationStageMultiplayerSyncManager.SyncData syncData)
        {
            int value = syncData.IntFirstValue;
            SubtaskType subtaskType = (SubtaskType)syncData.IntSecondValue;

            foreach (var cargoTask in cargoTasks)
            {
                if (cargoTask.SubtaskType == subtaskType)
                {
                    cargoTask.BagUnloadedFromPlaneInternal(value);
                }
            }
        }

        [Client]
        private void MultiplayerCompleteLuggageStartClient(OperationStageMultiplayerSyncManager.SyncData syncData)
        {
            CompleteLuggageStart();
        }

        [Client]
        private void MultiplayerCompleteSubtaskClient(OperationStageMultiplayerSyncManager.SyncData syncData)
        {
            SetSubtaskState((SubtaskType)syncData.IntFirstValue, (FlightTask.TaskState)syncData.IntSecondValue);
        }

        /// <summary>
        /// One per cargo hold: it holds the hold's target bag count, mirrors the hold's progress on
        /// its load subtask and reports completion to the owning stage.
        /// </summary>
        private class CargoTask
        {
            public SubtaskType SubtaskType { get { return subtaskType; } }

            private OperationStage_LoadLuggage owner;

            private Cargo cargo;
            private FlightTask task;
            private SubtaskType subtaskType;

            private int luggageToLoad;
            private int loadedLuggage;

            private bool completed;

            public bool IsCompleted()
            {
                return completed;
            }

            public CargoTask(OperationStage_LoadLuggage owner, Cargo cargo, FlightTask task, SubtaskType subtaskType, int luggageToLoad, int loadedLuggage)
            {
                this.owner = owner;
                this.cargo = cargo;
                this.task = task;
                this.luggageToLoad = luggageToLoad;
                this.loadedLuggage = loadedLuggage;
                this.subtaskType = subtaskType;

                // The target is also pushed to the hold itself.
                cargo.SetLuggagesToLoad(luggageToLoad);

                // Raw cargo observers are attached only in single-player or on the server; clients
                // get the same updates through Checkpoint2 and Checkpoint3. Both handlers go on
                // the same load observer, so each notification runs both.
                if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
                {
                    if (InstanceFinder.IsServer)
                    {
                        cargo.AddToLoadObserver(BagLoadedInPlane);
                        cargo.AddToLoadObserver(BagUnloadedFromPlane);
                    }
                }
                else
                {
                    cargo.AddToLoadObserver(BagLoadedInPlane);
                    cargo.AddToLoadObserver(BagUnloadedFromPlane);
                }

                // Shows progress as "loaded/target", starting from the loadedLuggage passed in.
                task.GetSubtask(subtaskType).UpdateExtraTextServerCall(loadedLuggage.ToString() + "/" + luggageToLoad.ToString());
                task.GetSubtask(subtaskType).Active();
            }

            public void AddLuggagesToLoad(int value)
            {
                cargo.AddLuggagesToLoad(value);
            }

            /// <summary>
            /// Mirrors the registration conditions in the constructor so that the same handlers are
            /// removed.
            /// </summary>
            public void RemoveObservers()
            {
                if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
                {
                    if (InstanceFinder.IsServer)
                    {
                        cargo.RemoveToLoadObserver(BagLoadedInPlane);
                        cargo.RemoveToLoadObserver(BagUnloadedFromPlane);
                    }
                }
                else
                {
                    cargo.RemoveToLoadObserver(BagLoadedInPlane);
                    cargo.RemoveToLoadObserver(BagUnloadedFromPlane);
                }
            }

            private void BagLoadedInPlane(int value)
            {
                if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
                {
                    // In multiplayer the value and subtask type are sent as Checkpoint2, whose
                    // client handler runs BagLoadedInPlaneInternal.
                    owner.ServerSyncProgress(MultiplayerStageCheckpoint.Checkpoint2, new OperationStageMultiplayerSyncManager.SyncData { IntFirstValue = value, IntSecondValue = ((int)subtaskType) });
                }
                else
                {
                    BagLoadedInPlaneInternal(value);
                }
            }

            public void BagLoadedInPlaneInternal(int value)
            {
                // The value is taken as bags still to load: a target of 4 and a value of 1 give 3
                // loaded and "3/4".
                loadedLuggage = luggageToLoad - value;

                task.GetSubtask(subtaskType).UpdateExtraTextServerCall(loadedLuggage.ToString() + "/" + luggageToLoad.ToString());

                // Completes once loaded reaches the target, which means the value is zero or
                // below, then asks the owner to check all holds.
                if (luggageToLoad <= loadedLuggage)
                {
                    completed = true;
                    UIAudio.Instance.CompleteSubTask();
                    task.GetSubtask(subtaskType).Complete();
                    owner.CompleteLoadingIn();
                }
            }

            private void BagUnloadedFromPlane(int value)
            {
                if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
                {
                    owner.ServerSyncProgress(MultiplayerStageCheckpoint.Checkpoint3, new OperationStageMultiplayerSyncManager.SyncData { IntFirstValue = value, IntSecondValue = ((int)subtaskType) });
                }
                else
                {
                    BagUnloadedFromPlaneInternal(value);
                }
            }

            public void BagUnloadedFromPlaneInternal(int value)
            {
                // Same remaining-count conversion as in BagLoadedInPlaneInternal.
                loadedLuggage = luggageToLoad - value;

                task.GetSubtask(subtaskType).UpdateExtraTextServerCall(loadedLuggage.ToString() + "/" + luggageToLoad.ToString());

                // Only a hold that had completed reverts: completion is cleared, its subtask is
                // warned, the door observer is removed so door changes no longer reach
                // CargoDoorClosed, and the flight task's subtask at index 4 is deactivated.
                if (completed && luggageToLoad != loadedLuggage)
                {
                    completed = false;
                    task.GetSubtask(subtaskType).SetWarning();
                    owner.Operation.Plane.RemoveObserverToCargoDoors(owner.CargoDoorClosed);
                    owner.FlightTask.SubTasks[4].Deactivate();
                }
            }
        }
    }
}
