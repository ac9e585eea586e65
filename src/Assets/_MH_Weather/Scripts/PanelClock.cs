/*
 * Rotates this object about local Z to an angle taken from valueCurve for a given value, keeping X
 * and Y, and stores that value.
 */
using UnityEngine;

public class PanelClock : MonoBehaviour
{
    [SerializeField] private AnimationCurve valueCurve;
    [SerializeField] private Transform pointer;
    
    public float Value { get; set; }


    public void UpdatePointer(float value)
    {
        // Values below 0.1, negatives included, snap to zero before the curve is evaluated and the
        // value is stored.
        if (value < 0.1f)
        {
            value = 0;
        }
        
        transform.localEulerAngles = new Vector3(
            transform.localEulerAngles.x, 
            transform.localEulerAngles.y, 
            valueCurve.Evaluate(value)
        );
        
        Value = value;
    }
}
