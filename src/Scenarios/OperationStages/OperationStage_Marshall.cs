/*
 * Runs the marshalling stage of an operation. An indicator at the parking spot's marshall stand
 * offers marshall mode to a player who comes close enough. Entering it gives the plane to that
 * player, and per-update checks against the parking and finish lines stop the plane and end the
 * stage. On single-player or the server a timer runs alongside. If the timer runs out before
 * anyone enters marshall mode, recovery stages are queued after this one and the stage fails. In
 * multiplayer each outcome travels as a numbered checkpoint to the handlers registered in
 * SetupCheckpointActions, so clients run the same Failed or Complete path.
 */
using FishNet;
using FishNet.Object;
using JalroRen.Airport;
using JalroRen.Player;
using JalroRen.Tutorials;
using JalroRen.UI;
using System.Collections;
using UnityEngine;

namespace JalroRen.Scenarios
{
    public class OperationStage_Marshall : OperationStage
    {
        private ParkingSpot parkingSpot;
        private Indicator indicator;

        /// <summary>
        /// Radius for TryUnlockMarshallMode: below 2.5 the popup is offered, and at 2.5 or more the
        /// zone is dropped.
        /// </summary>
        private const float DistanceToUnlockMarshallMode = 2.5f;
        private const float DistanceToCompleteMarshall = 1.0f;

        /// <summary>
        /// Determines if player entered marshall mode at any point
        /// </summary>
        private bool enteredMarshallMode;

        /// <summary>
        /// Handle of the timeout started in StartStageInternal. It is kept so
        /// PlayerEnteredMarshallModeSynced can stop the timeout, and it is null when no timer runs
        /// or the timer has already fired.
        /// </summary>
        private Coroutine waitingCoroutine;

        public OperationStage_Marshall(string name, Operation operation, ParkingSpot parkingSpot, FlightTask flightTask) : base(name, operation, flightTask)
        {
            this.parkingSpot = parkingSpot;
        }

        /// <summary>
        /// Every peer spawns the indicator, but only single-player or the server activates the
        /// flight task and starts the timeout. When a TutorialManager exists, the timeout starts
        /// only if the tutorial flag is unset and the active tutorial is not the Marshall one;
        /// otherwise this code sets no time limit.
        /// </summary>
        protected override void StartStageInternal()
        {
            base.StartStageInternal();
            ClientStartInternal();

            if (LocalNetworkManager.GetInstance().MultiplayerEnabled == false || InstanceFinder.IsServer == true)
            {
                FlightTask.Active();

                if (TutorialManager.GetInstance() != null)
                {
                    if (!FlagsManager.GetFlag(FlagName.Tutorial) && TutorialManager.GetInstance().ActiveTutorial.tutorialType != Enums.Tutorial.Marshall)
                    {
                        waitingCoroutine = ScenarioSystem.GetInstance().StartCoroutine(Waiting());
                    }
                }
                else
                {
                    waitingCoroutine = ScenarioSystem.GetInstance().StartCoroutine(Waiting());
                }
            }
        }

        protected override Transform SetGPSTarget()
        {
            return parkingSpot.MarshallStandTransform;
        }

        /// <summary>
        /// Sums Time.deltaTime each frame until it reaches the plane's marshall waiting time, then
        /// triggers failure; for example a 30 s wait at 60 fps lasts about 1800 frames. The handle
        /// is cleared first, so the null check in PlayerEnteredMarshallModeSynced skips the
        /// StopCoroutine call after the timer has fired.
        /// </summary>
        IEnumerator Waiting()
        {
            float deltaTime = 0;
            while(deltaTime < this.Operation.Plane.GetMarshallWaitingTime())
            {
                deltaTime += Time.deltaTime;
                yield return null;
            }
            waitingCoroutine = null;

            // Multiplayer sends Checkpoint3, whose client handler ClientFail runs PreFailed;
            // single-player calls PreFailed directly.
            if (LocalNetworkManager.GetInstance().MultiplayerEnabled == true)
            {
                ClientSyncProgress(Enums.MultiplayerStageCheckpoint.Checkpoint3);
            }
            else
            {
                PreFailed();
            }
        }

