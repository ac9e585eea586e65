/*
 * Empty ComponentTag subtype; only its type distinguishes it from other tags.
 */
using UnityEngine;

namespace JalroRen.ComponentTags
{
    public class CollidingWithPlane : ComponentTag
    {
    }
}
