/*
 * Registers the jet with VehicleManager on Start and unregisters it on destroy; SendEvent handles
 * no event and returns false.
 */
using JalroRen.Vehicles;
using UnityEngine;
public class TLDJet : MonoBehaviour, IVehicle
{
    public bool SendEvent(Enums.Event events, object ob)
    {
        return false;
    }

    void Start()
    {
        VehicleManager.GetInstance().AddVehicle(this);
    }
    public void OnDestroy()
    {
        VehicleManager.GetInstance().RemoveVehicle(this);
    }
}
