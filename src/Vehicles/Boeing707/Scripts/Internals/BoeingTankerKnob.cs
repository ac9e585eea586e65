/*
 * Tweens this object's local rotation over 0.25 seconds to -30, +30 or 0 degrees about Y. Earlier
 * tweens are not cancelled.
 */
using UnityEngine;

public class BoeingTankerKnob : MonoBehaviour
{
    public void RotateToRight()
    {
        LeanTween.rotateLocal(gameObject, new Vector3(0, -30, 0), 0.25f);
    }

    public void RotateToLeft()
    {
        LeanTween.rotateLocal(gameObject, new Vector3(0, 30, 0), 0.25f);
    }

    public void RotateToNeutral()
    {
        LeanTween.rotateLocal(gameObject, new Vector3(0, 0, 0), 0.25f);
    }
}