        /// <summary>
        /// Queues recovery after this stage in the operation graph. First comes a MoveToPoint to
        /// the parking position corrected with the plane's GetWheelB737 value, then engines off.
        /// The failure then runs directly, or in multiplayer through Checkpoint5, which the server
        /// handler rebroadcasts so each client's ClientFailed runs Failed.
        /// </summary>
        private void PreFailed()
        {
            OperationStage_MoveToPoint nextStageMove = new OperationStage_MoveToPoint("Go to parking spot.", this.Operation, parkingSpot.GetCorrectedPosition(this.Operation.Plane.GetWheelB737()));
            Operation.AddToNode(this, nextStageMove);

            OperationStage_ToggleEngines nextStageStopEngines = new OperationStage_ToggleEngines("Turn off engines.", this.Operation, false, false);
            Operation.AddToNode(nextStageMove, nextStageStopEngines);

            if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
            {
                NotifyAboutReadiness(Enums.MultiplayerStageCheckpoint.Checkpoint5);
            }
            else
            {
                Failed();
            }
        }

        /// <summary>
        /// Ends the stage as a failure. It unlocks the fail achievement, closes the zone, removes
        /// the popup and indicator, plays the failure sound and marks the flight task failed before
        /// Finished runs.
        /// </summary>
        private void Failed()
        {
            PlatformManager.GetInstance().UnlockAchievement(Enums.Achievement.ACH_MARSH_FAIL);

            DisableMarshallZone();
            InteractionPopupsManager.Instance.HidePopup(indicator);
            indicator.Destroy();
            UIAudio.Instance.TaskFailed();
            FlightTask.Failed();
            Finished();
        }

        private void ClientStartInternal()
        {
            indicator = IndicatorSpawner.Instance.SpawnIndicator(parkingSpot.MarshallStandTransform, TryUnlockMarshallMode);
        }

        /// <summary>
        /// Successful end, reached from CheckComplete directly or through the Checkpoint4 client
        /// handler. The marshall flag is reset and the marshall stopped only on a peer that entered
        /// marshall mode. The server also removes plane ownership.
        /// </summary>
        public override void Complete()
        {
            DisableMarshallZone();
            if (enteredMarshallMode == true)
            {
                FlagsManager.SetFlag(FlagName.PlayerInMarhallMode, false);
                
                Operation.Plane.StopMarshall();
            }

            if (InstanceFinder.IsServer)
            {
                Operation.Plane.RemoveOwnership();
            }

            FlightTask.Complete();
            UIAudio.Instance.CompleteMainTask();
            Finished();
        }

        /// <summary>
        /// Shared tail of Complete and Failed: stops the parking spot's marshall checking, then
        /// completes through the base class.
        /// </summary>
        private void Finished()
        {
            parkingSpot.StopCheckingMarshall();
            base.Complete();
        }

        /// <summary>
        /// Indicator callback that receives the player's distance to the marshall stand. Inside 2.5
        /// the zone opens, unless the player is carrying an object, is in a vehicle, or the
        /// enter-zone flag is already set. That flag guard means the flag callback is registered
        /// and the popup shown only on the first qualifying call. At 2.5 or more the zone closes
        /// only if this stage is the area PlayerManager holds, so zones of other stages are left
        /// alone.
        /// </summary>
        private void TryUnlockMarshallMode(float distance)
        {
            if(distance < DistanceToUnlockMarshallMode)
            {
                if (FlagsManager.GetFlag(FlagName.PlayerIsCarringObject) || FlagsManager.GetFlag(FlagName.PlayerInVehicle) || FlagsManager.GetFlag(FlagName.PlayerInMarhallModeEnterZone))
                {
                    return;
                }

                FlagsManager.SetFlag(FlagName.PlayerInMarhallModeEnterZone, true);
                FlagsManager.RegisterCallback(FlagName.PlayerInMarhallMode, PlayerEnteredMarshallMode);
                InteractionPopupsManager.Instance.ShowPopup("MARSHALL_MODE_POPUP", indicator, 0, Enums.InteractionType.Generic);
                PlayerManager.GetInstance().SetMarshallAreaInRange(this);
            }
            else
            {
                if(PlayerManager.GetInstance().GetMarshallAreaInRangeOfPlayer() == this)
                {
                    DisableMarshallZone();
                }
            }
        }

