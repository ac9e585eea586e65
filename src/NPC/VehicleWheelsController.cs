/*
 * Animates an NPC vehicle's wheel and steering-wheel meshes from events raised by NPCVehicle.
 * Speed changes set the spin rate, each update tick spins all four wheels, and each turn tick
 * steers the front wheels and the steering wheel. Init and Deinit must be paired on the same
 * vehicle so the three handlers are not left subscribed.
 */
using System;
using NWH.VehiclePhysics2;
using UnityEngine;

[Serializable]
public class VehicleWheelsController
{
    [SerializeField] float wheelsRPMModifier = 25f;
    
    [SerializeField] float maxWheelTurn = 30f;
    [SerializeField] float maxAngleForwardChange = 3f;

    [SerializeField] Transform leftRearWheel;
    [SerializeField] Transform rightRearWheel;
    [SerializeField] Transform leftFrontWheel;
    [SerializeField] Transform rightFrontWheel;

    [SerializeField] Transform steeringWheel;
    
    private float wheelsRPM;

    public void Init(NPCVehicle vehicle)
    {
        vehicle.Updating += OnUpdating;
        vehicle.TurnExecuting += OnTurnTickExecuted;
        vehicle.SpeedChanged += OnSpeedChanged;
    }
    
    public void Deinit(NPCVehicle vehicle)
    {
        vehicle.Updating -= OnUpdating;
        vehicle.TurnExecuting -= OnTurnTickExecuted;
        vehicle.SpeedChanged -= OnSpeedChanged;
    }
    private void OnSpeedChanged(float newSpeed)
    {
        wheelsRPM = newSpeed;
    }
    
    private void OnTurnTickExecuted(float angleForwardChange)
    {
        // With the default fields, -0.5 gives positiveChange true and rises to 1.5; 1.5/3 of 30 is
        // a 15 degree turn, giving wheel yaw 105 and steering z -157.5. A value of 1.5 becomes
        // 2.0, giving a -20 degree turn and yaw 70.
        var positiveChange = angleForwardChange < 0;
        
        angleForwardChange = Math.Abs(angleForwardChange);
        
        if(angleForwardChange < 1) angleForwardChange++;
        else if(angleForwardChange < 2) angleForwardChange += 0.5f;
        
        float nextWheelTurn = maxWheelTurn * Math.Clamp(angleForwardChange / maxAngleForwardChange, 0f, 1f);

        if (!positiveChange) nextWheelTurn *= -1;
        
        Vector3 rotation = leftFrontWheel.parent.localEulerAngles;

        rotation.y = nextWheelTurn + 90;

        leftFrontWheel.parent.localEulerAngles = rotation;
        rightFrontWheel.parent.localEulerAngles = rotation;
        
        rotation = steeringWheel.localEulerAngles;

        rotation.z = nextWheelTurn * 1.5f - 180f;

        steeringWheel.localEulerAngles = rotation;
    }
    
    private void OnUpdating(float delta)
    {
        // The result is degrees per tick around local x: for example, speed 2 times 25 times delta
        // 0.02 is 1 degree.
        float nextWheelsRPM = wheelsRPM *  wheelsRPMModifier * delta;
        
        leftFrontWheel.Rotate(nextWheelsRPM, 0,0);
        rightFrontWheel.Rotate(nextWheelsRPM, 0,0);
        leftRearWheel.Rotate(nextWheelsRPM, 0,0);
        rightRearWheel.Rotate(nextWheelsRPM, 0,0);
    }
}
