// Stand-in for LeanTween's LTDescr.setDestroyOnComplete: the tweened object is destroyed when its tween ends
// (a value tween without an object has nothing to destroy).
using UnityEngine;

public static class LTDescrDestroyOnComplete
{
    public static LTDescr setDestroyOnComplete(this LTDescr tween, bool doesDestroy)
    {
        if (doesDestroy)
            tween.apply += _ => { if (tween.passed >= tween.time && tween.target != null) Object.Destroy(tween.target); };
        return tween;
    }
}
