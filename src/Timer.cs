/*
 * Counts whole seconds up to time, writing the elapsed count, or the remaining count when reverse
 * is set, to the text once per second. It then optionally destroys its own GameObject.
 */
using System.Collections;
using TMPro;
using UnityEngine;

public class Timer : MonoBehaviour
{
    [Tooltip("Time count in seconds.")]
    public int time = 30;
    [Tooltip("Should we count back down ?")]
    public bool reverse;
    public bool destroyOnFinish = true;
    public bool playOnAwake = true;

    public TextMeshProUGUI textComponent;

    /// <summary>
    /// Runs every time the component is enabled, not only on the first activation.
    /// </summary>
    void OnEnable()
    {
        if (playOnAwake)
        {
            Run();
        }
    }

    public void Run()
    {
        StartCoroutine(Counter());
    }

    IEnumerator Counter()
    {
        int sec = 0;
        while (sec < time)
        {
            // Uses scaled time, so the count stalls while Time.timeScale is 0. Example: time 3
            // with reverse shows 2, 1, then 0.
            yield return new WaitForSeconds(1);
            sec++;
            textComponent.SetText((reverse ? (time - sec) : sec).ToString());
        }
        if (destroyOnFinish) Destroy(gameObject);
    }
}
