/*
 * Tests whether the assigned stairs car has its supports set or is connected to the plane, chosen
 * by type. There is no inversion field, and an unknown type returns false.
 */
using JalroRen.Vehicles;
using UnityEngine;

namespace JalroRen.Conditions
{
    public class ConditionStairs : Condition
    {
        /// <summary>
        /// The same StairsCar answers both types, queried anew on each call.
        /// </summary>
        [SerializeField]
        private StairsCar vehicle = null;

        [SerializeField]
        private Type type = Type.SupportsSet;

        #region Types
        public enum Type
        {
            SupportsSet, 
            Connected,
        }
        #endregion

        public override bool Check()
        {
            switch (type)
            {
                case Type.SupportsSet:
                    {
                        return vehicle.IsProppedUp();
                    }

                case Type.Connected:
                    {
                        return vehicle.IsConnectedToPlane();
                    }

                default:
                    break;
            }

            return false;
        }
    }
}
