// The game's input actions class, laid out as Unity's Input System generates it from PlayerControls.inputactions
// (that asset is not here: its maps and actions are the ones the game's scripts use, its default keys are chosen here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.InputSystem;

public partial class @PlayerControls: IInputActionCollection2, IDisposable
{
    /// <summary>
    /// The one asset parsed from the JSON in the constructor. Every map and action field below
    /// points into it, and Dispose destroys it. Each PlayerControls builds its own asset, so two
    /// instances keep separate enabled states and bindings.
    /// </summary>
    public InputActionAsset asset { get; }
    /// <summary>
    /// Parses the asset, then looks up each of the nine maps and every action in them by name,
    /// storing the results in readonly fields. A name that the JSON lacks throws here, so a renamed
    /// action must change in the JSON, in its lookup line and in its struct property together.
    /// Actions parsed this way start disabled; callers turn maps on through the accessors.
    /// </summary>
    public @PlayerControls()
    {
        // The maps run Player, JetWay, Vehicle Controls, Tablet, FlyCam, Marshall, Panel, Global,
        // UI. Each action gives a name and a type: Value for sticks, deltas and composites, Button
        // for presses. Each binding names its action by string. A composite entry (2DVector or
        // 1DAxis) owns the isPartOfComposite parts listed directly after it. Press(behavior=1)
        // makes a binding trigger on release only. No binding names a control scheme or group.
        asset = InputActionAsset.FromJson(@"{
            ""name"": ""PlayerControls"",
            ""maps"": [
                {
                    ""name"": ""Player"",
                    ""actions"": [
                        {""name"": ""Move"", ""type"": ""Value""},
                        {""name"": ""Look"", ""type"": ""Value""},
                        {""name"": ""Jump"", ""type"": ""Button""},
                        {""name"": ""Sprint"", ""type"": ""Button""},
                        {""name"": ""Escape"", ""type"": ""Button""},
                        {""name"": ""SecondInteraction"", ""type"": ""Button""},
                        {""name"": ""ToggleTablet"", ""type"": ""Button""},
                        {""name"": ""ToggleFlyCam"", ""type"": ""Button""},
                        {""name"": ""EnterMarsallMode"", ""type"": ""Button""},
                        {""name"": ""ResetRotation"", ""type"": ""Button""},
                        {""name"": ""StartAccumulateForce"", ""type"": ""Button""},
                        {""name"": ""ThrowItem"", ""type"": ""Button""},
                        {""name"": ""DropRope"", ""type"": ""Button""},
                        {""name"": ""Flashlight"", ""type"": ""Button""},
                        {""name"": ""ClickDown"", ""type"": ""Button""},
                        {""name"": ""Click"", ""type"": ""Button""},
                        {""name"": ""ClickUp"", ""type"": ""Button""},
                        {""name"": ""InteractionHoldUp"", ""type"": ""Button""},
                        {""name"": ""InteractionHoldDown"", ""type"": ""Button""},
                        {""name"": ""HeadphonesUsage"", ""type"": ""Button""},
                        {""name"": ""Hints"", ""type"": ""Button""},
                        {""name"": ""FirstInteractionHoldUp"", ""type"": ""Button""},
                        {""name"": ""FirstInteractionHoldDown"", ""type"": ""Button""},
                        {""name"": ""Rotate"", ""type"": ""Value""},
                        {""name"": ""CameraModifierDown"", ""type"": ""Button""},
                        {""name"": ""CameraModifierUp"", ""type"": ""Button""},
                        {""name"": ""Close"", ""type"": ""Button""},
                        {""name"": ""Crouch"", ""type"": ""Button""},
                        {""name"": ""RiseUpTowbarDown"", ""type"": ""Button""},
                        {""name"": ""RiseUpTowbarUp"", ""type"": ""Button""},
                        {""name"": ""RiseDownTowbarDown"", ""type"": ""Button""},
                        {""name"": ""RiseDownTowbarUp"", ""type"": ""Button""},
                        {""name"": ""TowbarLeftDown"", ""type"": ""Button""},
                        {""name"": ""TowbarLeftUp"", ""type"": ""Button""},
                        {""name"": ""TowbarRightDown"", ""type"": ""Button""},
                        {""name"": ""TowbarRightUp"", ""type"": ""Button""},
                        {""name"": ""PickupObjectHints"", ""type"": ""Button""},
                        {""name"": ""RiseCargoDoorDown"", ""type"": ""Button""},
                        {""name"": ""RiseCargoDoorUp"", ""type"": ""Button""},
                        {""name"": ""LowerCargoDoorDown"", ""type"": ""Button""},
                        {""name"": ""LowerCargoDoorUp"", ""type"": ""Button""},
                        {""name"": ""RiseConveyorDown"", ""type"": ""Button""},
                        {""name"": ""RiseConveyorUp"", ""type"": ""Button""},
                        {""name"": ""LowerConveyorDown"", ""type"": ""Button""},
                        {""name"": ""LowerConveyorUp"", ""type"": ""Button""},
                        {""name"": ""TrailerRotateLeftDown"", ""type"": ""Button""},
                        {""name"": ""TrailerRotateLeftUp"", ""type"": ""Button""},
                        {""name"": ""TrailerRotateRightDown"", ""type"": ""Button""},
                        {""name"": ""TrailerRotateRightUp"", ""type"": ""Button""}
                    ],
                    ""bindings"": [
                        {""name"": ""WASD"", ""path"": ""2DVector"", ""action"": ""Move"", ""isComposite"": true},
                        {""name"": ""up"", ""path"": ""<Keyboard>/w"", ""action"": ""Move"", ""isPartOfComposite"": true},
                        {""name"": ""down"", ""path"": ""<Keyboard>/s"", ""action"": ""Move"", ""isPartOfComposite"": true},
                        {""name"": ""left"", ""path"": ""<Keyboard>/a"", ""action"": ""Move"", ""isPartOfComposite"": true},
                        {""name"": ""right"", ""path"": ""<Keyboard>/d"", ""action"": ""Move"", ""isPartOfComposite"": true},
                        {""name"": ""Arrows"", ""path"": ""2DVector"", ""action"": ""Move"", ""isComposite"": true},
                        {""name"": ""down"", ""path"": ""<Keyboard>/downArrow"", ""action"": ""Move"", ""isPartOfComposite"": true},
                        {""name"": ""left"", ""path"": ""<Keyboard>/leftArrow"", ""action"": ""Move"", ""isPartOfComposite"": true},
                        {""name"": ""right"", ""path"": ""<Keyboard>/rightArrow"", ""action"": ""Move"", ""isPartOfComposite"": true},
                        {""name"": ""up"", ""path"": ""<Keyboard>/upArrow"", ""action"": ""Move"", ""isPartOfComposite"": true},
                        {""path"": ""<Gamepad>/leftStick"", ""action"": ""Move""},
                        {""path"": ""<Mouse>/delta"", ""action"": ""Look""},
                        {""path"": ""<Gamepad>/rightStick"", ""action"": ""Look""},
                        {""path"": ""<Keyboard>/space"", ""action"": ""Jump""},
                        {""path"": ""<Gamepad>/buttonSouth"", ""action"": ""Jump""},
                        {""path"": ""<Keyboard>/leftShift"", ""action"": ""Sprint""},
                        {""path"": ""<Gamepad>/leftStickPress"", ""action"": ""Sprint""},
                        {""path"": ""<Keyboard>/escape"", ""action"": ""Escape""},
                        {""path"": ""<Gamepad>/start"", ""action"": ""Escape""},
                        {""path"": ""<Keyboard>/f"", ""action"": ""SecondInteraction""},
                        {""path"": ""<Gamepad>/buttonNorth"", ""action"": ""SecondInteraction""},
                        {""path"": ""<Keyboard>/tab"", ""action"": ""ToggleTablet""},
                        {""path"": ""<Gamepad>/select"", ""action"": ""ToggleTablet""},
                        {""path"": ""<Keyboard>/f8"", ""action"": ""ToggleFlyCam""},
                        {""path"": ""<Keyboard>/m"", ""action"": ""EnterMarsallMode""},
                        {""path"": ""<Gamepad>/dpad/down"", ""action"": ""EnterMarsallMode""},
                        {""path"": ""<Keyboard>/r"", ""action"": ""ResetRotation""},
                        {""path"": ""<Gamepad>/rightStickPress"", ""action"": ""ResetRotation""},
                        {""path"": ""<Mouse>/rightButton"", ""action"": ""StartAccumulateForce""},
                        {""path"": ""<Gamepad>/leftTrigger"", ""action"": ""StartAccumulateForce""},
                        {""path"": ""<Mouse>/rightButton"", ""action"": ""ThrowItem""},
                        {""path"": ""<Gamepad>/leftTrigger"", ""action"": ""ThrowItem""},
                        {""path"": ""<Keyboard>/g"", ""action"": ""DropRope""},
                        {""path"": ""<Gamepad>/buttonEast"", ""action"": ""DropRope""},
                        {""path"": ""<Keyboard>/l"", ""action"": ""Flashlight""},
                        {""path"": ""<Gamepad>/dpad/up"", ""action"": ""Flashlight""},
                        {""path"": ""<Mouse>/leftButton"", ""action"": ""ClickDown""},
                        {""path"": ""<Gamepad>/rightTrigger"", ""action"": ""ClickDown""},
                        {""path"": ""<Mouse>/leftButton"", ""action"": ""Click""},
                        {""path"": ""<Gamepad>/rightTrigger"", ""action"": ""Click""},
                        {""path"": ""<Mouse>/leftButton"", ""action"": ""ClickUp"", ""interactions"": ""Press(behavior=1)""},
                        {""path"": ""<Gamepad>/rightTrigger"", ""action"": ""ClickUp"", ""interactions"": ""Press(behavior=1)""},
                        {""path"": ""<Keyboard>/e"", ""action"": ""InteractionHoldUp"", ""interactions"": ""Press(behavior=1)""},
                        {""path"": ""<Gamepad>/buttonWest"", ""action"": ""InteractionHoldUp"", ""interactions"": ""Press(behavior=1)""},
                        {""path"": ""<Keyboard>/e"", ""action"": ""InteractionHoldDown""},
                        {""path"": ""<Gamepad>/buttonWest"", ""action"": ""InteractionHoldDown""},
                        {""path"": ""<Keyboard>/h"", ""action"": ""HeadphonesUsage""},
                        {""path"": ""<Gamepad>/dpad/left"", ""action"": ""HeadphonesUsage""},
                        {""path"": ""<Keyboard>/f1"", ""action"": ""Hints""},
                        {""path"": ""<Mouse>/leftButton"", ""action"": ""FirstInteractionHoldUp"", ""interactions"": ""Press(behavior=1)""},
                        {""path"": ""<Gamepad>/rightTrigger"", ""action"": ""FirstInteractionHoldUp"", ""interactions"": ""Press(behavior=1)""},
                        {""path"": ""<Mouse>/leftButton"", ""action"": ""FirstInteractionHoldDown""},
                        {""path"": ""<Gamepad>/rightTrigger"", ""action"": ""FirstInteractionHoldDown""},
                        {""path"": ""<Mouse>/scroll"", ""action"": ""Rotate""},
                        {""path"": ""<Gamepad>/rightStick"", ""action"": ""Rotate""},
                        {""path"": ""<Keyboard>/leftAlt"", ""action"": ""CameraModifierDown""},
                        {""path"": ""<Gamepad>/leftShoulder"", ""action"": ""CameraModifierDown""},
                        {""path"": ""<Keyboard>/leftAlt"", ""action"": ""CameraModifierUp"", ""interactions"": ""Press(behavior=1)""},
                        {""path"": ""<Gamepad>/leftShoulder"", ""action"": ""CameraModifierUp"", ""interactions"": ""Press(behavior=1)""},
                        {""path"": ""<Keyboard>/escape"", ""action"": ""Close""},
                        {""path"": ""<Gamepad>/buttonEast"", ""action"": ""Close""},
                        {""path"": ""<Keyboard>/c"", ""action"": ""Crouch""},
                        {""path"": ""<Gamepad>/rightStickPress"", ""action"": ""Crouch""},
                        {""path"": ""<Keyboard>/upArrow"", ""action"": ""RiseUpTowbarDown""},
                        {""path"": ""<Gamepad>/dpad/up"", ""action"": ""RiseUpTowbarDown""},
                        {""path"": ""<Keyboard>/upArrow"", ""action"": ""RiseUpTowbarUp"", ""interactions"": ""Press(behavior=1)""},
                        {""path"": ""<Gamepad>/dpad/up"", ""action"": ""RiseUpTowbarUp"", ""interactions"": ""Press(behavior=1)""},
                        {""path"": ""<Keyboard>/downArrow"", ""action"": ""RiseDownTowbarDown""},
                        {""path"": ""<Gamepad>/dpad/down"", ""action"": ""RiseDownTowbarDown""},
                        {""path"": ""<Keyboard>/downArrow"", ""action"": ""RiseDownTowbarUp"", ""interactions"": ""Press(behavior=1)""},
                        {""path"": ""<Gamepad>/dpad/down"", ""action"": ""RiseDownTowbarUp"", ""interactions"": ""Press(behavior=1)""},
                        {""path"": ""<Keyboard>/leftArrow"", ""action"": ""TowbarLeftDown""},
                        {""path"": ""<Gamepad>/dpad/left"", ""action"": ""TowbarLeftDown""},
                        {""path"": ""<Keyboard>/leftArrow"", ""action"": ""TowbarLeftUp"", ""interactions"": ""Press(behavior=1)""},
                        {""path"": ""<Gamepad>/dpad/left"", ""action"": ""TowbarLeftUp"", ""interactions"": ""Press(behavior=1)""},
                        {""path"": ""<Keyboard>/rightArrow"", ""action"": ""TowbarRightDown""},
                        {""path"": ""<Gamepad>/dpad/right"", ""action"": ""TowbarRightDown""},
                        {""path"": ""<Keyboard>/rightArrow"", ""action"": ""TowbarRightUp"", ""interactions"": ""Press(behavior=1)""},
                        {""path"": ""<Gamepad>/dpad/right"", ""action"": ""TowbarRightUp"", ""interactions"": ""Press(behavior=1)""},
                        {""path"": ""<Keyboard>/f1"", ""action"": ""PickupObjectHints""},
                        {""path"": ""<Keyboard>/upArrow"", ""action"": ""RiseCargoDoorDown""},
                        {""path"": ""<Gamepad>/dpad/up"", ""action"": ""RiseCargoDoorDown""},
                        {""path"": ""<Keyboard>/upArrow"", ""action"": ""RiseCargoDoorUp"", ""interactions"": ""Press(behavior=1)""},
                        {""path"": ""<Gamepad>/dpad/up"", ""action"": ""RiseCargoDoorUp"", ""interactions"": ""Press(behavior=1)""},
                        {""path"": ""<Keyboard>/downArrow"", ""action"": ""LowerCargoDoorDown""},
                        {""path"": ""<Gamepad>/dpad/down"", ""action"": ""LowerCargoDoorDown""},
                        {""path"": ""<Keyboard>/downArrow"", ""action"": ""LowerCargoDoorUp"", ""interactions"": ""Press(behavior=1)""},
                        {""path"": ""<Gamepad>/dpad/down"", ""action"": ""LowerCargoDoorUp"", ""interactions"": ""Press(behavior=1)""},
                        {""path"": ""<Keyboard>/pageUp"", ""action"": ""RiseConveyorDown""},
                        {""path"": ""<Gamepad>/rightShoulder"", ""action"": ""RiseConveyorDown""},
                        {""path"": ""<Keyboard>/pageUp"", ""action"": ""RiseConveyorUp"", ""interactions"": ""Press(behavior=1)""},
                        {""path"": ""<Gamepad>/rightShoulder"", ""action"": ""RiseConveyorUp"", ""interactions"": ""Press(behavior=1)""},
                        {""path"": ""<Keyboard>/pageDown"", ""action"": ""LowerConveyorDown""},
                        {""path"": ""<Gamepad>/leftShoulder"", ""action"": ""LowerConveyorDown""},
                        {""path"": ""<Keyboard>/pageDown"", ""action"": ""LowerConveyorUp"", ""interactions"": ""Press(behavior=1)""},
                        {""path"": ""<Gamepad>/leftShoulder"", ""action"": ""LowerConveyorUp"", ""interactions"": ""Press(behavior=1)""},
                        {""path"": ""<Keyboard>/leftArrow"", ""action"": ""TrailerRotateLeftDown""},
                        {""path"": ""<Gamepad>/dpad/left"", ""action"": ""TrailerRotateLeftDown""},
                        {""path"": ""<Keyboard>/leftArrow"", ""action"": ""TrailerRotateLeftUp"", ""interactions"": ""Press(behavior=1)""},
                        {""path"": ""<Gamepad>/dpad/left"", ""action"": ""TrailerRotateLeftUp"", ""interactions"": ""Press(behavior=1)""},
                        {""path"": ""<Keyboard>/rightArrow"", ""action"": ""TrailerRotateRightDown""},
                        {""path"": ""<Gamepad>/dpad/right"", ""action"": ""TrailerRotateRightDown""},
                        {""path"": ""<Keyboard>/rightArrow"", ""action"": ""TrailerRotateRightUp"", ""interactions"": ""Press(behavior=1)""},
                        {""path"": ""<Gamepad>/dpad/right"", ""action"": ""TrailerRotateRightUp"", ""interactions"": ""Press(behavior=1)""}
                    ]
                },
                {
                    ""name"": ""JetWay"",
                    ""actions"": [
                        {""name"": ""ToggleTablet"", ""type"": ""Button""},
                        {""name"": ""Interaction"", ""type"": ""Button""},
                        {""name"": ""SwitchVehicleCamera"", ""type"": ""Button""},
                        {""name"": ""TryConnectToPlane"", ""type"": ""Button""},
                        {""name"": ""ToggleLights"", ""type"": ""Button""},
                        {""name"": ""VehicleHints"", ""type"": ""Button""},
                        {""name"": ""HeadphonesUsage"", ""type"": ""Button""},
                        {""name"": ""JetwayMove"", ""type"": ""Value""},
                        {""name"": ""Lift"", ""type"": ""Value""},
                        {""name"": ""RotateCabine"", ""type"": ""Value""}
                    ],
                    ""bindings"": [
                        {""path"": ""<Keyboard>/tab"", ""action"": ""ToggleTablet""},
                        {""path"": ""<Gamepad>/select"", ""action"": ""ToggleTablet""},
                        {""path"": ""<Keyboard>/e"", ""action"": ""Interaction""},
                        {""path"": ""<Gamepad>/buttonWest"", ""action"": ""Interaction""},
                        {""path"": ""<Keyboard>/v"", ""action"": ""SwitchVehicleCamera""},
                        {""path"": ""<Gamepad>/rightStickPress"", ""action"": ""SwitchVehicleCamera""},
                        {""path"": ""<Keyboard>/t"", ""action"": ""TryConnectToPlane""},
                        {""path"": ""<Gamepad>/buttonNorth"", ""action"": ""TryConnectToPlane""},
                        {""path"": ""<Keyboard>/l"", ""action"": ""ToggleLights""},
                        {""path"": ""<Gamepad>/dpad/up"", ""action"": ""ToggleLights""},
                        {""path"": ""<Keyboard>/f1"", ""action"": ""VehicleHints""},
                        {""path"": ""<Keyboard>/h"", ""action"": ""HeadphonesUsage""},
                        {""path"": ""<Gamepad>/dpad/left"", ""action"": ""HeadphonesUsage""},
                        {""name"": ""WASD"", ""path"": ""2DVector"", ""action"": ""JetwayMove"", ""isComposite"": true},
                        {""name"": ""up"", ""path"": ""<Keyboard>/w"", ""action"": ""JetwayMove"", ""isPartOfComposite"": true},
                        {""name"": ""down"", ""path"": ""<Keyboard>/s"", ""action"": ""JetwayMove"", ""isPartOfComposite"": true},
                        {""name"": ""left"", ""path"": ""<Keyboard>/a"", ""action"": ""JetwayMove"", ""isPartOfComposite"": true},
                        {""name"": ""right"", ""path"": ""<Keyboard>/d"", ""action"": ""JetwayMove"", ""isPartOfComposite"": true},
                        {""path"": ""<Gamepad>/leftStick"", ""action"": ""JetwayMove""},
                        {""name"": ""Keys"", ""path"": ""1DAxis"", ""action"": ""Lift"", ""isComposite"": true},
                        {""name"": ""negative"", ""path"": ""<Keyboard>/f"", ""action"": ""Lift"", ""isPartOfComposite"": true},
                        {""name"": ""positive"", ""path"": ""<Keyboard>/r"", ""action"": ""Lift"", ""isPartOfComposite"": true},
                        {""name"": ""Triggers"", ""path"": ""1DAxis"", ""action"": ""Lift"", ""isComposite"": true},
                        {""name"": ""negative"", ""path"": ""<Gamepad>/leftTrigger"", ""action"": ""Lift"", ""isPartOfComposite"": true},
                        {""name"": ""positive"", ""path"": ""<Gamepad>/rightTrigger"", ""action"": ""Lift"", ""isPartOfComposite"": true},
                        {""name"": ""Keys"", ""path"": ""1DAxis"", ""action"": ""RotateCabine"", ""isComposite"": true},
                        {""name"": ""negative"", ""path"": ""<Keyboard>/z"", ""action"": ""RotateCabine"", ""isPartOfComposite"": true},
                        {""name"": ""positive"", ""path"": ""<Keyboard>/x"", ""action"": ""RotateCabine"", ""isPartOfComposite"": true},
                        {""name"": ""Shoulders"", ""path"": ""1DAxis"", ""action"": ""RotateCabine"", ""isComposite"": true},
                        {""name"": ""negative"", ""path"": ""<Gamepad>/leftShoulder"", ""action"": ""RotateCabine"", ""isPartOfComposite"": true},
                        {""name"": ""positive"", ""path"": ""<Gamepad>/rightShoulder"", ""action"": ""RotateCabine"", ""isPartOfComposite"": true}
                    ]
                },
                {
                    ""name"": ""Vehicle Controls"",
                    ""actions"": [
                        {""name"": ""Beap"", ""type"": ""Button""},
                        {""name"": ""VehicleHints"", ""type"": ""Button""},
                        {""name"": ""SwitchVehicleCamera"", ""type"": ""Button""},
                        {""name"": ""CameraControl"", ""type"": ""Button""},
                        {""name"": ""ToggleLights"", ""type"": ""Button""},
                        {""name"": ""RiseUpConveyorBelt"", ""type"": ""Button""},
                        {""name"": ""RiseDownConveyorBelt"", ""type"": ""Button""},
                        {""name"": ""RiseUpStairs"", ""type"": ""Button""},
                        {""name"": ""RiseDownStairs"", ""type"": ""Button""},
                        {""name"": ""RiseUpCatering"", ""type"": ""Button""},
                        {""name"": ""RiseDownCatering"", ""type"": ""Button""},
                        {""name"": ""ToggleStopPipes"", ""type"": ""Button""},
                        {""name"": ""TryConnectStairsToPlane"", ""type"": ""Button""},
                        {""name"": ""TryConnectCateringToPlane"", ""type"": ""Button""},
                        {""name"": ""ToggleConveyorBelt"", ""type"": ""Button""},
                        {""name"": ""ToggleConveyorBeltDirection"", ""type"": ""Button""},
                        {""name"": ""ToggleFollowMeLights"", ""type"": ""Button""},
                        {""name"": ""ToggleFollowMeStopLights"", ""type"": ""Button""},
                        {""name"": ""ToggleOperationights"", ""type"": ""Button""},
                        {""name"": ""LeftBlinker"", ""type"": ""Button""},
                        {""name"": ""RightBlinker"", ""type"": ""Button""},
                        {""name"": ""Horn"", ""type"": ""Button""},
                        {""name"": ""ToggleWipers"", ""type"": ""Button""},
                        {""name"": ""LeftBusDoors"", ""type"": ""Button""},
                        {""name"": ""RightBusDoors"", ""type"": ""Button""},
                        {""name"": ""ToggleBusDoor_1"", ""type"": ""Button""},
                        {""name"": ""ToggleBusDoor_2"", ""type"": ""Button""},
                        {""name"": ""ToggleBusDoor_3"", ""type"": ""Button""},
                        {""name"": ""ToggleBusDoor_4"", ""type"": ""Button""},
                        {""name"": ""ToggleBusDoor_5"", ""type"": ""Button""},
                        {""name"": ""ToggleBusDoor_6"", ""type"": ""Button""},
                        {""name"": ""ToggleTablet"", ""type"": ""Button""},
                        {""name"": ""HeadphonesUsage"", ""type"": ""Button""},
                        {""name"": ""VehicleRing"", ""type"": ""Button""},
                        {""name"": ""EngineStartStop"", ""type"": ""Button""},
                        {""name"": ""ReverseModeOn"", ""type"": ""Button""},
                        {""name"": ""ReverseModeOff"", ""type"": ""Button""}
                    ],
                    ""bindings"": [
                        {""path"": ""<Keyboard>/n"", ""action"": ""Beap""},
                        {""path"": ""<Gamepad>/leftStickPress"", ""action"": ""Beap""},
                        {""path"": ""<Keyboard>/f5"", ""action"": ""VehicleHints""},
                        {""path"": ""<Keyboard>/v"", ""action"": ""SwitchVehicleCamera""},
                        {""path"": ""<Gamepad>/rightStickPress"", ""action"": ""SwitchVehicleCamera""},
                        {""path"": ""<Keyboard>/f1"", ""action"": ""CameraControl""},
                        {""path"": ""<Keyboard>/f2"", ""action"": ""CameraControl""},
                        {""path"": ""<Keyboard>/f3"", ""action"": ""CameraControl""},
                        {""path"": ""<Keyboard>/f4"", ""action"": ""CameraControl""},
                        {""path"": ""<Keyboard>/l"", ""action"": ""ToggleLights""},
                        {""path"": ""<Gamepad>/dpad/up"", ""action"": ""ToggleLights""},
                        {""path"": ""<Keyboard>/pageUp"", ""action"": ""RiseUpConveyorBelt""},
                        {""path"": ""<Gamepad>/rightShoulder"", ""action"": ""RiseUpConveyorBelt""},
                        {""path"": ""<Keyboard>/pageDown"", ""action"": ""RiseDownConveyorBelt""},
                        {""path"": ""<Gamepad>/leftShoulder"", ""action"": ""RiseDownConveyorBelt""},
                        {""path"": ""<Keyboard>/pageUp"", ""action"": ""RiseUpStairs""},
                        {""path"": ""<Gamepad>/rightShoulder"", ""action"": ""RiseUpStairs""},
                        {""path"": ""<Keyboard>/pageDown"", ""action"": ""RiseDownStairs""},
                        {""path"": ""<Gamepad>/leftShoulder"", ""action"": ""RiseDownStairs""},
                        {""path"": ""<Keyboard>/pageUp"", ""action"": ""RiseUpCatering""},
                        {""path"": ""<Gamepad>/rightShoulder"", ""action"": ""RiseUpCatering""},
                        {""path"": ""<Keyboard>/pageDown"", ""action"": ""RiseDownCatering""},
                        {""path"": ""<Gamepad>/leftShoulder"", ""action"": ""RiseDownCatering""},
                        {""path"": ""<Keyboard>/p"", ""action"": ""ToggleStopPipes""},
                        {""path"": ""<Gamepad>/dpad/down"", ""action"": ""ToggleStopPipes""},
                        {""path"": ""<Keyboard>/t"", ""action"": ""TryConnectStairsToPlane""},
                        {""path"": ""<Gamepad>/buttonNorth"", ""action"": ""TryConnectStairsToPlane""},
                        {""path"": ""<Keyboard>/t"", ""action"": ""TryConnectCateringToPlane""},
                        {""path"": ""<Gamepad>/buttonNorth"", ""action"": ""TryConnectCateringToPlane""},
                        {""path"": ""<Keyboard>/k"", ""action"": ""ToggleConveyorBelt""},
                        {""path"": ""<Gamepad>/dpad/up"", ""action"": ""ToggleConveyorBelt""},
                        {""path"": ""<Keyboard>/j"", ""action"": ""ToggleConveyorBeltDirection""},
                        {""path"": ""<Gamepad>/dpad/down"", ""action"": ""ToggleConveyorBeltDirection""},
                        {""path"": ""<Keyboard>/k"", ""action"": ""ToggleFollowMeLights""},
                        {""path"": ""<Gamepad>/dpad/up"", ""action"": ""ToggleFollowMeLights""},
                        {""path"": ""<Keyboard>/j"", ""action"": ""ToggleFollowMeStopLights""},
                        {""path"": ""<Gamepad>/dpad/down"", ""action"": ""ToggleFollowMeStopLights""},
                        {""path"": ""<Keyboard>/o"", ""action"": ""ToggleOperationights""},
                        {""path"": ""<Gamepad>/dpad/right"", ""action"": ""ToggleOperationights""},
                        {""path"": ""<Keyboard>/comma"", ""action"": ""LeftBlinker""},
                        {""path"": ""<Keyboard>/period"", ""action"": ""RightBlinker""},
                        {""path"": ""<Keyboard>/n"", ""action"": ""Horn""},
                        {""path"": ""<Keyboard>/y"", ""action"": ""ToggleWipers""},
                        {""path"": ""<Keyboard>/z"", ""action"": ""LeftBusDoors""},
                        {""path"": ""<Gamepad>/dpad/left"", ""action"": ""LeftBusDoors""},
                        {""path"": ""<Keyboard>/x"", ""action"": ""RightBusDoors""},
                        {""path"": ""<Gamepad>/dpad/right"", ""action"": ""RightBusDoors""},
                        {""path"": ""<Keyboard>/numpad1"", ""action"": ""ToggleBusDoor_1""},
                        {""path"": ""<Keyboard>/numpad2"", ""action"": ""ToggleBusDoor_2""},
                        {""path"": ""<Keyboard>/numpad3"", ""action"": ""ToggleBusDoor_3""},
                        {""path"": ""<Keyboard>/numpad4"", ""action"": ""ToggleBusDoor_4""},
                        {""path"": ""<Keyboard>/numpad5"", ""action"": ""ToggleBusDoor_5""},
                        {""path"": ""<Keyboard>/numpad6"", ""action"": ""ToggleBusDoor_6""},
                        {""path"": ""<Keyboard>/tab"", ""action"": ""ToggleTablet""},
                        {""path"": ""<Gamepad>/select"", ""action"": ""ToggleTablet""},
                        {""path"": ""<Keyboard>/h"", ""action"": ""HeadphonesUsage""},
                        {""path"": ""<Gamepad>/dpad/left"", ""action"": ""HeadphonesUsage""},
                        {""path"": ""<Keyboard>/q"", ""action"": ""VehicleRing""},
                        {""path"": ""<Gamepad>/buttonEast"", ""action"": ""VehicleRing""},
                        {""path"": ""<Keyboard>/i"", ""action"": ""EngineStartStop""},
                        {""path"": ""<Gamepad>/start"", ""action"": ""EngineStartStop""},
                        {""path"": ""<Keyboard>/s"", ""action"": ""ReverseModeOn""},
                        {""path"": ""<Gamepad>/leftTrigger"", ""action"": ""ReverseModeOn""},
                        {""path"": ""<Keyboard>/w"", ""action"": ""ReverseModeOff""},
                        {""path"": ""<Gamepad>/rightTrigger"", ""action"": ""ReverseModeOff""}
                    ]
                },
                {
                    ""name"": ""Tablet"",
                    ""actions"": [
                        {""name"": ""ToggleTablet"", ""type"": ""Button""},
                        {""name"": ""ScrollWheel"", ""type"": ""Value""},
                        {""name"": ""NextTab"", ""type"": ""Button""},
                        {""name"": ""PrevTab"", ""type"": ""Button""},
                        {""name"": ""MonthNext"", ""type"": ""Button""},
                        {""name"": ""MonthPrev"", ""type"": ""Button""},
                        {""name"": ""YearNext"", ""type"": ""Button""},
                        {""name"": ""YearPrev"", ""type"": ""Button""},
                        {""name"": ""CalendarClose"", ""type"": ""Button""},
                        {""name"": ""PinVehicle"", ""type"": ""Button""}
                    ],
                    ""bindings"": [
                        {""path"": ""<Keyboard>/tab"", ""action"": ""ToggleTablet""},
                        {""path"": ""<Gamepad>/select"", ""action"": ""ToggleTablet""},
                        {""path"": ""<Mouse>/scroll"", ""action"": ""ScrollWheel""},
                        {""path"": ""<Gamepad>/rightStick"", ""action"": ""ScrollWheel""},
                        {""path"": ""<Keyboard>/e"", ""action"": ""NextTab""},
                        {""path"": ""<Gamepad>/rightShoulder"", ""action"": ""NextTab""},
                        {""path"": ""<Keyboard>/q"", ""action"": ""PrevTab""},
                        {""path"": ""<Gamepad>/leftShoulder"", ""action"": ""PrevTab""},
                        {""path"": ""<Gamepad>/rightTrigger"", ""action"": ""MonthNext""},
                        {""path"": ""<Gamepad>/leftTrigger"", ""action"": ""MonthPrev""},
                        {""path"": ""<Gamepad>/dpad/right"", ""action"": ""YearNext""},
                        {""path"": ""<Gamepad>/dpad/left"", ""action"": ""YearPrev""},
                        {""path"": ""<Keyboard>/escape"", ""action"": ""CalendarClose""},
                        {""path"": ""<Gamepad>/buttonEast"", ""action"": ""CalendarClose""},
                        {""path"": ""<Gamepad>/buttonNorth"", ""action"": ""PinVehicle""}
                    ]
                },
                {
                    ""name"": ""FlyCam"",
                    ""actions"": [
                        {""name"": ""ToggleFlyCam"", ""type"": ""Button""},
                        {""name"": ""Move"", ""type"": ""Value""},
                        {""name"": ""UpDown"", ""type"": ""Value""},
                        {""name"": ""Look"", ""type"": ""Value""},
                        {""name"": ""SpeedChange"", ""type"": ""Value""}
                    ],
                    ""bindings"": [
                        {""path"": ""<Keyboard>/f8"", ""action"": ""ToggleFlyCam""},
                        {""name"": ""WASD"", ""path"": ""2DVector"", ""action"": ""Move"", ""isComposite"": true},
                        {""name"": ""up"", ""path"": ""<Keyboard>/w"", ""action"": ""Move"", ""isPartOfComposite"": true},
                        {""name"": ""down"", ""path"": ""<Keyboard>/s"", ""action"": ""Move"", ""isPartOfComposite"": true},
                        {""name"": ""left"", ""path"": ""<Keyboard>/a"", ""action"": ""Move"", ""isPartOfComposite"": true},
                        {""name"": ""right"", ""path"": ""<Keyboard>/d"", ""action"": ""Move"", ""isPartOfComposite"": true},
                        {""path"": ""<Gamepad>/leftStick"", ""action"": ""Move""},
                        {""name"": ""Keys"", ""path"": ""1DAxis"", ""action"": ""UpDown"", ""isComposite"": true},
                        {""name"": ""negative"", ""path"": ""<Keyboard>/q"", ""action"": ""UpDown"", ""isPartOfComposite"": true},
                        {""name"": ""positive"", ""path"": ""<Keyboard>/e"", ""action"": ""UpDown"", ""isPartOfComposite"": true},
                        {""path"": ""<Mouse>/delta"", ""action"": ""Look""},
                        {""path"": ""<Gamepad>/rightStick"", ""action"": ""Look""},
                        {""path"": ""<Mouse>/scroll/y"", ""action"": ""SpeedChange""}
                    ]
                },
                {
                    ""name"": ""Marshall"",
                    ""actions"": [
                        {""name"": ""Forward"", ""type"": ""Button""},
                        {""name"": ""SlowDown"", ""type"": ""Button""},
                        {""name"": ""Left"", ""type"": ""Button""},
                        {""name"": ""Right"", ""type"": ""Button""}
                    ],
                    ""bindings"": [
                        {""path"": ""<Keyboard>/w"", ""action"": ""Forward""},
                        {""path"": ""<Gamepad>/dpad/up"", ""action"": ""Forward""},
                        {""path"": ""<Keyboard>/s"", ""action"": ""SlowDown""},
                        {""path"": ""<Gamepad>/dpad/down"", ""action"": ""SlowDown""},
                        {""path"": ""<Keyboard>/a"", ""action"": ""Left""},
                        {""path"": ""<Gamepad>/dpad/left"", ""action"": ""Left""},
                        {""path"": ""<Keyboard>/d"", ""action"": ""Right""},
                        {""path"": ""<Gamepad>/dpad/right"", ""action"": ""Right""}
                    ]
                },
                {
                    ""name"": ""Panel"",
                    ""actions"": [
                        {""name"": ""Interaction"", ""type"": ""Button""},
                        {""name"": ""Click"", ""type"": ""Button""},
                        {""name"": ""Close"", ""type"": ""Button""},
                        {""name"": ""TutorialDialogue"", ""type"": ""Button""}
                    ],
                    ""bindings"": [
                        {""path"": ""<Keyboard>/e"", ""action"": ""Interaction""},
                        {""path"": ""<Gamepad>/buttonWest"", ""action"": ""Interaction""},
                        {""path"": ""<Mouse>/leftButton"", ""action"": ""Click""},
                        {""path"": ""<Keyboard>/escape"", ""action"": ""Close""},
                        {""path"": ""<Gamepad>/buttonEast"", ""action"": ""Close""},
                        {""path"": ""<Keyboard>/f6"", ""action"": ""TutorialDialogue""},
                        {""path"": ""<Gamepad>/buttonNorth"", ""action"": ""TutorialDialogue""}
                    ]
                },
                {
                    ""name"": ""Global"",
                    ""actions"": [
                        {""name"": ""Interaction"", ""type"": ""Button""},
                        {""name"": ""Look"", ""type"": ""Value""},
                        {""name"": ""RightClick"", ""type"": ""Button""},
                        {""name"": ""LeftClick"", ""type"": ""Button""},
                        {""name"": ""Ring"", ""type"": ""Button""},
                        {""name"": ""DisableCrosshair"", ""type"": ""Button""},
                        {""name"": ""VirtualCursorClick"", ""type"": ""Button""},
                        {""name"": ""VirtualCursorMove"", ""type"": ""Value""}
                    ],
                    ""bindings"": [
                        {""path"": ""<Keyboard>/e"", ""action"": ""Interaction""},
                        {""path"": ""<Gamepad>/buttonWest"", ""action"": ""Interaction""},
                        {""path"": ""<Mouse>/delta"", ""action"": ""Look""},
                        {""path"": ""<Gamepad>/rightStick"", ""action"": ""Look""},
                        {""path"": ""<Mouse>/rightButton"", ""action"": ""RightClick""},
                        {""path"": ""<Mouse>/leftButton"", ""action"": ""LeftClick""},
                        {""path"": ""<Keyboard>/b"", ""action"": ""Ring""},
                        {""path"": ""<Gamepad>/buttonEast"", ""action"": ""Ring""},
                        {""path"": ""<Keyboard>/u"", ""action"": ""DisableCrosshair""},
                        {""path"": ""<Gamepad>/buttonSouth"", ""action"": ""VirtualCursorClick""},
                        {""path"": ""<Gamepad>/leftStick"", ""action"": ""VirtualCursorMove""}
                    ]
                },
                {
                    ""name"": ""UI"",
                    ""actions"": [
                        {""name"": ""Back"", ""type"": ""Button""},
                        {""name"": ""LeftCategory"", ""type"": ""Button""},
                        {""name"": ""RightCategory"", ""type"": ""Button""},
                        {""name"": ""SettingsDefault"", ""type"": ""Button""},
                        {""name"": ""SettingsApply"", ""type"": ""Button""},
                        {""name"": ""SettingsControlsPrevSection"", ""type"": ""Button""},
                        {""name"": ""SettingsControlsNextSection"", ""type"": ""Button""},
                        {""name"": ""LeftSecondaryCategory"", ""type"": ""Button""},
                        {""name"": ""RightSecondaryCategory"", ""type"": ""Button""},
                        {""name"": ""ScrollWheel"", ""type"": ""Value""},
                        {""name"": ""Select"", ""type"": ""Button""},
                        {""name"": ""Navigate"", ""type"": ""Value""},
                        {""name"": ""UIMove"", ""type"": ""Value""},
                        {""name"": ""Edit"", ""type"": ""Button""},
                        {""name"": ""Refresh"", ""type"": ""Button""},
                        {""name"": ""Create"", ""type"": ""Button""},
                        {""name"": ""SkinManagerUpload"", ""type"": ""Button""},
                        {""name"": ""SkinManagerLiveryGuideLink"", ""type"": ""Button""},
                        {""name"": ""SkinManagerWorkShopLink"", ""type"": ""Button""},
                        {""name"": ""MapViewMove"", ""type"": ""Value""},
                        {""name"": ""MapViewZoom"", ""type"": ""Value""},
                        {""name"": ""MapViewLook"", ""type"": ""Value""},
                        {""name"": ""ScenarioCreatorSave"", ""type"": ""Button""},
                        {""name"": ""ScenarioCreatorUpload"", ""type"": ""Button""}
                    ],
                    ""bindings"": [
                        {""path"": ""<Keyboard>/escape"", ""action"": ""Back""},
                        {""path"": ""<Gamepad>/buttonEast"", ""action"": ""Back""},
                        {""path"": ""<Keyboard>/q"", ""action"": ""LeftCategory""},
                        {""path"": ""<Gamepad>/leftShoulder"", ""action"": ""LeftCategory""},
                        {""path"": ""<Keyboard>/e"", ""action"": ""RightCategory""},
                        {""path"": ""<Gamepad>/rightShoulder"", ""action"": ""RightCategory""},
                        {""path"": ""<Gamepad>/buttonWest"", ""action"": ""SettingsDefault""},
                        {""path"": ""<Gamepad>/buttonNorth"", ""action"": ""SettingsApply""},
                        {""path"": ""<Gamepad>/leftTrigger"", ""action"": ""SettingsControlsPrevSection""},
                        {""path"": ""<Gamepad>/rightTrigger"", ""action"": ""SettingsControlsNextSection""},
                        {""path"": ""<Gamepad>/leftTrigger"", ""action"": ""LeftSecondaryCategory""},
                        {""path"": ""<Gamepad>/rightTrigger"", ""action"": ""RightSecondaryCategory""},
                        {""path"": ""<Mouse>/scroll"", ""action"": ""ScrollWheel""},
                        {""path"": ""<Gamepad>/rightStick"", ""action"": ""ScrollWheel""},
                        {""path"": ""<Keyboard>/enter"", ""action"": ""Select""},
                        {""path"": ""<Gamepad>/buttonSouth"", ""action"": ""Select""},
                        {""path"": ""<Gamepad>/leftStick"", ""action"": ""Navigate""},
                        {""path"": ""<Gamepad>/dpad"", ""action"": ""Navigate""},
                        {""path"": ""<Gamepad>/leftStick"", ""action"": ""UIMove""},
                        {""path"": ""<Gamepad>/buttonWest"", ""action"": ""Edit""},
                        {""path"": ""<Keyboard>/f5"", ""action"": ""Refresh""},
                        {""path"": ""<Gamepad>/buttonNorth"", ""action"": ""Refresh""},
                        {""path"": ""<Gamepad>/buttonNorth"", ""action"": ""Create""},
                        {""path"": ""<Gamepad>/buttonNorth"", ""action"": ""SkinManagerUpload""},
                        {""path"": ""<Gamepad>/buttonWest"", ""action"": ""SkinManagerLiveryGuideLink""},
                        {""path"": ""<Gamepad>/select"", ""action"": ""SkinManagerWorkShopLink""},
                        {""name"": ""WASD"", ""path"": ""2DVector"", ""action"": ""MapViewMove"", ""isComposite"": true},
                        {""name"": ""up"", ""path"": ""<Keyboard>/w"", ""action"": ""MapViewMove"", ""isPartOfComposite"": true},
                        {""name"": ""down"", ""path"": ""<Keyboard>/s"", ""action"": ""MapViewMove"", ""isPartOfComposite"": true},
                        {""name"": ""left"", ""path"": ""<Keyboard>/a"", ""action"": ""MapViewMove"", ""isPartOfComposite"": true},
                        {""name"": ""right"", ""path"": ""<Keyboard>/d"", ""action"": ""MapViewMove"", ""isPartOfComposite"": true},
                        {""path"": ""<Gamepad>/leftStick"", ""action"": ""MapViewMove""},
                        {""path"": ""<Mouse>/scroll"", ""action"": ""MapViewZoom""},
                        {""path"": ""<Gamepad>/dpad"", ""action"": ""MapViewZoom""},
                        {""path"": ""<Gamepad>/rightStick"", ""action"": ""MapViewLook""},
                        {""path"": ""<Gamepad>/buttonWest"", ""action"": ""ScenarioCreatorSave""},
                        {""path"": ""<Gamepad>/buttonNorth"", ""action"": ""ScenarioCreatorUpload""}
                    ]
                }
            ]
        }");
        // Player
        m_Player = asset.FindActionMap("Player", throwIfNotFound: true);
        // Move reads a Vector2 from a WASD composite, a second composite on the arrow keys, or the
        // left stick. The 2DVector default normalizes diagonals, so W+D gives about (0.71, 0.71),
        // not (1, 1). As a Value action it also picks up a key already held when the map is
        // enabled. throwIfNotFound: true on each lookup turns a missing name into an exception
        // here instead of a null field.
        m_Player_Move = m_Player.FindAction("Move", throwIfNotFound: true);
        // Look takes the mouse delta or the right stick. The mouse reports movement since the last
        // update and the stick a deflection in −1..1, so the two arrive on different scales.
        m_Player_Look = m_Player.FindAction("Look", throwIfNotFound: true);
        // Jump is Space or the south face button.
        m_Player_Jump = m_Player.FindAction("Jump", throwIfNotFound: true);
        // Sprint is left Shift or a left-stick press. The Vehicle Controls map also gives the
        // stick press to Beap.
        m_Player_Sprint = m_Player.FindAction("Sprint", throwIfNotFound: true);
        // Escape is Esc or Start. Esc is also Close in this map, so one Esc press triggers both
        // actions while the map is enabled.
        m_Player_Escape = m_Player.FindAction("Escape", throwIfNotFound: true);
        // SecondInteraction is F or the north face button.
        m_Player_SecondInteraction = m_Player.FindAction("SecondInteraction", throwIfNotFound: true);
        // ToggleTablet is Tab or Select. JetWay, Vehicle Controls and Tablet each have an action
        // of the same name on the same keys, so the tablet key answers in whichever of those maps
        // is enabled.
        m_Player_ToggleTablet = m_Player.FindAction("ToggleTablet", throwIfNotFound: true);
        // ToggleFlyCam is F8 only, with no gamepad binding. The FlyCam map repeats it on F8.
        m_Player_ToggleFlyCam = m_Player.FindAction("ToggleFlyCam", throwIfNotFound: true);
        // EnterMarsallMode is M or d-pad down. In this map d-pad down also drives
        // RiseDownTowbarDown and LowerCargoDoorDown.
        m_Player_EnterMarsallMode = m_Player.FindAction("EnterMarsallMode", throwIfNotFound: true);
        // ResetRotation is R or a right-stick press, the stick press it shares with Crouch.
        m_Player_ResetRotation = m_Player.FindAction("ResetRotation", throwIfNotFound: true);
        // StartAccumulateForce and ThrowItem both sit on the right mouse button and the left
        // trigger, so one press triggers both. The trigger counts as pressed once it passes the
        // Button press point, not by its analog depth.
        m_Player_StartAccumulateForce = m_Player.FindAction("StartAccumulateForce", throwIfNotFound: true);
        m_Player_ThrowItem = m_Player.FindAction("ThrowItem", throwIfNotFound: true);
        // DropRope is G or the east face button. In this map the east button is also Close.
        m_Player_DropRope = m_Player.FindAction("DropRope", throwIfNotFound: true);
        // Flashlight is L or d-pad up. D-pad up also drives RiseUpTowbarDown and RiseCargoDoorDown
        // here.
        m_Player_Flashlight = m_Player.FindAction("Flashlight", throwIfNotFound: true);
        // ClickDown, Click and FirstInteractionHoldDown trigger on the press of the left mouse
        // button or right trigger. ClickUp and FirstInteractionHoldUp use the same controls with
        // release-only bindings. One click therefore reaches all five actions, three on the way
        // down and two on the way up.
        m_Player_ClickDown = m_Player.FindAction("ClickDown", throwIfNotFound: true);
        m_Player_Click = m_Player.FindAction("Click", throwIfNotFound: true);
        // Press(behavior=1) makes ClickUp trigger when the button is let go, not when it goes
        // down.
        m_Player_ClickUp = m_Player.FindAction("ClickUp", throwIfNotFound: true);
        // InteractionHoldUp and InteractionHoldDown split E, or the west face button, into its
        // release and its press. Together they mark the start and end of holding it.
        m_Player_InteractionHoldUp = m_Player.FindAction("InteractionHoldUp", throwIfNotFound: true);
        m_Player_InteractionHoldDown = m_Player.FindAction("InteractionHoldDown", throwIfNotFound: true);
        // HeadphonesUsage is H or d-pad left. D-pad left also drives TowbarLeftDown and
        // TrailerRotateLeftDown in this map.
        m_Player_HeadphonesUsage = m_Player.FindAction("HeadphonesUsage", throwIfNotFound: true);
        // Hints and PickupObjectHints are both F1 only, with no gamepad binding, so one F1 press
        // triggers both.
        m_Player_Hints = m_Player.FindAction("Hints", throwIfNotFound: true);
        m_Player_FirstInteractionHoldUp = m_Player.FindAction("FirstInteractionHoldUp", throwIfNotFound: true);
        m_Player_FirstInteractionHoldDown = m_Player.FindAction("FirstInteractionHoldDown", throwIfNotFound: true);
        // Rotate is a Vector2 from the mouse scroll wheel or the right stick. The right stick also
        // feeds Look, so moving it reaches both actions.
        m_Player_Rotate = m_Player.FindAction("Rotate", throwIfNotFound: true);
        // CameraModifierDown triggers on the press of left Alt or the left shoulder, and
        // CameraModifierUp on its release. LowerConveyorDown also uses the left shoulder.
        m_Player_CameraModifierDown = m_Player.FindAction("CameraModifierDown", throwIfNotFound: true);
        m_Player_CameraModifierUp = m_Player.FindAction("CameraModifierUp", throwIfNotFound: true);
        // Close is Esc or the east face button.
        m_Player_Close = m_Player.FindAction("Close", throwIfNotFound: true);
        // Crouch is C or a right-stick press.
        m_Player_Crouch = m_Player.FindAction("Crouch", throwIfNotFound: true);
        // The towbar, cargo door and trailer actions come as Down/Up pairs on the arrow keys and
        // the d-pad: Down triggers on press, Up on release. Up arrow is RiseUpTowbar and
        // RiseCargoDoor, down arrow RiseDownTowbar and LowerCargoDoor, left arrow TowbarLeft and
        // TrailerRotateLeft, right arrow TowbarRight and TrailerRotateRight. The arrows also drive
        // Move through its second composite, so every one of these sees the same presses Move
        // does.
        m_Player_RiseUpTowbarDown = m_Player.FindAction("RiseUpTowbarDown", throwIfNotFound: true);
        m_Player_RiseUpTowbarUp = m_Player.FindAction("RiseUpTowbarUp", throwIfNotFound: true);
        m_Player_RiseDownTowbarDown = m_Player.FindAction("RiseDownTowbarDown", throwIfNotFound: true);
        m_Player_RiseDownTowbarUp = m_Player.FindAction("RiseDownTowbarUp", throwIfNotFound: true);
        // TowbarLeftDown/Up use the left arrow or d-pad left.
        m_Player_TowbarLeftDown = m_Player.FindAction("TowbarLeftDown", throwIfNotFound: true);
        m_Player_TowbarLeftUp = m_Player.FindAction("TowbarLeftUp", throwIfNotFound: true);
        // TowbarRightDown/Up use the right arrow or d-pad right. D-pad right has no other action
        // in this map besides TrailerRotateRight.
        m_Player_TowbarRightDown = m_Player.FindAction("TowbarRightDown", throwIfNotFound: true);
        m_Player_TowbarRightUp = m_Player.FindAction("TowbarRightUp", throwIfNotFound: true);
        // PickupObjectHints shares F1 with Hints.
        m_Player_PickupObjectHints = m_Player.FindAction("PickupObjectHints", throwIfNotFound: true);
        // The cargo door pairs reuse the exact keys of RiseUpTowbar and RiseDownTowbar.
        m_Player_RiseCargoDoorDown = m_Player.FindAction("RiseCargoDoorDown", throwIfNotFound: true);
        m_Player_RiseCargoDoorUp = m_Player.FindAction("RiseCargoDoorUp", throwIfNotFound: true);
        m_Player_LowerCargoDoorDown = m_Player.FindAction("LowerCargoDoorDown", throwIfNotFound: true);
        m_Player_LowerCargoDoorUp = m_Player.FindAction("LowerCargoDoorUp", throwIfNotFound: true);
        // The conveyor pairs: Page Up or the right shoulder raises, Page Down or the left shoulder
        // lowers, each with a release-only Up partner.
        m_Player_RiseConveyorDown = m_Player.FindAction("RiseConveyorDown", throwIfNotFound: true);
        m_Player_RiseConveyorUp = m_Player.FindAction("RiseConveyorUp", throwIfNotFound: true);
        m_Player_LowerConveyorDown = m_Player.FindAction("LowerConveyorDown", throwIfNotFound: true);
        m_Player_LowerConveyorUp = m_Player.FindAction("LowerConveyorUp", throwIfNotFound: true);
        // The trailer rotation pairs mirror TowbarLeft and TowbarRight key for key.
        m_Player_TrailerRotateLeftDown = m_Player.FindAction("TrailerRotateLeftDown", throwIfNotFound: true);
        m_Player_TrailerRotateLeftUp = m_Player.FindAction("TrailerRotateLeftUp", throwIfNotFound: true);
        m_Player_TrailerRotateRightDown = m_Player.FindAction("TrailerRotateRightDown", throwIfNotFound: true);
        m_Player_TrailerRotateRightUp = m_Player.FindAction("TrailerRotateRightUp", throwIfNotFound: true);
        // JetWay
        m_JetWay = asset.FindActionMap("JetWay", throwIfNotFound: true);
        // JetWay's ToggleTablet mirrors Player's: Tab or Select.
        m_JetWay_ToggleTablet = m_JetWay.FindAction("ToggleTablet", throwIfNotFound: true);
        // Interaction is E or the west face button. It is a single press action, unlike the split
        // hold pair Player puts on the same keys.
        m_JetWay_Interaction = m_JetWay.FindAction("Interaction", throwIfNotFound: true);
        // SwitchVehicleCamera is V or a right-stick press, as in Vehicle Controls.
        m_JetWay_SwitchVehicleCamera = m_JetWay.FindAction("SwitchVehicleCamera", throwIfNotFound: true);
        // TryConnectToPlane is T or the north face button.
        m_JetWay_TryConnectToPlane = m_JetWay.FindAction("TryConnectToPlane", throwIfNotFound: true);
        // ToggleLights is L or d-pad up.
        m_JetWay_ToggleLights = m_JetWay.FindAction("ToggleLights", throwIfNotFound: true);
        // VehicleHints is F1 here but F5 in Vehicle Controls, and has no gamepad binding in either
        // map.
        m_JetWay_VehicleHints = m_JetWay.FindAction("VehicleHints", throwIfNotFound: true);
        // HeadphonesUsage is H or d-pad left, as in Player.
        m_JetWay_HeadphonesUsage = m_JetWay.FindAction("HeadphonesUsage", throwIfNotFound: true);
        // JetwayMove is a WASD composite or the left stick, read as a Vector2. There is no
        // arrow-key composite here, unlike Player's Move.
        m_JetWay_JetwayMove = m_JetWay.FindAction("JetwayMove", throwIfNotFound: true);
        // Lift is a 1DAxis with F as the negative side and R as the positive; the triggers form a
        // second axis, left negative and right positive. The composite's default range gives
        // −1..1, and holding both keys cancels to 0.
        m_JetWay_Lift = m_JetWay.FindAction("Lift", throwIfNotFound: true);
        // RotateCabine is built like Lift: Z negative and X positive, or the left and right
        // shoulders.
        m_JetWay_RotateCabine = m_JetWay.FindAction("RotateCabine", throwIfNotFound: true);
        // Vehicle Controls
        m_VehicleControls = asset.FindActionMap("Vehicle Controls", throwIfNotFound: true);
        // The map's name has a space ("Vehicle Controls"), which the lookup must match although
        // the field names drop it. Beap is N or a left-stick press. N is also Horn, so one press
        // triggers both.
        m_VehicleControls_Beap = m_VehicleControls.FindAction("Beap", throwIfNotFound: true);
        // VehicleHints is F5 only.
        m_VehicleControls_VehicleHints = m_VehicleControls.FindAction("VehicleHints", throwIfNotFound: true);
        // SwitchVehicleCamera is V or a right-stick press.
        m_VehicleControls_SwitchVehicleCamera = m_VehicleControls.FindAction("SwitchVehicleCamera", throwIfNotFound: true);
        // CameraControl is one action on four keys, F1 to F4. Its value does not say which key was
        // pressed; only the triggering control in the callback context does.
        m_VehicleControls_CameraControl = m_VehicleControls.FindAction("CameraControl", throwIfNotFound: true);
        // ToggleLights is L or d-pad up. D-pad up is also ToggleConveyorBelt and
        // ToggleFollowMeLights in this map, so one press triggers all three.
        m_VehicleControls_ToggleLights = m_VehicleControls.FindAction("ToggleLights", throwIfNotFound: true);
        // Page Up or the right shoulder drives RiseUpConveyorBelt, RiseUpStairs and RiseUpCatering
        // at once. Page Down or the left shoulder drives the three RiseDown actions. These are
        // plain Button actions with no release partner, unlike the conveyor pairs in Player.
        m_VehicleControls_RiseUpConveyorBelt = m_VehicleControls.FindAction("RiseUpConveyorBelt", throwIfNotFound: true);
        m_VehicleControls_RiseDownConveyorBelt = m_VehicleControls.FindAction("RiseDownConveyorBelt", throwIfNotFound: true);
        m_VehicleControls_RiseUpStairs = m_VehicleControls.FindAction("RiseUpStairs", throwIfNotFound: true);
        m_VehicleControls_RiseDownStairs = m_VehicleControls.FindAction("RiseDownStairs", throwIfNotFound: true);
        m_VehicleControls_RiseUpCatering = m_VehicleControls.FindAction("RiseUpCatering", throwIfNotFound: true);
        m_VehicleControls_RiseDownCatering = m_VehicleControls.FindAction("RiseDownCatering", throwIfNotFound: true);
        // ToggleStopPipes is P or d-pad down. The d-pad key is shared with
        // ToggleConveyorBeltDirection and ToggleFollowMeStopLights.
        m_VehicleControls_ToggleStopPipes = m_VehicleControls.FindAction("ToggleStopPipes", throwIfNotFound: true);
        // TryConnectStairsToPlane and TryConnectCateringToPlane both use T or the north face
        // button.
        m_VehicleControls_TryConnectStairsToPlane = m_VehicleControls.FindAction("TryConnectStairsToPlane", throwIfNotFound: true);
        m_VehicleControls_TryConnectCateringToPlane = m_VehicleControls.FindAction("TryConnectCateringToPlane", throwIfNotFound: true);
        // K (or d-pad up) toggles the conveyor belt and the follow-me lights alike. J (or d-pad
        // down) toggles the belt direction and the follow-me stop lights.
        m_VehicleControls_ToggleConveyorBelt = m_VehicleControls.FindAction("ToggleConveyorBelt", throwIfNotFound: true);
        m_VehicleControls_ToggleConveyorBeltDirection = m_VehicleControls.FindAction("ToggleConveyorBeltDirection", throwIfNotFound: true);
        m_VehicleControls_ToggleFollowMeLights = m_VehicleControls.FindAction("ToggleFollowMeLights", throwIfNotFound: true);
        m_VehicleControls_ToggleFollowMeStopLights = m_VehicleControls.FindAction("ToggleFollowMeStopLights", throwIfNotFound: true);
        // ToggleOperationights is O or d-pad right. D-pad right is also RightBusDoors.
        m_VehicleControls_ToggleOperationights = m_VehicleControls.FindAction("ToggleOperationights", throwIfNotFound: true);
        // The blinkers are keyboard only: comma for left, period for right.
        m_VehicleControls_LeftBlinker = m_VehicleControls.FindAction("LeftBlinker", throwIfNotFound: true);
        m_VehicleControls_RightBlinker = m_VehicleControls.FindAction("RightBlinker", throwIfNotFound: true);
        // Horn is N only, with no gamepad binding, unlike Beap on the same key.
        m_VehicleControls_Horn = m_VehicleControls.FindAction("Horn", throwIfNotFound: true);
        // ToggleWipers is Y only.
        m_VehicleControls_ToggleWipers = m_VehicleControls.FindAction("ToggleWipers", throwIfNotFound: true);
        // LeftBusDoors is Z or d-pad left, a d-pad key it shares with HeadphonesUsage.
        // RightBusDoors is X or d-pad right.
        m_VehicleControls_LeftBusDoors = m_VehicleControls.FindAction("LeftBusDoors", throwIfNotFound: true);
        m_VehicleControls_RightBusDoors = m_VehicleControls.FindAction("RightBusDoors", throwIfNotFound: true);
        // The six single-door toggles are numpad 1 to 6, keyboard only.
        m_VehicleControls_ToggleBusDoor_1 = m_VehicleControls.FindAction("ToggleBusDoor_1", throwIfNotFound: true);
        m_VehicleControls_ToggleBusDoor_2 = m_VehicleControls.FindAction("ToggleBusDoor_2", throwIfNotFound: true);
        m_VehicleControls_ToggleBusDoor_3 = m_VehicleControls.FindAction("ToggleBusDoor_3", throwIfNotFound: true);
        m_VehicleControls_ToggleBusDoor_4 = m_VehicleControls.FindAction("ToggleBusDoor_4", throwIfNotFound: true);
        m_VehicleControls_ToggleBusDoor_5 = m_VehicleControls.FindAction("ToggleBusDoor_5", throwIfNotFound: true);
        m_VehicleControls_ToggleBusDoor_6 = m_VehicleControls.FindAction("ToggleBusDoor_6", throwIfNotFound: true);
        // ToggleTablet is Tab or Select, as in the other maps that carry it.
        m_VehicleControls_ToggleTablet = m_VehicleControls.FindAction("ToggleTablet", throwIfNotFound: true);
        m_VehicleControls_HeadphonesUsage = m_VehicleControls.FindAction("HeadphonesUsage", throwIfNotFound: true);
        // VehicleRing is Q or the east face button.
        m_VehicleControls_VehicleRing = m_VehicleControls.FindAction("VehicleRing", throwIfNotFound: true);
        m_VehicleControls_EngineStartStop = m_VehicleControls.FindAction("EngineStartStop", throwIfNotFound: true);
        // ReverseModeOn is S or the left trigger, and ReverseModeOff is W or the right trigger. As
        // Buttons, a trigger counts once past its press point rather than as an analog value.
        m_VehicleControls_ReverseModeOn = m_VehicleControls.FindAction("ReverseModeOn", throwIfNotFound: true);
        m_VehicleControls_ReverseModeOff = m_VehicleControls.FindAction("ReverseModeOff", throwIfNotFound: true);
        // Tablet
        m_Tablet = asset.FindActionMap("Tablet", throwIfNotFound: true);
        // Tablet's ToggleTablet uses the same Tab/Select keys as the other maps, so the key still
        // answers while only this map is enabled.
        m_Tablet_ToggleTablet = m_Tablet.FindAction("ToggleTablet", throwIfNotFound: true);
        // ScrollWheel is a Vector2 from the mouse wheel or the right stick. The wheel reports a
        // scroll amount per event and the stick a held deflection, so the two arrive on different
        // scales.
        m_Tablet_ScrollWheel = m_Tablet.FindAction("ScrollWheel", throwIfNotFound: true);
        // NextTab is E or the right shoulder; PrevTab is Q or the left shoulder.
        m_Tablet_NextTab = m_Tablet.FindAction("NextTab", throwIfNotFound: true);
        m_Tablet_PrevTab = m_Tablet.FindAction("PrevTab", throwIfNotFound: true);
        // MonthNext and MonthPrev (right and left trigger) and YearNext and YearPrev (d-pad right
        // and left) have no keyboard binding.
        m_Tablet_MonthNext = m_Tablet.FindAction("MonthNext", throwIfNotFound: true);
        m_Tablet_MonthPrev = m_Tablet.FindAction("MonthPrev", throwIfNotFound: true);
        m_Tablet_YearNext = m_Tablet.FindAction("YearNext", throwIfNotFound: true);
        m_Tablet_YearPrev = m_Tablet.FindAction("YearPrev", throwIfNotFound: true);
        // CalendarClose is Esc or the east face button.
        m_Tablet_CalendarClose = m_Tablet.FindAction("CalendarClose", throwIfNotFound: true);
        // PinVehicle is the north face button only.
        m_Tablet_PinVehicle = m_Tablet.FindAction("PinVehicle", throwIfNotFound: true);
        // FlyCam
        m_FlyCam = asset.FindActionMap("FlyCam", throwIfNotFound: true);
        // ToggleFlyCam is F8, matching Player's action of the same name.
        m_FlyCam_ToggleFlyCam = m_FlyCam.FindAction("ToggleFlyCam", throwIfNotFound: true);
        // Move is a WASD composite or the left stick.
        m_FlyCam_Move = m_FlyCam.FindAction("Move", throwIfNotFound: true);
        // UpDown is a 1DAxis with Q negative and E positive. It has no gamepad binding, so it
        // stays 0 on a pad.
        m_FlyCam_UpDown = m_FlyCam.FindAction("UpDown", throwIfNotFound: true);
        // Look takes the mouse delta or the right stick, the same sources as Player's Look.
        m_FlyCam_Look = m_FlyCam.FindAction("Look", throwIfNotFound: true);
        // SpeedChange binds only the y axis of the mouse scroll, so it yields one float, not a
        // Vector2.
        m_FlyCam_SpeedChange = m_FlyCam.FindAction("SpeedChange", throwIfNotFound: true);
        // Marshall
        m_Marshall = asset.FindActionMap("Marshall", throwIfNotFound: true);
        // The Marshall actions are plain Buttons on W, S, A, D and the matching d-pad directions,
        // not a composite, so each key is its own action. Forward is W or d-pad up.
        m_Marshall_Forward = m_Marshall.FindAction("Forward", throwIfNotFound: true);
        // SlowDown is S or d-pad down.
        m_Marshall_SlowDown = m_Marshall.FindAction("SlowDown", throwIfNotFound: true);
        // Left is A or d-pad left; Right is D or d-pad right.
        m_Marshall_Left = m_Marshall.FindAction("Left", throwIfNotFound: true);
        m_Marshall_Right = m_Marshall.FindAction("Right", throwIfNotFound: true);
        // Panel
        m_Panel = asset.FindActionMap("Panel", throwIfNotFound: true);
        // Interaction is E or the west face button.
        m_Panel_Interaction = m_Panel.FindAction("Interaction", throwIfNotFound: true);
        // Click is the left mouse button only, with no gamepad binding.
        m_Panel_Click = m_Panel.FindAction("Click", throwIfNotFound: true);
        // Close is Esc or the east face button.
        m_Panel_Close = m_Panel.FindAction("Close", throwIfNotFound: true);
        // TutorialDialogue is F6 or the north face button.
        m_Panel_TutorialDialogue = m_Panel.FindAction("TutorialDialogue", throwIfNotFound: true);
        // Global
        m_Global = asset.FindActionMap("Global", throwIfNotFound: true);
        // Global's Interaction is E or the west face button, the same keys as JetWay's and Panel's
        // Interaction and Player's hold pair.
        m_Global_Interaction = m_Global.FindAction("Interaction", throwIfNotFound: true);
        // Look takes the mouse delta or the right stick.
        m_Global_Look = m_Global.FindAction("Look", throwIfNotFound: true);
        // RightClick and LeftClick are mouse only.
        m_Global_RightClick = m_Global.FindAction("RightClick", throwIfNotFound: true);
        m_Global_LeftClick = m_Global.FindAction("LeftClick", throwIfNotFound: true);
        // Ring is B or the east face button.
        m_Global_Ring = m_Global.FindAction("Ring", throwIfNotFound: true);
        // DisableCrosshair is U only.
        m_Global_DisableCrosshair = m_Global.FindAction("DisableCrosshair", throwIfNotFound: true);
        // VirtualCursorClick is the south face button and VirtualCursorMove the left stick. Both
        // are gamepad only.
        m_Global_VirtualCursorClick = m_Global.FindAction("VirtualCursorClick", throwIfNotFound: true);
        m_Global_VirtualCursorMove = m_Global.FindAction("VirtualCursorMove", throwIfNotFound: true);
        // UI
        m_UI = asset.FindActionMap("UI", throwIfNotFound: true);
        // Back is Esc or the east face button.
        m_UI_Back = m_UI.FindAction("Back", throwIfNotFound: true);
        // LeftCategory is Q or the left shoulder; RightCategory is E or the right shoulder.
        m_UI_LeftCategory = m_UI.FindAction("LeftCategory", throwIfNotFound: true);
        m_UI_RightCategory = m_UI.FindAction("RightCategory", throwIfNotFound: true);
        // SettingsDefault (west face button) and SettingsApply (north face button) are gamepad
        // only.
        m_UI_SettingsDefault = m_UI.FindAction("SettingsDefault", throwIfNotFound: true);
        m_UI_SettingsApply = m_UI.FindAction("SettingsApply", throwIfNotFound: true);
        // The left and right triggers drive both the SettingsControls section pair and the
        // SecondaryCategory pair, so one trigger press triggers an action in each pair.
        m_UI_SettingsControlsPrevSection = m_UI.FindAction("SettingsControlsPrevSection", throwIfNotFound: true);
        m_UI_SettingsControlsNextSection = m_UI.FindAction("SettingsControlsNextSection", throwIfNotFound: true);
        m_UI_LeftSecondaryCategory = m_UI.FindAction("LeftSecondaryCategory", throwIfNotFound: true);
        m_UI_RightSecondaryCategory = m_UI.FindAction("RightSecondaryCategory", throwIfNotFound: true);
        // ScrollWheel is the mouse wheel or the right stick.
        m_UI_ScrollWheel = m_UI.FindAction("ScrollWheel", throwIfNotFound: true);
        // Select is Enter or the south face button.
        m_UI_Select = m_UI.FindAction("Select", throwIfNotFound: true);
        // Navigate takes the left stick and the whole d-pad as a Vector2. UIMove, declared next,
        // takes the left stick only.
        m_UI_Navigate = m_UI.FindAction("Navigate", throwIfNotFound: true);
        m_UI_UIMove = m_UI.FindAction("UIMove", throwIfNotFound: true);
        // Edit is the west face button, shared with SettingsDefault, SkinManagerLiveryGuideLink
        // and ScenarioCreatorSave.
        m_UI_Edit = m_UI.FindAction("Edit", throwIfNotFound: true);
        // Refresh is F5 or the north face button. The north button also drives SettingsApply,
        // Create, SkinManagerUpload and ScenarioCreatorUpload.
        m_UI_Refresh = m_UI.FindAction("Refresh", throwIfNotFound: true);
        m_UI_Create = m_UI.FindAction("Create", throwIfNotFound: true);
        m_UI_SkinManagerUpload = m_UI.FindAction("SkinManagerUpload", throwIfNotFound: true);
        m_UI_SkinManagerLiveryGuideLink = m_UI.FindAction("SkinManagerLiveryGuideLink", throwIfNotFound: true);
        // SkinManagerWorkShopLink is the Select button only.
        m_UI_SkinManagerWorkShopLink = m_UI.FindAction("SkinManagerWorkShopLink", throwIfNotFound: true);
        // MapViewMove is a WASD composite or the left stick.
        m_UI_MapViewMove = m_UI.FindAction("MapViewMove", throwIfNotFound: true);
        // MapViewZoom is a Vector2 from the mouse scroll or the whole d-pad: d-pad up and down
        // land on y, left and right on x.
        m_UI_MapViewZoom = m_UI.FindAction("MapViewZoom", throwIfNotFound: true);
        // MapViewLook is the right stick only.
        m_UI_MapViewLook = m_UI.FindAction("MapViewLook", throwIfNotFound: true);
        // ScenarioCreatorSave is the west face button and ScenarioCreatorUpload the north face
        // button, both gamepad only.
        m_UI_ScenarioCreatorSave = m_UI.FindAction("ScenarioCreatorSave", throwIfNotFound: true);
        m_UI_ScenarioCreatorUpload = m_UI.FindAction("ScenarioCreatorUpload", throwIfNotFound: true);
    }

