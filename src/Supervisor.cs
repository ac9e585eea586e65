using JalroRen.Ropes;
using UnityEngine;

/// <summary>
/// The pushback supervisor NPC's headset cable, which he plugs into the plane for the pushback and unplugs after it.
/// </summary>
public class Supervisor : MonoBehaviour
{
    [SerializeField] private RopeBase headsetRope;

    /// <summary>
    /// Plugs the cable into the plane's given point, or unplugs it when it is plugged in already.
    /// </summary>
    public void SetRopePin(Plane plane, Enums.PushbackTargetTransform target)
    {
        if (headsetRope.GetConnected())
        {
            headsetRope.PutBack();
            return;
        }

        headsetRope.AttachRopeToSpacePoint(plane.GetTargetTransform(target));
        headsetRope.SetConnected(true);
    }
}
