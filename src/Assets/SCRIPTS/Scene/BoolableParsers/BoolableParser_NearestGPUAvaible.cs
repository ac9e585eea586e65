/*
 * Reports true when any GPU in VehiclesRegister.GPUs is available and strictly closer than 20
 * units to this object. It stops at the first match and returns false for an empty register.
 */
using JalroRen.Vehicles;
using UnityEngine;

namespace JalroRen.BoolableParsers
{
    public class BoolableParser_NearestGPUAvaible : BoolableParser
    {
        public override bool GetValue() 
        {
            for (int i = 0; i < VehiclesRegister.GPUs.Length; i++)
            {
                if (VehiclesRegister.GPUs[i].IsAvaible)
                {
                    if (Vector3.Distance(VehiclesRegister.GPUs[i].transform.position, transform.position) < 20f)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
