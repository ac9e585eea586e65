using System.Linq;
using JalroRen.Scenarios;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace Game.Tests
{
    /// <summary>Helper A's exploration: the arrival, then the scenario's own stages 14 to 17.</summary>
    public class ExploreA : System.IDisposable
    {
        readonly ITestOutputHelper output;
        public ExploreA(ITestOutputHelper output) => this.output = output;
        public void Dispose() => typeof(ScenarioSystem).GetProperty("OperationStages").SetValue(null, null);

        [Fact]
        public void PlaysStagesFourteenToSeventeen()
        {
            var player = TurnaroundTests.Arrival();
            var operation = ScenarioSystem.operations[0];
            foreach (var s in operation.GetActiveStages()) output.WriteLine("active: " + s.GetType().Name + " '" + s.Name + "'");
            Assert.All(ScenarioSystem.OperationStages.Where(s => s.Name == "Hide Pilots." || s is OperationStage_SwitchLights && s.Name == "Turn off all the lights."), s => Assert.True(s.IsCompleted)); // 13 and 14 ran by themselves
            TurnaroundTests.PlaceCones(player, operation);
            TurnaroundTests.ConnectGpu(player, operation);
            TurnaroundTests.ConnectStairs(player, operation);
        }
    }
}
