/*
 * Runs the pushback stage of an operation. It creates a pushback physics object for the plane and
 * picks the pushback area whose second point lies on the path from the parking spot to the
 * departure point. It then advances through towbar connection, entering the area, towbar
 * disconnection, supervisor finish and clearing of the vehicle-free area. In singleplayer each
 * event from ReceiveEvent calls its Internal method directly. In multiplayer each step becomes
 * checkpoint 1 to 7, and the client lookup handlers run the same Internal methods. While the stage
 * runs, the litter area allows only wingwalkers, and removedList keeps its earlier allowed objects
 * so Complete can restore them.
 */
using FishNet;
using FishNet.Object;
using JalroRen.PathsTool;
using JalroRen.UI;
using System.Collections.Generic;
using UnityEngine;
namespace JalroRen.Scenarios
{
    public class OperationStage_Pushback : OperationStage
    {
        /// <summary>
        /// Assigned only where CreatePhysics runs, which is singleplayer or the server; a pure
        /// client receives the physics object through sync data and never stores it here.
        /// </summary>
        JalroRen.Vehicles.PlanePushbackPhysics pushbackPhysics;
        JalroRen.Airport.ParkingSpot parkingSpot;
        JalroRen.PathsTool.Point departurePoint;
        /// <summary>
        /// Copy of the litter area's allowed list taken in InitializePhysics and written back by
        /// Complete.
        /// </summary>
        List<Enums.AreaObject> removedList = new List<Enums.AreaObject>();
        /// <summary>
        /// Chosen in InitializePhysics; TowbarConnectedInternal and EnteredAreaInternal dereference
        /// it, so physics initialization must come first.
        /// </summary>
        PushbackArea pushbackArea;
        /// <summary>
        /// Set once by the first towbar connection, so the area start and its score happen only
        /// once; it also gates the disconnect points.
        /// </summary>
        bool towbarConnected;
        FlightTask clearAreaTask;
        FlightTask planeTask;
        /// <summary>
        /// Both subtasks are looked up once here from the flight task by type: one tracks clearing
        /// vehicles away, the other tracks moving the plane.
        /// </summary>
        public OperationStage_Pushback(string name, Operation operation, FlightTask flightTask, JalroRen.Airport.ParkingSpot parking, JalroRen.PathsTool.Point departurePoint) : base(name, operation, flightTask)
        {
            this.parkingSpot = parking;
            this.departurePoint = departurePoint;
            clearAreaTask = flightTask.GetSubtask(Enums.SubtaskType.PushbackMoveAway);
            planeTask = flightTask.GetSubtask(Enums.SubtaskType.PushbackPlane);
        }
        /// <summary>
        /// Singleplayer builds and initializes the physics locally. In multiplayer only non-server
        /// peers disable the plane colliders here, because the server does that in ServerStartStage
        /// before spawning the physics.
        /// </summary>
        protected override void StartStageInternal()
        {
            base.StartStageInternal();
            if (!LocalNetworkManager.GetInstance().MultiplayerEnabled)
            {
                SpawnPhysicsSingleplayer();
            }
            else
            {
                if (!InstanceFinder.IsServer)
                {
                    Operation.Plane.PushbackDisableColliders();
                }
            }
        }
        protected override Transform SetGPSTarget()
        {
            return parkingSpot.GetPoint().transform;
        }

        /// <summary>
        /// The allowed list is cleared before the saved objects are re-added, which removes the
        /// Wingwalker entry added during initialization. LitterRemove then gets null in place of
        /// the WingwalkerRemoved callback.
        /// </summary>
        public override void Complete()
        {
            parkingSpot.GetLitterArea().GetAllowedList().Clear();
            foreach (Enums.AreaObject areaObject in removedList)
            {
                parkingSpot.GetLitterArea().AddAllowed(areaObject);
            }
            parkingSpot.LitterRemove(null);
            Operation.Plane.CompletePushback();
            FlightTask.Complete();
            UIAudio.Instance.CompleteMainTask();
            base.Complete();
            PlatformManager.GetInstance().IncrementAchievementStat(Enums.AchievementStat.push_aircrafts_count);
        }
        /// <summary>
        /// The subtask's extra text shows how many vehicles are still subscribed to the plane's
        /// free area.
        /// </summary>
        void VehicleAreaAdded(CheckObject checkObject)
        {
            clearAreaTask.UpdateExtraTextServerCall(Operation.Plane.VehicleFreeAreaSubscribed().Count.ToString());
        }
        void VehicleAreaRemoved(CheckObject checkObject)
        {
            clearAreaTask.UpdateExtraTextServerCall(Operation.Plane.VehicleFreeAreaSubscribed().Count.ToString());
        }

