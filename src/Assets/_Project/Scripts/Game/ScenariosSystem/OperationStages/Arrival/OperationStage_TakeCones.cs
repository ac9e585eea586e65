/*
 * Tracks the after-arrival clearing task: picking up litter around the parking spot, removing
 * chocks and, when the task has that subtask, taking the bypass pin. Subtask 0 shows remaining
 * litter and subtask 1 shows chocks as taken/total. Each progress path completes its own subtask
 * and ends the whole stage once AllTasksCompleted is true. In single player the parking spot's
 * litter callbacks and the plane's chock callback change the counters directly; in multiplayer
 * each event passes through checkpoints, and the counters change in the client handlers. Complete
 * undoes the setup: it restores allowed area objects, clears callbacks and stops the litter area.
 */
using FishNet;
using FishNet.Managing;
using FishNet.Object;
using FishNet.Transporting;
using FMODUnity;
using JalroRen.Airport;
using System.Collections.Generic;
using JalroRen.UI;
using UnityEngine;
namespace JalroRen.Scenarios
{
    public class OperationStage_TakeCones : OperationStage
    {
        ParkingSpot parkingSpot;
        private bool hasPushback;
        int litterToTake;
        /// <summary>
        /// Litter shown as remaining equals litterToTake minus litterTaken; both counters only grow
        /// as the parking spot reports objects added and removed.
        /// </summary>
        int litterTaken = 0;
        int chocksToTake;
        int chocksTaken = 0;
        /// <summary>
        /// Area objects this stage took out of the allowed set, so Complete can add back exactly
        /// those.
        /// </summary>
        private List<Enums.AreaObject> removedList = new List<Enums.AreaObject>();



        public OperationStage_TakeCones(string name, Operation operation, FlightTask flightTask, int bollardsToTake, int chocksToTake, ParkingSpot parkingSpot, bool hasPushback) : base(name, operation, flightTask)
        {
            this.chocksToTake = chocksToTake;
            this.parkingSpot = parkingSpot;
            this.hasPushback = hasPushback;
        }


        protected override void StartStageInternal()
        {
            base.StartStageInternal();

            FlightTask.Active();
            FlightTask.SubTasks[0].Active();
            // Both litter counters are still 0 here, so the text reads 0 until the parking spot
            // reports litter.
            FlightTask.SubTasks[0].UpdateExtraTextServerCall(Mathf.Max(litterToTake - litterTaken, 0).ToString());
            FlightTask.SubTasks[1].Active();
            FlightTask.SubTasks[1].UpdateExtraTextServerCall(chocksTaken.ToString() + "/" + chocksToTake.ToString());

            // The pin subtask is optional; when it is present its collider is enabled for
            // interaction, and TakeConesBypassPinInternal disables it again.
            FlightTask cabinPinToTake = FlightTask.GetSubtask(Enums.SubtaskType.TakeBypassPin);

            if (cabinPinToTake != null)
            {
                cabinPinToTake.Active();
                Operation.Plane.GetBypassInteraction().GetComponent<BoxCollider>().enabled = true;
            }

            for (int i = 0; i < Operation.Plane.PlacedBollards.Value.Count; i++)
            {
                Operation.Plane.PlacedBollards.Value[i].LockBollard(false);
            }

            // Registers the chock callback; Complete clears it with null.
            Operation.Plane.SetChockTaken(ChocksTaken);

            // With pushback, Bison and Towbar are taken out of the litter area's allowed set while
            // this stage runs.
            if (hasPushback)
            {
                RemoveFromChecking(Enums.AreaObject.Bison);
                RemoveFromChecking(Enums.AreaObject.Towbar);
            }

            parkingSpot.LitterAdd(LitterAdded);
            parkingSpot.LitterRemove(LitterRemoved);
            parkingSpot.StartLitterArea();
            // If no litter has been reported by now, 0 >= 0 marks the litter subtask complete at
            // once; later additions reopen it through the else branch of UpdateLitter.
            UpdateLitter();

        }

