// Stand-in for the Unity engine's legacy Input class: the pointer position, which the start or a test may set.
namespace UnityEngine
{
    public static class Input
    {
        public static Vector3 mousePosition { get; set; }
    }
}
