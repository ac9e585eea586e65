/*
 * Lets any thread queue an action that runs on the main thread during the next Update. An instance
 * must be active in a scene for anything to run.
 */
using System;
using UnityEngine;

public class UnityAsyncConnector : MonoBehaviour
{
    private static Action onNearestUpdate = () => { };
    private static readonly object syncRoot = new object();

    public static void RegisterAction(Action action)
    {
        lock (syncRoot)
        {
            onNearestUpdate += action;
        }
    }

    void Update()
    {
        Action actions;
        lock (syncRoot)
        {
            // Swaps the queue under the lock and invokes outside it, so an action that registers
            // another does not block. The new action runs on the following frame.
            actions = onNearestUpdate;
            onNearestUpdate = () => { };
        }
        actions();
    }
}