        private void RemoveFromChecking(Enums.AreaObject areaObject)
        {
            // Only objects that are currently allowed get removed and recorded, so Complete never
            // adds an object that was not allowed before.
            if (parkingSpot.GetLitterArea().IsAllowed(areaObject))
            {
                removedList.Add(areaObject);
                parkingSpot.GetLitterArea().RemoveAllowed(areaObject);
            }
        }

        public void ChocksTaken()
        {
            // In multiplayer only the server acts: it broadcasts Checkpoint2 and the client
            // handler does the increment. Calls on a non-server return without counting.
            if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
            {
                if (!InstanceFinder.IsServer)
                {
                    return;
                }

                ServerSyncProgress(Enums.MultiplayerStageCheckpoint.Checkpoint2, new OperationStageMultiplayerSyncManager.SyncData());
                return;
            }

            ChocksTakenInternal();
        }

        private void ChocksTakenInternal()
        {
            chocksTaken++;

            FlightTask.SubTasks[1].UpdateExtraTextServerCall(chocksTaken.ToString() + "/" + chocksToTake.ToString());
            // Example: with 4 chocks the text goes 1/4 to 4/4, and the fourth call completes the
            // subtask; later calls keep incrementing past the total.
            if (chocksTaken >= chocksToTake)
            {
                FlightTask.SubTasks[1].Complete();
                // When this finishes the last subtask, Complete plays the main-task sound, and the
                // return skips the subtask sound.
                if (AllTasksCompleted())
                {
                    Complete();
                    return;
                }
                UIAudio.Instance.CompleteSubTask();
            }
        }

        public void LitterAdded(CheckObject obj)
        {
            if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
            {
                // The server handler registered for Checkpoint3 rebroadcasts it, and each client's
                // handler for that checkpoint does the increment; removal and the pin follow the
                // same route with Checkpoint4 and Checkpoint5.
                NotifyAboutReadiness(Enums.MultiplayerStageCheckpoint.Checkpoint3, new OperationStageMultiplayerSyncManager.SyncData());
                return;
            }

            LitterAddedInternal();
        }

        private void LitterAddedInternal()
        {
            litterToTake++;
            UpdateLitter();
        }

        public void LitterRemoved(CheckObject obj)
        {
            if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
            {
                NotifyAboutReadiness(Enums.MultiplayerStageCheckpoint.Checkpoint4, new OperationStageMultiplayerSyncManager.SyncData());
                return;
            }

            LitterRemovedInternal();
        }

        private void LitterRemovedInternal()
        {
            litterTaken++;
            UpdateLitter();
        }

        private void UpdateLitter()
        {
            // Example: 3 added and 1 removed shows 2; Max keeps the text at 0 if removals
            // outnumber additions.
            FlightTask.SubTasks[0].UpdateExtraTextServerCall(Mathf.Max(litterToTake - litterTaken, 0).ToString());
            if (litterTaken >= litterToTake)
            {
                FlightTask.SubTasks[0].Complete();
                if (AllTasksCompleted())
                {
                    Complete();
                    return;
                }
                UIAudio.Instance.CompleteSubTask();
            }
            else
            {
                // Litter added after completion reopens the subtask; for example 3 added, 3
                // removed, then 1 more sets it active again with 1 shown.
                if (FlightTask.SubTasks[0].State == FlightTask.TaskState.Completed)
                {
                    FlightTask.SubTasks[0].Active();
                }
            }
        }

        public override bool ReceiveEvent(Enums.OperationStage operationStage, object ob = null)
        {
            base.ReceiveEvent(operationStage, ob);
            // Returns true only for the pin event; every event is passed to the base first.
            if (operationStage == Enums.OperationStage.TakeConesBypassPin)
            {
                TakeConesBypassPin();
                return true;
            }
            return false;
        }

        private void TakeConesBypassPin()
        {
            if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
            {
                NotifyAboutReadiness(Enums.MultiplayerStageCheckpoint.Checkpoint5, new OperationStageMultiplayerSyncManager.SyncData());
                return;
            }

            TakeConesBypassPinInternal();
        }
        private void TakeConesBypassPinInternal()
        {
            // Requires a TakeBypassPin subtask, because the result is used without a null check.
            FlightTask.GetSubtask(Enums.SubtaskType.TakeBypassPin).Complete();
            Operation.Plane.GetBypassInteraction().GetComponent<BoxCollider>().enabled = false;

            if (AllTasksCompleted())
            {
                Complete();
                return;
            }
            UIAudio.Instance.CompleteSubTask();
        }

