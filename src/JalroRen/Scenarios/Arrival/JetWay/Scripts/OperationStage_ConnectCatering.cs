/*
 * Runs the catering step as four subtasks: connect a catering car to the plane, load food cases,
 * disconnect, then drive the car away. Each step has a check that runs offline or on the server,
 * and a confirm method that applies it. Offline, the check calls the confirm method directly. On
 * the server, it sends a numbered checkpoint that clients turn back into the same confirm call
 * through the lookups filled in SetupCheckpointActions. Checkpoints 1 to 4 map to connection, food
 * loaded, disconnection and distance reached. Loading progress arrives through ReceiveEvent, and
 * the final distance is polled by a coroutine.
 */
using System.Collections;
using FishNet;
using FishNet.Managing;
using FishNet.Object;
using JalroRen.UI;
using JalroRen.Vehicles;
using UnityEngine;

namespace JalroRen.Scenarios
{
    public class OperationStage_ConnectCatering : OperationStage
    {
        /// <summary>
        /// Taken by index 0 to 3 from the flight task's subtasks, so the task needs at least four,
        /// in this order.
        /// </summary>
        FlightTask subTask_connectToPlane;
        FlightTask subTask_loadingFood;
        FlightTask subTask_disconnectFromPlane;
        FlightTask subTask_moveVehicleAway;

        private CateringCar connectedCateringCar;

        private int cateringCasesToLoad;

        private Coroutine checkingDistanceCoroutine;

        public OperationStage_ConnectCatering(string name, Operation operation, FlightTask flightTask, int cateringCasesToLoad) : base(name, operation, flightTask)
        {
            subTask_connectToPlane = flightTask.SubTasks[0];
            subTask_loadingFood = flightTask.SubTasks[1];
            subTask_disconnectFromPlane = flightTask.SubTasks[2];
            subTask_moveVehicleAway = flightTask.SubTasks[3];

            this.cateringCasesToLoad = cateringCasesToLoad;
        }

        protected override void StartStageInternal()
        {
            base.StartStageInternal();

            // Runs on every peer, while the observer below is added only on the host.
            Operation.Plane.StartCateringCheck();

            if (IsHost)
            {
                Operation.Plane.ConnectedCateringCar.AddObserver(CheckIsConnected);

                FlightTask.Active();
                subTask_connectToPlane.Active();
            }
        }

        protected override Transform SetGPSTarget()
        {
            return Operation.Plane.CateringIdealConnectionPoint;
        }

        void CheckIsConnected(CateringCar cateringCar)
        {
            // Null values from the observer are ignored; only a set car counts as a connection.
            if (cateringCar == null)
                return;

            if (!LocalNetworkManager.GetInstance().MultiplayerEnabled || InstanceFinder.IsServer)
            {
                if (InstanceFinder.IsServer)
                {
                    // The car rides along as sync data so ClientConfirmConnection can cast it
                    // back.
                    ServerSyncProgress(Enums.MultiplayerStageCheckpoint.Checkpoint1,
                        new OperationStageMultiplayerSyncManager.SyncData()
                        {
                            NetworkBehaviour = cateringCar
                        });
                }
                else
                {
                    ConfirmConnection(cateringCar);
                }
            }
        }

        void ConfirmConnection(CateringCar cateringCar)
        {
            connectedCateringCar = cateringCar;
            // Locked here and unlocked again in ConfirmFoodLoaded, once all cases are in.
            connectedCateringCar.Lock();

            Operation.Plane.RightBackDoorOpen();

            // Removing the observer keeps later changes of the observed car from reaching
            // CheckIsConnected again.
            Operation.Plane.ConnectedCateringCar.RemoveObserver(CheckIsConnected);

            subTask_connectToPlane.Complete();
            UIAudio.Instance.CompleteSubTask();

            subTask_loadingFood.Active();
            subTask_loadingFood.UpdateExtraTextServerCall("0%");
        }

        private void UpdateLoadingFoodPercent(int casesLoaded)
        {
            // casesLoaded is a running total, and the float cast avoids integer division. With 8
            // cases to load, 3 loaded gives 37.5, rounded to 38%.
            int percentOfLoadingFood = Mathf.RoundToInt((casesLoaded / (float)cateringCasesToLoad) * 100);
            subTask_loadingFood.UpdateExtraTextServerCall(percentOfLoadingFood + "%");

            // Every peer receiving the event updates the text, but only offline play or the server
            // stops loading and moves on.
            if (percentOfLoadingFood >= 100)
            {
                if (!LocalNetworkManager.GetInstance().MultiplayerEnabled || InstanceFinder.IsServer)
                {
                    connectedCateringCar.StopLoading();
                    
                    if (InstanceFinder.IsServer)
                    {
                        ServerSyncProgress(Enums.MultiplayerStageCheckpoint.Checkpoint2);
                    }
                    else
                    {
                        ConfirmFoodLoaded();
                    }
                }
            }
        }

