/*
 * Exposes a settable running flag to IBoolable consumers through Value.
 */
using UnityEngine;

public class CisternPomp : MonoBehaviour, IBoolable
{
    public bool IsRunning { get; set; }

    public bool Value()
    {
        return IsRunning;
    }
}
