using System.Linq;
using JalroRen.Scenarios;
using JalroRen.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    /// <summary>The turnaround's jobs at stand 1, in the start's level.</summary>
    public class TurnaroundTests : System.IDisposable
    {
        /// <summary>The scenario's lists are static: a later test's level starts without this one's stages.</summary>
        public void Dispose() => typeof(ScenarioSystem).GetProperty("OperationStages").SetValue(null, null);

        /// <summary>The start's level with the scenario picked in the menu, its plane spawned at stand 1.</summary>
        static Plane Level(string scenario)
        {
            Engine.Clear(true);
            Application.RunInitializeOnLoadMethods(typeof(ScenarioSystem).Assembly);
            Steamworks.SteamAPI.Init();
            Scenes.Register();
            JalroRen.Weather.WeatherSystem.MetarDataAddress = JalroRen.Weather.WeatherSystem.MetarDataFallbackAddress = "http://127.0.0.1:9/metar?stationString={icao}";
            SceneManager.LoadScene("MainMenu");
            Engine.RunFrames(5);
            Scenes.Play(scenario);
            Engine.RunUntil(() => ScenarioSystem.operations?.FirstOrDefault()?.Plane != null, 300);
            Engine.RunFrames(5);
            return ScenarioSystem.operations[0].Plane;
        }

        [Fact]
        public void BagsLeaveTheHoldsForTheTerminalAndBagsFromTheLuggageRoomGoIn()
        {
            var plane = Level("FirstDeparture");
            var front = plane.GetCargos()[0];

            Assert.Equal(4, plane.StartLuggageUnloading(4)); // two bags in each hold's slots
            var unloaded = Object.FindObjectsOfType<LuggageBag>();
            Assert.Equal(4, unloaded.Length);
            var dropZone = GameObject.FindGameObjectWithTag("LuggageDropZone");
            foreach (var bag in unloaded) bag.transform.position = dropZone.transform.position; // carried to the terminal
            Engine.RunUntil(() => unloaded.All(b => b == null), 300);
            Assert.All(unloaded, b => Assert.True(b == null));

            GameObject spawned = null;
            LuggageSystem.Instance.AddSpawnTaskCart(1, plane.GetPlaneCode(), b => spawned = b); // the departing flight's bag in the luggage room
            Engine.RunUntil(() => spawned != null && !spawned.GetComponent<Rigidbody>().isKinematic, 600);
            front.SetCanOpen(true);
            front.ForceOpenCargoDoor();
            front.SetLuggageToLoad(1);
            int toLoad = 1;
            front.AddToLoadObserver(v => toLoad = v);
            spawned.transform.position = front.transform.position; // carried to the front hold
            Engine.RunFrames(2);

            Assert.Equal(1, front.GetCurrentLuggageCount());
            Assert.Equal(0, toLoad);
        }
        [Fact]
        public void WalkaroundShowsThePlanesItemsAndEndsWhenThePlayerConfirmsIt()
        {
            var plane = Level("FirstDeparture");
            var operation = ScenarioSystem.operations[0];
            var subtasks = new[] { Enums.SubtaskType.CheckPlane, Enums.SubtaskType.ManageEvents, Enums.SubtaskType.ConfirmTask }.Select(t => new FlightTask(t.ToString(), new string[0], t)).ToArray();
            var task = new FlightTask("FLIGHT_TASK_WALKAROUND", new string[0], subtasks);
            foreach (var t in subtasks.Append(task))
                t.Initialize(new Flight(false, System.DateTime.Now, plane.GetPlaneCode(), "EGLL", "Stand1", new System.Collections.Generic.List<FlightTask> { task }),
                    SceneWiring.Fill(SceneWiring.Make("TaskRow").ChildActive().AddComponent<FlightTaskRaw>()));
            var items = plane.GetComponentsInChildren<WalkaroundItem>(true);
            Assert.NotEmpty(items);
            Assert.All(items, i => Assert.False(i.gameObject.activeSelf)); // hidden until the walkaround starts
            var stage = new OperationStage_Walkaround("Walkaround.", operation, task);

            operation.SetOperationStages(new Tree<OperationStage>(stage));
            Engine.RunFrames(2);
            Assert.All(items, i => Assert.True(i.gameObject.activeSelf));
            var confirm = ((Walkaround)SceneWiring.Get(plane, "walkaround")).GetRingPiece(Enums.UIRingAction.ConfirmWalkaround);
            Assert.True(confirm.Condition());
            confirm.Action(null); // the player's ring: confirm the walkaround

            Assert.True(stage.IsCompleted);
            Assert.Equal(FlightTask.TaskState.Completed, task.State);
            Assert.All(items, i => Assert.False(i.gameObject.activeSelf));
        }
    }
}
