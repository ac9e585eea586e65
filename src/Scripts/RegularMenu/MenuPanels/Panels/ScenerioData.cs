/*
 * Holds one scenario's menu data: its name and description with per-language translations, weather
 * values and sprites, time and date strings, an ID and a workshop flag, all set by the constructor
 * and read-only afterwards. Only the challenge flag and the score operation table are set outside
 * the constructor, through their setter methods. The two translation getters ask TextManager for
 * the current language and fall back to the untranslated text when that language has no entry.
 */
using System.Collections.Generic;
using static Enums;
using UnityEngine;

public class ScenerioData
{
    public Sprite WeatherIcon { get; private set; }
    public Sprite WeatherPreview { get; private set; }
    public Sprite ExtraWeatherIcon { get; private set; }
    public string Description { get; private set; }
    public Dictionary<SystemLanguage, string> DescriptionTranslations { get; private set; }

    public bool WorkShop { get; private set; }

    public int CloudCoverage { get; private set; }
    public int RainIntensity { get; private set; }
    public int SnowIntensity { get; private set; }
    public int SnowCoverage { get; private set; }
    public int MinCloudsHeight { get; private set; }
    public int MaxCloudsHeight { get; private set; }

    public string Time { get; private set; }
    public string Date { get; private set; }
    public WeatherScenario WeatherPreset { get; private set; }

    public string ScenarioText { get; private set; }

    public string ScenarioName { get; private set; }
    public Dictionary<SystemLanguage, string> NameTranslations { get; private set; }

    private Dictionary<ScoreSystemOperation, int> systemOperations;

    public int ID { get; private set; }

    private WorkshopContent workshopContent;

    private bool challenge;

    /// <summary>
    /// True when no workshop content is attached, or when the attached content reports IsOn.
    /// </summary>
    public bool IsAvaible => workshopContent == null || workshopContent.IsOn;

    public void SetChallenge(bool challenge)
    {
        this.challenge = challenge;
    }

    public bool GetChallenge()
    {
        return challenge;
    }

    public Dictionary<ScoreSystemOperation, int> GetSystemOperations()
    {
        return systemOperations;
    }

    /// <summary>
    /// Stores the caller's dictionary reference as is, and GetSystemOperations returns that same
    /// object, so later edits by either side are shared.
    /// </summary>
    public void SetSystemOperations(Dictionary<ScoreSystemOperation, int> systemOperations)
    {
        this.systemOperations = systemOperations;
    }

    /// <summary>
    /// Example: if the current language is French and NameTranslations has no French key,
    /// TryGetValue fails and ScenarioName is returned unchanged.
    /// </summary>
    public string GetNameTranslation()
    {
        string text = ScenarioName;

        if (NameTranslations.TryGetValue(TextManager.GetCurrentLanguage(), out string translation))
        {
            text = translation;
        }
        return text;
    }

    public string GetDescriptionTranslation()
    {
        string text = Description;

        if (DescriptionTranslations.TryGetValue(TextManager.GetCurrentLanguage(), out string translation))
        {
            text = translation;
        }
        return text;
    }

    /// <summary>
    /// Assigns every argument to its property; systemOperations and challenge stay at their
    /// defaults until their setters run.
    /// </summary>
    public ScenerioData(string scenarioName, Dictionary<SystemLanguage, string> nameTranslations, string scenarioText, string description, Dictionary<SystemLanguage, string> descriptionTranslations
    , bool workshop, WeatherScenario weatherPreset, int cloudCoverage, int rainIntensity, int snowIntensity, int snowCoverage, int minCloudsHeight, int maxCloudsHeight, Sprite weatherIcon, Sprite weatherPreview, Sprite extraWeatherIcon, string time, string date, int id)
    {
        ScenarioName = scenarioName;
        NameTranslations = nameTranslations;
        ScenarioText = scenarioText;
        Description = description;
        DescriptionTranslations = descriptionTranslations;
        WorkShop = workshop;
        WeatherPreset = weatherPreset;
        WeatherIcon = weatherIcon;
        WeatherPreview = weatherPreview;
        ExtraWeatherIcon = extraWeatherIcon;
        CloudCoverage = cloudCoverage;
        RainIntensity = rainIntensity;
        SnowIntensity = snowIntensity;
        SnowCoverage = snowCoverage;
        MinCloudsHeight = minCloudsHeight;
        MaxCloudsHeight = maxCloudsHeight;
        Time = time;
        Date = date;
        ID = id;
    }
}
