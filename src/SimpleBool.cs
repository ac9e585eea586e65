/*
 * Exposes an inspector-set bool through IBoolable; Bollard writes _Value directly when locking.
 */
using UnityEngine;

public class SimpleBool : MonoBehaviour, IBoolable
{
    public bool _Value = false;

    public bool Value()
    {
        return _Value;
    }
}
