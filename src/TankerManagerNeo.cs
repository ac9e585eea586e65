/*
 * Drives a refuelling panel that splits a requested fuel total across two wing tankers and a
 * central tanker, and mirrors their state on text displays and lamps. Initialize wires the power
 * switch, a guarded mode switch, a decrease/increase switch and two timed test positions as
 * interaction callbacks, most with a condition method that can refuse and show a popup. Every
 * target change goes through WantedInStorage, which clamps the value, updates the text and, on the
 * server only, divides it among the tankers. The ramp coroutine runs on the server and sends each
 * new target to observers by RPC. Open state is held by the tankers and re-read through IsOpen.
 */
using UnityEngine;
using System.Collections.Generic;
using JalroRen.UI;
using System.Collections;
using TMPro;
using FishNet;
using FishNet.Connection;
using FishNet.Object;

public class TankerManagerNeo : NetworkBehaviour
{
    [SerializeField] private PlaneTanker centralTanker;
    [SerializeField] private PlaneTanker wingRightTanker;
    [SerializeField] private PlaneTanker wingLeftTanker;

    [Space]
    [SerializeField] private TextMeshPro wantedFuelText;
    [SerializeField] private TextMeshPro inStorageFuelText;

    [Space]
    [SerializeField] private MeshRenderer lampMode;
    [SerializeField] private MeshRenderer lampEnd;
    /// <summary>
    /// Shared by both lamps: ToggleModeLamp and ToggleEndLamp each set its emissive value and then
    /// apply it to their own renderer.
    /// </summary>
    private MaterialPropertyBlock lampPB;

    [Space]
    [SerializeField] private SwitchVisualization buttonBlockerVisual;
    [SerializeField] private ToggleInteraction buttonBlockerInteraction;
    [SerializeField] private SwitchVisualization buttonModeVisual;
    [SerializeField] private ToggleInteraction buttonModeInteraction;
    [SerializeField] private SwitchVisualization buttonDecIncVisual;
    [SerializeField] private SingleInteraction buttonDecIncItnteractionLeft;
    [SerializeField] private SingleInteraction buttonDecIncItnteractionRight;
    [SerializeField] private SwitchVisualization buttonPowerVisual;
    [SerializeField] private ToggleInteraction buttonPowerInteraction;
    [SerializeField] private SwitchVisualization buttonTestVisual;
    [SerializeField] private SingleInteraction buttonTest1Interaction;
    [SerializeField] private SingleInteraction buttonTest2Interaction;

    /// <summary>
    /// isOn gates every condition method and UpdateFuelInStorage; inTestMode is true while either
    /// test position runs, and test1On/test2On tell which one.
    /// </summary>
    private bool isOn = false;
    private bool buttonDecIncIsActive = false;
    private bool inTestMode = false;
    private bool test1On = false;
    private bool test2On = false;

    [Space]
    [SerializeField] protected PlaneAudio planeAudio;
    /// <summary>
    /// Handle of the running ramp coroutine, kept so StopChangingWantedValue can stop it; it is not
    /// cleared afterwards.
    /// </summary>
    private IEnumerator wantedFuelAddingCor;
    private IEnumerator test1BtnCoroutine;
    private IEnumerator test2BtnCoroutine;

    /// <summary>
    /// Amount added or removed per 0.2 s ramp tick, so holding the switch changes the target by 500
    /// per second.
    /// </summary>
    private const int StepValue = 100;
    private float inStorage;
    private float wantedInStorage;
    private bool isOpen;

