using System;

/// <summary>
/// The game's current time, set by ScenarioSystem each time it updates the time dependent elements.
/// </summary>
public static class TimeDependency
{
    public static DateTime CurrentTime { get; set; }
}
