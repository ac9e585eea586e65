// Stand-in for LeanTween's LTDescr.setDestroyOnComplete: the tween's object goes when the tween has run to its end.
using UnityEngine;

public static class LTDescrDestroyOnComplete
{
    public static LTDescr setDestroyOnComplete(this LTDescr descr, bool doesDestroy)
    {
        if (!doesDestroy || descr.target == null)
            return descr;

        var apply = descr.apply;
        descr.apply = ratio =>
        {
            apply?.Invoke(ratio);
            if (descr.passed >= descr.time) Object.Destroy(descr.target);
        };
        return descr;
    }
}
