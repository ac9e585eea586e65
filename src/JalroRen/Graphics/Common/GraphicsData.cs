namespace JalroRen.Graphics.Common
{
    /// <summary>
    /// Stores data of the current version of graphics in game.
    /// </summary>
    public static class GraphicsData
    {
        /// <summary>
        /// This is null until SetGraphicsData is called and again after CleanupGraphicsData, so
        /// readers must handle null.
        /// </summary>
        static GraphicsSettingsData graphicsSettingsData;
        public static GraphicsSettingsData GraphicsSettings
        {
            get
            {
                return graphicsSettingsData;
            }
        }
        public static void SetGraphicsData(GraphicsSettingsData data)
        {
            graphicsSettingsData = data;
        }
        public static void CleanupGraphicsData()
        {
            graphicsSettingsData = null;
        }
    }
}
