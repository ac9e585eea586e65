/*
 * Static hook points for scenario code. Each starts as an empty lambda and is installed through
 * its setter. ClearAll restores the empty lambdas, so invoking a hook before setup or after a
 * reset does nothing instead of failing.
 */
using System;

public static class ScenarioDependency
{
    public static Action<string[]> OnAssignedFileToRead { get; private set; } = a => { };
    public static Action<ITime> AddTimeUpdated { get; private set; } = a => { };

    public static Action<ITime> RemoveTimeUpdated { get; private set; } = a => { };

    public static void SetOnAssignFileToRead(Action<string[]> action)
    {
        OnAssignedFileToRead = action;
    }

    public static void SetAddTimeUpdated(Action<ITime> action)
    {
        AddTimeUpdated = action;
    }
    
    public static void SetRemoveTimeUpdated(Action<ITime> action)
    {
        RemoveTimeUpdated = action;
    }

    /// <summary>
    /// Resets every hook at once, dropping any handlers that were installed.
    /// </summary>
    public static void ClearAll()
    {
        OnAssignedFileToRead = a => { };
        AddTimeUpdated = a => { };
        RemoveTimeUpdated = a => { };
    }
}
