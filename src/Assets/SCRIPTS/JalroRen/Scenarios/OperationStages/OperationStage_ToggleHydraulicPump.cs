/*
 * Starts or stops the plane's hydraulic pump and finishes the stage when the plane's callback
 * fires. If an optional skip time is set and the game clock has already reached it, the stage
 * completes at once without touching the pump.
 */
using FishNet;
using FishNet.Managing;
using FishNet.Object;
using JalroRen.EvleZa;
using System;
using UnityEngine;

namespace JalroRen.Scenarios
{
    public class OperationStage_ToggleHydraulicPump : OperationStage
    {
        bool shouldBeTurnedOn;
        /// <summary>
        /// Stays at default when the first constructor is used, and default disables the skip
        /// check.
        /// </summary>
        DateTime skipThatStageTime;
        public OperationStage_ToggleHydraulicPump(string name, Operation operation, bool shouldBeTurnedOn) : base(name, operation)
        {
            this.shouldBeTurnedOn = shouldBeTurnedOn;
        }

        public OperationStage_ToggleHydraulicPump(string name, Operation operation, bool shouldBeTurnedOn, DateTime skipThatStageTime) : base(name, operation)
        {
            this.shouldBeTurnedOn = shouldBeTurnedOn;
            this.skipThatStageTime = skipThatStageTime;
        }
        protected override void StartStageInternal()
        {
            base.StartStageInternal();

            // Example: with a skip time of 10:00 and a game clock of 10:05, the stage completes
            // immediately and the pump command is never sent.
            if (skipThatStageTime != default && TimeSystem.TimeData.DateTime >= skipThatStageTime)
            {
                Complete();
                return;
            }

            if (shouldBeTurnedOn == true)
            {
                // Complete is passed as the callback, so the stage ends only when the plane
                // reports that the pump action is done.
                Operation.Plane.StartHydraulicPump(Complete);
            }
            else
            {
                Operation.Plane.StopHydraulicPump(Complete);
            }
        }
    }
}
