/*
 * Runs a vehicle's luggage loader: the belt's on/off state and direction, the lifting of the belt,
 * and the two control panels that drive them, kept in step over FishNet. Panel clicks and lever
 * input are acted on only by the server or by a single-player instance. Each change is then sent
 * to the other peers as an observer RPC that replays the same local method; on those peers
 * IsServer is false, so the replay does not send again. The lift is a normalized 0..1 time fed to
 * the animator and advanced each frame by callbacks registered with PlayerManager. Lever input is
 * bound only while the local player's object is inside the rising area.
 */
using System.Collections.Generic;
using FishNet.Object;
using UnityEngine;
using UnityEngine.InputSystem;
using JalroRen.UI;
using JalroRen.Vehicles;
using JalroRen.Player;



public class LuggageLoader : NetworkBehaviour , IAnimatorControl
{
    public float Direction { get; private set; } = 1;

    [SerializeField] private FmodEvent platformUpDownEvent;
    [SerializeField] private FmodEvent bandMechanismOnEvent;
    [SerializeField] private FmodEvent bandMechanismOffEvent;
    [SerializeField] private FmodEvent bandMechanismLoopEvent;
    [SerializeField] private FmodEvent buttonClickEvent;
    [SerializeField] private FmodEvent leverMovingEvent;

    /// <summary>
    /// Behaviour whose enabled flag is the belt's on/off state; ToggleConveyorBelt keeps
    /// conveyorBeltAniamtion's enabled flag equal to it.
    /// </summary>
    [SerializeField] private MonoBehaviour conveyorBelt;
    [SerializeField] private MonoBehaviour conveyorBeltAniamtion;
    /// <summary>
    /// Upward probes; while rising, any hit on conveyorBeltCollisionLayer stops the lift.
    /// </summary>
    [SerializeField] private BoxCast[] boxCasts;
    [SerializeField] private LayerMask conveyorBeltCollisionLayer;
    /// <summary>
    /// Shared belt direction value, tweened between -1 (forward) and 1 (backward) by
    /// ConveyorBeltDirection.
    /// </summary>
    [SerializeField] private FloatValue direction;

    [SerializeField] private Transform conveyorBeltAudioSource;
    [SerializeField] private CheckObject cargoCheck;
    [SerializeField] private SingleInteraction btnStopEngine;
    [SerializeField] private SingleInteraction btnInteractionStartStopConveyor;
    [SerializeField] private SingleInteraction btnInteractionDirectionForward;
    [SerializeField] private SingleInteraction btnInteractionDirectionBack;
    [SerializeField] private SingleInteraction btnStopEngine_BackPanel;
    [SerializeField] private SingleInteraction btnInteractionStartStopConveyor_BackPanel;
    [SerializeField] private SingleInteraction btnInteractionDirectionForward_BackPanel;
    [SerializeField] private SingleInteraction btnInteractionDirectionBack_BackPanel;
    [SerializeField] private ButtonVisualization buttonStopEngine;
    [SerializeField] private ButtonVisualization buttonStartStopConveyor;
    [SerializeField] private ButtonVisualization buttonConveyorDirForward;
    [SerializeField] private ButtonVisualization buttonConveyorDirBack;
    [SerializeField] private ButtonVisualization buttonStopEngine_BackPanel;
    [SerializeField] private ButtonVisualization buttonStartStopConveyor_BackPanel;
    [SerializeField] private ButtonVisualization buttonConveyorDirForward_BackPanel;
    [SerializeField] private ButtonVisualization buttonConveyorDirBack_BackPanel;
    [SerializeField] private ButtonVisualization loaderLeverLeftVisual;
    [SerializeField] private ButtonVisualization loaderLeverRightVisual;

    [SerializeField] private CheckArea conveyorRisingArea;
    [SerializeField] private PopupData conveyorRisingAreaPopup;
    [SerializeField] private Animator anim;

