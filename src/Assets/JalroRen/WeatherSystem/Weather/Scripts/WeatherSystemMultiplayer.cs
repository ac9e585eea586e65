/*
 * Routes weather changes, such as height range, cloud and snow coverage, rain and snow intensity,
 * fog density, scenario and live weather, either straight to the local weather menu or across the
 * network. Each public setter checks LocalNetworkManager's multiplayer flag. Offline, it calls the
 * menu's matching Internal method, or WeatherSystem.ToggleLiveWeather, directly. Online, only the
 * server acts: it sends an observers RPC, and that RPC's handler makes the same call on each
 * client that receives it. Awake must run before any setter, since it publishes the static
 * Instance and looks up the menu that the handlers and offline paths use.
 */
using FishNet.Object;
using UnityEngine;

namespace JalroRen.Weather
{
    public class WeatherSystemMultiplayer : NetworkBehaviour
    {
        /// <summary>
        /// Set in Awake to the component that awoke most recently; callers reach the setters
        /// through it.
        /// </summary>
        public static WeatherSystemMultiplayer Instance;
        /// <summary>
        /// Found once in Awake, with the search including inactive objects.
        /// </summary>
        private WeatherSystemMenu weatherSystemMenu;

        /// <summary>
        /// FishNet runs this server-to-client handler on observing clients, which apply the value
        /// locally through the menu. The other RPC handlers below follow the same pattern.
        /// </summary>
        [ObserversRpc]
        private void UpdateMinHeightRangeClientRpc(float value)
        {
            weatherSystemMenu.UpdateMinHeightRangeInternal(value);
        }

        [ObserversRpc]
        private void UpdateMaxHeightRangeClientRpc(float value)
        {
            weatherSystemMenu.UpdateMaxHeightRangeInternal(value);
        }

        [ObserversRpc]
        private void SetCloudCoverageClientRpc(float value)
        {
            weatherSystemMenu.SetCloudCoverageInternal(value);
        }

        [ObserversRpc]
        private void SetSnowCoverageClientRpc(float value)
        {
            weatherSystemMenu.SetSnowCoverageInternal(value);
        }

        [ObserversRpc]
        private void SetRainIntensityClientRpc(float value)
        {
            weatherSystemMenu.SetRainIntensityInternal(value);
        }

        [ObserversRpc]
        private void SetSnowIntensityClientRpc(float value)
        {
            weatherSystemMenu.SetSnowIntensityInternal(value);
        }

        [ObserversRpc]
        private void SetFogDensityClientRpc(float value)
        {
            weatherSystemMenu.SetFogDensityInternal(value);
        }

        /// <summary>
        /// The scenario travels as an int and is cast back to WeatherScenario here, so both ends
        /// must share the same enum values. For example, a scenario sent as 2 becomes whichever
        /// member has value 2 on the receiving client.
        /// </summary>
        [ObserversRpc]
        private void SetScenarioClientRpc(int value)
        {
            weatherSystemMenu.SetScenarioInternal((WeatherScenario)value);
        }

        /// <summary>
        /// This handler goes to the static WeatherSystem rather than the menu.
        /// </summary>
        [ObserversRpc]
        private void ToggleLiveWeatherClientRpc(bool state)
        {
            WeatherSystem.ToggleLiveWeather(state);
        }

        /// <summary>
        /// In multiplayer, a call on a peer that is not the server does nothing; such clients only
        /// change weather when the server's RPC reaches them. Offline, the value is applied
        /// immediately. The other setters share this branching.
        /// </summary>
        public void UpdateMinHeightRange(float value)
        {
            if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
            {
                if (IsServer)
                    UpdateMinHeightRangeClientRpc(value);
            }
            else
                weatherSystemMenu.UpdateMinHeightRangeInternal(value);
        }

        public void UpdateMaxHeightRange(float value)
        {
            if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
            {
                if (IsServer)
                    UpdateMaxHeightRangeClientRpc(value);
            }
            else
                weatherSystemMenu.UpdateMaxHeightRangeInternal(value);
        }

        public void SetCloudCoverage(float value)
        {
            if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
            {
                if (IsServer)
                    SetCloudCoverageClientRpc(value);
            }
            else
                weatherSystemMenu.SetCloudCoverageInternal(value);
        }

        public void SetSnowCoverage(float value)
        {
            if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
            {
                if (IsServer)
                    SetSnowCoverageClientRpc(value);
            }
            else
                weatherSystemMenu.SetSnowCoverageInternal(value);
        }


        public void SetRainIntensity(float value)
        {
            if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
            {
                if (IsServer)
                    SetRainIntensityClientRpc(value);
            }
            else
                weatherSystemMenu.SetRainIntensityInternal(value);
        }

        public void SetSnowIntensity(float value)
        {
            if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
            {
                if (IsServer)
                    SetSnowIntensityClientRpc(value);
            }
            else
                weatherSystemMenu.SetSnowIntensityInternal(value);
        }

        public void SetFogDensity(float value)
        {
            if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
            {
                if (IsServer)
                    SetFogDensityClientRpc(value);
            }
            else
                weatherSystemMenu.SetFogDensityInternal(value);
        }

        /// <summary>
        /// The enum is converted to int to match the parameter of SetScenarioClientRpc.
        /// </summary>
        public void SetScenario(WeatherScenario weatherScenario)
        {
            if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
            {
                if (IsServer)
                    SetScenarioClientRpc((int)weatherScenario);
            }
            else
                weatherSystemMenu.SetScenarioInternal(weatherScenario);
        }

        public void ToggleLiveWeather(bool state)
        {
            if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
            {
                if (IsServer)
                    ToggleLiveWeatherClientRpc(state);
            }
            else
                WeatherSystem.ToggleLiveWeather(state);
        }

        /// <summary>
        /// Sets Instance and the menu reference, which the setters and RPC handlers depend on.
        /// </summary>
        public override void Awake()
        {
            Instance = this;
            weatherSystemMenu = FindObjectOfType<WeatherSystemMenu>(true);
            if (weatherSystemMenu == null)
                Debug.LogError("Weather system menu missing!");
            // The NetworkObject is marked networked only in multiplayer; offline, the setters
            // never take the RPC paths.
            if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
                NetworkObject.SetIsNetworked(true);
        }
    }
}
