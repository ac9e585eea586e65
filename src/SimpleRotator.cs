/*
 * Tweens this object's local rotation to one of two Euler targets. Each call cancels any running
 * tween first, and a call is skipped when the rotation already equals its target exactly. Reset
 * stores the current rotation as the base when the component is added or reset in the editor.
 */
using UnityEngine;

public class SimpleRotator : MonoBehaviour
{
    public Vector3 baseRotation;
    public Vector3 targetRotation;

    public void RotateTo(float time)
    {
        if (transform.localRotation.eulerAngles == targetRotation)
            return;

        // Cancels every LeanTween on this object, so a new turn never fights an unfinished one.
        LeanTween.cancel(gameObject);
        LeanTween.rotateLocal(gameObject, targetRotation, time);
    }

    public void RotateToBase(float time)
    {
        if (transform.localRotation.eulerAngles == baseRotation)
            return;

        LeanTween.cancel(gameObject);
        LeanTween.rotateLocal(gameObject, baseRotation, time);
    }
    
    void Reset() {
        baseRotation = transform.localRotation.eulerAngles;
    }
}
