/*
 * Lets animation events open or close the doors of the Plane found in a parent object. The Plane
 * is resolved in Start, so events must arrive after that.
 */
using UnityEngine;

public class AnimationEventsPass : MonoBehaviour
{
    private Plane plane;

    void Start()
    {
        plane = GetComponentInParent<Plane>();
    }

    public void SetDoorOpen()
    {
        plane.DoorsOpen.Value = true;
    }

    public void SetDoorClose()
    {
        plane.DoorsOpen.Value = false;
    }
}
