/*
 * Drives the weather settings panel. Most public setters only forward their value to
 * WeatherSystemMultiplayer.Instance, while the matching Internal method writes it into the static
 * WeatherSystem.WeatherData, updates the slider label and pushes it to VolumeController,
 * SceneGraphicsManager or WeatherAudio. SetScenarioInternal is the central step: for each scenario
 * it picks which sliders show, which controls report as active, which stored values are restored,
 * the volume profile and the sun intensity, then refreshes sky, probes, listeners and footsteps.
 * Because a scenario switch reloads the sliders from the stored* fields, StoreSliderValues has to
 * run first for current values to carry over.
 */
using JalroRen.Graphics;
using JalroRen.EvleZa;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;


namespace JalroRen.Weather
{
    public class WeatherSystemMenu : MonoBehaviour
    {

        [SerializeField]
        private Toggle liveModeToggle;
        [SerializeField]
        private TextMeshProUGUI liveModeToggleText;

        [SerializeField]
        private Slider minHeightSlider;

        [SerializeField]
        private Slider maxHeightSlider;
        [SerializeField]
        private SliderWithText cloudCoverageSlider;
        [SerializeField]
        private SliderWithText snowCoverageSlider;
        [SerializeField]
        private SliderWithText rainIntensitySlider;
        [SerializeField]
        private SliderWithText snowIntensitySlider;
        [SerializeField]
        private SliderWithText fogDensitySlider;

        [SerializeField]
        private CanvasGroup effectsIntensityGroup;

        [SerializeField]
        private CanvasGroup weatherScenarioGroup;

        /// <summary>
        /// One button per scenario; SetScenarioInternal turns on only the one whose WeatherScenario
        /// matches the applied scenario.
        /// </summary>
        [SerializeField]
        private WeatherSelectionButton[] scenarioToggles;

        /// <summary>
        /// Separate from liveModeToggle: OnEnable switches this toggle on, while the colour dimming
        /// is applied to liveModeToggle.
        /// </summary>
        [SerializeField]
        private Toggle liveButton;

        /// <summary>
        /// These flags are written only through SetInternalAccessData, called from each
        /// SetScenarioInternal case, and tell whether the current scenario exposes that control;
        /// they are read through the Is...ControlActive properties.
        /// </summary>
        private bool cloudCoverage;
        public bool IsCloudControlActive => cloudCoverage;
        private bool snowCoverage;
        public bool IsSnowCoverageControlActive => snowCoverage;
        private bool rainIntensity;
        public bool IsRainIntensityControlActive => rainIntensity;
        private bool snowIntensity;
        public bool IsSnowIntensityControlActive => snowIntensity;
        private bool fogDensity;
        public bool IsFogDensityControlActive => fogDensity;

        private void OnEnable()
        {
            // Restores the live-mode look when the panel is enabled, using the same 0.8 multiplier
            // SetLiveMode applies when live mode is turned on; outside live mode nothing is reset
            // here.
            if(WeatherSystem.GetLiveMode())
            {
                // SetIsOnWithoutNotify changes the toggle without firing its change callbacks.
                liveButton.SetIsOnWithoutNotify(true);
                var colourBlock = liveModeToggle.colors;
                colourBlock.colorMultiplier = 0.8f;
                liveModeToggle.colors = colourBlock;

            }
        }

        public void UpdateMinHeightRange(float value)
        {
            // Forwards only; local data and visuals change when UpdateMinHeightRangeInternal runs.
            WeatherSystemMultiplayer.Instance.UpdateMinHeightRange(value);
        }

        public void UpdateMinHeightRangeInternal(float value)
        {
            WeatherSystem.WeatherData.CloudLevelRange[0] = (int)value;
            // The slider is kept at least 7500 below the upper altitude: with CloudLevelRange[1] =
            // 20000, any input above 12500 shows as 12500.
            minHeightSlider.value = Mathf.Clamp(value, 0, WeatherSystem.WeatherData.CloudLevelRange[1] - 7500);
            // Both bounds are sent together after either one changes.
            VolumeController.Instance?.SetCloudsAltitude(WeatherSystem.WeatherData.CloudLevelRange[0], WeatherSystem.WeatherData.CloudLevelRange[1]);
        }

