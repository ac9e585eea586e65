/*
 * Runs a cargo hold with a two-stage door. Using the main door plays an open or close animation
 * that leaves it half open, and opening the bottom flap starts an area check. While a character
 * with free hands is in that area, four input bindings raise or lower the door by moving a shared
 * 0 to 1 animation time inside coroutines. Presses run locally in single-player or on the server,
 * and a client forwards them through a server RPC, so the coroutines run on one side only. Sound
 * and lamp changes made on the server are repeated on clients by observer RPCs, and
 * Awake___UserLogic wires every callback.
 */
using System.Collections;
using FishNet.Connection;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using UnityEngine;
using UnityEngine.InputSystem;

public class CargoNeo : Cargo
{
    [SerializeField] private Animator animator;
    [SerializeField] private Animator flapAnimator;
    [SerializeField] private ToggleInteraction bottomInteraction;
    [SerializeField] private CheckArea doorMovingArea;
    [SerializeField] private Lamp cargoLamp;
    [SerializeField] private Transform doorHandle;
    [SerializeField] private GameObject cargoCollider;
    [SerializeField] private PopupData initialHint;

    /// <summary>
    /// Seconds for cargoTimeAnimation to go from 0 to 1 while a button is held; at 2 s and 60 fps
    /// each frame adds about 0.0083.
    /// </summary>
    [SerializeField] private float timeToOpen = 2f;
    [SerializeField] private float doorHandleMaxAngle = 50f;
    /// <summary>
    /// Degrees per second given to RotateTowards, so with 4 and a 50 degree limit the handle needs
    /// about 12.5 s to reach full tilt.
    /// </summary>
    [SerializeField] private float doorHandleAngleSpeed = 4f;

    /// <summary>
    /// Hashed once so Animator calls avoid string lookups; both animators use the same Open and
    /// Close trigger names.
    /// </summary>
    private static readonly int OpenHash = Animator.StringToHash("Open");
    private static readonly int CloseHash = Animator.StringToHash("Close");
    private static readonly int TimeHash = Animator.StringToHash("Time");

    /// <summary>
    /// Each handle is null when nothing runs; TryStopCoroutine stops it and clears the field, so a
    /// new press can cancel the competing movement first.
    /// </summary>
    private Coroutine riseCoroutine;
    private Coroutine lowerCoroutine;
    private Coroutine stoppingHydraulicSoundCoroutine;
    private Coroutine handleCoroutine;

    /// <summary>
    /// 0 means fully lowered and 1 fully raised; the server drives it and the SyncVar carries it to
    /// clients.
    /// </summary>
    [SyncVar][HideInInspector] public float cargoTimeAnimation;
    public override event System.Action<Cargo> OnDoorClosing;

    private bool doorsHalfOpen = false;
    private bool bottomFlapOpened = false;

    public bool DoorsHalfOpen => doorsHalfOpen;

    public bool BottomFlapOpened => bottomFlapOpened;

    /// <summary>
    /// The door is only half open here: IsOpen is set by RiseCargo once the lift passes 0.95, while
    /// the collider is disabled and the luggage drop area starts checking right away.
    /// </summary>
    protected override void OpenCargoDoor(Character character, Interactable.ForceInteractionData forceInteractionData)
    {
        base.OpenCargoDoor(character, forceInteractionData);
        animator.SetTrigger(OpenHash);
        planeAudio.LuggageOpenEvent(cargoDoor.transform);
        luggageDropArea.StartChecking();

        cargoCollider.SetActive(false);

        doorsHalfOpen = true;
        ToggleCargoLights(true);
    }

    /// <summary>
    /// Unlike opening, the base method is not called; IsOpen is cleared directly and subscribers
    /// are told before the lights go off.
    /// </summary>
    protected override void CloseCargoDoor(Character character, Interactable.ForceInteractionData forceInteractionData)
    {
        animator.SetTrigger(CloseHash);
        planeAudio.LuggageCloseEvent(cargoDoor.transform);

        cargoCollider.SetActive(true);

        doorsHalfOpen = false;
        IsOpen.Value = false;
        luggageDropArea.StopChecking();
        OnDoorClosing?.Invoke(this);
        ToggleCargoLights(false);
    }

