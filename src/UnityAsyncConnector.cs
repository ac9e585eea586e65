using System;
using UnityEngine;

public class UnityAsyncConnector : MonoBehaviour
{
    private static Action onNearestUpdate = () => { };

    public static void RegisterAction(Action action)
    {
        onNearestUpdate += action;
    }

    void Update()
    {
        onNearestUpdate();
        onNearestUpdate = () => { };
    }
}
