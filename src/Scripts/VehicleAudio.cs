/*
 * Drives FMOD audio for one vehicle from the NWH VehicleController found on go_vehicleController.
 * Awake caches that controller, initializes most of the events and then deactivates this
 * GameObject, so the ambient and speed loops in OnEnable start only when something activates it
 * later. Each frame Update feeds engine RPM and rolling speed, switches reverse beeping with a
 * hysteresis band, sets the gas pedal parameter and plays handbrake one-shots on change. The
 * public methods are hooks that other vehicle code calls to play one-shots or start and stop
 * looping instances.
 */
using System.Collections.Generic;
using NWH.Common.Utility;
using NWH.VehiclePhysics2;
using UnityEngine;

public class VehicleAudio : MonoBehaviour
{
	/// <summary>
	/// Steering sound is re-evaluated at most once per this many seconds of accumulated frame time;
	/// see PlaySteeringWheelEvent.
	/// </summary>
	private const float TimeBetweenDeltaAngleChecks = 0.1f;
	/// <summary>
	/// Minimum absolute steering angle change, summed over one check window, needed to start or
	/// keep the steering sound.
	/// </summary>
	private const float MinDeltaAngle = 0.5f;

	[SerializeField] private FmodEvent engineEvent;
	[SerializeField] private FmodEvent engineEvent2;
	[SerializeField] private FmodEvent enterVehicleEvent;
	[SerializeField] private FmodEvent exitVehicleEvent;
	[SerializeField] private FmodEvent gearboxEvent;
	[SerializeField] private FmodEvent blinkersLoopEvent;
	[SerializeField] private FmodEvent blinkersStart;
	[SerializeField] private FmodEvent blinkersStop;
	[SerializeField] private FmodEvent handbrakeOnEvent;
	[SerializeField] private FmodEvent handbrakeOffEvent;
	[SerializeField] private GameObject go_vehicleController;
	[SerializeField] private FmodEvent speedEvent;
	[SerializeField] private FmodEvent honkLoopEvent;
	[SerializeField] private FmodEvent lightsOnEvent;
	[SerializeField] private FmodEvent lightsOffEvent;
	[SerializeField] private FmodEvent hazardLightsOnEvent;
	[SerializeField] private FmodEvent hazardLightsOffEvent;
	[SerializeField] private FmodEvent wipersEvent;
	[SerializeField] private FmodEvent reverseBeepEvent;
	[SerializeField] private Transform reverseBeepTransform;
	[SerializeField] private FmodEvent crashEvent;
	[SerializeField] private FmodEvent crashSlideEvent;
	[SerializeField] private FmodEvent cateringRisePlatformEvent;
	[SerializeField] private FmodEvent cateringLoadingEvent;
	[SerializeField] private FmodEvent cateringDoorOpenEvent;
	[SerializeField] private FmodEvent cateringDoorCloseEvent;
	[SerializeField] private FmodEvent cateringSupportsOnEvent;
	[SerializeField] private FmodEvent cateringSupportsOffEvent;
	[SerializeField] private FmodEvent truckTankerPanelOpenEvent;
	[SerializeField] private FmodEvent truckTankerPanelCloseEvent;
	[SerializeField] private FmodEvent truckTankerRopePickUpEvent;
	[SerializeField] private FmodEvent truckTankerRopePutDownEvent;
	[SerializeField] private FmodEvent followMeRearTrunkOpenEvent;
	[SerializeField] private FmodEvent followMeRearTrunkCloseEvent;
	[SerializeField] private FmodEvent steeringWheelEvent;
	[SerializeField] private FmodEvent ambientEvent;
	/// <summary>
	/// Reverse hysteresis: beeping starts once SpeedSigned drops below startReverseSignedSpeed and
	/// stops only when it rises back to stopReverseSignedSpeed or higher, so with the defaults any
	/// speed between -0.5 and -0.2 keeps the current state instead of flickering.
	/// </summary>
	[SerializeField] private float stopReverseSignedSpeed = -0.2f;
	[SerializeField] private float startReverseSignedSpeed = -0.5f;

