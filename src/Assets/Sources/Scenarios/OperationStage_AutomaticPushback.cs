/*
 * Runs an automatic pushback by switching the plane to backward movement and routing it to a
 * target chosen from the parking spot's pushback areas. The route is found asynchronously, so
 * completion flows through AssignPath and then CompleteSynced. In multiplayer only the server
 * announces completion, and each client then completes locally.
 */
using System.Collections.Generic;
using UnityEngine;
using JalroRen.Airport;
using JalroRen.PathsTool;
using Point = JalroRen.PathsTool.Point;
using FishNet;
using FishNet.Managing;
using FishNet.Object;

namespace JalroRen.Scenarios
{
    public class OperationStage_AutomaticPushback : OperationStage
    {
        Point departurePoint;
        ParkingSpot parkingSpot;
        IEditPath editPath;
        bool skipFirstPoint;

        public OperationStage_AutomaticPushback(string name, Operation operation, ParkingSpot parkingSpot, Point departurePoint, IEditPath editPath, bool skipFirstPoint = false) : base(name, operation)
        {
            this.parkingSpot = parkingSpot;
            this.editPath = editPath;
            this.skipFirstPoint = skipFirstPoint;
            this.departurePoint = departurePoint;

            SetOperationScore();
            Debug.Log("Automatic pushback started");
        }

        protected override void StartStageInternal()
        {
            base.StartStageInternal();

            Operation.Plane.SetBackwardMovement(true);

            // With skipFirstPoint set, both lookups start from the second point of the next
            // connection after the plane's last non-virtual point, not from that point itself.
            if (skipFirstPoint == false)
            {
                // This synchronous path only picks the target: the first pushback area whose
                // second pushback point lies on it supplies the target, otherwise the parking
                // spot's own point is used.
                List<PathElement> path = Pathfinding.GetPath(Operation.Plane.LastNonVirtualPoint, departurePoint);

                Point automaticPushbackPoint = parkingSpot.GetPoint();

                foreach (var pushbackArea in parkingSpot.GetPushbackAreas())
                {
                    if (Pathfinding.HasPoint(pushbackArea.GetSecondPushbackPoint(), path))
                    {
                        automaticPushbackPoint = pushbackArea.GetAutomaticPushbackPoint();
                        break;
                    }
                }

                Pathfinding.GetPathAsync(Operation.Plane.LastNonVirtualPoint, automaticPushbackPoint, AssignPath);
            }
            else
            {
                List<PathElement> path = Pathfinding.GetPath(Operation.Plane.LastNonVirtualPoint.GetNextConnection().secondPoint, departurePoint);

                Point automaticPushbackPoint = parkingSpot.GetPoint();

                foreach (var pushbackArea in parkingSpot.GetPushbackAreas())
                {
                    if (Pathfinding.HasPoint(pushbackArea.GetSecondPushbackPoint(), path))
                    {
                        automaticPushbackPoint = pushbackArea.GetAutomaticPushbackPoint();
                        break;
                    }
                }

                Pathfinding.GetPathAsync(Operation.Plane.LastNonVirtualPoint.GetNextConnection().secondPoint, automaticPushbackPoint, AssignPath);
            }
        }

        private void AssignPath(List<PathElement> path)
        {
            Debug.Log("Automatic pushback path assigned");

            // An empty path still ends the stage, so the operation can move on.
            if (path.Count == 0)
            {
                Debug.LogError("could find path for pushback");
                CompleteSynced();
                return;
            }
            editPath.Edit(path);
            // CompleteSynced is the plane's callback, and the flight task is activated only once a
            // route exists.
            Operation.Plane.SetNewDestination(path, false, CompleteSynced);

            if (FlightTask != null)
            {
                FlightTask.ActiveIfNotActive();
            }
        }

        public override void Complete()
        {
            Debug.Log("Automatic pushback completed");

            Operation.Plane.SetBackwardMovement(false);

            if (FlightTask != null)
            {
                FlightTask.Complete();
            }

            base.Complete();
        }

        /// <summary>
        /// The base constructor calls this before this class assigns its fields; the added client
        /// action uses none of them.
        /// </summary>
        protected override void SetupCheckpointActions()
        {
            base.SetupCheckpointActions();

            if (InstanceFinder.IsClient)
            {
                observerCheckpointActionsLookup.Add(Enums.MultiplayerStageCheckpoint.Checkpoint1, ClientPushbackComplete);
            }
        }

        private void CompleteSynced()
        {
            if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
            {
                // Only the server broadcasts Checkpoint1; every client then completes through
                // ClientPushbackComplete.
                if (InstanceFinder.IsServer)
                {
                    ServerSyncProgress(Enums.MultiplayerStageCheckpoint.Checkpoint1);
                }
            }
            else
            {
                Complete();
            }
        }

        [Client]
        private void ClientPushbackComplete(OperationStageMultiplayerSyncManager.SyncData syncData)
        {
            Complete();
        }
    }
}
