/*
 * Declares a component with no fields or methods, so it has no runtime effect.
 */
using UnityEngine;

public class PosMirror : MonoBehaviour
{
}
