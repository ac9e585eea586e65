namespace JalroRen.Vehicles
{
    public partial class VehicleController
    {
        /// <summary>Whether vehicles are driven over the network; LocalNetworkManager sets it when multiplayer is switched.</summary>
        public static bool IsMultiplayerEnabled { get; private set; }

        /// <summary>
        /// Without multiplayer every vehicle is simulated here: a vehicle left "remote" by an earlier session
        /// (its owner was another player) becomes local again.
        /// </summary>
        public static void SetIsMultiplayerEnabled(bool value)
        {
            IsMultiplayerEnabled = value;
            if (value)
                return;

            foreach (VehicleController vehicle in FindObjectsOfType<VehicleController>())
            {
                NWH.VehiclePhysics2.VehicleController physics = vehicle.GetComponent<NWH.VehiclePhysics2.VehicleController>();
                if (physics != null)
                    physics.SetMultiplayerInstanceType(NWH.Vehicle.MultiplayerInstanceType.Local, true);
            }
        }
    }
}
