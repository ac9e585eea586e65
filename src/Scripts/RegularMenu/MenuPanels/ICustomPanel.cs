// A menu panel whose input a child window (dropdown, map) blocks while it is open and unlocks when it closes.
public interface ICustomPanel
{
    void BlockInput();
    void UnlockInput();
}