    public bool IsOn
    {
        get { return isOn; }
    }
    public bool IsTest1On
    {
        get { return test1On; }
    }
    public bool IsTest2On
    {
        get { return test2On; }
    }
    public float InStorage
    {
        // Reading recomputes the tanker total and caches it in the field, so the getter reflects
        // the tankers rather than the last value written.
        get { return inStorage = GetFuelInStorage(); }
        set
        {
            // Equal values return early, so text and lamps react only to real changes; callers
            // that need the text redrawn anyway write it themselves, as TurnOnPanel does.
            if (inStorage == value)
                return;

            inStorage = value;

            // Skipped in test mode so the "8.88" test pattern stays on the display.
            if (!inTestMode)
                inStorageFuelText.text = MetricsSystem.ConvertWeight(inStorage / 1000).ToString("0.0");

            // The mode lamp is lit while tankers are open and the total is still below the target,
            // e.g. target 3000 with 2800 stored lights it, and 3000 stored darkens it.
            ToggleModeLamp(isOpen && WantedInStorage > GetFuelInStorage());

            // A zero target never lights the end lamp; otherwise reaching the target lights it and
            // EndLampCoroutine switches it off after 3 s.
            if (inStorage >= WantedInStorage && WantedInStorage != 0)
            {
                ToggleEndLamp(true);

                StartCoroutine(EndLampCoroutine());
            }

        }
    }
    public float WantedInStorage
    {
        get { return wantedInStorage; }
        set
        {
            if (wantedInStorage == value)
                return;

            // Clamped to 0..StoragesSize(): with a capacity of 9000, setting 9100 stores 9000 and
            // setting -100 stores 0.
            if (value > StoragesSize())
                wantedInStorage = StoragesSize();
            else if (value < 0)
                wantedInStorage = 0;
            else
                wantedInStorage = value;

            // Shown divided by 1000 and passed through MetricsSystem.ConvertWeight, e.g. a target
            // of 3000 formats ConvertWeight(3) to one decimal.
            wantedFuelText.text = MetricsSystem.ConvertWeight(wantedInStorage / 1000).ToString("0.0");

            // Runs on every real change, so each ramp tick redistributes the whole target across
            // the tankers.
            AddWantedFuelValueToStorages(wantedInStorage);
        }
    }
    public bool IsOpen 
    { 
        // Recomputed from the tankers on each read, so it is true when any one of them is open,
        // whatever the cached field held.
        get { return isOpen = CheckIsOpen(); }
        set 
        { 
            isOpen = value;
            // Writing pushes the same state to all three tankers, opening or closing them
            // together.
            centralTanker.IsOpen = value;
            wingLeftTanker.IsOpen = value;
            wingRightTanker.IsOpen = value;
        }
    }
    public bool WantFuel
    {
        // Compares against the cached inStorage field, so it is only as current as the last
        // InStorage read or write.
        get { return WantedInStorage > inStorage; }
    }

    public override void Awake()
    {
        Initialize();
    }

    public void Initialize()
    {
        // Reads lampMode's existing block first so its other properties are kept when the lamps
        // apply it.
        lampPB = new MaterialPropertyBlock();
        lampMode.GetPropertyBlock(lampPB);
        ToggleModeLamp(false);
        // Does nothing here because isOn is still false; the totals are first read when the panel
        // is powered.
        UpdateFuelInStorage();
        SetAllTexts("");
        wingRightTanker.SetTextFormat("0.00", 1000);
        wingLeftTanker.SetTextFormat("0.00", 1000);
        centralTanker.SetTextFormat("0.00", 1000);

        // Conditions are registered next to the click actions; each returns false, sometimes with
        // a popup, when the panel state does not allow that switch.
        buttonBlockerInteraction.SetOpenClickAction(OpenModeButtonBlocker);
        buttonBlockerInteraction.SetCloseClickAction(CloseModeButtonBlocker);

        buttonModeInteraction.SetOpenClickAction(ModeButtonOn);
        buttonModeInteraction.SetCloseClickAction(ModeButtonOff);
        buttonModeInteraction.SetCondition(ModeButtonCondition);

        buttonDecIncItnteractionLeft.SetClickAction(ButtonDecIncInteractionLeft);
        buttonDecIncItnteractionLeft.SetCondition(ButtonDecIncInteractionLeftCondition);

        buttonDecIncItnteractionRight.SetClickAction(ButtonDecIncInteractionRight);
        buttonDecIncItnteractionRight.SetCondition(ButtonDecIncInteractionRightCondition);

        buttonPowerInteraction.SetOpenClickAction(TurnOnPanel);
        buttonPowerInteraction.SetCloseClickAction(TurnOffPanel);

        buttonTest1Interaction.SetClickAction(TurnOnTest1);
        buttonTest1Interaction.SetCondition(TurnOnTest1Condition);

        buttonTest2Interaction.SetClickAction(TurnOnTest2);
        buttonTest2Interaction.SetCondition(TurnOnTest2Condition);
    }

