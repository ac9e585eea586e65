// The game's input actions class, laid out as Unity's Input System generates it from MainMenuControls.inputactions
// (that asset is not here: its maps and actions are the ones the game's scripts use, its default keys are chosen here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.InputSystem;

public partial class @MainMenuControls: IInputActionCollection2, IDisposable
{
    public InputActionAsset asset { get; }
    /// <summary>
    /// Builds the asset from the embedded JSON: one map, UI, with Navigate, Submit and Cancel, each
    /// bound to both keyboard and gamepad.
    /// </summary>
    public @MainMenuControls()
    {
        // The four arrow keys form one 2D vector composite for Navigate, so up and right pressed
        // together give a single diagonal value, alongside the left stick and dpad.
        asset = InputActionAsset.FromJson(@"{
            ""name"": ""MainMenuControls"",
            ""maps"": [
                {
                    ""name"": ""UI"",
                    ""actions"": [
                        {""name"": ""Navigate"", ""type"": ""Value""},
                        {""name"": ""Submit"", ""type"": ""Button""},
                        {""name"": ""Cancel"", ""type"": ""Button""}
                    ],
                    ""bindings"": [
                        {""name"": ""Arrows"", ""path"": ""2DVector"", ""action"": ""Navigate"", ""isComposite"": true},
                        {""name"": ""up"", ""path"": ""<Keyboard>/upArrow"", ""action"": ""Navigate"", ""isPartOfComposite"": true},
                        {""name"": ""down"", ""path"": ""<Keyboard>/downArrow"", ""action"": ""Navigate"", ""isPartOfComposite"": true},
                        {""name"": ""left"", ""path"": ""<Keyboard>/leftArrow"", ""action"": ""Navigate"", ""isPartOfComposite"": true},
                        {""name"": ""right"", ""path"": ""<Keyboard>/rightArrow"", ""action"": ""Navigate"", ""isPartOfComposite"": true},
                        {""path"": ""<Gamepad>/leftStick"", ""action"": ""Navigate""},
                        {""path"": ""<Gamepad>/dpad"", ""action"": ""Navigate""},
                        {""path"": ""<Keyboard>/enter"", ""action"": ""Submit""},
                        {""path"": ""<Gamepad>/buttonSouth"", ""action"": ""Submit""},
                        {""path"": ""<Keyboard>/escape"", ""action"": ""Cancel""},
                        {""path"": ""<Gamepad>/buttonEast"", ""action"": ""Cancel""}
                    ]
                }
            ]
        }");
        // UI
        m_UI = asset.FindActionMap("UI", throwIfNotFound: true);
        // Passing throwIfNotFound makes a renamed or missing action fail here in the constructor
        // instead of leaving a null field.
        m_UI_Navigate = m_UI.FindAction("Navigate", throwIfNotFound: true);
        m_UI_Submit = m_UI.FindAction("Submit", throwIfNotFound: true);
        m_UI_Cancel = m_UI.FindAction("Cancel", throwIfNotFound: true);
    }

    public void Dispose()
    {
        // Destroys the asset and the actions in it, so the wrapper must not be used after Dispose.
        UnityEngine.Object.Destroy(asset);
    }

    public IEnumerator<InputAction> GetEnumerator()
    {
        // Goes over the actions of every map in the asset.
        return asset.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    public void Enable()
    {
        // Enables every map in the asset at once. UIActions.Enable covers only the UI map.
        asset.Enable();
    }

    public void Disable()
    {
        asset.Disable();
    }

    // UI
    private readonly InputActionMap m_UI;
    private readonly InputAction m_UI_Navigate;
    private readonly InputAction m_UI_Submit;
    private readonly InputAction m_UI_Cancel;
    public struct UIActions
    {
        private @MainMenuControls m_Wrapper;
        public UIActions(@MainMenuControls wrapper) { m_Wrapper = wrapper; }
        public InputAction @Navigate => m_Wrapper.m_UI_Navigate;
        public InputAction @Submit => m_Wrapper.m_UI_Submit;
        public InputAction @Cancel => m_Wrapper.m_UI_Cancel;
        public InputActionMap Get() { return m_Wrapper.m_UI; }
        public void Enable() { Get().Enable(); }
        public void Disable() { Get().Disable(); }
        public bool enabled => Get().enabled;
        /// <summary>
        /// Lets a UIActions value be passed wherever an InputActionMap is expected.
        /// </summary>
        public static implicit operator InputActionMap(UIActions set) { return set.Get(); }
    }
    public UIActions @UI => new UIActions(this);
}
