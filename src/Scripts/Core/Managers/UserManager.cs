/// <summary>
/// Holds no state or behaviour; its only member is an empty constructor.
/// </summary>
public class UserManager
{
    public UserManager() { }
}