    /// <summary>
    /// Cached animator parameter id, so SetFloat does not hash the string on every frame.
    /// </summary>
    private static readonly int TimeHash = Animator.StringToHash("BeltTime");
    /// <summary>
    /// Normalized lift position, clamped to 0..1; 0 ends lowering and 1 ends rising.
    /// </summary>
    private float conveyorBeltTime = 0f;
    /// <summary>
    /// Units of lift per second, so a full travel from 0 to 1 takes 4 seconds (about 0.0042 per
    /// frame at 60 fps).
    /// </summary>
    private const float conveyorRiseSpeed = 0.25f;
    /// <summary>
    /// Set while a direction tween runs; ToggleConveyorBeltDirection refuses to start another, but
    /// the panel buttons call ConveyorBeltDirection directly and are not blocked.
    /// </summary>
    private bool  swappingDirection;
    private bool risingLiftAudioIsPlaying;
    /// <summary>
    /// None while idle; otherwise the direction whose per-frame callback is registered.
    /// </summary>
    private Enums.VerticalDirection currentLiftingDirection = Enums.VerticalDirection.None;
    private bool isCurrentBeltDirectionForward;
    private VehicleController vehicleController;

    /// <summary>
    /// Maps a fixed index to a panel button so that a button press can be sent over the network as
    /// an int; filled in MultiplayerAwake.
    /// </summary>
    private readonly Dictionary<int, ButtonVisualization> buttonVisualizationLookup = new Dictionary<int, ButtonVisualization>();
    /// <summary>
    /// Inverse of buttonVisualizationLookup, used by the server to find the index to send.
    /// </summary>
    private readonly Dictionary<ButtonVisualization, int> buttonVisualizationReverseLookup = new Dictionary<ButtonVisualization, int>();


    public bool GetConveyorBeltEnabled()
    {
        return conveyorBelt.enabled;
    }

    public float GetDirection()
    {
        return direction.Value;
    }
    
    /// <summary>
    /// keepAnimatorStateOnDisable is set before disabling so that the lift pose and belt animation
    /// are kept when the animator is turned back on.
    /// </summary>
    public void ToggleAnimators(bool state)
    {
        anim.keepAnimatorStateOnDisable = true;
        anim.enabled = state;
    }
    
   

    /// <summary>
    /// The rising area is checked only between these two calls, so lever input can be bound only
    /// while the engine runs.
    /// </summary>
    public void OnEngineStart()
    {
        conveyorRisingArea.StartChecking();
    }

    public void OnEngineStop()
    {
        conveyorRisingArea.StopChecking();
    }
    

    /// <summary>
    /// Returns early when the direction is already active, so a repeated call neither registers the
    /// callback twice nor restarts the audio. The opposite callback is removed before the new one
    /// is added, so that only one of them runs per frame.
    /// </summary>
    public void StartLifting(Enums.VerticalDirection verticalDirection)
    {
        if (verticalDirection == currentLiftingDirection) return;

        switch (verticalDirection)
            {
                case Enums.VerticalDirection.Up:
                    PlayerManager.GetInstance().RemoveOnUpdate(RiseDownConveyorBelt);
                    PlayerManager.GetInstance().AddOnUpdate(RiseUpConveyorBelt);
                    PlayLiftingAudio();
                    break;
                case Enums.VerticalDirection.Down:
                    PlayerManager.GetInstance().RemoveOnUpdate(RiseUpConveyorBelt);
                    PlayerManager.GetInstance().AddOnUpdate(RiseDownConveyorBelt);
                    PlayLiftingAudio();
                    break;
            }

        currentLiftingDirection = verticalDirection;


    }

