/*
 * Empty marker component deriving from ComponentTag; it adds no members.
 */
using JalroRen.ComponentTags;
using UnityEngine;

namespace JalroRen.ComponentTags
{
    public class PausingPanelTag : ComponentTag { }
}
