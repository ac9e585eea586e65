using System;
using UnityEngine;

namespace JalroRen
{
    /// <summary>How the exposure adapts: Pre holds it fixed (while a pausing panel is open), Post lets it adapt again.</summary>
    public enum ExposureMode
    {
        Pre,
        Post,
        UsePhysicalCamera = Pre,
        FixedOrMayBeFixedLater = Post
    }

    public static class CommonFunctions
    {
        /// <summary>Set by the VolumeController of the loaded scene; does nothing until one is there.</summary>
        public static Action<ExposureMode> exposureFixChange = (mode) => { };

        public static void SetAnimatorState(Animator animator, bool state)
        {
            if (animator != null)
                animator.enabled = state;
        }
    }
}
