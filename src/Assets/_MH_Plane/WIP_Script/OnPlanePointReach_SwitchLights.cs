/*
 * When a plane reaches a point, this runs the configured light action on the plane's lighting
 * controller.
 */
using UnityEngine;

public class OnPlanePointReach_SwitchLights : MonoBehaviour, IOnPlanePointReach
{
    public PlaneLightingController.LightAction lightAction;
    
    public void OnPointReach(Plane plane)
    {
        plane.LightingController.ExecuteLightAction(lightAction);
    }
}
