namespace JalroRen.UI
{
    /// <summary>A page of text shown in the left panel.</summary>
    public class Page : Popup
    {
    }
}
