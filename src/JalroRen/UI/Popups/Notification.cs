namespace JalroRen.UI
{
    /// <summary>A notification shown in the centre panel.</summary>
    public class Notification : Popup
    {
    }
}
