/// <summary>What the map view can show or hide.</summary>
public enum MapViewFilter
{
    /// <summary>
    /// Members take the implicit values 0 to 4 in this order, so reordering renumbers them.
    /// </summary>
    Vehicles,
    Planes,
    ParkingSpots,
    LuggageZones,
    Luggage
}
