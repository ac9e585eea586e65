/*
 * On start, passes the operation and the configured jetway stage to the parking spot's jetway
 * controller, which is looked up once in the constructor. The stage then completes at once without
 * waiting for the jetway.
 */
using JalroRen.Airport;
using UnityEngine;

namespace JalroRen.Scenarios
{
    public class OperationStage_ScheduleJetway : OperationStage
    {
        Enums.JetwayStage stage;
        JalroRen.Airport.ParkingSpot parkingSpot;
        JalroRen.Vehicles.JetWayController jetWayController;
        public OperationStage_ScheduleJetway(string name, Operation operation, JalroRen.Airport.ParkingSpot parkingSpot, Enums.JetwayStage stage) : base(name, operation)
        {
            this.parkingSpot = parkingSpot;
            this.stage = stage;

            jetWayController = parkingSpot.Jetway;
        }

        protected override void StartStageInternal()
        {
            base.StartStageInternal();
            jetWayController.OnPlaneChangeStatus(Operation, stage);
            Complete();
        }
    }

}