    /// <summary>
    /// Clears the direction and unregisters both callbacks, so it can be called whatever the
    /// current state is; the audio guard makes repeated calls harmless.
    /// </summary>
    public void StopLifting()
    {
        currentLiftingDirection = Enums.VerticalDirection.None;
        PlayerManager.GetInstance().RemoveOnUpdate(RiseUpConveyorBelt);
        PlayerManager.GetInstance().RemoveOnUpdate(RiseDownConveyorBelt);
        StopLiftingAudio();
    }
    /// <summary>
    /// The risingLiftAudioIsPlaying flag keeps the event from being restarted when StartLifting
    /// switches from Up to Down. Observers get the RPC only when multiplayer is enabled.
    /// </summary>
    private void PlayLiftingAudio()
    {
        if(risingLiftAudioIsPlaying) return;
        
        risingLiftAudioIsPlaying = true;
        PlayLiftingAudioInternal();
        if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
        {
           ObserverRpcPlayLiftingAudio();
        }
    }

    private void PlayLiftingAudioInternal()
    {
        // Attached to this transform so that the sound follows the moving vehicle; the "Pressed"
        // parameter is set to 1 here and to 0 in StopLiftingAudioInternal.
        platformUpDownEvent.Play();
        platformUpDownEvent.AttachToTransfrom(transform);
        platformUpDownEvent.SetParameter("Pressed", 1);
    }

    public void StopLiftingAudio()
    {
        // Mirrors PlayLiftingAudio: only a playing event is stopped, and only then are observers
        // told.
        if (!risingLiftAudioIsPlaying) return;

        risingLiftAudioIsPlaying = false;
        StopLiftingAudioInternal();
        if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
        {
            ObserverRpcStopLiftingAudio();
        }
    }

    private void StopLiftingAudioInternal()
    {
        platformUpDownEvent.SetParameter("Pressed", 0);
    }


    /// <summary>
    /// Runs once per frame while rising. If any box cast hits, lifting stops before the time
    /// advances, so the belt never moves into an obstacle; the casts are drawn red on a hit and
    /// blue when clear.
    /// </summary>
    public void RiseUpConveyorBelt()
    {
        for (int i = 0; i < boxCasts.Length; i++)
        {
            if (boxCasts[i].Check(boxCasts[i].transform.up, 0.1f, conveyorBeltCollisionLayer))
            {
                boxCasts[i].Draw(boxCasts[i].transform.up, 0.1f, Color.red);
                StopLifting();
                return;
            }
            boxCasts[i].Draw(boxCasts[i].transform.up, 0.1f, Color.blue);
        }

        if (conveyorBelt != null)
        {
            // Worked example: with conveyorBeltTime 0.99 and deltaTime 0.1, 0.99 + 0.025 clamps to
            // exactly 1, so the equality test below succeeds and lifting stops.
            conveyorBeltTime =
                Mathf.Clamp(conveyorBeltTime + conveyorRiseSpeed * Time.deltaTime, 0f, 1f);
            anim.SetFloat(TimeHash, conveyorBeltTime);
            if (conveyorBeltTime == 1f)
            {
                StopLifting();
            }
        }
    }

    /// <summary>
    /// Lowering runs no box casts; it stops when the clamp reaches exactly 0.
    /// </summary>
    public void RiseDownConveyorBelt()
    {
        if (conveyorBelt != null)
        {
            conveyorBeltTime =
                Mathf.Clamp(conveyorBeltTime - conveyorRiseSpeed * Time.deltaTime, 0f, 1f);
            anim.SetFloat(TimeHash, conveyorBeltTime);
            if (conveyorBeltTime == 0f)
            {
                StopLifting();
            }
        }
    }

    /// <summary>
    /// Flips the current on/off state; does nothing when no belt is assigned.
    /// </summary>
    public void ToggleConveyorBelt()
    {
        if (conveyorBelt != null)
        {
            ToggleConveyorBelt(!conveyorBelt.enabled);
        }
    }

    public void StopConveyorBelt()
    {
        if (conveyorBelt != null)
        {
            ToggleConveyorBelt(false);
        }
    }

