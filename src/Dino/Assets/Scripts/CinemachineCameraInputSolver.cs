/*
 * Scales the free-look camera's input after a chosen Cinemachine stage, and rebuilds the X and Y
 * axis max speeds each time from base speeds, a keyboard or pad multiplier and the saved mouse
 * sensitivity. When game time is stopped or the car camera is locked, both speeds are set to zero
 * instead. The base speeds are read from the camera only once, by whichever of OnEnable or
 * SetMouseInversionMode runs first.
 */
using UnityEngine;
using Cinemachine;
using TMPro;

using JalroRen.Player;
using PlayerController;

[RequireComponent(typeof(CinemachineFreeLook))]
public class CinemachineCameraInputSolver : CinemachineExtension
{
	[Tooltip("When to apply the adjustment")]
	public CinemachineCore.Stage m_ApplyAfter = CinemachineCore.Stage.Aim;

	[SerializeField]
	[Tooltip("Sensitivity multiplier for Input based camera.")]
	private float inputMultiplier = 1f;

	[SerializeField]
	private float padInputMultiplier = 1f;

	[SerializeField]
	[Tooltip("Locks Speed parameter when set to input value gain and delta time equals 0.")]
	private bool lockInputGainOnPause = true;

	private CinemachineFreeLook cam;

	private float xAxisSpeed;

	private float yAxisSpeed;

	private float mouseSensitivity = 1f;

	private bool mouseInversion;

	protected override void OnEnable()
	{
		if (cam == null)
		{
			cam = GetComponent<CinemachineFreeLook>();
			// Kept as the base because later callbacks overwrite m_MaxSpeed, so reading it again
			// would compound the multipliers or pick up a zero.
			xAxisSpeed = cam.m_XAxis.m_MaxSpeed;
			yAxisSpeed = cam.m_YAxis.m_MaxSpeed;
		}

		// The saved value is sensitivity times 50: a stored 75 gives 75 * 2 / 100 = 1.5, and the
		// default 1 is written as 50.
		mouseSensitivity = PlayerPrefs.GetFloat("SETTINGS_MOUSE_SENSITIVITY", mouseSensitivity * 100f / 2f) * 2f / 100f;
	}

	protected override void PostPipelineStageCallback(CinemachineVirtualCameraBase vcam, CinemachineCore.Stage stage, ref CameraState state, float deltaTime)
	{
		if (stage == m_ApplyAfter)
		{
			if (inputMultiplier != 1f)
			{
				cam.m_YAxis.m_InputAxisValue *= inputMultiplier;
				cam.m_XAxis.m_InputAxisValue *= inputMultiplier;
			}

			if (lockInputGainOnPause)
			{
				if (Time.deltaTime == 0f || PlayerManager.GetInstance().CarCameraLocked())
				{
					cam.m_YAxis.m_MaxSpeed = 0f;
					cam.m_XAxis.m_MaxSpeed = 0f;
				}
				else
				{
					float num = 1f;
					if (inputMultiplier != 1f || padInputMultiplier != 1f)
					{
						// Example: base X speed 300, keyboard multiplier 1.2 and sensitivity 1.5
						// give 300 * 1.2 * 1.5 = 540.
						num = ((TMP_Integration.GetCurrentInputController() == InputController.Keyboard) ? inputMultiplier : padInputMultiplier);
					}

					cam.m_XAxis.m_MaxSpeed = xAxisSpeed * num * mouseSensitivity;
					cam.m_YAxis.m_MaxSpeed = yAxisSpeed * num * mouseSensitivity;
				}
			}
		}
	}
	
	public void SetMouseInversionMode(bool inversionMode)
    {
		if (cam == null)
		{
			cam = GetComponent<CinemachineFreeLook>();
			xAxisSpeed = cam.m_XAxis.m_MaxSpeed;
			yAxisSpeed = cam.m_YAxis.m_MaxSpeed;
		}

		// Passing true clears InvertInput on the Y axis.
		cam.m_YAxis.m_InvertInput = !inversionMode;
	}
}
