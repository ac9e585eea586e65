/*
 * Keeps a list of registered vehicles and passes events on to them. SendEvent gives the event to
 * every vehicle and returns true when at least one accepts it. The first instance is kept as the
 * singleton.
 */
using JalroRen.Vehicles;
using System.Collections.Generic;
using UnityEngine;

public class VehicleManager : MonoBehaviour
{
    private List<IVehicle> vehicles;

    private static VehicleManager instance;

    public static VehicleManager GetInstance()
    {
        return instance;
    }

    /// <summary>
    /// Returns the live list, so any change a caller makes alters the registry.
    /// </summary>
    public List<IVehicle> GetVehicles()
    {
        return vehicles;
    }

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            Destroy(gameObject);
        }

        vehicles = new List<IVehicle>();
    }

    public void AddVehicle(IVehicle vehicle)
    {
        vehicles.Add(vehicle);
    }

    public void RemoveVehicle(IVehicle vehicle)
    {
        vehicles.Remove(vehicle);
    }

    public bool SendEvent(Enums.Event events, object ob)
    {
        bool wasValid = false;
        foreach (IVehicle vehicle in vehicles)
        {
            // The loop keeps going after a vehicle accepts, so every vehicle receives the event.
            if (vehicle.SendEvent(events, ob))
            {
                wasValid = true;
            }
        }
        return wasValid;
    }
}
