/*
 * Writes a boolean into one control's observable value, which the matching CarDashboardControl
 * instances watch.
 */
using UnityEngine;

public class CarDashboardSetter : MonoBehaviour
{
    [SerializeField] private DashboardControl dashboardControl;
    [SerializeField] private CarDashboardControler dashboardControler;

    public void Use(bool value)
    {
        dashboardControler.controls[dashboardControl].Value = value;
    }
}
