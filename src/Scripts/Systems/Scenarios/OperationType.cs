namespace JalroRen.Scenarios
{
    /// <summary>
    /// What a player's operation in a scenario holds (scenario key PlayerOperation_N_OperationType).
    /// The scenario creator writes an arrival with its departure as "ArrivalAndDeparture".
    /// </summary>
    public enum OperationType
    {
        Arrival,
        Departure,
        Full,
        ArrivalAndDeparture = Full
    }
}
