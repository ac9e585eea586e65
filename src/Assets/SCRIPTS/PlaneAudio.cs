/*
 * Plays the aircraft's sounds through FmodEvent fields set in the Inspector. Most public methods
 * fire a one-shot event at a given Transform's position or at a given point. The APU, thrust
 * reverse, hydraulic pump, cargo door movement and engine events are instead initialized in Awake
 * and then played, stopped or steered by parameters. Two flags report state to other code: whether
 * the APU start-up coroutine is still running, and whether the cargo door sound was last started
 * or stopped. During APU start-up a progress percentage for the given Plane is sent to
 * ScenarioSystem each frame.
 */
using System.Collections;
using static Enums;
using OperationStage = Enums.OperationStage;
using JalroRen.Player;
using JalroRen.Scenarios;
using UnityEngine;

public class PlaneAudio : MonoBehaviour
{
    [SerializeField] private FmodEvent fuelFlapCloseEvent;
    [SerializeField] private FmodEvent fuelFlapOpenEvent;
    [SerializeField] private FmodEvent luggageOpenEvent;
    [SerializeField] private FmodEvent luggageCloseEvent;
    [SerializeField] private FmodEvent gpuFlapOpenEvent;
    [SerializeField] private FmodEvent gpuFlapCloseEvent;
    [SerializeField] private FmodEvent switchesEvent;
    [SerializeField] private FmodEvent paxDoorCloseEvent;
    [SerializeField] private FmodEvent paxDoorOpenEvent;
    
    /// <summary>
    /// APUActivationTime is the start-up span in seconds over which progress is reported.
    /// APUDeactivationTime is the extra wait StopAPUEvent adds after the shutdown parameter is set.
    /// </summary>
    [SerializeField] private FmodEvent APUEvent;
    [SerializeField] private Transform apuAudioPosition;
    [SerializeField] private float APUActivationTime;
    [SerializeField] private float APUDeactivationTime;
    
    [SerializeField] private FmodEvent wheelChockEvent;
    [SerializeField] private FmodEvent cabelConnectionEvent;
    [SerializeField] private FmodEvent cabelDisconnectionEvent;
    [SerializeField] private FmodEvent groundingEvent;

    [SerializeField] private FmodEvent truckTankerRopeConnectToPlaneEvent;
    [SerializeField] private FmodEvent truckTankerRopeDisconnectFromPlaneEvent;

    [SerializeField] private FmodEvent thrustReverseEvent;

    /// <summary>
    /// Indexed directly by GetEngineEvent, so callers must pass an index within the array length
    /// set in the Inspector.
    /// </summary>
    [SerializeField] private FmodEvent[] engineEvents;

    [SerializeField] private FmodEvent hydraulicPumpEvent;
    [SerializeField] private Transform hydraulicPumpAudioPosition;


    [Space]
    [SerializeField] private FmodEvent fuelFlapWingOpenEvent;
    [SerializeField] private FmodEvent fuelFlapWingCloseEvent;
    [SerializeField] private FmodEvent fuelPanelToggleBlockerClickEvent;
    [SerializeField] private FmodEvent fuelPanelToggleClickEvent;
    [SerializeField] private FmodEvent cargoBottomDoorOpenEvent;
    [SerializeField] private FmodEvent cargoBottomDoorCloseEvent;
    [SerializeField] private FmodEvent cargoDoorMoovingEvent;
    /// <summary>
    /// Set by CargoDoorMovingEventStart and cleared by CargoDoorMovingEventStop, so it reflects
    /// those calls rather than what FMOD is currently emitting.
    /// </summary>
    bool cargoDoorMoovingEventIsPlaying;
    public bool GetIsAPUActivationInProcess() { return isAPUActivationInProcess; }
    public bool GetCargoDoorMovingEventIsPlaying() { return cargoDoorMoovingEventIsPlaying; }

    /// <summary>
    /// True from the start of StartAPUEvent until its progress loop ends.
    /// </summary>
    private bool isAPUActivationInProcess;
    
