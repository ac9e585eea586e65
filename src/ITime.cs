using System;

/// <summary>
/// Element that ScenarioSystem updates with the game's current time.
/// </summary>
public interface ITime
{
    void Update(DateTime dateTime);
}
