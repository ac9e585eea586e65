/*
 * Guides the plane to its parking spot in follow-me mode, one crossroad-bounded piece of path at a
 * time. Starting raises the plane model's acceleration to 100 and waits for the follow-me arrival
 * callback, which plans a path to the parking spot, cuts it at the first crossroad and hands it to
 * the plane. Each reported crossroad exit lets RecalculatePath queue a new piece through that
 * exit. HandleOnDestinationReached then drives the queue until a piece ends at the point before
 * the parking spot. In multiplayer, StartStage runs from ServerStartStage and clients complete
 * through Checkpoint1.
 */
using JalroRen.Airport;
using JalroRen.PathsTool;
using JalroRen.UI;
using System.Collections.Generic;
using UnityEngine;

namespace JalroRen.Scenarios
{
    using Enums = Enums;

    public class OperationStage_FollowMe : OperationStage
    {
        readonly ParkingSpot parkingSpot;
        readonly bool slowdownBeforeEnd;

        /// <summary>
        /// Pending pieces, at most one per crossroad exit point, driven in arrival order after the
        /// current piece ends.
        /// </summary>
        readonly Queue<PathItem> pathsToManage = new();
        List<PathElement> lastPath;
        /// <summary>
        /// Queue item behind lastPath; its exit point is null until the first dequeue.
        /// </summary>
        PathItem lastPathItem;
        /// <summary>
        /// True while the plane has finished its piece with nothing queued, so RecalculatePath must
        /// start the next piece itself.
        /// </summary>
        bool hasReachedDestination;
        /// <summary>
        /// Element just before the parking spot's point, set when a planned path reaches the spot;
        /// a piece ending on it finishes the stage.
        /// </summary>
        PathElement finalPathElement;
        /// <summary>
        /// Restored in Complete after StartStage forces the acceleration to 100.
        /// </summary>
        float previousPlaneModelAcceleration;

        public OperationStage_FollowMe(string name, Operation operation, ParkingSpot parkingSpot, FlightTask flightTask, bool slowdownBeforeEnd) : base(name, operation, flightTask)
        {
            this.parkingSpot = parkingSpot;
            this.slowdownBeforeEnd = slowdownBeforeEnd;
        }

        protected override void StartStageInternal()
        {
            base.StartStageInternal();

            // In multiplayer StartStage runs from ServerStartStage instead.
            if (!LocalNetworkManager.GetInstance().MultiplayerEnabled)
            {
                StartStage();
            }

            FlightTask.Active();
        }

        protected override Transform SetGPSTarget()
        {
            return Operation.Plane.GetVerticalRotator();
        }

        void StartStage()
        {
            previousPlaneModelAcceleration = Operation.Plane.GetPlaneModelAcceleration();
            Operation.Plane.SetPlaneModelAcceleration(100.0f);
            Operation.Plane.StartFollowMeCheck();
            Operation.Plane.SetOnFollowMeArrived(HandleFollowMeArrived);
        }

        public override bool ReceiveEvent(Enums.OperationStage operationStage, object ob = null)
        {
            base.ReceiveEvent(operationStage);
            switch (operationStage)
            {
                case Enums.OperationStage.FollowMe_OutOfArea:
                    operationScore.AddActionPoints(Enums.ScoreSystemAction.FollowMe_OutOfArea);
                    return true;
                case Enums.OperationStage.FollowMe_LeavingCar:
                    operationScore.AddActionPoints(Enums.ScoreSystemAction.FollowMe_LeavingCar);
                    return true;
                default:
                    return false;
            }
        }

        void HandleFollowMeArrived()
        {
            // Cleared first so the arrival is handled only once.
            Operation.Plane.SetOnFollowMeArrived(null);

            List<PathElement> path = Pathfinding.GetPath(Operation.Plane.LastNonVirtualPoint, parkingSpot.PathPoint);
            List<PathElement> subPath = GetSubPathToNearestCrossroad(path);

            Operation.Plane.SetNewDestination(subPath, slowdownBeforeEnd, HandleOnDestinationReached);
            ShowPath(subPath);
            lastPath = subPath;

            // From here on, each reported crossroad passage may queue a new piece.
            Operation.Plane.SetOnFollowMePathPointsPassed(RecalculatePath);
        }

        void RecalculatePath(Crossroad.FollowMeCrossroadPoints followMePathPoints)
        {
            PathElement lastPathElement = lastPath[^1];
            Point planeExitPathPoint = lastPathElement.Point;

            // The exit is ignored when the current piece already ends there or when it is the exit
            // of the piece being driven.
            if (followMePathPoints.ExitPoint == planeExitPathPoint)
            {
                return;
            }

            if (followMePathPoints.ExitPoint == lastPathItem.CrossroadExitPoint)
            {
                return;
            }

            // Routes through three points, the current piece's end, the reported exit and the
            // parking spot, avoiding the reported blocked points.
            List<Point> points = new List<Point>();
            points.Add(planeExitPathPoint);
            points.Add(followMePathPoints.ExitPoint);
            points.Add(parkingSpot.PathPoint);

            List<PathElement> path = Pathfinding.GetPath(points, followMePathPoints.BlockedPoints);

            if (path == null)
            {
                Debug.Log("OperationStage_FollowMe: Path is null.");
                return;
            }

            // Passing the exit point lets the cut continue through that crossroad rather than
            // stopping on it.
            List<PathElement> subPath = GetSubPathToNearestCrossroad(path, followMePathPoints.ExitPoint);

            PathItem newPathItem = new PathItem();
            newPathItem.Path = subPath;
            newPathItem.CrossroadExitPoint = followMePathPoints.ExitPoint;

            // A second report for an exit that is already queued is dropped.
            if (CheckIfPathIsInQueueAlready(newPathItem))
            {
                return;
            }

            pathsToManage.Enqueue(newPathItem);

            // If the plane is already waiting at the end of its piece, the new piece is dispatched
            // now rather than on a later callback.
            if (hasReachedDestination)
            {
                HandleOnDestinationReached();
            }
        }

