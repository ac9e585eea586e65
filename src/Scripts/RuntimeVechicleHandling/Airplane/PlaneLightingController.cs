/*
 * Turns named lighting phases into inspector-configured UnityEvents, so the scene decides what
 * each phase does to the lights. In multiplayer, only the server may trigger a phase. It sends an
 * observers RPC that excludes itself and then runs the phase locally, so every peer invokes the
 * event exactly once. In single-player the phase runs locally. The cargo light toggles act
 * directly on Light components, only on the machine that calls them.
 */
using System;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using JalroRen.Scenarios;
using UnityEngine;
using UnityEngine.Events;

public class PlaneLightingController : NetworkBehaviour
{
    /// <summary>
    /// Each value selects one UnityEvent in ExecuteLightActionInternal. EngineOn and EngineOff
    /// share a single handler.
    /// </summary>
    public enum LightAction
    {
        EngineOn,
        EngineOff,
        
        Taxiing,
        FlyOff,
        FlyIn,
        Fly,
        
        Parkiing,

        TaxiingOff,
        Pushback
    }
    
    [SerializeField] private bool startWithEngineOn = true;

    [SerializeField, Header("Engine is on.")]
    private UnityEvent onEngineOn;
    
    [SerializeField, Header("Moving over the airport board.")]
    private UnityEvent onTaxiingStart;
    
    [SerializeField, Header("Taxiing off.")]
    private UnityEvent onTaxiingOff;

    [SerializeField, Header("Fly in.")]
    private UnityEvent onFlyIn;
    
    [SerializeField, Header("Fly off.")]
    private UnityEvent onFlyOff;

    [SerializeField, Header("Fly.")]
    private UnityEvent onFly;

    [SerializeField, Header("Engine is off.")]
    private UnityEvent onEngineOff;
    
    [SerializeField, Header("Start Parkiing")]
    private UnityEvent onParkiingStart;

    [SerializeField, Header("Pushback")]
    private UnityEvent onPushback;

    [Header("Additional: ")]
    [SerializeField] private Light[] frontCargoLights;
    [SerializeField] private Light[] rearCargoLights;

    /// <summary>
    /// Only Taxiing sets this true and only TaxiingOff sets it false. All other actions leave it as
    /// it is.
    /// </summary>
    public bool taxiingLightsOn { get; private set; } = false;

    /// <summary>
    /// A non-server peer in multiplayer returns without doing anything, so clients cannot start
    /// lighting phases themselves.
    /// </summary>
    public void ExecuteLightAction(LightAction action)
    {
        if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
        {
            if (!IsServer)
            {
                return;
            }
            
            ObserverRpcExecuteLightAction(action);
            ExecuteLightActionInternal(action);
            return;
        }
        
        ExecuteLightActionInternal(action);
    }

    /// <summary>
    /// The server is excluded because ExecuteLightAction already runs the action there right after
    /// sending this RPC. Including it would invoke the event twice.
    /// </summary>
    [ObserversRpc(ExcludeServer = true)]
    private void ObserverRpcExecuteLightAction(LightAction action)
    {
        ExecuteLightActionInternal(action);
    }

    /// <summary>
    /// Values outside the listed cases return without invoking any event.
    /// </summary>
    private void ExecuteLightActionInternal(LightAction action)
    {
        switch (action)
        {
            case LightAction.EngineOn:
                EngineToggle(true);
                break;
            case LightAction.EngineOff:
                EngineToggle(false);
                break;
            
            case LightAction.Taxiing:
                Taxiing();
                break;
            case LightAction.FlyOff:
                FlyOff();
                break;
            case LightAction.FlyIn:
                FlyIn();
                break;

            case LightAction.Fly:
                Fly();
                break;
            
            case LightAction.Parkiing:
                Parkiing();
                break;

            case LightAction.TaxiingOff:
                TaxiingOff();
                break;

            case LightAction.Pushback:
                Pushback();
                break;
            default:
                return;
        }
    }

    private void EngineToggle(bool state)
    {
        if (state)
        {
            onEngineOn.Invoke();
            return;
        }
        
        onEngineOff.Invoke();
    }
    
    private void Taxiing()
    {
        onTaxiingStart.Invoke();
        taxiingLightsOn = true;
    }
    
    private void TaxiingOff()
    {
        onTaxiingOff.Invoke();
        taxiingLightsOn = false;
    }

    private void Parkiing()
    {
        onParkiingStart.Invoke();
    }

    private void Pushback()
    {
        onPushback.Invoke();
    }
    
    private void FlyOff()
    {
        onFlyOff.Invoke();
    }

    private void FlyIn()
    {
        onFlyIn.Invoke();
    }

    private void Fly()
    {
        onFly.Invoke();
    }

    /// <summary>
    /// Sets Light.enabled on every light in the array. No RPC is sent, so other peers are not
    /// updated.
    /// </summary>
    public void ToggleFrontCargo(bool state)
    {
        Array.ForEach(frontCargoLights, x => x.enabled = state);
    }
    
    public void ToggleRearCargo(bool state)
    {
        Array.ForEach(rearCargoLights, x => x.enabled = state);
    }

    private void Init()
    {
        if (startWithEngineOn)
        {
            EngineToggle(true);
        }
    }
}
