/*
 * Tests a luggage loader's conveyor belt: whether it is enabled, or whether it moves outward.
 * There is no inversion field, so opposite states need a separate condition.
 */
using UnityEngine;

namespace JalroRen.Conditions
{
    public class ConditionLuggageLoader : Condition
    {
        [SerializeField]
        private LuggageLoader vehicle = null;

        [SerializeField]
        private Type type = Type.BeltActive;

        #region Types
        public enum Type
        {
            BeltActive,
            BeltDirectionOut,
        }
        #endregion

        public override bool Check()
        {
            switch (type)
            {
                case Type.BeltActive:
                    {
                        return vehicle.GetConveyorBeltEnabled();
                    }

                case Type.BeltDirectionOut:
                    {
                        // Outward only when the direction is strictly positive; zero and negative
                        // values both give false.
                        return vehicle.GetDirection() > 0;
                    }

                default:
                    break;
            }

            return false;
        }
    }
}
