/*
 * True when the assigned stairs car reports being in range to connect.
 */
using JalroRen.Vehicles;
using UnityEngine;

namespace JalroRen.Conditions
{
    public class Condition_StairsInRange : Condition
    {
        [SerializeField]
        private StairsCar stairsCar;

        public override bool Check()
        {
            return stairsCar.IsInRangeToConnect();
        }
    }
}