    private void TurnOnPanel(Character character, Interactable.ForceInteractionData forceInteractionData)
    {
        isOn = true;
        // The setter refreshes the lamps; the next line writes the text again because the setter
        // returns early when the total has not changed.
        InStorage = GetFuelInStorage();
        inStorageFuelText.text = MetricsSystem.ConvertWeight(inStorage / 1000).ToString("0.0");
        buttonPowerVisual.TurnOn();
        wingRightTanker.UpdateTextValue();
        wingLeftTanker.UpdateTextValue();
        centralTanker.UpdateTextValue();

        planeAudio.FuelPanelToggleClickEvent(buttonPowerVisual.transform);
    }
    private void TurnOffPanel(Character character, Interactable.ForceInteractionData forceInteractionData)
    {
        // Any test is ended first so its timer, lamps and test text are dealt with before the
        // panel is cleared.
        if (inTestMode)
        {
            TurnOffTest1();
            TurnOffTest2();
        }
        // Set before SetAllTexts so the "0.0" written by the setter is then blanked; on the server
        // this also zeroes every tanker target.
        WantedInStorage = 0;
        SetAllTexts("");
        isOn = false;
        ToggleModeLamp(false);
        ToggleEndLamp(false);

        wingRightTanker.ToggleLamp(false);
        wingLeftTanker.ToggleLamp(false);
        centralTanker.ToggleLamp(false);

        // Closing the guard and centring the dec/inc switch also stops any running ramp, so no
        // switch is left engaged for the next power-up.
        buttonBlockerInteraction.ForceInteractionClose(Enums.Interaction.Click);
        ButtonDecIncInteractionNeutral();
        buttonBlockerInteraction.SetClickActive(false);
        buttonPowerVisual.TurnOff();
        IsOpen = false;

        planeAudio.FuelPanelToggleClickEvent(buttonPowerVisual.transform);
    }

    private void TurnOnTest1(Character character, Interactable.ForceInteractionData forceInteractionData)
    {
        inTestMode = true;
        test1On = true;
        // The handle is stored so TurnOffTest1 can stop the 4 s timer when the test is cancelled
        // early.
        test1BtnCoroutine = Test1ButtonCoroutine();
        StartCoroutine(test1BtnCoroutine);
        // Test 1 shows 8.88 on every display; InStorage skips its text update in test mode, so
        // this stays until TurnOffTest1.
        SetAllTexts("8.88");
        buttonTestVisual.TurnOff();

        planeAudio.FuelPanelToggleClickEvent(buttonTestVisual.transform);
    }
    private bool TurnOnTest1Condition(Character character)
    {
        // A test needs the panel powered, every tanker closed and no test already running; an
        // engaged dec/inc switch also refuses it, with a popup.
        if (!isOn || IsOpen || inTestMode)
            return false;

        if (buttonDecIncIsActive)
        {
            InteractionPopupsManager.Instance.ShowPopup(Enums.PopUpText.ALL_FUEL_SWITCHES_MUST_BE_CLOSED.ToString(), 2);
            return false;
        }

        return true;
    }

    private void TurnOffTest1()
    {
        if (!inTestMode)
            return;

        inTestMode = false;
        test1On = false;
        if (test1BtnCoroutine != null)
        {
            StopCoroutine(test1BtnCoroutine);
            test1BtnCoroutine = null;
        }

        buttonPowerInteraction.ForceInteractionOpen(Enums.Interaction.Click);
        buttonTestVisual.TurnCenterPosition();
        // Totals and the target readout are rewritten from live values to replace the 8.88
        // pattern.
        InStorage = GetFuelInStorage();
        wingRightTanker.UpdateTextValue();
        wingLeftTanker.UpdateTextValue();
        centralTanker.UpdateTextValue();
        wantedFuelText.text = MetricsSystem.ConvertWeight(WantedInStorage / 1000).ToString("0.0");
    }

