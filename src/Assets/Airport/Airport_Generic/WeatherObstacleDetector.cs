/*
 * Attached to an object that follows the player; during a rain storm it periodically probes upward
 * for cover. On foot it switches the global screen-space rain shader value between covered and
 * uncovered. In a vehicle it keeps that value at its covered setting and toggles the vehicle's
 * windshield effects instead. The probe runs only while the character is moving or in a vehicle,
 * every timeStep counted frames.
 */
using FishNet;
using JalroRen.Graphics;
using JalroRen.Player;
using UnityEngine;

/// <summary>
/// Optimized effect that checks if it's raining in the airport scene and it applies effect to shader if its true.
/// This was made because airports buildings are static meshes that aren't checked in real time.
/// </summary>
public class WeatherObstacleDetector : MonoBehaviour
{
    [Tooltip("Refresh rate in frames.")]
    [SerializeField] private int timeStep = 30;

    private const float maxRayDistance = 20;
    private Transform origin;
    private const int layerMask = 1;

    private bool detected = true;
    private bool shaderState = true;
    private int frames;

    private void Start()
    {
        origin = transform;
    }

    private void Update()
    {
        // Outside a rain storm nothing is checked, and the last shader state stays as it was.
        if (SceneGraphicsManager.currentWeatherType != WeatherType.RainStorm)
            return;

        PlayerManager pManager = PlayerManager.GetInstance();
        bool vehicleEnabled = pManager.IsInVehicle();
        if (!pManager.GetCharacter().IsInMovement() && !vehicleEnabled)
            return;

        // Frames are only counted while moving or driving, so with the default of 30 a probe
        // happens after 30 such frames, not 30 real frames.
        frames++;
        if (frames >= timeStep)
        {
            frames = 0;
            detected = DetectObstacle(vehicleEnabled);
        }
    }

    private bool DetectObstacle(bool isInVehicle)
    {
        if (isInVehicle)
        {
            SetShaderParams(true);

            // Casts up to 20 units against layer mask 1, the Default layer, ignoring triggers.
            if (Physics.Linecast(origin.position, origin.position + Vector3.up * maxRayDistance, out RaycastHit hit, layerMask, QueryTriggerInteraction.Ignore))
            {
                // A hit closer than 2 units returns covered without touching the windshield.
                if (hit.distance < 2) //collision with airport terrains
                    return true;

                // The windshield is switched only on a change of state, using the previous result
                // held in detected.
                if (!detected)
                    PlayerManager.GetInstance().GetVehicleController().ToggleWindshieldEffects(false);

                return true;
            }

            if (detected)
                PlayerManager.GetInstance().GetVehicleController().ToggleWindshieldEffects(true);

            return false;
        }

        if (Physics.Raycast(origin.position, Vector3.up, maxRayDistance, layerMask, QueryTriggerInteraction.Ignore))
        {
            SetShaderParams(true);
            return true;
        }

        SetShaderParams(false);
        return false;
    }

    private void SetShaderParams(bool state)
    {
        // Skipping unchanged states avoids setting the global float every probe; true, meaning
        // covered, sets intensity to 0.
        if (state == shaderState)
            return;

        shaderState = state;

        if (state)
            Shader.SetGlobalFloat("_SSRAININTENSITY", 0);
        else
            Shader.SetGlobalFloat("_SSRAININTENSITY", 1);
    }
}
