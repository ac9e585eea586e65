/// <summary>A panel whose input is blocked while a child window (a dropdown, the map) is open over it.</summary>
public interface ICustomPanel
{
    void BlockInput();

    void UnlockInput();
}
