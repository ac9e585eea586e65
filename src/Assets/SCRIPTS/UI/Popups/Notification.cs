namespace JalroRen.UI
{
    /// <summary>A popup in the middle of the screen.</summary>
    public class Notification : Popup
    {
    }
}
