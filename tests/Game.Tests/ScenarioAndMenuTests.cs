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

        /// <summary>The level's score table as the GlobalLogic scene sets it: refuelling's points, every difficulty at x1.</summary>
        static void ScoreTable()
        {
            var score = Object.FindObjectOfType<ScoreSystem>();
            int Action(Enums.ScoreSystemAction a) => (int)a;
            JsonUtility.FromJsonOverwrite("{\"operationScoreDatas\":[{\"name\":" + (int)Enums.ScoreSystemOperation.Fuel + ",\"points\":0,\"pointsMin\":-100,\"pointsMax\":200,\"actionScoreDatas\":["
                + "{\"name\":" + Action(Enums.ScoreSystemAction.Fuel_GroundingConnection) + ",\"points\":10},"
                + "{\"name\":" + Action(Enums.ScoreSystemAction.Fuel_FuelingCorrectAmount) + ",\"points\":50},"
                + "{\"name\":" + Action(Enums.ScoreSystemAction.Fuel_FuelingWithOutGrounding) + ",\"points\":-5},"
                + "{\"name\":" + Action(Enums.ScoreSystemAction.Fuel_CorrectCompleate) + ",\"points\":40}]}]}", score);
            var multipliers = (Dictionary<Enums.Difficulty, float>)Get(score, "difficultyMultipliersDictionary");
            foreach (Enums.Difficulty difficulty in System.Enum.GetValues(typeof(Enums.Difficulty))) multipliers[difficulty] = 1;
        }

        /// <summary>The start up to the main menu (host's scenes), with the level's extras.</summary>
        static void MainMenu()
        {
            Engine.Clear(true);
            Application.RunInitializeOnLoadMethods(typeof(ScenarioSystem).Assembly);
            Steamworks.SteamAPI.Init();
            Scenes.Register();
            var globalLogic = (System.Action)System.Delegate.CreateDelegate(typeof(System.Action), typeof(Scenes).GetMethod("GlobalLogic", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static));
            SceneManager.RegisterBuilder("GlobalLogic", () => { globalLogic(); ScoreTable(); });
            JalroRen.Weather.WeatherSystem.MetarDataAddress = JalroRen.Weather.WeatherSystem.MetarDataFallbackAddress = "http://127.0.0.1:9/metar?stationString={icao}";
            LevelExtras();
            SceneManager.LoadScene("MainMenu");
            Engine.RunFrames(5);
            SkinManager.instance.GetPlaneSkins().Add(new PlaneSkin { skinName = "Icelandair", planeName = "B737", airlineName = "Icelandair", skinType = Enums.PlaneSkinType.Default,
                textures2D = new List<Texture2D>(), bollardPrefabIndexes = new int[0], airports = new List<EAirportType>() });
        }

        static void Click(Component ui)
        {
            UnityEngine.EventSystems.ExecuteEvents.Execute(ui.gameObject, new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current),
                UnityEngine.EventSystems.ExecuteEvents.pointerClickHandler);
            Engine.RunFrames(2);
        }

        static void PressBack()
        {
            UnityEngine.InputSystem.InputSystem.Press("<Keyboard>/escape");
            Engine.RunFrames(1);
            UnityEngine.InputSystem.InputSystem.Release("<Keyboard>/escape");
            Engine.RunFrames(1);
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

            // refuelling's steps as the plane and the cistern report them: the cistern parked, grounding on, the tanks full, grounding off, the task confirmed
            var plane = ScenarioSystem.operations[0].Plane;
            var scenario = ScenarioSystem.GetInstance();
            foreach (var step in new[] { Enums.OperationStage.Fuel_CisternInArea, Enums.OperationStage.Fuel_GroundingConnection })
                Assert.True(scenario.SendEvent(plane, step));
            Assert.True(scenario.SendEvent(plane, Enums.OperationStage.Fuel_UpdatingFuelLevel, 8000f));
            foreach (var step in new[] { Enums.OperationStage.Fuel_GroundingDisconnection, Enums.OperationStage.Fuel_PanelClose, Enums.OperationStage.Fuel_TaskConfirm })
                Assert.True(scenario.SendEvent(plane, step));
            Assert.True(Stage("Refuel plane.").IsCompleted);
            Assert.Equal(100, ScoreSystem.Instance.GetScore()); // 10 for the grounding, 50 for the right amount, 40 for a clean finish

            // the rest runs by itself: the pump, the APU (the flight's last task), the engines, taxiing; the flight done, the end screen shows the score
            var endScreen = Get(JalroRen.UI.UIManager.Instance, "endGameScreen");
            Assert.True(Engine.RunUntil(() => ((TMPro.TMP_Text)Get(endScreen, "totalScoreText")).text == "100", 600));
            Assert.True(Stage("Enable APU.").IsCompleted);
            Assert.True(Stage("Go to departure runway start.").Started);
        }
    
        [Fact]
        public void MenuPanelsStackAndBackReturnsToThePreviousOne()
        {
            MainMenu();
            var stack = global::MainMenu.GetInstance().GetMainMenuPanelsStack();
            var mainButtons = stack.Peek();
            Assert.Equal("MainButtons", mainButtons.name);
            if (Object.FindObjectOfType<DevicePanel>() is DevicePanel devices) Click((Component)Get(devices, "backButton")); // the first launch's devices panel

            // Play: the game modes; scenario mode: the airports; the airport: its scenarios, those under Resources/Scenarios
            Click(GameObject.Find("PlayButton").GetComponent<UnityEngine.UI.Button>());
            var gameMode = Assert.IsType<GameModePanel>(stack.Peek());
            Assert.False(mainButtons.gameObject.activeSelf);
            Click((Component)Get(gameMode, "scenarioModeButton"));
            Assert.IsType<ScenerioSelectionPanel>(stack.Peek());
            Click(Object.FindObjectOfType<AirportButton>());
            var scenarios = Assert.IsType<ScenerioPanel>(stack.Peek());
            Assert.Equal(4, stack.Count);
            var listed = scenarios.GetComponentsInChildren<ScenarioToggle>().Select(t => t.Data.ScenarioName).ToList();
            Assert.Contains("FirstDeparture", listed);
            Assert.Equal(Resources.LoadAll<TextAsset>("Scenarios").Select(t => t.name).OrderBy(n => n), listed.OrderBy(n => n));

            // Back (Esc) closes the top panel and opens the one under it, down to the main buttons
            PressBack();
            Assert.IsType<ScenerioSelectionPanel>(stack.Peek());
            Assert.False(scenarios.gameObject.activeSelf);
            Assert.True(stack.Peek().gameObject.activeSelf);
            PressBack();
            PressBack();
            Assert.Same(mainButtons, stack.Peek());
            Assert.True(mainButtons.gameObject.activeSelf);
        }
    }
}
