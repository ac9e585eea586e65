using System.Linq;
using JalroRen.Scenarios;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    /// <summary>The turnaround's jobs at stand 1, in the start's level.</summary>
    public class TurnaroundTests
    {
        /// <summary>The start's level with the scenario picked in the menu, its plane spawned at stand 1.</summary>
        static Plane Level(string scenario)
        {
            Engine.Clear(true);
            Application.RunInitializeOnLoadMethods(typeof(ScenarioSystem).Assembly);
            Steamworks.SteamAPI.Init();
            Scenes.Register();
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
    }
}
