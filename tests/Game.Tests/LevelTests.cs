using System;
using System.Collections;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    public class LevelTests
    {
        /// <summary>The start picks the scenario in the menu as the player would and reaches the level.</summary>
        [Fact]
        public void StartReachesTheLevelWithTheFirstStageStarted()
        {
            // Set before Run, since it bounds how many frames the run lasts.
            Program.FramesToRun = 60;
            Program.Run(new[] { "FirstDeparture" });

            Assert.Contains("GlobalLogic", SceneManager.LoadHistory);
            // The scenario system is reached by name in the Game assembly, and its first stage is
            // read through dynamic.
            var system = Type.GetType("JalroRen.Scenarios.ScenarioSystem, Game");
            dynamic first = ((IList)system.GetProperty("OperationStages").GetValue(null))[0];
            Assert.Equal("Spawning plane.", (string)first.Name);
            Assert.True((bool)first.Started);
        }
    }
}