    /// <summary>
    /// The belt is enabled before conveyorBeltAniamtion copies its state, so the two always match.
    /// Turning on plays a one-shot start sound and then a looping sound attached to this transform;
    /// turning off plays the stop one-shot and stops the loop. Only the server forwards the new
    /// state, and observers run this same method with IsServer false.
    /// </summary>
    private void ToggleConveyorBelt(bool turnOn)
    {
        conveyorBelt.enabled = turnOn;
        conveyorBeltAniamtion.enabled = conveyorBelt.enabled ;
        if (conveyorBelt.enabled)
        {
            bandMechanismOnEvent.PlayOneShoot(transform.position);
            bandMechanismLoopEvent.Play();
            bandMechanismLoopEvent.AttachToTransfrom(transform);
            bandMechanismLoopEvent.SetParameter("Pressed", 1);
        }
        else
        {
            bandMechanismOffEvent.PlayOneShoot(transform.position);
            bandMechanismLoopEvent.Stop();
        }
        
        if (IsServer)
        {
            ObserverRpcToggleConveyorBelt(turnOn);
        }
    }

    /// <summary>
    /// Alternates the direction unless a tween is still running; the result is taken from
    /// isCurrentBeltDirectionForward, not from the current direction value.
    /// </summary>
    public void ToggleConveyorBeltDirection()
    {
        if (swappingDirection) return;
        ConveyorBeltDirection(!isCurrentBeltDirectionForward);
    }

    private void ConveyorBeltDirection(bool forward)
    {
        // Set from the value before the tween starts: a negative direction gives 0, any other
        // value gives 1.
        bandMechanismLoopEvent.SetParameter("Left_Right",-direction.Value>0? 0:1);
        swappingDirection = true;
        if (forward)
        {
            // Forward tweens the shared value from where it is now to -1 over one second, writing
            // every step through SetValue, and clears swappingDirection when the tween completes.
            // Starting at 1, the belt passes through 0 half-way through.
            LeanTween.value(gameObject, direction.Value, -1f, 1f)
                .setOnUpdate((float v) =>
                {
                    direction.SetValue(v);
                })
                .setOnComplete(() =>
                {
                    swappingDirection = false;
                });
        }
        else
        {
            LeanTween.value(gameObject, direction.Value, 1f, 1f)
               .setOnUpdate((float v) =>
               {
                   direction.SetValue(v);
               })
               .setOnComplete(() =>
               {
                   swappingDirection = false;
               });
        }

        // Set at once rather than on completion, so a toggle that runs straight after this one
        // already sees the new target.
        isCurrentBeltDirectionForward = forward;

        if (IsServer)
        {
            ObserverRpcConveyorBeltDirection(forward);
        }
    }

    /// <summary>
    /// The host is excluded because it already ran the change locally; the other observers start
    /// the same one-second tween themselves.
    /// </summary>
    [ObserversRpc(ExcludeServer = true)]
    private void ObserverRpcConveyorBeltDirection(bool forward)
    {
        ConveyorBeltDirection(forward);
    }

    /// <summary>
    /// Blocks the panel while the character carries an object or holds a rope, without any popup.
    /// With free hands it passes only while the engine runs; otherwise it shows the TURN_ON_ENGINE
    /// popup for 1.5f and fails.
    /// </summary>
    private bool ConveyorPanelInteractionCondition(Character character)
    {
        if (character.HasPickupObject() || character.IsHasRope())
        {
            return false;
        } 
        
        if (vehicleController.EngineState) 
        {
            return true;
        }

        InteractionPopupsManager.Instance.ShowPopup("TURN_ON_ENGINE", 1.5f, PlayerManager.GetInstance());
        return false;
    }
    
    /// <summary>
    /// Same rule as the panel condition, but it checks the local player's character rather than the
    /// object that entered the area.
    /// </summary>
    private bool ConveyorRisingInteractionCondition(CheckObject obj)
    {
        if (PlayerManager.GetInstance().GetCharacter().HasPickupObject() || PlayerManager.GetInstance().GetCharacter().IsHasRope())
        {
            return false;
        }
        
        if (vehicleController.EngineState) 
        {
            return true;
        }

        InteractionPopupsManager.Instance.ShowPopup("TURN_ON_ENGINE", 1.5f, PlayerManager.GetInstance());
        return false;
    }

