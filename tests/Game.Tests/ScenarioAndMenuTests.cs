using System.Collections.Generic;
using System.Linq;
using JalroRen.Scenarios;
using JalroRen.Tutorials;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static SceneWiring;

namespace Game.Tests
{
    /// <summary>The scenario's operations stage by stage, the tutorials, and the main menu's panels.</summary>
    public class ScenarioAndMenuTests
    {
        /// <summary>The start up to the main menu (host's scenes).</summary>
        static void MainMenu()
        {
            // Each test starts from a cleared engine. Tests run one at a time, so state must not
            // carry over between them.
            Engine.Clear(true);
            // The game assembly's load-time initialisers run before the first scene, as at a real
            // start.
            Application.RunInitializeOnLoadMethods(typeof(ScenarioSystem).Assembly);
            Steamworks.SteamAPI.Init();
            Scenes.Register();
            // Both weather addresses point at the local machine, so the menu's weather download
            // never reaches a real server.
            JalroRen.Weather.WeatherSystem.MetarDataAddress = JalroRen.Weather.WeatherSystem.MetarDataFallbackAddress = "http://127.0.0.1:9/metar?stationString={icao}";
            SceneManager.LoadScene("MainMenu");
            // A few frames so the menu's objects finish starting up.
            Engine.RunFrames(5);
        }

        static void Click(Component ui)
        {
            UnityEngine.EventSystems.ExecuteEvents.Execute(ui.gameObject, new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current),
                UnityEngine.EventSystems.ExecuteEvents.pointerClickHandler);
            // Two frames so the panel change caused by the click takes effect.
            Engine.RunFrames(2);
        }

        static void PressBack() => Press("<Keyboard>/escape");

        static void Press(string key)
        {
            UnityEngine.InputSystem.InputSystem.Press(key);
            Engine.RunFrames(1);
            UnityEngine.InputSystem.InputSystem.Release(key);
            Engine.RunFrames(1);
        }

        /// <summary>
        /// First throws when no stage has the name, so a renamed stage fails where it is looked up.
        /// </summary>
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
            // The first six stages, in the order the scenario runs them.
            Assert.Equal(new[] { "Spawning plane.", "Correct plane parking position.", "Turn off all the lights.", "Spawn chocks", "Set parkingSpot Plane", "Refuel plane." },
                ScenarioSystem.OperationStages.Take(6).Select(s => s.Name));
            // the automatic stages have run one after the other; refuelling waits for the player
            Assert.All(ScenarioSystem.OperationStages.Take(5), s => Assert.True(s.IsCompleted));
            Assert.True(Stage("Refuel plane.").Started);
            Assert.False(Stage("Enable hydraulic pump.").Started);

            // refuelling's steps as the plane and the cistern report them: the cistern parked, grounding on, the tanks full, grounding off, the task confirmed
            var plane = ScenarioSystem.operations[0].Plane;
            var scenario = ScenarioSystem.GetInstance();
            // SendEvent returns true when the operation accepts the step. Steps are sent in the
            // order refuelling expects.
            foreach (var step in new[] { Enums.OperationStage.Fuel_CisternInArea, Enums.OperationStage.Fuel_GroundingConnection })
                Assert.True(scenario.SendEvent(plane, step));
            // The fuel level step carries an amount.
            Assert.True(scenario.SendEvent(plane, Enums.OperationStage.Fuel_UpdatingFuelLevel, 8000f));
            foreach (var step in new[] { Enums.OperationStage.Fuel_GroundingDisconnection, Enums.OperationStage.Fuel_PanelClose })
                Assert.True(scenario.SendEvent(plane, step));

