/*
 * Completes immediately on start after calling PlaneManager's SetRaodTaken with false.
 */
using FishNet.Managing;
using FishNet.Object;
using UnityEngine;

namespace JalroRen.Scenarios
{
    public class OperationStage_ClearRoad : OperationStage
    {
        public OperationStage_ClearRoad(string name, Operation operation) : base(name, operation)
        {

        }

        protected override void StartStageInternal()
        {
            base.StartStageInternal();

            PlaneManager.GetInstance().SetRaodTaken(false);

            // The stage never waits for input; start and completion happen in the same call.
            Complete();
        }
    }
}
