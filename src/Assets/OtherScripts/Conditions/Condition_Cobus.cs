/*
 * Reads one state of the shuttle bus, with optional inversion applied afterwards: left or right
 * doors open, fully loaded, or empty of passengers.
 */
using JalroRen.Vehicles;
using UnityEngine;

namespace JalroRen.Conditions
{
    public class Condition_Cobus : Condition
    {
        [SerializeField]
        private ShuttleBus vehicle;

        [SerializeField]
        private Type type = Type.LeftDoorsOpened;

        [SerializeField]
        private bool invert = false;

        #region Types
        public enum Type
        {
            LeftDoorsOpened,
            RightDoorsOpened,
            LoadedWithPassengers,
            EmptyWithPassengers,
        }
        #endregion

        public override bool Check()
        {
            bool result = false;

            switch (type)
            {
                case Type.LeftDoorsOpened:
                    {
                        result = vehicle.IsLeftSideOpen();
                        break;
                    }

                case Type.RightDoorsOpened:
                    {
                        result = vehicle.IsRightSideOpen();
                        break;
                    }

                case Type.LoadedWithPassengers:
                    {
                        // Uses IsFullyLoaded, so a bus that has passengers but is not fully loaded
                        // gives false for both this type and EmptyWithPassengers.
                        result = vehicle.IsFullyLoaded();
                        break;
                    }
                    
                case Type.EmptyWithPassengers:
                    {
                        // Empty is the negation of HasPassengers, so a bus with one passenger is
                        // not empty; with invert set, this type reports that passengers are
                        // present.
                        result = !vehicle.HasPassengers();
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