    /// <summary>
    /// Destroys the asset made in the constructor. The readonly map and action fields are not
    /// cleared, so they still refer into the destroyed asset.
    /// </summary>
    public void Dispose()
    {
        // Written out in full because only System is imported, where Object has no Destroy.
        UnityEngine.Object.Destroy(asset);
    }

    /// <summary>
    /// Walks every action of all nine maps through the asset's own enumerator.
    /// </summary>
    public IEnumerator<InputAction> GetEnumerator()
    {
        return asset.GetEnumerator();
    }

    /// <summary>
    /// The non-generic form IEnumerable requires; it forwards to the generic one.
    /// </summary>
    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    /// <summary>
    /// Searches the whole asset. Names repeat across maps (ToggleTablet is in four, Interaction in
    /// three), so a "Map/Action" path such as "Vehicle Controls/Beap" picks a given map's action.
    /// With throwIfNotFound false, an unknown name returns null.
    /// </summary>
    public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
    {
        return asset.FindAction(actionNameOrId, throwIfNotFound);
    }

    // Player
    private readonly InputActionMap m_Player;
    /// <summary>
    /// These readonly fields are set once in the constructor; each struct property below reads one
    /// of them through the wrapper.
    /// </summary>
    private readonly InputAction m_Player_Move;
    private readonly InputAction m_Player_Look;
    private readonly InputAction m_Player_Jump;
    private readonly InputAction m_Player_Sprint;
    private readonly InputAction m_Player_Escape;
    private readonly InputAction m_Player_SecondInteraction;
    private readonly InputAction m_Player_ToggleTablet;
    private readonly InputAction m_Player_ToggleFlyCam;
    private readonly InputAction m_Player_EnterMarsallMode;
    private readonly InputAction m_Player_ResetRotation;
    private readonly InputAction m_Player_StartAccumulateForce;
    private readonly InputAction m_Player_ThrowItem;
    private readonly InputAction m_Player_DropRope;
    private readonly InputAction m_Player_Flashlight;
    private readonly InputAction m_Player_ClickDown;
    private readonly InputAction m_Player_Click;
    private readonly InputAction m_Player_ClickUp;
    private readonly InputAction m_Player_InteractionHoldUp;
    private readonly InputAction m_Player_InteractionHoldDown;
    private readonly InputAction m_Player_HeadphonesUsage;
    private readonly InputAction m_Player_Hints;
    private readonly InputAction m_Player_FirstInteractionHoldUp;
    private readonly InputAction m_Player_FirstInteractionHoldDown;
    private readonly InputAction m_Player_Rotate;
    private readonly InputAction m_Player_CameraModifierDown;
    private readonly InputAction m_Player_CameraModifierUp;
    private readonly InputAction m_Player_Close;
    private readonly InputAction m_Player_Crouch;
    private readonly InputAction m_Player_RiseUpTowbarDown;
    private readonly InputAction m_Player_RiseUpTowbarUp;
    private readonly InputAction m_Player_RiseDownTowbarDown;
    private readonly InputAction m_Player_RiseDownTowbarUp;
    private readonly InputAction m_Player_TowbarLeftDown;
    private readonly InputAction m_Player_TowbarLeftUp;
    private readonly InputAction m_Player_TowbarRightDown;
    private readonly InputAction m_Player_TowbarRightUp;
    private readonly InputAction m_Player_PickupObjectHints;
    private readonly InputAction m_Player_RiseCargoDoorDown;
    private readonly InputAction m_Player_RiseCargoDoorUp;
    private readonly InputAction m_Player_LowerCargoDoorDown;
    private readonly InputAction m_Player_LowerCargoDoorUp;
    private readonly InputAction m_Player_RiseConveyorDown;
    private readonly InputAction m_Player_RiseConveyorUp;
    private readonly InputAction m_Player_LowerConveyorDown;
    private readonly InputAction m_Player_LowerConveyorUp;
    private readonly InputAction m_Player_TrailerRotateLeftDown;
    private readonly InputAction m_Player_TrailerRotateLeftUp;
    private readonly InputAction m_Player_TrailerRotateRightDown;
    private readonly InputAction m_Player_TrailerRotateRightUp;
    /// <summary>
    /// A thin view over the Player map. It stores only the wrapper reference, so making one costs
    /// nothing, and every copy sees the same actions.
    /// </summary>
    public struct PlayerActions
    {
        /// <summary>
        /// Back-reference through which the nested struct reads the wrapper's private fields, as a
        /// nested type may.
        /// </summary>
        private @PlayerControls m_Wrapper;
        public PlayerActions(@PlayerControls wrapper) { m_Wrapper = wrapper; }
        /// <summary>
        /// The @ is C#'s verbatim-identifier prefix; the property is Move either way.
        /// </summary>
        public InputAction @Move => m_Wrapper.m_Player_Move;
        public InputAction @Look => m_Wrapper.m_Player_Look;
        public InputAction @Jump => m_Wrapper.m_Player_Jump;
        public InputAction @Sprint => m_Wrapper.m_Player_Sprint;
        public InputAction @Escape => m_Wrapper.m_Player_Escape;
        public InputAction @SecondInteraction => m_Wrapper.m_Player_SecondInteraction;
        public InputAction @ToggleTablet => m_Wrapper.m_Player_ToggleTablet;
        public InputAction @ToggleFlyCam => m_Wrapper.m_Player_ToggleFlyCam;
        public InputAction @EnterMarsallMode => m_Wrapper.m_Player_EnterMarsallMode;
        public InputAction @ResetRotation => m_Wrapper.m_Player_ResetRotation;
        public InputAction @StartAccumulateForce => m_Wrapper.m_Player_StartAccumulateForce;
        public InputAction @ThrowItem => m_Wrapper.m_Player_ThrowItem;
        public InputAction @DropRope => m_Wrapper.m_Player_DropRope;
        public InputAction @Flashlight => m_Wrapper.m_Player_Flashlight;
        public InputAction @ClickDown => m_Wrapper.m_Player_ClickDown;
        public InputAction @Click => m_Wrapper.m_Player_Click;
        public InputAction @ClickUp => m_Wrapper.m_Player_ClickUp;
        public InputAction @InteractionHoldUp => m_Wrapper.m_Player_InteractionHoldUp;
        public InputAction @InteractionHoldDown => m_Wrapper.m_Player_InteractionHoldDown;
        public InputAction @HeadphonesUsage => m_Wrapper.m_Player_HeadphonesUsage;
        public InputAction @Hints => m_Wrapper.m_Player_Hints;
        public InputAction @FirstInteractionHoldUp => m_Wrapper.m_Player_FirstInteractionHoldUp;
        public InputAction @FirstInteractionHoldDown => m_Wrapper.m_Player_FirstInteractionHoldDown;
        public InputAction @Rotate => m_Wrapper.m_Player_Rotate;
        public InputAction @CameraModifierDown => m_Wrapper.m_Player_CameraModifierDown;
        public InputAction @CameraModifierUp => m_Wrapper.m_Player_CameraModifierUp;
        public InputAction @Close => m_Wrapper.m_Player_Close;
        public InputAction @Crouch => m_Wrapper.m_Player_Crouch;
        public InputAction @RiseUpTowbarDown => m_Wrapper.m_Player_RiseUpTowbarDown;
        public InputAction @RiseUpTowbarUp => m_Wrapper.m_Player_RiseUpTowbarUp;
        public InputAction @RiseDownTowbarDown => m_Wrapper.m_Player_RiseDownTowbarDown;
        public InputAction @RiseDownTowbarUp => m_Wrapper.m_Player_RiseDownTowbarUp;
        public InputAction @TowbarLeftDown => m_Wrapper.m_Player_TowbarLeftDown;
        public InputAction @TowbarLeftUp => m_Wrapper.m_Player_TowbarLeftUp;
        public InputAction @TowbarRightDown => m_Wrapper.m_Player_TowbarRightDown;
        public InputAction @TowbarRightUp => m_Wrapper.m_Player_TowbarRightUp;
        public InputAction @PickupObjectHints => m_Wrapper.m_Player_PickupObjectHints;
        public InputAction @RiseCargoDoorDown => m_Wrapper.m_Player_RiseCargoDoorDown;
        public InputAction @RiseCargoDoorUp => m_Wrapper.m_Player_RiseCargoDoorUp;
        public InputAction @LowerCargoDoorDown => m_Wrapper.m_Player_LowerCargoDoorDown;
        public InputAction @LowerCargoDoorUp => m_Wrapper.m_Player_LowerCargoDoorUp;
        public InputAction @RiseConveyorDown => m_Wrapper.m_Player_RiseConveyorDown;
        public InputAction @RiseConveyorUp => m_Wrapper.m_Player_RiseConveyorUp;
        public InputAction @LowerConveyorDown => m_Wrapper.m_Player_LowerConveyorDown;
        public InputAction @LowerConveyorUp => m_Wrapper.m_Player_LowerConveyorUp;
        public InputAction @TrailerRotateLeftDown => m_Wrapper.m_Player_TrailerRotateLeftDown;
        public InputAction @TrailerRotateLeftUp => m_Wrapper.m_Player_TrailerRotateLeftUp;
        public InputAction @TrailerRotateRightDown => m_Wrapper.m_Player_TrailerRotateRightDown;
        public InputAction @TrailerRotateRightUp => m_Wrapper.m_Player_TrailerRotateRightUp;
        /// <summary>
        /// Get returns the map itself. Enable and Disable act on all of its actions at once, and
        /// enabled reports the map's state.
        /// </summary>
        public InputActionMap Get() { return m_Wrapper.m_Player; }
        /// <summary>
        /// Enabling this map leaves the other eight maps as they are.
        /// </summary>
        public void Enable() { Get().Enable(); }
        public void Disable() { Get().Disable(); }
        public bool enabled => Get().enabled;
        /// <summary>
        /// Lets a PlayerActions value be passed wherever an InputActionMap is expected.
        /// </summary>
        public static implicit operator InputActionMap(PlayerActions set) { return set.Get(); }
    }
    /// <summary>
    /// Builds a new view struct on each read; it always refers to this wrapper's map.
    /// </summary>
    public PlayerActions @Player => new PlayerActions(this);

