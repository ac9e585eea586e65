/*
 * Stores whether grounding is connected in an observable value, readable as a plain bool through
 * IBoolable and set through SetGrounding.
 */
using UnityEngine;

public class Grounding : MonoBehaviour, IBoolable
{
    public ObservableValue<bool> IsGroundingConnected { get; private set; } = new ObservableValue<bool>(false);

    public bool Value()
    {
        return IsGroundingConnected.Value;
    }

    public void SetGrounding(bool value)
    {
        IsGroundingConnected.Value = value;
    }
}
