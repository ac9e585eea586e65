using System;
using UnityEngine;

namespace JalroRen
{
    /// <summary>The cameras of a vehicle, one for each camera key (F1, F2, ...), for the driver and for the passenger.</summary>
    public class VehicleCameraContainer : MonoBehaviour
    {
        public enum Fn
        {
            f1, f2, f3, f4
        }

        [SerializeField] private VehicleCamera[] driverCameras;
        [SerializeField] private VehicleCamera[] passengerCameras;

        public VehicleCamera GetCamera(Fn fn, bool isPassenger)
        {
            VehicleCamera[] cameras = isPassenger && passengerCameras != null && passengerCameras.Length > 0 ? passengerCameras : driverCameras;
            if (cameras == null || (int)fn >= cameras.Length)
            {
                return null;
            }
            return cameras[(int)fn];
        }

        /// <summary>The camera of the key whose control name is given ("f1", "f2", ...), or null.</summary>
        public VehicleCamera GetCameraIDX(string controlName, bool isPassenger)
        {
            if (!Enum.TryParse(controlName, true, out Fn fn))
            {
                return null;
            }
            return GetCamera(fn, isPassenger);
        }
    }
}
