/*
 * Reports whether the player is in a vehicle. With a vehicle assigned, it checks whether the
 * player's current vehicle controller equals that vehicle. Without one, it asks PlayerManager
 * whether the player is in any vehicle. invert flips the result, but an exception returns false
 * regardless of invert.
 */
using JalroRen.Player;
using JalroRen.Vehicles;
using UnityEngine;
using Object = UnityEngine.Object;

namespace JalroRen.Conditions
{
    public class Condition_PlayerIsInVehicle : Condition
    {
        [SerializeField] private VehicleController vehicle;
        [SerializeField] private bool invert;

        public override bool Check()
        {
            try
            {
                bool check = false;
                if (vehicle != null)
                {
                    // A player with no vehicle controller counts as not in the assigned vehicle,
                    // and Equals is never called on null.
                    if (PlayerManager.GetInstance().GetVehicleController() == null)
                    {
                        check = false;
                    }
                    else
                    {
                        check = PlayerManager.GetInstance().GetVehicleController().Equals(vehicle);
                    }
                }
                else
                    check = PlayerManager.GetInstance().IsInVehicle();
                
                if (invert)
                    check = !check;

                return check;
            }
            catch { return false; }
        }
    }
}