            // the player confirms the task on the ring at the plane: walks up to it, B, then the pointer onto a piece and a click: Flight deck, Fuel, Confirm refuelling
            var player = JalroRen.Player.PlayerManager.GetInstance();
            UnityEngine.InputSystem.InputSystem.Press("<Keyboard>/w");
            // Walks forward until the player is in the plane's area. Capped at 600 frames.
            Assert.True(Engine.RunUntil(() => player.CheckAreaCondition(Enums.AreaObject.Plane), 600));
            UnityEngine.InputSystem.InputSystem.Release("<Keyboard>/w");
            Ring("Flight deck", "Fuel", "Confirm refuelling");
            Assert.True(Stage("Refuel plane.").IsCompleted);
            Assert.Equal(100, ScoreSystem.Instance.GetScore()); // 10 for the grounding, 50 for the right amount, 40 for a clean finish

            // the rest runs by itself: the pump, the APU (the flight's last task), the engines, taxiing; the flight done, the end screen shows the score
            var endScreen = Get(JalroRen.UI.UIManager.Instance, "endGameScreen");
            Assert.True(Engine.RunUntil(() => ((JalroRen.UI.UIPanel)Get(endScreen, "uiPanel")).IsOpen, 600));
            Assert.Equal("100", ((TMPro.TMP_Text)Get(endScreen, "totalScoreText")).text);
            Assert.True(Stage("Enable APU.").IsCompleted);
            // A larger frame step lets 1800 frames cover 180 s of game time rather than 36 s at
            // 0.02.
            Engine.FrameTime = 0.1f;
            try
            {
                Assert.True(Engine.RunUntil(() => Stage("Release plane.").IsCompleted, 1800)); // the engines start one after the other, the plane is pushed back, taxies to the runway and departs
            }
            finally { Engine.FrameTime = 0.02f; }
        }

        /// <summary>The player's ring at the plane (B): the pointer swept round onto each piece in turn and clicked.</summary>
        internal static void Ring(params string[] pieces)
        {
            // The ring's active piece text, or null when none. The truth test on e is Unity's own
            // check, so a destroyed element counts as none.
            string Active() => Get(JalroRen.UI.UIManager.Instance.GetRing(), "activeElement") is Component e && e ? ((TMPro.TMP_Text)Get(e, "text")).text : null;
            Press("<Keyboard>/b");
            foreach (var piece in pieces)
            {
                // Tries directions 15 degrees apart, at most 24 of them, until the wanted piece is
                // active.
                for (int angle = 0; angle < 360 && Active() != piece; angle += 15)
                    for (int i = 0; i < 20; i++)
                    {
                        // Angle 0 pushes the pointer straight up: (sin 0, cos 0) = (0, 1). Angle
                        // 90 pushes it right. Twenty frames at 30 per frame carry it well out from
                        // the centre.
                        UnityEngine.InputSystem.InputSystem.Press("<Mouse>/delta", new Vector2(Mathf.Sin(angle * Mathf.Deg2Rad), Mathf.Cos(angle * Mathf.Deg2Rad)) * 30);
                        Engine.RunFrames(1);
                    }
                Assert.Equal(piece, Active());
                Press("<Mouse>/leftButton");
            }
        }

        [Fact]
        public void MenuPanelsStackAndBackReturnsToThePreviousOne()
        {
            MainMenu();
            var stack = global::MainMenu.GetInstance().GetMainMenuPanelsStack();
            var mainButtons = stack.Peek();
            Assert.Equal("MainButtons", mainButtons.name);
            // The devices panel only appears on a first launch. When it is open, it would sit on
            // top of the stack.
            if (Object.FindObjectOfType<DevicePanel>() is DevicePanel devices) Click((Component)Get(devices, "backButton")); // the first launch's devices panel

            // Play: the game modes; scenario mode: the airports; the airport: its scenarios, those under Resources/Scenarios
            Click(GameObject.Find("PlayButton").GetComponent<UnityEngine.UI.Button>());
            var gameMode = Assert.IsType<GameModePanel>(stack.Peek());
            Assert.False(mainButtons.gameObject.activeSelf);
            Click((Component)Get(gameMode, "scenarioModeButton"));
            Assert.IsType<ScenerioSelectionPanel>(stack.Peek());
            Click(Object.FindObjectOfType<AirportButton>());
            var scenarios = Assert.IsType<ScenerioPanel>(stack.Peek());
            // Main buttons, game modes, airports and scenarios make four panels.
            Assert.Equal(4, stack.Count);
            var listed = scenarios.GetComponentsInChildren<ScenarioToggle>().Select(t => t.Data.ScenarioName).ToList();
            Assert.Contains("FirstDeparture", listed);
            // Compared without order: the panel lists every scenario text asset and nothing else.
            Assert.Equal(Resources.LoadAll<TextAsset>("Scenarios").Select(t => t.name).OrderBy(n => n), listed.OrderBy(n => n));

            // Back (Esc) closes the top panel and opens the one under it, down to the main buttons
            PressBack();
            Assert.IsType<ScenerioSelectionPanel>(stack.Peek());
            Assert.False(scenarios.gameObject.activeSelf);
            Assert.True(stack.Peek().gameObject.activeSelf);
            // Two more Backs close the airports and then the game modes.
            PressBack();
            PressBack();
            Assert.Same(mainButtons, stack.Peek());
            Assert.True(mainButtons.gameObject.activeSelf);
        }

        [Fact]
        public void SettingsLeftWithUnsavedChangesAskToApplyOrRevert()
        {
            MainMenu();
            // A saved 1 makes both changes below real changes.
            PlayerPrefs.SetFloat("CameraWobble", 1f);
            var settings = JalroRen.Settings.SettingsUI.GetInstance();
            foreach (var dropdown in settings.GetComponentsInChildren<TMPro.TMP_Dropdown>(true)) // the scene's dropdowns show their choice in a caption
                dropdown.captionText = Make<TMPro.TextMeshProUGUI>("Caption", dropdown.transform).gameObject.ChildActive().GetComponent<TMPro.TextMeshProUGUI>();
            // Turned off and on again so its enable-time setup runs with the captions in place.
            settings.gameObject.SetActive(false);
            settings.gameObject.SetActive(true);
            // The panel is built here and wired to the scene's settings UI.
            var panel = Fill(Set(Make<SettingsPanel>("SettingsPanel", global::MainMenu.GetInstance().transform), "settingsUI", settings));
            var gameplay = Fill(Make<SpriteSwapToggle>("Gameplay", panel.transform)); // the panel's one category
            gameplay.gameObject.SetActive(true);
            // The panel's categories are the one toggle made above.
            Set(Get(panel, "mainCategories"), "options", new List<SpriteSwapToggle> { gameplay });
            var wobble = (UnityEngine.UI.Slider)Get(Get(settings, "gameplaySettingsUI"), "cameraWobbleSlider");

            // a change, then Back: the panel asks first; Apply saves it and closes the panel
            panel.Init();
            wobble.value = 0.4f;
            Assert.True(settings.HasChanges());
            Click((Component)Get(panel, "backButton"));
            Assert.True(panel.IsConfirmationPanelOpened);
            Assert.True(panel.gameObject.activeSelf);
            Click((Component)Get(panel, "confirmPanelButtonApply"));
            Assert.Equal(0.4f, PlayerPrefs.GetFloat("CameraWobble"));
            Assert.False(panel.gameObject.activeSelf);

            // another change, Back, and Yes (leave without saving): the saved value comes back
            panel.Init();
            wobble.value = 0.8f;
            Click((Component)Get(panel, "backButton"));
            Click((Component)Get(panel, "confirmPanelButtonYes"));
            // Leaving without saving puts back the value saved by Apply, not the 0.8.
            Assert.Equal(0.4f, wobble.value);
            Assert.Equal(0.4f, PlayerPrefs.GetFloat("CameraWobble"));
            Assert.False(settings.HasChanges());
            Assert.False(panel.gameObject.activeSelf);
        }

        [Fact]
        public void TutorialStepsAdvanceWithThePlayersActionsToTheEnd()
        {
            MainMenu();
            // A 0 means the entry checked at the end can only have been written by this run.
            PlayerPrefs.SetInt(TutorialManager.FinishedTutorialsPlayerPrefsEntry, 0);
            // the main menu's Tutorials (past the first launch's devices panel), the GPU tutorial's button
            if (Object.FindObjectOfType<DevicePanel>() is DevicePanel devices) Click((Component)Get(devices, "backButton"));
            Click(GameObject.Find("TutorialsButton").GetComponent<UnityEngine.UI.Button>());
            Click(GameObject.Find("GPUTutorialButton").GetComponent<UnityEngine.UI.Button>());
            Assert.True(Engine.RunUntil(() => Object.FindObjectOfType<MapLoader>() is MapLoader l && ((UnityEngine.UI.Button)Get(l, "playButton")).gameObject.activeInHierarchy, 600));
            Click((Component)Get(Object.FindObjectOfType<MapLoader>(), "playButton"));

            // The null-conditional keeps waiting while the manager does not exist yet, rather than
            // throwing.
            Assert.True(Engine.RunUntil(() => TutorialManager.GetInstance()?.ActiveTutorial.tutorialQueue != null, 300));
            var queue = TutorialManager.GetInstance().ActiveTutorial.tutorialQueue;
            Assert.Equal(Enums.Tutorial.GPU, TutorialManager.GetInstance().ActiveTutorial.tutorialType);
            Assert.True(Engine.RunUntil(() => queue.GetCurrentPopup()?.name == "TUTORIAL_WELCOME" && queue.GetCurrentPopup().IsStagePopupActive(), 300));
            // the welcome hint closes by itself; the next step waits for the player at the plane's GPU flap
            Assert.True(Engine.RunUntil(() => queue.GetCurrentPopup().name == "TUTORIAL_GPU_FLAP_OPENED", 300));
            // A hundred frames on, the flap step's hint is still closed: it waits for the player.
            Engine.RunFrames(100);
            Assert.False(queue.GetCurrentPopup().IsStagePopupActive());

            var plane = ScenarioSystem.operations[0].Plane;
            PlayerOnFootTests.UseHandle(Object.FindObjectOfType<Character>(), plane.GetGpuPanelInteraction()); // walked to the flap, E
            Assert.True(queue.GetCurrentPopup().IsStagePopupActive());

            // its hint closes, the queue is empty: the tutorial is recorded as finished and its end screen opens
            bool ended = false;
            ((Component)Get(JalroRen.UI.UIManager.Instance, "endTutorialScreen")).GetComponent<JalroRen.UI.UIPanel>().OnOpen += () => ended = true;
            Assert.True(Engine.RunUntil(() => ended, 300));
            // The entry holds the GPU tutorial's index once it is finished.
            Assert.Equal(TutorialManager.GetTutorialIndex(Enums.Tutorial.GPU), PlayerPrefs.GetInt(TutorialManager.FinishedTutorialsPlayerPrefsEntry));

            // Replay on the end screen loads the tutorial again from its first step
            Click((Component)Get(Get(JalroRen.UI.UIManager.Instance, "endTutorialScreen"), "replayButton"));
            Assert.True(Engine.RunUntil(() => Object.FindObjectOfType<MapLoader>() is MapLoader l && ((UnityEngine.UI.Button)Get(l, "playButton")).gameObject.activeInHierarchy, 600));
            Click((Component)Get(Object.FindObjectOfType<MapLoader>(), "playButton"));
            // A different queue from the first run, so the tutorial really reloaded rather than
            // reusing the old queue.
            Assert.True(Engine.RunUntil(() => TutorialManager.GetInstance()?.ActiveTutorial.tutorialQueue is TutorialQueue again && again != queue
                && again.GetCurrentPopup()?.name == "TUTORIAL_WELCOME", 300));
        }
    }
}