    private void TurnOnTest2(Character character, Interactable.ForceInteractionData forceInteractionData)
    {

        inTestMode = true;
        test2On = true;
        test2BtnCoroutine = Test2ButtonCoroutine();
        StartCoroutine(test2BtnCoroutine);
        // Test 2 lights the mode and end lamps and each tanker's lamp until TurnOffTest2 darkens
        // them.
        ToggleModeLamp(true);
        ToggleEndLamp(true);

        wingRightTanker.ToggleLamp(true);
        wingLeftTanker.ToggleLamp(true);
        centralTanker.ToggleLamp(true);

        buttonTestVisual.TurnOn();

        planeAudio.FuelPanelToggleClickEvent(buttonTestVisual.transform);
    }
    private bool TurnOnTest2Condition(Character character)
    {
        // Same rules as TurnOnTest1Condition.
        if (!isOn || IsOpen || inTestMode)
            return false;

        if (buttonDecIncIsActive)
        {
            InteractionPopupsManager.Instance.ShowPopup(Enums.PopUpText.ALL_FUEL_SWITCHES_MUST_BE_CLOSED.ToString(), 2);
            return false;
        }

        return true;
    }
    
    private void TurnOffTest2()
    {
        if (!inTestMode)
            return;

        inTestMode = false;
        test2On = false;
        if (test2BtnCoroutine != null)
        {
            StopCoroutine(test2BtnCoroutine);
            test2BtnCoroutine = null;
        }

        buttonPowerInteraction.ForceInteractionOpen(Enums.Interaction.Click);
        buttonTestVisual.TurnCenterPosition();

        ToggleModeLamp(false);
        ToggleEndLamp(false);

        wingRightTanker.ToggleLamp(false);
        wingLeftTanker.ToggleLamp(false);
        centralTanker.ToggleLamp(false);
    }

    private void OpenModeButtonBlocker(Character character, Interactable.ForceInteractionData forceInteractionData)
    {
        buttonBlockerVisual.TurnOn();
        // The mode switch can only be reached while the blocker guard is open.
        buttonModeInteraction.gameObject.SetActive(true);

        planeAudio.FuelPanelToggleBlockerClickEvent(buttonBlockerVisual.transform);
    }
    private void CloseModeButtonBlocker(Character character, Interactable.ForceInteractionData forceInteractionData)
    {
        // Closing the guard also forces the mode switch closed and centred before hiding it.
        buttonModeInteraction.ForceInteractionClose(Enums.Interaction.Click);
        buttonModeVisual.TurnCenterPosition();
        buttonBlockerVisual.TurnOff();
        buttonModeInteraction.gameObject.SetActive(false);

        planeAudio.FuelPanelToggleBlockerClickEvent(buttonBlockerVisual.transform);
    }

    private void ModeButtonOn(Character character, Interactable.ForceInteractionData forceInteractionData)
    {
        // Switching the mode on cancels whichever test is running, chosen by test1On.
        if (inTestMode)
        {
            if (test1On)
                TurnOffTest1();
            else
                TurnOffTest2();
        }

        buttonModeVisual.TurnOn();
        // Opens all tankers; later InStorage changes then light the mode lamp while the total is
        // below the target.
        IsOpen = true;

        planeAudio.FuelPanelToggleClickEvent(buttonModeVisual.transform);
    }
    private void ModeButtonOff(Character character, Interactable.ForceInteractionData forceInteractionData)
    {
        buttonModeVisual.TurnOff();
        IsOpen = false;
        // Darkened directly, because InStorage only re-evaluates the lamp when the total changes.
        ToggleModeLamp(false);

        planeAudio.FuelPanelToggleClickEvent(buttonModeVisual.transform);
    }
    private bool ModeButtonCondition(Character character)
    {
        if (!isOn)
            return false;

        // While the mode switch is not active, an engaged dec/inc switch refuses it with a popup.
        if (!buttonModeInteraction.IsActive() && buttonDecIncIsActive)
        {
            InteractionPopupsManager.Instance.ShowPopup(Enums.PopUpText.ALL_FUEL_SWITCHES_MUST_BE_CLOSED.ToString(), 2);
            return false;
        }

        return true;
    }

