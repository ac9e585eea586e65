/*
 * Drives a networked NPC that walks a queue of NavMesh points or follows a transform, crosses
 * off-mesh links with a scripted lerp, fades its renderers in and out, and blends hand IK onto
 * targets looked up through its plane. An outside caller ticks Updater each frame, and movement
 * steps run only while canBeUpdated is set; ShowCoroutine sets it after a fade-in and
 * HideCoroutine clears it after a fade-out. In multiplayer, Show, Hide and the IK setters act only
 * on the server, apply locally and reach clients through observer RPCs, while pure clients disable
 * their NavMeshAgent. Step and ambient FmodEvent parameters come from a downward ground spherecast
 * and from per-area overlap counters.
 */
using static Delegates;
using static Enums;
using FishNet;
using FishNet.Component.Animating;
using FishNet.Connection;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using FishNet.Transporting;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Animations.Rigging;

public class NPCCharacter : NetworkBehaviour, IAnimationReceiver
{
    [SerializeField] Collider charCollider;
    [SerializeField] bool female = false;
    /// <summary>
    /// Remaining path length below which UpdateDestination counts the current queued point as
    /// reached; at 1, the agent switches to the next point once less than 1 unit of path is left.
    /// </summary>
    [SerializeField] float distanceToChangePoint = 1f;
    [SerializeField] float linkSpeedMulti = 0.2f;
    [SerializeField] float fadeInTime = 1f;
    [SerializeField] Transform testTransform;

    /// <summary>
    /// Upper bound, in real-time seconds, for ForceDespawnTimerCoroutine before it invokes its
    /// callback.
    /// </summary>
    [SerializeField] float forceDespawnTime = 300f;
    /// <summary>
    /// Minimum distance the NPC must cover in each check interval; covering less ends the despawn
    /// timer early.
    /// </summary>
    [SerializeField] float forceDespawnDistance = 2f;
    /// <summary>
    /// Seconds between the distance checks made by the despawn timer.
    /// </summary>
    [SerializeField] float forceDespawnDistanceTimeStep = 30;

    [SerializeField] FmodEvent stepsAudio;
    [SerializeField] FmodEvent ambientAudio;
    [SerializeField] LayerMask audioLayerMask;

    [SerializeField] private AnimationSettings animationSettings = new AnimationSettings()
    {
        walkingSpeedMultiplier = 0.5f,
        blockRotationOnStay = false,
        stayDistanceThreshold = 0.2f
    };

    /// <summary>
    /// Queue of path points in which element 0 is the point being walked to; MoveToNextPoint
    /// removes it once it is reached and aims the agent at the new front.
    /// </summary>
    private List<Vector3> destinationPoints = new List<Vector3>();
    private Animator animator;
    private NetworkAnimator networkAnimator;
    private NavMeshAgent agent;
    private List<Renderer> renderers = new List<Renderer>();

    /// <summary>
    /// Synchronised from the server so that clients resolve the IK target enums in the RPCs against
    /// the same plane.
    /// </summary>
    [SyncVar] public Plane plane;

    private DestinationPlace destinationPlace;
    private Transform destinationTransform;
    private System.Action destinationReachedAction;
    private NPCTaskCompleted taskAction;

    /// <summary>
    /// Value passed as the Surface parameter of step sounds: 2 over ground tagged Steel, otherwise
    /// 0, as set by CheckGroundType.
    /// </summary>
    private float surface;
    private float startingSpeed;
    private bool canBeUpdated;
    private bool movingOnLink;
    /// <summary>
    /// Lets destinationReachedAction fire only once per SetDestinationReached call; it also gates
    /// the position lerp in WaitForAnimationEnd.
    /// </summary>
    private bool counted;
    private bool destinationReachedSent;
    private Coroutine movingOnLinkCor;
    private Coroutine forceDespawnTimerCoroutine;
    /// <summary>
    /// Cached InOutPassengers value (0 inside any counted area, 1 outside) sent with every step
    /// one-shot.
    /// </summary>
    private int inOutAudioParameter;
    /// <summary>
    /// Angular speed saved in Awake, which ResolveAgentRotation restores after it has zeroed the
    /// speed.
    /// </summary>
    private float agentAngularSpeed;
    /// <summary>
    /// Overlap counter per area; only these seeded keys can be incremented, because ++ on a missing
    /// key throws KeyNotFoundException.
    /// </summary>
    public Dictionary<AudioAreas, int> audioAreas = new Dictionary<Enums.AudioAreas, int>()
    {
       { AudioAreas.Plane, 0 },
       { AudioAreas.Terminal, 0 },
       { AudioAreas.JetWay, 0 }
    };

    [System.Serializable]
    public struct AnimationSettings
    {
        /// <summary>
        /// Scales agent velocity into the animator's Speed parameter; 1.2 m/s with 0.5 gives 0.6.
        /// </summary>
        public float walkingSpeedMultiplier;
        /// <summary>
        /// When true, agent rotation is frozen while within stayDistanceThreshold of
        /// destinationTransform.
        /// </summary>
        public bool blockRotationOnStay;
        public float stayDistanceThreshold;
        
