/*
 * Reports one player state, optionally inverted: marshall mode from a global flag, ground control
 * from an active UI ring, the tablet being displayed, or the character interacting with a panel.
 * Each source is read fresh on every call.
 */
using JalroRen.Player;
using JalroRen.UI;
using UnityEngine;

namespace JalroRen.Conditions
{
    public class Condition_PlayerState : Condition
    {
        [SerializeField]
        private Type type = Type.MarshallMode;

        [SerializeField]
        private bool invert = false;

        #region Types

        public enum Type
        {
            MarshallMode,
            GroundControl,
            Tablet,
            FuelPanel,
        }
        
        #endregion Types

        public override bool Check()
        {
            bool result = false;

            switch (type)
            {
                case Type.MarshallMode:
                    {
                        result = FlagsManager.GetFlag(FlagName.PlayerInMarhallMode);
                        break;
                    }

                case Type.GroundControl:
                    {
                        // Ground control counts as active whenever UIManager returns any ring
                        // object.
                        result = UIManager.Instance.GetRing() != null;
                        break;
                    }

                case Type.Tablet:
                    {
                        result = UI.Tablet.Displayed;
                        break;
                    }
                case Type.FuelPanel:
                    {
                        // FuelPanel reads the character's IsInteractingWithPanel, which takes no
                        // panel argument.
                        result = PlayerManager.GetInstance().GetCharacter().IsInteractingWithPanel();
                        break;
                    }

                default:
                    return false;
            }

            // Inversion covers every listed type; values outside them have already returned false.
            if (invert)
            {
                return !result;
            }

            return result;
        }
    }
}
