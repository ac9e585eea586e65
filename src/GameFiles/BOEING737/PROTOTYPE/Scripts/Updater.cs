/*
 * A MonoBehaviour broadcasts each frame's Time.deltaTime through the static onUpdate delegate.
 * UpdaterElement objects subscribe in their constructor and unsubscribe through Destroy.
 * UpdaterElement_AnimParam adds the elapsed time to an Animator float, then clamps it at its limit
 * and unsubscribes.
 */
using System;
using UnityEngine;

public class Updater : MonoBehaviour
{
    public static Action<float> onUpdate = a => { };

    private void Awake()
    {
        // Resetting in Awake drops every earlier subscriber, so elements created before this runs
        // are never updated.
        onUpdate = a => { };
    }

    void Update()
    {
        onUpdate(Time.deltaTime);
    }
}

public abstract class UpdaterElement
{
    protected UpdaterElement()
    {
        Updater.onUpdate += Update;
    }

    public virtual void Update(float time) { }

    protected void Destroy()
    {
        Updater.onUpdate -= Update;
    }
}

public class UpdaterElement_AnimParam : UpdaterElement
{
    public Animator anim;
    public string paramName;
    public float value;
    public float limit;

    public UpdaterElement_AnimParam(Animator anim, string paramName, float value, float limit)
    {
        this.anim = anim;
        this.paramName = paramName;
        this.value = value;
        this.limit = limit;
    }

    public override void Update(float time)
    {
        value += time;
        anim.SetFloat(paramName, value);

        // Example: with value 0.9, limit 1 and a 0.2 frame, value becomes 1.1, is clamped to 1 and
        // the element stops.
        if (value >= limit)
        {
            value = limit;
            anim.SetFloat(paramName, value);
            Destroy();
        }
    }
}
