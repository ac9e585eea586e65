/// <summary>
/// Component on a path point that acts when a plane reaches the point.
/// </summary>
public interface IOnPlanePointReach
{
    void OnPointReach(Plane plane);
}