        /// <summary>
        /// In singleplayer this completes the stage directly. In multiplayer only the server sends
        /// Checkpoint7, and Complete then runs through ClientPushbackComplete on clients.
        /// </summary>
        void VehicleAreaAllRemoved()
        {
            Operation.Plane.StopVehicleFreeArea();
            clearAreaTask.Complete();
            if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
            {
                if (InstanceFinder.IsServer)
                {
                    ServerSyncProgress(Enums.MultiplayerStageCheckpoint.Checkpoint7);
                }
            }
            else
            {
                Complete();
            }
        }


        void WingwalkerRemoved(CheckObject obj)
        {
            // The as-cast yields null when the owner is not an NPCCharacter, and that null is
            // passed on unchanged.
            NPCCharacter npc = obj.GetOwner() as NPCCharacter;

            parkingSpot.WingwalkerAreaCrossed(npc);
        }

        /// <summary>
        /// The base handler is called without the extra object, and its result is ignored. The
        /// return value only says whether this stage handled the event.
        /// </summary>
        public override bool ReceiveEvent(Enums.OperationStage operationStage, object ob = null)
        {
            base.ReceiveEvent(operationStage);
            switch (operationStage)
            {
                case Enums.OperationStage.PushbackTowbarConnected:
                    TowbarConnected();
                    return true;
                case Enums.OperationStage.PushbackEnteredArea:
                    EnteredArea();
                    return true;
         
                case Enums.OperationStage.Pushback_TowbarDisconnected:
                    TowbarDisconnected();
                    return true;
                case Enums.OperationStage.PushbackSupervisorFinish:
                    VehicleSupervisorFinish();
                    return true;
                case Enums.OperationStage.Pushback_LeavingVehicle:
                    LeavingVehicle();
                    return true;
                default:
                    return false;
            }
        }
        /// <summary>
        /// Multiplayer reports the towbar connection through NotifyAboutReadiness, while entering
        /// the area, supervisor finish and leaving use ClientSyncProgress.
        /// </summary>
        void TowbarConnected()
        {
            if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
            {
                NotifyAboutReadiness(Enums.MultiplayerStageCheckpoint.Checkpoint2);
            }
            else
            {
                TowbarConnectedInternal();
            }
        }
        void EnteredArea()
        {
            if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
            {
                ClientSyncProgress(Enums.MultiplayerStageCheckpoint.Checkpoint3);
            }
            else
            {
                EnteredAreaInternal();
            }
        }
    

        void TowbarDisconnected()
        {
            if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
            {
                NotifyAboutReadiness(Enums.MultiplayerStageCheckpoint.Checkpoint4);
            }
            else
            {
                TowbarDisconnectedInternal();
            }
        }
        void VehicleSupervisorFinish()
        {
            if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
            {
                ClientSyncProgress(Enums.MultiplayerStageCheckpoint.Checkpoint5);
            }
            else
            {
                VehicleSupervisorFinishInternal();
            }
        }
        void LeavingVehicle()
        {
            if(LocalNetworkManager.GetInstance().MultiplayerEnabled)
            {
                ClientSyncProgress(Enums.MultiplayerStageCheckpoint.Checkpoint6);
            }
            else
            {
                LeavingVehicleInternal();
            }
        }

