using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using JalroRen.Location;
using JalroRen.Weather;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class WeatherTests
    {
        static string SampleMetars()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "stubs/MetarServer/metar-sample.xml"))) dir = dir.Parent;
            return Path.Combine(dir.FullName, "stubs/MetarServer/metar-sample.xml");
        }

        // The level's weather objects as the scene holds them, at Keflavik (BIKF), given the scenario's weather with live mode on.
        static WeatherSystemMenu StartLevelWeather()
        {
            Engine.Clear(true);
            LocationSystem.LocationData = new LocationData("BIKF", 63.985, -22.605, 0, 0);
            var audio = SceneWiring.Make<WeatherAudio>("WeatherAudio");
            var airport = Activator.CreateInstance(typeof(WeatherAudio).GetNestedType("AirportWeather", System.Reflection.BindingFlags.NonPublic));
            SceneWiring.Set(audio, "airportWeathers", new List<object> { airport });
            var menu = SceneWiring.Fill(SceneWiring.Make<WeatherSystemMenu>("WeatherMenu"));
            var system = SceneWiring.Fill(SceneWiring.Make<WeatherSystem>("WeatherSystem"));
            var connector = SceneWiring.Make<UnityAsyncConnector>("UnityAsyncConnector");
            foreach (var c in new Component[] { audio, menu, system, connector }) c.gameObject.SetActive(true);
            Engine.RunFrames(1);
            system.Initialize(new WeatherData(WeatherScenario.JustSky, new[] { 20000, 40000 }, 30, 0, 0, 0, 0), true);
            return menu;
        }

        static bool Wait(Func<bool> done) => Engine.RunUntil(() => { Thread.Sleep(5); return done(); }, 1000);

        static Slider MinHeight(WeatherSystemMenu menu) => (Slider)SceneWiring.Get(menu, "minHeightSlider");

        [Fact]
        public void LiveWeatherAppliesTheAirportsMetar()
        {
            using var server = MetarServer.Start(SampleMetars());
            WeatherSystem.MetarDataAddress = WeatherSystem.MetarDataFallbackAddress = server.Address;

            var menu = StartLevelWeather();

            Assert.True(Wait(() => WeatherSystem.WeatherData.WeatherScenario == WeatherScenario.Rain));
            // BIKF: "-RA", BKN at 1200 ft
            Assert.Equal(15, WeatherSystem.WeatherData.RainIntensity);
            Assert.Equal(75, WeatherSystem.WeatherData.CloudCoverage);
            Assert.Equal(1200, WeatherSystem.WeatherData.CloudLevelRange[0]);
            Assert.False(MinHeight(menu).interactable);
        }

        [Fact]
        public void UnreachableWeatherServerTurnsLiveModeOffAndLogsTheError()
        {
            var stopped = MetarServer.Start(SampleMetars());
            stopped.Dispose();
            WeatherSystem.MetarDataAddress = WeatherSystem.MetarDataFallbackAddress = stopped.Address;
            var errors = new List<string>();
            Application.LogCallback log = (message, stack, type) => { if (type == LogType.Error) lock (errors) errors.Add(message); };
            Application.logMessageReceived += log;
            try
            {
                var menu = StartLevelWeather();

                var liveToggle = (Toggle)SceneWiring.Get(menu, "liveModeToggle");
                Assert.True(Wait(() => ((TextMeshProUGUI)SceneWiring.Get(menu, "liveModeToggleText")).text == "Offline"));
                Assert.False(liveToggle.interactable);
                lock (errors) Assert.Contains(errors, e => e.Contains("pobierania pogody live"));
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
            SceneWiring.Set(go.AddComponent<JalroRen.UI.CustomDropdown>(), "options", new[] { "OFF_S", "ON_S", "NO_SUCH_TAG" });
            go.SetActive(true);

            Assert.Equal(new[] { "Off", "On", "NO_SUCH_TAG" }, dropdown.options.ConvertAll(o => o.text));
        }
    }

    public class TimeTests
    {
        // The level's sky at Keflavik as the scene holds it (sun and moon lights, graphics, the tablet's time menu), started at the given UTC time.
        static Transform StartLevelTime(int year, int month, int day, int hour)
        {
            Engine.Clear(true);
            LocationSystem.LocationData = new LocationData("BIKF", 63.985, -22.605, 0, 0);
            var objects = new List<GameObject>();
            foreach (var type in new[] { typeof(JalroRen.EvleZa.SunController), typeof(JalroRen.EvleZa.MoonController) })
            {
                var light = SceneWiring.Make(type.Name);
                light.AddComponent<Light>();
                light.AddComponent<UnityEngine.Rendering.HighDefinition.HDAdditionalLightData>();
                SceneWiring.Fill(light.AddComponent(type));
                SceneWiring.Complete(light);
                objects.Add(light);
            }
            objects.Add(SceneWiring.Fill(SceneWiring.Make<JalroRen.Graphics.SceneGraphicsManager>("SceneGraphics")).gameObject);
            var menu = SceneWiring.Fill(SceneWiring.Make<JalroRen.EvleZa.TimeSystemMenu>("TimeMenu"));
            var calendar = (Component)SceneWiring.Get(menu, "calendarController");
            var dayItem = SceneWiring.Make("Day", menu.transform);
            dayItem.AddComponent<RectTransform>();
            SceneWiring.Set(calendar, "dayPrefab", SceneWiring.Fill(dayItem.AddComponent<JalroRen.UI.CalendarDateItem>()).gameObject);
            objects.Add(menu.gameObject);
            objects.Add(SceneWiring.Make<CoroutineCaller>("CoroutineCaller").gameObject);
            var time = SceneWiring.Make<JalroRen.EvleZa.TimeSystem>("TimeSystem");
            objects.Add(time.gameObject);
            objects.ForEach(o => o.SetActive(true));
            Engine.RunFrames(1);
            time.Initialize(new JalroRen.EvleZa.TimeData(year, month, day, hour, 0));
            Engine.RunFrames(10);
            return objects[0].transform;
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
    }
}