        [Header("Inverse Kinematics: ")]
        public ChainIKConstraint lHandIK;
        public ChainIKConstraint rHandIK;
    }

    public class NPCCharacterAnimation
    {
        [System.Serializable] public struct IKPoints
        {
            public Transform LIKPoint;
            public Transform RIKPoint;
        }

        /// <summary>
        /// Parameter hashes are computed once so per-frame animator calls skip string hashing.
        /// </summary>
        public static readonly int planeTypeIndexer = Animator.StringToHash("PlaneType");

        public static readonly int femaleAnimation = Animator.StringToHash("Female");
        public static readonly int walkAnimation = Animator.StringToHash("Walk");
        public static readonly int speedAnimation = Animator.StringToHash("Speed");
        public static readonly int turnAnimation = Animator.StringToHash("TurnAngle");
        public static readonly int turnToggleAnimation = Animator.StringToHash("Turn");
        public static readonly string turnStateTag = "Turning";

        public static void SetPlaneTypeForAnimator(Animator anim, Enums.Plane type) => anim.SetInteger(planeTypeIndexer, (int)type);

        /// <summary>
        /// Fades a chain IK weight toward 1 (state true) or 0 over time seconds with a LeanTween
        /// keyed on the constraint's GameObject; a running tween on that object is paused first,
        /// and a fade-in then starts from 0 rather than from the partly faded weight.
        /// </summary>
        public static void TweenIK(ChainIKConstraint ik, bool state, float time)
        {
            float currentWeight = ik.weight;

            if (LeanTween.isTweening(ik.gameObject))
            {
                LeanTween.pause(ik.gameObject);
                if (state) currentWeight = 0;
            }

            LeanTween.value(ik.gameObject, currentWeight, state ? 1 : 0, time).setOnUpdate((float val) =>
            {
                ik.weight = val;
            });
        }
    }

    /// <summary>
    /// Appends the point to the queue and also makes it the agent's destination at once, without
    /// waiting for earlier queued points.
    /// </summary>
    public void SetDestination(Vector3 point)
    {
        destinationPoints.Add(point);
        agent.SetDestination(point);
    }
    public List<Vector3> GetDestinationPoints() => destinationPoints;
    public void SetCanBeUpdated(bool value) => canBeUpdated = value;
    public void SetPlaneCode(Plane plane) => this.plane = plane;
    public string GetPlaneCode() => plane.GetPlaneCode();
    public Plane GetPlane() => plane;
    public bool GetCanBeUpdated() => canBeUpdated;
    public void SetDestinationPlace(DestinationPlace destinationPlace) => this.destinationPlace = destinationPlace;
    public DestinationPlace GetDestinationPlace() => destinationPlace;
    public bool GetCounted() { return counted; }
    public void SetDestinationTransform(Transform trans) => destinationTransform = trans;
    public Transform GetDestinationTransform() => destinationTransform;
    public float GetStartingSpeed() => startingSpeed;
    /// <summary>
    /// The multiplier always applies to the speed saved in Awake, so calls don't compound: a
    /// starting speed of 1.5 with 0.5 gives 0.75, however often it is called.
    /// </summary>
    public void SetSpeedMulti(float speedMulti) => agent.speed = startingSpeed * speedMulti;
    /// <summary>
    /// Clears the once-only flag so that the new action can fire on the next arrival.
    /// </summary>
    public void SetDestinationReached(System.Action action)
    {
        destinationReachedSent = false;
        destinationReachedAction = action;
    }
    public void SetDistanceToChangePoint(float distance) => distanceToChangePoint = distance;
    public void SetTaskAction(NPCTaskCompleted action) => taskAction = action;

    public void SetPlaneType(Enums.Plane type) => NPCCharacterAnimation.SetPlaneTypeForAnimator(this.animator, type);
    public void SetCounted(bool counted) { this.counted = counted; }

    public void SetForceDespawnTime(float time) => forceDespawnTime = time;

    #region Internal.
    /// <summary>
    /// Server entry point: resolves the enum targets through plane, applies them locally, then
    /// sends the enums rather than transforms, so each client resolves them against its own synced
    /// plane; in multiplayer a non-server caller only logs an error.
    /// </summary>
    public void SetIKTarget(PushbackTargetTransform lHand, PushbackTargetTransform rHand, float time)
    {
        if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
        {
            if (!InstanceFinder.IsServer)
            {
                Debug.LogError("It should be invoked only on the server!");
                return;
            }
        }
        SetIKTargetInternal(plane.GetTargetTransform(lHand), plane.GetTargetTransform(rHand), time);        

        if (InstanceFinder.IsServer) ObserverRpcSetIKTarget(lHand, rHand, time);
    }

    /// <summary>
    /// ExcludeServer keeps the server from applying the same change a second time.
    /// </summary>
    [ObserversRpc(ExcludeServer = true)]
    void ObserverRpcSetIKTarget(PushbackTargetTransform lHand, PushbackTargetTransform rHand, float time)
    {
        SetIKTargetInternal(plane.GetTargetTransform(lHand), plane.GetTargetTransform(rHand), time);
    }
    
