namespace JalroRen.UI
{
    /// <summary>A panel that opens dropdowns and inputs of its own and stops reading its input while they are open.</summary>
    public interface ICustomPanel
    {
        public void BlockInput();
        public void UnlockInput();
    }
}
