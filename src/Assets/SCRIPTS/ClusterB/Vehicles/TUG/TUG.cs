/*
 * Registers the networked TUG with the VehicleManager in Start and removes it in OnDestroy;
 * SendEvent handles no event and returns false.
 */
using FishNet.Object;
using UnityEngine;

public class TUG : NetworkBehaviour, JalroRen.Vehicles.IVehicle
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
