/*
 * Drives a lamp's emission through a MaterialPropertyBlock on material slot 0, so the shared
 * material asset is not modified. Toggle sets _EmissiveIntensity to the serialized intensity or to
 * zero. StartFlashing runs a coroutine that waits an initial delay, then alternates off and on
 * every timeSteps seconds until StopFlashing is called. Awake must run first, because it creates
 * the block that the other methods use.
 */
using System.Collections;

using UnityEngine;

public class Lamp : MonoBehaviour, ILamp
{
    [SerializeField] private MeshRenderer lamp;

    private MaterialPropertyBlock lampPB;

    [SerializeField] private float intense;

    void Awake()
    {
        lampPB = new MaterialPropertyBlock();
        lamp.GetPropertyBlock(lampPB, 0);
    }

    public void Toggle(bool state)
    {
        lampPB.SetFloat("_EmissiveIntensity", state ? intense : 0);
        lamp.SetPropertyBlock(lampPB, 0);
    }

    public void StartFlashing(float timeSteps, float delay)
    {
        // Stopping first prevents two flashing loops from running at once.
        StopFlashing();
        StartCoroutine(FlashLamp());

        IEnumerator FlashLamp()
        {
            yield return new WaitForSeconds(delay);
            while (true)
            {
                Toggle(false);
                yield return new WaitForSeconds(timeSteps);

                Toggle(true);
                yield return new WaitForSeconds(timeSteps);
            }
        }
    }

    public void StopFlashing()
    {
        StopAllCoroutines();
        Toggle(false);
    }

    [ContextMenu("ToggleOn")]
    public void ToggleOn()
    {
        lampPB.SetFloat("_EmissiveIntensity", intense);
        lamp.SetPropertyBlock(lampPB, 0);
    }

    [ContextMenu("ToggleOff")]
    public void ToggleOff()
    {
        lampPB.SetFloat("_EmissiveIntensity", 0);
        lamp.SetPropertyBlock(lampPB, 0);
    }

}
