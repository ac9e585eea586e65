/*
 * Puts the operation's plane into PlaneManager's queue with the given priority when the stage
 * starts, then waits. The stage ends when a TakeRoad event arrives, completing the optional flight
 * task first.
 */
using FishNet.Managing;
using FishNet.Object;
using static Pathfinding;
using JalroRen.Tutorials;
using UnityEngine;
using UnityEngine.Events;
namespace JalroRen.Scenarios
{
    public class OperationStage_TakeRoad : OperationStage
    {
        int priority;
        public OperationStage_TakeRoad(string name, Operation operation, int priority, UI.FlightTask flightTask = null) : base(name, operation, flightTask)
        {
            this.priority = priority;
        }
        protected override void StartStageInternal()
        {
            base.StartStageInternal();

            if (FlightTask != null)
            {
                FlightTask.Active();
            }


            PlaneManager.GetInstance().AddPlaneToQueue(Operation.Plane, priority);
        }

        public override bool ReceiveEvent(Enums.OperationStage operationStage, object ob = null)
        {
            base.ReceiveEvent(operationStage, ob);
            // Any other event returns false and leaves the stage running.
            if (operationStage == Enums.OperationStage.TakeRoad)
            {
                if (FlightTask != null)
                {
                    FlightTask.Complete();
                }

                Complete();
                return true;
            }

            return false;
        }
    }
}
