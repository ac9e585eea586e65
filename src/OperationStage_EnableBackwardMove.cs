/*
 * Turns on the plane's backward movement and completes at once when the stage starts, with no
 * flight task.
 */
namespace JalroRen.Scenarios
{
    public class OperationStage_EnableBackwardMove : OperationStage
    {
        public OperationStage_EnableBackwardMove(string name, Operation operation) : base(name, operation) { }

        protected override void StartStageInternal()
        {
            base.StartStageInternal();
            Operation.Plane.ToggleBackwardMove(true);
            Complete();
        }
    }
}
