namespace JalroRen.Vehicles
{
    /// <summary>
    /// Stages the vehicle's lights switch through by hand, in order.
    /// </summary>
    public enum LightsStage
    {
        Off,
        Basic,
        Traffic,
        Full
    }
}
