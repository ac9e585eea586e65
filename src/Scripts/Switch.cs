/*
 * Holds a two-state flag: Toggle fires on or off according to the current state and then flips it,
 * so listeners calling Value during the event still see the old state.
 */
using UnityEngine;
using UnityEngine.Events;

public class Switch : MonoBehaviour , IBoolable
{
    [SerializeField] private bool state;
    [SerializeField] private UnityEvent on;
    [SerializeField] private UnityEvent off;

    #nullable enable

    public void Toggle()
    {
        if (state)
        {
            off.Invoke();
            state = false;
            return;
        }
        on.Invoke();
        state = true;
    }

    public bool Value()
    {
        return state;
    }

    #nullable disable
}

#nullable enable
public interface IBoolable
{
    public bool Value();
}
#nullable disable