	private VehicleController vehicleController;
	/// <summary>
	/// Last seen handbrake input; Update compares against it so sounds play only on change. It
	/// starts at 0, and any new value other than exactly 1 plays the off sound.
	/// </summary>
	private float handbrake;
	/// <summary>
	/// True while the reverse beep is playing; Update uses it to pick which threshold applies.
	/// </summary>
	private bool reversing;
	private bool isPlayingSteeringWheelEvent;
	/// <summary>
	/// Steering angle and frame time gathered since the last check; both reset after each check
	/// window.
	/// </summary>
	private float deltaAngle;
	private float angleDeltaTime;

	/// <summary>
	/// Maps collision material names to the Impact_Material parameter; unlisted names fall back to
	/// 0, the same value as Concrete.
	/// </summary>
	private static readonly Dictionary<string, float> ImpactSoundDict = new Dictionary<string, float>
	{
		{ "Concrete", 0f },
		{ "Metal", 1f },
		{ "VehicleMaterial", 1f },
		{ "Glass", 2f }
	};

	private void Awake()
	{
		// go_vehicleController must be assigned before Awake; the controller is read only here and
		// not refreshed later.
		vehicleController = go_vehicleController.GetComponent<VehicleController>();
		honkLoopEvent.Initialize();
		speedEvent.Initialize();
		wipersEvent.Initialize();
		reverseBeepEvent.Initialize();
		engineEvent.Initialize();
		cateringRisePlatformEvent.Initialize();
		cateringLoadingEvent.Initialize();
		cateringDoorOpenEvent.Initialize();
		cateringDoorCloseEvent.Initialize();
		cateringSupportsOnEvent.Initialize();
		cateringSupportsOffEvent.Initialize();
		truckTankerPanelOpenEvent.Initialize();
		truckTankerPanelCloseEvent.Initialize();
		truckTankerRopePickUpEvent.Initialize();
		truckTankerRopePutDownEvent.Initialize();
		followMeRearTrunkOpenEvent.Initialize();
		followMeRearTrunkCloseEvent.Initialize();
		steeringWheelEvent.Initialize();
		ambientEvent.Initialize();
		crashSlideEvent.Initialize();
		engineEvent2.Initialize();
		blinkersLoopEvent.Initialize();
		// The component starts inactive, so OnEnable does not start the ambient and speed loops
		// until the GameObject is activated later.
		gameObject.SetActive(false);
	}

	private void OnEnable()
	{
		ambientEvent.AttachToTransfrom(go_vehicleController.transform);
		ambientEvent.Play();
		speedEvent.AttachToTransfrom(vehicleController.transform);
		speedEvent.Play();
	}

	private void OnDisable()
	{
		// Pairs with OnEnable, so each deactivate/activate cycle stops and restarts both loops.
		ambientEvent.Stop();
		speedEvent.Stop();
	}

	private void Update()
	{
		// engineEvent is written without an IsNull check, unlike the optional speed, reverse-beep
		// and second engine events below.
		engineEvent.SetParameter(FmodEvent.Parameters.RPM.ToString(), vehicleController.powertrain.engine.RPM);

		if (!speedEvent.IsNull())
		{
			// Speed is converted from m/s to km/h before being sent, e.g. 10 m/s becomes 36.
			speedEvent.SetParameter(FmodEvent.Parameters.RollingSpeed.ToString(), UnitConverter.Speed_msToKph(vehicleController.Speed));
		}

		if (!reverseBeepEvent.IsNull())
		{
			// Stop is tested before start; the thresholds don't overlap, so at most one branch
			// fires per frame. Trace: SpeedSigned -0.6 starts beeping, -0.3 keeps it, -0.1 stops
			// it.
			if (reversing && vehicleController.SpeedSigned >= stopReverseSignedSpeed)
			{
				engineEvent.SetParameter(FmodEvent.Parameters.Reverse.ToString(), 0f);
				reversing = false;
				reverseBeepEvent.Stop();
			}

			if (!reversing && vehicleController.SpeedSigned < startReverseSignedSpeed)
			{
				engineEvent.SetParameter(FmodEvent.Parameters.Reverse.ToString(), 1f);
				reversing = true;
				reverseBeepEvent.Play(reverseBeepTransform);
				reverseBeepEvent.AttachToTransfrom(reverseBeepTransform);
			}
		}

		if (!engineEvent2.IsNull())
		{
			engineEvent2.SetParameter(FmodEvent.Parameters.RPM.ToString(), vehicleController.powertrain.engine.RPM);
		}

		// Gas counts as pressed only at full forward throttle, or at full negative throttle while
		// a reverse gear (index below 0) is selected; partial throttle such as 0.9 counts as
		// released.
		ToggleGas(vehicleController.input.Throttle == 1f || (vehicleController.input.Throttle == -1f && vehicleController.powertrain.transmission.CurrentGearIndex < 0));

		if (vehicleController.input.Handbrake != handbrake)
		{
			handbrake = vehicleController.input.Handbrake;
			if (handbrake == 1f)
			{
				handbrakeOnEvent.PlayOneShoot(transform.position);
			}
			else
			{
				handbrakeOffEvent.PlayOneShoot(transform.position);
			}
		}
	}