        /// <summary>
        /// Freezing the towing vehicle and despawning wingwalkers happen only on the authority
        /// (singleplayer or server). Locking towbar interactions runs on every peer. If the engine
        /// is not already started, it is switched on and one Pushback_Engine point is added.
        /// </summary>
        void EnteredAreaInternal()
        {
            pushbackArea.StopPushbackArea();
            JalroRen.Vehicles.Towbar towbar = Operation.Plane.GetConnectedTowbar();

            if (!LocalNetworkManager.GetInstance().MultiplayerEnabled || InstanceFinder.IsServer)
            {
                parkingSpot.StartWingwalkersDespawn();
                if (towbar != null)
                {
                    towbar.FreezeVehicle();
                }
            }
            if (towbar != null)
            {
                towbar.ToggleLockTowbarInteractions(true);
            }

            if (Operation.Plane.GetPlaneEngineState() != Enums.PlaneEngineState.Start)
            {
                Operation.Plane.ToggleEngine(true);
                operationScore.AddActionPoints(Enums.ScoreSystemAction.Pushback_Engine, 1f);
            }

            parkingSpot.ChangeTaskState(Enums.PushbackState.PumpPlace);
            planeTask.Complete();
        }

        void TowbarConnectedInternal()
        {
            if (!towbarConnected)
            {
                pushbackArea.StartPushbackArea();
                towbarConnected = true;
                operationScore.AddActionPoints(Enums.ScoreSystemAction.Pushback_TowbarConnection, 1f);
            }
        }

        void LeavingVehicleInternal()
        {
            operationScore.AddActionPoints(Enums.ScoreSystemAction.Pushback_LeavingVehicle, 1f);
        }

        /// <summary>
        /// Points are added only if the towbar had been connected earlier in this stage and the
        /// stage is not yet completed.
        /// </summary>
        void TowbarDisconnectedInternal()
        {
            if (towbarConnected && !IsCompleted)
            {
                operationScore.AddActionPoints(Enums.ScoreSystemAction.Pushback_TowbarDisconnected, 1f);
            }
        }
        /// <summary>
        /// The three free-area callbacks are registered before StartVehicleFreeArea. If no vehicle
        /// is subscribed at start (count 0), the all-removed path runs at once rather than waiting
        /// for a removal callback.
        /// </summary>
        void VehicleSupervisorFinishInternal()
        {
            Plane plane = Operation.Plane;
            plane.SetVehicleFreeAreaAdded(VehicleAreaAdded);
            plane.SetVehicleFreeAreaRemoved(VehicleAreaRemoved);
            plane.SetVehicleFreeAreaAllRemoved(VehicleAreaAllRemoved);
            plane.StartVehicleFreeArea();
            clearAreaTask.Active();
            int allowedCount = plane.VehicleFreeAreaSubscribed().Count;
            clearAreaTask.UpdateExtraTextServerCall(allowedCount.ToString());

            if (allowedCount == 0)
            {
                VehicleAreaAllRemoved();
            }
        }
        protected override void SetOperationScore()
        {
            operationScore = new OperationScore(Enums.ScoreSystemOperation.Pushback);
        }


