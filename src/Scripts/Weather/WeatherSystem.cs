/*
 * Holds the static weather state shared by the menu and listeners, and can fill it from live METAR
 * reports. Initialize stores the settings and data, finds the menu (inactive ones included) and
 * has it load its controls. It then starts a background task that downloads METAR XML for the
 * current location's ICAO code, trying MetarDataAddress first and MetarDataFallbackAddress second.
 * Results reach the menu through UnityAsyncConnector.RegisterAction rather than directly from the
 * task. When live mode is on, EnableLiveWeather maps the report's first weather string and sky
 * condition onto a scenario, intensities, cloud coverage and altitudes, then pushes them through
 * the menu.
 */
using FishNet.Transporting;
using JalroRen.Graphics;
using JalroRen.Location;
using JalroRen.EvleZa;
using System;
using System.Net;
using System.Threading.Tasks;
using System.Xml;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;

namespace JalroRen.Weather
{
    public class WeatherSystem : MonoBehaviour
    {
        [SerializeField]
        private WeatherSettings weatherSettings;

        const string MetarDataURL = "https://aviationweather.gov/adds/dataserver_current/httpparam?dataSource=metars&requestType=retrieve&format=xml&hoursBeforeNow=12&mostRecent=true&stationString={icao}";
        const string MetarDataURLNew = "https://aviationweather.gov/cgi-bin/data/dataserver.php?dataSource=metars&requestType=retrieve&format=xml&hoursBeforeNow=12&mostRecent=true&stationString={icao}";

        /// <summary>
        /// Addresses live METAR weather is downloaded from ({icao} is replaced by the airport's code), first the one then the fallback.
        /// </summary>
        public static string MetarDataAddress { get; set; } = MetarDataURLNew;
        public static string MetarDataFallbackAddress { get; set; } = MetarDataURL;


        /// <summary>
        /// Read by the menu and listeners; null until Initialize assigns it.
        /// </summary>
        public static WeatherData WeatherData { get; private set; }

        public static WeatherSettings WeatherSettings { get; private set; }
        public static WeatherSystemMenu weatherSystemMenu { get; private set; }
        private static string metarRawData;
        private static XmlDocument metarXml;
        /// <summary>
        /// Set by Initialize (only when enableLive is true) and by ToggleLiveWeather; read by the
        /// download task and by the menu's OnEnable.
        /// </summary>
        private static bool liveMode;

        public static bool GetLiveMode()
        {
            return liveMode;
        }

        public void Initialize(WeatherData data, bool enableLive = false)
        {
            // The statics are assigned before the menu reads them in UpdateMenuValuesFromData.
            WeatherSettings = weatherSettings;
            WeatherData = data;
            WeatherAudio.GetInstance().Init();
            weatherSystemMenu = FindObjectOfType<WeatherSystemMenu>(true);
            weatherSystemMenu.UpdateMenuValuesFromData();
            // Passing false leaves any earlier live state unchanged.
            if (enableLive)
                liveMode = true;
            // The download runs on the thread pool and is not awaited, so Initialize returns at
            // once.
            _ = Task.Run(TryDownloadLiveWeather);
        }

        private void TryDownloadLiveWeather()
        {
            // Result waits for the download on this pool thread. A null result means both
            // addresses failed, and the menu has already been told to disable live mode.
            metarRawData = DownloadLiveWeather().Result;

            if (metarRawData != null)
            {
                try
                {
                    metarXml = new XmlDocument();
                    metarXml.LoadXml(metarRawData);
                }
                catch
                {
                    Debug.LogError("Wystąpił błąd podczas konwertowania pliku pogody na format xml");
                    UnityAsyncConnector.RegisterAction(DisableLiveWeather);
                }
                // After a successful download the live toggle is made interactable.
                UnityAsyncConnector.RegisterAction(() =>
                {
                    weatherSystemMenu.LiveModeToggle_SetInteractable(true);
                });
                // If live mode is already on, the report is applied right away.
                if (liveMode)
                {
                    UnityAsyncConnector.RegisterAction(EnableWeather);
                }
            }
        }

        private static void EnableWeather()
        {
            EnableLiveWeather();
        }


        private async Task<string> DownloadLiveWeather()
        {
            // Tries the main address and then the fallback; an empty response also counts as a
            // failure, because TryGetWeather throws for it.
            try
            {
                return TryGetWeather(MetarDataAddress);
            }
            catch (Exception)
            {
                try
                {
                    return TryGetWeather(MetarDataFallbackAddress);
                }
                catch (Exception ex)
                {
                    Debug.LogError("Wystąpił błąd podczas pobierania pogody live: " + ex.Message);
                    // When both addresses fail, the live toggle is disabled and the manual
                    // settings are unlocked.
                    UnityAsyncConnector.RegisterAction(() =>
                    {
                        weatherSystemMenu.LiveModeToggle_SetInteractable(false);
                        DisableLiveWeather();
                    });
                    return null;
                }
            }
        }

