// Stand-in for the Unity engine's Sprite and Texture, as far as Image and RawImage hold them (blank placeholders).
// Partial and empty so that the engine's rendering stand-in can add the members the game calls.
namespace UnityEngine
{
    public partial class Texture : Object { }
    public partial class Sprite : Object { }
}