    /// <summary>
    /// A hand with a null target fades out, or drops to zero at once when time &lt;= 0. With time
    /// &gt; 0 the rebuild is delayed through IKWait, and a pending wait is cancelled with both
    /// weights zeroed so its older targets are never built; with time &lt;= 0 the rig is rebuilt
    /// immediately.
    /// </summary>
    void SetIKTargetInternal(Transform lHand, Transform rHand, float time = 0f)
    {
        if (animationSettings.lHandIK == null || animationSettings.rHandIK == null) return;
        if (lHand == null)
        {
            if (time <= 0) animationSettings.lHandIK.weight = 0;
            else NPCCharacterAnimation.TweenIK(animationSettings.lHandIK, false, time);
        }
        if (rHand == null)
        {
            if (time <= 0) animationSettings.rHandIK.weight = 0;
            else NPCCharacterAnimation.TweenIK(animationSettings.rHandIK, false, time);
        }

        if (time > 0)
        {
            if (ikWait != null)
            {
                StopCoroutine(ikWait);
                animationSettings.lHandIK.weight = 0;
                animationSettings.rHandIK.weight = 0;
            }
            ikWait = StartCoroutine(IKWait(time, lHand, rHand));
            return;
        }

        RebuildIK(lHand, rHand);
    }

    /// <summary>
    /// Same server-only routing as the other overload, but this one rebuilds at once and then fades
    /// the weights toward state.
    /// </summary>
    public void SetIKTarget(PushbackTargetTransform lHand, PushbackTargetTransform rHand, bool state, float time = 0.5f, bool controlledByAnimation = false)
    {
        if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
        {
            if (!InstanceFinder.IsServer)
            {
                Debug.LogError("It should be invoked only on the server!");
                return;
            }
        }

        SetIKTargetInternal(plane.GetTargetTransform(lHand), plane.GetTargetTransform(rHand), state, time, controlledByAnimation);

        if(InstanceFinder.IsServer) ObserverRpcSetIKTarget(lHand, rHand, state, time, controlledByAnimation);
    }

    [ObserversRpc(ExcludeServer = true)]
    void ObserverRpcSetIKTarget(PushbackTargetTransform lHand, PushbackTargetTransform rHand, bool state, float time, bool controlledByAnimation)
    {
        SetIKTargetInternal(plane.GetTargetTransform(lHand), plane.GetTargetTransform(rHand), state, time, controlledByAnimation);
    }

    /// <summary>
    /// Passing 0 forces the immediate RebuildIK branch before any weight tween starts; with
    /// controlledByAnimation the weights are left unchanged here.
    /// </summary>
    void SetIKTargetInternal(Transform lHand, Transform rHand, bool state, float time, bool controlledByAnimation)
    {
        SetIKTargetInternal(lHand, rHand, 0);
        if (controlledByAnimation) return;
        if (lHand != null) NPCCharacterAnimation.TweenIK(animationSettings.lHandIK, state, time);
        if (rHand != null) NPCCharacterAnimation.TweenIK(animationSettings.rHandIK, state, time);
    }

    /// <summary>
    /// Does nothing unless the animator's object has a RigBuilder. A null hand keeps its previous
    /// target, rig layer and rotation weights are forced to 1 so only the constraint weight
    /// controls the blend, and Build runs last so the new targets take effect.
    /// </summary>
    void RebuildIK(Transform lHand, Transform rHand)
    {
        if (animator.TryGetComponent(out RigBuilder rigBuilder))
        {
            rigBuilder.Clear();

            if (lHand != null) animationSettings.lHandIK.data.target = lHand;
            if(rHand != null) animationSettings.rHandIK.data.target = rHand;

            foreach (RigLayer layer in rigBuilder.layers)
            {
                layer.rig.weight = 1;
            }

            animationSettings.lHandIK.data.chainRotationWeight = 1;
            animationSettings.lHandIK.data.tipRotationWeight = 1;
            animationSettings.rHandIK.data.chainRotationWeight = 1;
            animationSettings.rHandIK.data.tipRotationWeight = 1;

            rigBuilder.Build();
        }
    }
    #endregion

    public void TeleportAgent(Transform t)
    {
        // With root motion on, the child animator's local offset is subtracted so the child, not
        // the root, lands on t.
        Vector3 posOffset = animator.applyRootMotion ? animator.transform.localPosition : Vector3.zero;
        Vector3 newPos = t.position - posOffset;

        // Warp keeps the agent's internal position in step; if it fails, the transform is moved
        // directly.
        if (!agent.Warp(newPos))
        {
            transform.position = newPos;
        }

        // Keeps only t's yaw, zeroing pitch and roll.
        transform.eulerAngles = Vector3.Scale(t.eulerAngles, Vector3.up);
        // The child's local rotation is reset because the root now carries the yaw that SnapTo
        // tweened onto the child.
        animator.transform.localEulerAngles = Vector3.zero;
    }

    /// <summary>
    /// Quantises an angle to the turn-animation steps while keeping its sign: -100 gives -90, 60
    /// gives 45 and 30 gives 0.
    /// </summary>
    static float AngleSigned(float angle)
    {
        float absAngle = Mathf.Abs(angle);

        float fit = 0f;
        if (absAngle >= 45f)
            fit = 45f;
        if (absAngle >= 90f)
            fit = 90f;

        return fit * Mathf.Sign(angle);
    }

