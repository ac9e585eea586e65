/*
 * A cable end that freezes itself whenever it is enabled.
 */
using UnityEngine;

public class CableStaticSection : CableSection
{
    private void OnEnable()
    {
        ToggleFreeze(true);
    }
}