    // JetWay
    private readonly InputActionMap m_JetWay;
    private readonly InputAction m_JetWay_ToggleTablet;
    private readonly InputAction m_JetWay_Interaction;
    private readonly InputAction m_JetWay_SwitchVehicleCamera;
    private readonly InputAction m_JetWay_TryConnectToPlane;
    private readonly InputAction m_JetWay_ToggleLights;
    private readonly InputAction m_JetWay_VehicleHints;
    private readonly InputAction m_JetWay_HeadphonesUsage;
    private readonly InputAction m_JetWay_JetwayMove;
    private readonly InputAction m_JetWay_Lift;
    private readonly InputAction m_JetWay_RotateCabine;
    /// <summary>
    /// Same shape as PlayerActions, over the JetWay map.
    /// </summary>
    public struct JetWayActions
    {
        private @PlayerControls m_Wrapper;
        public JetWayActions(@PlayerControls wrapper) { m_Wrapper = wrapper; }
        public InputAction @ToggleTablet => m_Wrapper.m_JetWay_ToggleTablet;
        public InputAction @Interaction => m_Wrapper.m_JetWay_Interaction;
        public InputAction @SwitchVehicleCamera => m_Wrapper.m_JetWay_SwitchVehicleCamera;
        public InputAction @TryConnectToPlane => m_Wrapper.m_JetWay_TryConnectToPlane;
        public InputAction @ToggleLights => m_Wrapper.m_JetWay_ToggleLights;
        public InputAction @VehicleHints => m_Wrapper.m_JetWay_VehicleHints;
        public InputAction @HeadphonesUsage => m_Wrapper.m_JetWay_HeadphonesUsage;
        public InputAction @JetwayMove => m_Wrapper.m_JetWay_JetwayMove;
        public InputAction @Lift => m_Wrapper.m_JetWay_Lift;
        public InputAction @RotateCabine => m_Wrapper.m_JetWay_RotateCabine;
        public InputActionMap Get() { return m_Wrapper.m_JetWay; }
        public void Enable() { Get().Enable(); }
        public void Disable() { Get().Disable(); }
        public bool enabled => Get().enabled;
        public static implicit operator InputActionMap(JetWayActions set) { return set.Get(); }
    }
    public JetWayActions @JetWay => new JetWayActions(this);