    /// <summary>
    /// Each panel button has its own handler only so that the matching ButtonVisualization is
    /// animated; forward and back share one body.
    /// </summary>
    private void ConveyorDirectionForwardBtnAction(Character character, Interactable.ForceInteractionData forceInteractionData)
    {
        ConveyorDirectionBtnAction(buttonConveyorDirForward, true);
    }
    
    private void ConveyorDirectionBackwardBtnAction(Character character, Interactable.ForceInteractionData forceInteractionData)
    {
        ConveyorDirectionBtnAction(buttonConveyorDirBack, false);
    }
    
    private void ConveyorDirectionForwardBtnAction_BackPanel(Character character, Interactable.ForceInteractionData forceInteractionData)
    {
        ConveyorDirectionBtnAction(buttonConveyorDirForward_BackPanel, true);
    }
    
    private void ConveyorDirectionBackwardBtnAction_BackPanel(Character character, Interactable.ForceInteractionData forceInteractionData)
    {
        ConveyorDirectionBtnAction(buttonConveyorDirBack_BackPanel, false);
    }
    
    /// <summary>
    /// In multiplayer, only the server acts; on a client the click changes nothing here. The
    /// direction change and the button feedback then reach observers through their own RPCs.
    /// </summary>
    private void ConveyorDirectionBtnAction(ButtonVisualization buttonVisualization, bool forward)
    {
        if (LocalNetworkManager.GetInstance().MultiplayerEnabled && !IsServer)
        {
            return;
        }
        
        ConveyorBeltDirection(forward);
        PlayBtnVisualAndSound(buttonVisualization);
    }

    private void StartStopConveyorBtnAction(Character character, Interactable.ForceInteractionData forceInteractionData)
    {
        StartStopConveyorBtnAction(buttonStartStopConveyor);
    }
    
    private void StartStopConveyorBtnAction_BackPanel(Character character, Interactable.ForceInteractionData forceInteractionData)
    {
        StartStopConveyorBtnAction(buttonStartStopConveyor_BackPanel);
    }

    /// <summary>
    /// Same server-only gate as the direction buttons; the belt toggle and the press feedback are
    /// synced separately.
    /// </summary>
    private void StartStopConveyorBtnAction(ButtonVisualization buttonVisualization)
    {
        if (LocalNetworkManager.GetInstance().MultiplayerEnabled && !IsServer)
        {
            return;
        }

        ToggleConveyorBelt();
        PlayBtnVisualAndSound(buttonVisualization);
    }

    private void StopEngineBtnAction(Character character, Interactable.ForceInteractionData forceInteractionData)
    {
        StopEngineBtnAction(buttonStopEngine);
    }
    
    private void StopEngineBtnAction_BackPanel(Character character, Interactable.ForceInteractionData forceInteractionData)
    {
        StopEngineBtnAction(buttonStopEngine_BackPanel);
    }

    /// <summary>
    /// The press is animated and sounded even when the engine is already off, so the panel always
    /// responds.
    /// </summary>
    private void StopEngineBtnAction(ButtonVisualization buttonVisualization)
    {
        if (LocalNetworkManager.GetInstance().MultiplayerEnabled && !IsServer)
        {
            return;
        }

        if (vehicleController.EngineState)
        {
            vehicleController.TurnOffEngine();
        }

        PlayBtnVisualAndSound(buttonVisualization);
    }
    
    /// <summary>
    /// Pushes the button and plays the click at its position. The server sends the button's index
    /// so that observers replay the same press. The button must be one registered in
    /// MultiplayerAwake, since the dictionary indexer throws for a missing key.
    /// </summary>
    private void PlayBtnVisualAndSound(ButtonVisualization buttonVisualization)
    {
        buttonVisualization.Push();
        buttonClickEvent.PlayOneShoot(buttonVisualization.transform.position);
        
        if (IsServer)
        {
            var index = buttonVisualizationReverseLookup[buttonVisualization];
            ObserverRpcSyncBtnVisualAndSound(index);
        }
    }

