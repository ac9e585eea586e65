/*
 * Saves and reapplies an ArticulationBody's joint state, and copies its x, y and z drive targets
 * to other clients. Stash fills the two lists and Restore writes them back to the body.
 * MultiplayerSync goes from a client to the server, which rebroadcasts the targets to every
 * observer except the owner.
 */
using System.Collections.Generic;
using FishNet.Object;
using UnityEngine;

public class ArticulationBodyPreserve : NetworkBehaviour
{
    [SerializeField] private ArticulationBody body;

    private readonly List<float> jointPositions = new List<float>();
    private readonly List<float> jointVelocities = new List<float>();

    private Coroutine multiplayerSyncCoroutine;

    private void Reset()
    {
        body = GetComponent<ArticulationBody>();
    }

    public void Restore()
    {
        // If Restore runs before any Stash, it passes empty lists; an exception from either call
        // is logged as a warning instead of being thrown.
        try
        {
            body.SetJointPositions(jointPositions);
            body.SetJointVelocities(jointVelocities);
        }
        catch (System.Exception e)
        {
            Debug.LogWarning("Exception in Jetway physics: " + e.Message);
        }
    }

    public void Stash()
    {
        // Clearing first makes each Stash replace the previous snapshot.
        jointPositions.Clear();
        jointVelocities.Clear();

        body.GetJointPositions(jointPositions);
        body.GetJointVelocities(jointVelocities);
    }

    [ServerRpc]
    private void ServerRpcSyncBodyTarget(float targetX, float targetY, float targetZ)
    {
        ObserverRpcSyncBodyTarget(targetX, targetY, targetZ);
    }

    [Client]
    public void MultiplayerSync()
    {
        ServerRpcSyncBodyTarget(body.xDrive.target, body.yDrive.target, body.zDrive.target);
    }

    /// <summary>
    /// The owner is excluded because its drives already hold these targets.
    /// </summary>
    [ObserversRpc(ExcludeOwner = true)]
    private void ObserverRpcSyncBodyTarget(float targetX, float targetY, float targetZ)
    {
        // ArticulationDrive is a struct, so each drive is copied, changed and assigned back.
        var drive = body.xDrive;
        drive.target = targetX;
        body.xDrive = drive;

        drive = body.yDrive;
        drive.target = targetY;
        body.yDrive = drive;

        drive = body.zDrive;
        drive.target = targetZ;
        body.zDrive = drive;
    }
}
