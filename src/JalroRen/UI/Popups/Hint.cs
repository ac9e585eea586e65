namespace JalroRen.UI
{
    /// <summary>A hint shown in the right panel.</summary>
    public class Hint : Popup
    {
    }
}
