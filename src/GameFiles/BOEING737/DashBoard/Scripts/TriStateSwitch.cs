/*
 * A three-position knob with states -1, 0 and 1, stepped by separate left and right click
 * interactions and guarded by an open/closed toggle. The knob turns only while
 * openClosedSwitch.IsActiveClick() is false, and the toggle can be used only while the knob is at
 * 0. Each knob move fires the UnityEvent for the new state and plays a switch sound at the clicked
 * part. Opening or closing the toggle drives the switch visualization and, when a PlaneTanker is
 * found, its IsOpen flag. ChangeState steps the knob back and forth through all three states.
 */
using UnityEngine;
using UnityEngine.Events;

public class TriStateSwitch : MonoBehaviour, IIntiger
{
    public int CurrentState { get; private set; }

    [SerializeField] private UnityEvent onNegative;
    [SerializeField] private UnityEvent onNeutral;
    [SerializeField] private UnityEvent onPositive;
    [SerializeField] private SingleInteraction leftInteraction;
    [SerializeField] private SingleInteraction rightInteraction;
    [SerializeField] private ToggleInteraction openClosedSwitch;
    [SerializeField] private SwitchVisualization switchVisualization;
    [SerializeField] private PlaneAudio planeAudio;
    [SerializeField] private Transform buttonsAudioSource;

    private PlaneTanker planeTanker;
    /// <summary>
    /// Step used by ChangeState. It flips at each end, so from the default state 0 repeated calls
    /// go 1, 0, -1, 0, 1. RotateLeft and RotateRight also flip it when they reach an end.
    /// </summary>
    private int direction = 1;

    private void Awake()
    {
        planeTanker = GetComponent<PlaneTanker>();

        // Both knobs share KnobCondition, so neither turns while the open/closed switch reports an
        // active click.
        leftInteraction.SetClickAction(LeftKnob);
        leftInteraction.SetCondition(KnobCondition);

        rightInteraction.SetClickAction(RightKnob);
        rightInteraction.SetCondition(KnobCondition);

        openClosedSwitch.SetOpenClickAction(OpenSwitch);
        openClosedSwitch.SetCloseClickAction(CloseSwitch);
        openClosedSwitch.SetCondition(OpenClosedCondition);
    }


    private void OpenSwitch(Character character, Interactable.ForceInteractionData forceInteractionData)
    {
        switchVisualization.TurnOn();

        // GetComponent in Awake looks for a PlaneTanker only on this same GameObject; without one,
        // only the visual and the sound change.
        if (planeTanker != null)
        {
            planeTanker.IsOpen = true;
        }

        planeAudio.SwitchesEvent(buttonsAudioSource);
    }

    private void CloseSwitch(Character character, Interactable.ForceInteractionData forceInteractionData)
    {
        switchVisualization.TurnOff();

        if (planeTanker != null)
        {
            planeTanker.IsOpen = false;
        }

        planeAudio.SwitchesEvent(buttonsAudioSource);
    }

    private bool OpenClosedCondition(Character character)
    {
        // The switch can be opened or closed only with the knob at 0. Otherwise a popup explains
        // why and the click is refused.
        if (CurrentState == 0) return true;
        JalroRen.UI.InteractionPopupsManager.Instance.ShowPopup(Enums.PopUpText.FUEL_KNOB_MUST_BE_NEUTRAL.ToString(), 2);
        return false;
    }

    public void ChangeState()
    {
        CurrentState += direction;

        if (CurrentState == -1)
        {
            onNegative.Invoke();
            direction = 1;
        }
        else if (CurrentState == 0)
        {
            onNeutral.Invoke();
        }
        else if (CurrentState == 1)
        {
            onPositive.Invoke();
            direction = -1;
        }
    }

    public void RotateLeft()
    {
        // Already at -1, so it returns without changing state, firing events or touching
        // direction.
        if (CurrentState == -1)
        {
            return;
        }

        CurrentState += -1;

        if (CurrentState == -1)
        {
            onNegative.Invoke();
            direction = 1;
        }
        else if (CurrentState == 0)
        {
            onNeutral.Invoke();
        }
        else if (CurrentState == 1)
        {
            onPositive.Invoke();
            direction = -1;
        }
    }

    public void RotateRight()
    {
        if (CurrentState == 1)
        {
            return;
        }

        CurrentState += 1;

        if (CurrentState == -1)
        {
            onNegative.Invoke();
            direction = 1;
        }
        else if (CurrentState == 0)
        {
            onNeutral.Invoke();
        }
        else if (CurrentState == 1)
        {
            onPositive.Invoke();
            direction = -1;
        }
    }

    void LeftKnob(Character character, Interactable.ForceInteractionData forceInteractionData)
    {
        RotateLeft();
        planeAudio.SwitchesEvent(leftInteraction.transform);
    }

    void RightKnob(Character character, Interactable.ForceInteractionData forceInteractionData)
    {
        RotateRight();
        planeAudio.SwitchesEvent(rightInteraction.transform);
    }

    bool KnobCondition(Character character)
    {

        if (!openClosedSwitch.IsActiveClick())
            return true;

        JalroRen.UI.InteractionPopupsManager.Instance.ShowPopup(Enums.PopUpText.FUEL_SWITCH_MUST_BE_CLOSED.ToString(), 2);
        return false;
    }

    /// <summary>
    /// Exposes the state (-1, 0 or 1) through IIntiger.
    /// </summary>
    public int GeInt()
    {
        return CurrentState;
    }
}
