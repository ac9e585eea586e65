/*
 * Holds what a camera blend track needs: the target it moves, an optional custom rotator, and
 * ordered path points given either by transform (ID 0) or by a CinemachineTweenTarget ID.
 */
using UnityEngine;

public class CinemachineTween : MonoBehaviour
{
    public Transform target;
    public bool useCustomRotation;
    [HideInInspector]
    public Transform customRotator;
    public TransitionPoint[] transitionPoints = new TransitionPoint[0];

    [System.Serializable]
    public struct TransitionPoint
    {
        public int transitionIDs;
        public Transform transitionTransforms;
    }
}
