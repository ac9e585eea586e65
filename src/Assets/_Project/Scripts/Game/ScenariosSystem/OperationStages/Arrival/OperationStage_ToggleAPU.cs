/*
 * Turns the plane's APU on or off and waits for the plane to report the resulting state. Only
 * single player or the server issues the start or stop command. The stage completes through
 * ReceiveEvent when an APU_Enabled or APU_Disabled event matches the requested state, and
 * APU_Enabling events update the optional task's percentage text. An optional skip time completes
 * the stage without touching the APU.
 */
using FishNet;
using FishNet.Managing;
using FishNet.Object;
using JalroRen.Scenarios;
using JalroRen.Tutorials;
using JalroRen.UI;
using UnityEngine;

namespace JalroRen.Scenarios
{
    public class OperationStage_ToggleAPU : OperationStage
    {
        bool shouldBeTurnedOn;
        /// <summary>
        /// Stays at default unless the second constructor is used, and default turns the skip check
        /// off.
        /// </summary>
        System.DateTime skipThatStageTime;
        public OperationStage_ToggleAPU(string name, Operation operation, bool shouldBeTurnedOn) : base(name, operation)
        {
            this.shouldBeTurnedOn = shouldBeTurnedOn;
        }

        public OperationStage_ToggleAPU(string name, Operation operation, bool shouldBeTurnedOn, System.DateTime skipThatStageTime) : base(name, operation)
        {
            this.shouldBeTurnedOn = shouldBeTurnedOn;
            this.skipThatStageTime = skipThatStageTime;
        }

        public OperationStage_ToggleAPU(string name, Operation operation, bool shouldBeTurnedOn, FlightTask flightTask) : base(name, operation, flightTask)
        {
            this.shouldBeTurnedOn = shouldBeTurnedOn;
        }

        protected override void StartStageInternal()
        {
            base.StartStageInternal();

            FlightTask?.Active();
            // Example: with a skip time of 10:00 and game time of 10:05, the stage completes at
            // once and the APU is left as it is.
            if (skipThatStageTime != default && EvleZa.TimeSystem.TimeData.DateTime >= skipThatStageTime)
            {
                Complete();
                return;
            }

            if (shouldBeTurnedOn)
            {
                if (!LocalNetworkManager.GetInstance().MultiplayerEnabled || InstanceFinder.IsServer)
                    Operation.Plane.StartAPU(false);
            }
            else
            {
                if (!LocalNetworkManager.GetInstance().MultiplayerEnabled || InstanceFinder.IsServer)
                    Operation.Plane.StopAPU(false, 0f);
            }
        }

        public override bool ReceiveEvent(Enums.OperationStage operationStage, object ob = null)
        {
            switch (operationStage)
            {
                case Enums.OperationStage.APU_Enabled:
                    // A state event that does not match is still reported as handled, but it does
                    // not complete the stage.
                    if (shouldBeTurnedOn)
                    {
                        Complete();
                    }
                    return true;
                case Enums.OperationStage.APU_Disabled:
                    if (!shouldBeTurnedOn)
                    {
                        Complete();
                    }
                    return true;
                case Enums.OperationStage.APU_Enabling:
                    // ob must hold a boxed int, or the unboxing cast fails; for example 45 shows
                    // "45%".
                    UpdateAPUActivationPercent((int)ob);
                    return true;
                default:
                    // Only unmatched events reach base.ReceiveEvent.
                    return base.ReceiveEvent(operationStage, ob);
            }
        }

        private void UpdateAPUActivationPercent(int percent)
        {
            if (FlightTask != null)
            {
                FlightTask.UpdateExtraTextServerCall(percent.ToString() + "%");
            }
        }

        public override void Complete()
        {
            if (FlightTask != null)
            {
                // The main-task sound plays only when there is a flight task.
                FlightTask.Complete();
                UIAudio.Instance.CompleteMainTask();
            }

            base.Complete();
        }
    }
}