	/// <summary>
	/// Clears EngineOff and Reverse and raises Ignition before playing; engineEvent follows this
	/// transform while the optional engineEvent2 follows the controller's, and the gas pedal starts
	/// released.
	/// </summary>
	public void StartEngine()
	{
		engineEvent.SetParameter(FmodEvent.Parameters.EngineOff.ToString(), 0f);
		engineEvent.SetParameter(FmodEvent.Parameters.Ignition.ToString(), 1f);
		engineEvent.SetParameter(FmodEvent.Parameters.Reverse.ToString(), 0f);
		engineEvent.AttachToTransfrom(transform);
		engineEvent.Play();

		if (!engineEvent2.IsNull())
		{
			engineEvent2.SetParameter(FmodEvent.Parameters.EngineOff.ToString(), 0f);
			engineEvent2.SetParameter(FmodEvent.Parameters.Ignition.ToString(), 1f);
			engineEvent2.AttachToTransfrom(go_vehicleController.transform);
			engineEvent2.Play();
		}

		ToggleGas(false);
	}

	/// <summary>
	/// Only lowers Ignition rather than stopping the engine instances; the reverse beep is stopped,
	/// but the reversing flag is left for Update to clear once speed reaches the stop threshold.
	/// </summary>
	public void StopEngine()
	{
		engineEvent.SetParameter(FmodEvent.Parameters.Ignition.ToString(), 0f);

		if (!engineEvent2.IsNull())
		{
			engineEvent2.SetParameter(FmodEvent.Parameters.Ignition.ToString(), 0f);
		}

		ToggleGas(false);
		reverseBeepEvent.Stop();
	}

	/// <summary>
	/// Plays a positioned one-shot with Impact set to the raw velocity and Impact_Material from the
	/// table, e.g. velocity 5 on "Glass" sends (5, 2) and an unlisted material sends (5, 0);
	/// IgnoreSoundImpact and Bag play nothing, and a false return is logged as an error.
	/// </summary>
	public void PlayCrashAudioParameter(float velocity, string material)
	{
		if (material == "IgnoreSoundImpact" || material == "Bag")
		{
			return;
		}

		bool found = ImpactSoundDict.TryGetValue(material, out float materialValue);

		if (!crashEvent.PlayOneShotWithParameters(transform.position, new (string, float)[] { ("Impact", velocity), ("Impact_Material", found ? materialValue : 0f) }))
		{
			Debug.LogError("Missing FMOD event " + gameObject + crashEvent);
		}
	}

	/// <summary>
	/// Repeated calls keep one slide instance: it is started only when not already playing, and
	/// every call just updates Impact and Impact_Material. Only IgnoreSoundImpact is skipped here,
	/// and the empty default material maps to 0.
	/// </summary>
	public void PlayCrashSlide(float velocity = 0f, string material = "")
	{
		if (crashSlideEvent.IsNull() || material == "IgnoreSoundImpact")
		{
			return;
		}

		bool found = ImpactSoundDict.TryGetValue(material, out float materialValue);

		if (!crashSlideEvent.IsPlaying())
		{
			crashSlideEvent.AttachToTransfrom(transform);
			crashSlideEvent.Play(transform);
		}

		crashSlideEvent.SetParameter("Impact", velocity);
		crashSlideEvent.SetParameter("Impact_Material", found ? materialValue : 0f);
	}

