// Stand-in for the Unity engine's older members the game still calls: Transform.RotateAround(axis, angle) (a turn
// about a world axis through the object, the angle in radians) and the legacy Input class (the mouse as the start
// or a test sets it; no button is down unless one is pressed for this frame).
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Transform
    {
        public void RotateAround(Vector3 axis, float angle) => rotation = Quaternion.AngleAxis(angle * Mathf.Rad2Deg, axis) * rotation;
    }

    public static class Input
    {
        static readonly Dictionary<int, int> downFrame = new Dictionary<int, int>();
        public static Vector3 mousePosition { get; set; }
        /// <summary>
        /// Only a PressMouseButton call this frame counts; no device is read.
        /// </summary>
        public static bool GetMouseButtonDown(int button) => downFrame.TryGetValue(button, out var f) && f == Time.frameCount;
        /// <summary>Presses a mouse button for the current frame.</summary>
        public static void PressMouseButton(int button) => downFrame[button] = Time.frameCount;
    }
}
