/*
 * A Toggle that shows onGraphics when on and offGraphics when off, and re-applies this on enable,
 * on every pointer click and on each ToggleValue or SetValue call.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SpriteSwapToggle : Toggle
{
    public GameObject onGraphics;
    public GameObject offGraphics;

    protected override void OnEnable()
    {
        base.OnEnable();
        ResolveGraphics();
    }

    public override void OnPointerClick(PointerEventData eventData)
    {
        base.OnPointerClick(eventData);
        ResolveGraphics();
    }

    public void ToggleValue()
    {
        isOn = !isOn;
        ResolveGraphics();
    }

    public void SetValue(bool value)
    {
        isOn = value;
        ResolveGraphics();
    }

    public void ResolveGraphics()
    {
        // If onGraphics is unassigned, the call throws before offGraphics is updated; either
        // failure is caught and only logged.
        try
        {
            onGraphics.SetActive(isOn);
            offGraphics.SetActive(!isOn);
        }
        catch
        {
            Debug.LogWarning("Object of type: " + typeof(GameObject) + " doesn't exist.", this.gameObject);
        }
    }


}
