/// <summary>A vehicle part whose animators are stopped while the vehicle is frozen.</summary>
public interface IAnimatorControl
{
    public void ToggleAnimators(bool state);
}
