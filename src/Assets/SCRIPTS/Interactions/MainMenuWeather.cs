/*
 * Sets global shader keywords once at Start: exactly one of the _WEATHERTYPE_NONE, _RAIN or _SNOW
 * variants is enabled from weatherType, and _LIGHTSON follows lightsOn. The keywords are global,
 * so every shader using them is affected, and later field changes are not applied.
 */
using UnityEngine;

public class MainMenuWeather : MonoBehaviour
{
    public WeatherType weatherType;
    public bool lightsOn;

    /// <summary>
    /// Base name; each case appends the variant suffix.
    /// </summary>
    readonly string KEYWORD_WEATHERTYPE = "_WEATHERTYPE";

    void Start()
    {
        SetWeatherShaderKeywords(weatherType);
    }

    private void SetWeatherShaderKeywords(WeatherType type)
    {
        switch (type)
        {
            case WeatherType.None:

                Shader.DisableKeyword(KEYWORD_WEATHERTYPE + "_RAIN");
                Shader.DisableKeyword(KEYWORD_WEATHERTYPE + "_SNOW");
                Shader.EnableKeyword(KEYWORD_WEATHERTYPE + "_NONE");
                break;

            case WeatherType.Rain:

                Shader.DisableKeyword(KEYWORD_WEATHERTYPE + "_NONE");
                Shader.DisableKeyword(KEYWORD_WEATHERTYPE + "_SNOW");
                Shader.EnableKeyword(KEYWORD_WEATHERTYPE + "_RAIN");

                break;

            case WeatherType.Snow:

                Shader.DisableKeyword(KEYWORD_WEATHERTYPE + "_NONE");
                Shader.DisableKeyword(KEYWORD_WEATHERTYPE + "_RAIN");
                Shader.EnableKeyword(KEYWORD_WEATHERTYPE + "_SNOW");

                break;

            default:
                // Unknown weather values fall back to the None keywords; the lights keyword is
                // then set again after the recursive call.
                SetWeatherShaderKeywords(WeatherType.None);
                break;
        }

        if (lightsOn)
        {
            Shader.EnableKeyword("_LIGHTSON");
        }
        else
        {
            Shader.DisableKeyword("_LIGHTSON");
        }
    }

}
