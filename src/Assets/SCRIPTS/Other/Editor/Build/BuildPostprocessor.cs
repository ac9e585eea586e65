/// <summary>
/// Holds a constant scenario folder name and no other members or methods.
/// </summary>
public class BuildPostprocessor
{
    private const string scenariosPath = "Scenarios";
}
