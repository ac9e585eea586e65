/*
 * Colors a sprite to mirror one boolean control of a CarDashboardControler. Initialize subscribes
 * to that control's observable value and applies its current value at once, and OnDestroy
 * unsubscribes. A control set to DashboardControl.Null is skipped in both.
 */
using UnityEngine;

public class CarDashboardControl : MonoBehaviour
{
    [SerializeField] private Color diabledColor;
    [SerializeField] private Color enabledColor;
    [SerializeField] private SpriteRenderer image;
    [SerializeField] private DashboardControl dashboardControl;

    private CarDashboardControler controller;

    public void Initialize(CarDashboardControler controller)
    {
        if(dashboardControl == DashboardControl.Null)
        {
            return;
        }

        this.controller = controller;
        // The key must exist in controls, or the dictionary lookup throws.
        controller.controls[dashboardControl].AddObserver(Toggle);
        Toggle(controller.controls[dashboardControl].Value);
    }

    private void Toggle(bool state)
    {
        image.color = state ? enabledColor : diabledColor;
    }

    private void OnDestroy()
    {
        if (dashboardControl == DashboardControl.Null)
        {
            return;
        }

        controller.controls[dashboardControl].RemoveObserver(Toggle);
    }
}
