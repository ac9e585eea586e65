/*
 * Holds the stage tree of one scenario operation and moves play through it. Setting the tree
 * starts its root stage, but only in single player or on the host. Gameplay events go to stages
 * that are started and not completed. Multiplayer checkpoints go to unfinished stages with a
 * matching ID. When a stage completes, NextStage closes its flight on the tablet if it was the
 * flight's last task, may show an end screen, and starts each successor whose predecessors are all
 * complete, moving the tablet pin along when this operation's plane is pinned.
 */
using System.Collections.Generic;
using UnityEngine;
using static JalroRen.Scenarios.OperationStageMultiplayerSyncManager;

namespace JalroRen.Scenarios
{
    public class Operation
    {
        /// <summary>
        /// Null until SetOperationStages runs, and every stage query reads it, so that call must
        /// come first.
        /// </summary>
        private Tree<OperationStage> operationStages;
        public Plane Plane { get; private set; } = null;
        //Used for case, when player quits scenario while in game, plane references are saved to scenario, after returning
        //back to the game with the existing session, a new Plane will be assigned to this string. 
        private string planeModel;
        private bool isTutorialOperation;
        private Enums.Roaming roaming;

        public string PlaneCode { get; set; }

        public void SetPlaneModel(string planeModel)
        {
            this.planeModel = planeModel;
        }

        public string GetPlaneModel()
        {
            return planeModel;
        }

        public Enums.Roaming GetRoaming()
        {
            return roaming;
        }

        /// <summary>
        /// Keeps stages in the order the tree yields its keys; a stage not yet started is left out
        /// even if it is unfinished.
        /// </summary>
        public List<OperationStage> GetActiveStages()
        {
            List<OperationStage> stages = new();

            foreach (var stage in operationStages.GetKeys())
            {
                if (stage.Started && !stage.IsCompleted)
                {
                    stages.Add(stage);
                }
            }
            return stages;
        }

        private List<OperationStage> GetNotCompletedStages()
        {
            List<OperationStage> stages = new();

            foreach (var stage in operationStages.GetKeys())
            {
                if (!stage.IsCompleted)
                {
                    stages.Add(stage);
                }
            }
            return stages;
        }

        /// <summary>
        /// Each active stage gets the event even after an earlier one accepted it. The result is
        /// true if any stage accepted it, so stages returning false, true, false give true.
        /// </summary>
        public bool SendEvent(Enums.OperationStage operationStage, object obj = null)
        {
            bool eventReceived = false;
            var activeStages = GetActiveStages();
            foreach (var stage in activeStages)
            {
                bool eventReceivedTemp = stage.ReceiveEvent(operationStage, obj);
                if (!eventReceived)
                {
                    eventReceived = eventReceivedTemp;
                }
            }
            return eventReceived;
        }

        /// <summary>
        /// Assigning a new tree runs Initialize again, which starts that tree's root.
        /// </summary>
        public void SetOperationStages(Tree<OperationStage> operationStages)
        {
            this.operationStages = operationStages;
            Initialize();
        }

        public void SetPlane(Plane plane)
        {
            Plane = plane;
        }

        public void RemovePlaneRef()
        {
            Plane = null;
        }

        private void Initialize()
        {
            // A multiplayer client leaves the root unstarted; only a single player or the host
            // starts it here.
            if (!FlagsManager.GetFlag(FlagName.Multiplayer) || FlagsManager.GetFlag(FlagName.IsHost))
            {
                operationStages.Root.Start();
            }
        }

        public void AddToNode(OperationStage prevValue, OperationStage value)
        {
            operationStages.AddToNode(prevValue, value);
        }