    /// <summary>
    /// Only characters that carry nothing and have no rope are admitted, so other objects never get
    /// the door controls.
    /// </summary>
    private bool DoorMovingAreaCondition(CheckObject checkObject)
    {
        if (checkObject.GetOwner() is not Character character)
        {
            return false;
        }

        if (character.HasPickupObject() || character.IsHasRope())
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// The main door toggles only when the base allows it, no animation is running and the lift is
    /// at most 0.05; a value of 0.04 passes and 0.06 blocks.
    /// </summary>
    private bool CargoDoorCondition(Character character)
    {
        if (character.HasPickupObject() || character.IsHasRope())
        {
            return false;
        }

        if (canOpen && !isCargoAnimationInProgress && cargoTimeAnimation <= 0.05f)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Opening the flap starts the area check that hands out the lift controls.
    /// </summary>
    private void OpenBottomPanel(Character character, Interactable.ForceInteractionData forceInteractionData)
    {
        flapAnimator.SetTrigger(OpenHash);
        doorMovingArea.StartChecking();
        planeAudio.CargoBottomDoorOpenEvent(bottomInteraction.transform);
        bottomFlapOpened = true;
    }

    /// <summary>
    /// ClearAll after stopping the check empties current occupants so the area starts fresh when
    /// the flap is opened again.
    /// </summary>
    private void CloseBottomPanel(Character character, Interactable.ForceInteractionData forceInteractionData)
    {
        flapAnimator.SetTrigger(CloseHash);
        doorMovingArea.StopChecking();
        doorMovingArea.ClearAll();
        planeAudio.CargoBottomDoorCloseEvent(bottomInteraction.transform);
        bottomFlapOpened = false;
    }

    private bool BottomPanelCondition(Character character)
    {
        if (character.HasPickupObject() || character.IsHasRope())
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Binds the four press and release handlers for the entering character; DoorMovingRemoved
    /// undoes these bindings.
    /// </summary>
    private void DoorMovingAdded(CheckObject checkObject)
    {
        InputManager.GetInstance().AddPerformed(Enums.Input.PlayerRiseCargoDoorDown, RiseCargoDown);
        InputManager.GetInstance().AddPerformed(Enums.Input.PlayerRiseCargoDoorUp, RiseCargoUp);
        InputManager.GetInstance().AddPerformed(Enums.Input.PlayerLowerCargoDoorDown, LowerCargoDown);
        InputManager.GetInstance().AddPerformed(Enums.Input.PlayerLowerCargoDoorUp, LowerCargoUp);

        PopupsManager.GetInstance().TryAddPopup(initialHint);
    }

    /// <summary>
    /// The release actions run first so a button still held when leaving does not keep the door
    /// moving after the bindings are gone.
    /// </summary>
    private void DoorMovingRemoved(CheckObject checkObject)
    {
        RiseCargoUpAction();
        LowerCargoUpAction();

        InputManager.GetInstance().RemovePerformed(Enums.Input.PlayerRiseCargoDoorDown, RiseCargoDown);
        InputManager.GetInstance().RemovePerformed(Enums.Input.PlayerRiseCargoDoorUp, RiseCargoUp);
        InputManager.GetInstance().RemovePerformed(Enums.Input.PlayerLowerCargoDoorDown, LowerCargoDown);
        InputManager.GetInstance().RemovePerformed(Enums.Input.PlayerLowerCargoDoorUp, LowerCargoUp);
    }

    /// <summary>
    /// A client sends the request to the server; RequireOwnership = false lets any player, not only
    /// the owner, move the door.
    /// </summary>
    private void RiseCargoDown(InputAction.CallbackContext context)
    {
        if (!LocalNetworkManager.GetInstance().MultiplayerEnabled || IsServer)
        {
            RiseCargoDownAction();
            return;
        }

        ServerRpcRiseCargoDownAction();
    }

    [ServerRpc(RequireOwnership = false)]
    private void ServerRpcRiseCargoDownAction()
    {
        RiseCargoDownAction();
    }

    /// <summary>
    /// Stops the opposite movement and any pending sound stop before restarting the rise, then
    /// stops the handle reset so it does not fight the tilt.
    /// </summary>
    private void RiseCargoDownAction()
    {
        TryStopCoroutine(ref lowerCoroutine);
        TryStopCoroutine(ref stoppingHydraulicSoundCoroutine);
        TryStopCoroutine(ref riseCoroutine);
        riseCoroutine = StartCoroutine(RiseCargo());
        TryStopCoroutine(ref handleCoroutine);
    }

    private void RiseCargoUp(InputAction.CallbackContext context)
    {
        if (!LocalNetworkManager.GetInstance().MultiplayerEnabled || IsServer)
        {
            RiseCargoUpAction();
            return;
        }

        ServerRpcRiseCargoUpAction();
    }

    [ServerRpc(RequireOwnership = false)]
    private void ServerRpcRiseCargoUpAction()
    {
        RiseCargoUpAction();
    }

    /// <summary>
    /// Release: stops rising, schedules the sound stop and starts easing the handle back to level.
    /// </summary>
    private void RiseCargoUpAction()
    {
        TryStopCoroutine(ref riseCoroutine);
        StopHydraulicSound();
        TryStopCoroutine(ref handleCoroutine);
        handleCoroutine = StartCoroutine(ResetHandle());
    }

    /// <summary>
    /// Runs every frame while cargoDoor is active, even when no longer moving.
    /// </summary>
    private IEnumerator RiseCargo()
    {
        while (cargoDoor.IsActive())
        {
            cargoTimeAnimation = Mathf.Clamp01(cargoTimeAnimation + Time.deltaTime / timeToOpen);
            doorHandle.localRotation = Quaternion.RotateTowards(doorHandle.localRotation, Quaternion.Euler(doorHandleMaxAngle, doorHandle.localEulerAngles.y, doorHandle.localEulerAngles.z), Time.deltaTime * doorHandleAngleSpeed);
            animator.SetFloat(TimeHash, cargoTimeAnimation);
            // Passing 0.95 marks the door as open (set once) and turns the lamp on, which also
            // makes CloseCargoDoor possible again.
            if (cargoTimeAnimation >= 0.95f)
            {
                if (!IsOpen.Value)
                {
                    IsOpen.Value = true;
                }

                ToggleLamp(true);
            }

            // While held at 1, each frame restarts the four-second delay, so the sound stops only
            // four seconds after the last call.
            if (cargoTimeAnimation >= 1f)
            {
                StopHydraulicSound();
            }
            else if (!planeAudio.GetCargoDoorMovingEventIsPlaying())
            {
                CargoDoorMovingEventStart();
            }

            yield return null;
        }
    }

    private void LowerCargoDown(InputAction.CallbackContext context)
    {
        if (!LocalNetworkManager.GetInstance().MultiplayerEnabled || IsServer)
        {
            LowerCargoDownAction();
            return;
        }

        ServerRpcLowerCargoDownAction();
    }

    [ServerRpc(RequireOwnership = false)]
    private void ServerRpcLowerCargoDownAction()
    {
        LowerCargoDownAction();
    }

    private void LowerCargoDownAction()
    {
        TryStopCoroutine(ref riseCoroutine);
        TryStopCoroutine(ref stoppingHydraulicSoundCoroutine);
        TryStopCoroutine(ref lowerCoroutine);
        lowerCoroutine = StartCoroutine(LowerCargo());
        TryStopCoroutine(ref handleCoroutine);
    }

    /// <summary>
    /// Takes the field by ref so clearing it here is seen by the caller's later null checks.
    /// </summary>
    private void TryStopCoroutine(ref Coroutine coroutine)
    {
        if (coroutine != null)
        {
            StopCoroutine(coroutine);
            coroutine = null;
        }
    }

    private void LowerCargoUp(InputAction.CallbackContext context)
    {
        if (!LocalNetworkManager.GetInstance().MultiplayerEnabled || IsServer)
        {
            LowerCargoUpAction();
            return;
        }

        ServerRpcLowerCargoUpAction();
    }

    [ServerRpc(RequireOwnership = false)]
    private void ServerRpcLowerCargoUpAction()
    {
        LowerCargoUpAction();
    }

    /// <summary>
    /// Mirror of RiseCargoUpAction for the lowering button.
    /// </summary>
    private void LowerCargoUpAction()
    {
        TryStopCoroutine(ref lowerCoroutine);
        StopHydraulicSound();
        TryStopCoroutine(ref handleCoroutine);
        handleCoroutine = StartCoroutine(ResetHandle());
    }

    /// <summary>
    /// Lowers the lift the same way RiseCargo raises it; IsOpen is not cleared here.
    /// </summary>
    private IEnumerator LowerCargo()
    {
        while (cargoDoor.IsActive())
        {
            cargoTimeAnimation = Mathf.Clamp01(cargoTimeAnimation - Time.deltaTime / timeToOpen);
            doorHandle.localRotation = Quaternion.RotateTowards(doorHandle.localRotation, Quaternion.Euler(-doorHandleMaxAngle, doorHandle.localEulerAngles.y, doorHandle.localEulerAngles.z), Time.deltaTime * doorHandleAngleSpeed);
            animator.SetFloat(TimeHash, cargoTimeAnimation);
            // Below 0.95 the lamp goes off, matching the threshold where RiseCargo turns it on.
            if (cargoTimeAnimation < 0.95f)
            {
                ToggleLamp(false);
            }

            // Clamp01 makes the value land exactly on 0, so this equality check is reached at the
            // bottom.
            if (cargoTimeAnimation == 0)
            {
                StopHydraulicSound();
            }
            else if (!planeAudio.GetCargoDoorMovingEventIsPlaying())
            {
                CargoDoorMovingEventStart();
            }

            yield return null;
        }
    }

    /// <summary>
    /// Replaces any pending stop so only one delay timer exists.
    /// </summary>
    private void StopHydraulicSound()
    {
        TryStopCoroutine(ref stoppingHydraulicSoundCoroutine);
        stoppingHydraulicSoundCoroutine = StartCoroutine(StoppingHydraulicSoundCoroutine());
    }

    /// <summary>
    /// The moving sound keeps playing for four seconds after the last stop request before it is
    /// cut.
    /// </summary>
    private IEnumerator StoppingHydraulicSoundCoroutine()
    {
        yield return new WaitForSeconds(4f);
        CargoDoorMovingEventStop();
        stoppingHydraulicSoundCoroutine = null;
    }

    /// <summary>
    /// The server plays the sound itself and then tells clients; ExcludeServer stops the server
    /// from replaying it, and on clients IsServer is false so the call does not loop back.
    /// </summary>
    private void CargoDoorMovingEventStart()
    {
        planeAudio.CargoDoorMovingEventStart(transform);

        if (IsServer)
        {
            ObserverRpcCargoDoorMovingEventStart();
        }
    }

    [ObserversRpc(ExcludeServer = true)]
    private void ObserverRpcCargoDoorMovingEventStart()
    {
        CargoDoorMovingEventStart();
    }

    private void CargoDoorMovingEventStop()
    {
        planeAudio.CargoDoorMovingEventStop();

        if (IsServer)
        {
            ObserverRpcCargoDoorMovingEventStop();
        }
    }

    [ObserversRpc(ExcludeServer = true)]
    private void ObserverRpcCargoDoorMovingEventStop()
    {
        CargoDoorMovingEventStop();
    }

    /// <summary>
    /// Same server-then-clients pattern as the sound events.
    /// </summary>
    private void ToggleLamp(bool turnOn)
    {
        cargoLamp.Toggle(turnOn);

        if (IsServer)
        {
            ObserverRpcToggleLamp(turnOn);
        }
    }

    [ObserversRpc(ExcludeServer = true)]
    private void ObserverRpcToggleLamp(bool turnOn)
    {
        ToggleLamp(turnOn);
    }

    /// <summary>
    /// The lerp factor grows from 0 toward 1 over two seconds of elapsed time; after one second
    /// each frame closes half the remaining angle, leaving the handle near zero pitch.
    /// </summary>
    private IEnumerator ResetHandle()
    {
        float deltaTime = 0;

        while (deltaTime < 2)
        {
            doorHandle.localRotation = Quaternion.Lerp(doorHandle.localRotation, Quaternion.Euler(0, doorHandle.localEulerAngles.y, doorHandle.localEulerAngles.z), deltaTime / 2);
            deltaTime += Time.deltaTime;
            yield return null;
        }

        handleCoroutine = null;
    }

    /// <summary>
    /// base.Awake runs first, then the door, flap and area callbacks are registered; none of the
    /// handlers fire before this.
    /// </summary>
    public override void Awake___UserLogic()
    {
        base.Awake();
        cargoDoor.SetOpenAction(OpenCargoDoor);
        cargoDoor.SetCloseAction(CloseCargoDoor);
        cargoDoor.SetCondition(CargoDoorCondition);
        bottomInteraction.SetOpenAction(OpenBottomPanel);
        bottomInteraction.SetCloseAction(CloseBottomPanel);
        bottomInteraction.SetCondition(BottomPanelCondition);
        doorMovingArea.SetAddedAction(DoorMovingAdded);
        doorMovingArea.SetRemovedAction(DoorMovingRemoved);
        doorMovingArea.SetAddedCondition(DoorMovingAreaCondition);
    }
}
