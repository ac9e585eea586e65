/*
 * Declares an empty MonoBehaviour that holds no state or behaviour.
 */
using UnityEngine;


public class XboxSessionManager : MonoBehaviour
{
    
}
