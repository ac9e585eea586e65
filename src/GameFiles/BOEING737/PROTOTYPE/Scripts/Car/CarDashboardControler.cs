/*
 * Holds one observable boolean per dashboard control, keyed by DashboardControl. Lights, Doors and
 * Supports are created as false in the constructor, so any other key, Null included, is absent.
 */
using System.Collections.Generic;
using UnityEngine;

public class CarDashboardControler : MonoBehaviour
{
    public Dictionary<DashboardControl, ObservableValue<bool>> controls;

    public CarDashboardControler()
    {
        controls = new Dictionary<DashboardControl, ObservableValue<bool>>
        {
            { DashboardControl.Lights, new ObservableValue<bool>(false) },
            { DashboardControl.Doors, new ObservableValue<bool>(false) },
            { DashboardControl.Supports, new ObservableValue<bool>(false) }
        };
    }
}