        public void NextStage(OperationStage completed)
        {
            var next = operationStages.GetNext(completed);

            // The flight is closed only when the completed stage's task is the last in its flight.
            // After that, normal play shows the end game screen once no flight task is left
            // outside the tutorial. Challenge mode shows its own screen once no player task is
            // left.
            if(completed.FlightTask != null && UI.Tablet.IsFlightTaskTheLastOneInCurrentFlight(completed.FlightTask))
            {
                UI.Tablet.CompleteFlight(completed.FlightTask.Flight);
                if (UI.Tablet.IsPlanePinned(Plane))
                {
                    UI.Tablet.ManageFlightsSwitching(completed.FlightTask);
                }
                if (!ScenarioSystem.GetInstance().GetChallenge())
                {
                    if (!UI.Tablet.IsAnyFlightTaskLeft() && !FlagsManager.GetFlag(FlagName.Tutorial))
                    {
                        UI.UIManager.Instance.ShowEndGameScreen();
                    }
                }
                else
                {
                    if (!UI.Tablet.IsAnyPlayerTaskLeft())
                    {
                        UI.UIManager.Instance.ShowEndChallengeScreen();
                    }
                }
            }

            // A successor that is not yet started starts only when all its predecessors are
            // completed. Example: C follows A (done) and B (not done), so B is pinned and C waits
            // until NextStage(B) runs.
            for (int i = 0; i < next.Count; i++)
            {
                if (!next[i].Started)
                {
                    var prev = operationStages.GetPrev(next[i]);

                    bool starting = true;
                    for (int j = 0; j < prev.Count; j++)
                    {
                        if (!prev[j].IsCompleted)
                        {
                            starting = false;
                            TryPinTask(prev[j]);
                            break;
                        }
                    }
                    if (starting)
                    {
                        TryPinTask(next[i]);
                        next[i].Start();
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing unless this operation's plane is pinned. Otherwise it clears the last pin
        /// first, so a stage without a flight task leaves nothing pinned.
        /// </summary>
        private void TryPinTask(OperationStage operationStage)
        {
            if(!UI.Tablet.IsPlanePinned(Plane))
            {
                return;
            }

            UI.Tablet.UnpinLastSelectedTask();
            if (operationStage.FlightTask != null)
            {
                UI.Tablet.PinTask(operationStage.FlightTask);
            }
        }

        /// <summary>
        /// Only the tutorial flag and roaming are set here; the stage tree and plane are supplied
        /// later.
        /// </summary>
        public Operation(bool isTutorialOperation, Enums.Roaming roaming = Enums.Roaming.None)
        {
            this.isTutorialOperation = isTutorialOperation;
            this.roaming = roaming;
        }

        /// <summary>
        /// Unlike SendEvent, this also reaches stages not yet started, filtered by ID. An ID that
        /// matches no unfinished stage returns false.
        /// </summary>
        public bool SendStageCheckpoint(bool asServer, int ID, Enums.MultiplayerStageCheckpoint checkpoint, SyncData syncData = default)
        {
            bool eventReceived = false;
            var activeStages = GetNotCompletedStages();
            foreach (var stage in activeStages)
            {
                if (stage.ID == ID)
                {
                    bool eventReceivedTemp = stage.ReceiveStageCheckpoint(asServer, checkpoint, syncData);
                    if (!eventReceived)
                    {
                        eventReceived = eventReceivedTemp;
                    }
                }
            }
            return eventReceived;
        }

        /// <summary>
        /// Uses the same routing over unfinished stages with a matching ID as SendStageCheckpoint,
        /// calling each match's ResetStageCheckpoint. Returns true if any match reports success.
        /// </summary>
        public bool ResetStageCheckpoint(bool asServer, int ID, Enums.MultiplayerStageCheckpoint checkpoint, SyncData syncData = default)
        {
            bool eventReceived = false;
            var activeStages = GetNotCompletedStages();
            foreach (var stage in activeStages)
            {
                if (stage.ID == ID)
                {
                    bool eventReceivedTemp = stage.ResetStageCheckpoint(checkpoint);
                    if (!eventReceived)
                    {
                        eventReceived = eventReceivedTemp;
                    }
                }
            }
            return eventReceived;
        }
    }
}