    private void Awake()
    {
        // Every event driven by Play, Stop or SetParameter, plus each engine event, is initialized
        // here before use; the one-shot events are not.
        APUEvent.Initialize();
        thrustReverseEvent.Initialize();
        hydraulicPumpEvent.Initialize();
        cargoDoorMoovingEvent.Initialize();
        
        foreach (var fmodEvent in engineEvents)
        {
            fmodEvent.Initialize();
        }
    }

    public void CabelConnectionEvent(Transform t)
    {
        cabelConnectionEvent.PlayOneShoot(t.position);
    }
    
    public void CabelDisconnectionEvent(Transform t)
    {
        cabelDisconnectionEvent.PlayOneShoot(t.position);
    }

    public void FuelFlapCloseEvent(Transform t)
    {
        fuelFlapCloseEvent.PlayOneShoot(t.position);
    }
    
    public void WheelChockEvent(Transform t)
    {
        wheelChockEvent.PlayOneShoot(t.position);
    }
    
    public void FuelFlapOpenEvent(Transform t)
    {
        fuelFlapOpenEvent.PlayOneShoot(t.position);
    }
    
    public void LuggageOpenEvent(Transform t)
    {
        luggageOpenEvent.PlayOneShoot(t.position);
    }

    public void LuggageCloseEvent(Transform t)
    {
        luggageCloseEvent.PlayOneShoot(t.position);
    }

    public void GpuFlapOpenEvent(Transform t)
    {
        gpuFlapOpenEvent.PlayOneShoot(t.position);
    }

    public void GpuFlapCloseEvent(Transform t)
    {
        gpuFlapCloseEvent.PlayOneShoot(t.position);
    }

    public void SwitchesEvent(Transform t)
    {
        switchesEvent.PlayOneShoot(t.position);
    }
    
    public void DoorCloseEvent(Transform t)
    {
        paxDoorCloseEvent.PlayOneShoot(t.position);
    }

    public void DoorOpenEvent(Transform t)
    {
        paxDoorOpenEvent.PlayOneShoot(t.position);
    }

    public void GroundingAttachEvent(Transform t)
    {
        groundingEvent.PlayOneShoot(t.position);
    }

    /// <summary>
    /// Uses the same groundingEvent as GroundingAttachEvent, so attaching and detaching play the
    /// same sound.
    /// </summary>
    public void GroundingDetachEvent(Transform t)
    {
        groundingEvent.PlayOneShoot(t.position);
    }

    public void FuelPanelToggleClickEvent(Transform t)
    {
        fuelPanelToggleClickEvent.PlayOneShoot(t.position);
    }
    
    public void FuelPanelToggleBlockerClickEvent(Transform t)
    {
        fuelPanelToggleBlockerClickEvent.PlayOneShoot(t.position);
    }

    public void FuelFlapWingOpenEvent(Transform t)
    {
        fuelFlapWingOpenEvent.PlayOneShoot(t.position);
    }

    public void FuelFlapWingCloseEvent(Transform t)
    {
        fuelFlapWingCloseEvent.PlayOneShoot(t.position);
    }

    public void CargoBottomDoorOpenEvent(Transform t)
    {
        cargoBottomDoorOpenEvent.PlayOneShoot(t.position);
    }

    public void CargoBottomDoorCloseEvent(Transform t)
    {
        cargoBottomDoorCloseEvent.PlayOneShoot(t.position);
    }

    /// <summary>
    /// Attaches the door sound to the given transform and sets parameter first to 1.
    /// CargoDoorMovingEventStop reverses only that parameter.
    /// </summary>
    public void CargoDoorMovingEventStart(Transform t)
    {   
        cargoDoorMoovingEvent.AttachToTransfrom(t);
        cargoDoorMoovingEvent.Play();
        cargoDoorMoovingEvent.SetParameter(FmodEvent.Parameters.first.ToString(), 1f);
        cargoDoorMoovingEventIsPlaying = true;
    }

    [ContextMenu("CargoDoorMovingEventStart_Test")]
    private void CargoDoorMovingEventStart_Test()
    {
        CargoDoorMovingEventStart(PlayerManager.GetInstance().transform);
    }

    /// <summary>
    /// Does not call Stop. It only sets parameter first back to 0 and clears the flag.
    /// </summary>
    public void CargoDoorMovingEventStop()
    {   
        cargoDoorMoovingEvent.SetParameter(FmodEvent.Parameters.first.ToString(), 0f);
        cargoDoorMoovingEventIsPlaying = false;
    }

