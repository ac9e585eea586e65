/// <summary>A scene element that the scenario system initializes once the scenario is set up.</summary>
public interface IInitializableElement
{
    public void Initialize();
}
