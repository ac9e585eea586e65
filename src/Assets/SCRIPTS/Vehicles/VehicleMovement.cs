/*
 * Moves a vehicle model along a path of Bezier segments by running a follow point along the curves
 * and steering the model toward it. SetNewDestination hooks SetCurrentSpeed, MovePoint and Move,
 * in that order, into OnUpdate, which Updater invokes. Speed comes from a curve evaluated at the
 * follow point's height and scaled per segment. At the path end CompletePath unhooks them and
 * reverses into place, coasts to a stop or fires the destination callback. StartMove and
 * MoveDeparture drive the model from the owner Plane's update and coroutines instead. Init must
 * run first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using FishNet;
using JalroRen.PathsTool;
using UnityEngine;

[System.Serializable]
public class VehicleMovement 
{
	public Point CurrentPoint { get; set; }

	[Tooltip("used to increase speed of follow Point")]
    [SerializeField] private float pointBreakingForce = 3f;
	[Tooltip("used to decrease speed of follow Point")]
    [SerializeField] private float pointAccelaretation = 5;
    [Tooltip("used to change Moving object speed")]
    [SerializeField] private float planeModelAcceleration = 5f;
    [SerializeField] private float rotationSpeed = 10f;
    [SerializeField] private float rotateWheelSpeed = 2f;
    /// <summary>
    /// Caps maxSpeed only while follow-me movement is on.
    /// </summary>
    [SerializeField] private float followMeMaxSpeed = 27f;
	
    [Header("Departure")]
    [SerializeField] private float departurePlaneMaxSpeed = 80f;
    [SerializeField] private float departurePlaneTimeToV2Speed = 5f;
    [SerializeField] private float departurePlaneModelYSpeed = 20f;
    [SerializeField] private float departurePlaneRotationTime = 6f;
    [SerializeField] private float departurePlaneRotationTarget = -15f;
    [SerializeField] private float departurePlaneStartTakingOffRotation = -7f;
    [SerializeField] private float departureEndOnY = 1200f;
    [SerializeField] private float departureRotationSpeed = 1f;

    [SerializeField] private Transform movingObject;
    [SerializeField] private Transform followPoint;
    [SerializeField] private Transform wheel;
    /// <summary>
    /// Default curve of speed against the follow point's Y position; Init copies it into
    /// currentCurve.
    /// </summary>
    [SerializeField] private AnimationCurve speed;
    [SerializeField] private Transform[] wheels;

    [Header("Cheats")]
    [Tooltip("experimental. plane will teleport to next point with slight offset. it's position wont be identical to non-cheat plane landinig")]
    [SerializeField] private bool warpSpeed = false;
    public bool GetWarpSpeed(){return warpSpeed;}

	/// <summary>
	/// Starts as an empty lambda so Updater can invoke it before any destination is set.
	/// </summary>
	public System.Action OnUpdate = () => { };
	Action onDestinationReach = () => { };
	/// <summary>
	/// Scales only the vertical part of force in Move.
	/// </summary>
	float landingSpeedMulti = 1f;

    public void SetLandingSpeedMulti(float landingSpeedMulti)
    {
        this.landingSpeedMulti = landingSpeedMulti;
    }


    public void SetBackwardMovement(bool backwardMovement)
    {
        this.backwardMovement = backwardMovement;
    }

    /// <summary>
    /// Distance covered along the current segment, reset to zero at each segment end.
    /// </summary>
    float traveledDistance = 0;

    float currentSpeed;
    float maxSpeed;
    private bool slowdownBeforeDestination;
    private bool breakingInDistance;
    private bool backwardMovement;

    /// <summary>
    /// Index of the segment the follow point is on; CompletePath leaves it at the last index.
    /// </summary>
    int currentConnection = 0;
    /// <summary>
    /// Handle to a running Stopping or StoppingOnPoint coroutine, kept so it can be cancelled.
    /// </summary>
    Coroutine stoppingCoroutine;
	bool followPointMovementEnabled = true;
	bool vehicleMovementEnabled = true;
	/// <summary>
	/// Velocity added to movingObject's position each frame, in units per second.
	/// </summary>
	Vector3 force = Vector3.zero;
	List<PathElement> path;
	/// <summary>
	/// Plane that runs this class's coroutines and whose OnUpdate StartMove uses; set by Init.
	/// </summary>
	Plane owner;

	AnimationCurve breakingInDistanceCurve;
	AnimationCurve currentCurve;

	bool followMeMovement = false;
        public Point LastNonVirtualPoint { get; set; }

        public Transform GetMoving()
        {
            return movingObject;
        }
        public Transform GetFollowPoint()
        {
            return followPoint;
        }
        public float GetCurrentSpeed()
        {
            return currentSpeed;
        }
        public float GetDepartureEndOnY()
        {
            return departureEndOnY;
        }
    public void SetCurrentCurve(AnimationCurve curve) 
	{
		currentCurve = curve;
	}
    public void SetOnDestinationReach(System.Action action)
    {
        onDestinationReach = action;
    }
    public Transform GetFrontWheel()
    {
        return wheel;
    }

    public void SetFollowMeMovement(bool enabled)
    {
        followMeMovement = enabled;
    }
    public float GetPlaneModelAcceleration()
    {
        return planeModelAcceleration;
    }
    public void SetPlaneModelAcceleration(float value)
    {
        planeModelAcceleration = value;
    }
    public void ToggleFollowPointMovement(bool enabled)
    {
        followPointMovementEnabled = enabled;
    }
    public void ToggleVehicleMovement(bool enabled)
    {
        vehicleMovementEnabled = enabled;
    }
    /// <summary>
    /// Re-enabling both cancels any stop in progress. Disabling starts Stopping, which only decays
    /// force; Move keeps applying it, so the model coasts out rather than halting.
    /// </summary>
    public void ToggleVehicleAndVehiclePointMovement(bool enabled)
    {
        followPointMovementEnabled = enabled;
        vehicleMovementEnabled = enabled;

        if (vehicleMovementEnabled && followPointMovementEnabled)
        {
            if (stoppingCoroutine != null)
                owner.StopCoroutine(stoppingCoroutine);
            stoppingCoroutine = null;
            return;
        }

        stoppingCoroutine = owner.StartCoroutine(Stopping());
    }

    public void Init(Plane owner) 
    {
        this.owner = owner;
		currentCurve = speed;
    }

    public void Updater()
    {
        OnUpdate();
    }


    /// <summary>
    /// On a client-only instance in multiplayer it returns without changes. Each handler is removed
    /// before it is added, so repeated calls never subscribe one twice. The order makes each frame
    /// compute speed, then advance the follow point, then move the model.
    /// </summary>
    public void SetNewDestination(List<PathElement> path, bool slowdownBeforeDestination, System.Action onDestionationReach)
    {
        if (LocalNetworkManager.GetInstance().MultiplayerEnabled && InstanceFinder.IsClientOnly)
            return;

        this.path = path;
        traveledDistance = 0;
        currentConnection = 0;
        breakingInDistance = false;
        this.slowdownBeforeDestination = slowdownBeforeDestination;
        this.onDestinationReach = onDestionationReach;

        OnUpdate -= SetCurrentSpeed;
        OnUpdate -= MovePoint;
        OnUpdate -= Move;

        OnUpdate += SetCurrentSpeed;
        OnUpdate += MovePoint;
        OnUpdate += Move;
    }

    private void MovePoint()
    {
        if (!followPointMovementEnabled)
            return;
      
        // Warp mode jumps one whole segment per update and places the model so the wheel's
        // horizontal offset ends on the segment end. With the wheel 3 units ahead of the model in
        // X and the end at (10,0,0), the model goes to (7,0,0).
        if (warpSpeed)
        {
            float distance = path[currentConnection].BezierCurve.Distance;
            followPoint.position = path[currentConnection].BezierCurve.GetPositionOfBezierCurveByDistance(distance);
            followPoint.eulerAngles = new Vector3(0, path[currentConnection].BezierCurve.GetRotationOfBezierCurveByDistance(distance), 0);

            movingObject.rotation = followPoint.rotation;
            var difference = new Vector3(wheel.position.x - movingObject.position.x, 0, wheel.position.z - movingObject.position.z);

            movingObject.position = followPoint.position - difference;
            wheel.rotation = followPoint.rotation;

            // Points tagged VirtualPoint update CurrentPoint but not LastNonVirtualPoint.
            CurrentPoint = path[currentConnection].Point;
            if (!CurrentPoint.CompareTag("VirtualPoint"))
				LastNonVirtualPoint = CurrentPoint;
            OnPlanePointsReach();
            currentConnection++;

            if (currentConnection >= path.Count)
            {
                CompletePath();
                return;
            }

            return;
        }

        
			// At 10 units/s and a 0.02 s frame, the point moves 0.2 further along the curve.
			traveledDistance += currentSpeed * Time.deltaTime;
            Vector3 position = path[currentConnection].BezierCurve.GetPositionOfBezierCurveByDistance(traveledDistance);
            
            followPoint.eulerAngles = new Vector3(0, path[currentConnection].BezierCurve.GetRotationOfBezierCurveByDistance(traveledDistance), 0);
            followPoint.position = position;

            wheel.rotation = followPoint.rotation;

            // Past the segment end the count restarts at zero on the next segment, and the point
            // just reached notifies its IOnPlanePointReach components.
            if (traveledDistance > path[currentConnection].BezierCurve.Distance)
            {
				traveledDistance = 0f;
                CurrentPoint = path[currentConnection].Point;
                if (!CurrentPoint.CompareTag("VirtualPoint"))
						LastNonVirtualPoint = CurrentPoint;
                OnPlanePointsReach();
                currentConnection++;

                if (currentConnection >= path.Count)
                {
                    CompletePath();
                    return;
                }

				// On entering the last segment with slowdown requested, builds a distance-to-speed
				// curve: full speed to halfway, 0.75 at 0.5 units before the end, and 0.25 at the
				// end. A 20-unit segment gives keys (0,max), (10,max), (19.5,0.75) and (20,0.25).
				// This runs only on a segment change, so a one-segment path never uses it.
				if (slowdownBeforeDestination && currentConnection == path.Count - 1)
                {
					Keyframe[] keyframes = new Keyframe[4];
					keyframes[0] = new Keyframe(0, maxSpeed);
					keyframes[1] = new Keyframe(path[currentConnection].BezierCurve.Distance / 2, maxSpeed);
					keyframes[2] = new Keyframe(path[currentConnection].BezierCurve.Distance - 0.5f, 0.75f);
					keyframes[3] = new Keyframe(path[currentConnection].BezierCurve.Distance, 0.25f);

					breakingInDistanceCurve = new AnimationCurve(keyframes);

					breakingInDistance = true;
                }
            }
      
    }
        

    private void OnPlanePointsReach()
    {
        var currentInterfaces = CurrentPoint.GetComponents<IOnPlanePointReach>();
        foreach (var item in currentInterfaces)
        {
            item.OnPointReach(owner);
        }
    }

    /// <summary>
    /// Clears force and starts MoveDeparture on the owner.
    /// </summary>
    public void StartDepartureMoving()
    {
        force = Vector3.zero;
        owner.StartCoroutine(MoveDeparture());
    }

    /// <summary>
    /// Hooks into the owner's OnUpdate, not this class's, starting from zero speed; StopMove
    /// removes the same three handlers.
    /// </summary>
    public void StartMove()
    {
        if (LocalNetworkManager.GetInstance().MultiplayerEnabled && InstanceFinder.IsClientOnly)
            return;

        force = Vector3.zero;
        currentSpeed = 0f;

        owner.OnUpdate += Move;
        owner.OnUpdate += SetCurrentSpeed;
        owner.OnUpdate += WheelAngle;
    }

    public void StopMove()
    {
        if (LocalNetworkManager.GetInstance().MultiplayerEnabled && InstanceFinder.IsClientOnly)
            return;

        owner.OnUpdate -= Move;
        owner.OnUpdate -= SetCurrentSpeed;
        owner.OnUpdate -= WheelAngle;
    }

    /// <summary>
    /// MovePoint has already placed the model in warp mode, so force is only cleared.
    /// </summary>
    public void Move()
    {
        if (warpSpeed)
        {
            force = Vector3.zero;
            return;
        }

        // Turns the model toward the follow point on the horizontal plane, or away from it when
        // reversing, at rotationSpeed degrees per second.
        Vector3 movingDirection = followPoint.position - movingObject.position;
        movingDirection.y = 0f;

        if (backwardMovement)
        {
            movingDirection = -movingDirection;
        }

        movingObject.rotation = Quaternion.RotateTowards(movingObject.rotation, Quaternion.LookRotation(movingDirection), Time.deltaTime * rotationSpeed);

        Vector3 direction = followPoint.position - wheel.position;

        // Scales the target by the wheel's gap to the follow point over clamp(speed/3, 1, 10). At
        // 15 units/s the divisor is 5: a gap of 4 gives 0.8, and a gap of 10 is capped at 1.2 (1
        // backward). A model close behind its point slows, and one far behind can run 20% over
        // currentSpeed.
        float modifier;
        if (backwardMovement)
            modifier = Mathf.Clamp(Vector3.Distance(wheel.position, followPoint.position) / System.Math.Clamp(currentSpeed / 3f, 1f, 10f), 0f, 1f);
        else
            modifier = Mathf.Clamp(Vector3.Distance(wheel.position, followPoint.position) / System.Math.Clamp(currentSpeed / 3f, 1f, 10f), 0f, 1.2f);
        
        // With vehicle movement disabled, force keeps its value so Stopping can decay it.
        if (vehicleMovementEnabled)
            force = Vector3.Lerp(force, direction.normalized * currentSpeed * modifier, Time.deltaTime * planeModelAcceleration);

        Vector3 forceTemp = force;
        forceTemp.y = forceTemp.y * landingSpeedMulti;

        movingObject.position += Time.deltaTime * forceTemp;

        // Keeps the model from going below -0.12 in Y.
        if (movingObject.position.y < -0.12f)
        {
            movingObject.position = new Vector3(movingObject.position.x, -0.12f, movingObject.position.z);
        }
    }

    /// <summary>
    /// Eases the wheel toward the direction from the model to the follow point, blending by
    /// deltaTime each frame.
    /// </summary>
    private void WheelAngle()
    {
        wheel.rotation = Quaternion.Lerp(wheel.rotation, Quaternion.LookRotation((followPoint.position - movingObject.position)), Time.deltaTime);
    }

    /// <summary>
    /// Takeoff coroutine with no exit of its own. While the vertical rotator's normalized pitch is
    /// at or above the start angle, the plane rolls: horizontal force eases in cubically toward
    /// departurePlaneMaxSpeed. Once departurePlaneTimeToV2Speed seconds have passed, the owner's
    /// pitch rotation to the target starts, only once. After the pitch passes the start angle, only
    /// the climb speed changes.
    /// </summary>
    public IEnumerator MoveDeparture()
    {
        float deltaTimeAcc = 0f;
        bool rotating = false;

        while (true)
        {
            float modelRotation = Utility.NormalizeAngle(owner.GetVerticalRotator().localEulerAngles.x);
            float takingOffRotation = Utility.NormalizeAngle(departurePlaneStartTakingOffRotation);

            if (modelRotation >= takingOffRotation)
            {
                Vector3 movingDirection = followPoint.position - movingObject.position;
                movingDirection.y = 0f;

                movingObject.rotation = Quaternion.RotateTowards(movingObject.rotation, Quaternion.LookRotation(movingDirection), Time.deltaTime * departureRotationSpeed);
                wheel.rotation = followPoint.rotation;

                Vector3 direction = followPoint.position - wheel.position;
                direction.y = 0f;

                force.x = LeanTween.easeInCubic(0f, direction.normalized.x * departurePlaneMaxSpeed, deltaTimeAcc / departurePlaneTimeToV2Speed);
                force.z = LeanTween.easeInCubic(0f, direction.normalized.z * departurePlaneMaxSpeed, deltaTimeAcc / departurePlaneTimeToV2Speed);

                if (!rotating && deltaTimeAcc >= departurePlaneTimeToV2Speed)
                {
                    owner.StartCoroutine(owner.RotationCorroutine(new Vector3(departurePlaneRotationTarget, 0, 0), departurePlaneRotationTime, null));
                    rotating = true;
                }
            }
            else
            {
                // Climb follows how far the pitch has moved from the start angle toward the
                // target. Halfway gives 0.5, so with the default 20 the vertical speed is 20 ×
                // 0.5³ = 2.5. Horizontal force keeps its last value.
                force.y = LeanTween.easeInCubic(0f, departurePlaneModelYSpeed, (modelRotation - takingOffRotation) / (Utility.NormalizeAngle(departurePlaneRotationTarget) - takingOffRotation));
            }

            movingObject.position += Time.deltaTime * force;
            RotateWheels();

            deltaTimeAcc += Time.deltaTime;
            yield return null;
        }
    }

    /// <summary>
    /// Blends force toward zero by a factor growing from 0 to 1 over about a second; it does not
    /// move the model itself.
    /// </summary>
    private IEnumerator Stopping()
    {
        float deltaTime = 0f;
        while (deltaTime <= 1f)
        {
            force = Vector3.Lerp(force, Vector3.zero, deltaTime);
            deltaTime += Time.deltaTime;
            yield return null;
        }
        stoppingCoroutine = null;
    }

    /// <summary>
    /// Unhooks the owner-driven movement, then coasts to a stop and fires the destination callback.
    /// </summary>
    public void StartStoppingOnPoint()
    {
        StopMove();
        stoppingCoroutine = owner.StartCoroutine(StoppingOnPoint());
    }

    /// <summary>
    /// Decays force linearly to zero over about a second with Y held at 0. It moves the model
    /// itself since Move is no longer running, then fires onDestinationReach.
    /// </summary>
    private IEnumerator StoppingOnPoint()
    {
        float deltaTime = 0f;
        var startingForce = force;
        while (deltaTime <= 1f)
        {
            force = Vector3.Lerp(startingForce, Vector3.zero, deltaTime);
            force.y = 0f;
            movingObject.position += Time.deltaTime * force;
            RotateWheels();

            deltaTime += Time.deltaTime;
            yield return null;
        }

        stoppingCoroutine = null;
        onDestinationReach?.Invoke();
    }

    /// <summary>
    /// Reverse parking until the wheel is within 1 unit of the final path point. The model turns
    /// against the follow point's forward at half rotation speed and is pushed as in backward Move,
    /// without vertical motion. It relies on CompletePath having set currentConnection to the last
    /// index.
    /// </summary>
    private IEnumerator BackwardStop()
    {
        while (Vector3.Distance(wheel.position, path[currentConnection].Point.transform.position) >= 1f)
        {
            movingObject.rotation = Quaternion.RotateTowards(movingObject.rotation, Quaternion.LookRotation(-followPoint.forward), Time.deltaTime * rotationSpeed / 2);
            Vector3 direction = followPoint.position - wheel.position;
            float modifier = Mathf.Clamp(Vector3.Distance(wheel.position, followPoint.position) / System.Math.Clamp(currentSpeed / 3f, 1f, 10f), 0f, 1f);

            if (vehicleMovementEnabled)
                force = Vector3.Lerp(force, direction.normalized * currentSpeed * modifier, Time.deltaTime * planeModelAcceleration);

            Vector3 forceTemp = force;
            forceTemp.y = 0;

            movingObject.position += Time.deltaTime * forceTemp;
            RotateWheels();
            yield return null;
        }

        onDestinationReach?.Invoke();
    }

    /// <summary>
    /// The curve value at the follow point's height times the segment's SpeedMod gives maxSpeed.
    /// Below it, speed rises by acceleration × deltaTime and is clamped, e.g. 5 × 0.02 = 0.1 per
    /// frame. Otherwise it falls by the breaking force, floored at 0. The slowdown curve instead
    /// pulls speed toward its value at the travelled distance, and warp mode jumps straight to
    /// maxSpeed.
    /// </summary>
    private void SetCurrentSpeed()
    {
		
        float speedModifier = 1f;

		float currentPointAccelaretation = pointAccelaretation;
		float currentPointBreakingForce = pointBreakingForce;

        // With no path, or past its end, the base rates and a modifier of 1 apply.
        if (path != null && path.Count > currentConnection)
        {
            speedModifier = path[currentConnection].SpeedMod;

            if (path[currentConnection].AccelerationMod > 0)
            {
                currentPointAccelaretation = path[currentConnection].AccelerationMod;
            }
			if (path[currentConnection].BreakingMod > 0)
            {
                currentPointBreakingForce = path[currentConnection].BreakingMod;
            }
        }
        if (followMeMovement)
        {
			maxSpeed = Mathf.Clamp(currentCurve.Evaluate(followPoint.position.y) * speedModifier, 0f, followMeMaxSpeed);
        }
        else
            maxSpeed = currentCurve.Evaluate(followPoint.position.y) * speedModifier;

		float currentMaxSpeed = this.maxSpeed;


        if (!warpSpeed) {
				if (!breakingInDistance)
				{
					if (currentSpeed < currentMaxSpeed)
					{
						currentSpeed += currentPointAccelaretation * Time.deltaTime;
						if (currentSpeed > currentMaxSpeed)
							currentSpeed = currentMaxSpeed;
					}
					else
					{
						currentSpeed -= currentPointBreakingForce * Time.deltaTime;
						if (currentSpeed < 0)
							currentSpeed = 0;
					}
				}
				else
				{
					currentSpeed = Mathf.MoveTowards(currentSpeed, breakingInDistanceCurve.Evaluate(traveledDistance), Time.deltaTime * currentPointBreakingForce);
				}
		} else {
			currentSpeed = maxSpeed;
		}


        RotateWheels();
    }

    /// <summary>
    /// Spins each wheel about local X by force magnitude × rotateWheelSpeed degrees per call,
    /// without deltaTime scaling.
    /// </summary>
    private void RotateWheels()
    {
        var speed = force.magnitude;
        for (int i = 0; i < wheels.Length; i++)
        {
            wheels[i].Rotate(new Vector3(speed * rotateWheelSpeed, 0, 0), Space.Self);
        }
    }

    public void RotateWheelsAngle(float angle)
    {
        for (int i = 0; i < wheels.Length; i++)
        {
            wheels[i].Rotate(new Vector3(angle, 0, 0), Space.Self);
        }
    }

    /// <summary>
    /// Unhooks the path handlers and clamps currentConnection to the last segment. Backward
    /// movement then reverses into place, and an active slowdown curve hands over to
    /// StoppingOnPoint, replacing any stop already running. Otherwise the destination callback
    /// fires at once.
    /// </summary>
    private void CompletePath()
    {
        OnUpdate -= Move;
        OnUpdate -= MovePoint;
        OnUpdate -= SetCurrentSpeed;

        currentConnection = path.Count - 1;

        if (backwardMovement)
        {
            owner.StartCoroutine(BackwardStop());
            return;
        }

        if (breakingInDistance)
        {
            if (stoppingCoroutine != null)
            {
                owner.StopCoroutine(stoppingCoroutine);
            }
            
            stoppingCoroutine = owner.StartCoroutine(StoppingOnPoint());
            return;
        }
        onDestinationReach?.Invoke();
    }
}
