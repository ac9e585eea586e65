/*
 * Turns a Cinemachine orbital camera by a given angle using a two-second ease-out tween of its X
 * axis. Start must run before Rotate, and starting a new rotation resets any tween still running.
 */
using Cinemachine;
using UnityEngine;

[RequireComponent(typeof(CinemachineVirtualCamera))]
public class OrbitCamera : MonoBehaviour
{
    private CinemachineOrbitalTransposer transposer;
    private LTDescr desc;
    private void Start()
    {
        transposer = GetComponent<CinemachineVirtualCamera>().GetCinemachineComponent<CinemachineOrbitalTransposer>();
    }
    public void Rotate(float rotationDist)
    {
        if (desc != null)
        {
            desc.reset();
            desc = null;
        }
        float from = transposer.m_XAxis.Value;

        desc = LeanTween.value(from, from + rotationDist, 2f).setEaseOutExpo().setOnUpdate((val) => {
            // Any nonzero player input on the axis cancels the tween, so manual orbiting takes
            // over mid-turn.
            if (transposer.m_XAxis.m_InputAxisValue == 0f) {
                transposer.m_XAxis.Value = val;
            } else {
                desc.reset();
                desc = null;
            }
        }).setOnComplete(() => {
            desc = null;
        });

    }
}
