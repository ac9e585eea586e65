/*
 * Reports whether the vehicle on this object counts as stopped: speed below 1 unit per second with
 * vertical input within 0.01, or frozen by its VehicleController. Reset fills in default popup
 * text and the rigidbody.
 */
using NWH.NPhysics;
using NWH.VehiclePhysics2;
using UnityEngine;

namespace JalroRen.Conditions
{
    public class Condition_VehicleStay : Condition
    {
        [SerializeField]
        private NRigidbody vehicle;

        public override bool Check()
        {
            var VHC = vehicle.gameObject.GetComponent<VehicleController>();
            return (vehicle.velocity.magnitude < 1f && Mathf.Abs(VHC.input.Vertical) <= 0.01f ) || VHC.IsFrozen();
        }
        private void Reset()
        {
            OnFalsePopupText = "VEHICLE_MUST_STAY_TO_LEAVE";
            vehicle = GetComponent<NRigidbody>();
        }
    }
}
