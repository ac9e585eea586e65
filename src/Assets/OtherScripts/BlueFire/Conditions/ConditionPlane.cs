/*
 * Checks one of many states of the plane bound to a scenario operation, such as cargo doors, fuel
 * switches, GPU, chocks and towbar, optionally inverted. Check looks the plane up by operationID
 * in ScenarioSystem.operations on every call, casts it to PlaneNeo for states that exist only on
 * that subtype, and returns false outright when no plane is found. Each case sets one boolean and
 * inversion is applied after the switch. Types that need PlaneNeo or CargoNeo report false on
 * other plane or cargo types before inversion, so with invert set they report true.
 */
using static Enums;
using JalroRen.Scenarios;
using UnityEngine;

namespace JalroRen.Conditions
{
    public class ConditionPlane : Condition
    {
        [SerializeField]
        private Type type = Type.FrontCargoOpened;

        /// <summary>
        /// Selects which scenario operation's plane is tested; a null operation entry yields a null
        /// plane and so false.
        /// </summary>
        [SerializeField]
        private int operationID = 0;

        /// <summary>
        /// Negates the outcome of every listed type, including the false caused by a missing
        /// PlaneNeo or CargoNeo, but not the early false for a missing plane.
        /// </summary>
        [SerializeField]
        private bool invert = false;

        #region Types

        public enum Type
        {
            FrontCargoOpened,
            RearCargoOpened,
            GPUConnected,
            AnyChockPlaced,
            GPUFlapOpened,
            FrontCargoUnloading,
            RearCargoUnloading,
            FuelFlapOpened,
            GroundingConnected,
            FuelConnected,
            WingFuelSwitchesOn,
            CentralFuelSwitchOn,
            FrontCargoHalfwayOpened,
            RearCargoHalfwayOpened,
            BottomFrontCargoFlapOpened,
            BottomRearCargoFlapOpened,
            APUEnabled,
            PassengerDoorsOpened,
            TowbarAttached,
            WingFuelSwitchesOff,
            FuelPanelBattery,
            FuelPanelLTSCheck,
            FuelPanelHILVLCheck,
            FuelPanelModeOn,
            FuelPanelOpened,
        }

        #endregion Types

