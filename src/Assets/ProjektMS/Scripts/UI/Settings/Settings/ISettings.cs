namespace JalroRen.Settings
{
    /// <summary>A page of the settings menu: loads its values, keeps the changes until applied or reverted.</summary>
    public interface ISettings
    {
        void Init();

        void Deinit();

        void Apply();

        void Revert();

        bool HasChanges();

        void SetHasChanges(bool value);
    }
}
