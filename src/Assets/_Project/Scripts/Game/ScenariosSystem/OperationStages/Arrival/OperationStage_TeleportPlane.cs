/*
 * Moves the plane to a fixed position, resets its recorded last-frame wheel positions, clears its
 * current path point and completes straight away.
 */
using UnityEngine;

namespace JalroRen.Scenarios
{
    public class OperationStage_TeleportPlane : OperationStage
    {
        private Vector3 pos;

        public OperationStage_TeleportPlane(string name, Operation operation, Vector3 pos) : base(name, operation)
        {
            this.pos = pos;
        }


        protected override void StartStageInternal()
        {
            base.StartStageInternal();

            Operation.Plane.TeleportPlane(pos);
            Operation.Plane.ResetWheelPosInLastFrame();

            Operation.Plane.CurrentPoint = null;
            Complete();
        }
    }
}