        public override void Complete()
        {
            // Puts back only the objects this stage removed from the allowed set.
            foreach (Enums.AreaObject object_ in removedList)
            {
                parkingSpot.GetLitterArea().AddAllowed(object_);
            }

            // Null unregisters the callbacks set at start, so later chock or litter events no
            // longer reach this finished stage.
            Operation.Plane.SetChockTaken(null);
            parkingSpot.LitterAdd(null);
            parkingSpot.LitterRemove(null);
            parkingSpot.StopLitterArea();
            FlightTask.Complete();
            UIAudio.Instance.CompleteMainTask();
            base.Complete();
        }


        protected override void SetOperationScore()
        {
            operationScore = new OperationScore(Enums.ScoreSystemOperation.TakeCones);
        }

        protected override void SetupCheckpointActions()
        {
            base.SetupCheckpointActions();
            // The server handles litter and pin notifications by rebroadcasting them, and clients
            // apply all four checkpoints. Chocks have no server entry because ChocksTaken already
            // syncs from the server.
            if (InstanceFinder.IsServer)
            {
                serverCheckpointActionsLookup.Add(Enums.MultiplayerStageCheckpoint.Checkpoint3, ServerLitterAddedMultiplayer);
                serverCheckpointActionsLookup.Add(Enums.MultiplayerStageCheckpoint.Checkpoint4, ServerLitterRemovedMultiplayer);
                serverCheckpointActionsLookup.Add(Enums.MultiplayerStageCheckpoint.Checkpoint5, ServerTakeConesBypassPinMultiplayer);
            }
            if (InstanceFinder.IsClient)
            {
                observerCheckpointActionsLookup.Add(Enums.MultiplayerStageCheckpoint.Checkpoint2, ClientChocksTakenMultiplayer);
                observerCheckpointActionsLookup.Add(Enums.MultiplayerStageCheckpoint.Checkpoint3, ClientLitterAddedMultiplayer);
                observerCheckpointActionsLookup.Add(Enums.MultiplayerStageCheckpoint.Checkpoint4, ClientLitterRemovedMultiplayer);
                observerCheckpointActionsLookup.Add(Enums.MultiplayerStageCheckpoint.Checkpoint5, ClientTakeConesBypassPinMultiplayer);
            }
        }

        [Server]
        private void ServerLitterAddedMultiplayer(OperationStageMultiplayerSyncManager.SyncData obj)
        {
            ServerSyncProgress(Enums.MultiplayerStageCheckpoint.Checkpoint3, new OperationStageMultiplayerSyncManager.SyncData());
        }

        [Server]
        private void ServerLitterRemovedMultiplayer(OperationStageMultiplayerSyncManager.SyncData obj)
        {
            ServerSyncProgress(Enums.MultiplayerStageCheckpoint.Checkpoint4, new OperationStageMultiplayerSyncManager.SyncData());
        }

        [Server]
        private void ServerTakeConesBypassPinMultiplayer(OperationStageMultiplayerSyncManager.SyncData obj)
        {
            ServerSyncProgress(Enums.MultiplayerStageCheckpoint.Checkpoint5, new OperationStageMultiplayerSyncManager.SyncData());
        }

        [Client]
        private void ClientChocksTakenMultiplayer(OperationStageMultiplayerSyncManager.SyncData obj)
        {
            ChocksTakenInternal();
        }

        [Client]
        private void ClientLitterAddedMultiplayer(OperationStageMultiplayerSyncManager.SyncData obj)
        {
            LitterAddedInternal();
        }

        [Client]
        private void ClientLitterRemovedMultiplayer(OperationStageMultiplayerSyncManager.SyncData obj)
        {
            LitterRemovedInternal();
        }

        [Client]
        private void ClientTakeConesBypassPinMultiplayer(OperationStageMultiplayerSyncManager.SyncData obj)
        {
            TakeConesBypassPinInternal();
        }
    }
}
