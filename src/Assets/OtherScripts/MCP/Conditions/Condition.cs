/*
 * Base MonoBehaviour for conditions: Check returns true unless overridden, and each condition
 * carries popup text that only subclasses may set, as Condition_VehicleStay does in Reset.
 */
using UnityEngine;

namespace JalroRen.Conditions
{
    public abstract class Condition : MonoBehaviour
    {
        [SerializeField] private string onFalsePopupText;

        public string OnFalsePopupText
        {
            get => onFalsePopupText;
            protected set => onFalsePopupText = value;
        }

        //! <summary>
        //! Returns true if condition satisfied
        //! </summary>
        public virtual bool Check()
        {
            return true;
        }
    }
}
