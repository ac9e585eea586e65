using System.Linq;
using JalroRen.Scenarios;
using JalroRen.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;
using static SceneWiring;

namespace Game.Tests
{
    /// <summary>The level's in-game interface as the start builds it, used as the player does: keys and clicks.</summary>
    public class InGameUITests : System.IDisposable
    {
        /// <summary>The tablet's last tab is static: a later test's level opens it on the flights again.</summary>
        public void Dispose() => Tablet.SetOpenedTab(0);

        /// <summary>
        /// A frame runs after the press and after the release, so an update reads the key as down
        /// before it goes up again. A bare name such as "b" becomes a keyboard path; a full path
        /// such as "&lt;Gamepad&gt;/rightTrigger" is used as given.
        /// </summary>
        static void Key(string key)
        {
            if (!key.StartsWith("<")) key = "<Keyboard>/" + key;
            InputSystem.Press(key);
            Engine.RunFrames(1);
            InputSystem.Release(key);
            Engine.RunFrames(1);
        }

        /// <summary>
        /// The click goes straight to the object's pointer-click handlers, not through a raycast,
        /// so pointer position and overlapping UI play no part. Two frames then run before the
        /// caller checks the result.
        /// </summary>
        static void Click(Component ui)
        {
            ExecuteEvents.Execute(ui.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
            Engine.RunFrames(2);
        }

        /// <summary>
        /// Each piece's label is read from its private "text" field, in child order, so the asserts
        /// below also check the pieces' order.
        /// </summary>
        static string[] Pieces(Ring ring) => ring.GetComponentsInChildren<RingElement>().Select(p => ((TMPro.TMP_Text)Get(p, "text")).text).ToArray();

        [Fact]
        public void BOpensTheRingAndAClickRunsTheChosenPiece()
        {
            Scenes.OnFoot();

            Key("b"); // the ring on foot (Q is the vehicle ring)
            var ring = UIManager.Instance.GetRing();
            Assert.Equal(new[] { "Ground crew", "Flight deck", "Back" }, Pieces(ring));

            // the piece under the pointer, the ground crew's, opens its own ring; there Back returns to the first one
            InputSystem.Press("<Mouse>/leftButton");
            Engine.RunFrames(1);
            InputSystem.Release("<Mouse>/leftButton");
            var crew = UIManager.Instance.GetRing();
            Assert.NotEqual(ring, crew);
            Assert.Equal(new[] { "Back" }, Pieces(crew));
            InputSystem.Press("<Mouse>/leftButton");
            Engine.RunFrames(1);
            InputSystem.Release("<Mouse>/leftButton");
            Assert.Equal(ring, UIManager.Instance.GetRing());

            Key("b"); // the ring on foot (Q is the vehicle ring)
            // Closing is not instant: the ring is only expected gone after these frames.
            Engine.RunFrames(60);
            Assert.Null(UIManager.Instance.GetRing());
        }

        [Fact]
        public void TabOpensTheTabletOnTheFlightsWithTheScenariosFlight()
        {
            Scenes.OnFoot();

            Key("tab");
            // RunUntil returns whether the condition held within the frame limit. Asserting on it
            // stops the test there instead of going on with a closed tablet.
            Assert.True(Engine.RunUntil(() => Tablet.IsOpened, 120));
            var tablet = Object.FindObjectOfType<Tablet>();
            // The first of the main tabs is the flights tab.
            var flights = ((UIPanel[])Get(tablet, "mainTabs"))[0];
            Assert.True(flights.IsOpen);
            var row = tablet.GetComponentsInChildren<FlightTabletRaw>().Single();
            Assert.Equal("FI204", ((TMPro.TMP_Text)Get(row, "flightName")).text);
            Assert.Equal("Stand1", ((TMPro.TMP_Text)Get(row, "parkingName")).text);

            Key("tab");
            Assert.True(Engine.RunUntil(() => !Tablet.IsOpened && !Tablet.IsMoving, 120));
        }

        /// <summary>Put away once, the tablet taken out again is shown and takes a click (the date opens the calendar).</summary>
        [Fact]
        public void TheTabletTakenOutAgainIsShownAndTakesAClick()
        {
            Scenes.OnFoot();
            Key("tab");
            // Waiting until the tablet stops moving keeps the second Tab from arriving during the
            // opening animation.
            Assert.True(Engine.RunUntil(() => Tablet.IsOpened && !Tablet.IsMoving, 120));
            Key("tab");
            Assert.True(Engine.RunUntil(() => !Tablet.IsOpened && !Tablet.IsMoving, 120));

            var menu = TimeTab();
            // Passing true also finds an inactive tablet, so this check fails on a hidden tablet
            // instead of getting null.
            Assert.True(Object.FindObjectOfType<Tablet>(true).gameObject.activeInHierarchy);
            Click(((Component)Get(menu, "dateSelectionGroup")).transform.Find("Date"));
            Assert.True(((UIPanel)Get(Get(menu, "calendarController"), "calendarBgPanel")).IsOpen);
        }

        /// <summary>Used at the plane (Flight deck, APU, Turn on APU), the ring closes; B opens it again.</summary>
        [Fact]
        public void TheRingUsedAtThePlaneOpensAgainOnB()
        {
            var player = Scenes.OnFoot();
            var plane = ScenarioSystem.operations[0].Plane;
            // The player stands 8 m along x from the plane's origin.
            player.TeleportPlayer(plane.transform.position + new Vector3(8, 0, 0)); // walked up to the plane

            ScenarioAndMenuTests.Ring("Flight deck", "APU", "Turn on APU");
            Assert.True(plane.IsAPUEnabled());
            Assert.True(Engine.RunUntil(() => UIManager.Instance.GetRing() == null, 120));
            Key("b");
            Assert.Equal(new[] { "Ground crew", "Flight deck", "Back" }, Pieces(UIManager.Instance.GetRing()));
        }

        /// <summary>The tablet on its time and weather tab (Tab, then Q).</summary>
        static JalroRen.EvleZa.TimeSystemMenu TimeTab()
        {
            Key("tab");
            Assert.True(Engine.RunUntil(() => Tablet.IsOpened, 120));
            Key("q");
            return Object.FindObjectOfType<JalroRen.EvleZa.TimeSystemMenu>();
        }

        /// <summary>An hour changed without Apply: Tab asks first, and No closes the tablet with the time as it was.</summary>
        [Fact]
        public void ClosingOnAnUnappliedHourAsksAndNoKeepsTheTime()
        {
            Scenes.OnFoot();
            var menu = TimeTab();
            // Read before the slider moves, so the end check can compare against it.
            var time = JalroRen.EvleZa.TimeSystem.TimeData.DateTime;
            ((Slider)Get(menu, "hoursSlider")).value = 20; // dragged to 20:00

            Key("tab");
            var confirm = (UIPanel)Get(Object.FindObjectOfType<Tablet>(), "confirmTimeChangesPanel");
            Assert.True(confirm.IsOpen);
            Click(confirm.transform.Find("No"));
            Assert.True(Engine.RunUntil(() => !Tablet.IsOpened && !Tablet.IsMoving, 120));
            Assert.False(confirm.IsOpen);
            // The range allows the clock to run on while the frames pass, but by less than an
            // hour.
            Assert.InRange((JalroRen.EvleZa.TimeSystem.TimeData.DateTime - time).TotalHours, 0, 1);
        }

        /// <summary>The date opens the calendar, whose month the month key pages; Esc closes it and the tablet stays open.</summary>
        [Fact]
        public void EscClosesTheCalendarAndTheTabletStaysOpen()
        {
            Scenes.OnFoot();
            var menu = TimeTab();
            var calendar = (UIPanel)Get(Get(menu, "calendarController"), "calendarBgPanel");
            Click(((Component)Get(menu, "dateSelectionGroup")).transform.Find("Date"));
            Assert.True(calendar.IsOpen);
            var month = JalroRen.EvleZa.TimeSystem.TimeData.PreviewDateTime.Month;
            Key("<Gamepad>/rightTrigger"); // the next month
            // For example, 3 becomes 4 and 12 wraps to 1.
            Assert.Equal(month % 12 + 1, JalroRen.EvleZa.TimeSystem.TimeData.PreviewDateTime.Month);

            Key("escape");
            Assert.False(calendar.IsOpen);
            Assert.True(Tablet.IsOpened);
            Assert.True(Tablet.Displayed);
            Assert.False(UIManager.Instance.GetGamePaused());
            // The paged month counts as an unapplied change, so Tab brings up the confirmation
            // again, and No answers it.
            Key("tab"); // and Tab puts it away, the paged month not kept
            Click(((UIPanel)Get(Object.FindObjectOfType<Tablet>(), "confirmTimeChangesPanel")).transform.Find("No"));
            Assert.True(Engine.RunUntil(() => !Tablet.IsOpened && !Tablet.IsMoving, 120));
        }

        /// <summary>Esc pauses and Esc resumes; the pause's Settings open on their first page, whose sliders set the sound; Exit
        /// leads to the menu, and in the next level Esc pauses again.</summary>
        [Fact]
        public void EscPausesAndResumesAndThePausesSettingsAndExitWork()
        {
            // Without a saved file the settings start at their defaults, which the motion-blur and
            // volumetric-fog checks below expect.
            System.IO.File.Delete(Application.persistentDataPath + "/GraphicsSettings.dat");
            Scenes.OnFoot();
            var pause = Object.FindObjectOfType<PauseMenu>().GetComponent<UIPanel>();
            Key("escape");
            Assert.True(pause.IsOpen && UIManager.Instance.GetGamePaused() && Time.timeScale == 0);
            Key("escape");
            Assert.False(pause.IsOpen || UIManager.Instance.GetGamePaused());
            Assert.Equal(1, Time.timeScale);

            Key("escape");
            Click(pause.transform.Find("Settings").GetComponent<Button>());
            var settings = Object.FindObjectOfType<SettingsPanel>();
            Assert.True(settings.gameObject.activeInHierarchy);
            Assert.Equal(0, ((OptionsLayout)Get(settings, "mainCategories")).Value); // the graphics page
            var vca = (JalroRen.Settings.VCA)Get(JalroRen.Settings.SettingsUI.GetInstance(), "vca");
            ((Slider)Get(vca, "masterSlider")).value = 40;
            FMODUnity.RuntimeManager.GetVCA("vca:/Master").getVolume(out var master);
            // 0.4 × 0.7 = 0.28, compared to three decimals.
            Assert.Equal(0.4f * 0.7f, master, 3); // 40% of its range, times the game's multiplier
            var motionBlur = (Toggle)Get(Get(JalroRen.Settings.SettingsUI.GetInstance(), "graphicsSettings"), "motionBlurElement");
            Assert.True(motionBlur.isOn);
            Click(motionBlur); // turned off, and applied: the level's post-processing has no motion blur
            Click((Button)Get(settings, "applyButton"));
            Object.FindObjectOfType<JalroRen.Graphics.VolumeController>().mainPostProcess.profile.TryGet<UnityEngine.Rendering.HighDefinition.MotionBlur>(out var blur);
            Assert.False(blur.active);
            GameObject.Find("Sky").GetComponent<UnityEngine.Rendering.Volume>().profile.TryGet<UnityEngine.Rendering.HighDefinition.Fog>(out var fog);
            Assert.True(fog.enableVolumetricFog.value); // the graphics' volumetrics (Low by default) reach the level's sky
            Click((Button)Get(settings, "backButton"));
            Assert.False(settings.gameObject.activeInHierarchy);

            Click(pause.transform.Find("Exit").GetComponent<Button>());
            // The ?. keeps the check false until the menu's MainButtons exists. Up to 600 frames
            // are allowed for the scene change.
            Assert.True(Engine.RunUntil(() => GameObject.Find("MainButtons")?.activeInHierarchy == true, 600));
            // Leaving from the pause must not carry timeScale 0 into the menu.
            Assert.Equal(1, Time.timeScale);
            Scenes.Play("FirstDeparture");
            Engine.RunFrames(60);
            Key("escape");
            Assert.True(Object.FindObjectOfType<PauseMenu>().GetComponent<UIPanel>().IsOpen && UIManager.Instance.GetGamePaused());
        }

        /// <summary>A door's prompt names the use key, E; rebound on the pause's controls page, the prompt names the new key, which gets in;
        /// Jump rebound there to J, J jumps and Space does not.</summary>
        [Fact]
        public void TheDoorsPromptNamesTheUseKeyAndAfterARebindTheNewOne()
        {
            var player = Scenes.OnFoot();
            var tractor = Object.FindObjectsOfType<JalroRen.Vehicles.VehicleController>().First(v => v.name == "BaggageTractor");
            var door = (Component)Get(tractor, "doorInteraction");
            var prompt = (TMPro.TMP_Text)Get(InteractionPopupsManager.Instance, "popupText");
            // The door's local x offset is tripled and its y is dropped, which puts the player
            // further out to the side on the ground. For example, a local offset of (1, 1.2, 0.5)
            // becomes (3, 0, 0.5).
            player.TeleportPlayer(tractor.transform.TransformPoint(Vector3.Scale(door.transform.localPosition, new Vector3(3, 0, 1))));
            PlayerOnFootTests.LookAt(player, door.GetComponent<Collider>().bounds.center);
            Assert.Equal("Press E to enter", prompt.text);
            // The rebinds outlive this test. Resetting them in finally, even on failure, gives
            // later tests E and Space back.
            try
            {
                Key("escape");
                Click(Object.FindObjectOfType<PauseMenu>().transform.Find("Settings").GetComponent<Button>());
                Click(Object.FindObjectsOfType<Toggle>().First(t => t.name == "ControlsSettings"));
                Click(GameObject.Find("Global_InteractionRebind").GetComponent<Button>());
                // The key pressed after a rebind button is clicked becomes that action's new
                // binding.
                Key("g");
                Click(GameObject.Find("Player_JumpRebind").GetComponent<Button>());
                Key("j");
                Click((Button)Get(Object.FindObjectOfType<SettingsPanel>(), "backButton"));
                Key("escape");
                PlayerOnFootTests.Hold("<Keyboard>/space", 10);
                // Ground is at y 0 here. Space no longer jumps, so the player has not left it.
                Assert.Equal(0f, player.transform.position.y);
                PlayerOnFootTests.Hold("<Keyboard>/j", 10);
                Assert.True(player.transform.position.y > 0.5f); // off the ground
                // Lets the jump land before the door is used.
                Engine.RunFrames(60);
                PlayerOnFootTests.LookAt(player, player.transform.TransformPoint(new Vector3(10, 1.65f, 0))); // away, and back at the door
                PlayerOnFootTests.UseHandle(player, door, "<Keyboard>/g");
                Assert.Equal("Press G to enter", prompt.text);
                Assert.True(tractor.HasDriver());
            }
            finally { InputManager.GetInstance().ResetBindings(); }
        }

        [Fact]
        public void AFinishedRefuellingScoresItsPointsLessItsPenalty()
        {
            Scenes.OnFoot();

            // refuelling as the plane and the cistern report it: parked, grounded, 500 kg short of the 8000 asked, grounding off, confirmed
            var plane = ScenarioSystem.operations[0].Plane;
            var scenario = ScenarioSystem.GetInstance();
            foreach (var step in new[] { Enums.OperationStage.Fuel_CisternInArea, Enums.OperationStage.Fuel_GroundingConnection })
                scenario.SendEvent(plane, step);
            scenario.SendEvent(plane, Enums.OperationStage.Fuel_UpdatingFuelLevel, 7500f);
            foreach (var step in new[] { Enums.OperationStage.Fuel_GroundingDisconnection, Enums.OperationStage.Fuel_PanelClose, Enums.OperationStage.Fuel_TaskConfirm })
                scenario.SendEvent(plane, step);
            Engine.RunFrames(1);

            // 8000 − 7500 = 500 kg short, and 500 / 50 = 10 points lost.
            Assert.Equal(-10, ScoreSystem.Instance.GetLostedScore()); // 1 point each 50 kg short
            Assert.Equal(ScoreSystem.Instance.GetGainedScore() - 10, ScoreSystem.Instance.GetScore());
            var hud = (TMPro.TMP_Text)Get(Object.FindObjectOfType<UIScoreSystem>(), "scoreText");
            // The HUD shows the total score as a plain integer.
            Assert.Equal(ScoreSystem.Instance.GetScore().ToString(), hud.text);
        }

        /// <summary>The airport's weather ambience (FMOD) as it plays: its weather type, whether it plays.</summary>
        static string Ambience()
        {
            // The field is private and static, so it is read with null as the target.
            var ambience = typeof(WeatherAudio).GetField("ambientEvent", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null);
            ((FMOD.Studio.EventInstance)ambience).getPlaybackState(out var state);
            var labels = (System.Collections.Generic.Dictionary<string, string>)Get(Get(ambience, "handle"), "labels");
            // For example, "Rainy PLAYING": the instance's Weather_Type label, then its playback
            // state.
            return labels["Weather_Type"] + " " + state;
        }

        [Fact]
        public void TheWeatherAmbienceFollowsTheLiveMetar()
        {
            // The static flag survives from earlier tests in the process, so it is reset here.
            typeof(JalroRen.Weather.WeatherSystem).GetField("liveMode", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, false); // as a first launch has it
            Scenes.OnFoot();
            Assert.StartsWith("Sunny", Ambience()); // the scenario's clear sky (the start has quit: nothing plays)

            // live weather on from the tablet: BIKF's METAR at the stand-in reads light rain
            Key("tab");
            Assert.True(Engine.RunUntil(() => Tablet.IsOpened, 120));
            var live = (Toggle)Get(Object.FindObjectOfType<JalroRen.Weather.WeatherSystemMenu>(), "liveModeToggle");
            // Each frame also sleeps 5 ms so that wall-clock time passes while waiting for the
            // toggle. 1000 frames give at least 5 s.
            Assert.True(Engine.RunUntil(() => { System.Threading.Thread.Sleep(5); return live.interactable; }, 1000));
            Click(live);

            Assert.Equal(WeatherScenario.Rain, JalroRen.Weather.WeatherSystem.WeatherData.WeatherScenario);
            Assert.Equal("Rainy PLAYING", Ambience());
        }
    }
}
