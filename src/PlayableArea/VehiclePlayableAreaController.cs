/*
 * Tracks whether a vehicle has left its playable area, using trigger contacts with tagged barrier
 * colliders, and can put it back at its last saved pose. Crossing the inside barrier while still
 * inside saves the physics body's pose and the attachment transforms. Crossing the outside barrier
 * raises AreaChanged with OnTimeOut as a callback for the listener to run, and coming back in
 * raises AreaChanged with no callback. Value exposes the out-of-area flag through IBoolable.
 */
using System;
using System.Collections;
using JalroRen.Vehicles;
using NWH.VehiclePhysics2;
using VehicleController = JalroRen.Vehicles.VehicleController;
using UnityEngine;

public class VehiclePlayableAreaController : MonoBehaviour, IBoolable
{
    [SerializeField] JalroRen.Vehicles.VehicleController vehicleController;
    [SerializeField] NWH.VehiclePhysics2.VehicleController vehicleControllerPhysics;
   
    public event Action<bool, Action> AreaChanged;
    
    private JalroRen.Vehicles.VehicleController.SavedTransform savedTransform;
    
    private bool isOutOfPlayableArea;
    
    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("BarrierOutside"))
        {
            if(!isOutOfPlayableArea)
            {
                isOutOfPlayableArea = true;
                // The flag check makes each exit raise the event once, even if several outside
                // colliders are touched.
                AreaChanged.Invoke(true, OnTimeOut);
            }
        }
        else if(other.CompareTag("BarrierInside"))
        {
            if(isOutOfPlayableArea)
            {
                isOutOfPlayableArea = false;
            
                AreaChanged.Invoke(false, null);
            }
            else
            {
                savedTransform = new JalroRen.Vehicles.VehicleController.SavedTransform()
                {
                    pos = vehicleControllerPhysics.transform.position, 
                    rotation = vehicleControllerPhysics.transform.rotation
                };
                
                vehicleController.SaveVehicleAttachmentsTransform();
            }
        }
    }
    
    private void OnTimeOut()
    {
        isOutOfPlayableArea = false;
        vehicleControllerPhysics.ResetVelocity();
        // Keeping the body kinematic for half a second stops physics from moving it while it is
        // placed back at the saved pose.
        vehicleControllerPhysics.vehicleRigidbody.isKinematic = true;
        StartCoroutine(EnableRigidbodyAfterDelay(vehicleControllerPhysics));
        vehicleControllerPhysics.transform.position = savedTransform.pos;
        vehicleControllerPhysics.transform.rotation = savedTransform.rotation;
        
        vehicleController.TeleportVehicleAttachmentsServerRpc();
    }
    
    public bool Value() => isOutOfPlayableArea;

    private static IEnumerator EnableRigidbodyAfterDelay(NWH.VehiclePhysics2.VehicleController vehicleControllerPhysics)
    {
        yield return new WaitForSeconds(0.5f);
        vehicleControllerPhysics.vehicleRigidbody.isKinematic = false;
    }
}
