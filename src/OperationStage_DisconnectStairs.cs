/*
 * Runs the stairs disconnection stage. Once a DisconnectStairs_ConfirmDoorsClosing event arrives,
 * the stairs car that was connected when the stage started is unlocked, and a per-frame check
 * completes the stage when the car is more than 15 units from the plane's ideal stairs connection
 * point.
 */
using JalroRen.UI;
using JalroRen.Vehicles;
using UnityEngine;

namespace JalroRen.Scenarios
{
    using Enums = Enums;

    public class OperationStage_DisconnectStairs : OperationStage
    {
        StairsCar stairs;

        FlightTask subTask_closePlaneDoors;
        FlightTask subTask_moveAway;

        public OperationStage_DisconnectStairs(string name, Operation operation, FlightTask flightTask) : base(name, operation, flightTask)
        {
            subTask_closePlaneDoors = flightTask.SubTasks[0];
            subTask_moveAway = flightTask.SubTasks[1];
        }

        protected override void StartStageInternal()
        {
            base.StartStageInternal();

            FlightTask.Active();
            subTask_closePlaneDoors.Active();

            // ConfirmDoorsClosing relies on this field, so the stage must start before that event.
            stairs = Operation.Plane.ConnectedStairs;
        }

        protected override Transform SetGPSTarget()
        {
            return Operation.Plane.StairsIdealConnectionPoint;
        }

        void ConfirmDoorsClosing()
        {
            subTask_closePlaneDoors.Complete();
            UIAudio.Instance.CompleteSubTask();
            subTask_moveAway.Active();

            Updater.onUpdate += CheckDistance;

            stairs.Unlock();
        }

        void CheckDistance(float f)
        {
            // The distance must be strictly greater than 15; at exactly 15 units the check keeps
            // running.
            if (Vector3.Distance(stairs.transform.position, Operation.Plane.StairsIdealConnectionPoint.position) > 15f)
            {
                subTask_moveAway.Complete();
                // Unsubscribing before Complete keeps the stage from completing twice.
                Updater.onUpdate -= CheckDistance;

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
            operationScore = new OperationScore(Enums.ScoreSystemOperation.DisconnectStairs);
        }

        public override bool ReceiveEvent(Enums.OperationStage operationStage, object ob = null)
        {
            // Handled events skip the base call, and unhandled ones return the base result.
            switch (operationStage)
            {
                case Enums.OperationStage.DisconnectStairs_ConfirmDoorsClosing:
                    ConfirmDoorsClosing();
                    return true;
                default:
                    return base.ReceiveEvent(operationStage, ob);
            }
        }
    }
}
