/*
 * Compares the integer from the target's IIntiger component with a fixed value using the chosen
 * operation; the component is looked up on every call.
 */
using UnityEngine;

namespace JalroRen.Conditions
{
    public class Condition_CompareInt : Condition
    {
        [SerializeField]
        private GameObject target;

        [SerializeField]
        private int value;

        [SerializeField]
        private MathSpace.CompareOperation operation;

        public override bool Check()
        {
            return MathSpace.Math.CompareInts(target.GetComponent<IIntiger>().GeInt(), value, operation);
        }
    }
}
