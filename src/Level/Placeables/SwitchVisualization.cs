/*
 * Rotates a switch to one of three serialized local rotations (on, off or center), each tweened by
 * LeanTween over the same duration.
 */
using UnityEngine;

public class SwitchVisualization : MonoBehaviour
{
    [SerializeField] Vector3 onRotation, offRotation, centerRotation;
    [SerializeField] float duration;
    
    public void TurnOn()
    {
        LeanTween.rotateLocal(gameObject, onRotation, duration);
    }

    public void TurnOff()
    {
        LeanTween.rotateLocal(gameObject, offRotation, duration);
    }

    public void TurnCenterPosition()
    {
        LeanTween.rotateLocal(gameObject, centerRotation, duration);
    }
}
