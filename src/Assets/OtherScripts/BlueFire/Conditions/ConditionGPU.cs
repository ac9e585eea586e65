/*
 * Reports whether the assigned GPU's panel is open; PanelOpened is the only type, and any other
 * value yields false.
 */
using System;
using UnityEngine;

namespace JalroRen.Conditions
{
    public class ConditionGPU : Condition
    {
        /// <summary>
        /// Must be assigned in the inspector, since Check reads it without a null test.
        /// </summary>
        [SerializeField]
        private GPU gpu = null;

        [SerializeField]
        private Type type = Type.PanelOpened;

        #region Types

        public enum Type
        {
            PanelOpened
        }

        #endregion Types

        public override bool Check()
        {
            switch (type)
            {
                case Type.PanelOpened:
                    return gpu.IsPanelOpened;

                default:
                    break;
            }

            return false;
        }
    }
}
