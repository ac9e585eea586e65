// The game's input actions class, laid out as Unity's Input System generates it from VehicleInputActions.inputactions
// (that asset is not here: its maps and actions are the ones the game's scripts use, its default keys are chosen here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.InputSystem;

public partial class @VehicleInputActions: IInputActionCollection2, IDisposable
{
    /// <summary>
    /// Built once in the constructor from embedded JSON; the map and action fields below all come
    /// from it.
    /// </summary>
    public InputActionAsset asset { get; }
    public @VehicleInputActions()
    {
        // One map with two button actions. Bindings refer to actions by name, so renaming an
        // action here also means renaming it in its bindings and in the lookups below.
        asset = InputActionAsset.FromJson(@"{
            ""name"": ""VehicleInputActions"",
            ""maps"": [
                {
                    ""name"": ""VehicleControls"",
                    ""actions"": [
                        {""name"": ""EngineStartStop"", ""type"": ""Button""},
                        {""name"": ""CruiseControl"", ""type"": ""Button""}
                    ],
                    ""bindings"": [
                        {""path"": ""<Keyboard>/i"", ""action"": ""EngineStartStop""},
                        {""path"": ""<Gamepad>/start"", ""action"": ""EngineStartStop""},
                        {""path"": ""<Keyboard>/numpadPlus"", ""action"": ""CruiseControl""}
                    ]
                }
            ]
        }");
        // VehicleControls
        m_VehicleControls = asset.FindActionMap("VehicleControls", throwIfNotFound: true);
        // throwIfNotFound makes construction fail at once if these names and the JSON disagree,
        // rather than leaving null fields.
        m_VehicleControls_EngineStartStop = m_VehicleControls.FindAction("EngineStartStop", throwIfNotFound: true);
        m_VehicleControls_CruiseControl = m_VehicleControls.FindAction("CruiseControl", throwIfNotFound: true);
    }

    public void Dispose()
    {
        // Destroys the asset that owns every map and action this wrapper hands out.
        UnityEngine.Object.Destroy(asset);
    }

    public IEnumerator<InputAction> GetEnumerator()
    {
        // Enumerates the asset's actions across its maps.
        return asset.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    // VehicleControls
    private readonly InputActionMap m_VehicleControls;
    private readonly InputAction m_VehicleControls_EngineStartStop;
    private readonly InputAction m_VehicleControls_CruiseControl;
    /// <summary>
    /// A view that holds only the wrapper and reads its fields. Creating one on each access costs
    /// little, and the implicit operator lets it stand wherever an InputActionMap is expected.
    /// </summary>
    public struct VehicleControlsActions
    {
        private @VehicleInputActions m_Wrapper;
        public VehicleControlsActions(@VehicleInputActions wrapper) { m_Wrapper = wrapper; }
        public InputAction @EngineStartStop => m_Wrapper.m_VehicleControls_EngineStartStop;
        public InputAction @CruiseControl => m_Wrapper.m_VehicleControls_CruiseControl;
        public InputActionMap Get() { return m_Wrapper.m_VehicleControls; }
        /// <summary>
        /// Enabling or disabling acts on the whole map, so both actions change together.
        /// </summary>
        public void Enable() { Get().Enable(); }
        public void Disable() { Get().Disable(); }
        public bool enabled => Get().enabled;
        public static implicit operator InputActionMap(VehicleControlsActions set) { return set.Get(); }
    }
    public VehicleControlsActions @VehicleControls => new VehicleControlsActions(this);
}
