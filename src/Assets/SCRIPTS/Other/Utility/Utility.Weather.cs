using System;
using System.Collections.Generic;

public static partial class Utility
{
    /// <summary>The weather presets a scenario can name (its "WeatherPreset" entry), each once.</summary>
    public static List<string> GetWeatherList()
    {
        List<string> list = new List<string>();
        HashSet<int> seen = new HashSet<int>();
        foreach (string name in Enum.GetNames(typeof(WeatherScenario)))
        {
            if (seen.Add((int)Enum.Parse(typeof(WeatherScenario), name)))
                list.Add(name);
        }
        return list;
    }
}
