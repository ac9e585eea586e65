using System.Collections.Generic;
using System.Linq;
using JalroRen.Scenarios;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.SceneManagement;
using Xunit;
using static SceneWiring;

namespace Game.Tests
{
    /// <summary>The scenario's operations stage by stage, the tutorials, and the main menu's panels.</summary>
    public class ScenarioAndMenuTests
    {
        /// <summary>What the level's scenes hold beside host's builders: the plane prefab the planes list names,
        /// its skin, the vehicles register, the sounds, the task tracker and the indicators.</summary>
        static void LevelExtras()
        {
            var holder = Make("Prefabs");
            Object.DontDestroyOnLoad(holder);
            var plane = Make<Plane>("B737", holder.transform);
            Set(plane, "planeData", Resources.Load<JalroRen.Vehicles.PlaneData>("Planes/B737MAX8"));
            Fill(plane);
            Set(Set(plane.GetPlaneSkinGraphics(), "planeName", "B737"), "bollardPointsContainer", null);
            var movement = Get(plane, "vehicleMovement");
            Set(movement, "movingObject", plane.transform);
            Set(movement, "followPoint", Make("FollowPoint", plane.transform).ChildActive().transform);
            Set(movement, "wheel", Make("FrontWheel", plane.transform).ChildActive().transform);
            ((Component)Get(plane, "fuelPanelLight")).gameObject.AddComponent<UnityEngine.Rendering.HighDefinition.HDAdditionalLightData>();
            plane.gameObject.SetActive(true);
            Addressables.Register("B 737 MAX 8", plane.gameObject);

            var kept = Make("LevelExtras");
            Object.DontDestroyOnLoad(kept);
            Make("VehiclesRegister", kept.transform).AddComponent<JalroRen.Vehicles.VehiclesRegister>().gameObject.AddComponent<JalroRen.ComponentTags.InitializableElementTag>();
            var audio = Make<AudioManager>("AudioManager", kept.transform);
            var sounds = string.Join(",", System.Enum.GetValues(typeof(Enums.Audio)).Cast<int>().Select(a => "{\"audio\":" + a + ",\"fmodEvent\":{}}"));
            JsonUtility.FromJsonOverwrite("{\"audioObjects\":[" + sounds + "]}", audio);
            var tracker = Make<JalroRen.UI.TaskTrackerUI>("TaskTracker", kept.transform);
            tracker.gameObject.AddComponent<CanvasGroup>();
            Fill(tracker);
            Fill(Make<JalroRen.UI.IndicatorSpawner>("IndicatorSpawner", kept.transform));
            foreach (Transform child in kept.transform) child.gameObject.SetActive(true);
            kept.SetActive(true);
        }

        /// <summary>The start up to the main menu (host's scenes), with the level's extras.</summary>
        static void MainMenu()
        {
            Engine.Clear(true);
            Application.RunInitializeOnLoadMethods(typeof(ScenarioSystem).Assembly);
            Steamworks.SteamAPI.Init();
            Scenes.Register();
            JalroRen.Weather.WeatherSystem.MetarDataAddress = JalroRen.Weather.WeatherSystem.MetarDataFallbackAddress = "http://127.0.0.1:9/metar?stationString={icao}";
            LevelExtras();
            SceneManager.LoadScene("MainMenu");
            Engine.RunFrames(5);
            SkinManager.instance.GetPlaneSkins().Add(new PlaneSkin { skinName = "Icelandair", planeName = "B737", airlineName = "Icelandair", skinType = Enums.PlaneSkinType.Default,
                textures2D = new List<Texture2D>(), bollardPrefabIndexes = new int[0], airports = new List<EAirportType>() });
        }

        static OperationStage Stage(string name) => ScenarioSystem.OperationStages.First(s => s.Name == name);

        [Fact]
        public void ScenarioStagesAdvanceAsTheirJobsAreDone()
        {
            MainMenu();
            Scenes.Play("FirstDeparture");
            Engine.RunFrames(60);

            // the scenario's one departure at stand 1 with its one task, refuelling
            Assert.Single(ScenarioSystem.operations);
            Assert.Equal("B 737 MAX 8", ScenarioSystem.operations[0].GetPlaneModel());
            Assert.Equal("FI204", ScenarioSystem.operations[0].PlaneCode);
            Assert.Equal(new[] { "Spawning plane.", "Correct plane parking position.", "Turn off all the lights.", "Spawn chocks", "Set parkingSpot Plane", "Refuel plane." },
                ScenarioSystem.OperationStages.Take(6).Select(s => s.Name));
            // the automatic stages have run one after the other; refuelling waits for the player
            Assert.All(ScenarioSystem.OperationStages.Take(5), s => Assert.True(s.IsCompleted));
            Assert.True(Stage("Refuel plane.").Started);
            Assert.False(Stage("Enable hydraulic pump.").Started);
        }
    }
}
