/*
 * Empty ComponentTag subtype; carries no data, identified solely by type.
 */
using UnityEngine;

namespace JalroRen.ComponentTags
{
    public class CursorControllerPanelTag : ComponentTag
    {
    }
}
