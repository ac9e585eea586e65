/*
 * Empty ComponentTag subtype used purely as a marker by type.
 */
using UnityEngine;

namespace JalroRen.ComponentTags
{
    public class DisableKinematicTag : ComponentTag
    {
    }
}