    [ContextMenu("CargoDoorMovingEventStop_Test")]
    private void CargoDoorMovingEventStop_Test()
    {
        CargoDoorMovingEventStop();
    }

    /// <summary>
    /// Sends the enum member's name as the FMOD parameter name, so enum names must match the
    /// event's parameter names.
    /// </summary>
    public void CargoDoorMovingEventSetParameter(FmodEvent.Parameters parameter, float value)
    {   
        cargoDoorMoovingEvent.SetParameter(parameter.ToString(), value);
    }

    public void PlayTruckTankerHoseConnectToPlaneEvent(Vector3 position)
    {
        truckTankerRopeConnectToPlaneEvent.PlayOneShoot(position);
    }

    public void PlayTruckTankerHoseDisconnectFromPlaneEvent(Vector3 position)
    {
        truckTankerRopeDisconnectFromPlaneEvent.PlayOneShoot(position);
    }
    
    public void PlayThrustReverseEvent()
    {
        thrustReverseEvent.AttachToTransfrom(transform);
        thrustReverseEvent.Play();
    }

    /// <summary>
    /// Must be run with StartCoroutine. StartingSound is set to 1 when ignoreStartingAudio is true
    /// and 0 otherwise, and first is set to 1 before playing at apuAudioPosition. If
    /// ignoreStartingAudio is true, or APUActivationTime is 0, no progress is sent and the flag
    /// clears in the same frame.
    /// </summary>
    public IEnumerator StartAPUEvent(bool ignoreStartingAudio, Plane plane)
    {
        isAPUActivationInProcess = true;

        APUEvent.SetParameter(FmodEvent.Parameters.StartingSound.ToString(), ignoreStartingAudio ? 1 : 0);
        APUEvent.SetParameter(FmodEvent.Parameters.first.ToString(), 1);
        APUEvent.AttachToTransfrom(apuAudioPosition);
        APUEvent.Play();

        var currentAPUActivationTime = 0f;
        while (!ignoreStartingAudio && currentAPUActivationTime < APUActivationTime)
        {
            currentAPUActivationTime += Time.deltaTime;
            // Time is added before the send, so the first report is already above 0 and the last
            // can reach or pass 100.
            ScenarioSystem.GetInstance().SendEvent(plane, OperationStage.APU_Enabling, CalculateAPUActivationPercent(currentAPUActivationTime));

            yield return new WaitForEndOfFrame();
        }

        isAPUActivationInProcess = false;
    }
    
    /// <summary>
    /// Waits delay seconds, sets first to 0, then waits APUDeactivationTime more. A caller yielding
    /// on this coroutine resumes only after both waits.
    /// </summary>
    public IEnumerator StopAPUEvent(float delay)
    {   
        yield return ShutDownApuCoroutine(delay);
        yield return new WaitForSeconds(APUDeactivationTime);
    }
    
    private IEnumerator ShutDownApuCoroutine(float delay)
    {
        yield return new WaitForSeconds(delay);
        APUEvent.SetParameter(FmodEvent.Parameters.first.ToString(), 0f);
    }
    
    /// <summary>
    /// Floors elapsed/total as a percentage. With APUActivationTime 4, 1.03 s gives 1.03 / 4 * 100
    /// = 25.75, floored to 25, and 4.01 s gives 100.
    /// </summary>
    private int CalculateAPUActivationPercent(float currentAPUActivationTime)
    {
        return Mathf.FloorToInt(currentAPUActivationTime / APUActivationTime * 100);
    }
    
    /// <summary>
    /// Calls Stop at once, without the delayed parameter change that StopAPUEvent makes.
    /// </summary>
    public void StopAPUEventImmediately()
    {
        APUEvent.Stop();
    }

    public void StartHydraulicPumpEvent()
    {
        hydraulicPumpEvent.AttachToTransfrom(hydraulicPumpAudioPosition);
        hydraulicPumpEvent.Play();
    }
    
    public void StopHydraulicPumpEvent()
    {
        hydraulicPumpEvent.Stop();
    }
    
    public FmodEvent GetEngineEvent(int index)
    {
        return engineEvents[index];
    }
}
