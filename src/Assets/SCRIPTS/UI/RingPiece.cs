/*
 * Immutable bundle of an action, an optional condition, a label and an icon type, which
 * Ring.AddRingPiece unpacks into a slice. The constructor takes the condition before the text.
 */
using System;
using UnityEngine;

namespace JalroRen.UI
{
    public class RingPiece
    {
        public Delegates.RingAction Action { get; private set; }
        public Delegates.RingCondition Condition { get; private set; }
        
        public string Text { get; private set; }
        
        public Enums.RingIconType Icon { get; private set; }

        public RingPiece(Delegates.RingAction action, Delegates.RingCondition condition, string text, Enums.RingIconType icon)
        {
            Action = action;
            Condition = condition;
            Text = text;
            Icon = icon;
        }
    }
}
