/*
 * Thin front end over a PlaneEngineStateMachine. Each method installs a newly created state
 * object, and Initialize must run first so the machine knows its plane and sound event.
 * ToggleTurbine is a coroutine: a caller that yields on it resumes only after the configured start
 * or stop delay has passed.
 */
using System.Collections;
using UnityEngine;
using Vehicles;

public class PlaneEngine : MonoBehaviour
{
    [SerializeField] private PlaneEngineStateMachine stateMachine;
    
    [SerializeField] private float waitTimeAfterEngineActivation = 93;

    [SerializeField] private float waitTimeAfterEngineDeactivation = 48;

    public void Initialize(Plane plane, FmodEvent engineEvent)
    {
        stateMachine.Initialize(plane, engineEvent);
    }

    /// <summary>
    /// With true it enters the start state and then waits waitTimeAfterEngineActivation seconds, 93
    /// by default. With false it enters the stop state and waits 48 seconds by default.
    /// </summary>
    public IEnumerator ToggleTurbine(bool value)
    {
        if (value)
        {
            stateMachine.SetState(new PlaneEngineStateStart(stateMachine));
            yield return new WaitForSeconds(waitTimeAfterEngineActivation);
        }
        else
        {
            stateMachine.SetState(new PlaneEngineStateStop(stateMachine));
            yield return new WaitForSeconds(waitTimeAfterEngineDeactivation);
        }
    }

    public void SetNeutralStateImmediately()
    {
        stateMachine.SetState(new PlaneEngineStateNeutral(stateMachine, true));
    }

    public void SetIdleStateImmediately()
    {
        stateMachine.SetState(new PlaneEngineStateIdle(stateMachine));
    }

    public void SetLandingState()
    {
        stateMachine.SetState(new PlaneEngineStateLanding(stateMachine));
    }
    
    /// <summary>
    /// Departure is only allowed from the neutral state. From any other state the call is ignored.
    /// </summary>
    public void SetDepartureState()
    {
        if (!stateMachine.CheckCurrentState(typeof(PlaneEngineStateNeutral)))
        {
            return;
        }
        stateMachine.SetState(new PlaneEngineStateDeparture(stateMachine));
    }
}
