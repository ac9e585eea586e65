/*
 * Fills a panel that describes a scenario's weather and time. Initialize sets the localized preset
 * name, picks the matching weather icon, copies the time and date strings as given, and formats
 * four numeric weather values through localized templates. WeatherScenarioName is static, so other
 * code can get the same localized sky label.
 */
using JalroRen.Scenarios;
using JalroRen.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace JalroRen.UI
{
	public class ScenarioDetailsPanel : MonoBehaviour
	{
		[SerializeField] private TextMeshProUGUI weatherPresetName;
		[SerializeField] private TextMeshProUGUI time;
		[SerializeField] private TextMeshProUGUI date;
		
		[SerializeField] private TextMeshProUGUI cloudCoverageText;
		[SerializeField] private TextMeshProUGUI snowCoverageText;
		[SerializeField] private TextMeshProUGUI snowIntensityText;
		[SerializeField] private TextMeshProUGUI rainIntensityText;
		
		[SerializeField] private Image weatherImage;
		
		[SerializeField] private Sprite rainIcon;
		[SerializeField] private Sprite snowIcon;
		[SerializeField] private Sprite sunIcon;
		[SerializeField] private Sprite stormIcon;
		[SerializeField] private Sprite blizzardIcon;
		[SerializeField] private Sprite overcastIcon;

		public void Initialize(WeatherScenario weatherScenario, string time, string date, int cloudCoverage, int snowCoverage, int snowIntensity, int rainIntensity, int minCloudsHeight, int maxCloudsHeight)
		{
			// The label comes from the same mapping that WeatherScenarioName uses below.
			weatherPresetName.text = WeatherScenarioName(weatherScenario);

			// A value with no case here leaves the image's previous sprite in place.
			switch (weatherScenario)
			{
				case WeatherScenario.Rain:
					weatherImage.sprite = rainIcon;
					break;
				case WeatherScenario.Snow:
					weatherImage.sprite = snowIcon;
					break;
				case WeatherScenario.SunnyDay:
					weatherImage.sprite = sunIcon;
					break;
				case WeatherScenario.Thunder:
					weatherImage.sprite = stormIcon;
					break;
				case WeatherScenario.Blizzard:
					weatherImage.sprite = blizzardIcon;
					break;
				case WeatherScenario.Overcast:
					weatherImage.sprite = overcastIcon;
					break;
			}

			// Time and date are shown verbatim; no formatting happens here.
			this.time.text = time;
			this.date.text = date;

			// Each number is converted to a string and passed to TextManager together with its
			// template key.
			cloudCoverageText.text = TextManager.GetStaticText("WEATHER_VALUES_CLOUD_COV", cloudCoverage.ToString());
			snowCoverageText.text = TextManager.GetStaticText("WEATHER_VALUES_SNOW_COV", snowCoverage.ToString());
			snowIntensityText.text = TextManager.GetStaticText("WEATHER_VALUES_SNOW_INTENS", snowIntensity.ToString());
			rainIntensityText.text = TextManager.GetStaticText("WEATHER_VALUES_RAIN_INTENS", rainIntensity.ToString());
		}

		public static string WeatherScenarioName(WeatherScenario weatherScenario)
		{
			// Unlisted values fall back to the clear-sky text.
			return weatherScenario switch
			{
				WeatherScenario.SunnyDay => TextManager.GetStaticText("WEATHER_SKY_CLEAR"),
				WeatherScenario.Overcast => TextManager.GetStaticText("WEATHER_SKY_OVERCAST"),
				WeatherScenario.Rain => TextManager.GetStaticText("WEATHER_SKY_RAIN"),
				WeatherScenario.Snow => TextManager.GetStaticText("WEATHER_SKY_SNOW"),
				WeatherScenario.Thunder => TextManager.GetStaticText("WEATHER_SKY_STORM"),
				WeatherScenario.Blizzard => TextManager.GetStaticText("WEATHER_SKY_BLIZZARD"),
				_ => TextManager.GetStaticText("WEATHER_SKY_CLEAR"),
			};
		}
	}
}
