namespace JalroRen.UI
{
    /// <summary>A popup in the middle of the screen giving an overview; it can be opened with tags of its own.</summary>
    public class Overview : Popup
    {
        public void Open(string headerTag, string descriptionTag)
        {
            SetTexts(headerTag, descriptionTag);
            Open();
        }
    }
}
