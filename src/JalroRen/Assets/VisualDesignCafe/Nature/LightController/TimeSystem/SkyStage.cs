using System;

namespace JalroRen.Graphics
{
    /// <summary>
    /// Part of the day the sky is in; TimeSystem works it out from the sun's phases.
    /// </summary>
    public enum SkyStage
    {
        Dawn_Sunrise,
        Sunrise_DayLight,
        Sunset_Dusk,
        Dusk_Dawn
    }

    /// <summary>
    /// Listener that TimeSystem refreshes with the current sky stage.
    /// </summary>
    public class SkyStageEvent
    {
        private readonly Action<SkyStage> onRefresh;

        public SkyStageEvent(Action<SkyStage> onRefresh)
        {
            this.onRefresh = onRefresh;
        }

        public void Refresh(SkyStage skyStage)
        {
            onRefresh?.Invoke(skyStage);
        }
    }
}