    // Vehicle Controls
    private readonly InputActionMap m_VehicleControls;
    private readonly InputAction m_VehicleControls_Beap;
    private readonly InputAction m_VehicleControls_VehicleHints;
    private readonly InputAction m_VehicleControls_SwitchVehicleCamera;
    private readonly InputAction m_VehicleControls_CameraControl;
    private readonly InputAction m_VehicleControls_ToggleLights;
    private readonly InputAction m_VehicleControls_RiseUpConveyorBelt;
    private readonly InputAction m_VehicleControls_RiseDownConveyorBelt;
    private readonly InputAction m_VehicleControls_RiseUpStairs;
    private readonly InputAction m_VehicleControls_RiseDownStairs;
    private readonly InputAction m_VehicleControls_RiseUpCatering;
    private readonly InputAction m_VehicleControls_RiseDownCatering;
    private readonly InputAction m_VehicleControls_ToggleStopPipes;
    private readonly InputAction m_VehicleControls_TryConnectStairsToPlane;
    private readonly InputAction m_VehicleControls_TryConnectCateringToPlane;
    private readonly InputAction m_VehicleControls_ToggleConveyorBelt;
    private readonly InputAction m_VehicleControls_ToggleConveyorBeltDirection;
    private readonly InputAction m_VehicleControls_ToggleFollowMeLights;
    private readonly InputAction m_VehicleControls_ToggleFollowMeStopLights;
    private readonly InputAction m_VehicleControls_ToggleOperationights;
    private readonly InputAction m_VehicleControls_LeftBlinker;
    private readonly InputAction m_VehicleControls_RightBlinker;
    private readonly InputAction m_VehicleControls_Horn;
    private readonly InputAction m_VehicleControls_ToggleWipers;
    private readonly InputAction m_VehicleControls_LeftBusDoors;
    private readonly InputAction m_VehicleControls_RightBusDoors;
    private readonly InputAction m_VehicleControls_ToggleBusDoor_1;
    private readonly InputAction m_VehicleControls_ToggleBusDoor_2;
    private readonly InputAction m_VehicleControls_ToggleBusDoor_3;
    private readonly InputAction m_VehicleControls_ToggleBusDoor_4;
    private readonly InputAction m_VehicleControls_ToggleBusDoor_5;
    private readonly InputAction m_VehicleControls_ToggleBusDoor_6;
    private readonly InputAction m_VehicleControls_ToggleTablet;
    private readonly InputAction m_VehicleControls_HeadphonesUsage;
    private readonly InputAction m_VehicleControls_VehicleRing;
    private readonly InputAction m_VehicleControls_EngineStartStop;
    private readonly InputAction m_VehicleControls_ReverseModeOn;
    private readonly InputAction m_VehicleControls_ReverseModeOff;
    /// <summary>
    /// Same shape again, over the Vehicle Controls map.
    /// </summary>
    public struct VehicleControlsActions
    {
        private @PlayerControls m_Wrapper;
        public VehicleControlsActions(@PlayerControls wrapper) { m_Wrapper = wrapper; }
        public InputAction @Beap => m_Wrapper.m_VehicleControls_Beap;
        public InputAction @VehicleHints => m_Wrapper.m_VehicleControls_VehicleHints;
        public InputAction @SwitchVehicleCamera => m_Wrapper.m_VehicleControls_SwitchVehicleCamera;
        public InputAction @CameraControl => m_Wrapper.m_VehicleControls_CameraControl;
        public InputAction @ToggleLights => m_Wrapper.m_VehicleControls_ToggleLights;
        public InputAction @RiseUpConveyorBelt => m_Wrapper.m_VehicleControls_RiseUpConveyorBelt;
        public InputAction @RiseDownConveyorBelt => m_Wrapper.m_VehicleControls_RiseDownConveyorBelt;
        public InputAction @RiseUpStairs => m_Wrapper.m_VehicleControls_RiseUpStairs;
        public InputAction @RiseDownStairs => m_Wrapper.m_VehicleControls_RiseDownStairs;
        public InputAction @RiseUpCatering => m_Wrapper.m_VehicleControls_RiseUpCatering;
        public InputAction @RiseDownCatering => m_Wrapper.m_VehicleControls_RiseDownCatering;
        public InputAction @ToggleStopPipes => m_Wrapper.m_VehicleControls_ToggleStopPipes;
        public InputAction @TryConnectStairsToPlane => m_Wrapper.m_VehicleControls_TryConnectStairsToPlane;
        public InputAction @TryConnectCateringToPlane => m_Wrapper.m_VehicleControls_TryConnectCateringToPlane;
        public InputAction @ToggleConveyorBelt => m_Wrapper.m_VehicleControls_ToggleConveyorBelt;
        public InputAction @ToggleConveyorBeltDirection => m_Wrapper.m_VehicleControls_ToggleConveyorBeltDirection;
        public InputAction @ToggleFollowMeLights => m_Wrapper.m_VehicleControls_ToggleFollowMeLights;
        public InputAction @ToggleFollowMeStopLights => m_Wrapper.m_VehicleControls_ToggleFollowMeStopLights;
        public InputAction @ToggleOperationights => m_Wrapper.m_VehicleControls_ToggleOperationights;
        public InputAction @LeftBlinker => m_Wrapper.m_VehicleControls_LeftBlinker;
        public InputAction @RightBlinker => m_Wrapper.m_VehicleControls_RightBlinker;
        public InputAction @Horn => m_Wrapper.m_VehicleControls_Horn;
        public InputAction @ToggleWipers => m_Wrapper.m_VehicleControls_ToggleWipers;
        public InputAction @LeftBusDoors => m_Wrapper.m_VehicleControls_LeftBusDoors;
        public InputAction @RightBusDoors => m_Wrapper.m_VehicleControls_RightBusDoors;
        public InputAction @ToggleBusDoor_1 => m_Wrapper.m_VehicleControls_ToggleBusDoor_1;
        public InputAction @ToggleBusDoor_2 => m_Wrapper.m_VehicleControls_ToggleBusDoor_2;
        public InputAction @ToggleBusDoor_3 => m_Wrapper.m_VehicleControls_ToggleBusDoor_3;
        public InputAction @ToggleBusDoor_4 => m_Wrapper.m_VehicleControls_ToggleBusDoor_4;
        public InputAction @ToggleBusDoor_5 => m_Wrapper.m_VehicleControls_ToggleBusDoor_5;
        public InputAction @ToggleBusDoor_6 => m_Wrapper.m_VehicleControls_ToggleBusDoor_6;
        public InputAction @ToggleTablet => m_Wrapper.m_VehicleControls_ToggleTablet;
        public InputAction @HeadphonesUsage => m_Wrapper.m_VehicleControls_HeadphonesUsage;
        public InputAction @VehicleRing => m_Wrapper.m_VehicleControls_VehicleRing;
        public InputAction @EngineStartStop => m_Wrapper.m_VehicleControls_EngineStartStop;
        public InputAction @ReverseModeOn => m_Wrapper.m_VehicleControls_ReverseModeOn;
        public InputAction @ReverseModeOff => m_Wrapper.m_VehicleControls_ReverseModeOff;
        public InputActionMap Get() { return m_Wrapper.m_VehicleControls; }
        public void Enable() { Get().Enable(); }
        public void Disable() { Get().Disable(); }
        public bool enabled => Get().enabled;
        public static implicit operator InputActionMap(VehicleControlsActions set) { return set.Get(); }
    }
    /// <summary>
    /// Accessor for the map whose asset name has a space; the C# name drops it.
    /// </summary>
    public VehicleControlsActions @VehicleControls => new VehicleControlsActions(this);

