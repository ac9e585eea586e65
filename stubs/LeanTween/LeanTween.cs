// Stand-in for the LeanTween asset (LeanTween, LTDescr, LTSeq, LeanTweenType): tweens of values, local positions,
// rotations and alpha that advance each frame on the stand-in frame loop (a hidden runner object's Update)
// and call their onUpdate and onComplete.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public enum LeanTweenType { notUsed, linear, easeInCubic, easeOutExpo, easeInBack, easeInOutBack }

public class LTDescr
{
    static int nextId = 1;
    public readonly int uniqueId = nextId++;
    internal GameObject target;
    internal float time, delay, passed;
    internal bool started, paused;
    internal LeanTweenType ease = LeanTweenType.linear;
    internal Action begin;
    internal Action<float> apply;
    internal bool isValue;
    internal float valueFrom, valueTo;
    Action<float> onUpdate;
    Action onComplete;
    bool destroyOnComplete;

    public LTDescr setOnUpdate(Action<float> onUpdate) { this.onUpdate = onUpdate; return this; }
    public LTDescr setOnComplete(Action onComplete) { this.onComplete = onComplete; return this; }
    public LTDescr setDelay(float delay) { this.delay = delay; return this; }
    public LTDescr setEase(LeanTweenType ease) { this.ease = ease; return this; }
    public LTDescr setEaseOutExpo() => setEase(LeanTweenType.easeOutExpo);
    /// <summary>When finished, the tween's object is destroyed too.</summary>
    public LTDescr setDestroyOnComplete(bool doesDestroy) { destroyOnComplete = doesDestroy; return this; }

    /// <summary>Stops the tween where it is, without calling onComplete.</summary>
    public void reset() => LeanTween.tweens.Remove(this);

    /// <summary>Advances by dt; answers whether the tween has finished.</summary>
    internal bool Step(float dt)
    {
        if (paused) return false;
        if (delay > 0f) { delay -= dt; if (delay > 0f) return false; dt = -delay; delay = 0f; }
        if (!started) { started = true; begin?.Invoke(); }
        passed += dt;
        float ratio = time <= 0f ? 1f : Mathf.Clamp01(passed / time);
        float eased = LeanTween.Ease(ease, ratio);
        apply?.Invoke(eased);
        onUpdate?.Invoke(isValue ? Mathf.LerpUnclamped(valueFrom, valueTo, eased) : eased);
        if (ratio < 1f) return false;
        onComplete?.Invoke();
        if (destroyOnComplete && target != null) UnityEngine.Object.Destroy(target);
        return true;
    }
}

/// <summary>A sequence: each thing appended starts when the ones before it have run.</summary>
public class LTSeq
{
    float total;

    public LTSeq append(float delay) { total += delay; return this; }
    public LTSeq append(Action callback) => append(LeanTween.delayedCall(0f, callback));
    public LTSeq append(LTDescr tween) { tween.delay += total; total = tween.delay + tween.time; return this; }
}

public class LeanTween : MonoBehaviour
{
    internal static readonly List<LTDescr> tweens = new List<LTDescr>();
    static LeanTween runner;

    void Update()
    {
        foreach (var t in tweens.ToArray())
        {
            if (!tweens.Contains(t)) continue;
            if (!ReferenceEquals(t.target, null) && t.target == null) { tweens.Remove(t); continue; }
            if (t.Step(Time.deltaTime)) tweens.Remove(t);
        }
    }

    /// <summary>The runner goes with everything else when the whole world is cleared: its tweens go with it.</summary>
    void OnDestroy() { if (runner == this) tweens.Clear(); }

    static LTDescr Add(GameObject target, float time, Action begin, Action<float> apply)
    {
        if (runner == null)
        {
            var go = new GameObject("~LeanTween");
            go.hideFlags = HideFlags.HideAndDontSave;
            DontDestroyOnLoad(go);
            runner = go.AddComponent<LeanTween>();
        }
        var d = new LTDescr { target = target, time = time, begin = begin, apply = apply };
        tweens.Add(d);
        return d;
    }

    public static LTDescr delayedCall(float delay, Action callback) => Add(null, 0f, null, null).setDelay(delay).setOnComplete(callback);

    public static LTDescr value(float from, float to, float time) => value(null, from, to, time);
    public static LTDescr value(GameObject gameObject, float from, float to, float time)
    {
        var d = Add(gameObject, time, null, null);
        d.valueFrom = from;
        d.valueTo = to;
        d.isValue = true;
        return d;
    }

    public static LTDescr moveLocal(GameObject gameObject, Vector3 to, float time)
    {
        var t = gameObject.transform;
        Vector3 from = default;
        return Add(gameObject, time, () => from = t.localPosition, r => t.localPosition = Vector3.LerpUnclamped(from, to, r));
    }

    public static LTDescr moveLocalY(GameObject gameObject, float to, float time) => MoveLocalAxis(gameObject, 1, to, time);
    public static LTDescr moveLocalZ(GameObject gameObject, float to, float time) => MoveLocalAxis(gameObject, 2, to, time);

