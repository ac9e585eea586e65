/*
 * Singleton that owns one static FMOD EventInstance for weather ambience, chosen per airport by
 * ICAO code. Init builds the ICAO-to-event lookup from airportWeathers and creates the instance
 * for the current LocationData ICAO, so it must run before any weather or intensity call.
 * SetWeatherType stops the instance, sets the Weather_Type label, for some weathers resets
 * intensity, and starts it again. Intensity changes are also broadcast through
 * WeatherIntensityEvent, while the roof methods write a global audio parameter instead of touching
 * the instance.
 */
using JalroRen.Location;
using System;
using System.Collections.Generic;
using FMODUnity;
using FMOD.Studio;
using UnityEngine;

[DefaultExecutionOrder(999)]
public class WeatherAudio : MonoBehaviour
{
	private enum ICAOShortcut
	{
		BIKF,
		EKVG,
		EPWA,
		KEYW
	}
	[Serializable]
	private class AirportWeather
	{
		[field:SerializeField] public ICAOShortcut AirportICAOShortcut { get; private set; }
		[field: SerializeField] public EventReference WeatherAmbient { get; private set; }
	}

	[SerializeField] private AirportWeather[] airportWeathers;

	/// <summary>
	/// Static, so the instance and current weather are shared across WeatherAudio objects and
	/// outlive this component; OnDestroy and OnApplicationQuit stop it immediately.
	/// </summary>
	private static EventInstance ambientEvent;
	public event Action<float> WeatherIntensityEvent;


	private static WeatherScenario currentWeather;

	private Dictionary<string, AirportWeather> airportWeatherSceneLookup;

	private static WeatherAudio instance;

	public static WeatherAudio GetInstance()
	{
		return instance;
	}

	private void Awake()
	{
		// The first instance to wake keeps the slot; later copies destroy their whole GameObject,
		// and the slot is never cleared here.
		if(instance == null)
		{
			instance = this;
		}
		else
		{
			Destroy(gameObject);
		}
    }

	public void Init()
	{
		BuildAirportWeatherSceneLookup();
		// The dictionary indexer throws KeyNotFoundException when the current ICAO has no entry in
		// airportWeathers.
		ambientEvent = RuntimeManager.CreateInstance(airportWeatherSceneLookup[JalroRen.Location.LocationSystem.LocationData.ICAO].WeatherAmbient);
	}

	//Roof at value 1. Default 0 is outside.
	public void SetInnerWeather()
	{
		SetAmbientRoofValue(1.0f);
	}

	public void SetOuterWeather()
	{
		SetAmbientRoofValue(0.0f);
	}

	/// <summary>
	/// Inits the airport weather audio references lookup table;
	/// </summary>
	private void BuildAirportWeatherSceneLookup()
	{
		//If is initialised nothing to do.
		if (airportWeatherSceneLookup != null)
		{
			return;
		}
		//Init lookup with the airport weather events
		airportWeatherSceneLookup = new Dictionary<string, AirportWeather>();
        foreach (AirportWeather airportWeather in
			airportWeathers)
        {
			// Keys are the enum names such as "BIKF"; Add throws if two entries share the same
			// ICAO shortcut.
			airportWeatherSceneLookup.Add(airportWeather.AirportICAOShortcut.ToString(), airportWeather);
		}
	}

	public void SetWeatherType(WeatherScenario value)
	{
		ambientEvent.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);

		currentWeather = value;

		// Sunny, Storm, Blizzard and Fog reset intensity to 1 (sent as 100), while Rain and Snow
		// keep whatever Intensity was last set; SetWeatherIntensity restarts the instance before
		// the final start below.
		switch (value)
		{
			case WeatherScenario.Sunny:
				ambientEvent.setParameterByNameWithLabel("Weather_Type", "Sunny");
				SetWeatherIntensity(1f);
				break;
			case WeatherScenario.Rain:
				ambientEvent.setParameterByNameWithLabel("Weather_Type", "Rainy");
				break;
			case WeatherScenario.Snow:
				ambientEvent.setParameterByNameWithLabel("Weather_Type", "Snowy");
				break;
			case WeatherScenario.Storm:
				ambientEvent.setParameterByNameWithLabel("Weather_Type", "Storm");
				SetWeatherIntensity(1f);
				break;
			case WeatherScenario.Blizzard:
				ambientEvent.setParameterByNameWithLabel("Weather_Type", "Bllizard");
				SetWeatherIntensity(1f);
				break;
			case WeatherScenario.Fog:
				ambientEvent.setParameterByNameWithLabel("Weather_Type", "Fog");
				SetWeatherIntensity(1f);
				break;
			default:
				ambientEvent.setParameterByNameWithLabel("Weather_Type", "Sunny");
				Debug.LogError("no weather avaliable");
				break;
		}

		ambientEvent.start();

	}

	/// <summary>
	/// Ignored unless weatherScenario matches the weather last set by SetWeatherType, so intensity
	/// updates for any other weather are dropped.
	/// </summary>
	public void SetIntensity(float value, WeatherScenario weatherScenario)
	{

		if (currentWeather == weatherScenario)
		{
			SetWeatherIntensity(value);
		}
	}

	public float GetIntensity()
	{
		// Returns the scaled FMOD value, e.g. 35 after an intensity of 0.35 was set.
		ambientEvent.getParameterByName("Intensity", out float value);

		return value;
	}

	public void SetAmbientRoofValue(float value)
	{
		GlobalAudioParams.Set(GlobalAudioParams.GlobalAudioParamName.Roof, value);
	}

	/// <summary>
	/// Multiplies the input by 100 (0.35 becomes 35), restarting the instance around the change;
	/// listeners receive the same scaled value.
	/// </summary>
	private void SetWeatherIntensity(float value)
	{
		ambientEvent.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);

		ambientEvent.setParameterByName("Intensity", value * 100);
		WeatherIntensityEvent?.Invoke(value * 100);

		ambientEvent.start();
	}

	private void OnDestroy()
	{
		ambientEvent.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
	}

	private void OnApplicationQuit()
	{
		ambientEvent.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
	}
}
