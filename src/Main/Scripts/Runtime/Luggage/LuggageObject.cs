/*
 * Reports through IBoolable whether this luggage sits on the luggage room cart.
 */
using UnityEngine;

public class LuggageObject : MonoBehaviour, IBoolable
{
    public bool IsOnLuggageRoomCart;
    public bool IsOnLuggageRoomCartSavedState;
    
    public bool Value()
    {
        return IsOnLuggageRoomCart;
    }
}
