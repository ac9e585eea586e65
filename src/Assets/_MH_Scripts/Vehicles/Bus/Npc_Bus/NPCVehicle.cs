/*
 * Drives a non-player vehicle from startPoint to endPoint along a path that is found
 * asynchronously. When the path arrives, Move and UpdateSpeed subscribe to the Updating event,
 * which Update raises with the frame time on each unpaused frame. A coroutine also reports heading
 * changes through TurnExecuting at a fixed interval. Move advances along the Bezier curve of the
 * current path element and steps to the next element when it passes the curve's length. After the
 * last element, it unsubscribes both handlers, deinitializes the wheels, stops the coroutines and
 * raises DestinationReached.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JalroRen.PathsTool;
using UnityEngine;
using static Enums;

public class NPCVehicle : MonoBehaviour
{
    [SerializeField] private Point startPoint;
    [SerializeField] private Point endPoint;

    [SerializeField] private float targetSpeed = 5;
    [SerializeField] private float acceleration = 5;
    [SerializeField] private float tickingFrequency = 0.05f;

    [SerializeField] private VehicleWheelsController wheelsController;
    
    private List<PathElement> path;
    
    private float currentSpeed;
    private float traveledDistance;
    private int currentConnection;

    private Vector2 prevForward;
    private bool accelerating = true;
    private bool curbing;
    
    /// <summary>
    /// Each event starts with an empty handler, so it can be raised without a null check.
    /// </summary>
    public event Action<float> Updating = (a) => { };
    public event Action DestinationReached = () => { };
    public event Action<float> SpeedChanged = (a) => { };
    public event Action<float> TurnExecuting = (a) => { };

    public Point CurrentPoint { get; private set; }

    public void Start()
    {
        transform.position = startPoint.transform.position;
        
        Pathfinding.GetPathAsync(startPoint, endPoint, OnPathfindingCompleted);
    }

    private void Update()
    {
        // Skipping frames while the time scale is zero or below keeps both movement and speed
        // frozen.
        if (Time.timeScale <= 0)
        {
            return;
        }
        
        Updating(Time.deltaTime);
    }

    IEnumerator TickingRoutine()
    {
        while (true)
        {
            yield return new WaitForSeconds(tickingFrequency);
            
            Vector2 currentForward = new Vector2(transform.forward.x, transform.forward.z);
            // This is the signed angle in degrees between the headings projected onto the XZ
            // plane, measured since the previous tick and not per frame.
            float currentTurnExecuting = Vector2.SignedAngle(prevForward, currentForward);
            
            if (currentTurnExecuting != 0)
            {
                TurnExecuting(currentTurnExecuting);
            }
            
            prevForward = currentForward;
        }
    }
    
    private void OnPathfindingCompleted(List<PathElement> path)
    {
        // Resetting distance and connection index before subscribing makes Move start at the
        // beginning of the first path element.
        this.path = path;
        traveledDistance = 0;
        currentConnection = 0;
        Updating += Move;
        Updating += UpdateSpeed;
        wheelsController.Init(this);
        StartCoroutine(TickingRoutine());
    }

    private void UpdateSpeed(float delta)
    {
        // Moves currentSpeed toward targetSpeed by acceleration units per second and clamps it at
        // the target. For example, speed 0, target 5 and acceleration 5 reach 5 after one second
        // of frames. SpeedChanged fires on every frame in which the speed differed at the start.
        if (currentSpeed != targetSpeed)
        {
            if (currentSpeed < targetSpeed)
            {
                curbing = false;
                accelerating = true;
            }
            else
            {
                curbing = true;
                accelerating = false;
            }
            
            if (accelerating)
            {
                currentSpeed += acceleration * delta;
                
                if (currentSpeed > targetSpeed)
                {
                    currentSpeed = targetSpeed;
                    accelerating = false;
                }
            }
            else if (curbing)
            {
                currentSpeed -= acceleration * delta;
                
                if (currentSpeed < targetSpeed)
                {
                    currentSpeed = targetSpeed;
                    curbing = false;
                }
            }

            SpeedChanged(currentSpeed);
        }
    }

    private void Move(float delta)
    {
        traveledDistance += (currentSpeed * delta);
        // traveledDistance counts from the start of the current path element, not from the start
        // of the whole path.
        transform.position = path[currentConnection].BezierCurve.GetPositionOfBezierCurveByDistance(traveledDistance);
        
        var yRot = path[currentConnection].BezierCurve.GetRotationOfBezierCurveByDistance(traveledDistance);

        // A yaw of exactly zero leaves the previous rotation unchanged.
        if (yRot != 0f)
        {
            transform.eulerAngles = new Vector3(0, yRot, 0);
        }
        
        if (traveledDistance > path[currentConnection].BezierCurve.Distance)
        {
            // Any distance beyond the curve's length is dropped and not carried into the next
            // element. CurrentPoint becomes the point of the element just finished.
            traveledDistance = 0;
            CurrentPoint = path[currentConnection].Point;
            currentConnection++;

            if (currentConnection >= path.Count)
            {
                Updating -= Move;
                Updating -= UpdateSpeed;
                wheelsController.Deinit(this);
                StopAllCoroutines();
                DestinationReached();
            }
        }
    }
}
