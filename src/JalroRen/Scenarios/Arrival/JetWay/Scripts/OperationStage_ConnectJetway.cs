/*
 * Connects the parking spot's jetway to the plane. On start it tells the jetway the plane is
 * parked, starts the plane's jetway check and activates the task. It then waits for
 * ConnectJetway_ConfirmConnection to stop the check, complete the task and lock the jetway.
 */
using FishNet.Managing;
using FishNet.Object;
using JalroRen.Airport;
using JalroRen.UI;
using JalroRen.Vehicles;
using UnityEngine;

namespace JalroRen.Scenarios
{
    public class OperationStage_ConnectJetway : OperationStage
    {
        ParkingSpot parkingSpot;
        JetWayController jetWayController;

        public OperationStage_ConnectJetway(string name, Operation operation, FlightTask flightTask, ParkingSpot parkingSpot) : base(name, operation, flightTask)
        {
            this.parkingSpot = parkingSpot;
            // The jetway is read once here from the parking spot and used for the life of the
            // stage.
            this.jetWayController = parkingSpot.Jetway;
        }

        protected override void StartStageInternal()
        {
            base.StartStageInternal();
            AssignPlaneToConnect();
            FlightTask.Active();
        }

        protected override Transform SetGPSTarget()
        {
            return Operation.Plane.GetPassengerSpawnPoint();
        }

        public override bool ReceiveEvent(Enums.OperationStage operationStage, object ob = null)
        {
            // The base result is ignored; this override returns true only for the two events it
            // handles and false for all others.
            base.ReceiveEvent(operationStage);

            switch (operationStage)
            {
                case Enums.OperationStage.JetWayDisconnectWhileLoading:
                    operationScore.AddActionPoints(Enums.ScoreSystemAction.JetWay_DisconnectingWhileLoading);
                    // Disconnecting while loading only adds action points to the score; the stage
                    // continues.
                    return true;
                case Enums.OperationStage.ConnectJetway_ConfirmConnection:
                    ConfirmPlaneConnection();
                    return true;
            }

            return false;
        }

        void AssignPlaneToConnect()
        {
            jetWayController.OnPlaneChangeStatus(Operation, Enums.JetwayStage.Parked);
            Operation.Plane.StartJetWayCheck();
        }

        private void ConfirmPlaneConnection()
        {
            Operation.Plane.StopJetWayCheck();
            Complete();
        }

        public override void Complete()
        {
            FlightTask.Complete();
            UIAudio.Instance.CompleteMainTask();

            jetWayController.Lock();

            base.Complete();
        }

        protected override void SetOperationScore()
        {
            operationScore = new OperationScore(Enums.ScoreSystemOperation.ConnectJetway);
        }
    }
}
