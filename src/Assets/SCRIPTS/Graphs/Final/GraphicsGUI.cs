/*
 * Holds five static boolean toggles, all starting true, behind static properties; being static,
 * the values are shared by every caller, and this code does not persist them, so they return to
 * true whenever static state is reinitialized.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;


namespace JalroRen.Graphics
{
    public class GraphicsGUI
    {
        private static bool showSurfaceOptions = true;
        private static bool showEmissiveOptions = true;
        private static bool showWeatherOptions = true;
        private static bool showAdditionalOptions = true;
        private static bool showTerrainOptions = true;

        public static bool ShowSurfaceOptions { get => showSurfaceOptions; set => showSurfaceOptions = value; }
        public static bool ShowEmissiveOptions { get => showEmissiveOptions; set => showEmissiveOptions = value; }
        public static bool ShowWeatherOptions { get => showWeatherOptions; set => showWeatherOptions = value; }
        public static bool ShowAdditionalOptions { get => showAdditionalOptions; set => showAdditionalOptions = value; }
        public static bool ShowTerrainOptions { get => showTerrainOptions; set => showTerrainOptions = value; }
    }
}
