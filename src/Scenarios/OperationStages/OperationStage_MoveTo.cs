/*
 * Drives the plane along a pathfinding route to a graph point. The route is requested
 * asynchronously and passed through the supplied path editor. A turn-around point is put in front
 * of it when the plane faces away from the start, and the route goes to the plane with Complete as
 * the arrival callback. In multiplayer the server starts the stage, and flight task activation and
 * completion reach clients as Checkpoint1 and Checkpoint2.
 */
using FishNet;
using FishNet.Object;
using JalroRen.PathsTool;
using JalroRen.Player;
using JalroRen.UI;
using System.Collections.Generic;
using UnityEngine;

namespace JalroRen.Scenarios
{
    public class OperationStage_MoveTo : OperationStage
    {
        private Point destination;
        private bool breakBeforeDestination;
        private IEditPath editPath;
        private bool skipFirstPoint;

        /// <summary>
        /// This overload gives the base no flight task, which is why activation and completion
        /// check FlightTask for null.
        /// </summary>
        public OperationStage_MoveTo(string name, Operation operation, Point destination, bool breakBeforeDestination, IEditPath editPath, bool skipFirstPoint = false) : base(name, operation)
        {
            this.destination = destination;
            this.breakBeforeDestination = breakBeforeDestination;
            this.editPath = editPath;
            this.skipFirstPoint = skipFirstPoint;
        }

        public OperationStage_MoveTo(string name, Operation operation, Point destination, bool breakBeforeDestination, IEditPath editPath, FlightTask flightTask, bool skipFirstPoint = false) : base(name, operation, flightTask)
        {
            this.destination = destination;
            this.breakBeforeDestination = breakBeforeDestination;
            this.editPath = editPath;
            this.skipFirstPoint = skipFirstPoint;
        }

        protected override void StartStageInternal()
        {
            base.StartStageInternal();
            // With skipFirstPoint the search starts at the second point of the last non-virtual
            // point's next connection instead of at that point.
            if (skipFirstPoint == false)
            {
                Pathfinding.GetPathAsync(this.Operation.Plane.LastNonVirtualPoint, destination, AssignPath);
            }
            else
            {
                Pathfinding.GetPathAsync(this.Operation.Plane.LastNonVirtualPoint.GetNextConnection().secondPoint, destination, AssignPath);
            }
        }

        /// <summary>
        /// An empty route returns without editing, moving or syncing, so this code leaves the stage
        /// waiting. Otherwise the editor may rewrite the list before the plane receives it.
        /// </summary>
        void AssignPath(List<PathElement> path)
        {
            if (path.Count == 0)
            {
                return;
            }
            editPath.Edit(path);

            var plane = this.Operation.Plane;

            //Check if plane is facing wrong way.
            if(Vector3.Dot(plane.GetMoving().forward, this.Operation.Plane.LastNonVirtualPoint.transform.position - plane.GetFrontWheel().position) < 0)
            {
                // A negative dot product means the start point lies behind the nose. A virtual
                // point 3 units ahead of the front wheel is added first, with a rounded
                // connection. It copies the old first element's speed, acceleration and braking
                // modifiers.
                PathElement firstPoint = path[0];
                var editPathVirtualStart = new EditPath_AddVirtualPoint(plane.GetFrontWheel().position + plane.GetMoving().forward * 3,
                    firstPoint.SpeedMod, VirtualPointConnectionType.Rounded);
                editPathVirtualStart.AddVirtualAsFirst(path);
                path[0].AccelerationMod = firstPoint.AccelerationMod;
                path[0].BreakingMod = firstPoint.BreakingMod;
            }

            this.Operation.Plane.SetNewDestination(path, breakBeforeDestination, Complete);

            if(LocalNetworkManager.GetInstance().MultiplayerEnabled == true)
            {
                ServerSyncProgress(Enums.MultiplayerStageCheckpoint.Checkpoint1, default);
            }
            else
            {
                ActivateFlightTask();
            }
        }

        void ActivateFlightTask()
        {
            if(FlightTask != null)
            {
                FlightTask.ActiveIfNotActive();
            }
        }

        /// <summary>
        /// In multiplayer, completion is broadcast as Checkpoint2 and each client's handler runs
        /// CompleteInternal; single-player runs CompleteInternal here.
        /// </summary>
        public override void Complete()
        {
            if (LocalNetworkManager.GetInstance().MultiplayerEnabled == true)
            {
                ServerSyncProgress(Enums.MultiplayerStageCheckpoint.Checkpoint2, default);
            }
            else
            {
                CompleteInternal();
            }
        }

        private void CompleteInternal()
        {
            if (FlightTask != null)
            {
                FlightTask.Complete();
            }
            base.Complete();
        }

        [Server]
        protected override void ServerStartStage()
        {
            StartStageInternal();
        }

        protected override void SetupCheckpointActions()
        {
            base.SetupCheckpointActions();

            if (InstanceFinder.IsClient == true)
            {
                observerCheckpointActionsLookup.Add(Enums.MultiplayerStageCheckpoint.Checkpoint1, ClientActivateFlightTaskMultiplayer);
                observerCheckpointActionsLookup.Add(Enums.MultiplayerStageCheckpoint.Checkpoint2, ClientCompleteMultiplayer);
            }
        }

        [Client]
        private void ClientActivateFlightTaskMultiplayer(OperationStageMultiplayerSyncManager.SyncData obj)
        {
            ActivateFlightTask();
        }

        [Client]
        private void ClientCompleteMultiplayer(OperationStageMultiplayerSyncManager.SyncData obj)
        {
            CompleteInternal();
        }
    }
}
