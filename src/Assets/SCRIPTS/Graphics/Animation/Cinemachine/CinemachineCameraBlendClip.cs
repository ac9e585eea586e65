/*
 * Timeline clip asset that creates a script playable from its serialized tween settings; the
 * track's mixer reads the curves and per-transition times from each clip's behaviour.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

[Serializable]
public class CinemachineCameraBlendClip : PlayableAsset
{
    public CinemachineCameraBlendBehaviour tween = new CinemachineCameraBlendBehaviour();

    public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
    {
        // The serialized tween is the template for the behaviour of the new playable.
        ScriptPlayable<CinemachineCameraBlendBehaviour> playable = ScriptPlayable<CinemachineCameraBlendBehaviour>.Create(graph, tween);
        CinemachineCameraBlendBehaviour behaviour = playable.GetBehaviour();

        return playable;
    }
}
