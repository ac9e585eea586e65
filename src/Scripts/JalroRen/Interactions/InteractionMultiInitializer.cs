/*
 * A MonoBehaviour with no members or behaviour of its own.
 */
using UnityEngine;

namespace JalroRen.Interactions
{
    public class InteractionMultiInitializer : MonoBehaviour
    {

    }
}