        public void UpdateMaxHeightRange(float value)
        {
            WeatherSystemMultiplayer.Instance.UpdateMaxHeightRange(value);
        }

        public void UpdateMaxHeightRangeInternal(float value)
        {
            // The max slider is inverted: the upper altitude is 60000 minus the slider value, so a
            // slider value of 45000 gives an upper altitude of 15000.
            WeatherSystem.WeatherData.CloudLevelRange[1] = 60000 - (int)value;
            // The upper clamp keeps the upper altitude at least 7500 above the lower one: with
            // CloudLevelRange[0] = 5000 the slider stops at 47500, which is an upper altitude of
            // 12500.
            maxHeightSlider.value = Mathf.Clamp(value, 0, 60000 - WeatherSystem.WeatherData.CloudLevelRange[0] - 7500);
            VolumeController.Instance?.SetCloudsAltitude(WeatherSystem.WeatherData.CloudLevelRange[0], WeatherSystem.WeatherData.CloudLevelRange[1]);
        }

        public void SetCloudCoverage(float value)
        {
            WeatherSystemMultiplayer.Instance.SetCloudCoverage(value);
        }

        public void SetCloudCoverageInternal(float value)
        {
            // The percentage is stored as-is in WeatherData and divided by 100 for the renderer,
            // so 40 becomes 0.4 coverage.
            WeatherSystem.WeatherData.CloudCoverage = value;
            cloudCoverageSlider.SetText(value.ToString());
            VolumeController.Instance?.SetCloudsCoverage(value / 100f);
        }

        public void SetSnowCoverage(float value)
        {
            WeatherSystemMultiplayer.Instance.SetSnowCoverage(value);
        }

        public void SetSnowCoverageInternal(float value)
        {
            WeatherSystem.WeatherData.SnowCoverage = value;
            snowCoverageSlider.SetText(value.ToString());
            // Snow coverage uses the same 0 to 1 scale: 60 becomes 0.6.
            SceneGraphicsManager.SetSnowCoverage(value / 100f);
        }

        public void SetRainIntensity(float value)
        {
            WeatherSystemMultiplayer.Instance.SetRainIntensity(value);
        }

        public void SetRainIntensityInternal(float value)
        {
            WeatherSystem.WeatherData.RainIntensity = value;
            // Audio gets the same 0 to 1 scale as the graphics (75 becomes 0.75), tagged with the
            // Rain scenario so only the rain sound changes.
            WeatherAudio.GetInstance().SetIntensity(value / 100f, WeatherScenario.Rain);
            rainIntensitySlider.SetText(value.ToString());
            SceneGraphicsManager.SetRainIntensity(value / 100f);
        }

        public void SetSnowIntensity(float value)
        {
            WeatherSystemMultiplayer.Instance.SetSnowIntensity(value);
        }

        public void SetSnowIntensityInternal(float value)
        {
            WeatherSystem.WeatherData.SnowIntensity = value;
            // Same scaling as rain, but it targets the snow sound.
            WeatherAudio.GetInstance().SetIntensity(value / 100f, WeatherScenario.Snow);
            snowIntensitySlider.SetText(value.ToString());
            SceneGraphicsManager.SetSnowIntensity(value / 100f);
        }

        public void SetFogDensity(float value)
        {
            WeatherSystemMultiplayer.Instance.SetFogDensity(value);
        }

        public void SetFogDensityInternal(float value)
        {
            WeatherSystem.WeatherData.FogDensity = value;
            fogDensitySlider.SetText(value.ToString());
            // Fog density follows the same pattern: a slider value of 30 reaches
            // SceneGraphicsManager as 0.3.
            SceneGraphicsManager.SetFogDensity(value / 100f);
        }

