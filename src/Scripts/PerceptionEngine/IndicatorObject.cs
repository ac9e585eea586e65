using JalroRen.UI;
using UnityEngine;

public class IndicatorObject : MonoBehaviour
{
    private IInteractable interaction;
    private Indicator indicatorReference;
    private Transform position;
    public bool removeOnInteraction;

    /// <summary>
    /// Spawn an indicator at the given position, optionally tied to an interaction
    /// </summary>
    public void Feed(Transform position, bool removeOnInteraction, IInteractable interaction = null)
    {
        this.position = position;
        this.interaction = interaction;
        this.removeOnInteraction = removeOnInteraction;

        SpawnIndicator();
    }

    private void SpawnIndicator()
    {
        indicatorReference = IndicatorSpawner.Instance.SpawnIndicator(position);
        
        // Remove the canvas element once the 
        // interaction is complete
        if(removeOnInteraction && interaction != null)
        {
            interaction.ListenToInteraction(RemoveIndicator);
        }
    }
    
    private void RemoveIndicator()
    {
        try
        {
            // Mirrors the subscribe condition in SpawnIndicator, so a listener is only removed
            // when one was added.
            if(removeOnInteraction && interaction != null)
            {
                interaction.RemoveInteractionListener(RemoveIndicator);
            }
            indicatorReference.Destroy();
        }
        catch { }
        finally
        {
            // Runs even when unsubscribing or destroying the indicator throws, so this component
            // is always removed; only the component goes, not its GameObject.
            Destroy(this);
        }
    }

    /// <summary>
    /// Only to be used when you just want the UI element to force removed
    /// </summary>
    public void ForceRemoveIndicator()
    {
        RemoveIndicator();
        Destroy(this);
    }
}
