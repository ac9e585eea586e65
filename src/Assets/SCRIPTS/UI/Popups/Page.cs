namespace JalroRen.UI
{
    /// <summary>A popup on the left side, a page of instructions.</summary>
    public class Page : Popup
    {
    }
}
