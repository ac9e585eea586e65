/*
 * Timeline track bound to a CinemachineTween that builds the blend mixer. When the mixer is
 * created, it turns the binding's path points into transforms in order. It then passes them, the
 * target and, if enabled, the custom rotator to the mixer. A point with ID 0 uses its own
 * transform; any other ID is looked up among all CinemachineTweenTarget objects in the scene.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

[TrackColor(0.2f, 0.1f, 0.37f)]
[TrackClipType(typeof(CinemachineCameraBlendClip))]
[TrackBindingType(typeof(CinemachineTween))]
public class CinemachineCameraBlendTrack : TrackAsset
{
    List<Transform> transitionPoints = new();

    public override Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount)
    {
        var director = go.GetComponent<PlayableDirector>();
        // go must carry the PlayableDirector, and this track must be bound to a CinemachineTween
        // before the loop below runs.
        CinemachineTween trackBinding = director.GetGenericBinding(this) as CinemachineTween;

        ScriptPlayable<CinemachineCameraBlendMixerBehaviour> mixer =
        ScriptPlayable<CinemachineCameraBlendMixerBehaviour>.Create(graph, inputCount);

        // The scene is searched each time a mixer is created, so only targets present at that
        // moment can match.
        CinemachineTweenTarget[] tweenTargets = FindObjectsOfType(typeof(CinemachineTweenTarget)) as CinemachineTweenTarget[];

        // The list is a field reused across builds; clearing it keeps points from earlier builds
        // from piling up, and ToArray gives the mixer its own array.
        transitionPoints.Clear();

        for (int i = 0; i < trackBinding.transitionPoints.Length; i++)
        {
            if (trackBinding.transitionPoints[i].transitionIDs == 0)
            {
                transitionPoints.Add(trackBinding.transitionPoints[i].transitionTransforms);
            }
            else
            {
                // Every target with a matching ID is added, so a duplicate ID adds several points
                // and an unmatched ID adds none, which moves the later points to other indices.
                for (int j = 0; j < tweenTargets.Length; j++)
                {
                    if (tweenTargets[j].ID == trackBinding.transitionPoints[i].transitionIDs)
                    {
                        transitionPoints.Add(tweenTargets[j].transform);
                    }
                }
            }
        }

        CinemachineCameraBlendMixerBehaviour blend = mixer.GetBehaviour();
        blend.transitionPoints = transitionPoints.ToArray();
        blend.transform = trackBinding.target;

        // Without useCustomRotation, the mixer's customRotator stays null and no rotation is
        // pulled toward it.
        if (trackBinding.useCustomRotation)
        {
            blend.customRotator = trackBinding.customRotator;
        }

        return mixer;
    }
}
