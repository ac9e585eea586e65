/*
 * Starts the trigger's interaction on a click, either through IClickable.Click or through Unity's
 * OnMouseDown on this object's collider.
 */
using JalroRen.Conditions;
using UnityEngine;

namespace JalroRen.Interactions
{
    public class InteractionTrigger_MouseClick : InteractionTrigger, IClickable
    {
        public void Click()
        {
            TryStartInteraction();
        }

        private void OnMouseDown()
        {
            TryStartInteraction();
        }
    }
}
