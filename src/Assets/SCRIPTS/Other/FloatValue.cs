/*
 * Component holding a float that starts at 1 and changes only through SetValue.
 */
using UnityEngine;

public class FloatValue : MonoBehaviour
{
    public float Value { get; private set; } = 1;

    public void SetValue(float v)
    {
        Value = v;
    }
}
