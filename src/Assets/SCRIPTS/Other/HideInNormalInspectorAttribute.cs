/*
 * PropertyAttribute subclass with no members, usable only as a tag on fields.
 */
using UnityEngine;

public class HideInNormalInspectorAttribute : PropertyAttribute
{
}
