// Stand-in for the Unity engine's Profiling, Assertions, SocialPlatforms, Video and Rendering.UI namespaces: the
// game's files import them; no member of theirs is called, so each holds only the type the namespace is known by.
// Also UnityEngine.NVIDIA: there is no NVIDIA device here.
namespace UnityEngine.Profiling
{
    public static partial class Profiler { }
}

namespace UnityEngine.Assertions
{
    public static partial class Assert { }
}

namespace UnityEngine.SocialPlatforms
{
    public partial interface ISocialPlatform { }
}

namespace UnityEngine.Video
{
    public partial class VideoPlayer : Behaviour { }
}

namespace UnityEngine.Rendering.UI
{
    public partial class DebugUIHandlerCanvas : MonoBehaviour { }
}

namespace UnityEngine.NVIDIA
{
    public enum GraphicsDeviceFeature { DLSS = 0 }

    public partial class GraphicsDevice
    {
        /// <summary>No NVIDIA device is present.</summary>
        public static GraphicsDevice device => null;
        public bool IsFeatureAvailable(GraphicsDeviceFeature featureID) => false;
    }
}
