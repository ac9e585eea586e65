/*
 * Tells whether the view is the player's own camera or a vehicle's interior or exterior camera,
 * using PlayerManager's current vehicle controller.
 */
using JalroRen.Player;
using UnityEngine;

namespace JalroRen.Conditions
{
    public class Condition_CameraType : Condition
    {
        [SerializeField]
        private CameraType cameraType = CameraType.Player;

        #region Types
        public enum CameraType
        {
            Player,
            VehicleInterior,
            VehicleExterior
        }
        #endregion

        public override bool Check()
        {
            // Every type, Player included, returns false when PlayerManager has no vehicle
            // controller, so the Player type also needs one present.
            if (PlayerManager.GetInstance().GetVehicleController() == null)
            {
                return false;
            }

            switch (cameraType)
            {
                case CameraType.Player:
                    {
                        // Player counts as active whenever the player is not inside a vehicle,
                        // regardless of that vehicle's camera flag.
                        return !PlayerManager.GetInstance().IsInVehicle();
                    }
                case CameraType.VehicleInterior:
                    {
                        return PlayerManager.GetInstance().GetVehicleController().IsCameraInVehicle;
                    }
                case CameraType.VehicleExterior:
                    {
                        return !PlayerManager.GetInstance().GetVehicleController().IsCameraInVehicle;
                    }
                default:
                    return false;
            }
        }
    }
}