    static LTDescr MoveLocalAxis(GameObject gameObject, int axis, float to, float time)
    {
        var t = gameObject.transform;
        float from = 0f;
        return Add(gameObject, time, () => from = t.localPosition[axis], r =>
        {
            var p = t.localPosition;
            p[axis] = Mathf.LerpUnclamped(from, to, r);
            t.localPosition = p;
        });
    }

    public static LTDescr rotateLocal(GameObject gameObject, Vector3 to, float time) => Rotate(gameObject, to, time, true, -1);
    public static LTDescr rotate(GameObject gameObject, Vector3 to, float time) => Rotate(gameObject, to, time, false, -1);
    public static LTDescr rotateZ(GameObject gameObject, float to, float time) => Rotate(gameObject, new Vector3(0f, 0f, to), time, true, 2);

    /// <summary>Tweens Euler angles towards the target by the shortest way round; axis -1 tweens all three.</summary>
    static LTDescr Rotate(GameObject gameObject, Vector3 to, float time, bool local, int axis)
    {
        var t = gameObject.transform;
        Vector3 from = default, target = default;
        return Add(gameObject, time, () =>
        {
            from = local ? t.localEulerAngles : t.eulerAngles;
            target = from;
            for (int i = 0; i < 3; i++)
                if (axis < 0 || axis == i) target[i] = from[i] + Mathf.DeltaAngle(from[i], to[i]);
        }, r =>
        {
            var e = Vector3.LerpUnclamped(from, target, r);
            if (local) t.localEulerAngles = e; else t.eulerAngles = e;
        });
    }

    /// <summary>Tweens the alpha of the object's colour (an Image or other Graphic on it: its color property).</summary>
    public static LTDescr alpha(Transform rectTransform, float to, float time) => alpha(rectTransform.gameObject, to, time);
    public static LTDescr alpha(GameObject gameObject, float to, float time)
    {
        foreach (var c in gameObject.GetComponents<Component>())
        {
            var p = c.GetType().GetProperty("alpha", BindingFlags.Public | BindingFlags.Instance);
            if (p != null && p.PropertyType == typeof(float)) return TweenFloatProperty(gameObject, c, p, to, time);
            var color = c.GetType().GetProperty("color", BindingFlags.Public | BindingFlags.Instance);
            if (color != null && color.PropertyType == typeof(Color) && color.CanWrite)
            {
                float from = 0f;
                return Add(gameObject, time, () => from = ((Color)color.GetValue(c)).a, r =>
                {
                    var col = (Color)color.GetValue(c);
                    col.a = Mathf.LerpUnclamped(from, to, r);
                    color.SetValue(c, col);
                });
            }
        }
        // An object whose components have neither a public float alpha property nor a writable
        // Color color property, such as one with only a MeshRenderer, still gets a tween here that
        // runs its callbacks but fades nothing, unlike LeanTween, which fades the alpha of the
        // renderer's material colour.
        return Add(gameObject, time, null, null);
    }

    /// <summary>Tweens a CanvasGroup's alpha.</summary>
    public static LTDescr alphaCanvas(Component canvasGroup, float to, float time) =>
        TweenFloatProperty(canvasGroup.gameObject, canvasGroup, canvasGroup.GetType().GetProperty("alpha"), to, time);

    static LTDescr TweenFloatProperty(GameObject gameObject, object owner, PropertyInfo p, float to, float time)
    {
        float from = 0f;
        return Add(gameObject, time, () => from = (float)p.GetValue(owner), r => p.SetValue(owner, Mathf.LerpUnclamped(from, to, r)));
    }

    public static LTSeq sequence(bool initSequence = true) => new LTSeq();

    public static void cancel(GameObject gameObject) => tweens.RemoveAll(t => t.target == gameObject && !ReferenceEquals(t.target, null));
    public static void cancel(int uniqueId) => tweens.RemoveAll(t => t.uniqueId == uniqueId);
    public static void pause(GameObject gameObject) { foreach (var t in tweens) if (!ReferenceEquals(t.target, null) && t.target == gameObject) t.paused = true; }
    public static bool isTweening(GameObject gameObject) => tweens.Exists(t => !ReferenceEquals(t.target, null) && t.target == gameObject);

    public static float easeInCubic(float start, float end, float val) => start + (end - start) * val * val * val;

    internal static float Ease(LeanTweenType type, float r)
    {
        const float s = 1.70158f;
        switch (type)
        {
            case LeanTweenType.easeInCubic: return r * r * r;
            case LeanTweenType.easeOutExpo: return r >= 1f ? 1f : 1f - Mathf.Pow(2f, -10f * r);
            case LeanTweenType.easeInBack: return r * r * ((s + 1f) * r - s);
            case LeanTweenType.easeInOutBack:
                float s2 = s * 1.525f, x = r * 2f;
                if (x < 1f) return 0.5f * (x * x * ((s2 + 1f) * x - s2));
                x -= 2f;
                return 0.5f * (x * x * ((s2 + 1f) * x + s2) + 2f);
            default: return r;
        }
    }
}
