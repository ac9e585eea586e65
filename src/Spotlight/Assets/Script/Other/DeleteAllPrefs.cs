/*
 * MonoBehaviour whose Awake callback runs once at load with an empty body.
 */
using UnityEngine;

public class DeleteAllPrefs : MonoBehaviour
{
    void Awake()
    {
    }
}
