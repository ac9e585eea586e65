/*
 * Tests that drive the game's main menu the way a player would, through an engine that is stepped
 * frame by frame. Start clears the engine, reloads the saved preferences and loads the MainMenu
 * scene, so calling it again in the middle of a test acts as a restart; that is how the tests
 * check what survives. Click and Key send one pointer click or one key press and then run enough
 * frames for the menu to react. The only state shared between calls is the weather server, which
 * is started once and reused.
 */
using System.Linq;
using JalroRen.Settings;
using JalroRen.UI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static SceneWiring;

namespace Game.Tests
{
    /// <summary>The start's main menu as the player finds it: its buttons and panels, settings, keys, free play and the tutorials.</summary>
    public class MainMenuTests
    {
        /// <summary>
        /// Weather server used by every Start; it is created on the first call only, because ??=
        /// assigns only while the field is null.
        /// </summary>
        static MetarServer metar;

        /// <summary>The game started (again): the saved preferences read anew, the menu scene built by the start.</summary>
        internal static void Start(bool firstLaunch = false)
        {
            // Written before the engine is cleared and the preferences reloaded, so the restart
            // reads it. A value of 0 makes the menu open the devices panel, as on a first launch.
            PlayerPrefs.SetInt("DevicePanelShown", firstLaunch ? 0 : 1);
            Engine.Clear(true);
            PlayerPrefs.Reload();
            // Runs the game assembly's initialize-on-load methods again, as a fresh process start
            // would.
            Application.RunInitializeOnLoadMethods(typeof(MainMenu).Assembly);
            Steamworks.SteamAPI.Init();
            metar ??= MetarServer.Start(System.IO.Path.Combine(System.AppContext.BaseDirectory, "metar-sample.xml")); // live weather from this machine
            // Both the main and the fallback weather addresses point at the local server, so no
            // weather request leaves this machine.
            JalroRen.Weather.WeatherSystem.MetarDataAddress = JalroRen.Weather.WeatherSystem.MetarDataFallbackAddress = metar.Address;
            Scenes.Register();
            SceneManager.LoadScene("MainMenu");
            // Five frames let the scene's start-up code run before a test looks for its objects.
            Engine.RunFrames(5);
        }