        private static string TryGetWeather(string url)
        {
            // The {icao} placeholder is filled with the current location's ICAO code.
            string finalUrl = url.Replace("{icao}", LocationSystem.LocationData.ICAO);
            string fileContents = null;

            using (WebClient client = new WebClient())
            {
                fileContents = client.DownloadString(finalUrl);
            }
            if (string.IsNullOrEmpty(fileContents))
            {
                throw new Exception("Pobrany plik pogody jest pusty lub nie istnieje.");
            }
            return fileContents;
        }

        private static void DisableLiveWeather()
        {
            weatherSystemMenu.LiveMode_LockOtherSettings(false);
        }

        private static void EnableLiveWeather()
        {
            weatherSystemMenu.LiveMode_LockOtherSettings(true);
            // Only the first wx_string is read. Precipitation codes are tested in a fixed order:
            // rain types (GR, GS, PL, RA), then snow types (SN, SG, IC), then drizzle (DZ). A
            // mixed report such as RASN is therefore treated as rain.
            XmlNodeList weatherStringList = metarXml.GetElementsByTagName("wx_string");
            if (weatherStringList.Count > 0)
            {
                string value = weatherStringList[0].InnerText;
                if (value.Contains("GR") || value.Contains("GS") || value.Contains("PL") || value.Contains("RA"))
                {
                    // For example, +TSRA gives 90 plus 10 for the thunderstorm, so 100 with Storm,
                    // while -RA gives 15 with Rain.
                    WeatherData.RainIntensity = GetAtmosphericPhenomenonIntensity(value);
                    if (value.Contains("TS"))
                    {
                        WeatherData.WeatherScenario = WeatherScenario.Storm;
                        WeatherData.RainIntensity += 10;

                    }
                    else
                    {
                        WeatherData.WeatherScenario = WeatherScenario.Rain;
                    }
                }
                else if (value.Contains("SN") || value.Contains("SG") || value.Contains("IC"))
                {
                    // For example, -SN gives 15 with Snow, while +TSSN gives 90 plus 10, so 100
                    // with Blizzard.
                    WeatherData.SnowIntensity = GetAtmosphericPhenomenonIntensity(value);

                    if (value.Contains("TS"))
                    {
                        WeatherData.WeatherScenario = WeatherScenario.Blizzard;
                        WeatherData.SnowIntensity += 10;
                    }
                    else
                    {
                        WeatherData.WeatherScenario = WeatherScenario.Snow;
                    }
                }
                else if (value.Contains("DZ"))
                {
                    WeatherData.WeatherScenario = WeatherScenario.Rain;
                    // Drizzle on its own becomes light rain at a fixed 10.
                    WeatherData.RainIntensity = 10;
                }
                else
                {
                    WeatherData.WeatherScenario = WeatherScenario.JustSky;
                }
            }
            else
            {
                WeatherData.WeatherScenario = WeatherScenario.JustSky;
            }

            XmlNodeList skyConditionList = metarXml.GetElementsByTagName("sky_condition");
            if (skyConditionList.Count > 0)
            {
                // The first attribute of the first sky_condition is read as the cover code and the
                // second as the cloud base; an element with fewer than two attributes sets the
                // cloud coverage to 0.
                XmlAttributeCollection values = skyConditionList[0].Attributes;
                if (values.Count > 1)
                {
                    string value = values[0].Value;
                    WeatherData.CloudCoverage = GetCloudCoverage(value);
                    string value2 = values[1].Value;
                    int value3 = 40000;
                    int.TryParse(value2, out value3);
                    System.Random random = new System.Random();
                    // The lower altitude is the reported base; the upper one is a random value
                    // from 5000 to 14999, since Random.Next excludes its upper bound.
                    WeatherData.CloudLevelRange = new int[2] { value3, random.Next(5000, 15000) };
                }
                else
                {
                    WeatherData.CloudCoverage = 0;
                }
            }
            // StoreSliderValues copies the values just written into the stored* fields, but only
            // for sliders that are currently shown. SetScenarioInternal then reloads the sliders
            // from those stored* fields, and UpdateMenuValuesFromData applies the altitudes and
            // the scenario once more.
            weatherSystemMenu.StoreSliderValues();
            weatherSystemMenu.SetScenarioInternal(WeatherData.WeatherScenario);
            weatherSystemMenu.UpdateMenuValuesFromData();
        }
        public static void ToggleLiveWeather(bool state)
        {
            // Turning live mode on applies the downloaded report; turning it off only unlocks the
            // manual settings and restores no earlier values.
            liveMode = state;
            if (liveMode)
            {
                EnableLiveWeather();
            }
            else
            {
                DisableLiveWeather();
            }
        }

        static float GetAtmosphericPhenomenonIntensity(string value)
        {
            // The + sign is checked first, so heavy wins over light; a report with no sign counts
            // as moderate, 50.
            if (value.Contains("+"))
                return 90;
            if (value.Contains("-"))
                return 15;
            return 50;
        }

        static int GetCloudCoverage(string value)
        {
            // Maps METAR cover codes to percentages: FEW 25, SCT 50, BKN 75, OVC 100; SKC and any
            // other code give 0.
            return value switch
            {
                "SKC" => 0,
                "FEW" => 25,
                "SCT" => 50,
                "BKN" => 75,
                "OVC" => 100,
                _ => 0,
            };
        }
    }
}
