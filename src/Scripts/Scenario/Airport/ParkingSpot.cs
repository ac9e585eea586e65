/*
 * Awake wires the spot's check areas to callbacks for marshalling, litter, bus arrival and crew
 * despawn. While a plane is inside a marshall area, its front wheel is steered every frame. An
 * arriving bus is unloaded if it carries this plane's passengers; if a transfer is pending, it is
 * instead filled from the plane when empty. CreateNewTask spawns two wingwalkers and a supervisor
 * into a PushbackTask, and that task's coroutine runs until the despawn area has taken them all.
 * The callbacks read the plane, transfer and task set by SetPlane, AddBusTransfer and
 * CreateNewTask, so those calls must come first.
 */
using FishNet;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using JalroRen.Scenarios;
using JalroRen.Vehicles;

namespace JalroRen.Airport
{
    public class ParkingSpot : DestinationPlace
    {
        [field: Header("Jetway")]
        [field: SerializeField] public JetwayRestArea JetwayRestArea { get; private set; }
        [field: SerializeField] public JetWayController Jetway { get; private set; }
        [field: SerializeField] public GameObject chocksStack { get; private set; }
        [SerializeField] private bool skipFirstPointDeparture;
        [SerializeField] private GameObject bollardsStack;
        /// <summary>
        /// FormerlySerializedAs keeps values saved under the old field name, so dropping the
        /// attribute would lose the assignments already stored in scenes.
        /// </summary>
        [FormerlySerializedAs("frontWheelStopingTransform")]
        [SerializeField] private Transform wheelStopB737;
        [SerializeField] private Transform wheelStopA320;
        [SerializeField] private Enums.PassengerGate parkingSpotNumber;

        [Header("Marshall")]
        [SerializeField] private Transform marshallStandTransform;
        [SerializeField] private Transform marshallCameraTarget;
        [SerializeField] private PathsTool.Point waitForMarshalPoint;

        [SerializeField] private ParkingLine parkingLine;
        [SerializeField] private GameObject parkingLineVisualPrefab;
        [SerializeField] private ParkingLine finishLine;
        [SerializeField] private CheckArea leftMarshall;
        [SerializeField] private CheckArea rightMarshall;
        [SerializeField] private CheckArea litterArea;
        [SerializeField] private List<PushbackArea> pushbackAreas;
        [SerializeField] private Transform supervisorSpawn;
        [SerializeField] private CheckArea supervisorDespawnArea;
        [SerializeField] private ChoksBox chocksBox;
        [SerializeField] private CheckArea bollardArea;

        /// <summary>
        /// Holds the one steering coroutine started by either marshall area; the removed callbacks
        /// stop whatever this points to and then clear it.
        /// </summary>
        private Coroutine marshallCoroutine;
        /// <summary>
        /// Hooks set through LitterAdd and LitterRemove; the litter area callbacks forward to them
        /// and do nothing while they are unset.
        /// </summary>
        private Delegates.AreaAction litterRemove;
        private Delegates.AreaAction litterAdd;
        private Plane plane;
        /// <summary>
        /// Pending transfer from AddBusTransfer; while it is non-null, BusAreaAdded fills an
        /// arriving empty bus from the plane and then sets this back to null.
        /// </summary>
        private BusTransfer busTransfer;
        /// <summary>
        /// Created by CreateNewTask; the pushback, despawn and state-change methods dereference it,
        /// so a task must exist before they run.
        /// </summary>
        private PushbackTask pushbackTask;
        private PathsTool.Point point;
        /// <summary>
        /// At most one marker exists at a time, because turning the marker on destroys any previous
        /// instance first.
        /// </summary>
        private GameObject parkingLineVisual;

