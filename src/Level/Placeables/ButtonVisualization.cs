/*
 * Animates a pressable button with LeanTween, between the neutral local pose captured in Awake and
 * a serialized pressed pose. Push plays a momentary press that returns by itself. PushAndStay and
 * PushOut latch the button and, when a lamp is assigned, switch the lamp halfway through the
 * motion; Toggle chooses between them from the stay flag.
 */
using UnityEngine;

public class ButtonVisualization : MonoBehaviour
{
    [SerializeField] Vector3 pressPos;
    [SerializeField] Vector3 pressRotation;
    [SerializeField] float duration, delay;
    [SerializeField] Lamp lamp;

    Vector3 neutralPos, neutralRotation;

    bool stay;

    private void Awake()
    {
        neutralPos = transform.localPosition;
        neutralRotation = transform.localEulerAngles;
    }

    public void Push()
    {
        // Press, then return: with duration 0.2 and delay 0.1, the button is fully down at 0.3 s
        // and back at 0.5 s.
        LeanTween.moveLocal(gameObject, pressPos, duration).setDelay(delay).setOnComplete(() =>
        {
            LeanTween.moveLocal(gameObject, neutralPos, duration);
        });

        LeanTween.rotateLocal(gameObject, pressRotation, duration).setDelay(delay).setOnComplete(() =>
        {
            LeanTween.rotateLocal(gameObject, neutralRotation, duration);
        });
    }

    public void PushAndStay()
    {
        LeanTween.moveLocal(gameObject, pressPos, duration);

        LeanTween.rotateLocal(gameObject, pressRotation, duration);

        stay = true;

        if(lamp != null)
        {
            // Cancels a lamp change still pending from an earlier call, so quick toggles end with
            // the lamp matching the last call.
            StopAllCoroutines();

            StartCoroutine(Light());
        }
    }

    public void PushOut()
    {
        LeanTween.moveLocal(gameObject, neutralPos, duration);

        LeanTween.rotateLocal(gameObject, neutralRotation, duration);

        stay = false;

        if (lamp != null)
        {
            StopAllCoroutines();

            StartCoroutine(Unlight());
        }
    }
    
    public void Toggle()
    {
        if (stay) PushOut();
        else PushAndStay();
    }

    System.Collections.IEnumerator Light()
    {
        yield return new WaitForSeconds(duration / 2);

        lamp.Toggle(true);
    }

    System.Collections.IEnumerator Unlight()
    {
        yield return new WaitForSeconds(duration / 2);

        lamp.Toggle(false);
    }

    void Reset() 
    {
        pressPos = transform.localPosition;

        pressRotation = transform.localEulerAngles;
    }
}