        public override bool Check()
        {
            Plane plane;

            // The null-conditional turns a null operation entry into a null plane instead of
            // throwing.
            plane = Scenarios.ScenarioSystem.operations[operationID]?.Plane;

            // Stays null unless the plane is a PlaneNeo; the four tanker-manager fuel panel types
            // test it before use.
            PlaneNeo planeNeo = null;
            if (plane is PlaneNeo)
            {
                planeNeo = plane as PlaneNeo;
            }

            // With no plane there is nothing to test, so false is returned without applying
            // invert.
            if (plane == null)
            {
                return false;
            }

            bool returnVal = false;

            switch (type)
            {
                case Type.FrontCargoOpened:
                    {
                        // Front and rear cargo types differ only in the CargoPlace passed to
                        // GetCargo.
                        returnVal = plane.GetCargo(CargoPlace.Front).IsOpen.Value;

                        break;
                    }
                case Type.RearCargoOpened:
                    {
                        returnVal = plane.GetCargo(CargoPlace.Back).IsOpen.Value;

                        break;
                    }
                case Type.GPUConnected:
                    {
                        returnVal = plane.IsCableConnected;

                        break;
                    }
                case Type.AnyChockPlaced:
                    {
                        // One or more placed chocks makes this true; an empty collection gives
                        // false.
                        returnVal = plane.PlacedChocks.Value.Count > 0;

                        break;
                    }
                case Type.GPUFlapOpened:
                    {
                        returnVal = plane.IsGPUFlapOpened;

                        break;
                    }
                case Type.FrontCargoUnloading:
                    {
                        returnVal = plane.GetCargo(CargoPlace.Front).DuringUnload;

                        break;
                    }
                case Type.RearCargoUnloading:
                    {
                        returnVal = plane.GetCargo(CargoPlace.Back).DuringUnload;

                        break;
                    }
                case Type.FuelFlapOpened:
                    {
                        returnVal = plane.IsFuelFlapOpened;

                        break;
                    }
                case Type.GroundingConnected:
                    {
                        returnVal = plane.FuelGrounding.Value();

                        break;
                    }
                case Type.FuelConnected:
                    {
                        returnVal = plane.GetFuelRopeConnected();

                        break;
                    }
                case Type.WingFuelSwitchesOn:
                    {
                        // True only when every wing tanker is open; a single closed tanker gives
                        // false, and an empty array leaves it true.
                        PlaneTanker[] tankers = plane.GetWingTankers();
                        bool allAreOn = true;
                        foreach (PlaneTanker t in tankers)
                        {
                            if (!t.IsOpen)
                            {
                                allAreOn = false;
                            }
                        }
                        returnVal = allAreOn;
                        break;
                    }
                case Type.WingFuelSwitchesOff:
                    {
                        // Here allAreOn ends true only when no wing tanker is open: two closed
                        // tankers give true, one open of two gives false, and an empty array also
                        // gives true.
                        PlaneTanker[] tankers = plane.GetWingTankers();
                        bool allAreOn = true;
                        foreach (PlaneTanker t in tankers)
                        {
                            if (t.IsOpen)
                            {
                                allAreOn = false;
                            }
                        }
                        returnVal = allAreOn;
                        break;
                    }
                case Type.CentralFuelSwitchOn:
                    {
                        // Only the central tanker's IsOpen is tested; wing tankers play no part.
                        returnVal = plane.GetCentralTanker().IsOpen;
                        break;
                    }
                case Type.FrontCargoHalfwayOpened:
                    {
                        // The as-cast yields null for cargo that is not a CargoNeo, so the
                        // half-open and bottom-flap types report false for plain cargo.
                        CargoNeo cargo = plane.GetCargo(CargoPlace.Front) as CargoNeo;
                        returnVal = cargo != null && cargo.DoorsHalfOpen;
                        break;
                    }
                case Type.RearCargoHalfwayOpened:
                    {
                        CargoNeo cargo = plane.GetCargo(CargoPlace.Back) as CargoNeo;
                        returnVal = cargo != null && cargo.DoorsHalfOpen;
                        break;
                    }
                case Type.BottomFrontCargoFlapOpened:
                    {
                        CargoNeo cargo = plane.GetCargo(CargoPlace.Front) as CargoNeo;
                        returnVal = cargo != null && cargo.BottomFlapOpened;
                        break;
                    }
                case Type.BottomRearCargoFlapOpened:
                    {
                        CargoNeo cargo = plane.GetCargo(CargoPlace.Back) as CargoNeo;
                        returnVal = cargo != null && cargo.BottomFlapOpened;
                        break;
                    }

                case Type.APUEnabled:
                    {
                        returnVal = plane.IsAPUEnabled();
                        break;
                    }
                case Type.PassengerDoorsOpened:
                    {
                        returnVal = plane.DoorsOpen.Value;
                        break;
                    }
                case Type.TowbarAttached:
                    {
                        // Attached whenever the plane returns any connected towbar object.
                        returnVal = plane.GetConnectedTowbar() != null;
                        break;
                    }
                case Type.FuelPanelBattery:
                    {
                        // These states come from PlaneNeo's tanker manager; any other plane type
                        // reports false here.
                        returnVal = planeNeo != null && planeNeo.GetTankerManager().IsOn;
                        break;
                    }
                case Type.FuelPanelLTSCheck:
                    {
                        returnVal = planeNeo != null && planeNeo.GetTankerManager().IsTest1On;
                        break;
                    }
                case Type.FuelPanelHILVLCheck:
                    {
                        returnVal = planeNeo != null && planeNeo.GetTankerManager().IsTest2On;
                        break;
                    }
                case Type.FuelPanelModeOn:
                    {
                        returnVal = planeNeo != null && planeNeo.GetTankerManager().IsOpen;
                        break;
                    }
                case Type.FuelPanelOpened:
                    {
                        // Unlike the tanker-manager types, this reads PlaneFuelPanel on the base
                        // plane, so it needs no PlaneNeo.
                        returnVal = plane.PlaneFuelPanel.IsOpen.Value;
                        break;
                    }
                // An enum value outside the listed types returns false directly, skipping invert.
                default:
                    return false;
            }

            if (invert)
            {
                return !returnVal;
            }

            return returnVal;
        }
    }
}
