using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using JalroRen.Weather;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class WeatherTests
    {
        // The start's level at Keflavik (BIKF) once the scenario's weather download is done; its weather system started again as
        // free play starts it, live mode on, the METARs asked of the start's METAR stand-in or of the given address.
        static WeatherSystemMenu StartLevelWeather(string metarAddress = null)
        {
            Scenes.OnFoot();
            var menu = UnityEngine.Object.FindObjectOfType<WeatherSystemMenu>(true);
            // Live mode becomes usable only after the scenario's weather download has finished.
            Assert.True(Wait(() => ((Toggle)SceneWiring.Get(menu, "liveModeToggle")).interactable));
            // Both the main and the fallback address are set, so neither reaches another server.
            if (metarAddress != null) WeatherSystem.MetarDataAddress = WeatherSystem.MetarDataFallbackAddress = metarAddress;
            // Restarted with just sky and live mode on, so a later rain can only come from the
            // METAR.
            UnityEngine.Object.FindObjectOfType<WeatherSystem>().Initialize(new WeatherData(WeatherScenario.JustSky, new[] { 20000, 40000 }, 30, 0, 0, 0, 0), true);
            return menu;
        }

        /// <summary>
        /// A 5 ms sleep per frame gives the download's background work real time. 1000 frames are
        /// at least 5 s.
        /// </summary>
        static bool Wait(Func<bool> done) => Engine.RunUntil(() => { Thread.Sleep(5); return done(); }, 1000);

        [Fact]
        public void LiveWeatherAppliesTheAirportsMetar()
        {
            var menu = StartLevelWeather();

            Assert.True(Wait(() => WeatherSystem.WeatherData.WeatherScenario == WeatherScenario.Rain));
            // BIKF: "-RA", BKN at 1200 ft; the weather's own settings locked while live
            Assert.Equal(75, WeatherSystem.WeatherData.CloudCoverage);
            Assert.Equal(1200, WeatherSystem.WeatherData.CloudLevelRange[0]);
            Assert.False(((CanvasGroup)SceneWiring.Get(menu, "weatherScenarioGroup")).interactable);
        }

        [Fact]
        public void UnreachableWeatherServerTurnsLiveModeOffAndLogsTheError()
        {
            // The server is started and disposed at once to get an address nothing listens on.
            var stopped = MetarServer.Start(Path.Combine(AppContext.BaseDirectory, "metar-sample.xml"));
            stopped.Dispose();
            var errors = new List<string>();
            // The log callback may run off the main thread, so the list is only touched under its
            // lock.
            Application.LogCallback log = (message, stack, type) => { if (type == LogType.Error) lock (errors) errors.Add(message); };
            Application.logMessageReceived += log;
            try
            {
                var menu = StartLevelWeather(stopped.Address);

                var liveToggle = (Toggle)SceneWiring.Get(menu, "liveModeToggle");
                Assert.True(Wait(() => ((TextMeshProUGUI)SceneWiring.Get(menu, "liveModeToggleText")).text == "Offline"));
                Assert.False(liveToggle.interactable);
                lock (errors) Assert.Contains(errors, e => e.Contains("pobierania pogody live"));
                // A failed download leaves the weather it started with.
                Assert.Equal(WeatherScenario.JustSky, WeatherSystem.WeatherData.WeatherScenario);
            }
            finally { Application.logMessageReceived -= log; }
        }
    }

    public class TextsTests
    {
        [Fact]
        public void DropdownShowsTheTextsOfItsTagsAndAnUnknownTagAsItIs()
        {
            Engine.Clear(true);
            var go = SceneWiring.Make("Dropdown");
            var dropdown = go.AddComponent<TMP_Dropdown>();
            // The third tag has no text, so the dropdown shows the tag itself.
            SceneWiring.Set(go.AddComponent<JalroRen.UI.CustomDropdown>(), "options", new[] { "OFF_S", "ON_S", "NO_SUCH_TAG" });
            go.SetActive(true);

            Assert.Equal(new[] { "Off", "On", "NO_SUCH_TAG" }, dropdown.options.ConvertAll(o => o.text));
        }
    }

    public class TimeTests
    {
        // The start's level at Keflavik, its time set to the given UTC time: the sun's light.
        static Transform StartLevelTime(int year, int month, int day, int hour)
        {
            Program.FramesToRun = 60;
            Program.Run(new[] { "FirstDeparture" });
            UnityEngine.Object.FindObjectOfType<JalroRen.EvleZa.TimeSystem>().Initialize(new JalroRen.EvleZa.TimeData(year, month, day, hour, 0));
            // Ten frames for the sun and lights to follow the new time.
            Engine.RunFrames(10);
            return UnityEngine.Object.FindObjectOfType<JalroRen.EvleZa.SunController>().transform;
        }

        [Fact]
        public void TheSunStandsWhereItDoesAtTheAirportsTimeAndTheLightsFollowDayAndNight()
        {
            var sun = StartLevelTime(2026, 3, 20, 13);
            // equinox at 64.0 N 22.6 W: the sun culminates at 90 - 64 = 26 degrees at 13:38 UTC; 38 minutes before,
            // sin(altitude) = cos(64.0) cos(9.5) -> 25.6 degrees, 10.5 degrees east of south
            Assert.InRange(Mathf.DeltaAngle(0, sun.localEulerAngles.x), 25.2f, 26f);
            Assert.InRange(Mathf.DeltaAngle(0, sun.localEulerAngles.y), -11.5f, -9.5f);
            Assert.False(JalroRen.Graphics.SceneGraphicsManager.LightsEnabled);

            // midwinter night: near the lower culmination, 64 - 23.4 - 90 = -49.4 degrees
            sun = StartLevelTime(2026, 12, 21, 1);
            Assert.InRange(Mathf.DeltaAngle(0, sun.localEulerAngles.x), -50f, -47f);
            Assert.True(JalroRen.Graphics.SceneGraphicsManager.LightsEnabled);
        }

        [Fact]
        public void ADateAndHourAppliedFromTheTabletBringTheirOwnDayAndNight()
        {
            StartLevelTime(2024, 6, 1, 8);
            Assert.False(JalroRen.Graphics.SceneGraphicsManager.LightsEnabled);

            // the time menu: six months on, the 21st, 19:00 UTC, Apply; in June that hour is day at 64 N, in December night
            var menu = UnityEngine.Object.FindObjectOfType<JalroRen.EvleZa.TimeSystemMenu>(true);
            var calendar = (JalroRen.UI.CalendarController)SceneWiring.Get(menu, "calendarController");
            // Six months on from June is December.
            for (int i = 0; i < 6; i++) calendar.MonthNext();
            // The day item whose text reads 21.
            var day = Array.Find(calendar.GetComponentsInChildren<JalroRen.UI.CalendarDateItem>(), d => ((TMP_Text)SceneWiring.Get(d, "text")).text == "21");
            day.GetComponent<Button>().onClick.Invoke();
            ((Slider)SceneWiring.Get(menu, "hoursSlider")).value = 19;
            ((Button)SceneWiring.Get(menu, "applyButton")).onClick.Invoke();
            Engine.RunFrames(10);

            Assert.Equal(new DateTime(2024, 12, 21, 19, 0, 0), JalroRen.EvleZa.TimeSystem.TimeData.DateTime);
            Assert.True(JalroRen.Graphics.SceneGraphicsManager.LightsEnabled);
        }
    }
}