    /// <summary>
    /// Returns only a sign. With Unity's Cross, a target to the right of fwd (about up) gives a
    /// positive dot and so -1, and a target to the left gives 1.
    /// </summary>
    static float SignedAngleBetween(Vector3 fwd, Vector3 targetDir, Vector3 up)
    {
        float dot = Vector3.Dot(Vector3.Cross(fwd, targetDir), up);
        if (dot > 0f)
        {
            return -1f;
        }
        else
        {
            return 1f;
        }
    }
    public void SnapTo(Transform t, System.Action callback) => SnapTo(t, false, callback);
    /// <summary>
    /// Resets the turn timeout counters and passes the unsigned angle between t's facing and the
    /// animator's facing to WaitForAnimationEnd.
    /// </summary>
    public void SnapTo(Transform t, bool snapToGround, System.Action callback)
    {
        timeConstraint = 0;
        rotConstraint = 0;

        float angle = DeltaAngle(t);
        StartCoroutine(WaitForAnimationEnd(angle, t, snapToGround, callback));
    }
    private float DeltaAngle(Transform t) => Vector3.Angle(t.forward, animator.transform.forward);
    private IEnumerator WaitForAnimationEnd(float angle, Transform t, bool snapToGround, System.Action callback)
    {
        // The turn starts only after the destination queue has drained.
        yield return new WaitUntil(() => GetDestinationPoints().Count < 1);

        //Turn
        float sign = SignedAngleBetween(animator.transform.forward, t.position - animator.transform.position, animator.transform.up);
        // Only the size of the quantised step is used, through restAngle: for angle 120 the step
        // is 90, so restAngle is 30 and the turn animation plays until the gap falls below 30.
        float anim = AngleSigned(angle * sign);
        float restAngle = angle - Mathf.Abs(anim);

        Vector3 position = snapToGround ? new Vector3(t.position.x, 0, t.position.z) : t.position;

        // Baseline stored for rotationConstraint.
        rotConstraint = animator.transform.rotation.y;
        animator.SetFloat(NPCCharacterAnimation.turnAnimation, angle * sign);
        animator.SetBool(NPCCharacterAnimation.turnToggleAnimation, true);

        // Turning ends when the remaining gap is smaller than restAngle or after 8 s of
        // accumulated frame time in TimeConstraint.
        yield return new WaitUntil(
            () => DeltaAngle(t) < restAngle || TimeConstraint() || rotationConstraint());

        animator.SetFloat(NPCCharacterAnimation.turnAnimation, 0);
        animator.SetBool(NPCCharacterAnimation.turnToggleAnimation, false);

        // A 0.2 s tween sets the target yaw. Position is pulled toward the target only when
        // destinationReachedSent is set, and because each update lerps from the current position
        // by the tween value, the gap closes progressively.
        LeanTween.rotate(animator.gameObject, new Vector3(animator.transform.eulerAngles.x, t.eulerAngles.y, animator.transform.eulerAngles.z), 0.2f).setOnUpdate((float val) =>
        {
            if (destinationReachedSent)
            {
                animator.transform.position = Vector3.Lerp(animator.transform.position, position, val);
            }
        });

        // Matches the tween length so that TeleportAgent reads the final pose.
        yield return new WaitForSeconds(0.2f);

        // Moves the root and agent to where the child ended up, then resets the child before the
        // callback runs.
        TeleportAgent(animator.transform);
        callback();
    }

    public NavMeshAgent GetAgent() => agent;

    private void Start()
    {
        // Instances given a testTransform register themselves with PassengerManager.
        if (testTransform != null) PassengerManager.GetInstance().AddToNPCList(this);

        ambientAudio.Play();

        // Sets the initial ground and area parameters so the first step sounds carry the right
        // values.
        CheckGroundType();
        SetAmbienceAudioParameter();
    }
#region Networking callbacks.
    public override void OnStartServer()
    {
        base.OnStartServer();
        // Unsubscribed in OnStopServer so the handler doesn't outlive the server.
        ServerManager.OnRemoteConnectionState += HandleRemoteClientConnectionState;
    }
    public override void OnStopServer()
    {
        base.OnStopServer();
        ServerManager.OnRemoteConnectionState -= HandleRemoteClientConnectionState;
    }
    [Server]
    private void HandleRemoteClientConnectionState(NetworkConnection connection, RemoteConnectionStateArgs remoteConnectionStateArgs)
    {
        // Acts only when a remote client's connection stops and that client owns this NPC; the NPC
        // is then left without an owner.
        if (remoteConnectionStateArgs.ConnectionState != RemoteConnectionState.Stopped) return;

        if (OwnerId != connection.ClientId) return;

        RemoveOwnership();
    }
    public override void OnStartClient()
    {
        base.OnStartClient();

        // The host keeps its agent; pure clients disable theirs so pathing runs only on the server
        // instance.
        if (IsServer) return;

        agent.enabled = false;
    }
#endregion

    /// <summary>
    /// Path and link steps run only while canBeUpdated is set, whereas animation parameters and the
    /// walk audio update every tick.
    /// </summary>
    public void Updater()
    {
        if (canBeUpdated)
        {
            UpdateDestination();
            UpdateNavMeshLink();
        }

        UpdateAnimation();
        CheckSpeed();
    }

