/*
 * Releases the plane at the end of an operation. It unblocks the parking spot for the operation's
 * roaming value, drops the operation's plane reference, hands the plane's GameObject to the spawn
 * point release, and then completes immediately.
 */
namespace JalroRen.Scenarios
{
    public class OperationStage_ReleasePlane : OperationStage
    {
        Airport.ParkingSpot parkingSpot;
        public OperationStage_ReleasePlane(string name, Operation operation, JalroRen.Airport.ParkingSpot parkingSpot) : base(name, operation)
        {
            this.parkingSpot = parkingSpot;
        }

        protected override void StartStageInternal()
        {
            base.StartStageInternal();
            PlaneManager.GetInstance().RemoveBlocked(parkingSpot, Operation.GetRoaming());

            UnityEngine.GameObject plane = Operation.Plane.gameObject;

            Operation.RemovePlaneRef();
            Airport.PlaneSpawnPoint.ReleasePlane(plane);
            Complete();
        }
    }
}
