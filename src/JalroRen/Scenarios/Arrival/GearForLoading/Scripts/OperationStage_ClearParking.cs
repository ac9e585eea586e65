/*
 * Tracks litter in a parking spot and completes once every piece that appeared has been picked up.
 * On the host, start activates the task and its first subtask, hooks LitterAdded and LitterRemoved
 * into the parking spot, starts the litter area and runs one check. Each callback bumps a counter
 * and runs the check again.
 */
using FishNet.Object;
using JalroRen.Airport;
using JalroRen.UI;
using UnityEngine;

namespace JalroRen.Scenarios
{
    public class OperationStage_ClearParking : OperationStage
    {
        /// <summary>
        /// Counts of litter reported added and removed by the parking spot callbacks; neither is
        /// ever decreased.
        /// </summary>
        private int litterToTake = 0;
        private int litterTaken = 0;

        private ParkingSpot parkingSpot;

        public OperationStage_ClearParking(string name, Operation operation, FlightTask flightTask, ParkingSpot parkingSpot) : base(name, operation, flightTask)
        {
            this.parkingSpot = parkingSpot;
        }

        protected override void StartStageInternal()
        {
            base.StartStageInternal();

            if (IsHost)
            {
                FlightTask.Active();
                FlightTask.SubTasks[0].Active();
                parkingSpot.LitterAdd(LitterAdded);
                parkingSpot.LitterRemove(LitterRemoved);
                parkingSpot.StartLitterArea();

                // With no litter reported yet both counts are 0, and 0 >= 0 completes the stage at
                // once.
                UpdateLitterArea();
            }
        }

        protected override Transform SetGPSTarget()
        {
            return parkingSpot.GetPoint().transform;
        }

        void UpdateLitterArea()
        {
            // Shows how many pieces remain, e.g. 3 added and 1 removed gives "2"; Max keeps the
            // text from going below 0.
            FlightTask.SubTasks[0].UpdateExtraTextServerCall((Mathf.Max(litterToTake - litterTaken, 0)).ToString());
            if (litterTaken >= litterToTake)
            {
                FlightTask.SubTasks[0].Complete();
                Complete();
                UIAudio.Instance.CompleteSubTask();
            }
        }

        public void LitterAdded(CheckObject obj)
        {
            litterToTake++;
            UpdateLitterArea();
        }

        public void LitterRemoved(CheckObject obj)
        {
            litterTaken++;
            UpdateLitterArea();
        }

        public override void Complete()
        {
            parkingSpot.LitterAdd(null);
            parkingSpot.LitterRemove(null);
            parkingSpot.StopLitterArea();
            FlightTask.Complete();

            UIAudio.Instance.CompleteMainTask();

            base.Complete();
        }

        protected override void SetOperationScore()
        {
            operationScore = new OperationScore(Enums.ScoreSystemOperation.ClearParking);
        }
    }
}