    public void ResetDestination()
    {
        agent.ResetPath();
        destinationPoints.Clear();
    }
    public void TaskCompleted(PushbackState state) => taskAction?.Invoke(state);
    
    /// <summary>
    /// In multiplayer the trigger goes through NetworkAnimator; SetAnimationBool below always sets
    /// the local animator only.
    /// </summary>
    public void PlayAnimation(string animationName)
    {
        if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
        {
            networkAnimator.SetTrigger(animationName);
        }
        else animator.SetTrigger(animationName);
    }
    public void SetAnimationBool(string animationName, bool value) => animator.SetBool(animationName, value);

    public void AddDestinationPoints(List<Vector3> points)
    {
        foreach (Vector3 p in points) destinationPoints.Add(p);
    }
    public void AddDestinationPoint(Vector3 point) => destinationPoints.Add(point);
    /// <summary>
    /// Expects a non-empty queue. It pops the front and retargets, and once the queue is empty the
    /// agent keeps its last destination.
    /// </summary>
    private void MoveToNextPoint()
    {
        destinationPoints.RemoveAt(0);
        if (destinationPoints.Count != 0)
        {
            agent.SetDestination(destinationPoints[0]);
        }
    }
    /// <summary>
    /// Throws ArgumentOutOfRangeException on an empty queue.
    /// </summary>
    public void StartMoving() => agent.SetDestination(destinationPoints[0]);

    private void UpdateDestination()
    {
        if (destinationTransform == null)
        {
            float dist = agent.GetPathRemainingDistance();
            // Arrival requires a computed path, no link traversal and a remaining distance above
            // -0.5. After MoveToNextPoint sets a new destination, pathPending blocks the next
            // frame, so at most one point is popped per path calculation.
            if (movingOnLink == false && !agent.pathPending && dist < distanceToChangePoint && dist > -0.5f)
            {
                if (!destinationReachedSent)
                {
                    destinationReachedAction?.Invoke();
                    destinationReachedSent = true;
                }

                if (destinationPoints.Count != 0)
                {
                    MoveToNextPoint();
                }
            }
        }
        else
        {
            // The destination is re-issued every tick so that a moving transform is followed;
            // arrival here uses a fixed 0.1 instead of distanceToChangePoint.
            agent.SetDestination(destinationTransform.position);

            float dist = agent.GetPathRemainingDistance();
            if (destinationReachedSent == false && dist >= 0 && dist < 0.1f)
            {
                destinationReachedSent = true;
                destinationReachedAction?.Invoke();
            }   
        }

        ResolveAgentRotation();
    }
    
    /// <summary>
    /// Walk turns on above 0.25 m/s. On a link the agent's velocity is zeroed, so Speed becomes
    /// agent.speed / 4 instead, for example 0.5 at a speed of 2.
    /// </summary>
    private void UpdateAnimation()
    {
        if (movingOnLink == false)
        {
            float agentSpeed = agent.velocity.magnitude;

            if (agentSpeed > 0.25f) 
                animator.SetBool(NPCCharacterAnimation.walkAnimation, true);
            else
                animator.SetBool(NPCCharacterAnimation.walkAnimation, false);
            
            animator.SetFloat(NPCCharacterAnimation.speedAnimation, agentSpeed * animationSettings.walkingSpeedMultiplier);
        }
        else
        {
            animator.SetBool(NPCCharacterAnimation.walkAnimation, true);
            animator.SetFloat(NPCCharacterAnimation.speedAnimation, agent.speed / 4);
        }
    }

    /// <summary>
    /// Switches only when the stay state changes, restoring the angular speed saved in Awake.
    /// </summary>
    private void ResolveAgentRotation()
    {
        if (!animationSettings.blockRotationOnStay || destinationTransform == null) return;

        bool stayCondition = Vector3.Distance(destinationTransform.position, transform.position) < animationSettings.stayDistanceThreshold;

        if (stayCondition && agent.updateRotation)
        {
            agent.updateRotation = false;
            agent.angularSpeed = 0f;
        }

        if (!stayCondition && !agent.updateRotation) 
        {
            agent.updateRotation = true;
            agent.angularSpeed = agentAngularSpeed;
        }
    }

