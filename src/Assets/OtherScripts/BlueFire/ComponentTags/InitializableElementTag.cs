/*
 * Empty ComponentTag subtype; no members, only its type matters.
 */
using UnityEngine;

namespace JalroRen.ComponentTags
{
    public class InitializableElementTag : ComponentTag
    {
    }
}