    // Tablet
    private readonly InputActionMap m_Tablet;
    private readonly InputAction m_Tablet_ToggleTablet;
    private readonly InputAction m_Tablet_ScrollWheel;
    private readonly InputAction m_Tablet_NextTab;
    private readonly InputAction m_Tablet_PrevTab;
    private readonly InputAction m_Tablet_MonthNext;
    private readonly InputAction m_Tablet_MonthPrev;
    private readonly InputAction m_Tablet_YearNext;
    private readonly InputAction m_Tablet_YearPrev;
    private readonly InputAction m_Tablet_CalendarClose;
    private readonly InputAction m_Tablet_PinVehicle;
    /// <summary>
    /// View over the Tablet map.
    /// </summary>
    public struct TabletActions
    {
        private @PlayerControls m_Wrapper;
        public TabletActions(@PlayerControls wrapper) { m_Wrapper = wrapper; }
        public InputAction @ToggleTablet => m_Wrapper.m_Tablet_ToggleTablet;
        public InputAction @ScrollWheel => m_Wrapper.m_Tablet_ScrollWheel;
        public InputAction @NextTab => m_Wrapper.m_Tablet_NextTab;
        public InputAction @PrevTab => m_Wrapper.m_Tablet_PrevTab;
        public InputAction @MonthNext => m_Wrapper.m_Tablet_MonthNext;
        public InputAction @MonthPrev => m_Wrapper.m_Tablet_MonthPrev;
        public InputAction @YearNext => m_Wrapper.m_Tablet_YearNext;
        public InputAction @YearPrev => m_Wrapper.m_Tablet_YearPrev;
        public InputAction @CalendarClose => m_Wrapper.m_Tablet_CalendarClose;
        public InputAction @PinVehicle => m_Wrapper.m_Tablet_PinVehicle;
        public InputActionMap Get() { return m_Wrapper.m_Tablet; }
        public void Enable() { Get().Enable(); }
        public void Disable() { Get().Disable(); }
        public bool enabled => Get().enabled;
        public static implicit operator InputActionMap(TabletActions set) { return set.Get(); }
    }
    public TabletActions @Tablet => new TabletActions(this);

