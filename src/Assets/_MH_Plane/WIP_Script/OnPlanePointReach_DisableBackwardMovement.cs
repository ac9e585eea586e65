/*
 * When a plane reaches a point, this turns off its backward movement.
 */
using UnityEngine;

public class OnPlanePointReach_DisableBackwardMovement : MonoBehaviour, IOnPlanePointReach
{
    public void OnPointReach(Plane plane)
    {
        plane.ToggleBackwardMove(false);
    }
}
