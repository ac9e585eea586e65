/*
 * Base component whose Value() delegates to an overridable GetValue, which returns true by
 * default.
 */
using UnityEngine;

namespace JalroRen.BoolableParsers
{
    public abstract class BoolableParser : MonoBehaviour, IBoolable
    {
        public bool Value() => GetValue();
        public virtual bool GetValue() { return true; }
    }
}
