using System;
using UnityEngine;

namespace Vehicles
{
    /// <summary>
    /// Runs one plane engine's states: each state sets the engine sound and the speed the turbine spins up or down to.
    /// </summary>
    public class PlaneEngineStateMachine : MonoBehaviour
    {
        [SerializeField] private Transform turbine;
        [SerializeField] private float maxTurbineSpeed = 1800f;
        [SerializeField] private float turbineAcceleration = 60f;

        private PlaneEngineStateBase currentState;

        public Plane Plane { get; private set; }
        public FmodEvent EngineEvent { get; private set; }
        public float TurbineSpeed { get; set; }
        public float TargetTurbineSpeed { get; set; }
        public float MaxTurbineSpeed => maxTurbineSpeed;

        public void Initialize(Plane plane, FmodEvent engineEvent)
        {
            Plane = plane;
            EngineEvent = engineEvent;
        }

        public void SetState(PlaneEngineStateBase state)
        {
            currentState?.Exit();
            currentState = state;
            currentState.Enter();
        }

        public bool CheckCurrentState(Type stateType) => currentState != null && currentState.GetType() == stateType;

        private void Update()
        {
            TurbineSpeed = Mathf.MoveTowards(TurbineSpeed, TargetTurbineSpeed, turbineAcceleration * Time.deltaTime);
            EngineEvent?.SetParameter(FmodEvent.Parameters.RPM.ToString(), TurbineSpeed / maxTurbineSpeed);
            if (turbine != null)
                turbine.Rotate(0f, 0f, TurbineSpeed * Time.deltaTime);
            currentState?.Update();
        }
    }

    public abstract class PlaneEngineStateBase
    {
        protected readonly PlaneEngineStateMachine stateMachine;

        protected PlaneEngineStateBase(PlaneEngineStateMachine stateMachine)
        {
            this.stateMachine = stateMachine;
        }

        public abstract void Enter();
        public virtual void Update() { }
        public virtual void Exit() { }
    }

    /// <summary>
    /// Engine off: no sound, the turbine winds down.
    /// </summary>
    public class PlaneEngineStateIdle : PlaneEngineStateBase
    {
        public PlaneEngineStateIdle(PlaneEngineStateMachine stateMachine) : base(stateMachine) { }

        public override void Enter()
        {
            stateMachine.TargetTurbineSpeed = 0f;
            stateMachine.EngineEvent?.Stop();
        }
    }

    /// <summary>
    /// Ignition: the sound starts and the turbine spins up to idle speed, where the engine runs at idle (Neutral).
    /// </summary>
    public class PlaneEngineStateStart : PlaneEngineStateBase
    {
        public PlaneEngineStateStart(PlaneEngineStateMachine stateMachine) : base(stateMachine) { }

        public override void Enter()
        {
            stateMachine.EngineEvent?.Play();
            stateMachine.EngineEvent?.SetParameter(FmodEvent.Parameters.Ignition.ToString(), 1f);
            stateMachine.TargetTurbineSpeed = stateMachine.MaxTurbineSpeed * 0.3f;
        }

        public override void Update()
        {
            if (stateMachine.TurbineSpeed >= stateMachine.TargetTurbineSpeed)
                stateMachine.SetState(new PlaneEngineStateNeutral(stateMachine, false));
        }
    }

    /// <summary>
    /// Shut down: the sound plays its stop and the turbine winds down.
    /// </summary>
    public class PlaneEngineStateStop : PlaneEngineStateBase
    {
        public PlaneEngineStateStop(PlaneEngineStateMachine stateMachine) : base(stateMachine) { }

        public override void Enter()
        {
            stateMachine.EngineEvent?.SetParameter(FmodEvent.Parameters.EngineOff.ToString(), 1f);
            stateMachine.TargetTurbineSpeed = 0f;
        }
    }

    /// <summary>
    /// Engine running at idle; immediately puts the turbine at idle speed without the start-up.
    /// </summary>
    public class PlaneEngineStateNeutral : PlaneEngineStateBase
    {
        private readonly bool immediately;

        public PlaneEngineStateNeutral(PlaneEngineStateMachine stateMachine, bool immediately) : base(stateMachine)
        {
            this.immediately = immediately;
        }

        public override void Enter()
        {
            stateMachine.EngineEvent?.Play();
            stateMachine.EngineEvent?.SetParameter(FmodEvent.Parameters.Ignition.ToString(), 1f);
            stateMachine.TargetTurbineSpeed = stateMachine.MaxTurbineSpeed * 0.3f;
            if (immediately)
                stateMachine.TurbineSpeed = stateMachine.TargetTurbineSpeed;
        }
    }

    /// <summary>
    /// Plane landing: engines come in running, slowing from landing thrust to idle.
    /// </summary>
    public class PlaneEngineStateLanding : PlaneEngineStateBase
    {
        public PlaneEngineStateLanding(PlaneEngineStateMachine stateMachine) : base(stateMachine) { }

        public override void Enter()
        {
            stateMachine.EngineEvent?.Play();
            stateMachine.TurbineSpeed = stateMachine.MaxTurbineSpeed * 0.6f;
            stateMachine.TargetTurbineSpeed = stateMachine.MaxTurbineSpeed * 0.3f;
        }
    }

    /// <summary>
    /// Plane departing: thrust up to full speed.
    /// </summary>
    public class PlaneEngineStateDeparture : PlaneEngineStateBase
    {
        public PlaneEngineStateDeparture(PlaneEngineStateMachine stateMachine) : base(stateMachine) { }

        public override void Enter()
        {
            stateMachine.TargetTurbineSpeed = stateMachine.MaxTurbineSpeed;
        }
    }
}
