/*
 * True when every barrier of the stairs car is in the chosen position state; Array.TrueForAll
 * makes an empty barrier array count as true.
 */
using JalroRen.Vehicles;
using UnityEngine;

namespace JalroRen.Conditions
{
    public class Condition_BarrierState : Condition
    {
        [SerializeField]
        private StairsCar stairsCar;

        [SerializeField]
        private Enums.PositionState positionState;

        public override bool Check()
        {
            return System.Array.TrueForAll(stairsCar.GetBarriers(), barrier => barrier.barrierPositionState == positionState);            
        }
    }
}
