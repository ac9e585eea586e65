/*
 * Checks what the player character holds; the only type, Cone, is true when the picked-up object
 * is a Bollard, and invert flips the result.
 */
using JalroRen.Player;
using UnityEngine;

namespace JalroRen.Conditions
{
    public class Condition_PlayerHasItem : Condition
    {
        #region Types

        public enum Type
        {
            Cone
        }

        #endregion Types

        [SerializeField]
        private Type type = Type.Cone;

        [SerializeField]
        private bool invert = false;

        public override bool Check()
        {
            bool result = false;

            switch (type)
            {
                case Type.Cone:
                    {
                        // The is-test gives false when nothing is held, because a null reference
                        // never matches a type.
                        result = PlayerManager.GetInstance().GetCharacter().GetPickUpObjects() is Bollard;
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
