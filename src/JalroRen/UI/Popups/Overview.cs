namespace JalroRen.UI
{
    /// <summary>The overview of the current goal, shown in the centre panel until it is replaced.</summary>
    public class Overview : Popup
    {
        public void Open(string headerTag, string descriptionTag)
        {
            SetTexts(headerTag, descriptionTag);
            Open();
        }
    }
}
