using System.Collections.Generic;

namespace TMPro
{
    /// <summary>The input controllers whose prompts the texts show.</summary>
    public enum InputController
    {
        None,
        Mouse,
        Keyboard,
        Gamepad
    }

    /// <summary>
    /// Ties the texts on screen to the player's input: which controller the player uses now (the prompts follow it)
    /// and which map-view filters are on.
    /// </summary>
    public static class TMP_Integration
    {
        private static InputController currentInputController = InputController.None;

        private static readonly Dictionary<MapViewFilter, bool> mapViewFilters = new Dictionary<MapViewFilter, bool>();

        public static InputController GetCurrentInputController()
        {
            return currentInputController;
        }

        public static void SetMapViewFilters(Dictionary<MapViewFilter, bool> filters)
        {
            mapViewFilters.Clear();
            foreach (KeyValuePair<MapViewFilter, bool> filter in filters)
            {
                mapViewFilters.Add(filter.Key, filter.Value);
            }
        }
    }
}
