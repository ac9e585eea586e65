/*
 * Drives per-wheel audio from a parent VehicleController. Initialize must run before the first
 * Update, because it finds the controller and initializes each WheelAudio. Each frame Update gives
 * every wheel the synced speed in km/h and a skid speed from that wheel's slip, and LateUpdate
 * forwards to each WheelAudio. Enabling and disabling the component turns the wheel audio on and
 * off.
 */
using NWH.VehiclePhysics2;
using NWH.Common.Utility;
using UnityEngine;

public class ContinuesVehicleAudio : MonoBehaviour
{
    [SerializeField]
    private WheelAudio[] wheelAudios;
    protected VehicleController vehicleController;
    /// <summary>
    /// Protected so an override of Update can read the converted value after calling the base
    /// method.
    /// </summary>
    protected float speed;
    /// <summary>
    /// Scales skid speed into the range the wheel audio uses; it is a plain factor with no unit.
    /// </summary>
    private const float SpeedMultiplier = 10f;

    public void Initialize()
    {
        vehicleController = GetComponentInParent<VehicleController>();
        foreach (WheelAudio wheelAudio in wheelAudios)
        {
            wheelAudio.Initialize();
        }
    }

    private void OnEnable()
    {
        ToggleWheelAudio(true);
    }

    protected virtual void Update()
    {
        speed = UnitConverter.Speed_msToKph(vehicleController.Sync_Speed);

        foreach (WheelAudio wheelAudio in wheelAudios)
        {
            wheelAudio.SetSpeed(speed);
        }

        // Entries pair with powertrain wheels by index, so wheelAudios[i] sounds for wheels[i];
        // the wheel list must be at least as long as this array.
        for (int i = 0; i < wheelAudios.Length; i++)
        {
            WheelAudio wheelAudio = wheelAudios[i];

            if (vehicleController.powertrain.wheels[i].IsGrounded)
            {
                // Longitudinal and lateral slip are added, so spinning and sliding both count
                // toward the skid.
                float normalizedSlip = vehicleController.powertrain.wheels[i].NormalizedLongitudinalSlip +
                    vehicleController.powertrain.wheels[i].NormalizedLateralSlip;
                // Abs keeps reverse spin from reducing the value. Example: angular velocity -20
                // and Sync_Speed 5 with summed slip 0.3 give (20 + 5) * 0.3 * 10 = 75.
                float skidSpeed = (Mathf.Abs(vehicleController.powertrain.wheels[i].angularVelocity) +
                    vehicleController.Sync_Speed) * normalizedSlip * SpeedMultiplier;
                wheelAudio.SetSkidSpeed(skidSpeed);
            }
            else
            {
                // A wheel off the ground is given zero skid speed, whatever its slip.
                wheelAudio.SetSkidSpeed(0f);
            }
        }
    }

    private void OnDisable()
    {
        ToggleWheelAudio(false);
    }

    private void LateUpdate()
    {
        foreach (WheelAudio wheelAudio in wheelAudios)
        {
            wheelAudio.LateUpdate();
        }
    }

    private void ToggleWheelAudio(bool state)
    {
        foreach (WheelAudio wheelAudio in wheelAudios)
        {
            wheelAudio.ToggleAudio(state);
        }
    }

    public void ToggleSkidmarks(bool state)
    {
        foreach (WheelAudio wheelAudio in wheelAudios)
        {
            wheelAudio.ToggleSkidMarks(state);
        }
    }
}
