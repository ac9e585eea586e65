/*
 * Models a hand pump with 16 levels, from 0 to 15. Each Pomp call raises the level by one and runs
 * a LeanTween sequence that swings the switch out and back. It then eases the animator's "Time"
 * parameter toward level/16. Further strokes are blocked until that tween completes. Loose drains
 * the shared time value by Time.deltaTime and derives the level from it, while StartLoose and
 * StopLoose drive the release sound. PompServerRpc and PompClientRpc are plain local methods that
 * chain into each other.
 */
using UnityEngine;

public class PushbackPomp : MonoBehaviour, IBoolable, IIntiger
{
    private Vector3 useSwitchRot = new Vector3(35, 0, 0);
    [SerializeField] private FmodEvent pumpEvent;
    [SerializeField] private FmodEvent releaseEvent;

    [SerializeField] private Animator anim;
    [SerializeField] private Transform switchTransform;
    [SerializeField] private Transform handleGrip;

    [SerializeField] private float looseSpeed = 1;
    /// <summary>
    /// This step maps a level to normalized animation time, so the top level 15 reaches only
    /// 0.9375.
    /// </summary>
    private float animationStep = 1 / 16f;

    private bool pomping;
    private int currentLevel = 0;
    private const int maxLevel = 16 - 1;
    private bool loose = false;
    /// <summary>
    /// This mirrors the animator's "Time" parameter and is shared by the pump tween and Loose.
    /// </summary>
    private float time = 0;
    private float releaseEventActivatedTime = 0;

    public Transform GetHandleGrip() { return handleGrip; }
    public int GetCurrentLevel() { return currentLevel; }

    public int GetMaxLevel() { return maxLevel; }

    void Awake()
    {
        releaseEvent.Initialize();
    }

    public bool AchievedMaxLevel()
    {
        if (currentLevel == maxLevel)
        {
            return true;
        }

        return false;
    }

    public bool HalfMaxLevel()
    {
        // Integer division makes the threshold 7.
        if (currentLevel >= maxLevel / 2)
        {
            return true;
        }

        return false;
    }

    private void ReleaseEvent()
    {
        releaseEventActivatedTime = Time.time;
        releaseEvent.SetParameter("Pressed", 1);
        releaseEvent.Play(transform);
    }

    public bool Value()
    {
        return !pomping;
    }

    public bool Pomp(float speedMult)
    {
        // While a stroke is still animating, the call leaves the level unchanged and only reports
        // whether it is at max.
        if (pomping)
        {
            if (currentLevel == maxLevel)
            {
                return true;
            }
            else
            {
                return false;
            }

        }

        // At max the level stays 15, but a stroke still plays.
        currentLevel = Mathf.Min(currentLevel + 1, maxLevel);

        pomping = true;

        PompServerRpc(speedMult);

        if (currentLevel == maxLevel)
        {
            return true;
        }

        return false;
    }

    private void PompServerRpc(float speedMult)
    {
        PompClientRpc(speedMult);
    }

    private void PompClientRpc(float speedMult = 1)
    {
        LTSeq sequencer = LeanTween.sequence(true);
        // The swing to 35° takes 0.65/speedMult seconds, so a speedMult of 2 makes it 0.325 s.
        sequencer.append(LeanTween.rotateLocal(switchTransform.gameObject, useSwitchRot, 0.65f / speedMult).setEase(LeanTweenType.easeInBack));
        sequencer.append(() =>
        {
            LeanTween.rotateLocal(switchTransform.gameObject, Vector3.zero, 0.5f / speedMult).setEase(LeanTweenType.easeInOutBack);
            // The tween starts from the current time, so a partly drained pump animates up from
            // where it is.
            LeanTween.value(gameObject, time, currentLevel * animationStep, 0.45f / speedMult).setDelay(0.15f / speedMult).setOnUpdate((float value) =>
            {
                anim.SetFloat("Time", Mathf.Min(value, 1));
                time = Mathf.Min(value, 1);
            }).setOnComplete(() =>
            {
                // The pump accepts new strokes only once this completes.
                pomping = false;
            });
        });

        pumpEvent.PlayOneShoot(transform.position);
    }

    public void StartLoose()
    {
        ReleaseEvent();
    }

    public void StopLoose()
    {
        // Within 1 s of starting, the "Pressed" parameter is cleared instead of stopping the
        // event.
        if (Time.time - releaseEventActivatedTime < 1)
        {
            releaseEvent.SetParameter("Pressed", 0);
        }
        else
        {
            releaseEvent.Stop();
        }
    }

    public void Loose()
    {
        time -= Time.deltaTime * looseSpeed;
        time = Mathf.Max(time, 0);
        anim.SetFloat("Time", time);
        // The level is truncated, so time 0.5 gives 0.5 / 0.0625 = 8; StopLoose fires each call
        // once time drops below 1/16.
        currentLevel = (int)(time / animationStep);
        if (currentLevel == 0)
        {
            StopLoose();
        }
    }

    public int GeInt()
    {
        // This returns the same value as GetCurrentLevel.
        return currentLevel;
    }
}