    // FlyCam
    private readonly InputActionMap m_FlyCam;
    private readonly InputAction m_FlyCam_ToggleFlyCam;
    private readonly InputAction m_FlyCam_Move;
    private readonly InputAction m_FlyCam_UpDown;
    private readonly InputAction m_FlyCam_Look;
    private readonly InputAction m_FlyCam_SpeedChange;
    /// <summary>
    /// View over the FlyCam map, whose Move and Look are separate actions from Player's.
    /// </summary>
    public struct FlyCamActions
    {
        private @PlayerControls m_Wrapper;
        public FlyCamActions(@PlayerControls wrapper) { m_Wrapper = wrapper; }
        public InputAction @ToggleFlyCam => m_Wrapper.m_FlyCam_ToggleFlyCam;
        public InputAction @Move => m_Wrapper.m_FlyCam_Move;
        public InputAction @UpDown => m_Wrapper.m_FlyCam_UpDown;
        public InputAction @Look => m_Wrapper.m_FlyCam_Look;
        public InputAction @SpeedChange => m_Wrapper.m_FlyCam_SpeedChange;
        public InputActionMap Get() { return m_Wrapper.m_FlyCam; }
        public void Enable() { Get().Enable(); }
        public void Disable() { Get().Disable(); }
        public bool enabled => Get().enabled;
        public static implicit operator InputActionMap(FlyCamActions set) { return set.Get(); }
    }
    public FlyCamActions @FlyCam => new FlyCamActions(this);

