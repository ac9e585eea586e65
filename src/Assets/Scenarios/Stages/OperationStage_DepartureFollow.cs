/*
 * Departure stage that places the plane's follow point at the end transform and starts the plane's
 * departure movement. On every plane update it checks whether the moving part has passed the
 * departure end height. In single player the stage completes there. In multiplayer the server
 * sends a checkpoint, and clients complete when they receive it.
 */
using FishNet;
using FishNet.Object;
using JalroRen.Scenarios;
using UnityEngine;

public class OperationStage_DepartureFollow : OperationStage
{
    readonly Transform endTransform;
    Transform followTransform;
    bool distanceThresholdReached;

    public OperationStage_DepartureFollow(string name, Operation operation, Transform endTransform) : base(name, operation) 
    {
        this.endTransform = endTransform;

    }
    protected override void StartStageInternal()
    {
        base.StartStageInternal();

        // In multiplayer only the server moves the plane and watches the distance; clients wait
        // for the checkpoint.
        if (LocalNetworkManager.GetInstance().MultiplayerEnabled && !InstanceFinder.IsServer)
            return;

        followTransform = Operation.Plane.GetFollowPoint();
        followTransform.position = endTransform.position;
        Operation.Plane.OnUpdate += CheckDistance;
        Operation.Plane.StartDepartureMoving();
    }

    void CheckDistance()
    {
        // The flag makes the threshold fire once even though the plane keeps updating.
        if (!distanceThresholdReached && Operation.Plane.GetMoving().position.y > Operation.Plane.GetDepartureEndOnY())
        {
            distanceThresholdReached = true;
            if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
            {
                ClientSyncProgress();
                return;
            }

            Complete();

        }
    }

    void ClientSyncProgress()
    {
        ClientSyncProgress(Enums.MultiplayerStageCheckpoint.Checkpoint1, default(OperationStageMultiplayerSyncManager.SyncData));
    }

    protected override void SetupCheckpointActions()
    {
        base.SetupCheckpointActions(); //Initialize empty checkpoints event

        // Only clients register a handler, so the checkpoint completes the stage on their side.
        if (InstanceFinder.IsClient)
            observerCheckpointActionsLookup.Add(Enums.MultiplayerStageCheckpoint.Checkpoint1, ClientSyncCheckpoint);

    }

    [Client]
    void ClientSyncCheckpoint(OperationStageMultiplayerSyncManager.SyncData syncData)
    {
        if (!InstanceFinder.IsClient)
            return;

        Complete();

    }

    public override void Complete()
    {
        // Unsubscribes only where StartStageInternal subscribed, meaning single player or the
        // server.
        if (!LocalNetworkManager.GetInstance().MultiplayerEnabled || InstanceFinder.IsServer)
            Operation.Plane.OnUpdate -= CheckDistance;


        Debug.Log("Plane departure finished");

        if(FlightTask != null)
            FlightTask.Complete();

        base.Complete();
    }
}