        public PathsTool.Point PathPoint {get; private set;}
        public PathsTool.Point WaitForMarshalPoint => waitForMarshalPoint;
        public Transform WheelStopB737 => wheelStopB737;
        public Transform MarshallStandTransform => marshallStandTransform;
        public Transform MarshallCameraTarget => marshallCameraTarget;
        /// <summary>
        /// Assigning replaces the previous hook rather than adding to it, so only the latest action
        /// receives litter-area entries.
        /// </summary>
        public void LitterAdd(Delegates.AreaAction action)
        {
            litterAdd = action;
        }
        public void LitterRemove(Delegates.AreaAction action)
        {
            litterRemove = action;
        }
        public CheckArea GetLitterArea()
        {
            return litterArea;
        }
        public ParkingLine GetParkingLine()
        {
            return parkingLine;
        }
        public ParkingLine GetFinishLine()
        {
            return finishLine;
        }
        public bool GetSkipFirstPointDeparture()
        {
            return skipFirstPointDeparture;
        }
        public Enums.PassengerGate GetPassengerGate()
        {
            return parkingSpotNumber;
        }
        public CheckArea GetBusArea()
        {
            return busArea;
        }
        public void SetPlane(Plane plane)
        {
            this.plane = plane;
        }
        public Plane GetPlane()
        {
            return plane;
        }
        public Transform GetSupervisorSpawn()
        {
            return supervisorSpawn;
        }
        public Transform GetSupervisroDespawn()
        {
            return supervisorDespawnArea.transform;
        }
        public List<PushbackArea> GetPushbackAreas()
        {
            return pushbackAreas;
        }
        public ChoksBox GetChocksBox()
        {
            return chocksBox;
        }

        public PathsTool.Point GetPoint()
        {
            return point;
        }
        /// <summary>
        /// The null-conditional calls skip areas that were left unassigned. Each pushback area gets
        /// this spot through Init so it can call back into it.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            // point and PathPoint cache the same PathsTool.Point from this object, so GetPoint and
            // PathPoint return the same reference.
            point = GetComponent<PathsTool.Point>();
            PathPoint = GetComponent<PathsTool.Point>();

            leftMarshall?.SetAddedAction(LeftMarshallAdded);
            leftMarshall?.SetRemovedAction(LeftMarshallRemoved);
            rightMarshall?.SetAddedAction(RightMarshallAdded);
            rightMarshall?.SetRemovedAction(RightMarshallRemoved);
            litterArea?.SetAddedAction(LitterAreaAdded);
            litterArea?.SetRemovedAction(LitterAreaRemoved);

            busArea?.SetAddedAction(BusAreaAdded);