	public void StopCrashSlide()
	{
		if (crashSlideEvent.IsNull() || !crashSlideEvent.IsPlaying())
		{
			return;
		}

		// Lets the slide fade out instead of cutting it; does nothing when the event is unset or
		// already stopped.
		crashSlideEvent.Stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
	}

	public void EnterVehicle()
	{
		enterVehicleEvent.PlayOneShoot(transform.position);
	}

	public void ExitVehicle()
	{
		exitVehicleEvent.PlayOneShoot(transform.position);
	}

	public void Gearbox()
	{
		gearboxEvent.PlayOneShoot(transform.position);
	}

	public void ToggleReverse(int gear)
	{
		// Negative gear indices mean reverse: gear -1 sets Reverse to 1, gear 0 or above sets 0.
		// Update also rewrites this parameter when reverse beeping switches.
		engineEvent.SetParameter(FmodEvent.Parameters.Reverse.ToString(), gear < 0 ? 1f : 0f);
	}

	public void BlinkerStart()
	{
		blinkersStart.PlayOneShoot(transform.position);
	}

	public void BlinkerStop()
	{
		blinkersStop.PlayOneShoot(transform.position);
	}

	public void BlinkerLoopStart()
	{
		blinkersLoopEvent.Play();
		blinkersLoopEvent.AttachToTransfrom(go_vehicleController.transform);
	}

	public void BlinkerLoopStop()
	{
		blinkersLoopEvent.Stop();
	}

	public void ToggleGas(bool state)
	{
		// Update overwrites Gas Pedal every frame from throttle input, so an external call lasts
		// only until the next Update.
		engineEvent.SetParameter("Gas Pedal", state ? 1f : 0f);
	}

	public void SetVehicleController(GameObject vc)
	{
		// Only replaces the GameObject reference: the VehicleController cached in Awake is not
		// re-read, while OnEnable, BlinkerLoopStart and the catering supports methods use this new
		// reference.
		go_vehicleController = vc;
	}

	public void LightsOnEvent()
	{
		lightsOnEvent.PlayOneShoot(transform.position);
	}

	public void LightsOffEvent()
	{
		lightsOffEvent.PlayOneShoot(transform.position);
	}

	public void HazardLightsOnEvent()
	{
		hazardLightsOnEvent.PlayOneShoot(transform.position);
	}

	public void HazardLightsOffEvent()
	{
		hazardLightsOffEvent.PlayOneShoot(transform.position);
	}

	public void PlayWiperEvent(Vector3 position)
	{
		wipersEvent.PlayOneShoot(position);
	}

	/// <summary>
	/// Starts the honk instance with Active set to 1; StopHonkLoopEvent only lowers Active to 0 and
	/// never calls Stop, and the rise-platform and catering-loading pairs below follow the same
	/// pattern.
	/// </summary>
	public void HonkLoopEvent()
	{
		honkLoopEvent.Play();
		honkLoopEvent.AttachToTransfrom(transform);
		honkLoopEvent.SetParameter(FmodEvent.Parameters.Active.ToString(), 1f);
	}

	public void StopHonkLoopEvent()
	{
		honkLoopEvent.SetParameter(FmodEvent.Parameters.Active.ToString(), 0f);
	}

	public void PlayRisePlatformEvent()
	{
		cateringRisePlatformEvent.AttachToTransfrom(transform);
		// Here Active is set before Play, whereas the honk sets it after.
		cateringRisePlatformEvent.SetParameter(FmodEvent.Parameters.Active.ToString(), 1f);
		cateringRisePlatformEvent.Play();
	}

	public void StopRisePlatformEvent()
	{
		cateringRisePlatformEvent.SetParameter(FmodEvent.Parameters.Active.ToString(), 0f);
	}

