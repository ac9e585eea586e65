/*
 * Global registry of named boolean flags, each stored in a private Flag that invokes its callbacks
 * on every assignment, even when the value does not change. The static constructor creates one
 * Flag for each listed FlagName before any member runs. SetFlag, GetFlag and the callback methods
 * index the dictionary directly, so a name missing from that list throws KeyNotFoundException.
 * ClearFlags sets a subset back to false, which notifies listeners.
 */
using System.Collections.Generic;
using System;

public static class FlagsManager
{
    private class Flag
    {
        private bool value;
        public bool Value 
        { 
            get { return value; } 
            set 
            {
                this.value = value;
                // The initial no-op delegate keeps onChange non-null, so this call works with no
                // listeners registered.
                onChange(value);
            } 
        }

        public void RegisterCallback(Action<bool> action)
        {
            // Removing before adding means that registering the same delegate twice still leaves
            // only one copy in the invocation list.
            onChange -= action;
            onChange += action;
        }

        public void UnregisterCallback(Action<bool> action)
        {
            onChange -= action;
        }

        private Action<bool> onChange = (a) => { };
    }

    private static Dictionary<FlagName, Flag> flags;

    public static void SetFlag(FlagName flagName, bool value)
    {
        flags[flagName].Value = value;
    }

    public static bool GetFlag(FlagName flagName)
    {
        return flags[flagName].Value;
    }

    public static void RegisterCallback(FlagName flagName, Action<bool> action)
    {
        flags[flagName].RegisterCallback(action);
    }

    public static void UnregisterCallback(FlagName flagName, Action<bool> action)
    {
        flags[flagName].UnregisterCallback(action);
    }

    static FlagsManager()
    {
        flags = new Dictionary<FlagName, Flag>
        {
            { FlagName.PlayerInPilotNonVisibleArea, new Flag() },
            { FlagName.PlayerTooFarFromPlane, new Flag() },
            { FlagName.PlayerInMarhallModeEnterZone, new Flag() },
            { FlagName.PlayerInMarhallMode, new Flag() },
            { FlagName.PlayerIsCarringObject, new Flag() },
            { FlagName.PlayerInVehicle, new Flag() },
            { FlagName.Multiplayer, new Flag() },
            { FlagName.IsHost, new Flag() },
            { FlagName.Tutorial, new Flag() },
            { FlagName.InteractionsInactive, new Flag() },
        };
    }

    public static void ClearFlags()
    {
        // Multiplayer, IsHost and Tutorial are not reset here.
        SetFlag(FlagName.PlayerInPilotNonVisibleArea, false);
        SetFlag(FlagName.PlayerTooFarFromPlane, false);
        SetFlag(FlagName.PlayerInMarhallModeEnterZone, false);
        SetFlag(FlagName.PlayerInMarhallMode, false);
        SetFlag(FlagName.PlayerIsCarringObject, false);
        SetFlag(FlagName.PlayerInVehicle, false);
        SetFlag(FlagName.InteractionsInactive, false);
    }
}
