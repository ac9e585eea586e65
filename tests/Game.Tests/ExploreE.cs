using System.Linq;
using JalroRen.Scenarios;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public partial class TurnaroundTests
    {
        [Fact]
        public void ExploreE()
        {
            var player = Arrival();
            var operation = ScenarioSystem.operations[0];
            Assert.True(Engine.RunUntil(() => !((GameObject)SceneWiring.Get(JalroRen.Player.PlayerManager.GetInstance(), "playerThirdPersonBody")).activeSelf, 300)); // the marshall's last gesture: on foot again
            // the stages before the walkaround, skipped by force
            for (int i = 0; i < 200 && !ScenarioSystem.OperationStages.OfType<OperationStage_Walkaround>().First().Started; i++)
            {
                foreach (var stage in operation.GetActiveStages()) { System.Console.WriteLine("skip " + stage.ID + " " + stage.GetType().Name + " " + stage.Name); stage.Complete(); }
                Engine.RunFrames(1);
            }
            Assert.True(ScenarioSystem.OperationStages.OfType<OperationStage_Walkaround>().First().Started);
            foreach (var s in ScenarioSystem.OperationStages) System.Console.WriteLine(s.ID + " " + s.GetType().Name + " '" + s.Name + "' started=" + s.Started + " done=" + s.IsCompleted);
            Engine.FrameTime = Time.fixedDeltaTime = 0.1f;
            try
            {
                Walkaround(player, operation);
                Pushback(player, operation);
                Departure(player, operation);
            }
            finally { Engine.FrameTime = Time.fixedDeltaTime = 0.02f; }
        }
    }
}