        public void SetLiveMode(bool value)
        {
            var colourBlock = liveModeToggle.colors;
            // The toggle is dimmed to 0.8 while live mode is on and restored to full colour when
            // off, before the request is forwarded to the multiplayer layer.
            colourBlock.colorMultiplier = value ? 0.8f : 1f;
            liveModeToggle.colors = colourBlock;
            WeatherSystemMultiplayer.Instance.ToggleLiveWeather(value);
        }


        /// <summary>
        /// Sets sliders visibility
        /// </summary>
        private void SetSlidersActive(bool cloudCoverage, bool snowCoverage, bool rainIntensity, bool snowIntensity, bool fogDensity)
        {
            cloudCoverageSlider.SetActive(cloudCoverage);
            snowCoverageSlider.SetActive(snowCoverage);
            rainIntensitySlider.SetActive(rainIntensity);
            snowIntensitySlider.SetActive(snowIntensity);
            fogDensitySlider.SetActive(fogDensity);
        }

        /// <summary>
        /// Sets access to observer settings
        /// </summary>
        private void SetInternalAccessData(bool cloudCoverage, bool snowCoverage, bool rainIntensity, bool snowIntensity, bool fogDensity)
        {
            this.cloudCoverage = cloudCoverage;
            this.snowCoverage = snowCoverage;
            this.rainIntensity = rainIntensity;
            this.snowIntensity = snowIntensity;
            this.fogDensity = fogDensity;
        }

        /// <summary>
        /// Stores slider values
        /// </summary>
        public void StoreSliderValues()
        {
            // Only sliders that are currently shown are saved, so a scenario that hides a control
            // leaves its remembered value untouched for the next scenario that shows it. The
            // altitudes are saved as raw slider positions (the max one still inverted), and only
            // while their sliders are interactable.
            if (cloudCoverageSlider.IsActive)
                WeatherSystem.WeatherData.storedCloudCoverage = WeatherSystem.WeatherData.CloudCoverage;
            if (snowCoverageSlider.IsActive)
                WeatherSystem.WeatherData.storedSnowCoverage = WeatherSystem.WeatherData.SnowCoverage;
            if (rainIntensitySlider.IsActive)
                WeatherSystem.WeatherData.storedRainIntensity = WeatherSystem.WeatherData.RainIntensity;
            if (snowIntensitySlider.IsActive)
                WeatherSystem.WeatherData.storedSnowIntensity = WeatherSystem.WeatherData.SnowIntensity;
            if (fogDensitySlider.IsActive)
                WeatherSystem.WeatherData.storedFogDensity = WeatherSystem.WeatherData.FogDensity;
            if (minHeightSlider.interactable)
                WeatherSystem.WeatherData.storedMinAltitude = minHeightSlider.value;
            if (maxHeightSlider.interactable)
                WeatherSystem.WeatherData.storedMaxAltitude = maxHeightSlider.value;
        }

        /// <summary>
        /// Sets slider values and applies selected settings
        /// </summary>
        private void SetSlidersValues(float cloudCoverage, float snowCoverage, float rainIntensity, float snowIntensity, float fogDensity)
        {
            // Each slider gets its value first and its Internal setter then applies it, so label,
            // WeatherData and renderer end up with the same number; the multiplayer forwarders are
            // not called.
            cloudCoverageSlider.Value = cloudCoverage;
            SetCloudCoverageInternal(cloudCoverage);
            snowCoverageSlider.Value = snowCoverage;
            SetSnowCoverageInternal(snowCoverage);
            rainIntensitySlider.Value = rainIntensity;
            SetRainIntensityInternal(rainIntensity);
            snowIntensitySlider.Value = snowIntensity;
            SetSnowIntensityInternal(snowIntensity);
            fogDensitySlider.Value = fogDensity;
            SetFogDensityInternal(fogDensity);
        }


