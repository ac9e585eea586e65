// Stand-in for the Unity engine's Profiling, Assertions, SocialPlatforms and Video namespaces: the game's files
// import them; no member of theirs is called, so each holds only the type the namespace is known by.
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
