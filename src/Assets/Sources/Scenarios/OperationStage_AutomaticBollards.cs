/*
 * Places the parking spot's chocks and bollards on the operation's plane, force-opens the first
 * bypass interaction, then completes at once. In multiplayer each client runs this from the Start
 * checkpoint.
 */
using UnityEngine;
using JalroRen.Airport;

namespace JalroRen.Scenarios
{
    public class OperationStage_AutomaticBollards : OperationStage
    {
        ParkingSpot parkingSpot;

        public OperationStage_AutomaticBollards(string name, Operation operation, ParkingSpot parkingSpot) : base(name, operation)
        {
            this.parkingSpot = parkingSpot;
        }

        protected override void StartStageInternal()
        {
            base.StartStageInternal();
            Operation.Plane.SpawnChocksClientRpc(parkingSpot.GetChocksBox());
            Operation.Plane.SetUpBollards(parkingSpot.GetBollards());
            Operation.Plane.GetBypassInteraction().ForceInteractionOpen(Enums.Interaction.First);

            Complete();
        }

    }
}
