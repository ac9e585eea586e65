/// <summary>
/// A light switched on or off, or flashed with timing values.
/// </summary>
public interface ILamp
{
    public void Toggle(bool state);
    public void StartFlashing(float timeSteps, float delay);
    public void StopFlashing();
}
