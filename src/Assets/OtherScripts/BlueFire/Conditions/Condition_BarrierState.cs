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
            return stairsCar.GetBarriers().TrueForAll(barrier => barrier.barrierPositionState == positionState);            
        }
    }
}