    /// <summary>
    /// Lever input handlers come in press/release pairs for each direction. The server or a
    /// single-player instance acts directly; a client asks the server through ServerRpcSyncLifting.
    /// </summary>
    private void RiseUpConveyorDownAction(InputAction.CallbackContext context)
    {
        if (!LocalNetworkManager.GetInstance().MultiplayerEnabled || IsServer)
        {
            ManageLiftingByLever(Enums.VerticalDirection.Up, true);
        }
        else
        {
            ServerRpcSyncLifting(Enums.VerticalDirection.Up, true);
        }
    }

    /// <summary>
    /// The release path is a separate method so that ConveyorRisingRemoved can stop a lever without
    /// an input context.
    /// </summary>
    private void RiseUpConveyorUpAction(InputAction.CallbackContext context)
    {
        StopRisingUpConveyor();
    }

    private void StopRisingUpConveyor()
    {
        if (!LocalNetworkManager.GetInstance().MultiplayerEnabled || IsServer)
        {
            ManageLiftingByLever(Enums.VerticalDirection.Up, false);
        }
        else
        {
            ServerRpcSyncLifting(Enums.VerticalDirection.Up, false);
        }
    }

    private void RiseDownConveyorDownAction(InputAction.CallbackContext context)
    {
        if (!LocalNetworkManager.GetInstance().MultiplayerEnabled || IsServer)
        {
            ManageLiftingByLever(Enums.VerticalDirection.Down, true);
        }
        else
        {
            ServerRpcSyncLifting(Enums.VerticalDirection.Down, true);
        }
    }

    private void RiseDownConveyorUpAction(InputAction.CallbackContext context)
    {
        StopRisingDownConveyor();
    }

    private void StopRisingDownConveyor()
    {
        if (!LocalNetworkManager.GetInstance().MultiplayerEnabled || IsServer)
        {
            ManageLiftingByLever(Enums.VerticalDirection.Down, false);
        }
        else
        {
            ServerRpcSyncLifting(Enums.VerticalDirection.Down, false);
        }
    }

    /// <summary>
    /// While a lift is running, any lever input is turned into a release of the running direction.
    /// For example, while lifting Up, pressing Down becomes (Up, false): the lift stops and the
    /// left lever pops out instead of the belt reversing. When idle, a release still calls
    /// StopLifting, which does nothing harmful, and pushes the lever out.
    /// </summary>
    private void ManageLiftingByLever(Enums.VerticalDirection verticalDirection, bool pushIn)
    {
        if (currentLiftingDirection != Enums.VerticalDirection.None)
        {
            verticalDirection = currentLiftingDirection;
            pushIn = false;
        }

        if (pushIn)
        {
            StartLifting(verticalDirection);
        }
        else
        {
            StopLifting();
        }

        ChangeLoaderLeverVisualState(verticalDirection, pushIn);

        // Only the server forwards the lever pose; lift state itself is not sent by this RPC.
        if (IsServer)
        {
            ObserverRpcSyncLoaderLeverVisualState(verticalDirection, pushIn);
        }
    }
    
    /// <summary>
    /// Up maps to the left lever and Down to the right lever. The moving sound always plays at the
    /// right lever's position.
    /// </summary>
    private void ChangeLoaderLeverVisualState(Enums.VerticalDirection verticalDirection, bool pushIn)
    {
        ButtonVisualization targetButtonViz = null;
        switch (verticalDirection)
        {
            case Enums.VerticalDirection.Up:
                targetButtonViz = loaderLeverLeftVisual;
                break;
            case Enums.VerticalDirection.Down:
                targetButtonViz = loaderLeverRightVisual;
                break;
        }

        if (targetButtonViz == null)
        {
            Debug.LogError("Wrong direction has been passed.");
        }

        if (pushIn)
        {
            targetButtonViz.PushAndStay();
        }
        else
        {
            targetButtonViz.PushOut();
        }
        leverMovingEvent.PlayOneShoot(loaderLeverRightVisual.transform.position);
    }

