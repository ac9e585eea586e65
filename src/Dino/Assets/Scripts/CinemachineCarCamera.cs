/*
 * Moves the camera against the car's velocity plus a scaled acceleration term, clamped to
 * maxVelocity. It fires an impulse when acceleration passes 1 and more than a second has gone by
 * since the last one.
 */
using UnityEngine;
using Cinemachine;

public class CinemachineCarCamera : CinemachineExtension
{
    [SerializeField]
    private Rigidbody carMainBody;

    [SerializeField]
    [Range(0, 0.1f)]
    private float velocityMultiplier = 0.01f;

    [SerializeField]
    private float maxVelocity = 0.25f;

    [SerializeField]
    private float accelerationInfluence = 1f;

    private CinemachineImpulseSource imp;

    private float t;

    private Vector3 prevVel;

    protected override void OnEnable()
    {
        imp = GetComponent<CinemachineImpulseSource>();
    }

    protected override void PostPipelineStageCallback(CinemachineVirtualCameraBase vcam, CinemachineCore.Stage stage, ref CameraState state, float deltaTime)
    {
        // t is the time since the last impulse, so at t = 0 acceleration is zero.
        var acc = t > 0f ? (carMainBody.velocity - prevVel) / t : Vector3.zero;

        // Example: velocity (10,0,0), no acceleration and multiplier 0.01 give a correction of
        // (-0.1,0,0).
        state.PositionCorrection = -Vector3.ClampMagnitude((carMainBody.velocity + acc * accelerationInfluence * 10f) * velocityMultiplier, maxVelocity);
        prevVel = carMainBody.velocity;

        if (acc.magnitude > 1f && t > 1f)
        {
            imp.GenerateImpulse(-carMainBody.velocity);
            t = 0f;
        }

        t += deltaTime;
    }
}
