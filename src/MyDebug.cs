/*
 * Writes a given string to Unity's console through Debug.Log.
 */
using UnityEngine;

public class MyDebug : MonoBehaviour
{
    public void DebugText(string value)
    {
        Debug.Log(value);
    }
}