    private void ButtonDecIncInteractionLeft(Character character, Interactable.ForceInteractionData forceInteractionData)
    {
        // A second click on either side returns the switch to neutral and stops the ramp instead
        // of reversing it.
        if (buttonDecIncIsActive)
        {
            ButtonDecIncInteractionNeutral();
            planeAudio.SwitchesEvent(buttonDecIncVisual.transform);
            return;
        }

        if (inTestMode)
        {
            if (test1On)
                TurnOffTest1();
            else
                TurnOffTest2();
        }

        buttonDecIncIsActive = true;
        // Starts a server-side ramp that lowers the target by 100 every 0.2 s; the right side uses
        // +100.
        StartChangingWantedValue(-StepValue);
        buttonDecIncVisual.TurnOff();

        planeAudio.SwitchesEvent(buttonDecIncVisual.transform);
    }
    private bool ButtonDecIncInteractionLeftCondition(Character character)
    {
        if (!isOn)
            return false;

        // The target can only be changed while every tanker is closed.
        if (IsOpen)
        {
            InteractionPopupsManager.Instance.ShowPopup(Enums.PopUpText.ALL_FUEL_SWITCHES_MUST_BE_CLOSED.ToString(), 2);
            return false;
        }

        return true;
    }

    private void ButtonDecIncInteractionRight(Character character, Interactable.ForceInteractionData forceInteractionData)
    {
        if (buttonDecIncIsActive)
        {
            ButtonDecIncInteractionNeutral();
            planeAudio.SwitchesEvent(buttonDecIncVisual.transform);
            return;
        }

        if (inTestMode)
        {
            if (test1On)
                TurnOffTest1();
            else
                TurnOffTest2();
        }

        buttonDecIncIsActive = true;
        StartChangingWantedValue(StepValue);
        buttonDecIncVisual.TurnOn();

        planeAudio.SwitchesEvent(buttonDecIncVisual.transform);
    }
    private bool ButtonDecIncInteractionRightCondition(Character character)
    {
        if (!isOn)
            return false;

        if (IsOpen)
        {
            InteractionPopupsManager.Instance.ShowPopup(Enums.PopUpText.ALL_FUEL_SWITCHES_MUST_BE_CLOSED.ToString(), 2);
            return false;
        }

        return true;
    }

    private void ButtonDecIncInteractionNeutral()
    {
        // Stopping the ramp keeps the target at its last ramped value.
        StopChangingWantedValue();
        buttonDecIncVisual.TurnCenterPosition();
        buttonDecIncIsActive = false;
    }

    private IEnumerator Test1ButtonCoroutine()
    {
        // After 4 s the test ends on its own with a click sound, and the handle is cleared so a
        // finished coroutine is not stopped later.
        yield return new WaitForSeconds(4);
        TurnOffTest1();

        planeAudio.FuelPanelToggleClickEvent(buttonTestVisual.transform);

        test1BtnCoroutine = null;
    }
    private IEnumerator Test2ButtonCoroutine()
    {
        yield return new WaitForSeconds(4);
        TurnOffTest2();

        planeAudio.FuelPanelToggleClickEvent(buttonTestVisual.transform);

        test2BtnCoroutine = null;
    }

