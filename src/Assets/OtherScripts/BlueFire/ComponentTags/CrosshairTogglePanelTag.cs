/*
 * Empty ComponentTag subtype whose concrete type is its only meaning.
 */
using UnityEngine;

namespace JalroRen.ComponentTags
{
    public class CrosshairTogglePanelTag : ComponentTag
    {
    }
}
