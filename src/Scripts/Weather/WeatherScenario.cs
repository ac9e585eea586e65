/// <summary>
/// Weather presets of a scenario (its "WeatherPreset" entry) and of the weather menu.
/// The other names are the ones some screens use for the same presets.
/// </summary>
public enum WeatherScenario
{
    JustSky,
    Overcast,
    Rain,
    Storm,
    Fog,
    Snow,
    Blizzard,

    ClearSky = JustSky,
    Sunny = JustSky,
    SunnyDay = JustSky,
    Thunder = Storm
}

/// <summary>
/// Precipitation shown on the scene: the weather menu names it Clear/Rainy/Snowy, the graphics None/Rain/Snow (RainStorm: any rain).
/// </summary>
public enum WeatherType
{
    None,
    Rain,
    Snow,

    Clear = None,
    Rainy = Rain,
    RainStorm = Rain,
    Snowy = Snow
}