	public void PlayCateringLoadingEvent(Transform sourceTransform)
	{
		cateringLoadingEvent.AttachToTransfrom(sourceTransform);
		cateringLoadingEvent.SetParameter(FmodEvent.Parameters.Active.ToString(), 1f);
		cateringLoadingEvent.Play();
	}

	public void StopCateringLoadingEvent()
	{
		cateringLoadingEvent.SetParameter(FmodEvent.Parameters.Active.ToString(), 0f);
	}

	public void PlayCateringDoorOpenEvent(Vector3 position)
	{
		cateringDoorOpenEvent.PlayOneShoot(position);
	}

	public void PlayCateringDoorCloseEvent(Vector3 position)
	{
		cateringDoorCloseEvent.PlayOneShoot(position);
	}

	public void PlayCateringSupportsOnEvent()
	{
		// Attached to the controller's transform and played on each call, with no matching stop in
		// this class.
		cateringSupportsOnEvent.AttachToTransfrom(go_vehicleController.transform);
		cateringSupportsOnEvent.Play();
	}

	public void PlayCateringSupportsOffEvent()
	{
		cateringSupportsOffEvent.AttachToTransfrom(go_vehicleController.transform);
		cateringSupportsOffEvent.Play();
	}

	public void PlayTruckTankerPanelOpenEvent(Vector3 position)
	{
		truckTankerPanelOpenEvent.PlayOneShoot(position);
	}

	public void PlayTruckTankerPanelCloseEvent(Vector3 position)
	{
		truckTankerPanelCloseEvent.PlayOneShoot(position);
	}

	public void PlayTruckTankerRopePickUpEvent(Vector3 position)
	{
		truckTankerRopePickUpEvent.PlayOneShoot(position);
	}

	public void PlayTruckTankerRopePutDownEvent(Vector3 position)
	{
		truckTankerRopePutDownEvent.PlayOneShoot(position);
	}

	public void PlayFollowMeRearTrunkOpenEvent(Vector3 position)
	{
		followMeRearTrunkOpenEvent.PlayOneShoot(position);
	}

	public void PlayFollowMeRearTrunkCloseEvent(Vector3 position)
	{
		followMeRearTrunkCloseEvent.PlayOneShoot(position);
	}

	/// <summary>
	/// Accumulates angle change and frame time on each call; once at least 0.1 s has gathered, a
	/// summed absolute change of 0.5 or more starts the loop if it isn't already playing, anything
	/// less stops it, and both accumulators reset. E.g. three calls of 0.04 s with 0.2 each reach
	/// 0.12 s and 0.6, which starts the sound. Time.deltaTime is added per call, so several calls
	/// in one frame count that frame's time more than once.
	/// </summary>
	public void PlaySteeringWheelEvent(float deltaAngle)
	{
		angleDeltaTime += Time.deltaTime;
		this.deltaAngle += deltaAngle;

		if (angleDeltaTime < TimeBetweenDeltaAngleChecks)
		{
			return;
		}

		if (Mathf.Abs(this.deltaAngle) >= MinDeltaAngle)
		{
			if (!isPlayingSteeringWheelEvent)
			{
				steeringWheelEvent.AttachToTransfrom(transform);
				if (!steeringWheelEvent.IsNull())
				{
					steeringWheelEvent.Play();
				}
				// The flag is set even when the event is null, so a missing event stays silent
				// without being retried every window.
				isPlayingSteeringWheelEvent = true;
			}
		}
		else if (isPlayingSteeringWheelEvent)
		{
			if (!steeringWheelEvent.IsNull())
			{
				steeringWheelEvent.Stop();
			}
			isPlayingSteeringWheelEvent = false;
		}

		angleDeltaTime = 0f;
		this.deltaAngle = 0f;
	}

	public void SetAmbienceParameter(string key, int value)
	{
		// The int value is passed straight to the ambient event under the caller's parameter name.
		ambientEvent.SetParameter(key, value);
	}

	public void AttachedTrailer(bool state)
	{
		// Trailer parameter on the speed loop: 1 while a trailer is attached, 0 otherwise.
		speedEvent.SetParameter(FmodEvent.Parameters.Trailer.ToString(), state ? 1f : 0f);
	}
}