    /// <summary>
    /// In multiplayer, the bindings are made only when the entering object's NetworkObject belongs
    /// to this client, so the other players' entries are ignored; an object without a NetworkObject
    /// is accepted. It binds press and release for raising and for lowering, and shows the area
    /// popup.
    /// </summary>
    private void ConveyorRisingAdded(CheckObject checkObject)
    {   
        if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
        {
            NetworkObject networkObject = checkObject.GetOwner().GetComponent<NetworkObject>();
            if (networkObject != null && networkObject.Owner != ClientManager.Connection)
            {
                return;
            }
        }
        
        var inputManager = InputManager.GetInstance();
        inputManager.AddPerformed(Enums.Input.PlayerRiseConveyorDown, RiseUpConveyorDownAction);
        inputManager.AddPerformed(Enums.Input.PLayerRiseConveyorUp, RiseUpConveyorUpAction);
        inputManager.AddPerformed(Enums.Input.PLayerLowerConveyorDown, RiseDownConveyorDownAction);
        inputManager.AddPerformed(Enums.Input.PlayerLowerConveyorUp, RiseDownConveyorUpAction);
        PopupsManager.GetInstance().TryAddPopup(conveyorRisingAreaPopup);  
    }
    
    /// <summary>
    /// Both lifts are stopped before unbinding, so leaving the area while holding a lever cannot
    /// leave a lift running. The first call stops any active lift; the second then pushes out the
    /// Down lever.
    /// </summary>
    private void ConveyorRisingRemoved(CheckObject checkObject)
    {
        if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
        {
            NetworkObject networkObject = checkObject.GetOwner().GetComponent<NetworkObject>();
            if (networkObject != null && networkObject.Owner != ClientManager.Connection)
            {
                return;
            }
        }
        
        StopRisingUpConveyor();
        StopRisingDownConveyor();
        var inputManager = InputManager.GetInstance();
        inputManager.RemovePerformed(Enums.Input.PlayerRiseConveyorDown, RiseUpConveyorDownAction);
        inputManager.RemovePerformed(Enums.Input.PLayerRiseConveyorUp, RiseUpConveyorUpAction);
        inputManager.RemovePerformed(Enums.Input.PLayerLowerConveyorDown, RiseDownConveyorDownAction);
        inputManager.RemovePerformed(Enums.Input.PlayerLowerConveyorUp, RiseDownConveyorUpAction);
    }

    /// <summary>
    /// The vehicle controller must be on the same GameObject, since the interaction conditions and
    /// the stop-engine button read it. Audio events are initialized only when assigned.
    /// </summary>
    private void Awake()
    {
        vehicleController = GetComponent<VehicleController>();

        if (!platformUpDownEvent.IsNull())
        {
            platformUpDownEvent.Initialize();
        }

        if (!bandMechanismLoopEvent.IsNull())
        {
            bandMechanismLoopEvent.Initialize();
        }

        btnStopEngine.SetClickAction(StopEngineBtnAction);
        btnInteractionDirectionForward.SetClickAction(ConveyorDirectionForwardBtnAction);
        btnInteractionDirectionBack.SetClickAction(ConveyorDirectionBackwardBtnAction);
        btnInteractionStartStopConveyor.SetClickAction(StartStopConveyorBtnAction);
        // The back-panel stop-engine button is optional, hence the null-conditional calls; the
        // other buttons are expected to be assigned.
        btnStopEngine_BackPanel?.SetClickAction(StopEngineBtnAction_BackPanel);
        btnInteractionDirectionForward_BackPanel.SetClickAction(ConveyorDirectionForwardBtnAction_BackPanel);
        btnInteractionDirectionBack_BackPanel.SetClickAction(ConveyorDirectionBackwardBtnAction_BackPanel);
        btnInteractionStartStopConveyor_BackPanel.SetClickAction(StartStopConveyorBtnAction_BackPanel);

        btnStopEngine.SetCondition(ConveyorPanelInteractionCondition);
        btnInteractionDirectionForward.SetCondition(ConveyorPanelInteractionCondition);
        btnInteractionDirectionBack.SetCondition(ConveyorPanelInteractionCondition);
        btnInteractionStartStopConveyor.SetCondition(ConveyorPanelInteractionCondition);
        btnStopEngine_BackPanel?.SetCondition(ConveyorPanelInteractionCondition);
        btnInteractionDirectionForward_BackPanel.SetCondition(ConveyorPanelInteractionCondition);
        btnInteractionDirectionBack_BackPanel.SetCondition(ConveyorPanelInteractionCondition);
        btnInteractionStartStopConveyor_BackPanel.SetCondition(ConveyorPanelInteractionCondition);

        // The added condition gates entry into the area, so lever bindings are never made while
        // the player's hands are busy or the engine is off.
        conveyorRisingArea.SetAddedAction(ConveyorRisingAdded);
        conveyorRisingArea.SetRemovedAction(ConveyorRisingRemoved);
        conveyorRisingArea.SetAddedCondition(ConveyorRisingInteractionCondition);

        MultiplayerAwake();
    }
    
