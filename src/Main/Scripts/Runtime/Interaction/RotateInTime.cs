/*
 * Tweens local rotation to axis times angle over the set time. It ignores new requests while a
 * tween runs, and Value reports true during that time.
 */
using UnityEngine;

public class RotateInTime : MonoBehaviour, IBoolable
{
    [SerializeField] private Vector3 axis;
    [SerializeField] private float time = 0;
    
    bool rotating = false;

    public bool Value()
    {
        return rotating;
    }

    public void Rotate(float angle)
    {
        if(rotating)
            return;
        rotating = true;
        // For example, axis (0,1,0) and angle 90 give a target local rotation of (0,90,0).
        LeanTween.rotateLocal(gameObject, axis * angle, time).setOnComplete(() =>
        {
            rotating = false;
        });
    }
}
