/*
 * Tracks how much fuel a tanker holds against a target amount, shows both as formatted weight
 * text, and lights an emissive lamp while the tanker is open, below its target and not full.
 * Changes to the target and fuel additions go out as ObserversRpc calls when multiplayer is
 * enabled and are applied locally otherwise. Both paths end in the private Internal methods, which
 * update the value, the text and the lamp. Holding a control is handled by a coroutine that steps
 * the target every 0.3 seconds. Awake must run before any lamp call, and SetStorageSize before
 * setting the target, since the clamp uses it.
 */
using System.Collections;
using FishNet;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using UnityEngine;

public class PlaneTanker : NetworkBehaviour
{
    [SerializeField] private TMPro.TextMeshPro inStorageText;
    [SerializeField] private TMPro.TextMeshPro wantedInStorageText;

    [SerializeField] private MeshRenderer lamp;
    /// <summary>
    /// Null until Awake creates it, so ToggleLamp cannot run before Awake.
    /// </summary>
    private MaterialPropertyBlock lampPB;

    private bool isOpen;

    private float storageSize;
    private float inStorage;
    private float wantedInStorage;

    /// <summary>
    /// The format string goes to float.ToString, and the displayed value is divided by
    /// textFormatDivider first.
    /// </summary>
    private string textFormat = "";
    private float textFormatDivider = 1;

    public void SetStorageSize(float size)
    {
        storageSize = size;
    }

    public void ToggleLamp(bool state)
    {
        // The lamp is lit at emissive intensity 10 and off at 0, on material slot 0 only.
        lampPB.SetFloat("_EmissiveIntensity", state ? 10 : 0);
        lamp.SetPropertyBlock(lampPB, 0);
    }

    public float InStorage
    {
        get { return inStorage; }
        set
        {
            inStorage = value;
            // The value is truncated to int before conversion, so 12.7 is shown as 12.
            inStorageText.text = TextFormatter(MetricsSystem.ConvertWeight((int)inStorage));
        }
    }

    public float WantedInStorage
    {
        get { return wantedInStorage; }
        set
        {
            // With storageSize 1000, 1200 becomes 1000 and -5 becomes 0; if storageSize was never
            // set, every target clamps to 0.
            float result = Mathf.Clamp(value, 0, storageSize);
            if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
            {
                ObserverRpcSyncWantedInStorage(result);
            }
            else
            {
                SetWantedInStorageInternal(result);
            }
        }
    }

    private void SetWantedInStorageInternal(float result)
    {
        wantedInStorage = result;
        if (wantedInStorageText != null)
        {
            wantedInStorageText.text = TextFormatter(MetricsSystem.ConvertWeight((int)wantedInStorage));
        }

        // The lamp stays off when the tanker is closed, already at the target, or full.
        ToggleLamp(isOpen && wantedInStorage > InStorage && InStorage < storageSize);
    }

    public void StartChangingWantedValue(int change)
    {
        // This also cancels every other coroutine on this behaviour, so only one changer runs at a
        // time.
        StopAllCoroutines();
        StartCoroutine(WantedValueChanger(change));
    }

    IEnumerator WantedValueChanger(int change)
    {
        while (true)
        {
            // The first step comes after a 0.3 s wait, so a change of 5 held for one second adds
            // 15.
            yield return new WaitForSeconds(0.3f);
            // Client-only instances skip the step but still refresh the lamp.
            if (!InstanceFinder.IsClientOnly)
                WantedInStorage += change;
            ToggleLamp(isOpen && wantedInStorage > InStorage && InStorage < storageSize);
        }
    }

    /// <summary>
    /// Add value to inStorage and return rest if there is some
    /// </summary>
    public float AddAndReturnRest(float value)
    {
        // With storageSize 100, InStorage 80 and value 30, the tanker fills to 100 and returns 10.
        if (InStorage + value - storageSize > 0)
        {
            value = InStorage + value - storageSize;
            InStorage = storageSize;
            return value;
        }

        InStorage += value;
        return 0;
    }

    public void AddWantedFuel(float value)
    {
        if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
        {
            ObserverRpcAddWantedFuel(value);
        }
        else
        {
            AddWantedFuelInternal(value);
        }
    }

    private void AddWantedFuelInternal(float value)
    {
        // Fuel is added only while below the target, and the result is capped at it: with target
        // 50, InStorage 45 and value 10, it ends at 50.
        if (InStorage < wantedInStorage)
        {
            InStorage += value;

            if (InStorage > wantedInStorage)
            {
                InStorage = wantedInStorage;
            }

            ToggleLamp(isOpen && wantedInStorage > InStorage && InStorage < storageSize);
        }
    }

    [ObserversRpc]
    private void ObserverRpcAddWantedFuel(float value)
    {
        AddWantedFuelInternal(value);
    }

    [ObserversRpc]
    private void ObserverRpcSyncWantedInStorage(float value)
    {
        SetWantedInStorageInternal(value);
    }

    public bool IsOpen
    {
        get { return isOpen; }
        set
        {
            isOpen = value;
            ToggleLamp(isOpen && wantedInStorage > InStorage && InStorage < storageSize);
        }
    }

    /// <summary>
    /// Unlike the lamp condition, this ignores isOpen and capacity.
    /// </summary>
    public bool WantFuel { get { return wantedInStorage > InStorage; } }

    public float GetStorageSize()
    {
        return storageSize;
    }

    public float GetInStorage()
    {
        return inStorage;
    }

    public void SetInStorageText(string text)
    {
        // This text is replaced the next time InStorage is set or UpdateTextValue runs.
        inStorageText.text = text;
    }

    private string TextFormatter(float value)
    {
        if (textFormatDivider == 0)
        {
            // A zero divider is reset to 1 for good, not just for this call.
            textFormatDivider = 1;
        }

        value /= textFormatDivider;
        return value.ToString(textFormat);
    }

    public void SetTextFormat(string format, float divider)
    {
        textFormat = format;
        textFormatDivider = divider;
    }

    public void UpdateTextValue()
    {
        inStorageText.text = TextFormatter(MetricsSystem.ConvertWeight((int)inStorage));
    }

    public override void Awake()
    {
        lampPB = new MaterialPropertyBlock();
        // The existing block is read first so that other material properties survive, then the
        // lamp starts off.
        lamp.GetPropertyBlock(lampPB, 0);
        ToggleLamp(false);
    }
}
