namespace JalroRen.UI
{
    /// <summary>A popup on the right side, hinting what the player can do now.</summary>
    public class Hint : Popup
    {
    }
}