        void ConfirmFoodLoaded()
        {
            Operation.Plane.RightBackDoorClose();

            subTask_loadingFood.Complete();
            UIAudio.Instance.CompleteSubTask();

            subTask_loadingFood.UpdateExtraTextServerCall("100%");

            // The disconnection handler is set only now, so this method is not wired to
            // disconnects that happen before loading ends.
            connectedCateringCar.SetOnCateringDisconnection(HandleCateringDisconnection);

            subTask_disconnectFromPlane.Active();

            connectedCateringCar.Unlock();

            PlatformManager.GetInstance().IncrementAchievementStat(Enums.AchievementStat.catering_deliver_count);
        }

        void HandleCateringDisconnection()
        {
            if (!LocalNetworkManager.GetInstance().MultiplayerEnabled || InstanceFinder.IsServer)
            {
                connectedCateringCar.SetOnCateringDisconnection(null);

                // Any distance check still running is stopped first, so only one coroutine polls
                // the car.
                if (checkingDistanceCoroutine != null)
                {
                    CoroutineCaller.Instance.StopStartedCoroutine(checkingDistanceCoroutine);
                }

                checkingDistanceCoroutine = CoroutineCaller.Instance.StartNewCoroutine(CheckDistance());

                if (InstanceFinder.IsServer)
                {
                    ServerSyncProgress(Enums.MultiplayerStageCheckpoint.Checkpoint3);
                }
                else
                {
                    ConfirmCateringDisconnection();
                }
            }
        }

        void ConfirmCateringDisconnection()
        {
            subTask_disconnectFromPlane.Complete();
            UIAudio.Instance.CompleteSubTask();
            subTask_moveVehicleAway.Active();
        }

        IEnumerator CheckDistance()
        {
            float dist;
            // Polls once a second, first after a one second wait, until the car is at least 15
            // units from the plane's ideal catering connection point.
            do
            {
                yield return new WaitForSeconds(1);
                dist = Vector3.Distance(Operation.Plane.CateringIdealConnectionPoint.position, connectedCateringCar.transform.position);
            }
            while (dist < 15);

            // Only offline play or the server reaches this, since the coroutine is started only
            // there; clients then complete through Checkpoint4.
            subTask_moveVehicleAway.SetStateServerCall(FlightTask.TaskState.Completed);

            CompleteDistanceChecking();

            checkingDistanceCoroutine = null;
        }

        void CompleteDistanceChecking()
        {
            if (!LocalNetworkManager.GetInstance().MultiplayerEnabled || InstanceFinder.IsServer)
            {
                if (InstanceFinder.IsServer)
                {
                    ServerSyncProgress(Enums.MultiplayerStageCheckpoint.Checkpoint4);
                }
                else
                {
                    Complete();
                }
            }
        }

        public override void Complete()
        {
            Operation.Plane.StopCateringCheck();
            // Cleared after the plane stops its catering check. CheckDistance reads this field,
            // but its loop has already ended by the time either completion path runs.
            connectedCateringCar = null;
            FlightTask.Complete();
            UIAudio.Instance.CompleteMainTask();
            base.Complete();
        }

        public override bool ReceiveEvent(Enums.OperationStage operationStage, object ob = null)
        {
            switch (operationStage)
            {
                case Enums.OperationStage.Catering_OneCaseLoaded:
                    // ob must be a boxed int holding the total cases loaded; the event is still
                    // passed on to the base afterwards.
                    UpdateLoadingFoodPercent((int)ob);
                    break;
            }

            return base.ReceiveEvent(operationStage, ob);
        }

        protected override void SetOperationScore()
        {
            operationScore = new OperationScore(Enums.ScoreSystemOperation.ConnectCatering);
        }

        protected override void SetupCheckpointActions()
        {
            base.SetupCheckpointActions();

            // Only clients register handlers; they map checkpoints 1 to 4 to the same confirm
            // methods the offline path calls directly.
            if (InstanceFinder.IsClient)
            {
                observerCheckpointActionsLookup.Add(Enums.MultiplayerStageCheckpoint.Checkpoint1, ClientConfirmConnection);
                observerCheckpointActionsLookup.Add(Enums.MultiplayerStageCheckpoint.Checkpoint2, ClientConfirmFoodLoaded);
                observerCheckpointActionsLookup.Add(Enums.MultiplayerStageCheckpoint.Checkpoint3, ClientConfirmCateringDisconnection);
                observerCheckpointActionsLookup.Add(Enums.MultiplayerStageCheckpoint.Checkpoint4, ClientCompleteDistanceChecking);
            }
        }

        void ClientConfirmConnection(OperationStageMultiplayerSyncManager.SyncData obj)
        {
            // Casts back the car the server put into Checkpoint1's sync data.
            ConfirmConnection((CateringCar)obj.NetworkBehaviour);
        }

        void ClientConfirmFoodLoaded(OperationStageMultiplayerSyncManager.SyncData obj)
        {
            ConfirmFoodLoaded();
        }

        void ClientConfirmCateringDisconnection(OperationStageMultiplayerSyncManager.SyncData obj)
        {
            ConfirmCateringDisconnection();
        }

        void ClientCompleteDistanceChecking(OperationStageMultiplayerSyncManager.SyncData obj)
        {
            Complete();
        }
    }
}