    // Marshall
    private readonly InputActionMap m_Marshall;
    private readonly InputAction m_Marshall_Forward;
    private readonly InputAction m_Marshall_SlowDown;
    private readonly InputAction m_Marshall_Left;
    private readonly InputAction m_Marshall_Right;
    /// <summary>
    /// View over the Marshall map.
    /// </summary>
    public struct MarshallActions
    {
        private @PlayerControls m_Wrapper;
        public MarshallActions(@PlayerControls wrapper) { m_Wrapper = wrapper; }
        public InputAction @Forward => m_Wrapper.m_Marshall_Forward;
        public InputAction @SlowDown => m_Wrapper.m_Marshall_SlowDown;
        public InputAction @Left => m_Wrapper.m_Marshall_Left;
        public InputAction @Right => m_Wrapper.m_Marshall_Right;
        public InputActionMap Get() { return m_Wrapper.m_Marshall; }
        public void Enable() { Get().Enable(); }
        public void Disable() { Get().Disable(); }
        public bool enabled => Get().enabled;
        public static implicit operator InputActionMap(MarshallActions set) { return set.Get(); }
    }
    public MarshallActions @Marshall => new MarshallActions(this);

    // Panel
    private readonly InputActionMap m_Panel;
    private readonly InputAction m_Panel_Interaction;
    private readonly InputAction m_Panel_Click;
    private readonly InputAction m_Panel_Close;
    private readonly InputAction m_Panel_TutorialDialogue;
    /// <summary>
    /// View over the Panel map.
    /// </summary>
    public struct PanelActions
    {
        private @PlayerControls m_Wrapper;
        public PanelActions(@PlayerControls wrapper) { m_Wrapper = wrapper; }
        public InputAction @Interaction => m_Wrapper.m_Panel_Interaction;
        public InputAction @Click => m_Wrapper.m_Panel_Click;
        public InputAction @Close => m_Wrapper.m_Panel_Close;
        public InputAction @TutorialDialogue => m_Wrapper.m_Panel_TutorialDialogue;
        public InputActionMap Get() { return m_Wrapper.m_Panel; }
        public void Enable() { Get().Enable(); }
        public void Disable() { Get().Disable(); }
        public bool enabled => Get().enabled;
        public static implicit operator InputActionMap(PanelActions set) { return set.Get(); }
    }
    public PanelActions @Panel => new PanelActions(this);

