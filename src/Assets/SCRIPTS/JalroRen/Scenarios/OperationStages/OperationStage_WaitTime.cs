/*
 * Holds the scenario until a game-clock time is reached. The target is either an absolute DateTime
 * or a number of seconds counted from stage start. At start the target is registered with
 * ScenarioSystem.AddTimeWaitingOperationStage, and Complete removes that registration. An optional
 * skip time ends the stage immediately once the clock has passed it.
 */
using System;
using JalroRen;
using JalroRen.EvleZa;

namespace JalroRen.Scenarios
{
    public class OperationStage_WaitTime : OperationStage
    {
        DateTime waitTime;
        /// <summary>
        /// A non-zero value replaces waitTime at start with the current time plus this many
        /// seconds.
        /// </summary>
        float seconds;
        DateTime skipThatStageTime;
        public OperationStage_WaitTime(string name, Operation operation, JalroRen.UI.FlightTask flightTask, DateTime waitTime) : base(name, operation, flightTask)
        {
            this.waitTime = waitTime;
            seconds = 0;
        }

        public OperationStage_WaitTime(string name, Operation operation, DateTime waitTime) : base(name, operation)
        {
            this.waitTime = waitTime;
            seconds = 0;
        }

        public OperationStage_WaitTime(string name, Operation operation, float seconds) : base(name, operation)
        {
            this.seconds = seconds;

        }
        public OperationStage_WaitTime(string name, Operation operation, DateTime waitTime, DateTime skipThatStageTime) : base(name, operation)
        {
            this.waitTime = waitTime;
            seconds = 0;
            this.skipThatStageTime = skipThatStageTime;
        }
        protected override void StartStageInternal()
        {
            base.StartStageInternal();

            // Same skip rule as the other stages: an unset (default) skip time never skips.
            if (skipThatStageTime != default && TimeSystem.TimeData.DateTime >= skipThatStageTime)
            {
                Complete();
                return;
            }

            FlightTask?.Active();

            // Example: with seconds set to 30 and the current scenario time 14:00:00, the target
            // becomes 14:00:30.
            if (seconds != 0)
            {
                waitTime = ScenarioSystem.GetCurrentTime().AddSeconds(seconds);
            }

            // An absolute target whose day of month is ahead of the clock's is pulled back by that
            // difference. A target of day 12 at 08:00 with the clock on day 10 becomes day 10 at
            // 08:00. Only the Day fields are compared.
            if (seconds == 0 && waitTime.Day - TimeSystem.TimeData.DateTime.Day >= 1)
            {
                waitTime = waitTime.Subtract(new TimeSpan(waitTime.Day - TimeSystem.TimeData.DateTime.Day,0,0,0));
            }
            ScenarioSystem.AddTimeWaitingOperationStage(this, waitTime);
        }

        /// <summary>
        /// The FlightTask is optional, so its completion and sound are skipped when none was given.
        /// The time registration is removed before the base completion runs.
        /// </summary>
        public override void Complete()
        {
            if (FlightTask != null)
            {
                FlightTask.Complete();
                UIAudio.Instance.CompleteMainTask();
            }
            ScenarioSystem.RemoveTimeWaitingOperationStage(this);
            base.Complete();
        }

    }
}
