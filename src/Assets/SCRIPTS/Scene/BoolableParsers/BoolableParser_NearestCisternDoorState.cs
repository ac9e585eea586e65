/*
 * On each evaluation, scans VehiclesRegister.Cisterns for the cistern nearest this object's
 * position, then reports true.
 */
using JalroRen.Vehicles;
using UnityEngine;

namespace JalroRen.BoolableParsers
{
    public class BoolableParser_NearestCisternDoorState : BoolableParser
    {
        public override bool GetValue()
        {
            GetNearestCistern();
            return true;
        }

        private Cistern GetNearestCistern()
        {
            // Starts with element 0 as the best, so the register must hold at least one cistern.
            // Ties keep the earlier index, because only a strictly smaller distance replaces it.
            float lastDistance = Vector3.Distance(transform.position, VehiclesRegister.Cisterns[0].transform.position);
            int closestIndex = 0;

            for (int i = 1; i < VehiclesRegister.Cisterns.Length; i++)
            {
                float currDistance = Vector3.Distance(transform.position, VehiclesRegister.Cisterns[i].transform.position);

                if (currDistance < lastDistance)
                {
                    lastDistance = currDistance;
                    closestIndex = i;
                }
            }

            return VehiclesRegister.Cisterns[closestIndex];
        }
    }
}
