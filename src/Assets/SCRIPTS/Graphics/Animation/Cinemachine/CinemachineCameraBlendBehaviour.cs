using System;
using UnityEngine;
using UnityEngine.Playables;

/// <summary>
/// Per-clip settings read by CinemachineCameraBlendMixerBehaviour. The curves are evaluated at the
/// clip's normalized time from 0 to 1.
/// </summary>
[Serializable]
public class CinemachineCameraBlendBehaviour : PlayableBehaviour
{
    /// <summary>
    /// Curve for transition
    /// </summary>
    public AnimationCurve animationCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
    /// <summary>
    /// The default is 0 at both ends, so customRotator has no effect until the curve is edited.
    /// perTransitionTime needs one entry per leg, which is transitionPoints.Length - 1.
    /// </summary>
    public AnimationCurve customRotationInfluence = AnimationCurve.EaseInOut(0, 0, 1, 0);

    /// <summary>
    /// Transition time between transitions if there's more than two
    /// </summary>
    [Tooltip("Define the end of the transition time. Same as transition duration since the end of previous transition. (Only to fill when there's more than two path points for tween receiver.)")]
    public float[] perTransitionTime;
}
