/*
 * Abstract empty MonoBehaviour base, so any tag is found as ComponentTag.
 */
using UnityEngine;

namespace JalroRen.ComponentTags
{
    public abstract class ComponentTag : MonoBehaviour
    {
    }
}
