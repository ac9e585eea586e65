/// <summary>A vehicle holding a rope (fuel truck, GPU): the plane its rope is serving.</summary>
public interface IRopeContainer
{
    public Plane GetPlane();
}
