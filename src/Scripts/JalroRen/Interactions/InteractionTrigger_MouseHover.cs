/*
 * Shows the trigger's popup while the pointer is over the object and hides it when the pointer
 * leaves, through IHover.
 */
using JalroRen.Conditions;
using UnityEngine;

namespace JalroRen.Interactions
{
    public class InteractionTrigger_MouseHover : InteractionTrigger, IHover
    {
        public void Over()
        {
            TryShowPopup();
        }
        public void Exit()
        {
            HidePopup();
        }
    }
}
