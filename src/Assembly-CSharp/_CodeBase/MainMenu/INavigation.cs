/// <summary>An element that keyboard or gamepad navigation can select and deselect.</summary>
public interface INavigation
{
    void NavigationSelect();

    void NavigationDeselect();
}
