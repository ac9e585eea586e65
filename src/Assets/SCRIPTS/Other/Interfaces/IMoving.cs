/// <summary>Marks the objects that move along paths by themselves (planes).</summary>
public interface IMoving
{
}