    /// <summary>
    /// Fires once per link, because movingOnLink stays true until MoveAcrossNavMeshLink finishes.
    /// </summary>
    private void UpdateNavMeshLink()
    {
        if (agent.isOnOffMeshLink && movingOnLink == false)
        {
            if (movingOnLinkCor != null)
            {
                StopCoroutine(movingOnLinkCor);
            }

            movingOnLink = true;
            movingOnLinkCor = StartCoroutine(MoveAcrossNavMeshLink());

            CheckGroundType();
        }
    }
    /// <summary>
    /// Reads the link data before CompleteOffMeshLink ends the link, then stops the agent and
    /// detaches the transform, so the agent's simulated position jumps ahead while the transform is
    /// lerped after it.
    /// </summary>
    private IEnumerator MoveAcrossNavMeshLink()
    {
        Vector3 path = transform.position;
        transform.rotation = Quaternion.Euler(0, transform.rotation.eulerAngles.y, 0);

        foreach (Vector3 corner in agent.path.corners)
        {
            Debug.DrawLine(path, corner, Color.red, 1.0f);
            path = corner;
        }

        Vector3 endPos = agent.destination;

        OffMeshLinkData data = agent.currentOffMeshLinkData;

        Vector3 startPos = transform.position;
        endPos = data.endPos + Vector3.up * agent.baseOffset;

        agent.isStopped = true;
        agent.velocity = Vector3.zero;
        agent.CompleteOffMeshLink();

        agent.updatePosition = false;
        agent.updateRotation = false;

        // When both link ends are zero the lerp is skipped and only the restore steps run.
        if (data.endPos != Vector3.zero || data.startPos != Vector3.zero)
        {
            endPos = agent.nextPosition;

            float dist = (endPos - startPos).magnitude;
            // Duration is dist / (speed² / 4): 4 units at speed 2 take 4 s, and at speed 4 they
            // take 1 s.
            float duration = dist / ((agent.speed * agent.speed) / 4);

            float t = 0.0f;
            float tStep = 1.0f / duration;
            while (t < 1.0f)
            {
                // The end point is re-sampled each frame to the nearest NavMesh point within 100
                // units of agent.nextPosition, falling back to nextPosition itself.
                if (NavMesh.SamplePosition(agent.nextPosition, out NavMeshHit hit, 100, NavMesh.AllAreas))
                {
                    endPos = hit.position;
                }
                else
                {
                    endPos = agent.nextPosition;
                }

                Vector3 newLookDir = endPos - startPos;
                newLookDir.y = 0;
                Vector3 lookDir = newLookDir.normalized;
                // Turns toward the horizontal direction of travel at 100 degrees per second.
                transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(lookDir), Time.deltaTime * 100);
                transform.position = Vector3.Lerp(startPos, endPos, t);
               
                t += tStep * Time.deltaTime;
                yield return null;
            }
        }


        agent.updatePosition = true;
        agent.updateRotation = true;
        movingOnLink = false;

        CheckGroundType();

        agent.isStopped = false;
        movingOnLinkCor = null;