        /// <summary>
        /// Undoes the enter-zone flag, the flag callback and the popup set in
        /// TryUnlockMarshallMode, so later changes of PlayerInMarhallMode no longer reach this
        /// stage.
        /// </summary>
        private void DisableMarshallZone()
        {
            FlagsManager.SetFlag(FlagName.PlayerInMarhallModeEnterZone, false);
            FlagsManager.UnregisterCallback(FlagName.PlayerInMarhallMode, PlayerEnteredMarshallMode);
            InteractionPopupsManager.Instance.HidePopup(indicator);
        }

        /// <summary>
        /// Registered as the PlayerInMarhallMode flag callback. It snaps the player onto the
        /// marshall stand pose, and in multiplayer the owned network avatar too, then aims the
        /// marshall camera. It shows the parking line for A320 when the plane is a PlaneNeo,
        /// otherwise for B737. In multiplayer the local client id travels with Checkpoint2 so every
        /// peer knows who marshals.
        /// </summary>
        private void PlayerEnteredMarshallMode(bool value)
        {
            PlayerManager.GetInstance().SetMarshallCameraTarget(parkingSpot.MarshallCameraTarget);
            PlayerManager.GetInstance().GetPlayerThirdPersonTransform().position = parkingSpot.MarshallStandTransform.position;
            PlayerManager.GetInstance().GetPlayerThirdPersonTransform().rotation = parkingSpot.MarshallStandTransform.rotation;

            if (LocalNetworkManager.GetInstance().MultiplayerEnabled == true)
            {
                Component avatar = LocalNetworkManager.GetInstance().GetOwnedPlayer().GetNetworkAvatar();
                avatar.transform.position = parkingSpot.MarshallStandTransform.position;
                avatar.transform.rotation = parkingSpot.MarshallStandTransform.rotation;
            }

            enteredMarshallMode = true;
            if (Operation.Plane is PlaneNeo)
            {
                parkingSpot.ParkingLineVisualTurnOn(Enums.Plane.A320);
            }
            else
            {
                parkingSpot.ParkingLineVisualTurnOn(Enums.Plane.B737);
            }

            if (LocalNetworkManager.GetInstance().MultiplayerEnabled == true)
            {
                ClientSyncProgress(Enums.MultiplayerStageCheckpoint.Checkpoint2, new OperationStageMultiplayerSyncManager.SyncData()
                {
                    IntFirstValue = InstanceFinder.ClientManager.Connection.ClientId
                });
            }
            else
            {
                PlayerEnteredMarshallModeSynced();
            }
        }

