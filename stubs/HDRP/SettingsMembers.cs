// Stand-in for HDRP's GlobalIllumination.fullResolution (ray-traced GI at full resolution, held) and
// VolumeProfile.SetDirty (marks the profile changed; the stand-in renders nothing, so nothing is redone).
namespace UnityEngine.Rendering.HighDefinition
{
    public partial class GlobalIllumination
    {
        public bool fullResolution;
    }
}

namespace UnityEngine.Rendering
{
    public static class VolumeProfileDirty
    {
        public static void SetDirty(this VolumeProfile profile) { }
    }
}
