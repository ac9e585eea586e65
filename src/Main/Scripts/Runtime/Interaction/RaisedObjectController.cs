/*
 * Declares a push-force multiplier and curve, a time of peak force, and static time and pickup
 * fields shared by all instances.
 */
using FishNet.Object;
using UnityEngine;
using JalroRen.Interactions;

public class RaisedObjectController : MonoBehaviour {

    [SerializeField] private float forceMultiply = 200;
    [SerializeField] private AnimationCurve pushForce;

    [SerializeField] private float maxForceAtTime = 1;
    private static float time;
    private static float s_maxForceAtTime;
    private static PickupObject pickupObject;
}