    // Global
    private readonly InputActionMap m_Global;
    private readonly InputAction m_Global_Interaction;
    private readonly InputAction m_Global_Look;
    private readonly InputAction m_Global_RightClick;
    private readonly InputAction m_Global_LeftClick;
    private readonly InputAction m_Global_Ring;
    private readonly InputAction m_Global_DisableCrosshair;
    private readonly InputAction m_Global_VirtualCursorClick;
    private readonly InputAction m_Global_VirtualCursorMove;
    /// <summary>
    /// View over the Global map.
    /// </summary>
    public struct GlobalActions
    {
        private @PlayerControls m_Wrapper;
        public GlobalActions(@PlayerControls wrapper) { m_Wrapper = wrapper; }
        public InputAction @Interaction => m_Wrapper.m_Global_Interaction;
        public InputAction @Look => m_Wrapper.m_Global_Look;
        public InputAction @RightClick => m_Wrapper.m_Global_RightClick;
        public InputAction @LeftClick => m_Wrapper.m_Global_LeftClick;
        public InputAction @Ring => m_Wrapper.m_Global_Ring;
        public InputAction @DisableCrosshair => m_Wrapper.m_Global_DisableCrosshair;
        public InputAction @VirtualCursorClick => m_Wrapper.m_Global_VirtualCursorClick;
        public InputAction @VirtualCursorMove => m_Wrapper.m_Global_VirtualCursorMove;
        public InputActionMap Get() { return m_Wrapper.m_Global; }
        public void Enable() { Get().Enable(); }
        public void Disable() { Get().Disable(); }
        public bool enabled => Get().enabled;
        public static implicit operator InputActionMap(GlobalActions set) { return set.Get(); }
    }
    public GlobalActions @Global => new GlobalActions(this);

    // UI
    private readonly InputActionMap m_UI;
    private readonly InputAction m_UI_Back;
    private readonly InputAction m_UI_LeftCategory;
    private readonly InputAction m_UI_RightCategory;
    private readonly InputAction m_UI_SettingsDefault;
    private readonly InputAction m_UI_SettingsApply;
    private readonly InputAction m_UI_SettingsControlsPrevSection;
    private readonly InputAction m_UI_SettingsControlsNextSection;
    private readonly InputAction m_UI_LeftSecondaryCategory;
    private readonly InputAction m_UI_RightSecondaryCategory;
    private readonly InputAction m_UI_ScrollWheel;
    private readonly InputAction m_UI_Select;
    private readonly InputAction m_UI_Navigate;
    private readonly InputAction m_UI_UIMove;
    private readonly InputAction m_UI_Edit;
    private readonly InputAction m_UI_Refresh;
    private readonly InputAction m_UI_Create;
    private readonly InputAction m_UI_SkinManagerUpload;
    private readonly InputAction m_UI_SkinManagerLiveryGuideLink;
    private readonly InputAction m_UI_SkinManagerWorkShopLink;
    private readonly InputAction m_UI_MapViewMove;
    private readonly InputAction m_UI_MapViewZoom;
    private readonly InputAction m_UI_MapViewLook;
    private readonly InputAction m_UI_ScenarioCreatorSave;
    private readonly InputAction m_UI_ScenarioCreatorUpload;
    /// <summary>
    /// View over the UI map, whose actions are mostly gamepad buttons.
    /// </summary>
    public struct UIActions
    {
        private @PlayerControls m_Wrapper;
        public UIActions(@PlayerControls wrapper) { m_Wrapper = wrapper; }
        public InputAction @Back => m_Wrapper.m_UI_Back;
        public InputAction @LeftCategory => m_Wrapper.m_UI_LeftCategory;
        public InputAction @RightCategory => m_Wrapper.m_UI_RightCategory;
        public InputAction @SettingsDefault => m_Wrapper.m_UI_SettingsDefault;
        public InputAction @SettingsApply => m_Wrapper.m_UI_SettingsApply;
        public InputAction @SettingsControlsPrevSection => m_Wrapper.m_UI_SettingsControlsPrevSection;
        public InputAction @SettingsControlsNextSection => m_Wrapper.m_UI_SettingsControlsNextSection;
        public InputAction @LeftSecondaryCategory => m_Wrapper.m_UI_LeftSecondaryCategory;
        public InputAction @RightSecondaryCategory => m_Wrapper.m_UI_RightSecondaryCategory;
        public InputAction @ScrollWheel => m_Wrapper.m_UI_ScrollWheel;
        public InputAction @Select => m_Wrapper.m_UI_Select;
        public InputAction @Navigate => m_Wrapper.m_UI_Navigate;
        public InputAction @UIMove => m_Wrapper.m_UI_UIMove;
        public InputAction @Edit => m_Wrapper.m_UI_Edit;
        public InputAction @Refresh => m_Wrapper.m_UI_Refresh;
        public InputAction @Create => m_Wrapper.m_UI_Create;
        public InputAction @SkinManagerUpload => m_Wrapper.m_UI_SkinManagerUpload;
        public InputAction @SkinManagerLiveryGuideLink => m_Wrapper.m_UI_SkinManagerLiveryGuideLink;
        public InputAction @SkinManagerWorkShopLink => m_Wrapper.m_UI_SkinManagerWorkShopLink;
        public InputAction @MapViewMove => m_Wrapper.m_UI_MapViewMove;
        public InputAction @MapViewZoom => m_Wrapper.m_UI_MapViewZoom;
        public InputAction @MapViewLook => m_Wrapper.m_UI_MapViewLook;
        public InputAction @ScenarioCreatorSave => m_Wrapper.m_UI_ScenarioCreatorSave;
        public InputAction @ScenarioCreatorUpload => m_Wrapper.m_UI_ScenarioCreatorUpload;
        public InputActionMap Get() { return m_Wrapper.m_UI; }
        public void Enable() { Get().Enable(); }
        public void Disable() { Get().Disable(); }
        public bool enabled => Get().enabled;
        public static implicit operator InputActionMap(UIActions set) { return set.Get(); }
    }
    /// <summary>
    /// The last of the nine accessors; each returns a fresh view struct over its map.
    /// </summary>
    public UIActions @UI => new UIActions(this);
}