        /// <summary>
        /// Applied with the marshalling client's id, or -1 in single-player. Only the matching
        /// client, or single-player, drives the plane: it creates the marshall controller, hooks
        /// the three per-update checks and starts checking. The server gives plane ownership to the
        /// client with that id and stops the timeout, so the timeout can no longer fail the stage.
        /// Every peer then drops the popup and indicator.
        /// </summary>
        private void PlayerEnteredMarshallModeSynced(int clientId = -1)
        {
            if (LocalNetworkManager.GetInstance().MultiplayerEnabled == false || InstanceFinder.ClientManager.Connection.ClientId == clientId)
            {
                this.Operation.Plane.InitialiseMarshallController();
                this.Operation.Plane.OnUpdate += CheckDistanceToParkingLine;
                this.Operation.Plane.OnUpdate += CheckDistanceToFinishLine;
                this.Operation.Plane.OnUpdate += CheckComplete;
                parkingSpot.StartCheckingMarshall();
            }

            if(LocalNetworkManager.GetInstance().MultiplayerEnabled == false || InstanceFinder.IsServer == true)
            {
                foreach (var element in InstanceFinder.ClientManager.Clients)
                {
                    if (element.Value.ClientId == clientId)
                    {
                        Operation.Plane.GiveOwnership(element.Value);
                    }
                }

                if (waitingCoroutine != null)
                {
                    ScenarioSystem.GetInstance().StopCoroutine(waitingCoroutine);
                    waitingCoroutine = null;
                }
            }

            // Where this stage is the player's current area, the area is released and the flag
            // callback unregistered, as in DisableMarshallZone.
            if(PlayerManager.GetInstance().GetMarshallAreaInRangeOfPlayer() == this)
            {
                PlayerManager.GetInstance().SetMarshallAreaInRange(null);
                FlagsManager.SetFlag(FlagName.PlayerInMarhallModeEnterZone, false);
                FlagsManager.UnregisterCallback(FlagName.PlayerInMarhallMode, PlayerEnteredMarshallMode);
            }
            InteractionPopupsManager.Instance.HidePopup(indicator);
            indicator.Destroy();
        }

        /// <summary>
        /// Polled on each plane update. Once the plane reports it is stopping, all three checks are
        /// unhooked first so completion triggers only once. The line visual is then hidden and the
        /// stage completes, in multiplayer via Checkpoint4.
        /// </summary>
        private void CheckComplete()
        {
            if (Operation.Plane.GetMarshallStopping())
            {
                Operation.Plane.OnUpdate -= CheckDistanceToParkingLine;
                Operation.Plane.OnUpdate -= CheckDistanceToFinishLine;
                Operation.Plane.OnUpdate -= CheckComplete;
                parkingSpot.ParkingLineVisualTurnOff();

                if (LocalNetworkManager.GetInstance().MultiplayerEnabled == true)
                {
                    ClientSyncProgress(Enums.MultiplayerStageCheckpoint.Checkpoint4);
                }
                else
                {
                    Complete();
                }
            }
        }

        /// <summary>
        /// Lets the plane begin stopping once its front wheel is within 1.0 of the line through the
        /// parking line's end points.
        /// </summary>
        private void CheckDistanceToParkingLine() 
        {
            if(Utility.DistanceFromLine(parkingSpot.GetParkingLine().GetStartPoint(), parkingSpot.GetParkingLine().GetEndPoint(), Operation.Plane.FrontWheelPos) < 1.0f)
            {
                Operation.Plane.MarshallEnableStopping();
            }
        }

        /// <summary>
        /// Forces an emergency stop if the front wheel comes within 1.0 of the finish line.
        /// </summary>
        private void CheckDistanceToFinishLine()
        {
            if(Utility.DistanceFromLine(parkingSpot.GetFinishLine().GetStartPoint(), parkingSpot.GetFinishLine().GetEndPoint(), Operation.Plane.FrontWheelPos) < 1.0f)
            {
                Operation.Plane.MarshallEmergencyStop();
            }
        }

        protected override void SetOperationScore()
        {
            operationScore = new OperationScore(Enums.ScoreSystemOperation.Marshall);
        }

