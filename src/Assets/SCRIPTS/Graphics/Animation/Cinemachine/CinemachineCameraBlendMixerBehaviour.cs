/*
 * Moves a target along a chain of path points while blend clips play on the track. Each frame it
 * turns each clip's local time into a 0–1 fraction, shapes it with the clip's curve, and lerps
 * between point currentTransition and the next. Position is summed by input weight. Rotation comes
 * from the last input with weight above zero and may be pulled toward a custom rotator. With more
 * than two points, the field t adds up frame time and moves to the next segment when it passes the
 * clip's perTransitionTime entry.
 */
using JalroRen.Player;
using UnityEngine;
using UnityEngine.Playables;

public class CinemachineCameraBlendMixerBehaviour : PlayableBehaviour
{
    /// <summary>
    /// Set by the track when the mixer is built; while it is null, the graph callbacks and
    /// ProcessFrame return early.
    /// </summary>
    public Transform transform { get; set; }
    public Transform[] transitionPoints { get; set; }
    public Transform customRotator { get; set; }
    /// <summary>
    /// Seconds of play added up for paths with more than two points; a different value from the
    /// local t inside ProcessFrame.
    /// </summary>
    private float t = 0.0f;
    private int currentTransition = 0;

    public override void OnGraphStart(Playable playable)
    {
        if (transform == null)
        {
            return;
        }
        // The path restarts from its first segment each time the graph starts.
        t = 0;
        currentTransition = 0;
    }

    public override void OnGraphStop(Playable playable)
    {
        // The player flag is cleared before the null check, so it is reset even for a track with
        // no target.
        PlayerManager.GetInstance().ToggleDuringPlayerAnimation(false);
        if (transform == null)
        {
            return;
        }
    }

    public override void OnBehaviourPlay(Playable playable, FrameData info)
    {
        base.OnBehaviourPlay(playable, info);
        PlayerManager.GetInstance().ToggleDuringPlayerAnimation(true);
    }

    public override void ProcessFrame(Playable playable, FrameData info, object playerData)
    {
        if (transform == null)
        {
            return;
        }

        int inputCount = playable.GetInputCount();
        float totalWeight = 0f;

        var position = Vector3.zero;
        var rotation = Quaternion.identity;

        for (int clipIndex = 0; clipIndex < inputCount; ++clipIndex)
        {
            ScriptPlayable<CinemachineCameraBlendBehaviour> playableInput =
            (ScriptPlayable<CinemachineCameraBlendBehaviour>)playable.GetInput(clipIndex);
            CinemachineCameraBlendBehaviour input = playableInput.GetBehaviour();

            float inputWeight = playable.GetInputWeight(clipIndex);

            var duration = playableInput.GetDuration();
            var t = 1.0f / (float)duration;
            // Example: a clip of duration 4 at local time 1 gives time 0.25, which the default
            // linear curve returns unchanged.
            var time = (float)(playableInput.GetTime() * t);
            var normalTime = input.animationCurve.Evaluate(time);
            var accurateTime = input.animationCurve.Evaluate(time);
            var multiplier = input.customRotationInfluence.Evaluate(time);

            totalWeight += inputWeight;
            // The sum is not divided by totalWeight; a single clip at weight 1 gives the plain
            // lerp.
            position += Vector3.Lerp(transitionPoints[currentTransition].position, transitionPoints[currentTransition + 1].position, normalTime) * (inputWeight);
            // Rotation is not weighted; each input with weight above zero replaces the one before.
            if (inputWeight > 0f)
                rotation = Quaternion.Lerp(transitionPoints[currentTransition].rotation, transitionPoints[currentTransition + 1].rotation, accurateTime);

            if (customRotator != null && inputWeight > 0f)
            {
                // A multiplier of 0 keeps the path rotation and 1 takes the rotator's; the default
                // influence curve is 0 at both ends.
                rotation = Quaternion.Lerp(rotation, customRotator.rotation, multiplier);
            }

            if (transitionPoints.Length > 2 && inputWeight > 0f)
            {
                // perTransitionTime needs an entry for each segment reached. Example: with points
                // A, B, C and times [2, …], segment A–B runs until t reaches 2 seconds, then B–C.
                if (this.t >= input.perTransitionTime[currentTransition])
                {
                    currentTransition += 1;
                }
                // The clamp keeps currentTransition + 1 a valid index; with 3 points it stays at 0
                // or 1.
                currentTransition = Mathf.Clamp(currentTransition, 0, transitionPoints.Length - 2);
            }

            // The player flag is cleared once the clip is in its last 1 percent.
            if (time >= 0.99f)
            {
                PlayerManager.GetInstance().ToggleDuringPlayerAnimation(false);
            }
        }

        if (transitionPoints.Length > 2)
        {
            // Advanced once per frame, after the input loop, so the segment check above uses the
            // total from earlier frames.
            this.t += info.deltaTime;
        }

        // Written after all inputs are mixed, so the target gets one pose per frame.
        transform.position = position;
        transform.rotation = rotation;
    }
}
