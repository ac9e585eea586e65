/// <summary>The controls on a vehicle's dashboard.</summary>
public enum DashboardControl
{
    Null,
    Lights,
    Doors,
    Supports
}
