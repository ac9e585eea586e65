/*
 * Reads one fuel-truck state, optionally inverted: fuel panel open and cable at rest come from the
 * Truck, pump running from the separately assigned Cistern. Only the field the chosen type uses
 * has to be assigned.
 */
using JalroRen.Vehicles;
using UnityEngine;

namespace JalroRen.Conditions
{
    public class ConditionTanker : Condition
    {
        [SerializeField]
        private Truck vehicle = null;

        /// <summary>
        /// Used only by PompOn; the other types never touch it.
        /// </summary>
        [SerializeField]
        private Cistern cistern = null;

        [SerializeField]
        private Type type = Type.FuelPanelOpened;

        [SerializeField]
        private bool invert = false;

        #region Types
        public enum Type
        {
            FuelPanelOpened,
            PompOn,
            CableAtRest
        }
        #endregion

        public override bool Check()
        {
            bool result = false;

            switch (type)
            {
                case Type.FuelPanelOpened:
                    {
                        result = vehicle.GetFuelPanelOpened();
                        break;
                    }

                case Type.PompOn:
                    {
                        result = cistern.IsPompRunning();
                        break;
                    }

                case Type.CableAtRest:
                    {
						result = vehicle.IsCableAtRest();
						break;
                    }

                default:
                    return false;
            }

            // Inversion follows the switch, so it covers all three types; an unknown type has
            // already returned false.
            if (invert)
            {
                return !result;
            }

            return result;
        }
    }
}
