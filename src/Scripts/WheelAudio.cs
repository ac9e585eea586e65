/*
 * Serializable per-wheel audio helper that registers itself as its WheelController's ground layer
 * and turns the inherited grounding and surface state into FMOD parameters. Initialize must run
 * first to hook the controller and initialize the rolling and skid events. ToggleAudio starts or
 * stops them, and LateUpdate reacts to changed grounding, layer or global weather, while speeds
 * are pushed in through SetSpeed and SetSkidSpeed.
 */
using NWH.WheelController3D;
using FMODUnity;
using JalroRen.Vehicles;
using UnityEngine;
using TMPro;

[System.Serializable]
public class WheelAudio : WheelGroundLayer
{
	[SerializeField] private Transform wheelTransform;
	[SerializeField] private FmodEvent wheelEvent, skidMarksEvent;

	private FootstepsSystem.Weather currentWeather;

	public void Initialize()
	{
		wheelTransform.GetComponent<WheelController>().WheelGroundLayer = this;

		wheelEvent.Initialize();
		skidMarksEvent.Initialize();
	}
	
	public void ToggleAudio(bool turnOn)
	{
		if (turnOn)
		{
			wheelEvent.AttachToTransfrom(wheelTransform);
			if (isGrounded)
			{
				wheelEvent.Play();
			}
			// Turning on only sets IsHandbrake on the skid event; the skid sound itself is played
			// by ToggleSkidMarks.
			skidMarksEvent.SetParameter(FmodEvent.Parameters.IsHandbrake.ToString(), 1);
		}
		else
		{
			wheelEvent.Stop();
			skidMarksEvent.Stop();
		}
	}

	public void LateUpdate()
	{
		if (changedIsGrounded)
		{
			if (isGrounded)
			{
				wheelEvent.Play();
			}
			else
			{
				wheelEvent.Stop();
			}
			// The flag is cleared here, so each grounding change plays or stops the rolling sound
			// once.
			changedIsGrounded = false;
		}

		// Also re-applies the surface when FootstepsSystem's global weather changes, even if the
		// layer did not; a null layer logs a warning and returns with changedLayer still set, so
		// it is retried next call.
		if (changedLayer || currentWeather != FootstepsSystem.currentWeather)
		{
			if (layer == null)
			{
				Debug.LogWarning("Layer null");
				return;
			}

			wheelEvent.SetParameter(FmodEvent.Parameters.SurfaceID.ToString(), FootstepsSystem.GetSurfaceID(layer));

			SetSkidMarksSurface(layer);
			changedLayer = false;
			currentWeather = FootstepsSystem.currentWeather;
		}
	}

	public void SetSpeed(float value)
	{
		wheelEvent.SetParameter(FmodEvent.Parameters.RollingSpeed.ToString(), value);
	}

	public void SetSkidSpeed(float value)
	{
		skidMarksEvent.SetParameter(FmodEvent.Parameters.SkidsSpeed.ToString(), value);
	}

	/// <summary>
	/// Only Tarmac and Grass change the shared Asphalt_Grass global (0 and 1); other layers leave
	/// the previous value.
	/// </summary>
	private void SetSkidMarksSurface(string layer)
	{
		if (layer == FootstepsSystem.SurfaceType.Tarmac.ToString())
		{
			GlobalAudioParams.Set(GlobalAudioParams.GlobalAudioParamName.Asphalt_Grass, 0.0f);
		}
		else if (layer == FootstepsSystem.SurfaceType.Grass.ToString())
		{
			GlobalAudioParams.Set(GlobalAudioParams.GlobalAudioParamName.Asphalt_Grass, 1.0f);
		}
	}

	public void ToggleSkidMarks(bool state)
	{
		if (skidMarksEvent.IsNull())
		{
			return;
		}

		if (state)
		{
			skidMarksEvent.AttachToTransfrom(wheelTransform);
			skidMarksEvent.Play();
		}
		else
		{
			skidMarksEvent.Stop();
		}
	}

}
