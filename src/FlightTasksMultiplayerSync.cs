/*
 * Keeps flight task text and state in step across networked peers using FishNet. AddTask assigns
 * sequential integer IDs, which must match on every peer for the RPCs to reach the same task. A
 * server call forwards to an observers RPC, whose handler applies the change through the public
 * Internal methods. Awake sets Instance and creates the registers, so it must run before AddTask.
 */
using FishNet.Object;
using System.Collections.Generic;
using UnityEngine;

public class FlightTasksMultiplayerSync : NetworkBehaviour
{
    public static FlightTasksMultiplayerSync Instance;

    private Dictionary<int, JalroRen.UI.FlightTask> tasksRegister;
    private Dictionary<string, JalroRen.UI.FlightTask> tasksRegisterByName;

    public Dictionary<int, JalroRen.UI.FlightTask> TaskRegister { get => tasksRegister; }
    public Dictionary<string, JalroRen.UI.FlightTask> TaskRegisterByName { get => tasksRegisterByName; }

    public int AddTask(JalroRen.UI.FlightTask flightTask, string name) {
        // An ID equals the register size at insertion: the first task gets 0, the next 1. A
        // repeated name is ignored in the by-name register, which keeps the first task for it.
        tasksRegister.Add(tasksRegister.Count, flightTask);
        tasksRegisterByName.TryAdd(name, flightTask);
        return tasksRegister.Count - 1;
    }

    [Server]
    public void UpdateExtraTextServerRpc(string text, int taskID)
    {
        UpdateExtraTextClientRpc(text, taskID);
    }

    [ObserversRpc]
    private void UpdateExtraTextClientRpc(string text, int taskID)
    {
        UpdateExtraTextInternal(text, taskID);
    }

    public void UpdateExtraTextInternal(string text, int taskID)
    {
        tasksRegister[taskID].UpdateExtraText(text);
    }

    [Server]
    public void SetTaskStateServerRpc(JalroRen.UI.FlightTask.TaskState taskState, int taskID)
    {
        SetTaskStateClientRpc(taskState, taskID);
    }

    [ObserversRpc]
    private void SetTaskStateClientRpc(JalroRen.UI.FlightTask.TaskState taskState , int taskID)
    {
        SetTaskStateInternal(taskState, taskID);
    }

    public void SetTaskStateInternal(JalroRen.UI.FlightTask.TaskState taskState, int taskID)
    {
        tasksRegister[taskID].SetState(taskState);
    }

    public override void Awake()
    {
        Instance = this;
        tasksRegister = new Dictionary<int, JalroRen.UI.FlightTask>();
        tasksRegisterByName = new Dictionary<string, JalroRen.UI.FlightTask>();

        if (LocalNetworkManager.GetInstance().MultiplayerEnabled) {
            NetworkObject.SetIsNetworked(true);
        }
    }
}
