/*
 * Holds the Inspector-assigned lamps, gauges and buttons of a panel and exposes them to other code
 * as read-only properties. Initialize puts the panel into its starting state by zeroing every
 * gauge pointer that is assigned, then latching the battery and DC output stop buttons in the
 * pressed position. It is virtual so derived panels can extend that reset.
 */
using UnityEngine;

public class GPUPanel : MonoBehaviour
{
    [field: SerializeField] public Lamp EnginePowerOnLamp { get; private set; }
    [field: SerializeField] public Lamp DCOnLamp { get; private set; }
    [field: SerializeField] public Lamp VoltLowLamp { get; private set; }

    [field: SerializeField] public PanelClock VoltsClock { get; private set; }
    [field: SerializeField] public PanelClock OilClock { get; private set; }
    [field: SerializeField] public PanelClock TemperatureClock { get; private set; }
    [field: SerializeField] public PanelClock RpmClock { get; private set; }
    [field: SerializeField] public PanelClock FuelClock { get; private set; }

    [field: SerializeField] public ButtonVisualization RunButton { get; private set; }
    [field: SerializeField] public ButtonVisualization BatteryStartBtn { get; private set; }
    [field: SerializeField] public ButtonVisualization BatteryStopBtn { get; private set; }
    [field: SerializeField] public ButtonVisualization EngineStartBtn { get; private set; }
    [field: SerializeField] public ButtonVisualization DCOutputStartBtn { get; private set; }
    [field: SerializeField] public ButtonVisualization DCOutputStopBtn { get; private set; }
    [field: SerializeField] public ButtonVisualization DCOutputStartBtn1 { get; private set; }
    [field: SerializeField] public ButtonVisualization DCOutputStopBtn1 { get; private set; }
    [field: SerializeField] public ButtonVisualization EmergencyStopButton { get; private set; }

    public virtual void Initialize()
    {
        // Null-conditional calls let a panel leave any gauge unassigned without breaking the
        // reset.
        VoltsClock?.UpdatePointer(0f);
        OilClock?.UpdatePointer(0f);
        TemperatureClock?.UpdatePointer(0f);
        RpmClock?.UpdatePointer(0f);
        FuelClock?.UpdatePointer(0f);

        // These two buttons have no null check, so both must be assigned or Initialize throws
        // after the gauges are already zeroed.
        BatteryStopBtn.PushAndStay();
        DCOutputStopBtn.PushAndStay();
    }
}
