/*
 * When a plane reaches a point, this sets its Flasks animator flag to false.
 */
using UnityEngine;

public class OnPlanePointReach_DisableFlasks : MonoBehaviour, IOnPlanePointReach
{
    public void OnPointReach(Plane plane)
    {
        plane.Animator.SetBool("Flasks", false);
    }
}
