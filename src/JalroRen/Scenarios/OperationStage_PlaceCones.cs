/*
 * Runs a ground-crew stage in which players place bollards around the plane, place wheel chocks
 * and insert the bypass pin, finishing once all three subtasks are complete. Placement lists on
 * the plane are observed, and each change yields a count. In single player the count goes straight
 * to the matching Internal check. In multiplayer only the server observes the lists, and the count
 * is sent through ServerSyncProgress under Checkpoint1 or Checkpoint2. The client handlers
 * registered for those checkpoints then feed it to the same Internal checks. The bypass pin is
 * finished through ReceiveEvent instead of an observer.
 */
using FishNet;
using JalroRen.UI;
using System.Collections.Generic;
using UnityEngine;

namespace JalroRen.Scenarios
{
    public class OperationStage_PlaceCones : OperationStage
    {
        /// <summary>
        /// Replaced at stage start by the number of bollard places on the plane, so the constructor
        /// argument only matters until then.
        /// </summary>
        int bollardsToPlace;
        int chocksToPlace;
        private FlightTask bypassPinTask;

        /// <summary>
        /// Real-time stamp taken at stage start; CheckTime compares against it for the achievement
        /// window in seconds.
        /// </summary>
        private float startTime;
        private float timeToUnlockAcivement = 60f;

        public OperationStage_PlaceCones(string name, Operation operation, FlightTask flightTask, int bollardsToPlace, int chocksToPlace) : base(name, operation, flightTask)
        {
            bypassPinTask = flightTask.GetSubtask(Enums.SubtaskType.PlaceConesBypassPin);
            this.bollardsToPlace = bollardsToPlace;
            this.chocksToPlace = chocksToPlace;
        }

        protected override void StartStageInternal()
        {
            base.StartStageInternal();

            // Overrides the constructor value so the target always matches the plane in use.
            bollardsToPlace = Operation.Plane.AllBollardPlaces.Length;

            FlightTask.Active();
            
            // SubTasks[0] tracks bollards and SubTasks[1] tracks chocks throughout this class; the
            // bollard counter text starts at "0/N".
            FlightTask.SubTasks[0].Active();
            FlightTask.SubTasks[0].UpdateExtraTextServerCall("0/" + bollardsToPlace.ToString());

            FlightTask.SubTasks[1].Active();

            bypassPinTask.Active();

            // Observers are attached only where counting is authoritative: on the server in
            // multiplayer, or locally in single player.
            if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
            {
                if (InstanceFinder.IsServer)
                {
                    Operation.Plane.PlacedBollards.AddObserver(CheckBollards);
                    Operation.Plane.PlacedChocks.AddObserver(CheckChocks);
                }
            }
            else
            {
                Operation.Plane.PlacedBollards.AddObserver(CheckBollards);
                Operation.Plane.PlacedChocks.AddObserver(CheckChocks);
            }


            // Enables the bypass pin interaction; ReceiveEvent disables it again once the pin
            // event arrives.
            Operation.Plane.GetBypassInteraction().GetComponent<BoxCollider>().enabled = true;

            Operation.Plane.BollardsParent.gameObject.SetActive(true);

            for (int i = 0; i < Operation.Plane.placeChocksInteractionTrigger.Length; i++)
            {
                Operation.Plane.placeChocksInteractionTrigger[i].SetActive(true);
            }

            // Recorded last, so the achievement timer starts after all setup above.
            startTime = Time.realtimeSinceStartup;
        }

        protected override Transform SetGPSTarget()
        {
            return Operation.Plane.GetVerticalRotator();
        }

        private void CheckBollards(List<BollardPlace> value)
        {
            // Only the count is forwarded, not the list itself; in multiplayer it travels in
            // IntFirstValue.
            int bollardPlacesCount = value.Count;
            if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
            {
                OperationStageMultiplayerSyncManager.SyncData syncData = new OperationStageMultiplayerSyncManager.SyncData() { IntFirstValue = bollardPlacesCount };
                ServerSyncProgress(Enums.MultiplayerStageCheckpoint.Checkpoint1, syncData);
            }
            else
            {
                CheckBollardsInternal(bollardPlacesCount);
            }
        }

        private void CheckBollardsInternal(int bollardPlacesCount)
        {
            FlightTask.SubTasks[0].UpdateExtraTextServerCall(bollardPlacesCount.ToString() + "/" + bollardsToPlace.ToString());

            // Completion needs an exact match, so overshooting the target never completes the
            // subtask; the observer is then removed so later list changes are ignored.
            if (bollardPlacesCount == bollardsToPlace)
            {
                Operation.Plane.PlacedBollards.RemoveObserver(CheckBollards);
                LockBollards();

                FlightTask.SubTasks[0].Complete();
                CheckComplete();
                CheckTime();
            }
        }