        /// <summary>
        /// Sends a pointer click straight to the object's click handlers, then runs two frames so
        /// that panels opened or closed by the handler have settled.
        /// </summary>
        internal static void Click(Component ui)
        {
            ExecuteEvents.Execute(ui.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
            Engine.RunFrames(2);
        }

        /// <summary>
        /// Picks the first Button with exactly this name among those found; if there is none, First
        /// throws and the test fails.
        /// </summary>
        static void Click(string name) => Click(Object.FindObjectsOfType<Button>().First(b => b.name == name));

        /// <summary>
        /// The key stays down for one frame and up for one frame, so actions that fire on press and
        /// actions that fire on release each get a frame in which to run.
        /// </summary>
        internal static void Key(string path)
        {
            InputSystem.Press(path);
            Engine.RunFrames(1);
            InputSystem.Release(path);
            Engine.RunFrames(1);
        }

        /// <summary>
        /// Breadcrumb texts in the top bar with empty labels dropped; if there is no top bar, the
        /// result is an empty array.
        /// </summary>
        static string[] Crumbs() => Object.FindObjectOfType<MainMenuTopBar>()?.GetComponentsInChildren<TextMeshProUGUI>().Select(t => t.text).Where(t => t != "").ToArray() ?? new string[0];

        [Fact]
        public void EachMainButtonOpensItsPanelAndBackReturns()
        {
            Start(firstLaunch: true);
            // the first launch opens the devices panel: the keyboard, mouse and gamepad the game supports
            var devices = Object.FindObjectOfType<DevicePanel>();
            // Checks the order of the devices as well as which ones appear: Keyboard, then Mouse,
            // then Gamepad.
            Assert.Equal(new[] { "Keyboard", "Mouse", "Gamepad" }, devices.GetComponentsInChildren<DeviceButton>().Select(b => b.GetDevice().displayName));
            Click(devices.GetComponentsInChildren<Button>().First(b => b.name == "applyButton"));
            var main = GameObject.Find("MainButtons");
            Key("<Keyboard>/escape"); // the root panel has no back: Esc leaves it shown
            Assert.True(main.activeInHierarchy);

            // Each tuple is a button name, the name of the panel object it shows, and the
            // breadcrumb that should be the only one visible.
            foreach (var (button, panel, crumb) in new[] { ("PlayButton", "GameMode", "PLAY"), ("TutorialsButton", "Tutorials", "TUTORIALS"), ("SettingsButton", "SettingsPanel", "SETTINGS") })
            {
                Click(button);
                Assert.True(GameObject.Find(panel).activeInHierarchy);
                Assert.Equal(new[] { crumb }, Crumbs());
                Assert.False(main.activeInHierarchy);
                Key("<Keyboard>/escape");
                Assert.True(main.activeInHierarchy);
            }
            // These panels are instantiated when opened and destroyed by their back button, so
            // after Back FindObjectOfType returns null.
            foreach (var (button, panel) in new (string, System.Type)[] { ("ExtrasButton", typeof(ExtrasPanel)), ("CreditsButton", typeof(CreditsManager)), ("HelpButton", typeof(HelpPanel)) })
            {
                Click(button);
                var opened = (InstantiatedPanel)Object.FindObjectOfType(panel);
                Assert.NotNull(opened);
                Assert.False(main.activeInHierarchy);
                Click((Button)Get(opened, "backButton"));
                Assert.Null(Object.FindObjectOfType(panel));
                Assert.True(main.activeInHierarchy);
            }
            // Extras leads on to the scenario editor and the skins; Back from them returns to Extras
            foreach (var (button, panel) in new (string, System.Type)[] { ("scenarioEditorButton", typeof(ScenarioEditorPanel)), ("skinManagerButton", typeof(SkinManagerPanel)) })
            {
                // Extras is opened again on each pass because the second Esc of the previous pass
                // closed it.
                Click("ExtrasButton");
                Click(button);
                Assert.NotNull(Object.FindObjectOfType(panel));
                Assert.Null(Object.FindObjectOfType<ExtrasPanel>());
                Key("<Keyboard>/escape");
                Assert.Null(Object.FindObjectOfType(panel));
                Assert.NotNull(Object.FindObjectOfType<ExtrasPanel>());
                Key("<Keyboard>/escape");
                Assert.True(main.activeInHierarchy);
            }
            // the links open their page (the stand-in records the URL) and the menu stays
            foreach (var (button, url) in new[] { ("SteamButton", "store.steampowered.com/app/"), ("DiscussionButton", "/discussions/"), ("DiscordButton", "discord.com/invite/") })
            {
                Click(button);
                // Checks only the most recently opened URL, which belongs to the button just
                // clicked.
                Assert.Contains(url, Application.OpenedUrls.Last());
                Assert.True(main.activeInHierarchy);
            }
        }
    
        static Slider Slider(string page, string field) => (Slider)Get(Get(SettingsUI.GetInstance(), page), field);

        static void Category(string page) => Click(Object.FindObjectsOfType<Toggle>().First(t => t.name == page));

        [Fact]
        public void SettingsAppliedSurviveARestartAndRevertRestoresThem()
        {
            // Removing the saved graphics file makes the run start from default graphics settings.
            System.IO.File.Delete(Application.persistentDataPath + "/GraphicsSettings.dat");
            Start();
            Click("SettingsButton");
            Category("VCA");
            Slider("vca", "masterSlider").value = 40;
            Category("GraphicsSettings");
            OptionsLayout Row(string field) => (OptionsLayout)Get(Get(SettingsUI.GetInstance(), "graphicsSettings"), field);
            foreach (var (quality, texture, shadows) in new[] { (0, 0, 0), (3, 2, 3) }) // Low, then Ultra: the texture and shadow rows take the preset's
            {
                Click(Row("qualityElement").transform.Find("Option" + quality).GetComponent<Toggle>());
                // For each preset, shadow distance and shadow quality are both expected to equal
                // the same value, for example 0 at Low and 3 at Ultra.
                Assert.Equal((quality, texture, shadows, shadows), (Row("qualityElement").Value, Row("textureQualityElement").Value, Row("shadowDistanceElement").Value, Row("shadowQualityElement").Value));
                Assert.True(Row("textureQualityElement").transform.Find("Option" + texture).GetComponent<Toggle>().isOn);
            }
            Slider("graphicsSettings", "fovElement").value = 60;
            Click(Row("ssgiQualityElement").transform.Find("Option1").GetComponent<Toggle>()); // screen-space GI on: the saved file stays valid
            Click("Apply");
            Key("<Keyboard>/escape");
            Assert.True(GameObject.Find("MainButtons").activeInHierarchy);

            Start();
            float Master() { FMODUnity.RuntimeManager.GetVCA("vca:/Master").getVolume(out var v); return v; }
            // A slider value of 40 gives 0.4 of a 0.7 maximum, so 0.28, compared to three
            // decimals; a value of 70 gives 0.49 in the same way.
            Assert.Equal(0.4f * 0.7f, Master(), 3); // the sound's master volume from the start, at 40% of its range
            Click("SettingsButton");
            // After the restart, all three changes are read back together: volume 40, field of
            // view 60 and screen-space GI option 1.
            Assert.Equal((40f, 60f, 1), (Slider("vca", "masterSlider").value, Slider("graphicsSettings", "fovElement").value, Row("ssgiQualityElement").Value));
            // a change left unsaved: Back asks; leaving without saving puts the saved value back
            Category("VCA");
            Slider("vca", "masterSlider").value = 70;
            Assert.Equal(0.7f * 0.7f, Master(), 3);
            Key("<Keyboard>/escape");
            // Yes confirms leaving without saving, so the slider returns to its saved 40.
            Click("Yes");
            Assert.Equal(40f, Slider("vca", "masterSlider").value);
            Assert.Equal(0.4f * 0.7f, Master(), 3);
            Assert.True(GameObject.Find("MainButtons").activeInHierarchy);
        }

        [Fact]
        public void KeyReboundOnTheControlsPageDrivesItsActionAfterARestart()
        {
            // Removing the saved rebinds makes Jump start on its default key, space.
            PlayerPrefs.DeleteKey("rebinds");
            Start();
            Click("SettingsButton");
            Category("ControlsSettings");
            var jump = GameObject.Find("Player_JumpRebind");
            Click(jump.GetComponent<Button>());
            // K is pressed while the rebind button is waiting for a key, so K becomes Jump's new
            // binding.
            Key("<Keyboard>/k");
            Assert.Equal("<Keyboard>/k", jump.GetComponentInChildren<TextMeshProUGUI>().text);
            Assert.Contains("<Keyboard>/k", PlayerPrefs.GetString("rebinds"));

            Start();
            // The finally block releases both keys even when an assertion fails, so a later test
            // does not begin with keys held down.
            try
            {
                InputSystem.Press("<Keyboard>/space");
                Assert.False(InputManager.GetInstance().IsPressed(Enums.Input.PlayerJump));
                InputSystem.Press("<Keyboard>/k");
                Assert.True(InputManager.GetInstance().IsPressed(Enums.Input.PlayerJump));
            }
            finally
            {
                InputSystem.Release("<Keyboard>/k");
                InputSystem.Release("<Keyboard>/space");
            }
            // the page shows what the gamepad's buttons do, a map at a time, from the moment it opens; Reset puts every key back and the labels show them
            Click("SettingsButton");
            Category("ControlsSettings");
            var map = Object.FindObjectOfType<GamepadMapManager>();
            var rt = (TextMeshProUGUI)Get(map, "buttonRTText");
            Assert.Equal(new[] { "On foot", "Driving" }, map.GetTMP_Dropdown().options.Select(o => o.text));
            Assert.True(rt.gameObject.activeSelf && rt.text != "");
            // Choosing index 1 (Driving) relabels the RT button with that map's action.
            map.GetTMP_Dropdown().value = 1;
            Assert.Equal("Throttle", rt.text);
            Assert.Equal("<Keyboard>/k", GameObject.Find("Player_JumpRebind").GetComponentInChildren<TextMeshProUGUI>().text);
            Click("ResetBindings");
            // After Reset, the saved rebinds hold nothing, or only an empty bindings list.
            Assert.Equal("", PlayerPrefs.GetString("rebinds").Replace("{\"bindings\":[]}", ""));
            Assert.Equal("<Keyboard>/space", GameObject.Find("Player_JumpRebind").GetComponentInChildren<TextMeshProUGUI>().text);
        }
    
        /// <summary>
        /// True once a MapLoader exists and its play button is shown, which is the point where the
        /// level's scenes have loaded.
        /// </summary>
        static bool LoaderReady() => Object.FindObjectOfType<MapLoader>() is MapLoader loader && ((Button)Get(loader, "playButton")).gameObject.activeInHierarchy;

        [Fact]
        public void FreePlayReachesTheLevelAndExitReturnsToTheMenu()
        {
            Start();
            Click("PlayButton");
            Click("freePlayModeButton");
            Click(Object.FindObjectOfType<FreePlayAirportSelectionPanel>().GetComponentInChildren<AirportButton>());
            Click((Button)Get(Object.FindObjectOfType<ConfirmationPanel>(), "yesButton"));
            Assert.True(Object.FindObjectOfType<MapLoader>() && !LoaderReady()); // Play waits for the level's scenes
            // Waits at most 600 frames for the loader to be ready.
            Assert.True(Engine.RunUntil(LoaderReady, 600));
            Click((Button)Get(Object.FindObjectOfType<MapLoader>(), "playButton"));
            Engine.RunFrames(60);

            Assert.Contains("GlobalLogic", SceneManager.LoadHistory);
            Assert.True(JalroRen.Scenarios.ScenarioSystem.GetInstance().GetFreePlay());
            // a plane comes to the stand with its tasks: refuelling waits for the player
            Assert.True(Engine.RunUntil(() => JalroRen.Scenarios.ScenarioSystem.operations.Any(o => o.GetRoaming() == Enums.Roaming.TaskRoaming && o.Plane != null), 600));
            Assert.True(Engine.RunUntil(() => JalroRen.Scenarios.ScenarioSystem.OperationStages.Any(st => st.Name == "Refuel plane." && st.Started), 600));

            // back to the menu (the pause menu's Exit): the menu again on the managers kept from the start, the loader gone
            JalroRen.UI.PauseMenu.ExitToMainMenu();
            Assert.True(Engine.RunUntil(() => GameObject.Find("MainButtons")?.activeInHierarchy == true, 600));
            Engine.RunFrames(30);
            // A single EventSystem and a single EntityManager show that returning to the menu did
            // not create duplicates of the kept managers.
            Assert.Single(Object.FindObjectsOfType<EventSystem>());
            Assert.Single(Object.FindObjectsOfType<EntityManager>());
            Assert.Null(Object.FindObjectOfType<MapLoader>());
            Click("PlayButton");
            Assert.True(GameObject.Find("GameMode").activeInHierarchy);
        }
    
        [Fact]
        public void ChallengeShowsItsScreenItsButtonStartsTheClockHardGivesLessTimeAndRunningOutFailsItBackToTheMenu()
        {
            // A challenge scenario is written into the streaming assets: a 20-second limit header
            // followed by the FirstDeparture scenario text.
            var file = System.IO.Path.Combine(Application.streamingAssetsPath, "Scenarios", "Keflavik", "Challenge", "Refuel race.txt");
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(file));
            System.IO.File.WriteAllText(file, "Challenge|True\nChallengeTimeSeconds|20\n" + Resources.Load<TextAsset>("Scenarios/FirstDeparture").text);
            float Limit(string difficulty)
            {
                Start();
                Click("PlayButton");
                Click("challengeModeButton");
                Click(Object.FindObjectOfType<ScenerioSelectionPanel>().GetComponentInChildren<AirportButton>());
                var panel = Object.FindObjectOfType<ScenerioPanel>();
                // Clicks the scenario's toggle only when some other scenario is currently
                // selected.
                if (panel.SelectedScenerio?.Data.ScenarioName != "Refuel race")
                    Click(panel.GetComponentsInChildren<ScenarioToggle>().Single(t => t.Data.ScenarioName == "Refuel race").BasicToggle.GetToggle());
                Click(panel.transform.Find(difficulty + "Button").GetComponent<Button>());
                Click((Button)Get(panel, "playButton"));
                Assert.True(Engine.RunUntil(LoaderReady, 600));
                Click((Button)Get(Object.FindObjectOfType<MapLoader>(), "playButton"));
                JalroRen.UI.UIPanel Screen() => JalroRen.UI.UIManager.Instance ? (JalroRen.UI.UIPanel)Get(JalroRen.UI.UIManager.Instance, "challengeScreen") : null;
                Assert.True(Engine.RunUntil(() => Screen()?.IsOpen == true, 600));
                var screen = Screen();
                var limit = ScoreSystem.Instance.GetTimeLeft();
                Assert.Contains("Time limit", screen.GetComponentInChildren<TextMeshProUGUI>().text);
                Assert.Equal(new[] { "Start" }, screen.GetComponentsInChildren<Button>().Select(b => b.name));
                Engine.RunFrames(20);
                // Twenty frames pass while the challenge screen is open and the time left must not
                // change.
                Assert.Equal(limit, ScoreSystem.Instance.GetTimeLeft()); // the clock waits for the player
                Click(screen.GetCloseButton());
                Engine.RunFrames(20);
                Assert.False(screen.IsOpen);
                // Closing the screen with its Start button lets the clock run, so the time left
                // drops below the starting limit.
                Assert.True(ScoreSystem.Instance.GetTimeLeft() < limit);
                return limit;
            }
            try
            {
                // Easy runs second, so the game still running after this line is the Easy
                // challenge; the checks that follow apply to it.
                Assert.True(Limit("Hard") < Limit("Easy"));
                // the Easy one's time runs out: the failed screen, whose one button brings the main menu back
                var failed = (JalroRen.UI.UIPanel)Get(JalroRen.UI.UIManager.Instance, "failedChallengeScreen");
                // Allows up to 2000 frames for the 20-second clock to run out.
                Assert.True(Engine.RunUntil(() => failed.IsOpen, 2000));
                Assert.Equal(new[] { "MainMenu" }, failed.GetComponentsInChildren<Button>().Select(b => b.name));
                Click(failed.GetCloseButton());
                Assert.True(Engine.RunUntil(() => GameObject.Find("MainButtons")?.activeInHierarchy == true, 600));
                // The ScoreSystem is gone once the menu is back, so the challenge does not carry
                // over into the menu.
                Assert.Null(Object.FindObjectOfType<ScoreSystem>());
            }
            finally { System.IO.File.Delete(file); }
        }
    }
}
