/// <summary>
/// The airports the game ships; AirportSO, AirportSceneReferences and the menus key their data by it.
/// </summary>
public enum EAirportType
{
    /// <summary>
    /// Unity serializes enum fields as integers, so append new airports at the end rather than
    /// reordering these.
    /// </summary>
    Keflavik,
    Vagar,
    Warsaw,
    KeyWest
}