        /// <summary>
        /// Unlocks the achievement when bollards finish within 60 real seconds, e.g. a start at
        /// 100.0 and a finish at 150.0 gives 150 &lt;= 160, so it unlocks.
        /// </summary>
        private void CheckTime()
        {
            var endTime = Time.realtimeSinceStartup;
            if (endTime <= startTime + timeToUnlockAcivement)
            {
                PlatformManager.GetInstance().UnlockAchievement(Enums.Achievement.ACH_CONE_MASTER);
            }
        }

        /// <summary>
        /// Finishes the whole stage only when bollards, chocks and the bypass pin are all
        /// completed; any earlier subtask completion just plays the subtask sound.
        /// </summary>
        private void CheckComplete()
        {
            if (FlightTask.SubTasks[0].State == FlightTask.TaskState.Completed && FlightTask.SubTasks[1].State == FlightTask.TaskState.Completed && bypassPinTask.State == FlightTask.TaskState.Completed)
            {
                Complete();
            }
            else
            {
                UIAudio.Instance.CompleteSubTask();
            }
        }

        private void LockBollards()
        {
            Operation.Plane.BollardsParent.gameObject.SetActive(false);
            // Locks every bollard currently in the placed list, after hiding the bollard placement
            // parent.
            for (int i = 0; i < Operation.Plane.PlacedBollards.Value.Count; i++)
            {
                Operation.Plane.PlacedBollards.Value[i].LockBollard(true);
            }
        }

        private void CheckChocks(List<Chock> value)
        {
            int chocksCount = value.Count;
            if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
            {
                OperationStageMultiplayerSyncManager.SyncData syncData = new OperationStageMultiplayerSyncManager.SyncData() { IntFirstValue = chocksCount };
                ServerSyncProgress(Enums.MultiplayerStageCheckpoint.Checkpoint2, syncData);
            }
            else
            {
                CheckChocksInternal(chocksCount);
            }
        }

        private void CheckChocksInternal(int chocksCount)
        {
            // Same exact-count rule as the bollards, but without a progress text or a timing
            // check.
            if (chocksCount == chocksToPlace)
            {
                Operation.Plane.PlacedChocks.RemoveObserver(CheckChocks);
                FlightTask.SubTasks[1].Complete();
                CheckComplete();
            }
        }

        public override void Complete()
        {
            FlightTask.Complete();
            UIAudio.Instance.CompleteMainTask();
            base.Complete();
        }

        public override bool ReceiveEvent(Enums.OperationStage operationStage, System.Object ob = null)
        {
            base.ReceiveEvent(operationStage);

            // Only the bypass pin event is handled here; returning true reports that this stage
            // consumed it, and disabling the collider prevents a second interaction.
            if (operationStage == Enums.OperationStage.PlaceConesBypassPin)
            {
                Operation.Plane.GetBypassInteraction().GetComponent<BoxCollider>().enabled = false;
                bypassPinTask.Complete();
                CheckComplete();
                return true;
            }
            return false;
        }

        protected override void SetOperationScore()
        {
            operationScore = new OperationScore(Enums.ScoreSystemOperation.PlaceCones);
        }

        /// <summary>
        /// Each completed subtask adds its own action points independently, so a partially finished
        /// stage still scores for the parts that were done.
        /// </summary>
        protected override void CalculateScore()
        {
            if (FlightTask.SubTasks[0].State == FlightTask.TaskState.Completed)
            {
                operationScore.AddActionPoints(Enums.ScoreSystemAction.PlaneProtecting_PlaceCones);
            }

            if (FlightTask.SubTasks[1].State == FlightTask.TaskState.Completed)
            {
                operationScore.AddActionPoints(Enums.ScoreSystemAction.PlaneProtecting_PlaceChocks);
            }

            if(bypassPinTask.State == FlightTask.TaskState.Completed)
            {
                operationScore.AddActionPoints(Enums.ScoreSystemAction.PlaneProtecting_BypassPin);
            }
        }

        protected override void SetupCheckpointActions()
        {
            base.SetupCheckpointActions();

            // Handlers are registered only on clients, mapping each checkpoint to the local count
            // check.
            if (InstanceFinder.IsClient)
            {
                observerCheckpointActionsLookup.Add(Enums.MultiplayerStageCheckpoint.Checkpoint1, ClientBollardsPlacedMultiplayer);
                observerCheckpointActionsLookup.Add(Enums.MultiplayerStageCheckpoint.Checkpoint2, ClientChocksPlacedMultiplayer);
            }
        }

        private void ClientBollardsPlacedMultiplayer(OperationStageMultiplayerSyncManager.SyncData obj)
        {
            CheckBollardsInternal(obj.IntFirstValue);
        }

        private void ClientChocksPlacedMultiplayer(OperationStageMultiplayerSyncManager.SyncData obj)
        {
            CheckChocksInternal(obj.IntFirstValue);
        }
    }
}