        /// <summary>
        /// On the server the plane colliders are disabled before the physics object is created and
        /// network-spawned.
        /// </summary>
        protected override void ServerStartStage()
        {
            base.ServerStartStage();
            Operation.Plane.PushbackDisableColliders();
            SpawnPushbackPhysics();
        }
        /// <summary>
        /// Server entries mostly re-send the checkpoint they receive, and observer entries do the
        /// actual stage work. A host that is both server and client registers both tables.
        /// </summary>
        protected override void SetupCheckpointActions()
        {
            base.SetupCheckpointActions();

            if (InstanceFinder.IsServer)
            {
                serverCheckpointActionsLookup.Add(Enums.MultiplayerStageCheckpoint.Checkpoint1, ServerSpawnPushbackPhysics);
                serverCheckpointActionsLookup.Add(Enums.MultiplayerStageCheckpoint.Checkpoint2, ServerPushbackTowbarConnected);
                serverCheckpointActionsLookup.Add(Enums.MultiplayerStageCheckpoint.Checkpoint3, ServerPushbackEnteredArea);
                serverCheckpointActionsLookup.Add(Enums.MultiplayerStageCheckpoint.Checkpoint4, ServerPushbackTowbarDisconnected);
                serverCheckpointActionsLookup.Add(Enums.MultiplayerStageCheckpoint.Checkpoint5, ServerVehicleSupervisorFinish);
                serverCheckpointActionsLookup.Add(Enums.MultiplayerStageCheckpoint.Checkpoint6, ServerPushbackLeaveVehicle);
                serverCheckpointActionsLookup.Add(Enums.MultiplayerStageCheckpoint.Checkpoint7, ServerPushbackComplete);

            }
            if (InstanceFinder.IsClient)
            {
                observerCheckpointActionsLookup.Add(Enums.MultiplayerStageCheckpoint.Checkpoint1, InitializePhysics);
                observerCheckpointActionsLookup.Add(Enums.MultiplayerStageCheckpoint.Checkpoint2, ClientPushbackTowbarConnected);
                observerCheckpointActionsLookup.Add(Enums.MultiplayerStageCheckpoint.Checkpoint3, ClientPushbackEnteredArea);
                observerCheckpointActionsLookup.Add(Enums.MultiplayerStageCheckpoint.Checkpoint4, ClientPushbackTowbarDisconnected);
                observerCheckpointActionsLookup.Add(Enums.MultiplayerStageCheckpoint.Checkpoint5, ClientVehicleSupervisorFinish);
                observerCheckpointActionsLookup.Add(Enums.MultiplayerStageCheckpoint.Checkpoint6, ClientPushbackLeaveVehicle);
                observerCheckpointActionsLookup.Add(Enums.MultiplayerStageCheckpoint.Checkpoint7, ClientPushbackComplete);
                
            }
        }

        #region MULTIPLAYER

        [Server]
        void ServerSpawnPushbackPhysics(OperationStageMultiplayerSyncManager.SyncData syncData)
        {
            ServerSyncProgress(Enums.MultiplayerStageCheckpoint.Checkpoint1);
        }


        [Server]
        void ServerPushbackTowbarConnected(OperationStageMultiplayerSyncManager.SyncData syncData)
        {
            ServerSyncProgress(Enums.MultiplayerStageCheckpoint.Checkpoint2);
        }
        [Server]
        void ServerPushbackEnteredArea(OperationStageMultiplayerSyncManager.SyncData syncData)
        {
            ServerSyncProgress(Enums.MultiplayerStageCheckpoint.Checkpoint3);
        }
        [Server]
        void ServerPushbackTowbarDisconnected(OperationStageMultiplayerSyncManager.SyncData syncData)
        {
            // After relaying Checkpoint4, the server strips ownership from both the plane and the
            // pushback physics network object.
            ServerSyncProgress(Enums.MultiplayerStageCheckpoint.Checkpoint4);

            Operation.Plane.RemoveOwnership();
            pushbackPhysics.GetComponent<NetworkBehaviour>().RemoveOwnership();
        }
        [Server]
        void ServerVehicleSupervisorFinish(OperationStageMultiplayerSyncManager.SyncData syncData)
        {
            ServerSyncProgress(Enums.MultiplayerStageCheckpoint.Checkpoint5);
        }
        [Server]
        void ServerPushbackLeaveVehicle(OperationStageMultiplayerSyncManager.SyncData syncData)
        {
            ServerSyncProgress(Enums.MultiplayerStageCheckpoint.Checkpoint6);
        }
        [Server]
        void ServerPushbackComplete(OperationStageMultiplayerSyncManager.SyncData syncData)
        {
            ServerSyncProgress(Enums.MultiplayerStageCheckpoint.Checkpoint7);
        }
        #endregion

        #region MULTIPLAYER
        [Client]
        void ClientPushbackTowbarConnected(OperationStageMultiplayerSyncManager.SyncData syncData)
        {
            TowbarConnectedInternal();
        }
        [Client]
        void ClientPushbackEnteredArea(OperationStageMultiplayerSyncManager.SyncData syncData)
        {
            EnteredAreaInternal();
        }
        [Client]
        void ClientPushbackTowbarDisconnected(OperationStageMultiplayerSyncManager.SyncData syncData)
        {
            TowbarDisconnectedInternal();
        }
        [Client]
        void ClientVehicleSupervisorFinish(OperationStageMultiplayerSyncManager.SyncData syncData)
        {
            VehicleSupervisorFinishInternal();
        }
        [Client]
        void ClientPushbackLeaveVehicle(OperationStageMultiplayerSyncManager.SyncData syncData)
        {
            LeavingVehicleInternal();
        }
        [Client]
        void ClientPushbackComplete(OperationStageMultiplayerSyncManager.SyncData syncData)
        {
            Complete();
        }
        #endregion

