/*
 * Tests a towbar for a pushback pump at its maximum level or for attachment to a plane, chosen by
 * type and optionally inverted.
 */
using JalroRen.Vehicles;
using UnityEngine;

namespace JalroRen.Conditions
{
    public class Condition_Towbar : Condition
    {
        [SerializeField]
        private Towbar vehicle = null;

        [SerializeField]
        private Type type = Type.MaximumPump;

        [SerializeField]
        private bool invert = false;

        #region Types
        public enum Type
        {
            MaximumPump,
            AttachedToPlane,
        }
        #endregion

        public override bool Check()
        {
            bool result = false;

            switch (type)
            {
                case Type.MaximumPump:
                    {
                        // The pump object is fetched from the towbar on each call and asked
                        // whether it has reached its maximum.
                        result = vehicle.GetPushbackPomp().AchievedMaxLevel();
                        break;
					}

                case Type.AttachedToPlane:
					{
                        result = vehicle.IsConnectedToPlane();
                        break;
					}

                default:
                    return false;
            }

            // Only listed types reach inversion; others have already returned false.
            if (invert)
            {
                return !result;
            }

            return result;
        }
    }
}
