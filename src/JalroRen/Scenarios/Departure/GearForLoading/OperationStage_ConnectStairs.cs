/*
 * Walks through three subtasks in order: connect the stairs, open the plane doors, then move both
 * barriers to their maximum. Every step is driven by events through ReceiveEvent. The stairs are
 * locked once the doors open, and the stage completes when both barriers are at maximum while the
 * plane's doors are open.
 */
using FishNet.Managing;
using FishNet.Object;
using JalroRen.UI;
using UnityEngine;

namespace JalroRen.Scenarios
{
    public class OperationStage_ConnectStairs : OperationStage
    {
        /// <summary>
        /// Whether each barrier is currently at its maximum; set and cleared by the barrier events.
        /// </summary>
        bool rightBarrier;
        bool leftBarrier;

        private FlightTask subTask_connectStairs;
        private FlightTask subTask_openPlaneDoors;
        private FlightTask subTask_moveBarriers;

        public OperationStage_ConnectStairs(string name, Operation operation, FlightTask flightTask) : base(name, operation, flightTask)
        {
            // Looked up by subtask type; all three must be present for the activate and complete
            // calls below.
            subTask_connectStairs = flightTask.GetSubtask(Enums.SubtaskType.ConnectStairs);
            subTask_openPlaneDoors = flightTask.GetSubtask(Enums.SubtaskType.OpenPlaneDoors);
            subTask_moveBarriers = flightTask.GetSubtask(Enums.SubtaskType.MoveBarriers);
        }

        protected override void StartStageInternal()
        {
            base.StartStageInternal();

            Operation.Plane.StartStairsCheck();

            FlightTask.Active();
            subTask_connectStairs.Active();
        }

        protected override Transform SetGPSTarget()
        {
            return Operation.Plane.StairsIdealConnectionPoint;
        }

        void ConfirmConnection()
        {
            subTask_connectStairs.Complete();

            subTask_openPlaneDoors.Active();
        }

        void ConfirmDoorsOpening()
        {
            subTask_openPlaneDoors.Complete();

            subTask_moveBarriers.Active();

            Operation.Plane.ConnectedStairs.Lock();
        }

        public void BarriersMaximum(Enums.Direction direction)
        {
            switch (direction)
            {
                // Directions other than Left and Right leave both flags unchanged.
                case Enums.Direction.Left:
                    leftBarrier = true;
                    break;
                case Enums.Direction.Right:
                    rightBarrier = true;
                    break;
            }

            // Both barriers must be at maximum at the same time, since BarriersNotMaximum clears a
            // flag when one moves back.
            if (rightBarrier && leftBarrier)
            {
                subTask_moveBarriers.Complete();

                // If the doors are closed the stage stays open; a later BarriersMaximum call
                // completes the barrier subtask again and rechecks the doors.
                if (Operation.Plane.DoorsOpen.Value)
                    Complete();
            }
        }

        void BarriersNotMaximum(Enums.Direction direction)
        {
            switch (direction)
            {
                case Enums.Direction.Left:
                    leftBarrier = false;
                    break;
                case Enums.Direction.Right:
                    rightBarrier = false;
                    break;
            }
        }

        public override void Complete()
        {
            // Finishes the main task and plays its sound before the base completion.
            FlightTask.Complete();
            UIAudio.Instance.CompleteMainTask();
            base.Complete();
        }

        private void StopStairsCheck() 
        {
            Operation.Plane.StopStairsCheck();
        }

        protected override void SetOperationScore()
        {
            operationScore = new OperationScore(Enums.ScoreSystemOperation.ConnectStairs);
        }

        public override bool ReceiveEvent(Enums.OperationStage operationStage, object ob = null)
        {
            switch (operationStage)
            {
                case Enums.OperationStage.ConnectStairs_BarrierMaximum:
                    // ob must be a boxed Enums.Direction for both barrier events.
                    BarriersMaximum((Enums.Direction)ob);
                    return true;
                case Enums.OperationStage.ConnectStairs_BarrierNotMaximum:
                    BarriersNotMaximum((Enums.Direction)ob);
                    return true;
                case Enums.OperationStage.ConnectStairs_ConfirmConnection:
                    ConfirmConnection();
                    return true;
                case Enums.OperationStage.ConnectStairs_ConfirmDoorsOpening:
                    ConfirmDoorsOpening();
                    return true;
            }

            // Events not handled here go to the base implementation.
            return base.ReceiveEvent(operationStage, ob);
        }
    }
}
