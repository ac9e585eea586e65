/*
 * Creates the aircraft for an arrival operation and hands it to the operation once it exists. In
 * single player the spawn point loads the plane from an addressable, and InitializePlane sets it
 * up when the load callback fires. In multiplayer the server instantiates and network-spawns a
 * copy of planeObj, and each client sets it up when the Checkpoint1 sync arrives. A stage built
 * with inQueue only registers itself with ScenarioSystem on start and spawns later on the
 * SpawnPLane event. Setup assigns the plane, places it, applies code, arrival time, wheel data and
 * skin, then completes the stage.
 */
using FishNet;
using FishNet.Connection;
using FishNet.Managing;
using FishNet.Object;
using FMODUnity;
using JalroRen.Airport;
using JalroRen.PathsTool;
using JalroRen.UI;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace JalroRen.Scenarios
{
    public class OperationStage_SpawnPlane : OperationStage
    {
        string flightCode; //Kod lotu, np. LOT123
        string arrivalTime; //Czas lądowania
        /// <summary>
        /// Addressable used only by the single-player path; the spawn point loads it.
        /// </summary>
        AssetReference planeAddress;
        /// <summary>
        /// Template that the server copies with Instantiate in multiplayer; the spawned copy, not
        /// this object, becomes the operation's plane.
        /// </summary>
        Plane planeObj;
        PlaneSpawnPoint planeSpawnPoint;
        Enums.PlaneEngineState planeEngineInitialState; //Stan silników samolotu z chwilą gdy został stworzony, zazwyczaj Idle
        ParkingSpot parkingSpot;
        /// <summary>
        /// When set, this plane counts toward ScenarioSystem's planes-to-spawn-on-init tally: +1
        /// when spawning is requested and -1 after setup, so the tally returns to its earlier value
        /// once the plane is ready.
        /// </summary>
        bool spawnOnScene;

        List<Flight> flights;
        private string planeSkin;
        /// <summary>
        /// Defers spawning: starting the stage only enqueues it, and the spawn waits for the
        /// SpawnPLane event.
        /// </summary>
        private bool inQueue;

        public OperationStage_SpawnPlane(string name, Operation operation, AssetReference planeAddress, PlaneSpawnPoint planeSpawnPoint, string flightCode, ParkingSpot parkingSpot, string planeSkin, Plane planeObj, string arrivalTime = "", Enums.PlaneEngineState planeEngineInitialState = Enums.PlaneEngineState.Idle, bool spawnOnScene = false, bool inQueue = false) : base(name, operation)
        {
            this.planeAddress = planeAddress;
            this.planeObj = planeObj;
            this.planeSpawnPoint = planeSpawnPoint;
            this.flightCode = flightCode;
            this.arrivalTime = arrivalTime;
            this.planeEngineInitialState = planeEngineInitialState;
            this.spawnOnScene = spawnOnScene;
            this.planeSkin = planeSkin;
            this.inQueue = inQueue;

            // Reserves the spot passed in as soon as the stage is constructed, before it starts.
            PlaneManager.GetInstance().BlockSpot(parkingSpot);
        }
        public override bool ReceiveEvent(Enums.OperationStage operationStage, object ob = null)
        {
            base.ReceiveEvent(operationStage, ob);
            // This event is how a queued stage finally spawns; returning true marks it handled,
            // and any other event returns false.
            if (operationStage == Enums.OperationStage.SpawnPLane)
            {
                SpawnPlane();
                return true;
            }
            return false;
        }

        public void SetFlights(List<Flight> flights)
        {
            this.flights = flights;
        }
        protected override void StartStageInternal()
        {
            base.StartStageInternal();

            if (inQueue)
            {
                ScenarioSystem.GetInstance().AddSpawnPlaneStageToQueue(this);
                return;
            }
            SpawnPlane();

        }

        private void SpawnPlane()
        {
            // In multiplayer nothing is loaded here, because the server spawns through
            // ServerStartStage, but the tally below is still incremented.
            if (!LocalNetworkManager.GetInstance().MultiplayerEnabled)
            {
                SpawnPlaneSingleplayer();
            }

            if (spawnOnScene)
            {
                ScenarioSystem.GetInstance().AddNumberOfPlanesToSpawnOnInit(1);
            }
        }

        private void SpawnPlaneSingleplayer()
        {
            planeSpawnPoint.SpawnPlane(planeAddress, InitializePlane);
        }

        private void InitializePlane(GameObject result)
        {
            // Load callback: the loaded object must carry a Plane component.
            InitializePlane(result.GetComponent<Plane>());
        }

        private void InitializePlane(Plane plane)
        {
            // Assign first, since every following line reads the plane back through
            // Operation.Plane.
            AssignPlane(plane);

            Operation.Plane.transform.position = Vector3.zero;
            // Places the plane at the spawn point, facing the point's forward direction and kept
            // upright by Vector3.up.
            Operation.Plane.TeleportPlane(planeSpawnPoint.transform.position, Quaternion.LookRotation(planeSpawnPoint.transform.forward, Vector3.up));
            Operation.Plane.Initialize(planeSpawnPoint.GetComponent<Point>(), planeEngineInitialState);

            Operation.PlaneCode = flightCode;
            Operation.Plane.SetArrivalTime(arrivalTime);
            Operation.Plane.SetPlaneCode(flightCode);
            // The wheel setting comes from the planes list entry for this operation's plane model.
            Operation.Plane.SetWheelB737(ScenarioSystem.GetInstance().GetPlanesList().GetPlaneData(Operation.GetPlaneModel()).wheelB737);
            Operation.Plane.GetPlaneSkinGraphics().SetSkin(planeSkin);

            if (spawnOnScene)
            {
                ScenarioSystem.GetInstance().AddNumberOfPlanesToSpawnOnInit(-1);
            }

            // Completes only after setup, so the following stages get a configured plane.
            Complete();
        }

        public void AssignPlane(Plane plane)
        {
            Operation.SetPlane(plane);
            // Flights are optional: if SetFlights was never called, only the operation receives
            // the plane.
            if (flights != null)
            {
                foreach (Flight flight in flights)
                {
                    flight.Plane = plane;
                }
            }
        }

        //Tworzenie samolotu dla trybu multiplayer

        protected override void SetupCheckpointActions()
        {
            base.SetupCheckpointActions();
            if (InstanceFinder.IsClient)
            {
                // Clients set the plane up when the server reports Checkpoint1.
                observerCheckpointActionsLookup.Add(Enums.MultiplayerStageCheckpoint.Checkpoint1, InitializePlane);
            }
        }

        [Server]
        protected override void ServerStartStage()
        {
            base.ServerStartStage();
            SpawnPlaneMulti();
        }

        [Server]
        private void SpawnPlaneMulti()
        {
            Plane newPlaneObj = UnityEngine.Object.Instantiate(planeObj);
            // The networked copy is then sent to observers as the sync payload, and each client
            // finishes setup from it in InitializePlane(SyncData).
            InstanceFinder.ServerManager.Spawn(newPlaneObj.gameObject);

            ServerSyncProgress(Enums.MultiplayerStageCheckpoint.Checkpoint1, new OperationStageMultiplayerSyncManager.SyncData()
            {
                NetworkBehaviour = newPlaneObj
            });
        }

        [Client]
        private void InitializePlane(OperationStageMultiplayerSyncManager.SyncData syncData)
        {
            InitializePlane(syncData.NetworkBehaviour.GetComponent<Plane>());
        }
    }
}
