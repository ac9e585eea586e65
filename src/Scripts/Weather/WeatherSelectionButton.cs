/*
 * Pairs a toggle with a weather scenario: switching it on asks the weather menu for that scenario,
 * and switching it off does nothing.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JalroRen.Weather
{
    public class WeatherSelectionButton : MonoBehaviour
    {
        [field: SerializeField]
        public Toggle Toggle { get; private set; }

        [field: SerializeField]
        public WeatherScenario WeatherScenario { get; private set; }

        public void SetScenario(bool state)
        {
            if (state)
                WeatherSystem.weatherSystemMenu?.SetScenario(this.WeatherScenario);
        }
    }
}
