/*
 * Runs a ground power unit that is also a drivable vehicle, with a control panel and power cables.
 * Awake wires the panel buttons and the two rope interactions to handlers. The handlers then step
 * through a sequence of battery on, holding start to crank the engine, run, and DC output, showing
 * and hiding buttons as they go. Along the way the handlers move the panel gauges, play audio and
 * power the connected plane. The shared state is dcOutput, dcOutputRight, engineEnabled,
 * connectedPlane and several coroutine handles. isGPUHitzinger selects a simpler variant: it has
 * fewer gauges, its engine goes straight to running after cranking, and its two DC outputs are
 * tied to the left and right ropes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JalroRen.Ropes;
using NWH.VehiclePhysics2;
using NWH.VehiclePhysics2.Modules.Trailer;
using UnityEngine;
using UnityEngine.Serialization;

using JalroRen.Vehicles;

public class GPU : MonoBehaviour, IVehicle, IAnimationReceiver, IRopeContainer
{
	/// <summary>
	/// Seconds the crank lasts. StartingEngineCoroutine adds frame time until it reaches this
	/// value, then calls StartEngine.
	/// </summary>
	[SerializeField] private float startingEngineDuration = 3f;

	/// <summary>
	/// Seconds for the countdown label and for the temperature and oil gauge ramps. With 15, the
	/// temperature gauge reaches 175 only at the end of the 15 seconds.
	/// </summary>
	[SerializeField] private float gpuActivationTime = 15f;

	public const float MaxDistanceToConnectGPU = 20f;
	/// <summary>
	/// Null while no plane is connected; IsAvaible is true in that state.
	/// </summary>
	private Plane connectedPlane;

	[SerializeField] private TMPro.TMP_Text gpuActivationTimeLabel;
	[SerializeField] private GameObject gpuActivationTimeCanvas;

	/// <summary>
	/// Written by IncreaseTemp as the gauge ramps; IsEngineTempCorrect compares it against 90.
	/// </summary>
	[SerializeField] private FloatValue engineTemp;
	/// <summary>
	/// Sampled with elapsed cranking seconds, not a 0–1 fraction, so its time axis should span
	/// startingEngineDuration.
	/// </summary>
	[SerializeField] private AnimationCurve rpmDuringStartingCurve;
	[SerializeField] private Collider startingEngineBtnCollider;
	[SerializeField] private BoxCollider runEngineTrigger;
	[SerializeField] private BoxCollider stopBatteryTrigger;

	[SerializeField] private GPUAudio gpuAudio;

	[SerializeField] private Transform funTransform;

	[SerializeField] private ToggleInteraction panelInteraction;
	[SerializeField] private Animator panelAnimator;
	[SerializeField] private GPUPanel gpuPanel;
	[SerializeField] private GameObject panelButtons;

	[SerializeField, Space] private RopeBase leftRope;

	[SerializeField] private RopeBase rightRope;

	public bool IsPanelOpened { get; private set; }
	public bool IsAvaible => !connectedPlane;


	[SerializeField, Space] private SingleInteraction stopBatteryButton;
	[SerializeField] private SingleInteraction startBatteryButton;
	[SerializeField] private SingleInteraction startEngineButton;
	[SerializeField] private SingleInteraction runEngineButton;
	[SerializeField] private SingleInteraction dCOutputStartButton;
	[SerializeField] private SingleInteraction dCOutputStopButton;
	[SerializeField] private SingleInteraction dCOutputStartButtonRight;
	[SerializeField] private SingleInteraction dCOutputStopButtonRight;
	[SerializeField] private SingleInteraction idleEngineButton;
	[SerializeField] private SingleInteraction emergencyStopButton;

	[SerializeField, Space] private ToggleInteraction leftRopeInteraction;

	[SerializeField] private ToggleInteraction rightRopeInteraction;

	/// <summary>
	/// Selects the variant: it changes which panel parts are animated and how cranking, running and
	/// the DC outputs behave.
	/// </summary>
	[SerializeField, Space] private bool isGPUHitzinger;

	/// <summary>
	/// Non-null only while cranking is in progress; StopStartingEngine relies on this to decide
	/// whether there is anything to interrupt.
	/// </summary>
	private Coroutine startingEngineCoroutine;
	private bool dcOutput;
	private bool dcOutputRight;
	/// <summary>
	/// Seconds elapsed in the current crank; reset to 0 on every StartStartingEngine.
	/// </summary>
	private float startingEngineProcess;
	/// <summary>
	/// True from StartEngine until IdleEngine; it decides whether the start button is hidden on
	/// release and whether SaveCurrentPanelState re-shows the run button.
	/// </summary>
	private bool engineEnabled;

	/// <summary>
	/// The countdown coroutine; it is cleared by StopGpuActivationTimer or by TimerCoroutine itself
	/// when it finishes.
	/// </summary>
	private Coroutine gpuActivationCoroutine;

	private Coroutine tempClockIncreasingCoroutine;

	private Coroutine oilClockIncreasingCoroutine;

	/// <summary>
	/// Set by animation events while the panel flap moves; PanelCondition refuses all panel buttons
	/// while it is true.
	/// </summary>
	private bool isGpuPanelAnimationInProgress;
	
	/// <summary>
	/// Both events start with an empty handler, so raising them with no subscribers does not throw.
	/// </summary>
	public event Action onDCOutputON = () => { };
	public event Action onDCOutputOff = () => { };

	/// <summary>
	/// The trigger names are hashed once and shared by all instances instead of being hashed on
	/// every open or close.
	/// </summary>
	private static readonly int OpenHash = Animator.StringToHash("Open");

	private static readonly int CloseHash = Animator.StringToHash("Close");

	private NWH.VehiclePhysics2.VehicleController nwhVehicleController;
	private JalroRen.Vehicles.NWH_VehicleControllerAddon nwhVehicleControllerAddon;

	public bool GetDCOutput()
	{ return dcOutput; }

	public Plane GetPlane()
	{ return connectedPlane; }

	/// <summary>
	/// On the Hitzinger variant each output counts only through its own cable: dcOutput pairs with
	/// leftRope and dcOutputRight with rightRope. For example, if dcOutput is true, the left rope
	/// is unplugged and the right output is off, the result is false. The other variant looks only
	/// at dcOutput.
	/// </summary>
	public bool HasOutputOnConnectedCable()
	{
		if (isGPUHitzinger)
		{
			if (dcOutput && leftRope.GetConnected())
			{
				return true;
			}
			else if (dcOutputRight && rightRope.GetConnected())
			{
				return true;
			}

			return false;
		}

		return dcOutput;
	}

	/// <summary>
	/// With the 0–175 ramp over 15 seconds, the temperature passes 90 after about 90/175 × 15 ≈ 7.7
	/// seconds.
	/// </summary>
	public bool IsEngineTempCorrect() => engineTemp.Value >= 90f;

	/// <summary>
	/// Binds every handler once. The null-conditional members are those a variant may leave
	/// unassigned; the others must be assigned or Awake throws. Nearly every panel button shares
	/// PanelCondition, so they react only when the character's hands are empty and the flap is not
	/// moving.
	/// </summary>
	private void Awake()
	{
		nwhVehicleController = GetComponent<NWH.VehiclePhysics2.VehicleController>();
		nwhVehicleControllerAddon = GetComponent<NWH_VehicleControllerAddon>();
		panelInteraction?.SetOpenAction(PanelOpen);
		panelInteraction?.SetCloseAction(PanelClose);
		panelInteraction?.SetCondition(PanelCondition);
		stopBatteryButton.SetClickAction(StopBatteryClicked);
		stopBatteryButton.SetCondition(PanelCondition);
		startBatteryButton.SetClickAction(StartBatteryClicked);
		startEngineButton.SetClickActionDown(StartEngineDownAction);
		startEngineButton.SetClickActionUp(StartEngineUpAction);
		runEngineButton?.SetClickAction(RunEngineClicked);
		startBatteryButton.SetCondition(PanelCondition);
		startEngineButton.SetCondition(PanelCondition);
		runEngineButton?.SetCondition(PanelCondition);

		dCOutputStartButton.SetClickAction(DCOutputStartClicked);
		dCOutputStartButton.SetCondition(PanelCondition);
		dCOutputStopButton.SetClickAction(DCOutputStopClicked);
		dCOutputStopButton.SetCondition(PanelCondition);

		dCOutputStartButtonRight?.SetClickAction(DCOutputStartClickedRight);
		dCOutputStartButtonRight?.SetCondition(PanelCondition);
		dCOutputStopButtonRight?.SetClickAction(DCOutputStopClickedRight);
		dCOutputStopButtonRight?.SetCondition(PanelCondition);
		emergencyStopButton?.SetClickAction(EmergencyStopClicked);
		emergencyStopButton?.SetCondition(PanelCondition);
		idleEngineButton?.SetClickAction(IdleEngineClicked);
		idleEngineButton?.SetCondition(PanelCondition);

		leftRopeInteraction.SetOpenAction(PickUpLeftRope);
		leftRopeInteraction.SetCloseAction(PutDownLeftRope);
		leftRopeInteraction.SetCondition(LeftRopeCondition);
		rightRopeInteraction.SetOpenAction(PickUpRightRope);
		rightRopeInteraction.SetCloseAction(PutDownRightRope);
		rightRopeInteraction.SetCondition(RightRopeCondition);
	}

	/// <summary>
	/// Freeze and unfreeze use the PlayerNearGPUPlug reason. Picking up a rope freezes the vehicle
	/// and putting it back unfreezes it, but only on the local-character path.
	/// </summary>
	private void FreezeVehicle()
		=> nwhVehicleControllerAddon.FreezeVehicle(NWH.VehiclePhysics2.VehicleController.VehicleFreezingType.PlayerNearGPUPlug);
	
	private void UnfreezeVehicle()
		=> nwhVehicleControllerAddon.UnfreezeVehicle(NWH.VehiclePhysics2.VehicleController.VehicleFreezingType.PlayerNearGPUPlug);

	/// <summary>
	/// Registers with the vehicle manager (OnDestroy removes it) and hides the countdown until the
	/// engine starts.
	/// </summary>
	private void Start()
	{
		VehicleManager.GetInstance().AddVehicle(this);
		gpuActivationTimeCanvas.SetActive(false);
	}

	public void OnDestroy()
	{
		VehicleManager.GetInstance().RemoveVehicle(this);
	}

	/// <summary>
	/// Attaches the rope to the character if character is present, or sends the information about picking up the rope
	/// to other clients.
	/// The character is null, when the rope is picked after sometime the character disconnected.
	/// </summary>
	private void PickUpRope(Enums.Direction direction, Character character,
		Interactable.ForceInteractionData forceInteractionData)
	{
		// For a direction other than Left or Right, rope stays null and is passed on as null.
		RopeBase rope = null;
		switch (direction)
		{
			case Enums.Direction.Left:
				rope = leftRope;
				AudioManager.GetInstance().PlayOneShoot(Enums.Audio.TakeGPUCable, leftRope.transform.position);
				break;
			case Enums.Direction.Right:
				AudioManager.GetInstance().PlayOneShoot(Enums.Audio.TakeGPUCable, rightRope.transform.position);
				rope = rightRope;
				break;
		}

		// If the character is present the rope is handed over locally; otherwise the pickup is
		// replayed through the network avatar in the forced-interaction data.
		if (character != null)
		{
			character.PickUpRope(rope, true);
			FreezeVehicle();
		}
		else
		{
			forceInteractionData.PlayerNetworkAvatar.ClientPickUpRope(rope, true);
		}
	}

	/// <summary>
	/// Puts back the rope if character is present, or sends the information about putting back the rope to other clients.
	/// The character is null, when the rope is put back after sometime the character disconnected.
	/// </summary>
	private void PutDownRope(Enums.Direction direction, Character character,
		Interactable.ForceInteractionData forceInteractionData)
	{
		switch (direction)
		{
			case Enums.Direction.Left:
				AudioManager.GetInstance().PlayOneShoot(Enums.Audio.PutDownGPUCable, leftRope.transform.position);
				break;
			case Enums.Direction.Right:
				AudioManager.GetInstance().PlayOneShoot(Enums.Audio.PutDownGPUCable, rightRope.transform.position);
				break;
		}

		if (character != null)
		{
			character.PutBackRope();
			UnfreezeVehicle();
		}
		else
		{
			forceInteractionData.PlayerNetworkAvatar.ClientPutBackRope();
		}
	}

	private void PickUpLeftRope(Character character, Interactable.ForceInteractionData forceInteractionData)
	{ PickUpRope(Enums.Direction.Left, character, forceInteractionData); }

	private void PickUpRightRope(Character character, Interactable.ForceInteractionData forceInteractionData)
	{ PickUpRope(Enums.Direction.Right, character, forceInteractionData); }

	private void PutDownLeftRope(Character character, Interactable.ForceInteractionData forceInteractionData)
	{ PutDownRope(Enums.Direction.Left, character, forceInteractionData); }

	private void PutDownRightRope(Character character, Interactable.ForceInteractionData forceInteractionData)
	{ PutDownRope(Enums.Direction.Right, character, forceInteractionData); }

	/// <summary>
	/// True in two cases: to pick up, when the interaction is inactive and the character holds no
	/// rope and no other object; to put back, when the interaction is active and the held rope is
	/// this left rope. A character holding the right rope therefore cannot toggle the left one.
	/// </summary>
	private bool LeftRopeCondition(Character character)
	{
		if ((!leftRopeInteraction.IsActive() && !character.IsHasRope() && !character.HasPickupObject()) ||
		    (leftRopeInteraction.IsActive() && character.IsHasRope() &&
		     character.GetCurrentHeldRope().Equals(leftRope)))
		{
			return true;
		}

		return false;
	}

	private bool RightRopeCondition(Character character)
	{
		if ((!rightRopeInteraction.IsActive() && !character.IsHasRope() && !character.HasPickupObject()) ||
		    (rightRopeInteraction.IsActive() && character.IsHasRope() &&
		     character.GetCurrentHeldRope().Equals(rightRope)))
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Starts the hum. On the non-Hitzinger variant it pops the stop button out, latches the start
	/// button and, through LightUp, turns on the lamps and gauges after a 0.35 second delay.
	/// </summary>
	public void StartBattery()
	{
		gpuAudio.HumEvent.Play(transform);
		gpuAudio.HumEvent.AttachToTransfrom(transform);
		gpuAudio.HumEvent.SetParameter("Pressed", 1f);

		if (!isGPUHitzinger)
		{
			gpuPanel.BatteryStopBtn.PushOut();
			gpuPanel.BatteryStartBtn.PushAndStay();

			StartCoroutine(LightUp());
		}
		else
		{
			gpuPanel.BatteryStartBtn.PushAndStay();
		}
		
	}

	/// <summary>
	/// Stops the hum and fan and drops the engine sound. The non-Hitzinger variant animates its
	/// lamps and gauges down; the Hitzinger variant instead interrupts any crank in progress. Both
	/// variants stop the countdown and the gauge ramps and hide the emergency stop.
	/// </summary>
	public void StopBattery()
	{
		gpuAudio.HumEvent.Stop();
		gpuAudio.EngineEvent.SetParameter("FastSlow", 1f);
		gpuAudio.FunEvent.SetParameter("Pressed", 0f);


		if (!isGPUHitzinger)
		{
			gpuPanel.BatteryStopBtn.PushAndStay();
			StartCoroutine(CloseUpLamps());
		}
		else
		{
			StopStartingEngine();
		}
		
		gpuPanel.BatteryStartBtn.PushOut();
		emergencyStopButton?.gameObject.SetActive(false);
		StopGpuActivationTimer();
	}

	public void StartStartingEngine()
	{
		if (!isGPUHitzinger)
		{
			gpuPanel.EngineStartBtn.PushAndStay();
		}
		else
		{
			gpuPanel.EngineStartBtn.Push();
		}

		// Resetting progress and stopping any previous crank makes a second press start a full
		// crank rather than run two at once.
		startingEngineProcess = 0f;
		if (startingEngineCoroutine != null)
		{
			StopCoroutine(startingEngineCoroutine);
		}

		startingEngineCoroutine = StartCoroutine(StartingEngineCoroutine());
	}

	/// <summary>
	/// Each frame it adds frame time and sets the RPM pointer from the curve. Once more than 0.5
	/// seconds have passed, the engine sound starts; the flag makes that happen only once. The
	/// handle is cleared before StartEngine, so a later StopStartingEngine finds nothing to
	/// interrupt.
	/// </summary>
	private IEnumerator StartingEngineCoroutine()
	{
		bool properClickingTime = false;
		while (startingEngineProcess < startingEngineDuration)
		{
			yield return new WaitForEndOfFrame();
			startingEngineProcess += Time.deltaTime;
			if (startingEngineProcess > 0.5f && !properClickingTime)
			{
				gpuAudio.EngineEvent.AttachToTransfrom(transform);
				gpuAudio.EngineEvent.SetParameter("Pressed", 1f);
				gpuAudio.EngineEvent.SetParameter("FastSlow", 0f);
				gpuAudio.EngineEvent.Play(transform);

				properClickingTime = true;
			}


			gpuPanel.RpmClock?.UpdatePointer(rpmDuringStartingCurve.Evaluate(startingEngineProcess));
		}

		startingEngineCoroutine = null;

		StartEngine();
		gpuPanel.EngineStartBtn.PushOut();
	}

	/// <summary>
	/// Does nothing unless cranking is in progress. If the button is released before 0.5 seconds,
	/// the engine sound has not started yet, so it is played here with Pressed 0 and FastSlow 1;
	/// otherwise FastSlow is set to 2. The non-Hitzinger variant then eases RPM to 0 over 0.5
	/// seconds.
	/// </summary>
	private void StopStartingEngine()
	{
		if (startingEngineCoroutine != null)
		{
			if (startingEngineProcess < 0.5f)
			{
				gpuAudio.EngineEvent.Play(transform);
				gpuAudio.EngineEvent.SetParameter("Pressed", 0f);
				gpuAudio.EngineEvent.SetParameter("FastSlow", 1f);
			}
			else
			{
				gpuAudio.EngineEvent.SetParameter("FastSlow", 2f);
			}

			StopCoroutine(startingEngineCoroutine);
			startingEngineCoroutine = null;
			if (!isGPUHitzinger)
			{
				LeanTween.value(gpuPanel.RpmClock.Value, 0f, 0.5f)
					.setOnUpdate((float val) => { gpuPanel.RpmClock.UpdatePointer(val); });
			}
			
			if (!isGPUHitzinger)
			{
				gpuPanel.EngineStartBtn.PushOut();
			}
		}
	}

	/// <summary>
	/// Marks the engine on, starts the fan and the countdown.
	/// </summary>
	private void StartEngine()
	{
		engineEnabled = true;
		gpuAudio.FunEvent.Play(funTransform);
		gpuAudio.FunEvent.AttachToTransfrom(funTransform);
		gpuAudio.FunEvent.SetParameter("Pressed", 1f);
		StartGpuActivationTimer();

		if (!isGPUHitzinger)
		{
			// On this variant the player must press run next; meanwhile temperature and oil ramp
			// over gpuActivationTime and volts tween from 24 to 28.
			runEngineButton.gameObject.SetActive(true);

			tempClockIncreasingCoroutine = StartCoroutine(ValueIncreasing(gpuActivationTime, IncreaseTemp));
			oilClockIncreasingCoroutine = StartCoroutine(ValueIncreasing(gpuActivationTime, IncreaseOil));

			gpuPanel.VoltLowLamp.Toggle(false);
			LeanTween.value(24f, 28f, 0.5f)
				.setOnUpdate((float val) => { gpuPanel.VoltsClock.UpdatePointer(val); });
		}
		else
		{
			// The Hitzinger variant runs at once. RunEngine hides the stop battery button, so the
			// next line must follow to re-show it.
			RunEngineClicked(null, new Interactable.ForceInteractionData());
			stopBatteryButton.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Calls the action with the elapsed fraction, starting at 0. The loop exits as soon as elapsed
	/// time exceeds activationTime, so the last value can fall just short of 1. For example, with
	/// 15 seconds, a call at 14.99 passes 0.9993, and the step to 15.01 ends the loop without
	/// another call.
	/// </summary>
	private IEnumerator ValueIncreasing(float activationTime, Action<float> action)
	{
		float deltaTime = 0;
		while (deltaTime <= activationTime)
		{
			action(Mathf.Clamp01(deltaTime / activationTime));

			deltaTime += Time.deltaTime;

			yield return null;
		}
	}

	private void UpdateGpuActivationTimeLabel(int value)
	{
		gpuActivationTimeLabel.text = value.ToString();
	}

	/// <summary>
	/// Restarting stops any earlier countdown, so only one coroutine writes the label.
	/// </summary>
	private void StartGpuActivationTimer()
	{
		if (gpuActivationCoroutine != null)
		{
			StopCoroutine(gpuActivationCoroutine);
		}

		gpuActivationTimeCanvas.SetActive(true);
		gpuActivationCoroutine =
			StartCoroutine(TimerCoroutine(gpuActivationTime, UpdateGpuActivationTimeLabel));
	}

	/// <summary>
	/// Stops the countdown and both gauge ramps, clears their handles, hides the canvas and resets
	/// the label to 0.
	/// </summary>
	private void StopGpuActivationTimer()
	{
		if (gpuActivationCoroutine != null)
		{
			StopCoroutine(gpuActivationCoroutine);
		}

		if (oilClockIncreasingCoroutine != null)
		{
			StopCoroutine(oilClockIncreasingCoroutine);
		}

		if (tempClockIncreasingCoroutine != null)
		{
			StopCoroutine(tempClockIncreasingCoroutine);
		}

		gpuActivationCoroutine = null;
		oilClockIncreasingCoroutine = null;
		tempClockIncreasingCoroutine = null;

		gpuActivationTimeCanvas.SetActive(false);
		gpuActivationTimeLabel.text = "0";
	}

	/// <summary>
	/// Counts down and shows the ceiling of the remaining time. For example, 15 − 0.02 = 14.98
	/// shows 15 and 14.0 shows 14. The loop ends once the time drops below 0, which shows 0. The
	/// gauge ramps run for the same length of time, so their handles are cleared here too.
	/// </summary>
	private IEnumerator TimerCoroutine(float maxTime, Action<int> invokeOnUpdate)
	{
		float currentTime = maxTime;
		while (currentTime >= 0f)
		{
			currentTime -= Time.deltaTime;
			invokeOnUpdate?.Invoke(Mathf.CeilToInt(currentTime));
			yield return null;
		}

		gpuActivationCoroutine = null;
		oilClockIncreasingCoroutine = null;
		tempClockIncreasingCoroutine = null;
		gpuActivationTimeCanvas.SetActive(false);
	}

	private void IncreaseTemp(float percent)
	{
		// Maps 0–1 to 0–175; for example, 0.5 gives 87.5, still below the 90 that
		// IsEngineTempCorrect requires.
		float val = Mathf.Lerp(0f, 175f, percent);
		gpuPanel.TemperatureClock?.UpdatePointer(val);
		engineTemp.SetValue(val);
	}

	private void IncreaseOil(float percent)
	{
		float val = Mathf.Lerp(0f, 120f, percent);
		gpuPanel.OilClock?.UpdatePointer(val);
	}

	/// <summary>
	/// Raises RPM 200 above its current pointer value; IdleEngine lowers it by 200 again. Hiding
	/// the stop battery button keeps the battery from being shut off while the engine runs.
	/// </summary>
	public void RunEngine()
	{
		if (!isGPUHitzinger)
		{
			gpuPanel.RunButton.PushAndStay();
			LeanTween.value(gpuPanel.RpmClock.Value, gpuPanel.RpmClock.Value + 200f, 0.5f)
				.setOnUpdate((float val) => { gpuPanel.RpmClock.UpdatePointer(val); });
		}
		

		stopBatteryButton.gameObject.SetActive(false);
	}

	/// <summary>
	/// Clears engineEnabled and shows the stop battery trigger. StopBatteryClicked also calls this
	/// method during shutdown.
	/// </summary>
	public void IdleEngine()
	{
		engineEnabled = false;

		if (!isGPUHitzinger)
		{
			gpuPanel.RunButton.PushOut();
			LeanTween.value(gpuPanel.RpmClock.Value, gpuPanel.RpmClock.Value - 200f, 0.5f)
				.setOnUpdate((float val) => { gpuPanel.RpmClock.UpdatePointer(val); });
		}
		

		stopBatteryTrigger.gameObject.SetActive(true);
	}

	/// <summary>
	/// Stores the plane and powers it only if an output is already live on a connected cable. While
	/// connected, trailer attachment is disabled; DisconnectFromPlane enables it again.
	/// </summary>
	public void ConnectToPlane(Plane p)
	{
		connectedPlane = p;

		if (HasOutputOnConnectedCable())
		{
			connectedPlane.GPUConnected.Value = true;
			connectedPlane.GPURunningLamp.Toggle(true);
		}


		nwhVehicleController.RefreshConfigurableJoint();
		nwhVehicleController.moduleManager.GetModule<TrailerModule>().SetCanBeAttached(false);
	}

	public void DisconnectFromPlane()
	{
		connectedPlane = null;
		nwhVehicleController.moduleManager.GetModule<TrailerModule>().SetCanBeAttached(true);
	}

	public void DCOutputON()
	{
		if (!isGPUHitzinger)
		{
			gpuPanel.DCOutputStartBtn.PushAndStay();
			gpuPanel.DCOutputStopBtn.PushOut();
			gpuPanel.DCOnLamp.Toggle(true);
		}
		else
		{
			gpuPanel.DCOutputStartBtn.PushAndStay();
		}

		// The flag must be set before the check below, because HasOutputOnConnectedCable reads
		// dcOutput.
		dcOutput = true;
		if (connectedPlane != null)
		{
			// The event fires only when a plane is connected.
			onDCOutputON();

			if (HasOutputOnConnectedCable())
			{
				connectedPlane.GPUConnected.Value = true;
				connectedPlane.GPURunningLamp.Toggle(true);
			}
		}
	}

	/// <summary>
	/// Turns the plane's running lamp off even if the right output is still on. The off event fires
	/// even when no plane is connected.
	/// </summary>
	public void DCOutputOff()
	{
		if (connectedPlane != null) { connectedPlane.GPURunningLamp.Toggle(false); }

		if (!isGPUHitzinger)
		{
			gpuPanel.DCOutputStartBtn.PushOut();
			gpuPanel.DCOutputStopBtn.PushAndStay();
			gpuPanel.DCOnLamp?.Toggle(false);
		}
		else
		{
			gpuPanel.DCOutputStartBtn.PushOut();
		}

		dcOutput = false;
		onDCOutputOff();
	}

	public void DCOutputON_Right()
	{
		// The right output has a single latching button on the panel and no stop button or lamp.
		gpuPanel.DCOutputStartBtn1.PushAndStay();
		dcOutputRight = true;
		if (connectedPlane != null)
		{
			onDCOutputON();
			if (HasOutputOnConnectedCable())
			{
				connectedPlane.GPUConnected.Value = true;
				connectedPlane.GPURunningLamp.Toggle(true);
			}
		}
	}

	public void DCOutputOff_Right()
	{
		if (connectedPlane != null)
		{
			connectedPlane.GPURunningLamp?.Toggle(false);
		}

		gpuPanel.DCOutputStartBtn1.PushOut();
		dcOutputRight = false;
		onDCOutputOff();
	}

	/// <summary>
	/// Does nothing without an animator. The panel is shown here, but closing does not hide it: the
	/// hide happens in ReceiveAnimationEvent once the flap animation ends and the toggle is
	/// inactive.
	/// </summary>
	private void PanelOpen(Character character, Interactable.ForceInteractionData forceInteractionData)
	{
		if (panelAnimator == null)
		{
			return;
		}

		panelAnimator.SetTrigger(OpenHash);
		gpuPanel.gameObject.SetActive(true);
		panelButtons.SetActive(true);

		gpuAudio.OpenFlapEvent(panelAnimator.transform);

		IsPanelOpened = true;
	}

	private void PanelClose(Character character, Interactable.ForceInteractionData forceInteractionData)
	{
		if (panelAnimator == null)
		{
			return;
		}

		panelAnimator.SetTrigger(CloseHash);
		panelButtons.SetActive(false);
		gpuAudio.CloseFlapEvent(panelAnimator.transform);

		IsPanelOpened = false;

		SaveCurrentPanelState();
	}

	/// <summary>
	/// Turns off the low-volt lamp and, if the engine is on, re-shows the run button.
	/// </summary>
	private void SaveCurrentPanelState()
	{
		gpuPanel.VoltLowLamp.Toggle(false);
		if (engineEnabled)
		{
			runEngineButton?.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// True only when the character holds no rope, holds no other object and the flap is not
	/// animating.
	/// </summary>
	private bool PanelCondition(Character character)
	{
		if (!character.IsHasRope() && !isGpuPanelAnimationInProgress && !character.HasPickupObject())
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Resets the buttons so only start battery remains. Any live DC output is turned off through
	/// its normal path, so the off event fires and the plane lamp goes dark. IdleEngine then clears
	/// engineEnabled. The stop button is hidden last because IdleEngine does not touch it.
	/// </summary>
	private void StopBatteryClicked(Character character, Interactable.ForceInteractionData forceInteractionData)
	{
		StopBattery();
		gpuAudio.PowerOffEvent(stopBatteryButton.transform);
		startBatteryButton.gameObject.SetActive(true);
		startEngineButton.gameObject.SetActive(false);
		runEngineButton?.gameObject.SetActive(false);
		idleEngineButton?.gameObject.SetActive(false);
		dCOutputStartButton.gameObject.SetActive(false);
		dCOutputStartButtonRight?.gameObject.SetActive(false);
		dCOutputStopButton.gameObject.SetActive(false);
		dCOutputStopButtonRight?.gameObject.SetActive(false);
		if (dcOutput)
		{
			DCOutputOff();
		}

		if (dcOutputRight)
		{
			DCOutputOff_Right();
		}

		IdleEngine();
		stopBatteryButton.gameObject.SetActive(false);
	}

	/// <summary>
	/// Opens the next step: start engine, stop battery and emergency stop become available.
	/// </summary>
	private void StartBatteryClicked(Character character, Interactable.ForceInteractionData forceInteractionData)
	{
		StartBattery();
		startEngineButton.gameObject.SetActive(true);
		startBatteryButton.gameObject.SetActive(false);
		gpuAudio.PowerOnEvent(startBatteryButton.transform);
		stopBatteryButton.gameObject.SetActive(true);
		emergencyStopButton?.gameObject.SetActive(true);
	}

	/// <summary>
	/// After the visual push, it forces a click on the stop battery button, which is bound to the
	/// same shutdown handler as a manual stop.
	/// </summary>
	private void EmergencyStopClicked(Character character, Interactable.ForceInteractionData forceInteractionData)
	{
		gpuPanel.EmergencyStopButton.Push();
		emergencyStopButton.gameObject.SetActive(false);
		stopBatteryButton.gameObject.SetActive(false);
		stopBatteryButton.ForceInteraction(Enums.Interaction.Click, new Interactable.ForceInteractionData());
	}

	/// <summary>
	/// Pressing down starts cranking. The Hitzinger variant hides the button at once because its
	/// release handler does nothing, so cranking always completes.
	/// </summary>
	private void StartEngineDownAction(Character character, Interactable.ForceInteractionData forceInteractionData)
	{
		StartStartingEngine();
		gpuAudio.PlayButtonClickEvent(startBatteryButton.transform.position);

		if (isGPUHitzinger)
		{
			startEngineButton.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// On release, the non-Hitzinger variant either hides the start button, if cranking already
	/// finished, or aborts the crank. The button must therefore be held for the full
	/// startingEngineDuration.
	/// </summary>
	private void StartEngineUpAction(Character character, Interactable.ForceInteractionData forceInteractionData)
	{
		if (isGPUHitzinger) { return; }

		if (engineEnabled)
		{
			startEngineButton.gameObject.SetActive(false);
		}
		else
		{
			StopStartingEngine();
		}
	}

	/// <summary>
	/// Also called by StartEngine with a null character; the body never reads character.
	/// </summary>
	private void RunEngineClicked(Character character, Interactable.ForceInteractionData forceInteractionData)
	{
		RunEngine();
		dCOutputStartButton.gameObject.SetActive(true);
		dCOutputStartButtonRight?.gameObject.SetActive(true);
		runEngineButton?.gameObject.SetActive(false);
		idleEngineButton?.gameObject.SetActive(true);
		if (runEngineButton != null) { gpuAudio.KnobOnEvent(runEngineButton.transform); }
	}

	private void DCOutputStartClicked(Character character, Interactable.ForceInteractionData forceInteractionData)
	{
		DCOutputON();
		dCOutputStartButton.gameObject.SetActive(false);
		dCOutputStopButton.gameObject.SetActive(true);
		// Idling is hidden while the left output is on and re-shown when it stops.
		idleEngineButton?.gameObject.SetActive(false);
		
		gpuAudio.PlayButtonClickEvent(dCOutputStartButton.transform.position);
	}

	private void DCOutputStopClicked(Character character, Interactable.ForceInteractionData forceInteractionData)
	{
		DCOutputOff();
		dCOutputStopButton.gameObject.SetActive(false);
		dCOutputStartButton.gameObject.SetActive(true);
		idleEngineButton?.gameObject.SetActive(true);
		
		gpuAudio.PlayButtonClickEvent(dCOutputStopButton.transform.position);
	}

	private void DCOutputStartClickedRight(Character character, Interactable.ForceInteractionData forceInteractionData)
	{
		DCOutputON_Right();
		dCOutputStartButtonRight.gameObject.SetActive(false);
		dCOutputStopButtonRight.gameObject.SetActive(true);
		
		gpuAudio.PlayButtonClickEvent(dCOutputStartButtonRight.transform.position);
	}

	private void DCOutputStopClickedRight(Character character, Interactable.ForceInteractionData forceInteractionData)
	{
		DCOutputOff_Right();
		dCOutputStopButtonRight.gameObject.SetActive(false);
		dCOutputStartButtonRight.gameObject.SetActive(true);
		
		gpuAudio.PlayButtonClickEvent(dCOutputStopButtonRight.transform.position);
	}

	/// <summary>
	/// Returns to the state after cranking: run is offered again, DC output buttons are hidden and
	/// the battery can be stopped.
	/// </summary>
	private void IdleEngineClicked(Character character, Interactable.ForceInteractionData forceInteractionData)
	{
		IdleEngine();
		stopBatteryButton.gameObject.SetActive(true);
		idleEngineButton?.gameObject.SetActive(false);
		runEngineButton?.gameObject.SetActive(true);
		dCOutputStartButton.gameObject.SetActive(false);
		dCOutputStartButtonRight?.gameObject.SetActive(false);

		gpuAudio.KnobOffEvent(idleEngineButton.transform);
	}

	/// <summary>
	/// Handles only GlobalLogicLoaded, unboxing ob as bool; any other payload type throws. Other
	/// events return false.
	/// </summary>
	public bool SendEvent(Enums.Event events, object ob)
	{
		if (events == Enums.Event.GlobalLogicLoaded)
		{
			nwhVehicleController.SetCanSetMultiplayerInstanceType((bool)ob);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Animation events mark the start and end of the flap motion. Any other event throws.
	/// </summary>
	public void ReceiveAnimationEvent(Enums.AnimationEvent eventName)
	{
		switch (eventName)
		{
			case Enums.AnimationEvent.GPUPanelEnableInteraction:
				isGpuPanelAnimationInProgress = false;
				if (!panelInteraction.IsActive())
				{
					gpuPanel.gameObject.SetActive(false);
				}

				break;
			case Enums.AnimationEvent.GPUPanelDisableInteraction:
				isGpuPanelAnimationInProgress = true;
				break;
			default:
				throw new Exception("There is no such an option.");
		}
	}

	#region PanelAnimations

	/// <summary>
	/// After 0.35 seconds it lights the lamps and tweens volts from 0 to 24 and fuel from 0 to 0.8
	/// over 0.5 seconds.
	/// </summary>
	private IEnumerator LightUp()
	{
		yield return new WaitForSeconds(0.35f);

		gpuPanel.EnginePowerOnLamp.Toggle(true);
		gpuPanel.VoltLowLamp.Toggle(true);

		LeanTween.value(0f, 24f, 0.5f)
			.setOnUpdate((float val) => { gpuPanel.VoltsClock.UpdatePointer(val); });

		LeanTween.value(0f, 0.8f, 0.5f)
			.setOnUpdate((float val) => { gpuPanel.FuelClock.UpdatePointer(val); });
	}

	/// <summary>
	/// After the same 0.35 second delay it switches off the lamps and tweens every gauge from its
	/// current pointer value to 0.
	/// </summary>
	private IEnumerator CloseUpLamps()
	{
		yield return new WaitForSeconds(0.35f);

		gpuPanel.EnginePowerOnLamp.Toggle(false);
		gpuPanel.VoltLowLamp.Toggle(false);

		LeanTween.value(gpuPanel.VoltsClock.Value, 0f, 0.5f)
			.setOnUpdate((float val) => { gpuPanel.VoltsClock.UpdatePointer(val); });

		LeanTween.value(gpuPanel.TemperatureClock.Value, 0f, 0.5f)
			.setOnUpdate((float val) => { gpuPanel.TemperatureClock.UpdatePointer(val); });

		LeanTween.value(gpuPanel.FuelClock.Value, 0f, 0.5f)
			.setOnUpdate((float val) => { gpuPanel.FuelClock.UpdatePointer(val); });

		LeanTween.value(gpuPanel.OilClock.Value, 0f, 0.5f)
			.setOnUpdate((float val) => { gpuPanel.OilClock.UpdatePointer(val); });

		LeanTween.value(gpuPanel.RpmClock.Value, 0f, 0.5f)
			.setOnUpdate((float val) => { gpuPanel.RpmClock.UpdatePointer(val); });
	}

	#endregion
}