        /// <summary>
        /// The physics object is passed to InitializePhysics directly here, which skips the
        /// sync-data path used by clients.
        /// </summary>
        void SpawnPhysicsSingleplayer()
        {
            Operation.Plane.PushbackDisableColliders();
            CreatePhysics();
            InitializePhysics(pushbackPhysics.GetComponent<JalroRen.Vehicles.PlanePushbackPhysics>());
        }


        /// <summary>
        /// The spawned physics object's NetworkBehaviour travels with Checkpoint1, and clients look
        /// it up from that sync data in InitializePhysics(syncData).
        /// </summary>
        [Server]
        void SpawnPushbackPhysics()
        {
            CreatePhysics();
            InstanceFinder.ServerManager.Spawn(pushbackPhysics.gameObject);
            ServerSyncProgress(Enums.MultiplayerStageCheckpoint.Checkpoint1, new OperationStageMultiplayerSyncManager.SyncData()
            {
                NetworkBehaviour = pushbackPhysics.GetComponent<NetworkBehaviour>()
            });
        }

        void CreatePhysics()
        {
            Plane plane = Operation.Plane;
            Transform planeMoving = plane.GetMoving();
            // The prefab is placed at the position and rotation of the plane's moving transform,
            // so the physics starts where the plane currently sits.
            pushbackPhysics = GameObject.Instantiate(plane.pushbackPhysicsPrefab, planeMoving.position, planeMoving.rotation).GetComponent<JalroRen.Vehicles.PlanePushbackPhysics>();

        }

       
        [Client]
        void InitializePhysics(OperationStageMultiplayerSyncManager.SyncData syncData)
        {
            InitializePhysics(syncData.NetworkBehaviour.GetComponent<JalroRen.Vehicles.PlanePushbackPhysics>());
        }

        /// <summary>
        /// The flight task and plane subtask are activated, and the plane is put into pushback mode
        /// with the given physics. The first pushback area in list order whose second point lies on
        /// the computed path is chosen. That point becomes the plane's last non-virtual point and
        /// follow-point position before towbar connection checking starts.
        /// </summary>
        void InitializePhysics(JalroRen.Vehicles.PlanePushbackPhysics physics)
        {
            Operation.Plane.transform.position = Vector3.zero;
            FlightTask.Active();
            planeTask.Active();
          
            Operation.Plane.PreparePushbackMode(physics);

            parkingSpot.CreateNewTask(parkingSpot, Operation.Plane);
            List<PathElement> pathElements = Pathfinding.GetPath(parkingSpot.GetPoint(), departurePoint);

            foreach (PushbackArea area in parkingSpot.GetPushbackAreas())
            {
                if (Pathfinding.HasPoint(area.GetSecondPushbackPoint(), pathElements))
                {
                    pushbackArea = area;
                    break;
                }
            }
            Operation.Plane.LastNonVirtualPoint = pushbackArea.GetSecondPushbackPoint();
            Operation.Plane.GetFollowPoint().transform.position = pushbackArea.GetSecondPushbackPoint().transform.position;
            Operation.Plane.TowbarConnectStartChecking();

            // Items are copied before the list is cleared because the same list object is cleared
            // next. For example, allowed {A, B} becomes removedList {A, B}, and allowed becomes
            // {Wingwalker}.
            foreach (Enums.AreaObject areaObject in parkingSpot.GetLitterArea().GetAllowedList())
            {
                removedList.Add(areaObject);
            }
            parkingSpot.GetLitterArea().GetAllowedList().Clear();
            parkingSpot.GetLitterArea().AddAllowed(Enums.AreaObject.Wingwalker);
            parkingSpot.LitterRemove(WingwalkerRemoved);
        }
    }
}
