using Steamworks;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class PlatformTests
    {
        [Fact]
        public void AchievementsAndStatsGoThroughSteam()
        {
            Engine.Clear(true);
            SteamAPI.Init();
            var platform = new GameObject("PlatformManager").AddComponent<PlatformManager>();
            Engine.RunFrames(1);

            platform.UnlockAchievement(Enums.Achievement.ACH_AIRPORT_SIM);
            platform.IncrementAchievementStat(Enums.AchievementStat.push_aircrafts_count);
            platform.IncrementAchievementStat(Enums.AchievementStat.push_aircrafts_count);

            Assert.True(platform.AchievementUnlocked(Enums.Achievement.ACH_AIRPORT_SIM));
            Assert.Equal(2, platform.GetAchievementStat(Enums.AchievementStat.push_aircrafts_count));
        }
    }
}
