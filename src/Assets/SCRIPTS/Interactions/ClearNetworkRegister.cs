/*
 * Unity component declaring an Awake callback whose body is empty.
 */
using UnityEngine;

public class ClearNetworkRegister : MonoBehaviour
{
    private void Awake()
    {
        
    }
}
