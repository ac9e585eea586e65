// Stand-in for the Scriptable Render Pipeline core's CoreUtils.GetRenderTargetAutoName: a render target's name
// made from its size, depth, format and the given name.
using UnityEngine.Experimental.Rendering;

namespace UnityEngine.Rendering
{
    public static partial class CoreUtils
    {
        public static string GetRenderTargetAutoName(int width, int height, int depth, GraphicsFormat format, string name)
            => $"{name}_{width}x{height}{(depth > 1 ? "x" + depth : "")}_{format}";
    }
}