            foreach (PushbackArea area in pushbackAreas)
            {
                area.Init(this);
            }
            supervisorDespawnArea?.SetAddedAction(SupervisorDespawnAreaAdded);
        }
        public void AddBusTransfer(Plane plane, ParkingSpot parkingSpot, int amount, bool loadIn)
        {
            busTransfer = new BusTransfer(plane, parkingSpot, amount, loadIn);
        }
        #region Wheel stop
        /// <summary>
        /// A true flag returns the B737 wheel stop and false returns the A320 one, so any caller
        /// that is not asking for a B737 gets the A320 mark.
        /// </summary>
        public Vector3 GetCorrectedPosition(bool wheelB737)
        {
            if (wheelB737)
                return wheelStopB737.position;
            return wheelStopA320.position;
        }
        #endregion
        #region Bus parking
        /// <summary>
        /// The owner of the entering object is cast to ShuttleBus, so this callback expects only
        /// buses to enter the bus area.
        /// </summary>
        public void BusAreaAdded(CheckObject obj)
        {
            ShuttleBus shuttleBus = obj.GetOwner() as ShuttleBus;

            // With no transfer pending, a bus counts only if it carries passengers whose plane
            // equals this spot's plane. Such a bus is frozen, its seats are reset, and its
            // passengers are spawned toward that plane's passenger despawn point.
            if (busTransfer == null)
            {
                if (shuttleBus.HasPassengers() && shuttleBus.GetPassengersPlane() != null 
                    && shuttleBus.GetPassengersPlane().Equals(plane))
                {
                    shuttleBus.Freeze();
                    shuttleBus.ResetSpawnSeats();

                    List<Vector3> despawnPoints = new List<Vector3>();
                    despawnPoints.Add(plane.GetPassengerDespawnPoint().position);
                    shuttleBus.StartSpawningNPC(despawnPoints, shuttleBus.GetPassengersPlane().AddPassengerForce);
                    ScenarioSystem.GetInstance().SendEvent(plane, Enums.OperationStage.PassengerLoadIntoBusParkingSpotReached);
                }
            }
            else if(!shuttleBus.HasPassengers())
            {
                shuttleBus.Freeze();
                shuttleBus.ResetSpawnSeats();

                PassengerManager.GetInstance().SpawnInPlaneToBus(shuttleBus.GetPassengerDespawn().position, busTransfer.GetPlane(), busTransfer.GetAmount(), this, shuttleBus.AddPassengerForce);
                shuttleBus.StartDespawnArea(busTransfer.GetAmount());
                ScenarioSystem.GetInstance().SendEvent(plane, Enums.OperationStage.PassengerLoadOutBusParkingSpotReached);
                busTransfer = null;
            }
        }
        #endregion
        #region Marshall
        public void StartCheckingMarshall()
        {
            leftMarshall.StartChecking();
            rightMarshall.StartChecking();
        }
        public void StopCheckingMarshall()
        {
            leftMarshall.StopChecking();
            rightMarshall.StopChecking();
        }
        /// <summary>
        /// The steering value is -5 here and +5 for the right area, so the sign picks the direction
        /// the front wheel is turned each frame.
        /// </summary>
        private void LeftMarshallAdded(CheckObject obj)
        {
            Plane plane = obj.GetOwner() as Plane;
            marshallCoroutine = StartCoroutine(MarshallCoroutine(plane, -5f));
        }
        private void LeftMarshallRemoved(CheckObject obj)
        {
            Plane plane = obj.GetOwner() as Plane;

            if (marshallCoroutine != null)
            {
                StopCoroutine(marshallCoroutine);
                marshallCoroutine = null;
            }

            // Leaving the left area also recenters the front wheel to 0 through a server RPC.
            plane.SetFrontWheelLocalRotationServerRpc(0f);
        }
        /// <summary>
        /// Loops forever and yields once per frame, so it only ends when a removed callback stops
        /// it.
        /// </summary>
        private System.Collections.IEnumerator MarshallCoroutine(Plane plane, float multi)
        {
            while (true)
            {
                plane.ChangeSteering(multi);
                yield return null;
            }
        }
        private void RightMarshallAdded(CheckObject obj)
        {
            Plane plane = obj.GetOwner() as Plane;
            marshallCoroutine = StartCoroutine(MarshallCoroutine(plane, 5f));
        }
        private void RightMarshallRemoved(CheckObject obj)
        {
            obj.GetOwner();

            if (marshallCoroutine != null)
            {
                StopCoroutine(marshallCoroutine);
                marshallCoroutine = null;
            }
        }
        #endregion
        #region Litter
        public void StartLitterArea()
        {
            litterArea.StartChecking();
        }
        public void StopLitterArea()
        {
            litterArea.StopChecking();
        }
        private void LitterAreaAdded(CheckObject obj)
        {
            litterAdd?.Invoke(obj);
        }
        private void LitterAreaRemoved(CheckObject obj)
        {
            litterRemove?.Invoke(obj);
        }
        #endregion
        #region Pushback
        /// <summary>
        /// Only walkers in the current pushback task are handled: each is sent toward the despawn
        /// area, and that area starts checking so their arrival triggers
        /// SupervisorDespawnAreaAdded.
        /// </summary>
        public void WingwalkerAreaCrossed(NPCCharacter npc)
        {
            if (pushbackTask.ContainsWalker(npc))
            {
                npc.SetDestinationTransform(supervisorDespawnArea.transform);
                supervisorDespawnArea.StartChecking();
            }
        }
        /// <summary>
        /// Returns at once when the task has no wingwalkers; otherwise each walker is routed
        /// exactly as if it had crossed the area.
        /// </summary>
        public void StartWingwalkersDespawn()
        {
            if (pushbackTask.GetWingwalkerCount() == 0)
                return;

            foreach (NPCCharacter walker in pushbackTask.GetWingwalkers()) 
            {
                WingwalkerAreaCrossed(walker);
            }
        }
        #endregion
        #region Bollards
        /// <summary>
        /// Rescans the bollard area on every call and keeps only bollards that are neither picked
        /// up nor placed; the result is a new list each time.
        /// </summary>
        public List<Bollard> GetBollards()
        {
            List<Bollard> bollards = new List<Bollard>();
            foreach (CheckObject obj in bollardArea.ScanForColliders())
            {
                Bollard bollard = obj.GetOwner() as Bollard;

                if (!bollard.PickedUp && !bollard.IsPlaced)
                    bollards.Add(bollard);
            }
            return bollards;
        }
        #endregion
        /// <summary>
        /// The arriving NPC is passed to both the walker and the supervisor despawn calls on the
        /// task.
        /// </summary>
        private void SupervisorDespawnAreaAdded(CheckObject obj)
        {
            NPCCharacter npc = obj.GetOwner() as NPCCharacter;
            pushbackTask.DespawnWalker(npc);
            pushbackTask.DespawnSupervisor(npc);

            if (pushbackTask.GetWingwalkerCount() <= 0)
                litterArea.StopChecking();

            // The pushback coroutine is stopped and cleared only when every wingwalker and the
            // supervisor are gone; until then the despawn area keeps checking for the rest.
            if (pushbackTask.GetWingwalkerCount() <= 0 && pushbackTask.GetSupervisor() == null)
            {
                supervisorDespawnArea.StopChecking();
                StopCoroutine(pushbackTask.GetCoroutine());
                pushbackTask.SetCoroutine(null);
            }
        }
        /// <summary>
        /// In multiplayer only the server builds the task; offline it always runs. Two wingwalkers
        /// and a supervisor spawn at the given spot's supervisor spawn, each paired with the
        /// plane's pushback place for its role.
        /// </summary>
        public void CreateNewTask(ParkingSpot parkingSpot, Plane plane)
        {
            if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
            {
                if (!InstanceFinder.IsServer)
                    return;
            }

            List<NPCCharacter> wingwalkers = new List<NPCCharacter>();
            wingwalkers.Add(PassengerManager.GetInstance().SpawnNPC(plane, parkingSpot.GetSupervisorSpawn().position, plane.GetPushbackPlace(Enums.PushbackState.LeftWingwalker), Enums.Prefab.Wingwalker, null));
            wingwalkers.Add(PassengerManager.GetInstance().SpawnNPC(plane, parkingSpot.GetSupervisorSpawn().position, plane.GetPushbackPlace(Enums.PushbackState.RightWingwalker), Enums.Prefab.Wingwalker, null));          
            NPCCharacter supervisor = PassengerManager.GetInstance().SpawnNPC(plane, parkingSpot.GetSupervisorSpawn().position, plane.GetPushbackPlace(Enums.PushbackState.Supervisor), Enums.Prefab.Supervisor, null);

            // The task starts in None, its UpdateSpeed coroutine runs on this component, and its
            // handle is stored before the switch to Flap so the despawn handler can stop it later.
            pushbackTask = new PushbackTask(plane, this, wingwalkers, supervisor, Enums.PushbackState.None);
            pushbackTask.SetCoroutine(StartCoroutine(pushbackTask.UpdateSpeed()));
            pushbackTask.ChangeState(Enums.PushbackState.Flap);
        }
        /// <summary>
        /// Uses the same server-only gate as CreateNewTask and needs a task to exist already.
        /// </summary>
        public void ChangeTaskState(Enums.PushbackState state)
        { 
            if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
            {
                if (!InstanceFinder.IsServer)
                    return;
            }
            pushbackTask.ChangeState(state);
        }
        /// <summary>
        /// Compares each area's second pushback point with the given point and returns the first
        /// match, or null when none matches.
        /// </summary>
        public PushbackArea GetClosestArea(PathsTool.Point point)
        {
            foreach (PushbackArea area in pushbackAreas)
            {
                if (area.GetSecondPushbackPoint().Equals(point))
                    return area;
            }
            return null;
        }
        /// <summary>
        /// Marshall needs both marshall areas, Pushback needs at least one pushback area, and
        /// Jetway needs an assigned jetway.
        /// </summary>
        public List<Enums.FreePlayRequiredSpot> GetRequiredSpots()
        {
            List<Enums.FreePlayRequiredSpot> requiredSpots = new List<Enums.FreePlayRequiredSpot>();
            if (leftMarshall != null && rightMarshall != null)
                requiredSpots.Add(Enums.FreePlayRequiredSpot.Marshall);
            if (pushbackAreas.Count > 0)
                requiredSpots.Add(Enums.FreePlayRequiredSpot.Pushback);
            if (Jetway != null)
                requiredSpots.Add(Enums.FreePlayRequiredSpot.Jetway);
            return requiredSpots;
        }
        #region TaskCounter
        /// <summary>
        /// Applies the same three checks as bit flags: marshall 1, pushback 2, jetway 4. A spot
        /// with both marshall areas and a jetway but no pushback areas returns 1 + 4 = 5.
        /// </summary>
        public int CalculateRequiredTask()
        {
            int requiredTask = 0;

            if (leftMarshall != null && rightMarshall != null)
                requiredTask += 1;
            if (pushbackAreas.Count > 0)
                requiredTask += 2;
            if (Jetway != null)
                requiredTask += 4;
            return requiredTask;
        }
        #endregion
        #region ParkingLineVisColor
        /// <summary>
        /// Removes any existing marker, then places a new one at the wheel stop for the given plane
        /// type, keeping that stop's rotation. Any other plane type only removes the old marker.
        /// </summary>
        public void ParkingLineVisualTurnOn(Enums.Plane planeName)
        {
            if (parkingLineVisual != null)
            {
                Destroy(parkingLineVisual);
            }

            switch (planeName)
            {
                case Enums.Plane.A320:
                    Vector3 posA320 = wheelStopA320.position;
                    // Setting y to 0 puts the marker at world height 0, whatever the height of the
                    // wheel stop transform.
                    posA320.y = 0;
                    parkingLineVisual = Instantiate(parkingLineVisualPrefab, posA320, wheelStopA320.rotation);
                    break;
                case Enums.Plane.B737:
                    Vector3 posB737 = wheelStopB737.position;
                    posB737.y = 0;
                    parkingLineVisual = Instantiate(parkingLineVisualPrefab, posB737, wheelStopB737.rotation);
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// The field is not cleared after Destroy; later checks rely on Unity's overloaded null
        /// check reporting the destroyed marker as null.
        /// </summary>
        public void ParkingLineVisualTurnOff()
        {
            if (parkingLineVisual != null)
                Destroy(parkingLineVisual);
        }
        #endregion
        #region TEST_PARKING_LINE_VIS_COLOR
        /// <summary>
        /// Inspector context-menu entries for showing or hiding the marker by hand, without a
        /// plane.
        /// </summary>
        [ContextMenu("ParkingLineVisualTurnOnA320_Test")]
        public void ParkingLineVisualTurnOnA320_Test()
        {
            ParkingLineVisualTurnOn(Enums.Plane.A320);
        }
        [ContextMenu("ParkingLineVisualTurnOnB737_Test")]
        public void ParkingLineVisualTurnOnB737_Test()
        {
            ParkingLineVisualTurnOn(Enums.Plane.B737);
        }
        [ContextMenu("ParkingLineVisualTurnOff_Test")]
        public void ParkingLineVisualTurnOff_Test()
        {
            ParkingLineVisualTurnOff();
        }
        #endregion
    }
}