        public void SetScenarioInternal(WeatherScenario scenario)
        {
            // Without a VolumeController the method returns before anything changes, including
            // WeatherData.WeatherScenario.
            if (VolumeController.Instance == null)
                return;
            VolumeProfile targetProfile = null;
            var triggerStorm = false;
            WeatherSystem.WeatherData.WeatherScenario = scenario;
            WeatherAudio.GetInstance().SetWeatherType(scenario);
            // Every case runs the same sequence: weather type, visible sliders, active flags,
            // slider values, altitude slider access, volume profile and sun intensity. Scenarios
            // without their own controls get fixed values; for example, Overcast zeros every
            // slider.
            switch (scenario)
            {
                case WeatherScenario.JustSky:
                    SceneGraphicsManager.SetWeatherType(WeatherType.Clear);
                    SetSlidersActive(true, false, false, false, false);
                    SetInternalAccessData(cloudCoverage: true, false, false, false, false);
                    // Clear sky restores only the remembered cloud coverage and zeros
                    // precipitation and fog so their effects stop.
                    SetSlidersValues(WeatherSystem.WeatherData.storedCloudCoverage, 0, 0, 0, 0);
                    minHeightSlider.interactable = true;
                    minHeightSlider.value = WeatherSystem.WeatherData.storedMinAltitude;
                    maxHeightSlider.interactable = true;
                    maxHeightSlider.value = WeatherSystem.WeatherData.storedMaxAltitude;
                    targetProfile = VolumeController.VolumeSettingsPerWeather.ClearSky.profile;
                    TimeSystem.SetSunIntensity(VolumeController.VolumeSettingsPerWeather.ClearSky.sunIntensity);
                    break;
                case WeatherScenario.Overcast:
                    SceneGraphicsManager.SetWeatherType(WeatherType.Clear);
                    SetSlidersActive(false, false, false, false, false);
                    SetInternalAccessData(false, false, false, false, false);
                    SetSlidersValues(0, 0, 0, 0, 0);
                    minHeightSlider.interactable = true;
                    minHeightSlider.value = WeatherSystem.WeatherData.storedMinAltitude;
                    maxHeightSlider.interactable = true;
                    maxHeightSlider.value = WeatherSystem.WeatherData.storedMaxAltitude;
                    targetProfile = VolumeController.VolumeSettingsPerWeather.Overcast.profile;
                    TimeSystem.SetSunIntensity(VolumeController.VolumeSettingsPerWeather.Overcast.sunIntensity);
                    break;
                case WeatherScenario.Rain:
                    SceneGraphicsManager.SetWeatherType(WeatherType.Rainy);
                    SetSlidersActive(true, false, true, false, false);
                    SetInternalAccessData(true, false, true, false, false);
                    // Rain forces at least 50% cloud: a stored coverage of 20 is applied as 50,
                    // which matches the slider minimum set after the switch.
                    SetSlidersValues(Mathf.Clamp(WeatherSystem.WeatherData.storedCloudCoverage, 50, 100), 0, WeatherSystem.WeatherData.storedRainIntensity, 0, 0);

                    minHeightSlider.interactable = true;
                    minHeightSlider.value = WeatherSystem.WeatherData.storedMinAltitude;
                    maxHeightSlider.interactable = true;
                    maxHeightSlider.value = WeatherSystem.WeatherData.storedMaxAltitude;
                    targetProfile = VolumeController.VolumeSettingsPerWeather.Rain.profile;
                    TimeSystem.SetSunIntensity(VolumeController.VolumeSettingsPerWeather.Rain.sunIntensity);
                    break;
                case WeatherScenario.Storm:
                    // Storm uses the rainy type with its own particles, fixes rain at 100, locks
                    // the altitude sliders and sets triggerStorm.
                    SceneGraphicsManager.SetWeatherType(WeatherType.Rainy, VolumeController.VolumeSettingsPerWeather.StormParticles);

                    SetSlidersActive(false, false, false, false, false);
                    SetInternalAccessData(false, false, false, false, false);
                    SetSlidersValues(0, 0, 100, 0, 0);

                    minHeightSlider.interactable = false;
                    maxHeightSlider.interactable = false;
                    triggerStorm = true;
                    targetProfile = VolumeController.VolumeSettingsPerWeather.Storm.profile;
                    TimeSystem.SetSunIntensity(VolumeController.VolumeSettingsPerWeather.Storm.sunIntensity);
                    break;
                case WeatherScenario.Fog:
                    SceneGraphicsManager.SetWeatherType(WeatherType.Clear);
                    SetSlidersActive(false, false, false, false, true);
                    SetInternalAccessData(false, false, false, false, true);
                    // Fog restores only the stored density and locks the altitude sliders.
                    SetSlidersValues(0, 0, 0, 0, WeatherSystem.WeatherData.storedFogDensity);

                    minHeightSlider.interactable = false;
                    maxHeightSlider.interactable = false;
                    targetProfile = VolumeController.VolumeSettingsPerWeather.Fog.profile;
                    TimeSystem.SetSunIntensity(VolumeController.VolumeSettingsPerWeather.Fog.sunIntensity);
                    break;
                case WeatherScenario.Snow:
                    SceneGraphicsManager.SetWeatherType(WeatherType.Snowy);
                    SetSlidersActive(true, true, false, true, false);
                    SetInternalAccessData(true, true, false, true, false);
                    // Snow restores the stored cloud coverage, snow coverage and snow intensity.
                    SetSlidersValues(WeatherSystem.WeatherData.storedCloudCoverage, WeatherSystem.WeatherData.storedSnowCoverage, 0, WeatherSystem.WeatherData.storedSnowIntensity, 0);

                    minHeightSlider.interactable = true;
                    minHeightSlider.value = WeatherSystem.WeatherData.storedMinAltitude;
                    maxHeightSlider.interactable = true;
                    maxHeightSlider.value = WeatherSystem.WeatherData.storedMaxAltitude;
                    targetProfile = VolumeController.VolumeSettingsPerWeather.Snow.profile;
                    TimeSystem.SetSunIntensity(VolumeController.VolumeSettingsPerWeather.Snow.sunIntensity);
                    break;
                case WeatherScenario.Blizzard:
                    SceneGraphicsManager.SetWeatherType(WeatherType.Snowy, VolumeController.VolumeSettingsPerWeather.BlizzardParticles);

                    SetSlidersActive(false, false, false, false, false);
                    SetInternalAccessData(false, false, false, false, false);
                    // Blizzard fixes snow coverage and snow intensity at 100 and exposes no
                    // sliders.
                    SetSlidersValues(0, 100, 0, 100, 0);
                    minHeightSlider.interactable = false;
                    maxHeightSlider.interactable = false;
                    triggerStorm = true;
                    targetProfile = VolumeController.VolumeSettingsPerWeather.Blizzard.profile;
                    TimeSystem.SetSunIntensity(VolumeController.VolumeSettingsPerWeather.Blizzard.sunIntensity);
                    break;
            }

            if (scenario == WeatherScenario.Rain)
            {
                // The minimum follows the Rain clamp above; every other scenario allows 0.
                cloudCoverageSlider.SetMinValue(50);
            }
            else
            {
                cloudCoverageSlider.SetMinValue(0);
            }

            VolumeController.Instance.ApplyVolumeProfileSettings(targetProfile, triggerStorm);
            // When triggerStorm is set (Storm and Blizzard), the cloud altitude from WeatherData
            // is not re-applied after the profile.
            if (!triggerStorm)
                VolumeController.Instance?.SetCloudsAltitude(WeatherSystem.WeatherData.CloudLevelRange[0], WeatherSystem.WeatherData.CloudLevelRange[1]);

            if (scenario == WeatherScenario.Fog)
                SetFogDensity(fogDensitySlider.Value);

            for (int i = 0; i < scenarioToggles.Length; i++)
            {
                // SetIsOnWithoutNotify marks only the matching button and fires none of the
                // toggles' change events.
                scenarioToggles[i].Toggle.SetIsOnWithoutNotify(scenarioToggles[i].WeatherScenario == scenario);
            }

            TimeSystem.RefreshSkyVolumes();
            TimeSystem.UpdateProbes();
            // Subscribers such as WeatherListener compare this value with their own type.
            SceneGraphicsManager.notifyWeatherDependencies?.Invoke(WeatherSystem.WeatherData.WeatherType);

            // Footsteps: Rain and Storm use rain, Snow and Blizzard use snow, and every other
            // scenario uses sun.
            if (scenario == WeatherScenario.Rain || scenario == WeatherScenario.Storm)
            {
                FootstepsSystem.SetRain();
            }
            else if (scenario == WeatherScenario.Snow || scenario == WeatherScenario.Blizzard)
            {
                FootstepsSystem.SetSnow();
            }
            else
            {
                FootstepsSystem.SetSun();
            }

        }

