/*
 * Removes the parking spot's chocks from the operation's plane and resets its bollards, then
 * completes the stage immediately once its start logic runs.
 */
using UnityEngine;
using JalroRen.Airport;

namespace JalroRen.Scenarios
{
    public class OperationStage_AutomaticRemoveBollards : OperationStage
    {
        ParkingSpot parkingSpot;

        public OperationStage_AutomaticRemoveBollards(string name, Operation operation, ParkingSpot parkingSpot) : base(name, operation)
        {
            this.parkingSpot = parkingSpot;
        }

        protected override void StartStageInternal()
        {
            base.StartStageInternal();
            Operation.Plane.DespawnChocksClientRpc(parkingSpot.GetChocksBox());
            Operation.Plane.ResetBollards();
            Complete();
        }
    }
}
