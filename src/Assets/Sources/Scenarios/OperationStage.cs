using static Enums;
using JalroRen.PathsTool;
using JalroRen.UI;
using System;
using System.Collections.Generic;
using UnityEngine;

using FishNet;
using FishNet.Managing;
using FishNet.Object;
using FishNet.Connection;

namespace JalroRen.Scenarios
{
    public abstract class OperationStage
    {
        private static int NextID;

        protected readonly Dictionary<MultiplayerStageCheckpoint, Action<OperationStageMultiplayerSyncManager.SyncData>>
            serverCheckpointActionsLookup = new();

        protected readonly Dictionary<MultiplayerStageCheckpoint, Action<OperationStageMultiplayerSyncManager.SyncData>>
            observerCheckpointActionsLookup = new();

        protected readonly Dictionary<MultiplayerStageCheckpoint, int> playersReachedCheckpoint = new();

        public OperationScore operationScore;

        public int ID { get; private set; }
        public string Name { get; private set; }
        public Operation Operation { get; private set; }
        public FlightTask FlightTask { get; private set; }
        public bool IsCompleted { get; private set; }

        public bool Started { get; set; }
        public bool IsHost { get; private set; }


        /// <summary>
        /// method name - client's side
        /// </summary>
        public Pair<string, Action>[] SyncMethods { get; protected set; }
        /// <summary>
        /// method name - client's side
        /// param - server's side
        /// </summary>
        public Pair<string, Action<string>>[] SyncMethodsWithParams { get; protected set; }

        /// <summary>
        /// OperationStage must live after FlightTask completion to receive notifications from the OperationSystem API.
        /// It's responsible for handling the flight and preferably for things directly related to it.
        /// If you want to connect two different FlightTasks, create new OperationStage, not new FlightTask.
        /// </summary>
        /// <param name="flightTask">Operation stage's FlightTask</param>
        public OperationStage(string name, Operation operation, FlightTask flightTask)
        {
            Name = name;
            Operation = operation;
            FlightTask = flightTask;
            IsHost = FlagsManager.GetFlag(FlagName.IsHost) || !FlagsManager.GetFlag(FlagName.Multiplayer);

            ID = NextID++;
            ScenarioSystem.OperationStages.Add(this);

            SetOperationScore();

            if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
            {
                SetupCheckpointActions();
                InitializeCheckpointLookup();
            }
        }

        /// <summary>
        /// OperationStage must live after FlightTask completion to receive notifications from the OperationSystem API.
        /// It's responsible for handling the flight and preferably for things directly related to it.
        /// If you want to connect two different FlightTasks, create new OperationStage, not new FlightTask.
        /// Use this constructor when you don't need reference to FlightTask.  
        /// </summary>
        public OperationStage(string name, Operation operation)
        {
            Name = name;
            Operation = operation;
            FlightTask = null;
            IsHost = FlagsManager.GetFlag(FlagName.IsHost) || !FlagsManager.GetFlag(FlagName.Multiplayer);

            ID = NextID++;
            ScenarioSystem.OperationStages.Add(this);

            SetOperationScore();

            if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
            {
                SetupCheckpointActions();
                InitializeCheckpointLookup();
            }
        }

        public virtual void Start()
        {
            Started = true;

            if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
            {
                NotifyAboutReadiness(MultiplayerStageCheckpoint.Start);
            }
            else
            {
                StartStageInternal();

                Transform gpsTarget = SetGPSTarget();
                if (gpsTarget != null)
                {
                    MapViewController.SetPathTarget(gpsTarget, FlightTask.Flight);
                }
            }

            if (!string.IsNullOrEmpty(Name) && FlightTask != null)
            {
                LogCreator.Log("Started Operation Stage: " + Name + " on Flight: " + FlightTask.Flight.Name + " on Gate: " + FlightTask.Flight.ParkingName);
            }
        }

        protected virtual void StartStageInternal()
        {

        }

        protected virtual Transform SetGPSTarget() => null;

        public virtual void Complete()
        {
            if (FlightTask != null)
            {
                MapViewController.RemovePathTarget(FlightTask.Flight);
            }

            SendScoreToScoreSystem();

            IsCompleted = true;
            Operation.NextStage(this);
        }

        protected void Sync(string name)
        {
            if (IsHost)
            {
                SyncOperationStage.Instance.Sync(name, ID);
            }
        }

        protected void Sync(string name, string param)
        {
            if (IsHost)
            {
                SyncOperationStage.Instance.Sync(name, ID, param);
            }
        }

        public static void ResetNextID()
        {
            NextID = 0;
        }

        /// <summary>
        /// OperationStage class inherit script class can override this emethod to use it in Operation API.
        /// </summary>
        /// <param name="operationStage">Enum reference</param>
        /// <param name="ob">Can be any object needed to inform the OperationStage that the Operation API has completed something else.</param>
        public virtual bool ReceiveEvent(Enums.OperationStage operationStage, object ob = null)
        {
            if (operationStage == Enums.OperationStage.CompleteCurrentTask)
            {
                Complete();
                return true;
            }
            return false;
        }

        public bool AllTasksCompleted()
        {
            foreach (FlightTask task in FlightTask.SubTasks)
            {
                if (task.State != FlightTask.TaskState.Completed && task.State != FlightTask.TaskState.Failed)
                {
                    return false;
                }
            }

            return true;
        }