        public void SetScenario(WeatherScenario scenario)
        {
            // Forwards only; the scenario is applied locally by SetScenarioInternal.
            WeatherSystemMultiplayer.Instance.SetScenario(scenario);
        }

        /// <summary>
        /// applies internal data
        /// </summary>
        private void UpdateAdvancedSettings()
        {
            // Sets slider positions and labels from WeatherData without calling the Internal
            // setters, so nothing is pushed to graphics or audio here.
            cloudCoverageSlider.Value = WeatherSystem.WeatherData.CloudCoverage;
            cloudCoverageSlider.SetText(WeatherSystem.WeatherData.CloudCoverage.ToString());
            snowCoverageSlider.Value = WeatherSystem.WeatherData.SnowCoverage;
            snowCoverageSlider.SetText(WeatherSystem.WeatherData.SnowCoverage.ToString());
            rainIntensitySlider.Value = WeatherSystem.WeatherData.RainIntensity;
            rainIntensitySlider.SetText(WeatherSystem.WeatherData.RainIntensity.ToString());
            snowIntensitySlider.Value = WeatherSystem.WeatherData.SnowIntensity;
            snowIntensitySlider.SetText(WeatherSystem.WeatherData.SnowIntensity.ToString());
            fogDensitySlider.Value = WeatherSystem.WeatherData.FogDensity;
            fogDensitySlider.SetText(WeatherSystem.WeatherData.FogDensity.ToString());
        }