    /// <summary>
    /// Every peer builds the same index mapping from the fixed order below, which is what lets an
    /// int sent by the server pick the same button on a client. Slot 7 exists only when the
    /// back-panel stop-engine button is assigned.
    /// </summary>
    private void MultiplayerAwake()
    {
        buttonVisualizationLookup[0] = buttonStopEngine;
        buttonVisualizationLookup[1] = buttonStartStopConveyor;
        buttonVisualizationLookup[2] = buttonConveyorDirForward;
        buttonVisualizationLookup[3] = buttonConveyorDirBack;
        
        buttonVisualizationLookup[4] = buttonStartStopConveyor_BackPanel;
        buttonVisualizationLookup[5] = buttonConveyorDirForward_BackPanel;
        buttonVisualizationLookup[6] =buttonConveyorDirBack_BackPanel;

        if (buttonStopEngine_BackPanel != null)
        {
            buttonVisualizationLookup[7] = buttonStopEngine_BackPanel;
        }
        
        // The reverse map is built from the forward one, so the two always agree on the registered
        // buttons.
        foreach (var kvp in buttonVisualizationLookup)
        {
            buttonVisualizationReverseLookup[kvp.Value] = kvp.Key;
        }
    }

    [ObserversRpc(ExcludeServer = true)]
    private void ObserverRpcPlayLiftingAudio()
    {
        PlayLiftingAudioInternal();
    }
    
    [ObserversRpc(ExcludeServer = true)]
    private void ObserverRpcStopLiftingAudio()
    {
        StopLiftingAudioInternal();
    }
    
    /// <summary>
    /// RequireOwnership is false, so any client may drive the lever; the server then runs the same
    /// lever logic and broadcasts the lever pose.
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    private void ServerRpcSyncLifting(Enums.VerticalDirection verticalDirection, bool pushIn)
    {
        ManageLiftingByLever(verticalDirection, pushIn);
    }

    [ObserversRpc(ExcludeServer = true)]
    private void ObserverRpcSyncLoaderLeverVisualState(Enums.VerticalDirection verticalDirection, bool pushIn)
    {
        ChangeLoaderLeverVisualState(verticalDirection, pushIn);
    }

    /// <summary>
    /// Runs on non-host observers, where IsServer is false, so PlayBtnVisualAndSound plays locally
    /// without sending again.
    /// </summary>
    [ObserversRpc(ExcludeServer = true)]
    private void ObserverRpcSyncBtnVisualAndSound(int buttonVisualizationIndex)
    {
        var targetbutton = buttonVisualizationLookup[buttonVisualizationIndex];
        PlayBtnVisualAndSound(targetbutton);
    }

    /// <summary>
    /// Replays the toggle with the explicit state rather than flipping, so an observer whose local
    /// state has drifted ends up matching the server.
    /// </summary>
    [ObserversRpc(ExcludeServer = true)]
    private void ObserverRpcToggleConveyorBelt(bool turnOn)
    {
        ToggleConveyorBelt(turnOn);
    }
}
