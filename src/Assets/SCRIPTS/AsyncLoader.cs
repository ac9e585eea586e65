namespace JalroRen.Graphics
{
    /// <summary>
    /// Scene graphics loading started by SceneGraphicsManager when the scene wakes and ended when it is destroyed.
    /// </summary>
    public static class AsyncLoader
    {
        public static bool IsLoaded { get; private set; }

        public static void LoadAsync()
        {
            IsLoaded = true;
        }

        public static void Cleanup()
        {
            IsLoaded = false;
        }
    }
}