    private void AddWantedFuelValueToStorages(float value)
    {
        // Only the server or host sets tanker targets; clients receive the displayed value through
        // the RPC.
        if (InstanceFinder.IsClientOnly)
            return;

        // The wings are filled first, half each. With wings of 2000 each, a target of 3000 gives
        // 1500 per wing and 0 central, and 6000 gives 2000 per wing and 2000 central.
        if (value <= wingLeftTanker.GetStorageSize() + wingRightTanker.GetStorageSize())
        {
            wingLeftTanker.WantedInStorage = value / 2;
            wingRightTanker.WantedInStorage = value / 2;
            centralTanker.WantedInStorage = 0;
        }
        else
        {
            wingLeftTanker.WantedInStorage = wingLeftTanker.GetStorageSize();
            wingRightTanker.WantedInStorage = wingRightTanker.GetStorageSize();
            centralTanker.WantedInStorage = value - (wingLeftTanker.GetStorageSize() + wingRightTanker.GetStorageSize());
        }
    }

    public void StartChangingWantedValue(int value)
    {
        // Ramps run only on the server or host, whose ticks are then broadcast.
        if (InstanceFinder.IsClientOnly)
            return;

        wantedFuelAddingCor = WantedFuelAddingCoroutine(value);
        StartCoroutine(wantedFuelAddingCor);
    }
    public void StopChangingWantedValue()
    {
        if (InstanceFinder.IsClientOnly)
            return;

        if (wantedFuelAddingCor != null)
            StopCoroutine(wantedFuelAddingCor);
    }
    private IEnumerator WantedFuelAddingCoroutine(int value)
    {
        if (InstanceFinder.IsClientOnly)
            yield break;

        bool addingFuel = true;
        while (addingFuel)
        {
            // Each tick shifts the target by value through the clamping setter and then sends the
            // result to observers.
            yield return new WaitForSeconds(0.2f);
            WantedInStorage += value;
            if (WantedInStorage > StoragesSize())
            {
                WantedInStorage = StoragesSize();
                addingFuel = false;
            }

            ObserverRpcSyncWantedInStorage(WantedInStorage);
        }
    }

    private IEnumerator EndLampCoroutine()
    {
        // Runs after InStorage reaches a nonzero target and turns the end lamp off after 3 s.
        yield return new WaitForSeconds(3);

        ToggleEndLamp(false);
    }

    private void ToggleModeLamp(bool state)
    {
        // An emissive intensity of 10 lights the lamp and 0 darkens it.
        lampPB.SetFloat("_EmissiveIntensity", state ? 10 : 0);
        lampMode.SetPropertyBlock(lampPB);
    }
    private void ToggleEndLamp(bool state)
    {
        lampPB.SetFloat("_EmissiveIntensity", state ? 10 : 0);
        lampEnd.SetPropertyBlock(lampPB);
    }

    public void UpdateFuelInStorage()
    {
        // Refreshes only while powered, so the displays stay blank while the panel is off.
        if (!isOn)
            return;

        InStorage = GetFuelInStorage();
    }
    public void SetAllTexts(string text)
    {
        inStorageFuelText.text = text;
        wantedFuelText.text = text ;
        wingRightTanker.SetInStorageText(text);
        wingLeftTanker.SetInStorageText(text);
        centralTanker.SetInStorageText(text);
    }

    private float StoragesSize()
    {
        // Total capacity, used to clamp the target and the ramp.
        return 0
            + wingLeftTanker.GetStorageSize()
            + wingRightTanker.GetStorageSize()
            + centralTanker.GetStorageSize();
    }
    private float GetFuelInStorage()
    {
        return 0
            + wingLeftTanker.InStorage
            + wingRightTanker.InStorage
            + centralTanker.InStorage;
    }
    public bool CheckIsOpen()
    {
        // True as soon as any tanker reports open.
        if (centralTanker.IsOpen)
            return true;

        if (wingRightTanker.IsOpen)
            return true;

        if (wingLeftTanker.IsOpen)
            return true;

        return false;
    }

    /// <summary>
    /// Runs on observers, where the setter updates the target text; on client-only instances the
    /// tanker split is skipped.
    /// </summary>
    [ObserversRpc]
    private void ObserverRpcSyncWantedInStorage(float value)
    {
        WantedInStorage = value;
    }
}
