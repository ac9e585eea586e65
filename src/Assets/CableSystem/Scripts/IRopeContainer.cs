/// <summary>A vehicle that carries cables (tanker, GPU): tells which plane its cables serve.</summary>
public interface IRopeContainer
{
    Plane GetPlane();
}