        protected virtual void SetOperationScore()
        {

        }

        void SendScoreToScoreSystem()
        {
            if(operationScore == null)
            {
                return;
            }
            CalculateScore();
            ScoreSystem.Instance.AddOperationScore(operationScore);
        }

        protected virtual void CalculateScore()
        {

        }

        /// <summary>
        /// Received notifications from other clients (server-side) or the server (observer-side).
        /// This method is called by the OperationStageMultiplayerSyncManager whenever it receives
        /// a notification from a client or the server.
        /// The method checks if all required notifications have been received and only then
        /// triggers the server or observer-side action.
        /// </summary>
        /// <param name="asServer">Determines if receiving checkpoint on the server or the client sides</param>
        /// <param name="checkpoint">Checkpoint enum to determine which action triggers</param>
        public bool ReceiveStageCheckpoint(bool asServer, MultiplayerStageCheckpoint checkpoint, OperationStageMultiplayerSyncManager.SyncData syncData = new())
        {
            if(LocalNetworkManager.GetInstance().MultiplayerEnabled == false)
            {
                return false;
            }
            
            if (asServer)
            {
                int playersReachedCheckpointCount = playersReachedCheckpoint[checkpoint];
                playersReachedCheckpointCount++;

                if (playersReachedCheckpointCount > LocalNetworkManager.GetInstance().GetPlayersCount())
                {
                    Debug.LogError("Number of notifications is greater than number of players in game.");
                    return false;
                }


                playersReachedCheckpoint[checkpoint] = playersReachedCheckpointCount;

                if (playersReachedCheckpointCount == LocalNetworkManager.GetInstance().GetPlayersCount())
                {
                    playersReachedCheckpoint[checkpoint] = 0;

                    if (serverCheckpointActionsLookup.TryGetValue(checkpoint, out Action<OperationStageMultiplayerSyncManager.SyncData> serverAction))
                    {
                        serverAction.Invoke(syncData);
                    }
                    else
                    {
                        Debug.LogError(
                            "PlaneCode: " + Operation.PlaneCode +
                            "\n" +
                            "Operation name: " + Name +
                            "\n" +
                            "No \"" + checkpoint + "\" checkpoint in the server's side lookup.");
                        
                        return false;
                    }
                }
            }
            else
            {
                if (observerCheckpointActionsLookup.TryGetValue(checkpoint, out Action<OperationStageMultiplayerSyncManager.SyncData> observerAction))
                {
                    observerAction.Invoke(syncData);
                }
                else
                {
                    Debug.LogError(
                        "PlaneCode: " + Operation.PlaneCode +
                        "\n" +
                        "Operation name: " + Name +
                        "\n" +
                        "No \"" + checkpoint + "\" checkpoint in the client's side lookup.");
                    
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Forgets the notifications received so far for the checkpoint (server-side), as reaching it with every player does.
        /// </summary>
        public bool ResetStageCheckpoint(MultiplayerStageCheckpoint checkpoint)
        {
            playersReachedCheckpoint[checkpoint] = 0;
            return true;
        }

        protected virtual void SetupCheckpointActions()
        {
            if (InstanceFinder.IsServer)
            {
                serverCheckpointActionsLookup.Add(MultiplayerStageCheckpoint.Start, ServerStartStageMultiplayer);
            }

            if (InstanceFinder.IsClient)
            {
                observerCheckpointActionsLookup.Add(MultiplayerStageCheckpoint.Start, ClientStartStageMultiplayer);
            }
        }

        [Server]
        private void ServerStartStageMultiplayer(OperationStageMultiplayerSyncManager.SyncData syncData)
        {
            ServerStartStage();
        }

        [Server]
        protected virtual void ServerStartStage()
        {
            ServerSyncProgress(MultiplayerStageCheckpoint.Start);
        }

        [Client]
        private void ClientStartStageMultiplayer(OperationStageMultiplayerSyncManager.SyncData syncData)
        {
            StartStageInternal();
        }

        [Server]
        protected void ServerSyncProgress(MultiplayerStageCheckpoint checkpoint, OperationStageMultiplayerSyncManager.SyncData syncData = new())
        {
            LocalNetworkManager.GetInstance().OperationStageMultiplayerSyncManager.ObserverRpcSyncProgress(ID, checkpoint, syncData);
        }

        [Client]
        protected void NotifyAboutReadiness(MultiplayerStageCheckpoint checkpoint, OperationStageMultiplayerSyncManager.SyncData syncData = new())
        {
            LocalNetworkManager.GetInstance().OperationStageMultiplayerSyncManager.ServerRpcReceiveNotification(ID, checkpoint, syncData);
        }

        [Client]
        protected void ClientSyncProgress(MultiplayerStageCheckpoint checkpoint, OperationStageMultiplayerSyncManager.SyncData syncData = new())
        {
            LocalNetworkManager.GetInstance().OperationStageMultiplayerSyncManager.ServerRpcSyncProgress(ID, checkpoint, syncData);
        }

        private void InitializeCheckpointLookup()
        {
            foreach (MultiplayerStageCheckpoint checkpoint in Enum.GetValues(typeof(MultiplayerStageCheckpoint)))
            {
                playersReachedCheckpoint.Add(checkpoint, 0);
            }
        }
    }
}
