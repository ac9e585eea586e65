/*
 * Empty ComponentTag subtype, recognised only through its concrete type.
 */
namespace JalroRen.ComponentTags
{
    public class PauseMenuTag : ComponentTag
    {
    }
}