        void HandleOnDestinationReached()
        {
            PathElement lastPathElement = lastPath[^1];
            Point point = lastPathElement.Point;

            // When the current piece ends on finalPathElement, the plane has reached the spot's
            // approach point, so crossroad reports stop and the stage completes.
            if (finalPathElement != null && point == finalPathElement.Point)
            {
                hasReachedDestination = true;
                Operation.Plane.SetOnFollowMePathPointsPassed(null);
                Complete();
                HidePath(lastPath);
                return;
            }

            HidePath(lastPath);

            if (pathsToManage.Count > 0)
            {
                // Whole-area checking is forced only while the plane waits with no queued piece;
                // driving a new piece turns it off.
                Operation.Plane.FollowMeSetForceWholeAreaChecking(false);
                PathItem nextPathItem = pathsToManage.Dequeue();
                List<PathElement> subPath = nextPathItem.Path;

                Operation.Plane.SetNewDestination(subPath, slowdownBeforeEnd, HandleOnDestinationReached);
                hasReachedDestination = false;
                ShowPath(subPath);
                lastPath = subPath;
                lastPathItem = nextPathItem;
            }
            else
            {
                hasReachedDestination = true;
                Operation.Plane.FollowMeSetForceWholeAreaChecking(true);
            }
        }

        /// <summary>
        /// Copies elements from the start until it has added a crossroad point other than
        /// currentCrossroadExitPoint, or until the parking spot's point, which is left out and
        /// whose predecessor becomes finalPathElement. For example, A, B (crossroad), C, Spot gives
        /// A, B, while A, B, Spot with no crossroad gives A, B and sets finalPathElement to B.
        /// </summary>
        List<PathElement> GetSubPathToNearestCrossroad(List<PathElement> path, Point currentCrossroadExitPoint = null)
        {
            List<PathElement> subPath = new List<PathElement>();

            for (int i = 0; i < path.Count; i++)
            {
                PathElement pathElement = path[i];
                if (pathElement.Point == parkingSpot.PathPoint)
                {
                    finalPathElement = path[i - 1];
                    break;
                }

                subPath.Add(pathElement);

                if (pathElement.Point.IsCrossroadPoint() && pathElement.Point != currentCrossroadExitPoint)
                {
                    break;
                }
            }

            return subPath;
        }


        /// <summary>
        /// Duplicates are judged by crossroad exit point only, not by path contents.
        /// </summary>
        bool CheckIfPathIsInQueueAlready(PathItem newPathItem)
        {
            foreach (PathItem item in pathsToManage)
            {
                if (newPathItem.CrossroadExitPoint == item.CrossroadExitPoint)
                {
                    return true;
                }
            }

            return false;
        }


        public override void Complete()
        {
            // In multiplayer the server clears the crossroad callback, restores acceleration and
            // sends Checkpoint1; clients run CompleteInternal through ClientCompleteMultiplayer.
            if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
            {
                Operation.Plane.SetOnFollowMePathPointsPassed(null);
                Operation.Plane.StopFollowMeCheck();
                Operation.Plane.SetPlaneModelAcceleration(previousPlaneModelAcceleration);
                ServerSyncProgress(Enums.MultiplayerStageCheckpoint.Checkpoint1);
                return;
            }

            Operation.Plane.StopFollowMeCheck();
            Operation.Plane.SetPlaneModelAcceleration(previousPlaneModelAcceleration);
            CompleteInternal();
        }

        void CompleteInternal()
        {
            FlightTask.Complete();
            UIAudio.Instance.CompleteMainTask();
            base.Complete();
        }

        protected override void SetOperationScore()
        {
            operationScore = new OperationScore(Enums.ScoreSystemOperation.FollowMe);
        }

        protected override void ServerStartStage()
        {
            StartStage();
            base.ServerStartStage();
        }

        protected override void SetupCheckpointActions()
        {
            base.SetupCheckpointActions();

            if (FishNet.InstanceFinder.IsClient)
            {
                observerCheckpointActionsLookup.Add(Enums.MultiplayerStageCheckpoint.Checkpoint1, ClientCompleteMultiplayer);
            }
        }

        [FishNet.Object.Client]
        void ClientCompleteMultiplayer(OperationStageMultiplayerSyncManager.SyncData syncData)
        {
            CompleteInternal();
        }

        /// <summary>
        /// Marks every point of a piece with IsOnFollowMePath; HidePath clears it, and the current
        /// piece is hidden before the next one is shown.
        /// </summary>
        static void ShowPath(List<PathElement> path)
        {
            foreach (PathElement pathElement in path)
            {
                pathElement.Point.IsOnFollowMePath = true;
            }
        }

        static void HidePath(List<PathElement> path)
        {
            foreach (PathElement pathElement in path)
            {
                pathElement.Point.IsOnFollowMePath = false;
            }
        }

        /// <summary>
        /// A queued piece together with the crossroad exit it was planned through.
        /// </summary>
        struct PathItem
        {
            public List<PathElement> Path { get; set; }
            public Point CrossroadExitPoint { get; set; }
        }
    }
}
