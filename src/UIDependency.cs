/*
 * Holds settable static callbacks for showing or hiding three popups; each starts null until
 * assigned.
 */
using System;
using UnityEngine;

public class UIDependency : MonoBehaviour
{
    public static Action<bool> ToggleInPilotNonVisibleAreaPopup { get; set; }
    public static Action<bool> ToggleTooFarFromPlanePopup { get; set; }
    public static Action<bool> ToggleTooCloseToPlanePopup { get; set; }
}
