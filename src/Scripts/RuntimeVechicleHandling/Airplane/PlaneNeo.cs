/*
 * Plane variant with a second fuel panel on the wing, which has its own interaction, animation,
 * sound and close event, plus a TankerManagerNeo. IsFuelFlapOpened reports true if either panel is
 * open. Opening the main panel initializes the tanker manager. While the tanker is on, the main
 * panel is blocked from toggling. Opening the wing panel activates connectFuelInteraction, and the
 * wing interaction is only allowed while that interaction is inactive. Animation events sent to
 * ReceiveAnimationEvent lock and unlock the wing panel during its animation.
 */
using System;
using static Enums;
using OperationStage = Enums.OperationStage;
using FishNet.Managing;
using JalroRen.Scenarios;
using JalroRen.UI;
using UnityEngine;
using UnityEngine.InputSystem;
using JalroRen.Vehicles;

public class PlaneNeo : Plane
{
    /// <summary>
    /// Raised last in the wing panel close handler, after state, animation and audio are updated.
    /// </summary>
    public event Action<Plane> OnFuelPanelNeoWingClosed;

    [SerializeField] private Animation? fuelPanelNeoWingAnimation;

    [SerializeField] private AnimationClip? fuelPanelNeoWingOpenAnimation;

    [SerializeField] private AnimationClip? fuelPanelNeoWingCloseAnimation;
    
    [SerializeField] private TankerManagerNeo tankerManagerNeo;
    
    [field: SerializeField]
    public PlaneFuelPanel PlaneFuelPanelNeoWing { get; private set; }

    [SerializeField] private ToggleInteraction fuelPanelNeoWingInteraction;

    /// <summary>
    /// Set and cleared by the wing panel animation events. While it is true, FuelPanelWingCondition
    /// refuses with a wait popup.
    /// </summary>
    private bool isFuelPanelWingAnimationInProgress;

    /// <summary>
    /// Tracked separately from PlaneFuelPanel.IsOpen because the wing panel has its own state.
    /// </summary>
    private bool isWingFuelPanelOpen;

    /// <summary>
    /// For example, main panel closed and wing panel open gives true. Both must be closed for
    /// false.
    /// </summary>
    public override bool IsFuelFlapOpened => PlaneFuelPanel.IsOpen.Value || isWingFuelPanelOpen;

    public TankerManagerNeo GetTankerManager()
    {
        return tankerManagerNeo;
    }

    /// <summary>
    /// The base runs first. The null-conditional calls let planes without a wing interaction skip
    /// the wing wiring.
    /// </summary>
    public override void Initialize(JalroRen.PathsTool.Point currentPoint, PlaneEngineState planeEngineState)
    {
        base.Initialize(currentPoint ,planeEngineState);

        fuelPanelNeoWingInteraction?.SetOpenAction(FuelPanelNeoWingOpen);
        fuelPanelNeoWingInteraction?.SetCloseAction(FuelPanelNeoWingClose);
        fuelPanelNeoWingInteraction?.SetCondition(FuelPanelWingCondition);
    }

    /// <summary>
    /// Opening the wing panel makes the fuel connection interaction available. It then plays the
    /// open clip and sound at the interaction's position.
    /// </summary>
    private void FuelPanelNeoWingOpen(Character character, Interactable.ForceInteractionData forceInteractionData)
    {
        isWingFuelPanelOpen = true;
        connectFuelInteraction.gameObject.SetActive(true);
        PlaneFuelPanelNeoWing.Open();

        fuelPanelNeoWingAnimation.clip = fuelPanelNeoWingOpenAnimation;
        fuelPanelNeoWingAnimation.Play();
        
        planeAudio.FuelFlapWingOpenEvent(fuelPanelNeoWingInteraction.transform);
    }

    /// <summary>
    /// Goes through the interaction's forced open rather than the handler directly.
    /// </summary>
    public void FuelPanelNeoWingOpen()
    {
        fuelPanelNeoWingInteraction.ForceInteractionOpen(Enums.Interaction.First ,default);
    }

    /// <summary>
    /// If no wing fuel panel is assigned, the handler returns before changing any state. It sends
    /// the same Fuel_PanelClose scenario event as the main panel.
    /// </summary>
    private void FuelPanelNeoWingClose(Character character, Interactable.ForceInteractionData forceInteractionData)
    {
        if (PlaneFuelPanelNeoWing == null)
        {
            return;
        }
        
        isWingFuelPanelOpen = false;
        connectFuelInteraction.gameObject.SetActive(false);
        PlaneFuelPanelNeoWing.Close();
        
        ScenarioSystem.GetInstance().SendEvent(this, OperationStage.Fuel_PanelClose, null);

        fuelPanelNeoWingAnimation.clip = fuelPanelNeoWingCloseAnimation;
        fuelPanelNeoWingAnimation.Play();

        planeAudio.FuelFlapWingCloseEvent(fuelPanelNeoWingInteraction.transform);
        
        OnFuelPanelNeoWingClosed?.Invoke(this);
    }

