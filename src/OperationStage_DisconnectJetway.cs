/*
 * Runs the jetway disconnection stage in two steps: the hood subtask stays active until a
 * DisconnectJetway_ConfirmDisconnection event arrives, then a per-frame check waits for the jetway
 * to reach the parking spot's rest area. Starting the stage sets the jetway's status to Parked and
 * unlocks it, and reaching the rest area sets the status to None and completes the stage.
 */
using JalroRen.Airport;
using JalroRen.UI;
using JalroRen.Vehicles;
using UnityEngine;

namespace JalroRen.Scenarios
{
    using Enums = Enums;

    public class OperationStage_DisconnectJetway : OperationStage
    {
        ParkingSpot parkingSpot;
        JetWayController jetWayController;

        FlightTask subTask_hideHood;
        FlightTask subTask_moveAway;

        public OperationStage_DisconnectJetway(string name, Operation operation, FlightTask flightTask, ParkingSpot parkingSpot) : base(name, operation, flightTask)
        {
            this.parkingSpot = parkingSpot;
            jetWayController = parkingSpot.Jetway;

            // At least two subtasks are required: index 0 is hiding the hood, index 1 is moving
            // away.
            subTask_hideHood = flightTask.SubTasks[0];
            subTask_moveAway = flightTask.SubTasks[1];
        }

        protected override void StartStageInternal()
        {
            base.StartStageInternal();

            FlightTask.Active();
            subTask_hideHood.Active();
            jetWayController.OnPlaneChangeStatus(Operation, Enums.JetwayStage.Parked);
            jetWayController.Unlock();
        }

        protected override Transform SetGPSTarget()
        {
            return Operation.Plane.GetPassengerSpawnPoint();
        }

        public override bool ReceiveEvent(Enums.OperationStage operationStage, object ob = null)
        {
            // The base result is ignored; only the two events below return true.
            base.ReceiveEvent(operationStage);
            switch (operationStage)
            {
                case Enums.OperationStage.JetWayDisconnectWhileLoading:
                    operationScore.AddActionPoints(Enums.ScoreSystemAction.JetWay_DisconnectingWhileLoading);
                    return true;
                case Enums.OperationStage.DisconnectJetway_ConfirmDisconnection:
                    ConfirmDisconnection();
                    return true;
                default:
                    return false;
            }
        }

        void ConfirmDisconnection()
        {
            EnableRestAreaVFX();

            // CheckIsJetwayInReastArea removes itself once the rest area check passes.
            Updater.onUpdate += CheckIsJetwayInReastArea;
            subTask_hideHood.Complete();
            UIAudio.Instance.CompleteSubTask();
            subTask_moveAway.Active();
        }

        void EnableRestAreaVFX()
        {
            // The rest area's first child holds the VFX object, shown only while the move-away
            // subtask is active.
            parkingSpot.JetwayRestArea.transform.GetChild(0).gameObject.SetActive(true);
        }

        void DisableRestAreaVFX()
        {
            parkingSpot.JetwayRestArea.transform.GetChild(0).gameObject.SetActive(false);
        }

        /// <summary>
        /// Runs every update, ignoring its parameter, until JetwayRestArea.Check() returns true; it
        /// unsubscribes before completing so the stage completes only once.
        /// </summary>
        void CheckIsJetwayInReastArea(float p)
        {
            if (parkingSpot.JetwayRestArea.Check())
            {
                jetWayController.OnPlaneChangeStatus(Operation, Enums.JetwayStage.None);
                Updater.onUpdate -= CheckIsJetwayInReastArea;
                DisableRestAreaVFX();
                subTask_moveAway.Complete();
                Complete();
            }
        }
        public override void Complete()
        {
            FlightTask.Complete();
            UIAudio.Instance.CompleteMainTask();
            base.Complete();
        }

        protected override void SetOperationScore()
        {
            operationScore = new OperationScore(Enums.ScoreSystemOperation.DisconnectJetway);
        }
    }
}
