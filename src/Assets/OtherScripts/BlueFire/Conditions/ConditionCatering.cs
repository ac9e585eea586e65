/*
 * Tests one chosen state of a catering car, optionally negated: connected to the plane, supports
 * set, or in range to connect. The inspector fields pick the vehicle, the state and the inversion,
 * and Check reads the vehicle's state fresh on every call.
 */
using JalroRen.Vehicles;
using UnityEngine;

namespace JalroRen.Conditions
{
    public class ConditionCatering : Condition
    {
        [SerializeField]
        private CateringCar vehicle = null;

        [SerializeField]
        private Type type = Type.Connected;

        /// <summary>
        /// When set, flips the result of any listed type; an enum value outside them still yields
        /// false, because the default branch returns before inversion.
        /// </summary>
        [SerializeField]
        private bool invert = false;

        #region Types
        public enum Type
        {
            Connected,
            SupportsSet,
            InRangeToConnect,
        }
        #endregion

        public override bool Check()
        {
            bool result = false;

            switch (type)
            {
                case Type.Connected:
                    {
                        result = vehicle.IsConnectedToPlane();
                        break;
                    }

                case Type.SupportsSet:
                    {
                        result = vehicle.IsProppedUp();
                        break;
                    }

                case Type.InRangeToConnect:
                    {
                        result = vehicle.IsInRangeToConnect();
                        break;
                    }

                default:
                    return false;
            }

            if (invert)
            {
                return !result;
            }

            return result;
        }
    }
}
