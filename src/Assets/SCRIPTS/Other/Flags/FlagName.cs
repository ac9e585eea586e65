/// <summary>
/// Names for game-state flags: player location, carried objects, session kind.
/// </summary>
public enum FlagName
{
    PlayerInPilotNonVisibleArea,
    PlayerTooFarFromPlane,
    PlayerInMarhallModeEnterZone,
    PlayerInMarhallMode,
    PlayerIsCarringObject,
    PlayerInVehicle,
    Multiplayer,
    IsHost,
    Tutorial,
    InteractionsInactive
}
