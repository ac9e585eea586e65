/*
 * Raises onWeatherSwitchOn when the broadcast weather type equals the configured type, and
 * onWeatherSwitchOff for any other type.
 */
using JalroRen.Graphics;
using UnityEngine;
using UnityEngine.Events;

namespace JalroRen.Weather
{
    public class WeatherListener : MonoBehaviour
    {
        [SerializeField] private WeatherType type;
        public UnityEvent onWeatherSwitchOn;
        public UnityEvent onWeatherSwitchOff;

        private void Awake()
        {
            // Besides subscribing, it runs once at once with the current type; OnDestroy removes
            // the handler from the static event.
            SceneGraphicsManager.notifyWeatherDependencies += Execute;
            Execute(WeatherSystem.WeatherData.WeatherType);
        }

        private void OnDestroy()
        {
            SceneGraphicsManager.notifyWeatherDependencies -= Execute;
        }

        private void Execute(WeatherType type)
        {
            if (type == this.type)         
            {
                onWeatherSwitchOn.Invoke();
            }
            else
            {
                onWeatherSwitchOff.Invoke();
            }
        }
    }
}