        /// <summary>
        /// Adds two scores from 0 to 1. Distance is measured horizontally by giving the wheel the
        /// finish end point's height: 0.3 or less scores 1 and 1.0 or more scores 0, so an offset
        /// of 0.65 gives 1 - 0.35/0.7 = 0.5. Heading uses the absolute yaw difference to the finish
        /// line: 0.75 degrees or less scores 1 and 3 or more scores 0, so 1.875 gives 1 -
        /// 1.125/2.25 = 0.5. Both scores at 1 unlock the master achievement.
        /// </summary>
        protected override void CalculateScore()
        {
            float positionDistance = Vector3.Distance(new Vector3(Operation.Plane.FrontWheelPos.x, parkingSpot.GetFinishLine().GetEndPoint().y, Operation.Plane.FrontWheelPos.z), 
                parkingSpot.GetFinishLine().GetEndPoint());

            float minDistance = 0.3f;
            float maxDistance = 1.0f;

            float distanceScaled = 1 - ((positionDistance - minDistance) / (maxDistance - minDistance));
            distanceScaled = Mathf.Clamp(distanceScaled, 0, 1);

            operationScore.AddActionPoints(Enums.ScoreSystemAction.Marshall_ParkingPointDistance, distanceScaled);

            float angle = Mathf.Abs(Mathf.DeltaAngle(Operation.Plane.GetMoving().eulerAngles.y, parkingSpot.GetFinishLine().transform.eulerAngles.y));

            float minAngle = 0.75f;
            float maxAngle = 3f;

            float angleScaled = 1 - (angle - minAngle) / (maxAngle - minAngle);
            angleScaled = Mathf.Clamp(angleScaled, 0, 1);

            operationScore.AddActionPoints(Enums.ScoreSystemAction.Marshall_ParkingPointAngle, angleScaled);

            if(distanceScaled == 1 && angleScaled == 1)
            {
                UnlockAchievement();
            }
        }

        /// <summary>
        /// Skips the unlock call when the platform already reports the achievement.
        /// </summary>
        private void UnlockAchievement()
        {
            if(PlatformManager.GetInstance().AchievementUnlocked(Enums.Achievement.ACH_MARSH_MASTER) == false)
            {
                PlatformManager.GetInstance().UnlockAchievement(Enums.Achievement.ACH_MARSH_MASTER);
            }
        }

        /// <summary>
        /// Server and client lookups fill separately, so a host gets both. Checkpoint5 reaches
        /// clients only after the server handler rebroadcasts it; checkpoints 1 to 4 map here
        /// straight to client handlers.
        /// </summary>
        protected override void SetupCheckpointActions()
        {
            base.SetupCheckpointActions();

            if (InstanceFinder.IsServer == true)
            {
                serverCheckpointActionsLookup.Add(Enums.MultiplayerStageCheckpoint.Checkpoint5, ServerFailed);
            }

            if (InstanceFinder.IsClient == true)
            {
                observerCheckpointActionsLookup.Add(Enums.MultiplayerStageCheckpoint.Checkpoint1, ClientStartStage);
                observerCheckpointActionsLookup.Add(Enums.MultiplayerStageCheckpoint.Checkpoint2, ClientEnteredMarshallMode);
                observerCheckpointActionsLookup.Add(Enums.MultiplayerStageCheckpoint.Checkpoint3, ClientFail);
                observerCheckpointActionsLookup.Add(Enums.MultiplayerStageCheckpoint.Checkpoint4, ClientSuccess);
                observerCheckpointActionsLookup.Add(Enums.MultiplayerStageCheckpoint.Checkpoint5, ClientFailed);
            }
        }

        [Client]
        private void ClientStartStage(OperationStageMultiplayerSyncManager.SyncData obj)
        {
            ClientStartInternal();
        }

        [Client]
        private void ClientEnteredMarshallMode(OperationStageMultiplayerSyncManager.SyncData obj)
        {
            PlayerEnteredMarshallModeSynced(obj.IntFirstValue);
        }

        [Client]
        private void ClientFail(OperationStageMultiplayerSyncManager.SyncData obj)
        {
            PreFailed();
        }

        [Client]
        private void ClientFailed(OperationStageMultiplayerSyncManager.SyncData obj)
        {
            Failed();
        }

        [Client]
        private void ClientSuccess(OperationStageMultiplayerSyncManager.SyncData obj)
        {
            Complete();
        }

        /// <summary>
        /// Rebroadcasts the readiness checkpoint sent by PreFailed, so each client's ClientFailed
        /// runs Failed.
        /// </summary>
        [Server]
        private void ServerFailed(OperationStageMultiplayerSyncManager.SyncData obj)
        {
            ServerSyncProgress(Enums.MultiplayerStageCheckpoint.Checkpoint5);
        }
    }
}
