/*
 * Toggles the plane's pilots on or off according to the state given at construction, then
 * completes immediately.
 */
namespace JalroRen.Scenarios
{
    public class OperationStage_SpawnPilots : OperationStage
    {
        bool state;
        public OperationStage_SpawnPilots(string name, Operation operation, bool state) : base(name, operation)
        {
            this.state = state;
        }

        protected override void StartStageInternal()
        {
            base.StartStageInternal();

            Operation.Plane.TogglePilots(state);
            Complete();
        }
    }
}