        transform.rotation = Quaternion.Euler(0, transform.rotation.eulerAngles.y, 0);
    }

    public void Hide(NpcAction action = null)
    {
        // The force-despawn timer is stopped first so it can't fire during the fade.
        StopDespawnTimer();
        if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
        {
            // The server fades with the callback and clients fade through the RPC without one; in
            // multiplayer, calls on a non-server instance do nothing.
            if (IsServer)
            {
                StartCoroutine(HideCoroutine(action));
                HideObserversRpc();
            }
        }
        else
        {
            StartCoroutine(HideCoroutine(action));
        }
    }
    public void Show(NpcAction action = null)
    {
        if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
        {
            if (IsServer)
            {
                // This RPC doesn't exclude the server, so the server fades in through it as well.
                ShowObserversRpc();
            }
        }
        else
        {
            StartCoroutine(ShowCoroutine(action));
        }
    }

    [ObserversRpc(ExcludeServer = true)]
    private void HideObserversRpc()
    {
        StartCoroutine(HideCoroutine(null));
    }
    [ObserversRpc]
    private void ShowObserversRpc()
    {
        StartCoroutine(ShowCoroutine(null));
    }

    /// <summary>
    /// MaterialPropertyBlock is a reference type, so changes made through GetPB persist across
    /// frames of the fade.
    /// </summary>
    struct HandleRenderer
    {
        Renderer renderer;
        MaterialPropertyBlock pb;

        public Renderer GetRenderer() => renderer;
        public MaterialPropertyBlock GetPB() => pb;

        public HandleRenderer(Renderer renderer, MaterialPropertyBlock pb)
        {
            this.renderer = renderer;
            this.pb = pb;
        }
    }

    /// <summary>
    /// Alpha follows SmoothStep of elapsed / fadeInTime: with a fadeInTime of 1, alpha is about
    /// 0.156 at 0.25 s and 0.5 at 0.5 s. Renderers stay disabled until alpha exceeds 0.05, and the
    /// callback, updates and collider follow the fade.
    /// </summary>
    private IEnumerator ShowCoroutine(NpcAction callback)
    {
        float time = 0f;

        List<HandleRenderer> handleRenderers = new List<HandleRenderer>();

        foreach (Renderer _renderer in renderers)
        {
            MaterialPropertyBlock pb = new MaterialPropertyBlock();
            // Reads the existing block of material 0 so other properties are kept when the block
            // is written back.
            _renderer.GetPropertyBlock(pb, 0);

            handleRenderers.Add(new HandleRenderer(_renderer, pb));
        }

        float startAlpha = 0f;
        float targetAlpha = 1f;

        while (time <= fadeInTime)
        {
            float t = Mathf.SmoothStep(0f, 1f, time / fadeInTime);

            float alpha = Mathf.Lerp(startAlpha, targetAlpha, t);
            foreach (HandleRenderer hR in handleRenderers)
            {
                hR.GetPB().SetColor("_BaseColor", new Color(1f, 1f, 1f, alpha));
                hR.GetRenderer().SetPropertyBlock(hR.GetPB());

                if(alpha > 0.05f)
                {
                    hR.GetRenderer().enabled = true;
                }
            }

            time += Time.deltaTime;
            yield return null;
        }

        // The final pass sets full alpha, because the loop can stop short of t = 1.
        foreach(HandleRenderer hR in handleRenderers)
        {
            hR.GetPB().SetColor("_BaseColor", new Color(1f, 1f, 1f, targetAlpha));
            hR.GetRenderer().SetPropertyBlock(hR.GetPB());
        }

        callback?.Invoke(this);
        canBeUpdated = true;
        charCollider.enabled = true;
    }
    /// <summary>
    /// Mirrors ShowCoroutine, except that renderers and the collider are disabled after the fade
    /// and the callback runs before canBeUpdated is cleared.
    /// </summary>
    private IEnumerator HideCoroutine(NpcAction callback)
    {
        float time = 0f;
        List<HandleRenderer> handleRenderers = new List<HandleRenderer>();

        foreach (Renderer _renderer in renderers)
        {
            MaterialPropertyBlock pb = new MaterialPropertyBlock();
            _renderer.GetPropertyBlock(pb, 0);

            handleRenderers.Add(new HandleRenderer(_renderer, pb));
        }

        float startAlpha = 1f;
        float targetAlpha = 0f;

        while (time <= fadeInTime)
        {
            float t = Mathf.SmoothStep(0f, 1f, time / fadeInTime);

            float alpha = Mathf.Lerp(startAlpha, targetAlpha, t);
            foreach(HandleRenderer hR in handleRenderers)
            {
                hR.GetPB().SetColor("_BaseColor", new Color(1f, 1f, 1f, alpha));
                hR.GetRenderer().SetPropertyBlock(hR.GetPB());
            }

            time += Time.deltaTime;

            yield return null;
        }
        foreach (HandleRenderer hR in handleRenderers)
        {
            hR.GetPB().SetColor("_BaseColor", new Color(1f, 1f, 1f, targetAlpha));
            hR.GetRenderer().SetPropertyBlock(hR.GetPB());
            hR.GetRenderer().enabled = false;
        }

        callback?.Invoke(this);
        canBeUpdated = false;
        charCollider.enabled = false;
    }

    public void Despawn()
    {
        // Fades out, then DestroyNPC hands the NPC to PassengerManager.
        Hide(DestroyNPC);
    }

    public void Spawn()
    {
        if(LocalNetworkManager.GetInstance().MultiplayerEnabled)
        {
            // The RPC runs on every observer, including the server.
            SpawnObserversRpc();
        }
        else
        {
            SpawnInternal();
        }
    }

    [ObserversRpc]
    private void SpawnObserversRpc()
    {
        SpawnInternal();
    }

    private void SpawnInternal()
    {
        // Every child renderer is hidden and recorded before Show fades the set in.
        foreach (Renderer renderer in GetComponentsInChildren<Renderer>())
        {
            renderer.enabled = false;
            renderers.Add(renderer);
        }

        Show();
    }

    private void DestroyNPC(NPCCharacter npc)
    {
        // Queued with PassengerManager rather than destroyed here; the signature matches the
        // NpcAction callback of Hide.
        PassengerManager.GetInstance().AddToDestroy(this);

        ambientAudio.Stop();
    }

    public void ReceiveAnimationEvent(Enums.AnimationEvent eventName)
    {
        if (eventName == Enums.AnimationEvent.CharacterStep)
        {
            // Each step event plays a one-shot at the current position with the cached surface and
            // InOutPassengers values.
            stepsAudio.PlayOneShotWithParameters(transform.position, ("Surface", surface), ("InOutPassengers", inOutAudioParameter));
        }
    }

    private void CheckGroundType()
    {
        // Casts a sphere of radius 0.1 up to 10 units down on audioLayerMask; a Steel tag gives 2,
        // and a miss or any other tag gives 0. It runs only at Start and at the start and end of a
        // link.
        if (Physics.SphereCast(transform.position, 0.1f, -transform.up, out RaycastHit hit, 10f, audioLayerMask))
        {
            if (hit.collider.tag == "Steel")
            {
                surface = 2f;
            }
            else
            {
                surface = 0f;
            }
        }
        else surface = 0f;
    }

    public void StartForceDespawnTimer(System.Action<NPCCharacter> onDespawn)
    {
        // A null callback is ignored; a running timer is replaced.
        if (onDespawn == null) return;

        if (forceDespawnTimerCoroutine != null)
        {
            StopCoroutine(forceDespawnTimerCoroutine);
            forceDespawnTimerCoroutine = null;
        }

        forceDespawnTimerCoroutine = StartCoroutine(ForceDespawnTimerCoroutine(forceDespawnTime, onDespawn));
    }

    public void StopDespawnTimer()
    {
        if (forceDespawnTimerCoroutine != null)
        {
            StopCoroutine(forceDespawnTimerCoroutine);
            forceDespawnTimerCoroutine = null;
        }
    }
    /// <summary>
    /// Uses real time, so timeScale has no effect. With 300 / 2 / 30, an NPC that has moved 1.5
    /// units after 30 s is despawned at 30 s, while one that keeps moving is despawned at 300 s.
    /// </summary>
    private IEnumerator ForceDespawnTimerCoroutine(float time, System.Action<NPCCharacter> onDespawn)
    {
        Vector3 lastPos = transform.position;
        float checkDistTime = Time.realtimeSinceStartup + forceDespawnDistanceTimeStep;

        float despawnTime = Time.realtimeSinceStartup + time;
        while (Time.realtimeSinceStartup < despawnTime)
        {
            if (Time.realtimeSinceStartup >= checkDistTime)
            {
                if (Vector3.Distance(lastPos, transform.position) < forceDespawnDistance) break;

                lastPos = transform.position;
                checkDistTime = Time.realtimeSinceStartup + forceDespawnDistanceTimeStep;
            }

            yield return null;
        }
        onDespawn?.Invoke(this);
        forceDespawnTimerCoroutine = null;
    }

    /// <summary>
    /// Reads the configured agent.speed, not velocity: a starting speed of 2 with
    /// SetSpeedMulti(0.2) gives 0.4, so Stop/Walk becomes 0.
    /// </summary>
    private void CheckSpeed()
    {
        if(agent.speed < 0.5f)
        {
            ambientAudio.SetParameter("Stop/Walk", 0f);
        }
        else
        {
            ambientAudio.SetParameter("Stop/Walk", 1f);
        }
    }

    public void SetAudioArea(AudioAreas audioArea)
    {
        // Counts overlapping areas; None is ignored.
        if (audioArea == AudioAreas.None) return;

        audioAreas[audioArea]++;

        SetAmbienceAudioParameter();

    }
    public void RemoveAudioArea(AudioAreas audioArea)
    {
        if (audioArea == AudioAreas.None) return;

        audioAreas[audioArea]--;

        SetAmbienceAudioParameter();
    }

    private void SetAmbienceAudioParameter()
    {
        // Any positive total means inside: with Terminal 1 and JetWay 1, leaving JetWay leaves a
        // total of 1, so the parameter stays 0.
        int areas = 0;
        foreach (var pair in audioAreas)
        {
            areas += pair.Value;
        }
        if(areas > 0)
        {
            ambientAudio.SetParameter("InOutPassengers", 0);
            stepsAudio.SetParameter("InOutPassengers", 0);
            inOutAudioParameter = 0;
        }
        else
        {
            ambientAudio.SetParameter("InOutPassengers", 1);
            stepsAudio.SetParameter("InOutPassengers", 1);
            inOutAudioParameter = 1;
        }
    }

    /// <summary>
    /// Editor menu action: registers with PassengerManager if needed and sets agent.destination
    /// directly, bypassing the queue; it needs testTransform.
    /// </summary>
    [ContextMenu("MoveToPoint")]
    public void CheatTestTransform()
    {
        if (!PassengerManager.GetInstance().ContainsPassenger(this))
        {
            PassengerManager.GetInstance().AddToNPCList(this);
        }

        agent.destination = testTransform.position;
    }

    /// <summary>
    /// Editor menu action that reinitialises the ambient event, attaches it in 3D, forces Stop/Walk
    /// to 1 and plays it.
    /// </summary>
    [ContextMenu("PlayAmbient")]
    public void CheatPlayAmbientAudio()
    {
        ambientAudio.Stop();

        ambientAudio.Initialize();
        ambientAudio.Set3DAttributes(transform);

        ambientAudio.SetParameter("Stop/Walk", 1);

        ambientAudio.Play();
    }
    private void Awake()
    {
        // Binds NetworkAnimator to the child animator, then saves the angular speed and starting
        // speed that later calls restore or scale.
        animator = GetComponentInChildren<Animator>();
        networkAnimator = GetComponent<NetworkAnimator>();
        if (networkAnimator != null) networkAnimator.SetAnimator(animator);

        agent = GetComponent<NavMeshAgent>();

        if(female) animator.SetBool(NPCCharacterAnimation.femaleAnimation, true);

        agentAngularSpeed = agent.angularSpeed;

        stepsAudio.Initialize();
        stepsAudio.AttachToTransfrom(transform);

        ambientAudio.Initialize();
        ambientAudio.AttachToTransfrom(transform);

        startingSpeed = agent.speed;
    }
    /// <summary>
    /// Delayed RebuildIK; its handle is kept in ikWait so that a later SetIKTargetInternal can
    /// cancel it.
    /// </summary>
    IEnumerator IKWait(float time, Transform lHand, Transform rHand)
    {
        yield return new WaitForSeconds(time);
        RebuildIK(lHand, rHand);
    }
    Coroutine ikWait;

    /// <summary>
    /// Frame time accumulated since SnapTo reset it.
    /// </summary>
    float timeConstraint;
    float rotConstraint;
    /// <summary>
    /// Adds this frame's time and returns true once more than 8 s have accumulated.
    /// </summary>
    bool TimeConstraint()
    {
        timeConstraint += Time.deltaTime;
        if (timeConstraint > 8.0f) return true;

        return false;
    }

    bool rotationConstraint()
    {
        return animator.transform.rotation.y > rotConstraint + 360;
    }
}
