/*
 * Declares an empty MonoBehaviour with no fields or methods.
 */
using UnityEngine;
using Debug = UnityEngine.Debug;

public class XboxLiveLogic : MonoBehaviour
{
}
