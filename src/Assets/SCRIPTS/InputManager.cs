/*
 * Keeps one persistent input hub that owns a generated PlayerControls wrapper and a
 * VehicleInputActions wrapper, loads and saves their binding overrides through PlayerPrefs, and
 * exposes actions to the rest of the game through an Input-keyed dictionary. Awake fixes the
 * startup order: load saved overrides, publish the effective key paths to TextManager, enable the
 * starting maps, then fill the dictionary. Map switching is driven by name strings and keeps the
 * PlayerManager's PlayerInput component and the wrapper's action maps in step. The last map name
 * is remembered so that BlockInput and RestoreInput can undo each other. While the JetWay map is
 * current, Update polls three jetway actions every frame and forwards their values to a registered
 * receiver.
 */
using System.Collections.Generic;
using JalroRen.Player;
using NWH.VehiclePhysics2;
using NWH.VehiclePhysics2.Input;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;
using Input = Enums.Input;
using Map = Enums.Map;
using System.Linq;
using System.Text;
using JalroRen.UI;
using JalroRen.Vehicles;

/// <summary>
/// Scene singleton; callers reach it through GetInstance and then read values, subscribe to
/// callbacks or switch maps by name.
/// </summary>
public class InputManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake to run; later copies destroy their own GameObject and leave this
    /// unchanged.
    /// </summary>
    private static InputManager instance;

    /// <summary>
    /// Serialized asset that is enabled in Awake and switched off and on as a whole by
    /// DisableInputs, separate from the wrapper maps below.
    /// </summary>
    [SerializeField]
    private InputActionAsset thirdInput;
    /// <summary>
    /// Serialized assets hold the same overrides as the generated wrappers; they are the source
    /// that SaveRebindInput serializes, while the wrappers are what the game reads.
    /// </summary>
    [SerializeField] 
    private InputActionAsset playerControlsAsset;
    [SerializeField] 
    private InputActionAsset vehicleControlsAsset;

    /// <summary>
    /// Generated wrappers created in Awake; every dictionary entry and every map toggled in this
    /// class belongs to one of these instances.
    /// </summary>
    private PlayerControls playerControls;
    
    private VehicleInputActions vehicleControls;
    
    /// <summary>
    /// Lookup from the game's Input enum to a wrapper action, filled once by InitKeys; an enum
    /// value with no entry makes every Input-keyed method below throw KeyNotFoundException.
    /// </summary>
    private Dictionary<Input, InputAction> controls;

    /// <summary>
    /// Registered from outside and polled by Update; while it is null, jetway input is read by no
    /// one here.
    /// </summary>
    private JetWayInputReceiver jetWayInputReceiver;
    
    /// <summary>
    /// Sentinel map name that SwitchControlsMap treats as disable everything rather than as a real
    /// action map name.
    /// </summary>
    public const string m_NoneInputTag = "None";
    public const string m_PanelInputTag = "Panel";

    public static InputManager GetInstance()
    {
        return instance;
    }

    /// <summary>
    /// Name of the PlayerInput map that was current just before the last SwitchControlsMap call;
    /// empty until the first switch.
    /// </summary>
    public string LastControlsMap => lastControlsMap;
    private string lastControlsMap = "";

    /// <summary>
    /// Becomes true only in BlockInput and goes back to false only when SwitchControlsMap switches
    /// to a real map.
    /// </summary>
    public bool InputBlocked => inputBlocked;
    private bool inputBlocked = false;
    
    /// <summary>
    /// The receiver stays stored until it is replaced; passing null turns off forwarding in Update.
    /// </summary>
    public void SetJetWayInputReceiver(JetWayInputReceiver jetWayInputReceiver)
    {
        this.jetWayInputReceiver = jetWayInputReceiver;
    }

    public JetWayInputReceiver GetJetWayInputReceiver()
    {
        return jetWayInputReceiver;
    }
    
    /// <summary>
    /// Order matters: overrides must be loaded before InitializeBindings reads effectivePath, and
    /// the dictionary must exist before InitKeys fills it.
    /// </summary>
    private void Awake()
    {
        // A second InputManager, for example one in a scene loaded later, does not replace the
        // first one.
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            // Returning here skips all setup, so the destroyed copy never creates wrappers or adds
            // dictionary entries.
            Destroy(gameObject);
            return;
        }
        
        // The wrappers are created before LoadBindingInput, which writes overrides straight into
        // them.
        playerControls = new PlayerControls();
        vehicleControls = new VehicleInputActions();
        
        // Running this before InitializeBindings makes the published key labels show saved rebinds
        // rather than the defaults.
        LoadBindingInput();
        
        // InitKeys uses Add, so the dictionary must be new and empty; a second fill of the same
        // dictionary would throw on the first duplicate key.
        controls = new Dictionary<Input, InputAction>();
        
        // Player, Global and UI start enabled; the other maps stay off until SwitchControlsMap or
        // EnableInput turns them on.
        playerControls.Player.Enable();
        playerControls.Global.Enable();
        playerControls.UI.Enable();

        // Builds the tag-to-key table from the overrides loaded a few steps earlier.
        InitializeBindings();
        
        thirdInput.Enable();

        // Turns on Panel.Close and TutorialDialogue as single actions even though the Panel map
        // itself is not enabled at this point.
        EnableAlwaysActiveActions();
        InitKeys();
        // The parent object is kept across scene loads, so the singleton and its wrappers live for
        // the whole session.
        DontDestroyOnLoad(transform.parent);
    }

    /// <summary>
    /// Produces one tuple per placeholder tag with a primary and an optional secondary control
    /// path, and passes the full list to TextManager; SaveRebindInput calls it again so the labels
    /// follow new rebinds.
    /// </summary>
    public void InitializeBindings()
    {
        // The secondary path is an empty string where the action offers only one usable binding.
        List<(string tag, string mainKeyboardKey, string secondaryKeyboardKey)> bindings = new List<(string, string, string)>();

        // effectivePath returns the override path when one is set and otherwise the default path,
        // which is why rebinds show up here without further work.
        bindings.Add(("<Flashlight>", playerControls.Player.Flashlight.bindings[0].effectivePath,
            playerControls.Player.Flashlight.bindings[1].effectivePath));
        // The binding indices depend on the binding order inside each action; changing the order
        // of bindings in the input asset moves which key each tag reports.
        bindings.Add(("<DisableCrosshair>", playerControls.Global.DisableCrosshair.bindings[0].effectivePath, ""));
        bindings.Add(("<Headphones>", playerControls.Player.HeadphonesUsage.bindings[0].effectivePath,playerControls.Player.HeadphonesUsage.bindings[1].effectivePath));
        bindings.Add(("<Ring>", playerControls.Global.Ring.bindings[0].effectivePath, playerControls.Global.Ring.bindings[1].effectivePath));
        // Move is a composite, so index 0 is the composite entry itself and the direction parts
        // start at index 1; Forward, Back, Left and Right read parts 1 to 4.
        bindings.Add(("<Forward>", playerControls.Player.Move.bindings[1].effectivePath, playerControls.Player.Move.bindings[9].effectivePath));
        bindings.Add(("<Back>", playerControls.Player.Move.bindings[2].effectivePath, ""));
        bindings.Add(("<Left>", playerControls.Player.Move.bindings[3].effectivePath, ""));
        bindings.Add(("<Right>", playerControls.Player.Move.bindings[4].effectivePath, ""));
        bindings.Add(("<Jump>", playerControls.Player.Jump.bindings[0].effectivePath, playerControls.Player.Jump.bindings[1].effectivePath));
        bindings.Add(("<Sprint>", playerControls.Player.Sprint.bindings[0].effectivePath, playerControls.Player.Sprint.bindings[1].effectivePath));
        bindings.Add(("<Crouch>", playerControls.Player.Crouch.bindings[0].effectivePath, playerControls.Player.Crouch.bindings[1].effectivePath));

        // Engine and CruiseControl read from the vehicle wrapper, so their labels follow the
        // vehicleRebinds overrides, while the other vehicle tags read the VehicleControls map of
        // the player wrapper.
        bindings.Add(("<Engine>", vehicleControls.VehicleControls.EngineStartStop.bindings[0].effectivePath, vehicleControls.VehicleControls.EngineStartStop.bindings[1].effectivePath));
        bindings.Add(("<Beap>", playerControls.VehicleControls.Beap.bindings[0].effectivePath, ""));
        bindings.Add(("<SwitchCamera>", playerControls.VehicleControls.SwitchVehicleCamera.bindings[0].effectivePath, playerControls.VehicleControls.SwitchVehicleCamera.bindings[1].effectivePath));
        bindings.Add(("<ConnectToPlane>", playerControls.VehicleControls.TryConnectStairsToPlane.bindings[0].effectivePath, playerControls.VehicleControls.TryConnectStairsToPlane.bindings[1].effectivePath));
        bindings.Add(("<ToggleLights>", playerControls.VehicleControls.ToggleLights.bindings[0].effectivePath, ""));
        bindings.Add(("<LeftBlinker>", playerControls.VehicleControls.LeftBlinker.bindings[0].effectivePath, ""));
        bindings.Add(("<RightBlinker>", playerControls.VehicleControls.RightBlinker.bindings[0].effectivePath, ""));
        bindings.Add(("<Horn>", playerControls.VehicleControls.Horn.bindings[0].effectivePath, ""));
        bindings.Add(("<ModuleLiftUp>", playerControls.VehicleControls.RiseUpConveyorBelt.bindings[0].effectivePath, playerControls.VehicleControls.RiseUpConveyorBelt.bindings[1].effectivePath));
        bindings.Add(("<ModuleLiftDown>", playerControls.VehicleControls.RiseDownConveyorBelt.bindings[0].effectivePath, playerControls.VehicleControls.RiseDownConveyorBelt.bindings[1].effectivePath));
        bindings.Add(("<ConveyorBelt>", playerControls.VehicleControls.ToggleConveyorBelt.bindings[0].effectivePath, playerControls.VehicleControls.ToggleConveyorBelt.bindings[1].effectivePath));
        bindings.Add(("<Supports>", playerControls.VehicleControls.ToggleStopPipes.bindings[0].effectivePath, playerControls.VehicleControls.ToggleStopPipes.bindings[1].effectivePath));
        bindings.Add(("<ConveyorBeltDirection>", playerControls.VehicleControls.ToggleConveyorBeltDirection.bindings[0].effectivePath, playerControls.VehicleControls.ToggleConveyorBeltDirection.bindings[1].effectivePath));
        bindings.Add(("<FollowMeLights>", playerControls.VehicleControls.ToggleFollowMeLights.bindings[0].effectivePath, playerControls.VehicleControls.ToggleFollowMeLights.bindings[1].effectivePath));
        bindings.Add(("<FollowMeStopLights>", playerControls.VehicleControls.ToggleFollowMeStopLights.bindings[0].effectivePath, playerControls.VehicleControls.ToggleFollowMeStopLights.bindings[1].effectivePath));
        bindings.Add(("<OperationLights>", playerControls.VehicleControls.ToggleOperationights.bindings[0].effectivePath, playerControls.VehicleControls.ToggleOperationights.bindings[1].effectivePath));
        bindings.Add(("<Wipers>", playerControls.VehicleControls.ToggleWipers.bindings[0].effectivePath, ""));
        bindings.Add(("<RightBusDoors>", playerControls.VehicleControls.RightBusDoors.bindings[0].effectivePath, playerControls.VehicleControls.RightBusDoors.bindings[1].effectivePath));
        bindings.Add(("<LeftBusDoors>", playerControls.VehicleControls.LeftBusDoors.bindings[0].effectivePath, playerControls.VehicleControls.LeftBusDoors.bindings[1].effectivePath));
        bindings.Add(("<BusDoor1>", playerControls.VehicleControls.ToggleBusDoor_1.bindings[0].effectivePath, ""));
        bindings.Add(("<BusDoor2>", playerControls.VehicleControls.ToggleBusDoor_2.bindings[0].effectivePath, ""));
        bindings.Add(("<BusDoor3>", playerControls.VehicleControls.ToggleBusDoor_3.bindings[0].effectivePath, ""));
        bindings.Add(("<BusDoor4>", playerControls.VehicleControls.ToggleBusDoor_4.bindings[0].effectivePath, ""));
        bindings.Add(("<BusDoor5>", playerControls.VehicleControls.ToggleBusDoor_5.bindings[0].effectivePath, ""));
        bindings.Add(("<BusDoor6>", playerControls.VehicleControls.ToggleBusDoor_6.bindings[0].effectivePath, ""));
        bindings.Add(("<CruiseControl>", vehicleControls.VehicleControls.CruiseControl.bindings[0].effectivePath, ""));
        bindings.Add(("<Use>", playerControls.Global.Interaction.bindings[0].effectivePath, playerControls.Global.Interaction.bindings[1].effectivePath));
        bindings.Add(("<SecondInteraction>", playerControls.Player.SecondInteraction.bindings[0].effectivePath, playerControls.Player.SecondInteraction.bindings[1].effectivePath));
        bindings.Add(("<CargoDoorUp>", playerControls.Player.RiseCargoDoorUp.bindings[0].effectivePath, playerControls.Player.RiseCargoDoorUp.bindings[1].effectivePath));
        bindings.Add(("<CargoDoorDown>", playerControls.Player.LowerCargoDoorUp.bindings[0].effectivePath, playerControls.Player.LowerCargoDoorUp.bindings[1].effectivePath));
        bindings.Add(("<ConveyorUp>", playerControls.Player.RiseConveyorUp.bindings[0].effectivePath, playerControls.Player.RiseConveyorUp.bindings[1].effectivePath));
        bindings.Add(("<ConveyorDown>", playerControls.Player.LowerConveyorUp.bindings[0].effectivePath, playerControls.Player.LowerConveyorUp.bindings[1].effectivePath));
        bindings.Add(("<Marshall>", playerControls.Player.EnterMarsallMode.bindings[0].effectivePath, playerControls.Player.EnterMarsallMode.bindings[1].effectivePath));
        bindings.Add(("<MarshallForward>", playerControls.Marshall.Forward.bindings[0].effectivePath, playerControls.Marshall.Forward.bindings[1].effectivePath));
        bindings.Add(("<MarshallBrake>", playerControls.Marshall.SlowDown.bindings[0].effectivePath, playerControls.Marshall.SlowDown.bindings[1].effectivePath));
        bindings.Add(("<MarshallLeft>", playerControls.Marshall.Left.bindings[0].effectivePath, playerControls.Marshall.Left.bindings[1].effectivePath));
        bindings.Add(("<MarshallRight>", playerControls.Marshall.Right.bindings[0].effectivePath, playerControls.Marshall.Right.bindings[1].effectivePath));
        // The jetway movement and lift tags also read composite part indices, skipping index 0 for
        // the composite entry.
        bindings.Add(("<JetwayForward>", playerControls.JetWay.JetwayMove.bindings[1].effectivePath, ""));
        bindings.Add(("<JetwayBack>", playerControls.JetWay.JetwayMove.bindings[2].effectivePath, ""));
        bindings.Add(("<JetwayLeft>", playerControls.JetWay.JetwayMove.bindings[3].effectivePath, ""));
        bindings.Add(("<JetwayRight>", playerControls.JetWay.JetwayMove.bindings[4].effectivePath, ""));
        // Lift and RotateCabine take their primary and secondary keys from separate part indices
        // of the same action, each index naming one direction key.
        bindings.Add(("<JetwayLiftDown>", playerControls.JetWay.Lift.bindings[1].effectivePath, playerControls.JetWay.Lift.bindings[4].effectivePath));
        bindings.Add(("<JetwayLiftUp>", playerControls.JetWay.Lift.bindings[2].effectivePath, playerControls.JetWay.Lift.bindings[5].effectivePath));
        bindings.Add(("<JetwayRotateLeft>", playerControls.JetWay.RotateCabine.bindings[0].effectivePath, playerControls.JetWay.RotateCabine.bindings[4].effectivePath));
        bindings.Add(("<JetwayRotateRight>", playerControls.JetWay.RotateCabine.bindings[2].effectivePath, playerControls.JetWay.RotateCabine.bindings[5].effectivePath));
        bindings.Add(("<TowbarLooseDown>", playerControls.Player.InteractionHoldUp.bindings[0].effectivePath, playerControls.Player.InteractionHoldUp.bindings[1].effectivePath));
        bindings.Add(("<TowbarUp>", playerControls.Player.RiseUpTowbarUp.bindings[0].effectivePath, playerControls.Player.RiseUpTowbarUp.bindings[1].effectivePath));
        bindings.Add(("<TowbarDown>", playerControls.Player.RiseDownTowbarUp.bindings[0].effectivePath, playerControls.Player.RiseDownTowbarUp.bindings[1].effectivePath));
        bindings.Add(("<TowbarLeft>", playerControls.Player.TowbarLeftUp.bindings[0].effectivePath, playerControls.Player.TowbarLeftUp.bindings[1].effectivePath));
        bindings.Add(("<TowbarRight>", playerControls.Player.TowbarRightUp.bindings[0].effectivePath, playerControls.Player.TowbarRightUp.bindings[1].effectivePath));
        bindings.Add(("<RiseUpStairs>", playerControls.VehicleControls.RiseUpStairs.bindings[0].effectivePath, playerControls.VehicleControls.RiseUpStairs.bindings[1].effectivePath));
        bindings.Add(("<RiseDownStairs>", playerControls.VehicleControls.RiseDownStairs.bindings[0].effectivePath, playerControls.VehicleControls.RiseDownStairs.bindings[1].effectivePath));

        // The whole list is rebuilt and handed over on every call; no earlier entries are kept
        // here.
        TextManager.SetBindedKeyboardKeys(bindings);
    }

    /// <summary>
    /// Jetway motion is polled every frame instead of handled by callbacks, so a held key or stick
    /// keeps driving the receiver for as long as it is held.
    /// </summary>
    void Update()
    {
        // The null-conditional makes a missing PlayerManager fail the name comparison, so nothing
        // is read when no player exists.
        if (PlayerManager.GetInstance()?.GetPlayerInput().currentActionMap.name == "JetWay")
        {
            if (jetWayInputReceiver != null)
            {
                // Values are read only while the receiver allows movement; otherwise the actions
                // are not polled at all that frame.
                if (jetWayInputReceiver.CanMove)
                {
                    jetWayInputReceiver.Rotate(playerControls.JetWay.RotateCabine.ReadValue<float>());
                    jetWayInputReceiver.Move(playerControls.JetWay.JetwayMove.ReadValue<Vector2>());
                    jetWayInputReceiver.Lift(playerControls.JetWay.Lift.ReadValue<float>());
                }
            }
        }
    }

    /// <summary>
    /// Applies the saved JSON overrides to the serialized assets and to the generated wrappers,
    /// then asks the vehicle input provider to pick up the rebinds.
    /// </summary>
    void LoadBindingInput()
    {
        // PlayerPrefs.GetString returns an empty string for a missing key, so a first run with no
        // saved rebinds skips this block and keeps the defaults.
        string playerJsonString = PlayerPrefs.GetString("rebinds");
        if (!string.IsNullOrEmpty(playerJsonString))
        {
            // The same JSON goes into both the asset and the wrapper because they are separate
            // objects; the asset is later the source that gets saved, and the wrapper is what
            // gameplay reads.
            playerControlsAsset.LoadBindingOverridesFromJson(playerJsonString);
            //Needed to Load properly in input bind overlay
            playerControls.RemoveAllBindingOverrides();
            // Clearing the wrapper first means any override that is absent from the saved JSON
            // falls back to its default instead of staying from an earlier load.
            playerControls.LoadBindingOverridesFromJson(playerJsonString);
        }
        
        string vehicleJsonString = PlayerPrefs.GetString("vehicleRebinds");
        if (!string.IsNullOrEmpty(vehicleJsonString))
        {
            // Vehicle overrides use their own key and follow the same clear-then-load steps as the
            // player overrides.
            vehicleControlsAsset.LoadBindingOverridesFromJson(vehicleJsonString);
            //Needed to Load properly in input bind overlay
            vehicleControls.RemoveAllBindingOverrides();
            vehicleControls.LoadBindingOverridesFromJson(vehicleJsonString);
        }
        
        // Runs even when neither key held data, so the provider is updated after every load,
        // including the one that follows a reset.
        InputSystemVehicleInputProvider.UpdateRebinds();
    } 

    /// <summary>
    /// Serializes the current overrides of both assets into PlayerPrefs, then reloads them into the
    /// wrappers and rebuilds the key labels so that gameplay and on-screen hints match the saved
    /// state.
    /// </summary>
    public void SaveRebindInput()
    {
        // The assets, not the wrappers, are serialized; rebinds must therefore be made on the
        // assets to be saved here.
        string rebindsPlayerJson = playerControlsAsset.SaveBindingOverridesAsJson();
        PlayerPrefs.SetString("rebinds", rebindsPlayerJson);
        
        string rebindsVehicleJson = vehicleControlsAsset.SaveBindingOverridesAsJson();
        PlayerPrefs.SetString("vehicleRebinds", rebindsVehicleJson);
        
        // Reloading copies the freshly saved asset overrides into the wrappers through the
        // clear-then-load path in LoadBindingInput.
        LoadBindingInput();
        InitializeBindings();
    }

    /// <summary>
    /// Returns every binding to its default in the assets and the wrappers, drops the saved keys,
    /// and then saves the emptied state through SaveRebindInput.
    /// </summary>
    public void ResetBindings()
    {
        // Overrides are removed map by map across all maps of each asset, so no map keeps a
        // rebind.
        foreach (var map in playerControlsAsset.actionMaps)
        {
            map.RemoveAllBindingOverrides();
        }
        foreach (var map in vehicleControlsAsset.actionMaps)
        {
            map.RemoveAllBindingOverrides();
        }
        // The keys are deleted before the save below, which writes them again holding the now
        // empty override set.
        PlayerPrefs.DeleteKey("rebinds");
        PlayerPrefs.DeleteKey("vehicleRebinds");
        
        // The wrappers are cleared as well, because they hold their own copy of the overrides.
        playerControls.RemoveAllBindingOverrides();
        vehicleControls.RemoveAllBindingOverrides();
        
        // This save also runs LoadBindingInput and InitializeBindings, so the provider and the key
        // labels show the defaults afterwards.
        SaveRebindInput();
    }

    /// <summary>
    /// Shortcut for two-axis inputs; reading an action whose value type is not Vector2 fails inside
    /// ReadValue.
    /// </summary>
    public Vector2 ReadActionValue(Input input)
    {
        return controls[input].ReadValue<Vector2>();
    }

    /// <summary>
    /// Generic read for other value types, such as float for axes; T must match the action's value
    /// type.
    /// </summary>
    public T ReadActionValue<T>(Input input) where T : struct
    {
        return controls[input].ReadValue<T>();
    }

    /// <summary>
    /// Affects only the thirdInput asset; the wrapper maps and the inputBlocked flag stay as they
    /// are.
    /// </summary>
    public void DisableInputs(bool blocking) 
    {
        if (blocking)
        {
            thirdInput.Disable();
        }
        else
        {
            thirdInput.Enable();
        }
    }

    /// <summary>
    /// IsPressed reports the current actuation state of the action and does not depend on a
    /// callback having fired.
    /// </summary>
    public bool IsPressed(Input input)
    {
        return controls[input].IsPressed();
    }
    
    /// <summary>
    /// inProgress is true while the action is started or performed, for example during a hold that
    /// has not yet finished.
    /// </summary>
    public bool InProgress(Input input)
    {
        return controls[input].inProgress;
    }

    /// <summary>
    /// Subscribes directly on the wrapper action, so the handler fires only while that action's
    /// map, or the action itself, is enabled.
    /// </summary>
    public void AddPerformed(Input input, System.Action<InputAction.CallbackContext> context)
    {
        controls[input].performed += context;
    }
    
    /// <summary>
    /// The passed action is used only for its name; the handler is attached to the wrapper action
    /// found under that name, and FindAction throws if no such action exists.
    /// </summary>
    public void AddPerformed(InputAction reference, System.Action<InputAction.CallbackContext> context)
    {
        // Because it looks up by name, an action from another asset with a matching name
        // subscribes to the player wrapper's action.
        playerControls.FindAction(reference.name, true).performed += context;
    }
    
    public void AddStarted(Input input, System.Action<InputAction.CallbackContext> context)
    {
        controls[input].started += context;
    }
    
    public void RemoveStarted(Input input, System.Action<InputAction.CallbackContext> context)
    {
        controls[input].started -= context;
    }
    
    /// <summary>
    /// Removal needs the same delegate instance that was added; a different instance leaves the
    /// original handler attached.
    /// </summary>
    public void RemovePerformed(Input input, System.Action<InputAction.CallbackContext> context)
    {
        controls[input].performed -= context;
    }

    /// <summary>
    /// Uses the same name lookup as the matching AddPerformed, so both calls must pass actions with
    /// the same name.
    /// </summary>
    public void RemovePerformed(InputAction reference, System.Action<InputAction.CallbackContext> context)
    {
        playerControls.FindAction(reference.name, true).performed -= context;
    }
    
    public void AddCanceled(Input input, System.Action<InputAction.CallbackContext> context)
    {
        controls[input].canceled += context;
    }
    
    /// <summary>
    /// Each Add and Remove pair here works on the same dictionary entry, so one Input value always
    /// resolves to one wrapper action.
    /// </summary>
    public void RemoveCanceled(Input input, System.Action<InputAction.CallbackContext> context)
    {
        controls[input].canceled -= context;
    }

    /// <summary>
    /// Shuts down the Player and Panel maps and the Global map, then turns back on only the actions
    /// listed in notBlocked, for example while a panel or dialogue takes over.
    /// </summary>
    public void TurnOffPlayerInput(List<Input> notBlocked)
    {
        // Iterating Escape.actionMap walks every action in the map that holds Escape, that is the
        // Player map, not only Escape.
        foreach (var action in playerControls.Player.Escape.actionMap)
        {
            // Reset cancels any action in progress before disabling it, so a held button does not
            // stay in the started state while input is off.
            action.Reset();
            action.Disable();
        }
        
        // The same reset-and-disable step goes through every action of the Panel map.
        foreach (var action in playerControls.Panel.Close.actionMap)
        {
            action.Reset();
            action.Disable();
        }
        
        // Enabling single actions works while their map is disabled, so the listed inputs stay
        // live on their own; an input not present in notBlocked stays off.
        foreach (var dict in controls)
        {
            if (notBlocked.Contains(dict.Key))
            {
                dict.Value.Enable();
            }
        }
        
        // Global is turned off here, and TurnOnPlayerInputs turns it back on.
        EnableInput(Map.Global, false);
        PlayerManager.GetInstance().DisableAllStarterInputs(true);
    }
    
    /// <summary>
    /// Reverses TurnOffPlayerInput by enabling all Player and Panel actions, the Global map and the
    /// PlayerManager starter inputs again.
    /// </summary>
    public void TurnOnPlayerInputs()
    {
        // No Reset is needed here, since TurnOffPlayerInput already reset these actions when it
        // disabled them.
        foreach (var action in playerControls.Player.Escape.actionMap)
        {
            action.Enable();
        }
        
        foreach (var action in playerControls.Panel.Close.actionMap)
        {
            action.Enable();
        }
        // Global is enabled as a map, which also covers any Global action that was switched off
        // one by one.
        EnableInput(Map.Global, true);
        PlayerManager.GetInstance().DisableAllStarterInputs(false);
    }
    
    /// <summary>
    /// Marks input as blocked and routes through the None sentinel, which disables every switchable
    /// map and locks the controls in the UI.
    /// </summary>
    public void BlockInput()
    {
        inputBlocked = true;
        // SwitchControlsMap records the current map before blocking, and the None branch does not
        // change the PlayerInput map, so a second BlockInput records the same map again and
        // RestoreInput still returns to it.
        SwitchControlsMap(m_NoneInputTag);
    }
    
    /// <summary>
    /// Turns the player, panel and global inputs back on, then returns to the map recorded before
    /// the last switch.
    /// </summary>
    public void RestoreInput()
    {
        TurnOnPlayerInputs();
        // The switch below disables all seven maps again and enables only the target, so the
        // effective result is Global plus the restored map.
        SwitchControlsMap(lastControlsMap);
    }
    
    /// <summary>
    /// Switches both the PlayerInput component and the wrapper to the named map, or disables input
    /// when given the None sentinel; unknown names in the wrapper switch leave all seven maps off.
    /// </summary>
    public void SwitchControlsMap(string map)
    {
        var playerInput = PlayerManager.GetInstance().GetPlayerInput();
        // Recorded before any change, so lastControlsMap always holds the map that was current on
        // entry, even for the None branch.
        RegisterLastControlsMap();
        
        // The None branch leaves inputBlocked and the PlayerInput map as they are, and does not
        // touch the Global or UI maps.
        if (map == m_NoneInputTag)
        {
            // Movement and look actions are switched off and the camera is stopped, so the view
            // does not keep drifting from the last input.
            DisableAllInput();
            PlayerManager.GetInstance().GetCharacter().StopCameraMovement();
            UIManager.Instance.ToggleControlsLocked(true);
            return;
        }
        // Any switch to a real map clears the blocked state, even when BlockInput did not set it.
        inputBlocked = false;
        playerInput.ActivateInput();
        UIManager.Instance.ToggleControlsLocked(false);
        // The PlayerInput component is switched by name first, and the name string is checked
        // against the wrapper maps below.
        playerInput.SwitchCurrentActionMap(map);
        // Vehicle input on the PlayerManager is turned on only for the exact string Vehicle
        // Controls, with the space.
        PlayerManager.GetInstance().EnableVehicleInput(map == "Vehicle Controls");
        
        // All seven maps are turned off first so that exactly one of them is on after the switch
        // below; for example, going from Vehicle Controls to Player leaves the VehicleControls map
        // disabled.
        DisableAllInput();
        
        // The names must match these case labels exactly; Global and UI are not handled here and
        // keep whatever state they had.
        switch (map)
        {
            case "Player":
                playerControls.Player.Enable();
                break;
            case "JetWay":
                playerControls.JetWay.Enable();
                break;
            case "Vehicle Controls":
                playerControls.VehicleControls.Enable();
                break;
            case "Tablet":
                playerControls.Tablet.Enable();
                break;
            case "FlyCam":
                playerControls.FlyCam.Enable();
                break;
            case "Marshall":
                playerControls.Marshall.Enable();
                break;
            case "Panel":
                playerControls.Panel.Enable();
                break;
        }

        // DisableAllInput turned off the whole Panel map, so Close and TutorialDialogue are turned
        // back on here, but only while the game is not paused.
        if (!UIManager.Instance.GetGamePaused())
        {
            EnableAlwaysActiveActions();
        }
    }
    
    /// <summary>
    /// Turns a single wrapper map on or off by enum; unlike SwitchControlsMap it also covers Global
    /// and leaves all other maps alone.
    /// </summary>
    public void EnableInput(Map map, bool active)
    {
        if (active)
        {
            switch (map)
            {
                case Map.Player:
                    playerControls.Player.Enable();
                    break;
                case Map.JetWay:
                    playerControls.JetWay.Enable();
                    break;
                case Map.VehicleControls:
                    playerControls.VehicleControls.Enable();
                    break;
                case Map.Tablet:
                    playerControls.Tablet.Enable();
                    break;
                case Map.FlyCam:
                    playerControls.FlyCam.Enable();
                    break;
                case Map.Marshall:
                    playerControls.Marshall.Enable();
                    break;
                case Map.Panel:
                    playerControls.Panel.Enable();
                    break;
                // Global is reachable only through this method and the blanket enables in Awake
                // and TurnOnPlayerInputs.
                case Map.Global:
                    playerControls.Global.Enable();
                    break;
            }
        }
        else
        {
            switch (map)
            {
                case Map.Player:
                    playerControls.Player.Disable();
                    break;
                case Map.JetWay:
                    playerControls.JetWay.Disable();
                    break;
                case Map.VehicleControls:
                    playerControls.VehicleControls.Disable();
                    break;
                case Map.Tablet:
                    playerControls.Tablet.Disable();
                    break;
                case Map.FlyCam:
                    playerControls.FlyCam.Disable();
                    break;
                case Map.Marshall:
                    playerControls.Marshall.Disable();
                    break;
                case Map.Panel:
                    playerControls.Panel.Disable();
                    break;
                case Map.Global:
                    playerControls.Global.Disable();
                    break;
            }
        }
    }

    /// <summary>
    /// Enables just these two Panel actions, which then respond even while the rest of the Panel
    /// map is off.
    /// </summary>
    void EnableAlwaysActiveActions()
    {
        playerControls.Panel.Close.Enable();
        playerControls.Panel.TutorialDialogue.Enable();
    }

    /// <summary>
    /// Disables the seven switchable maps but not Global or UI, so global actions and menu
    /// navigation keep working.
    /// </summary>
    public void DisableAllInput()
    {
        playerControls.Player.Disable();
        playerControls.JetWay.Disable();
        playerControls.VehicleControls.Disable();
        playerControls.Tablet.Disable();
        playerControls.FlyCam.Disable();
        playerControls.Marshall.Disable();
        playerControls.Panel.Disable();
    }

    /// <summary>
    /// Enables the Panel Close action by itself, without the rest of the Panel map.
    /// </summary>
    public void EnablePanelClose()
    {
        playerControls.Panel.Close.Enable();
    }
    
    /// <summary>
    /// Reads the map name from the PlayerInput component, not from the wrapper, since only the
    /// component has a current map.
    /// </summary>
    private void RegisterLastControlsMap()
    {
        lastControlsMap = PlayerManager.GetInstance().GetPlayerInput().currentActionMap.name;
    }

    /// <summary>
    /// Fills the Input-to-action lookup with actions from the player wrapper only; each Add throws
    /// on a duplicate key, so this must run once on a fresh dictionary.
    /// </summary>
    public void InitKeys()
    {
        controls.Add(Input.VehicleBeep, playerControls.VehicleControls.Beap);
        controls.Add(Input.VehicleHints, playerControls.VehicleControls.VehicleHints);
        // VehicleInteraction and PlayerInteraction both point to Global.Interaction, so handlers
        // added under either key fire for the same action.
        controls.Add(Input.VehicleInteraction, playerControls.Global.Interaction);
        controls.Add(Input.VehicleSwitchVehicleCamera, playerControls.VehicleControls.SwitchVehicleCamera);
        controls.Add(Input.VehicleCameraControl, playerControls.VehicleControls.CameraControl);
        controls.Add(Input.VehicleToggleLights, playerControls.VehicleControls.ToggleLights);
        controls.Add(Input.VehicleRiseUpConveyorBelt, playerControls.VehicleControls.RiseUpConveyorBelt);
        controls.Add(Input.VehicleRiseDownConveyorBelt, playerControls.VehicleControls.RiseDownConveyorBelt);
        controls.Add(Input.VehicleRiseUpStairs, playerControls.VehicleControls.RiseUpStairs);
        controls.Add(Input.VehicleRiseDownStairs, playerControls.VehicleControls.RiseDownStairs);
        controls.Add(Input.VehicleRiseUpCatering, playerControls.VehicleControls.RiseUpCatering);
        controls.Add(Input.VehicleRiseDownCatering, playerControls.VehicleControls.RiseDownCatering);
        controls.Add(Input.VehicleToggleStopPipes, playerControls.VehicleControls.ToggleStopPipes);
        controls.Add(Input.VehicleTryConnectStairsToPlane, playerControls.VehicleControls.TryConnectStairsToPlane);
        controls.Add(Input.VehicleTryConnectCateringToPlane, playerControls.VehicleControls.TryConnectCateringToPlane);
        controls.Add(Input.VehicleToggleConveyorBelt, playerControls.VehicleControls.ToggleConveyorBelt);
        controls.Add(Input.VehicleToggleConveyorBeltDirection, playerControls.VehicleControls.ToggleConveyorBeltDirection);
        controls.Add(Input.VehicleToggleFollowMeLights, playerControls.VehicleControls.ToggleFollowMeLights);
        controls.Add(Input.VehicleToggleFollowMeStopLights, playerControls.VehicleControls.ToggleFollowMeStopLights);
        controls.Add(Input.VehicleToggleOperationights, playerControls.VehicleControls.ToggleOperationights);
        controls.Add(Input.VehicleLeftBlinker, playerControls.VehicleControls.LeftBlinker);
        controls.Add(Input.VehicleRightBlinker, playerControls.VehicleControls.RightBlinker);
        controls.Add(Input.VehicleToggleWipers, playerControls.VehicleControls.ToggleWipers);
        controls.Add(Input.VehicleLeftBusDoors, playerControls.VehicleControls.LeftBusDoors);
        controls.Add(Input.VehicleRightBusDoors, playerControls.VehicleControls.RightBusDoors);
        controls.Add(Input.VehicleToggleBusDoor_1, playerControls.VehicleControls.ToggleBusDoor_1);
        controls.Add(Input.VehicleToggleBusDoor_2, playerControls.VehicleControls.ToggleBusDoor_2);
        controls.Add(Input.VehicleToggleBusDoor_3, playerControls.VehicleControls.ToggleBusDoor_3);
        controls.Add(Input.VehicleToggleBusDoor_4, playerControls.VehicleControls.ToggleBusDoor_4);
        controls.Add(Input.VehicleToggleBusDoor_5, playerControls.VehicleControls.ToggleBusDoor_5);
        controls.Add(Input.VehicleToggleBusDoor_6, playerControls.VehicleControls.ToggleBusDoor_6);
        controls.Add(Input.VehicleToggleTablet, playerControls.VehicleControls.ToggleTablet);
        controls.Add(Input.VehicleHeadphonesUsage, playerControls.VehicleControls.HeadphonesUsage);
        controls.Add(Input.VehicleRing, playerControls.VehicleControls.VehicleRing);
        controls.Add(Input.VehicleEngineStartStop, playerControls.VehicleControls.EngineStartStop);
        controls.Add(Input.JetWayToggleTablet, playerControls.JetWay.ToggleTablet);
        controls.Add(Input.JetWayInteraction, playerControls.JetWay.Interaction);
        controls.Add(Input.JetWaySwitchVehicleCamera, playerControls.JetWay.SwitchVehicleCamera);
        controls.Add(Input.JetWayTryConnectToPlane, playerControls.JetWay.TryConnectToPlane);
        controls.Add(Input.JetWayToggleLights, playerControls.JetWay.ToggleLights);
        controls.Add(Input.JetWayHints, playerControls.JetWay.VehicleHints);
        controls.Add(Input.JetWayHeadphonesUsage, playerControls.JetWay.HeadphonesUsage);
        controls.Add(Input.TabletToggleTablet, playerControls.Tablet.ToggleTablet);
        controls.Add(Input.TabletScrollWheel, playerControls.Tablet.ScrollWheel);
        controls.Add(Input.TabletOpenNextTab, playerControls.Tablet.NextTab);
        controls.Add(Input.TabletOpenPrevTab, playerControls.Tablet.PrevTab);
        controls.Add(Input.CalendarMonthNext, playerControls.Tablet.MonthNext);
        controls.Add(Input.CalendarMonthPrev, playerControls.Tablet.MonthPrev);
        controls.Add(Input.CalendarYearNext, playerControls.Tablet.YearNext);
        controls.Add(Input.CalendarYearPrev, playerControls.Tablet.YearPrev);
        controls.Add(Input.CalendarClose, playerControls.Tablet.CalendarClose);
        controls.Add(Input.PinVehicleTablet, playerControls.Tablet.PinVehicle);
        controls.Add(Input.FlyCamToggleFlyCam, playerControls.FlyCam.ToggleFlyCam);
        controls.Add(Input.FlyCamMove, playerControls.FlyCam.Move);
        controls.Add(Input.FlyCamUpDown, playerControls.FlyCam.UpDown);
        controls.Add(Input.FlyCamLook, playerControls.FlyCam.Look);
        controls.Add(Input.FlyCamSpeedChange, playerControls.FlyCam.SpeedChange);
        controls.Add(Input.MarshallForward, playerControls.Marshall.Forward);
        controls.Add(Input.MarshallSlowDown, playerControls.Marshall.SlowDown);
        controls.Add(Input.MarshallLeft, playerControls.Marshall.Left);
        controls.Add(Input.MarshallRight, playerControls.Marshall.Right);
        controls.Add(Input.PlayerMove, playerControls.Player.Move);
        controls.Add(Input.PlayerLook, playerControls.Player.Look);
        controls.Add(Input.PlayerJump, playerControls.Player.Jump);
        controls.Add(Input.PlayerSprint, playerControls.Player.Sprint);
        controls.Add(Input.PlayerEscape, playerControls.Player.Escape);
        // This entry shares its action with VehicleInteraction above, and removing a handler under
        // one key also removes it from the shared action.
        controls.Add(Input.PlayerInteraction, playerControls.Global.Interaction);
        controls.Add(Input.PlayerSecondInteraction, playerControls.Player.SecondInteraction);
        controls.Add(Input.PlayerToggleTablet, playerControls.Player.ToggleTablet);
        controls.Add(Input.PlayerToggleFlyCam, playerControls.Player.ToggleFlyCam);
        controls.Add(Input.PlayerEnterMarsallMode, playerControls.Player.EnterMarsallMode);
        controls.Add(Input.PlayerResetRotation, playerControls.Player.ResetRotation);
        controls.Add(Input.PlayerStartAccumulateForce, playerControls.Player.StartAccumulateForce);
        controls.Add(Input.PlayerThrowItem, playerControls.Player.ThrowItem);
        controls.Add(Input.PlayerDropRope, playerControls.Player.DropRope);
        controls.Add(Input.PlayerFlashlight, playerControls.Player.Flashlight);
        controls.Add(Input.PlayerClickDown, playerControls.Player.ClickDown);
        controls.Add(Input.PlayerClick, playerControls.Player.Click);
        controls.Add(Input.PlayerClickUp, playerControls.Player.ClickUp);
        controls.Add(Input.PlayerInteractionHoldUp, playerControls.Player.InteractionHoldUp);
        controls.Add(Input.PlayerInteractionHoldDown, playerControls.Player.InteractionHoldDown);
        controls.Add(Input.PlayerHeadphonesUsage, playerControls.Player.HeadphonesUsage);
        controls.Add(Input.PlayerHints, playerControls.Player.Hints);
        controls.Add(Input.PlayerFirstInteractionHoldUp, playerControls.Player.FirstInteractionHoldUp);
        controls.Add(Input.PlayerFirstInteractionHoldDown, playerControls.Player.FirstInteractionHoldDown);
        controls.Add(Input.PlayerRotate, playerControls.Player.Rotate);
        controls.Add(Input.PlayerCameraModifierDown, playerControls.Player.CameraModifierDown);
        controls.Add(Input.PlayerCameraModifierUp, playerControls.Player.CameraModifierUp);
        controls.Add(Input.PlayerClose, playerControls.Player.Close);
        controls.Add(Input.PlayerCrouch, playerControls.Player.Crouch);
        controls.Add(Input.PlayerRiseUpTowbarUp, playerControls.Player.RiseUpTowbarUp);
        controls.Add(Input.PlayerRiseUpTowbarDown, playerControls.Player.RiseUpTowbarDown);
        controls.Add(Input.PlayerRiseDownTowbarDown, playerControls.Player.RiseDownTowbarDown);
        controls.Add(Input.PlayerRiseDownTowbarUp, playerControls.Player.RiseDownTowbarUp);
        controls.Add(Input.PlayerTowbarLeftDown, playerControls.Player.TowbarLeftDown);
        controls.Add(Input.PlayerTowbarLeftUp, playerControls.Player.TowbarLeftUp);
        controls.Add(Input.PlayerTowbarRightDown, playerControls.Player.TowbarRightDown);
        controls.Add(Input.PlayerTowbarRightUp, playerControls.Player.TowbarRightUp);
        controls.Add(Input.PickupObjectHints, playerControls.Player.PickupObjectHints);
        controls.Add(Input.PlayerRiseCargoDoorDown, playerControls.Player.RiseCargoDoorDown);
        controls.Add(Input.PlayerRiseCargoDoorUp, playerControls.Player.RiseCargoDoorUp);
        controls.Add(Input.PlayerLowerCargoDoorDown, playerControls.Player.LowerCargoDoorDown);
        controls.Add(Input.PlayerLowerCargoDoorUp, playerControls.Player.LowerCargoDoorUp);
        controls.Add(Input.PlayerRiseConveyorDown, playerControls.Player.RiseConveyorDown);
        controls.Add(Input.PLayerRiseConveyorUp, playerControls.Player.RiseConveyorUp);
        controls.Add(Input.PLayerLowerConveyorDown, playerControls.Player.LowerConveyorDown);
        controls.Add(Input.PlayerLowerConveyorUp, playerControls.Player.LowerConveyorUp);
        controls.Add(Input.TrailerRotateLeftDown, playerControls.Player.TrailerRotateLeftDown);
        controls.Add(Input.TrailerRotateLeftUp, playerControls.Player.TrailerRotateLeftUp);
        controls.Add(Input.TrailerRotateRightDown, playerControls.Player.TrailerRotateRightDown);
        controls.Add(Input.TrailerRotateRightUp, playerControls.Player.TrailerRotateRightUp);
        controls.Add(Input.PanelInteraction, playerControls.Panel.Interaction);
        controls.Add(Input.PanelClick, playerControls.Panel.Click);
        // PanelClose and TutorialRemindDialogue are the two actions that EnableAlwaysActiveActions
        // keeps on while the Panel map is off.
        controls.Add(Input.PanelClose, playerControls.Panel.Close);
        controls.Add(Input.TutorialRemindDialogue, playerControls.Panel.TutorialDialogue);
        controls.Add(Input.GlobalLook, playerControls.Global.Look);
        controls.Add(Input.GlobalRMB, playerControls.Global.RightClick);
        controls.Add(Input.GlobalLMB, playerControls.Global.LeftClick);
        controls.Add(Input.GlobalRing, playerControls.Global.Ring);
        controls.Add(Input.PlayerDisableCrosshair, playerControls.Global.DisableCrosshair);
        controls.Add(Input.ReverseModeOff, playerControls.VehicleControls.ReverseModeOff);
        controls.Add(Input.ReverseModeOn, playerControls.VehicleControls.ReverseModeOn);
        controls.Add(Input.UiBack, playerControls.UI.Back);
        controls.Add(Input.UiLeftCategory, playerControls.UI.LeftCategory);
        controls.Add(Input.UiRightCategory, playerControls.UI.RightCategory);
        controls.Add(Input.UiSettingsDefault, playerControls.UI.SettingsDefault);
        controls.Add(Input.UiSettingsApply, playerControls.UI.SettingsApply);
        controls.Add(Input.SettingsControlsPrevSection, playerControls.UI.SettingsControlsPrevSection);
        controls.Add(Input.SettingsControlsNextSection, playerControls.UI.SettingsControlsNextSection);
        controls.Add(Input.UiLeftSecondaryCategory, playerControls.UI.LeftSecondaryCategory);
        controls.Add(Input.UiRightSecondaryCategory, playerControls.UI.RightSecondaryCategory);
        controls.Add(Input.UiScrollWheel, playerControls.UI.ScrollWheel);
        controls.Add(Input.UISelect, playerControls.UI.Select);
        controls.Add(Input.UINavigate, playerControls.UI.Navigate);
        controls.Add(Input.UIMove, playerControls.UI.UIMove);
        controls.Add(Input.UIEdit, playerControls.UI.Edit);
        controls.Add(Input.UiRefresh, playerControls.UI.Refresh);
        controls.Add(Input.UICreate, playerControls.UI.Create);
        controls.Add(Input.SkinManagerUpload, playerControls.UI.SkinManagerUpload);
        controls.Add(Input.SkinManagerLiveryGuideLink, playerControls.UI.SkinManagerLiveryGuideLink);
        controls.Add(Input.SkinManagerWorkShopLink, playerControls.UI.SkinManagerWorkShopLink);
        controls.Add(Input.MapViewMove, playerControls.UI.MapViewMove);
        controls.Add(Input.MapViewZoom, playerControls.UI.MapViewZoom);
        controls.Add(Input.MapViewLook, playerControls.UI.MapViewLook);
        controls.Add(Input.UiScenarioCreatorSave, playerControls.UI.ScenarioCreatorSave);
        controls.Add(Input.UiScenarioCreatorUpload, playerControls.UI.ScenarioCreatorUpload);
        // The virtual cursor actions belong to the Global map, so they stay active through
        // DisableAllInput and are switched off only with Global.
        controls.Add(Input.VirtualCursorClick, playerControls.Global.VirtualCursorClick);
        controls.Add(Input.VirtualCursorMove, playerControls.Global.VirtualCursorMove);
    }
}
