/*
 * Runs the luggage-unloading stage. Each cargo hold is opened and emptied, the bags are carried to
 * the terminal, and the cargo doors are optionally closed again, with FlightTask subtasks
 * mirroring each step. Luggage events arrive through ReceiveEvent and update per-hold CargoTask
 * records and the remaining-bag counter. In single-player each change is applied locally. In
 * multiplayer it is sent through ServerSyncProgress under a checkpoint and applied on clients by
 * the handlers registered in SetupCheckpointActions. The stage completes once every bag is
 * delivered and, when closeDoor is set, all cargo doors are closed. Completion also scores the
 * delivered bags and checks an achievement.
 */
using FishNet;
using FishNet.Managing;
using FishNet.Object;
using JalroRen.UI;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace JalroRen.Scenarios
{
    public class OperationStage_UnloadLuggage : OperationStage
    {
        /// <summary>
        /// The number of bags to unload. Single-player takes it from StartLuggageUnloading;
        /// multiplayer clients receive it on Checkpoint1.
        /// </summary>
        int totalBags = 0;
        /// <summary>
        /// Bags still to be delivered. It is copied from totalBags at start and counts down as bags
        /// reach the terminal.
        /// </summary>
        int bags = 1;

        FlightTask subTasks_unloadBags;
        FlightTask subTasks_closeCargoDoors;

        string arrivalTime;
        bool closeDoor = false;

        int luggageCount;

        List<CargoTask> cargoTasks = new List<CargoTask>();

        /// <summary>
        /// Bags that reached the terminal. Both the achievement check and the score calculation
        /// read this list.
        /// </summary>
        List<LuggageBag> loadedToTerminalBags = new List<LuggageBag>();

        int bagsInCargoFront;
        int bagsInCargoBack;

        /// <summary>
        /// Pairs one cargo hold with its open-door and take-luggage subtasks. It translates the
        /// general subtask types OpenCargoDoor and TakeLuggage into that hold's own subtasks.
        /// </summary>
        class CargoTask
        {
            public Enums.CargoPlace CargoPlace { get; }
            /// <summary>
            /// Starts at zero and goes up for each bag loaded into the hold and down for each bag
            /// taken out. It is shown as the take-luggage subtask's extra text.
            /// </summary>
            public int BagsInCargo { get; set; }

            FlightTask subTask_openCargoDoor;
            FlightTask subTasks_takeLuggage;



            /// <summary>
            /// Returns the type reported by the hold's own subtask. For the back hold, TakeLuggage
            /// resolves to the subtask fetched as TakeLuggageCargoBack. This is how Checkpoint5
            /// carries a hold-specific type.
            /// </summary>
            public Enums.SubtaskType GetSpecifiedSubtaskType(Enums.SubtaskType generalSubtaskType)
            {
                return GetSubtask(generalSubtaskType).GetSubtaskType();
            }
            /// <summary>
            /// The hold-specific subtasks are looked up once here. A hold other than Front or Back
            /// throws SwitchExpressionException.
            /// </summary>
            public CargoTask(Enums.CargoPlace cargoPlace, FlightTask flightTask)
            {
                this.CargoPlace = cargoPlace;
                this.subTask_openCargoDoor = flightTask.GetSubtask(GetOpenCargoDoorSubtask(cargoPlace));
                this.subTasks_takeLuggage = flightTask.GetSubtask(GetTakeLuggageSubtask(cargoPlace));
            }

            public void Activate(Enums.SubtaskType subtaskType)
            {
                GetSubtask(subtaskType).Active();
            }
            public void Complete(Enums.SubtaskType subtaskType)
            {
                GetSubtask(subtaskType).Complete();
            }

            public void SetWarning(Enums.SubtaskType subtaskType)
            {
                GetSubtask(subtaskType).SetWarning();
            }

            public void UpdateExtraTextServerCall(Enums.SubtaskType subtaskType, string text)
            {
                GetSubtask(subtaskType).UpdateExtraTextServerCall(text);
            }

            public FlightTask.TaskState GetSubtaskState(Enums.SubtaskType subtaskType)
            {
                return GetSubtask(subtaskType).State;
            }

            Enums.SubtaskType GetOpenCargoDoorSubtask(Enums.CargoPlace cargoPlace)
            {
                return cargoPlace switch
                {
                    Enums.CargoPlace.Front => Enums.SubtaskType.OpenCargoDoorFront,
                    Enums.CargoPlace.Back => Enums.SubtaskType.OpenCargoDoorBack,
                    _ => throw new System.Runtime.CompilerServices.SwitchExpressionException(cargoPlace),
                };
            }

            Enums.SubtaskType GetTakeLuggageSubtask(Enums.CargoPlace cargoPlace)
            {
                return cargoPlace switch
                {
                    Enums.CargoPlace.Front => Enums.SubtaskType.TakeLuggageCargoFront,
                    Enums.CargoPlace.Back => Enums.SubtaskType.TakeLuggageCargoBack,
                    _ => throw new System.Runtime.CompilerServices.SwitchExpressionException(cargoPlace),
                };
            }

            /// <summary>
            /// Only OpenCargoDoor and TakeLuggage resolve. Any other type returns null, which the
            /// wrapper methods above would then dereference.
            /// </summary>
            FlightTask GetSubtask(Enums.SubtaskType subtaskType)
            {
                return subtaskType switch
                {
                    Enums.SubtaskType.OpenCargoDoor => subTask_openCargoDoor,
                    Enums.SubtaskType.TakeLuggage => subTasks_takeLuggage,
                    _ => null
                };
            }
        }

        /// <summary>
        /// The unload and close-doors subtasks are resolved once at construction and reused for the
        /// stage's lifetime.
        /// </summary>
        public OperationStage_UnloadLuggage(string name, Operation operation, FlightTask flightTask, string arrivalTime, bool closeDoor, int luggageCount) : base(name, operation, flightTask)
        {
            this.arrivalTime = arrivalTime;
            this.closeDoor = closeDoor;
            this.luggageCount = luggageCount;

            subTasks_unloadBags = FlightTask.GetSubtask(Enums.SubtaskType.UnloadLuggage);
            subTasks_closeCargoDoors = FlightTask.GetSubtask(Enums.SubtaskType.CloseCargoDoors);
        }
        protected override void StartStageInternal()
        {
            base.StartStageInternal();
            // Only single-player starts unloading here. In multiplayer the server starts it in
            // ServerStartStage and sends the count on Checkpoint1.
            if (LocalNetworkManager.GetInstance().MultiplayerEnabled == false)
            {
                totalBags = Operation.Plane.StartLuggageUnloading(luggageCount);
            }

            bags = totalBags;
            FlightTask.Active();
            // One CargoTask is built per cargo the plane reports, and each hold's open-door
            // subtask is activated so the player knows to open it.
            foreach (var cargo in Operation.Plane.GetCargos())
            {
                CargoTask cargoTask = new CargoTask(cargo.GetCargoPlace(), FlightTask);
                cargoTasks.Add(cargoTask);
                cargoTask.Activate(Enums.SubtaskType.OpenCargoDoor);
            }
            // Progress text shows delivered/total, so it begins at "0/N".
            subTasks_unloadBags.UpdateExtraTextServerCall("0/" + totalBags);

            // In multiplayer only the server watches the cargo doors. Door changes are evaluated
            // once and broadcast on Checkpoint3 or Checkpoint6.
            if (LocalNetworkManager.GetInstance().MultiplayerEnabled == true)
            {
                if (InstanceFinder.IsServer == false)
                {
                    return;
                }

                if (closeDoor)
                {
                    Operation.Plane.AddObserverToCargoDoors(CargoDoorClosed);
                }
            }
            else
            {
                if (closeDoor)
                {
                    Operation.Plane.AddObserverToCargoDoors(CargoDoorClosed);
                }
            }
        }

        /// <summary>
        /// The GPS marker points at the plane's vertical rotator transform.
        /// </summary>
        protected override Transform SetGPSTarget()
        {
            return Operation.Plane.GetVerticalRotator();
        }

        /// <summary>
        /// In multiplayer the new remaining count is sent on Checkpoint2, and clients apply it in
        /// ClientBagsCountChangedMultiplayer.
        /// </summary>
        void UpdateBagsCount(int value)
        {
            if (LocalNetworkManager.GetInstance().MultiplayerEnabled == true)
            {
                var syncData = new OperationStageMultiplayerSyncManager.SyncData() { IntFirstValue = value };
                ServerSyncProgress(Enums.MultiplayerStageCheckpoint.Checkpoint2, syncData);
            }
            else
            {
                UpdateBagsCountInternal();
            }
        }

        /// <summary>
        /// Shows delivered over total. With totalBags 12 and bags 5, the text is "7/12". At zero it
        /// clears the map path and completes the unload subtask. It then completes the stage if the
        /// doors are closed or closing is not required; otherwise it plays the subtask sound and
        /// waits for CargoDoorClosed.
        /// </summary>
        void UpdateBagsCountInternal()
        {
            subTasks_unloadBags.UpdateExtraTextServerCall((totalBags - bags).ToString() + "/" + totalBags);
            if (bags == 0)
            {
                MapViewController.RemovePathTarget(FlightTask.Flight);
                subTasks_unloadBags.Complete();
                if (Operation.Plane.AllCargoAreClosed() || closeDoor == false)
                {
                    Complete();
                }
                else
                {
                    UIAudio.Instance.CompleteSubTask();
                }
            }
        }
        /// <summary>
        /// The callback argument is not read; the whole plane state is rechecked. All doors closed
        /// with no luggage left completes the close-doors subtask (Checkpoint3). Any other state
        /// reactivates it (Checkpoint6), so reopening a door undoes that progress.
        /// </summary>
        void CargoDoorClosed(bool value)
        {
            if (Operation.Plane.AllCargoAreClosed() == true && Operation.Plane.GetCurrentLuggageCount() <= 0)
            {
                if (LocalNetworkManager.GetInstance().MultiplayerEnabled == true)
                {
                    ServerSyncProgress(Enums.MultiplayerStageCheckpoint.Checkpoint3);
                }
                else
                {
                    CompleteCloseCargoDoors();
                }
            }
            else
            {
                if (LocalNetworkManager.GetInstance().MultiplayerEnabled == true)
                {
                    ServerSyncProgress(Enums.MultiplayerStageCheckpoint.Checkpoint6);
                }
                else
                {
                    RevertCompletionOfCloseCargoDoors();
                }

            }
        }

        /// <summary>
        /// Whichever finishes last, the bag delivery or the door closing, completes the stage. The
        /// other path only plays the subtask sound.
        /// </summary>
        void CompleteCloseCargoDoors()
        {
            subTasks_closeCargoDoors.Complete();
            if (subTasks_unloadBags.State == FlightTask.TaskState.Completed)
            {
                Complete();
            }
            else
            {
                UIAudio.Instance.CompleteSubTask();
            }
        }

        void RevertCompletionOfCloseCargoDoors()
        {
            subTasks_closeCargoDoors.Active();
        }

        /// <summary>
        /// The door observer is removed only when closeDoor is set, because only then was it added
        /// at start.
        /// </summary>
        public override void Complete()
        {
            if (closeDoor == true)
            {
                Operation.Plane.RemoveObserverToCargoDoors(CargoDoorClosed);
            }
            Operation.Plane.StopLuggageUnloading();
            FlightTask.Complete();
            UIAudio.Instance.CompleteMainTask();
            CheckAchivement();
            base.Complete();
        }


        /// <summary>
        /// Handled luggage events return true. Unlisted events return false without consulting the
        /// base class.
        /// </summary>
        public override bool ReceiveEvent(Enums.OperationStage operationStage, object ob = null)
        {
            switch (operationStage)
            {
                case Enums.OperationStage.Luggage_BagsLoadedToTerminal:
                    // A payload that is not a LuggageBag is ignored, but the event still counts as
                    // handled.
                    if (ob != null)
                    {
                        var luggageBag = ob as LuggageBag;
                        if (luggageBag != null)
                        {
                            loadedToTerminalBags.Add(luggageBag);
                            bags--;
                            UpdateBagsCount(bags);
                        }
                    }
                    return true;
                // Adds the bags to the delivered list used for scoring. The remaining count and
                // the subtask text are not changed here.
                case Enums.OperationStage.Luggage_CheatAllBagsLoadedToTerminal:
                    if (ob != null)
                    {
                        var allBags = ob as List<LuggageBag>;
                        if (allBags != null)
                        {
                            loadedToTerminalBags.AddRange(allBags);
                        }
                    }
                    return true;
                case Enums.OperationStage.Luggage_CargoDoorOpened:
                    // Direct cast: the payload for these three events must be a
                    // Cargo.LuggageEventData, or the cast throws.
                    var cargoEventData = (Cargo.LuggageEventData)ob;
                    ConfirmCargoDoorOpened(cargoEventData.CargoPlace);
                    return true;
                case Enums.OperationStage.Luggage_BagLoaded:
                    var cargoEventData2 = (Cargo.LuggageEventData)ob;
                    ConfirmLuggageBagLoadedToCargo(cargoEventData2.CargoPlace);
                    return true;
                case Enums.OperationStage.Luggage_BagUnloaded:
                    var cargoEventData3 = (Cargo.LuggageEventData)ob;
                    ConfirmLuggageBagUnloadedFromCargo(cargoEventData3.CargoPlace);
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// In multiplayer the hold is sent as an int on Checkpoint4, and clients cast it back in
        /// ClientCargoDoorsOpenedMultiplayer.
        /// </summary>
        void ConfirmCargoDoorOpened(Enums.CargoPlace cargoPlace)
        {
            if (LocalNetworkManager.GetInstance().MultiplayerEnabled == true)
            {
                var serializedData = new OperationStageMultiplayerSyncManager.SyncData() { IntFirstValue = (int)cargoPlace };
                ServerSyncProgress(Enums.MultiplayerStageCheckpoint.Checkpoint4, serializedData);
            }
            else
            {
                ConfirmCargoDoorOpenedInternal(cargoPlace);
            }
        }

        /// <summary>
        /// Completes the hold's open-door subtask and activates its take-luggage subtask unless
        /// that is already completed. The first door opened also activates the overall unload
        /// subtask and points the map path at the arrival luggage target.
        /// </summary>
        void ConfirmCargoDoorOpenedInternal(Enums.CargoPlace cargoPlace)
        {
            var task = GetCargoTask(cargoPlace);
            task.Complete(Enums.SubtaskType.OpenCargoDoor);
            if (task.GetSubtaskState(Enums.SubtaskType.TakeLuggage) != FlightTask.TaskState.Completed)
            {
                task.Activate(Enums.SubtaskType.TakeLuggage);
            }
            if (subTasks_unloadBags.State == FlightTask.TaskState.NotActive)
            {
                subTasks_unloadBags.Active();
                MapViewController.SetPathTarget(LuggageSystem.Instance.GetMapPathTargetArrival(), FlightTask.Flight);
            }
        }

        /// <summary>
        /// Decrements the hold's count and refreshes its text. Take-luggage completes only when the
        /// count reaches exactly zero; multiplayer sends the hold-specific type plus Completed on
        /// Checkpoint5.
        /// </summary>
        void ConfirmLuggageBagUnloadedFromCargo(Enums.CargoPlace cargoPlace)
        {
            Enums.SubtaskType specifiedSubtaskType = Enums.SubtaskType.TakeLuggage;
            var task = GetCargoTask(cargoPlace);
            task.BagsInCargo--;
            task.UpdateExtraTextServerCall(specifiedSubtaskType,task.BagsInCargo.ToString());
            if (task.BagsInCargo == 0)
            {
                if (LocalNetworkManager.GetInstance().MultiplayerEnabled == true)
                {
                    var serializedData = new OperationStageMultiplayerSyncManager.SyncData() { IntFirstValue = (int)task.GetSpecifiedSubtaskType(specifiedSubtaskType), IntSecondValue = (int)FlightTask.TaskState.Completed };
                    ServerSyncProgress(Enums.MultiplayerStageCheckpoint.Checkpoint5, serializedData);
                }
                else
                {
                    task.Complete(specifiedSubtaskType);
                }
            }
        }
        /// <summary>
        /// A bag put back into a hold whose take-luggage subtask was already completed moves that
        /// subtask to InWarning. Multiplayer sends that state on Checkpoint5.
        /// </summary>
        void ConfirmLuggageBagLoadedToCargo(Enums.CargoPlace cargoPlace)
        {
            Enums.SubtaskType specifiedSubtaskType = Enums.SubtaskType.TakeLuggage;
            var task = GetCargoTask(cargoPlace);
            task.BagsInCargo++;
            task.UpdateExtraTextServerCall(specifiedSubtaskType,task.BagsInCargo.ToString());
            if (task.GetSubtaskState(specifiedSubtaskType) == FlightTask.TaskState.Completed && task.BagsInCargo > 0)
            {
                if (LocalNetworkManager.GetInstance().MultiplayerEnabled == true)
                {
                    var serializedData = new OperationStageMultiplayerSyncManager.SyncData() { IntFirstValue = (int)task.GetSpecifiedSubtaskType(specifiedSubtaskType), IntSecondValue = (int)FlightTask.TaskState.InWarning };
                    ServerSyncProgress(Enums.MultiplayerStageCheckpoint.Checkpoint5, serializedData);
                }
                else
                {
                    task.SetWarning(specifiedSubtaskType);
                }
            }
        }

        /// <summary>
        /// Linear search over the holds. It returns null when no CargoTask exists for the place,
        /// and the callers dereference the result without checking.
        /// </summary>
        CargoTask GetCargoTask(Enums.CargoPlace cargoPlace)
        {
            foreach (CargoTask item in cargoTasks)
            {
                if (item.CargoPlace == cargoPlace)
                {
                    return item;
                }
            }

            return null;
        }
        /// <summary>
        /// Applies a Checkpoint5 state by looking up the hold-specific subtask on the main
        /// FlightTask.
        /// </summary>
        void SetSubtaskState(Enums.SubtaskType subtaskType, FlightTask.TaskState taskState)
        {
            FlightTask.GetSubtask(subtaskType).SetState(taskState);
        }

        protected override void SetOperationScore()
        {
            operationScore = new OperationScore(Enums.ScoreSystemOperation.UnloadLuggage);
        }
        /// <summary>
        /// Unlocks the achievement only if no delivered bag was destroyed. An empty list also
        /// unlocks it.
        /// </summary>
        void CheckAchivement()
        {
            foreach (var item in loadedToTerminalBags)
            {
                if (item.GetWasDestroyed())
                {
                    return;
                }
            }
            PlatformManager.GetInstance().UnlockAchievement(Enums.Achievement.ACH_CAREFULL_HAND);
        }
        protected override void CalculateScore()
        {
            // Destroyed bags add wetness but no health. Example: two bags with health 8 and 6 and
            // wetness 4 and 2 give (14*10+6)/2/2 = 36.5, stored as 36.
            float totalHealth = 0;
            float totalWetness = 0;
            foreach (var item in loadedToTerminalBags)
            {
                if (item.GetWasDestroyed() == false)
                {
                    totalHealth += item.GetHealth();
                }
                totalWetness += item.GetWetnessInside();
            }
            float bagsCondition = (totalHealth * 10 + totalWetness) / loadedToTerminalBags.Count / 2;
            operationScore.SetActionPoints(Enums.ScoreSystemAction.Luggage_BagsLoaded, (int)bagsCondition);
            var bagsPointsAction = operationScore.GetActionScoreData(Enums.ScoreSystemAction.Luggage_BagsLoaded);
            if (bagsPointsAction == null)
            {
                return;
            }
            // The stored points are read back and scaled by delivered over total. With 36 points,
            // 2 delivered and 4 total, floor(72)/4 = 18.
            var bagPoints = (Mathf.Floor(bagsPointsAction.points * loadedToTerminalBags.Count)) / (float)totalBags;
            operationScore.SetActionPoints(Enums.ScoreSystemAction.Luggage_BagsLoaded, (int)bagPoints);
        }

        protected override void ServerStartStage()
        {
            // The server starts unloading and broadcasts the bag count on Checkpoint1 before the
            // base start logic runs.
            int bagsAmount = Operation.Plane.StartLuggageUnloading(luggageCount);
            var syncData = new OperationStageMultiplayerSyncManager.SyncData() { IntFirstValue = bagsAmount };
            ServerSyncProgress(Enums.MultiplayerStageCheckpoint.Checkpoint1, syncData);

            base.ServerStartStage();
        }

        protected override void SetupCheckpointActions()
        {
            base.SetupCheckpointActions();
            // Only observer handlers are registered here. Every checkpoint this stage raises has a
            // matching client handler.
            if (InstanceFinder.IsClient == true)
            {
                observerCheckpointActionsLookup.Add(Enums.MultiplayerStageCheckpoint.Checkpoint1, MultiplayerSetTotalBagsToUnloadInClient);
                observerCheckpointActionsLookup.Add(Enums.MultiplayerStageCheckpoint.Checkpoint2, ClientBagsCountChangedMultiplayer);
                observerCheckpointActionsLookup.Add(Enums.MultiplayerStageCheckpoint.Checkpoint3, ClientCompleteCloseCargoDoorsMultiplayer);
                observerCheckpointActionsLookup.Add(Enums.MultiplayerStageCheckpoint.Checkpoint6, ClientRevertCompletionOfCloseCargoDoorsMultiplayer);
                observerCheckpointActionsLookup.Add(Enums.MultiplayerStageCheckpoint.Checkpoint4, ClientCargoDoorsOpenedMultiplayer);
                observerCheckpointActionsLookup.Add(Enums.MultiplayerStageCheckpoint.Checkpoint5, ClientSetSubtaskStateMultiplayer);

            }
        }

        [Client]
        void MultiplayerSetTotalBagsToUnloadInClient(OperationStageMultiplayerSyncManager.SyncData obj)
        {
            totalBags = obj.IntFirstValue;
        }

        [Client]
        void ClientBagsCountChangedMultiplayer(OperationStageMultiplayerSyncManager.SyncData obj)
        {
            // The client takes the server's remaining count as authoritative, then refreshes the
            // text and completion checks.
            bags = obj.IntFirstValue;
            UpdateBagsCountInternal();
        }

        [Client]
        void ClientCompleteCloseCargoDoorsMultiplayer(OperationStageMultiplayerSyncManager.SyncData obj)
        {
            CompleteCloseCargoDoors();
        }

        [Client]
        void ClientRevertCompletionOfCloseCargoDoorsMultiplayer(OperationStageMultiplayerSyncManager.SyncData obj)
        {
            RevertCompletionOfCloseCargoDoors();
        }

        [Client]
        void ClientCargoDoorsOpenedMultiplayer(OperationStageMultiplayerSyncManager.SyncData obj)
        {
            ConfirmCargoDoorOpenedInternal((Enums.CargoPlace)obj.IntFirstValue);
        }

        [Client]
        void ClientSetSubtaskStateMultiplayer(OperationStageMultiplayerSyncManager.SyncData obj)
        {
            SetSubtaskState((Enums.SubtaskType)obj.IntFirstValue, (FlightTask.TaskState)obj.IntSecondValue);
        }
    }
}
