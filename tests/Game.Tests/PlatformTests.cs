using System.Linq;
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
            // Resets the engine and the Steam session, loads the main menu for one frame, then
            // drives the platform manager: a stat incremented twice from zero reads back as 2, and
            // ACH_AIRPORT_SIM stays locked until the last of every other achievement is unlocked.
            Engine.Clear(true);
            SteamAPI.Shutdown();
            SteamAPI.Init();
            // Passing true also clears achievements, so the count starts at zero and no earlier
            // unlock leaks in.
            SteamUserStats.ResetAllStats(true);
            Scenes.Register();
            UnityEngine.SceneManagement.SceneManager.LoadScene("MainMenu");
            Engine.RunFrames(1);
            var platform = PlatformManager.GetInstance();

            platform.IncrementAchievementStat(Enums.AchievementStat.push_aircrafts_count);
            platform.IncrementAchievementStat(Enums.AchievementStat.push_aircrafts_count);
            Assert.Equal(2, platform.GetAchievementStat(Enums.AchievementStat.push_aircrafts_count));

            // unlocking every other achievement awards ACH_AIRPORT_SIM
            var others = System.Enum.GetValues<Enums.Achievement>().Where(a => a != Enums.Achievement.ACH_AIRPORT_SIM).ToList();
            // Holding back others[0] shows ACH_AIRPORT_SIM is still locked while one achievement
            // remains.
            foreach (var achievement in others.Skip(1)) platform.UnlockAchievement(achievement);
            Assert.False(platform.AchievementUnlocked(Enums.Achievement.ACH_AIRPORT_SIM));
            platform.UnlockAchievement(others[0]);
            Assert.True(platform.AchievementUnlocked(Enums.Achievement.ACH_AIRPORT_SIM));
        }
    }
}
