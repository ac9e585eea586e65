/*
 * Hosts coroutines for code that has no MonoBehaviour of its own. Instance makes a host on first
 * use that survives scene loads. One placed in a scene claims the role in Awake only if none is
 * set, and nothing here keeps it across loads.
 */
using System;
using System.Collections;
using UnityEngine;

public class CoroutineCaller : MonoBehaviour
{
    private static CoroutineCaller instance;

    public static CoroutineCaller Instance
    {
        get
        {
            if (instance == null)
            {
                GameObject go = new GameObject("CoroutineCaller");
                DontDestroyOnLoad(go);
                instance = go.AddComponent<CoroutineCaller>();
            }
            return instance;
        }
    }

    private void Awake()
    {
        if (instance == null)
            instance = this;
    }

    public Coroutine StartNewCoroutine(IEnumerator routine)
    {
        return StartCoroutine(routine);
    }

    public void StopStartedCoroutine(Coroutine coroutine)
    {
        if (coroutine != null)
            StopCoroutine(coroutine);
    }

    public Coroutine UnscaledDelayedCall(float delay, Action action)
    {
        return StartCoroutine(UnscaledDelayedCallCoroutine(delay, action));
    }

    private IEnumerator UnscaledDelayedCallCoroutine(float delay, Action action)
    {
        // A realtime wait, so the call still fires while the time scale is zero.
        yield return new WaitForSecondsRealtime(delay);
        action?.Invoke();
    }

    /// <summary>
    /// Static, so the caller starts it; frames ≤ 0 acts on the first step.
    /// </summary>
    public static IEnumerator WaitForFrames(int frames, Action action)
    {
        for (int i = 0; i < frames; i++)
            yield return null;
        action?.Invoke();
    }
}
