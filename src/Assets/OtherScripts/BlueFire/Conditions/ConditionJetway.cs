/*
 * Checks a jetway controller for being in range to connect or fully connected to the plane,
 * optionally inverted. Both states are read through their Value members on each call, so Check
 * reflects the controller's current state.
 */
using JalroRen.Vehicles;
using UnityEngine;

namespace JalroRen.Conditions
{
    public class ConditionJetway : Condition
    {
        [SerializeField]
        private JetWayController vehicle = null;

        [SerializeField]
        private Type type = Type.InRangeToConnect;

        [SerializeField]
        private bool invert = false;

        #region Types
        public enum Type
        {
            InRangeToConnect,
            Connected,
        }
        #endregion

        public override bool Check()
        {
            bool result = false;

            switch (type)
            {
                case Type.InRangeToConnect:
                    {
                        result = vehicle.InRangeToConnect.Value;
                        break;
                    }

                case Type.Connected:
                    {
                        result = vehicle.FullConnectedToPlane.Value;
                        break;
                    }

                default:
                    return false;
            }

            // Inversion applies only after a listed type is read; the default branch has already
            // returned false.
            if (invert)
            {
                return !result;
            }

            return result;
        }
    }
}