        public void UpdateMenuValuesFromData()
        {
            // Altitudes come first. The max slider receives 60000 minus the stored upper altitude
            // to undo the inversion: an upper altitude of 15000 becomes 45000, which
            // UpdateMaxHeightRangeInternal turns back into 15000.
            UpdateMinHeightRangeInternal(WeatherSystem.WeatherData.CloudLevelRange[0]);
            UpdateMaxHeightRangeInternal(60000 - WeatherSystem.WeatherData.CloudLevelRange[1]);
            UpdateAdvancedSettings();
            // The scenario is applied last; it reloads the sliders from the stored* values and
            // pushes everything to the renderer.
            SetScenarioInternal(WeatherSystem.WeatherData.WeatherScenario);
        }

        public void LiveModeToggle_SetInteractable(bool state)
        {
            liveModeToggle.interactable = state;
            // The label text follows the interactable state.
            liveModeToggleText.text = state ? "Life" : "Offline";
        }

        public void LiveMode_LockOtherSettings(bool value)
        {
            // Passing true locks the altitude sliders, effect sliders and scenario buttons; false
            // unlocks them.
            bool reverse = !value;
            minHeightSlider.interactable = reverse;
            maxHeightSlider.interactable = reverse;
            effectsIntensityGroup.interactable = reverse;
            weatherScenarioGroup.interactable = reverse;
        }
    }
}
