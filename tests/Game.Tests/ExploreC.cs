using System.Linq;
using JalroRen.Scenarios;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace Game.Tests
{
    /// <summary>Helper C's exploration: the arrival, the stages before by force, then the scenario's own luggage stages.</summary>
    public class ExploreC : System.IDisposable
    {
        readonly ITestOutputHelper output;
        public ExploreC(ITestOutputHelper output) => this.output = output;
        public void Dispose() => typeof(ScenarioSystem).GetProperty("OperationStages").SetValue(null, null);

        /// <summary>Completes by force every active stage until one of type T is active.</summary>
        void SkipTo<T>(Operation operation) where T : OperationStage
        {
            for (int i = 0; i < 50 && !operation.GetActiveStages().OfType<T>().Any(); i++)
            {
                foreach (var s in operation.GetActiveStages().Where(s => !(s is T)))
                {
                    output.WriteLine("skip: " + s.GetType().Name + " '" + s.Name + "'");
                    s.Complete();
                }
                Engine.RunFrames(2);
            }
            foreach (var s in operation.GetActiveStages()) output.WriteLine("active: " + s.GetType().Name + " '" + s.Name + "'");
        }

        [Fact]
        public void PlaysTheLuggageStages()
        {
            var player = TurnaroundTests.Arrival();
            var operation = ScenarioSystem.operations[0];
            JalroRen.Player.PlayerManager.GetInstance().ExitMarshallMode(); // the marshall's last gesture (helper A's part) leaves the player on foot
            Engine.RunFrames(5);
            SkipTo<OperationStage_UnloadLuggage>(operation);
            TurnaroundTests.UnloadLuggage(player, operation);
            SkipTo<OperationStage_LoadLuggage>(operation);
            TurnaroundTests.LoadLuggage(player, operation);
            Assert.Equal(4, operation.Plane.GetCurrentLuggageCount());
            SkipTo<OperationStage_Pushback>(operation);
            Assert.Equal(0, operation.Plane.GetCurrentLuggageCount()); // the automatic Despawn luggage before the pushback
            Assert.Empty(Object.FindObjectsOfType<LuggageBag>());
        }
    }
}
