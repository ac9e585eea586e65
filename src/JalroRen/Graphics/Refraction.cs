using System;
using UnityEngine.Rendering;

namespace JalroRen.Graphics
{
    /// <summary>
    /// Rain post-process volume setting: how strongly the screen is refracted by rain drops.
    /// </summary>
    [Serializable, VolumeComponentMenu("Post-processing/Global/Refraction")]
    public sealed class Refraction : VolumeComponent
    {
        /// <summary>
        /// Defaults to 5; the volume parameter clamps its value to the range 0 to 25.
        /// </summary>
        public ClampedIntParameter amount = new ClampedIntParameter(5, 0, 25);
    }
}