    /// <summary>
    /// Checks run in order, and the first failure wins. A held pickup, a disabled toggle or a panel
    /// in use refuse silently. A running animation or a tanker that is still on refuse with a
    /// popup.
    /// </summary>
    protected override bool FuelPanelCondition(Character character)
    {
        if (character.HasPickupObject())
        {
            return false;
        }

        if (!canFuelPanelBeToggled)
        {
            return false;
        }

        if (isUsePanelInUse)
        {
            return false;
        }

        if (isFuelPanelAnimationInProgress)
        {
            InteractionPopupsManager.Instance.ShowPopup(PopUpText.WAIT_FOR_ANIMATION_FINISH.ToString(), 2);
            return false;
        }

        if (tankerManagerNeo.IsOn)
        {
            InteractionPopupsManager.Instance.ShowPopup(PopUpText.ALL_FUEL_SWITCHES_MUST_BE_CLOSED.ToString(), 2);
            return false;
        }

        return true;
    }
    
    /// <summary>
    /// Refuses while something is carried or the wing animation runs. Otherwise the toggle is
    /// allowed only when connectFuelInteraction is inactive.
    /// </summary>
    private bool FuelPanelWingCondition(Character character)
    {
        if (character.HasPickupObject())
        {
            return false;
        }

        if (isFuelPanelWingAnimationInProgress)
        {
            InteractionPopupsManager.Instance.ShowPopup(PopUpText.WAIT_FOR_ANIMATION_FINISH.ToString(), 2);
            return false;
        }

        if (!connectFuelInteraction.IsActive())
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Replaces the base behaviour without calling it. The tanker manager is initialized after the
    /// panel, light, animation and sound are set.
    /// </summary>
    protected override void FuelPanelOpen(Character character, Interactable.ForceInteractionData forceInteractionData)
    {
        usePanelInteraction.gameObject.SetActive(true);
        
        PlaneFuelPanel.Open();

        fuelPanelLight.SwitchLightManual(true);
        
        fuelPanelAnimation.clip = fuelPanelOpenAnimation;

        fuelPanelAnimation.Play();
        
        planeAudio.FuelFlapOpenEvent(fuelPanelInteraction.transform);

        tankerManagerNeo.Initialize();
    }

    /// <summary>
    /// Mirrors FuelPanelOpen in reverse and ends with OnPanelClose.
    /// </summary>
    protected override void FuelPanelClose(Character character, Interactable.ForceInteractionData forceInteractionData)
    {
        usePanelInteraction.gameObject.SetActive(false);
        
        PlaneFuelPanel.Close();
        
        fuelPanelLight.SwitchLightManual(false);

        ScenarioSystem.GetInstance().SendEvent(this, OperationStage.Fuel_PanelClose, null);

        fuelPanelAnimation.clip = fuelPanelCloseAnimation;

        fuelPanelAnimation.Play();

        planeAudio.FuelFlapCloseEvent(fuelPanelInteraction.transform);

        OnPanelClose();
    }

    /// <summary>
    /// The tanker's storage is refreshed after the base has applied the fuel change.
    /// </summary>
    public override void AddFuel(float value)
    {
        base.AddFuel(value);
        
        tankerManagerNeo.UpdateFuelInStorage();
    }

    /// <summary>
    /// The exposure fade runs only when a character opened the panel. Forced opens with a null
    /// character skip it.
    /// </summary>
    protected override void UsePanelOpen(Character character, Interactable.ForceInteractionData forceInteractionData)
    {
        base.UsePanelOpen(character, forceInteractionData);

        if (character != null)
        {
            JalroRen.Graphics.VolumeController.FadeExposure(0.1f, 0);
        }
    }

    /// <summary>
    /// Exposure is reset on every close, whether or not a fade ran on open.
    /// </summary>
    protected override void UsePanelClose(InputAction.CallbackContext context)
    {
        base.UsePanelClose(context);
        JalroRen.Graphics.VolumeController.ResetExposure(0);
    }

    /// <summary>
    /// The base handles its own events first. Only the two wing events are handled here.
    /// </summary>
    public override void ReceiveAnimationEvent(Enums.AnimationEvent eventName)
    {
        base.ReceiveAnimationEvent(eventName);

        switch (eventName)
        {
            
            case Enums.AnimationEvent.PlaneFuelPanelWingEnableInteraction:
                isFuelPanelWingAnimationInProgress = false;
                break;
            
            case Enums.AnimationEvent.PlaneFuelPanelWingDisableInteraction:
                isFuelPanelWingAnimationInProgress = true;
                break;
        }
    }
}
