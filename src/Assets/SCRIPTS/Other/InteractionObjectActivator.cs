/*
 * Switches on inspector-assigned GameObjects and Colliders when an open or a close interaction
 * happens, with a separate pair of lists for each case. Both methods only enable things and never
 * disable them, so the objects stay active until other code turns them off. Calling a method again
 * has no further effect on the objects already enabled.
 */
using UnityEngine;

public class InteractionObjectActivator : MonoBehaviour
{
    [SerializeField] private GameObject[] toActivateAfterOpenInteraction;
    [SerializeField] private GameObject[] toActivateAfterCloseInteraction;
    [SerializeField] private Collider[] toActivateCollidersAfterOpenInteraction;
    [SerializeField] private Collider[] toActivateCollidersAfterCloseInteraction;

    public void ActivateAfterOpenInteraction()
    {
        foreach(var go in toActivateAfterOpenInteraction)
        {
            go.SetActive(true);
        }    
        foreach(var collider in toActivateCollidersAfterOpenInteraction)
        {
            collider.enabled = true;
        }
    }

    public void ActivateAfterCloseInteraction()
    {
        foreach (var go in toActivateAfterCloseInteraction)
        {
            go.SetActive(true);
        }
        foreach (var collider in toActivateCollidersAfterCloseInteraction)
        {
            collider.enabled = true;
        }
    }
}
