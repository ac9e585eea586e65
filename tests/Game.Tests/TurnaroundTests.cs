using System.Linq;
using JalroRen.Scenarios;
using JalroRen.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    /// <summary>The turnaround's jobs at stand 1, in the start's level.</summary>
    public class TurnaroundTests : System.IDisposable
    {
        /// <summary>The scenario's lists are static: a later test's level starts without this one's stages.</summary>
        public void Dispose() => typeof(ScenarioSystem).GetProperty("OperationStages").SetValue(null, null);

        /// <summary>The start's level with the scenario picked in the menu, its plane spawned at stand 1.</summary>
        static Plane Level(string scenario)
        {
            Engine.Clear(true);
            Application.RunInitializeOnLoadMethods(typeof(ScenarioSystem).Assembly);
            Steamworks.SteamAPI.Init();
            Scenes.Register();
            JalroRen.Weather.WeatherSystem.MetarDataAddress = JalroRen.Weather.WeatherSystem.MetarDataFallbackAddress = "http://127.0.0.1:9/metar?stationString={icao}";
            SceneManager.LoadScene("MainMenu");
            Engine.RunFrames(5);
            Scenes.Play(scenario);
            Engine.RunUntil(() => ScenarioSystem.operations?.FirstOrDefault()?.Plane != null, 300);
            Engine.RunFrames(5);
            return ScenarioSystem.operations[0].Plane;
        }

        [Fact]
        public void BagsLeaveTheHoldsForTheTerminalAndBagsFromTheLuggageRoomGoIn()
        {
            var plane = Level("FirstDeparture");
            var front = plane.GetCargos()[0];

            Assert.Equal(4, plane.StartLuggageUnloading(4)); // two bags in each hold's slots
            var unloaded = Object.FindObjectsOfType<LuggageBag>();
            Assert.Equal(4, unloaded.Length);
            var dropZone = GameObject.FindGameObjectWithTag("LuggageDropZone");
            foreach (var bag in unloaded) bag.transform.position = dropZone.transform.position; // carried to the terminal
            Engine.RunUntil(() => unloaded.All(b => b == null), 300);
            Assert.All(unloaded, b => Assert.True(b == null));

            GameObject spawned = null;
            LuggageSystem.Instance.AddSpawnTaskCart(1, plane.GetPlaneCode(), b => spawned = b); // the departing flight's bag in the luggage room
            Engine.RunUntil(() => spawned != null && !spawned.GetComponent<Rigidbody>().isKinematic, 600);
            front.SetCanOpen(true);
            front.ForceOpenCargoDoor();
            front.SetLuggageToLoad(1);
            int toLoad = 1;
            front.AddToLoadObserver(v => toLoad = v);
            spawned.transform.position = front.transform.position; // carried to the front hold
            Engine.RunFrames(2);

            Assert.Equal(1, front.GetCurrentLuggageCount());
            Assert.Equal(0, toLoad);
        }
        [Fact]
        public void WalkaroundShowsThePlanesItemsAndEndsWhenThePlayerConfirmsIt()
        {
            var plane = Level("FirstDeparture");
            var operation = ScenarioSystem.operations[0];
            var subtasks = new[] { Enums.SubtaskType.CheckPlane, Enums.SubtaskType.ManageEvents, Enums.SubtaskType.ConfirmTask }.Select(t => new FlightTask(t.ToString(), new string[0], t)).ToArray();
            var task = new FlightTask("FLIGHT_TASK_WALKAROUND", new string[0], subtasks);
            foreach (var t in subtasks.Append(task))
                t.Initialize(new Flight(false, System.DateTime.Now, plane.GetPlaneCode(), "EGLL", "Stand1", new System.Collections.Generic.List<FlightTask> { task }),
                    SceneWiring.Fill(SceneWiring.Make("TaskRow").ChildActive().AddComponent<FlightTaskRaw>()));
            var items = plane.GetComponentsInChildren<WalkaroundItem>(true);
            Assert.NotEmpty(items);
            Assert.All(items, i => Assert.False(i.gameObject.activeSelf)); // hidden until the walkaround starts
            var stage = new OperationStage_Walkaround("Walkaround.", operation, task);

            operation.SetOperationStages(new Tree<OperationStage>(stage));
            Engine.RunFrames(2);
            Assert.All(items, i => Assert.True(i.gameObject.activeSelf));
            var confirm = ((Walkaround)SceneWiring.Get(plane, "walkaround")).GetRingPiece(Enums.UIRingAction.ConfirmWalkaround);
            Assert.True(confirm.Condition());
            confirm.Action(null); // the player's ring: confirm the walkaround

            Assert.True(stage.IsCompleted);
            Assert.Equal(FlightTask.TaskState.Completed, task.State);
            Assert.All(items, i => Assert.False(i.gameObject.activeSelf));
        }
        /// <summary>The pushback stage at stand 1: the towbar locked on the nose wheel, the pump pumped, the tug driven until
        /// the plane stands in the stand's pushback area.</summary>
        [Fact]
        public void TheLevelsTugPushesThePlaneBackThroughTheTowbarIntoTheStandsPushbackArea()
        {
            var player = Scenes.OnFoot();
            Engine.RunUntil(() => ScenarioSystem.operations?.FirstOrDefault()?.Plane != null, 300);
            var operation = ScenarioSystem.operations[0];
            var plane = operation.Plane;
            var subtasks = new[] { Enums.SubtaskType.PushbackPlane, Enums.SubtaskType.PushbackMoveAway }.Select(t => new FlightTask(t.ToString(), new string[0], t)).ToArray();
            var planeTask = subtasks[0];
            var task = new FlightTask("FLIGHT_TASK_PUSHBACK", new[] { "Stand1" }, subtasks);
            foreach (var t in subtasks.Append(task))
                t.Initialize(new Flight(false, System.DateTime.Now, plane.GetPlaneCode(), "EGLL", "Stand1", new System.Collections.Generic.List<FlightTask> { task }),
                    SceneWiring.Fill(SceneWiring.Make("TaskRow").ChildActive().AddComponent<FlightTaskRaw>()));
            var spot = Object.FindObjectOfType<JalroRen.Airport.ParkingSpot>();
            operation.SetOperationStages(new Tree<OperationStage>(new OperationStage_Pushback("Pushback.", operation, task, spot, Object.FindObjectOfType<JalroRen.Airport.DepartureRunway>().StartDeparturePoint)));
            Engine.RunFrames(2);
            var towbar = Object.FindObjectOfType<JalroRen.Vehicles.Towbar>(); // the level's towbar and tug, brought to the nose wheel
            towbar.transform.position = plane.GetFrontWheel().position + new Vector3(0, 0, 1);
            var tug = GameObject.Find("Tug").GetComponent<JalroRen.Vehicles.VehicleController>();
            tug.transform.position = towbar.transform.position + new Vector3(0, 0, 5);
            Engine.RunFrames(2);

            tug.GetComponent<NWH.VehiclePhysics2.Modules.Trailer.TrailerHitchModuleWrapper>().AttachTrailer();
            Assert.True(towbar.GetLockingMechanism().InteractSingleplayer(player, Enums.Interaction.First));
            Assert.Same(towbar, plane.GetConnectedTowbar());
            var pump = (Interactable)SceneWiring.Get(towbar, "pumpInteraction");
            Assert.True(pump.InteractDownSingleplayer(player, Enums.Interaction.First));
            Engine.FrameTime = 0.1f;
            try
            {
                Assert.True(Engine.RunUntil(() => plane.IsPushbackPumpMaxLevel, 250));
                pump.InteractUpSingleplayer(player, Enums.Interaction.First);
                Assert.True(((SingleInteraction)SceneWiring.Get(tug, "doorInteraction")).InteractSingleplayer(player, Enums.Interaction.First));
                UnityEngine.InputSystem.InputSystem.Press("<Keyboard>/i");
                UnityEngine.InputSystem.InputSystem.Release("<Keyboard>/i");
                Engine.RunFrames(30);
                UnityEngine.InputSystem.InputSystem.Press("<Keyboard>/w"); // forward: the tug faces the plane's nose
                Assert.True(Engine.RunUntil(() => plane.transform.position.z < spot.transform.position.z - 53, 1500)); // the area lies 50 to 70 m behind the stand
                UnityEngine.InputSystem.InputSystem.Release("<Keyboard>/w");
                UnityEngine.InputSystem.InputSystem.Press("<Keyboard>/space"); // the handbrake
                Assert.True(Engine.RunUntil(() => planeTask.State == FlightTask.TaskState.Completed, 300)); // stopped in the area for two seconds
                UnityEngine.InputSystem.InputSystem.Release("<Keyboard>/space");
            }
            finally { Engine.FrameTime = 0.02f; }
        }
        /// <summary>Passengers by shuttle bus: out of the plane into the bus at the stand's stop and off at the terminal's
        /// gate, then in again the other way. The driver opens the doors (Z) where the bus stands, and closes them to go.</summary>
        [Fact]
        public void PassengersGoOutByBusToTheTerminalAndComeInByBusFromIt()
        {
            var player = Scenes.OnFoot();
            Engine.RunUntil(() => ScenarioSystem.operations?.FirstOrDefault()?.Plane != null, 300);
            var operation = ScenarioSystem.operations[0];
            var plane = operation.Plane;
            var spot = Object.FindObjectOfType<JalroRen.Airport.ParkingSpot>();
            var gate = Object.FindObjectOfType<PassengerGate>();
            var bus = Object.FindObjectOfType<ShuttleBus>();
            FlightTask Task(string name, params Enums.SubtaskType[] types) // the tablet's row of the task with its subtasks' rows
            {
                var subtasks = types.Select(t => new FlightTask(t.ToString(), new string[0], t)).ToArray();
                var task = new FlightTask(name, new[] { "Stand1" }, subtasks);
                foreach (var t in subtasks.Append(task))
                    t.Initialize(new Flight(false, System.DateTime.Now, plane.GetPlaneCode(), "EGLL", "Stand1", new System.Collections.Generic.List<FlightTask> { task }),
                        SceneWiring.Fill(SceneWiring.Make("TaskRow").ChildActive().AddComponent<FlightTaskRaw>()));
                return task;
            }
            void Doors(bool open) // the driver's key for the left doors, tapped when the bus may open or close them
            {
                Assert.True(Engine.RunUntil(() => { if (bus.HasOpenedDoors() != open) Tap("<Keyboard>/z"); Engine.RunFrames(15); return bus.HasOpenedDoors() == open; }, 40));
            }
            bool All(FlightTask counted) => System.Text.RegularExpressions.Regex.IsMatch(counted.FlightTaskRaw.GetExtraText(), @"^(\d+)/\1$"); // the row's count: n of n
            var popup = (GameObject)SceneWiring.Get(InteractionPopupsManager.Instance, "popup");
            void DriveTo(Component stop)
            {
                Doors(false);
                bus.transform.position = stop.transform.position; // driven there
                popup.SetActive(false);
                Engine.RunFrames(2);
                Assert.Equal(TextManager.GetStaticText("OPEN_COBUS_DOORS"), popup.activeSelf ? popup.GetComponentInChildren<TMPro.TextMeshProUGUI>().text : null); // the stop asks for the doors
                Doors(true);
            }
            Assert.True(((SingleInteraction)SceneWiring.Get(bus.GetComponent<JalroRen.Vehicles.VehicleController>(), "doorInteraction")).InteractSingleplayer(player, Enums.Interaction.First));
            Engine.FrameTime = 0.1f;
            try
            {
                var loadOut = Task("FLIGHT_TASK_LOAD_OUT_PASSENGERS", Enums.SubtaskType.DriveBusToParkingSpot, Enums.SubtaskType.PassengerPlaneAmount, Enums.SubtaskType.DriveBusToTerminal, Enums.SubtaskType.PassengerBusAmount);
                operation.SetOperationStages(new Tree<OperationStage>(new OperationStage_LoadOutPassengers("Load Passengers.", operation, loadOut, spot, gate, Enums.PassengerType.Bus)));
                DriveTo(spot.GetBusArea());
                var intoBus = loadOut.GetSubtask(Enums.SubtaskType.PassengerPlaneAmount);
                Assert.True(Engine.RunUntil(() => intoBus.State == FlightTask.TaskState.Completed && All(intoBus), 1000)); // every passenger down the stairs into the bus
                var count = intoBus.FlightTaskRaw.GetExtraText();
                Assert.Equal(FlightTask.TaskState.InProgress, loadOut.GetSubtask(Enums.SubtaskType.DriveBusToTerminal).State);
                DriveTo(gate.GetBusArea());
                Assert.True(Engine.RunUntil(() => loadOut.State == FlightTask.TaskState.Completed, 1000)); // all off at the terminal
                Assert.Equal(count, loadOut.GetSubtask(Enums.SubtaskType.PassengerBusAmount).FlightTaskRaw.GetExtraText());

                var loadIn = Task("FLIGHT_TASK_LOAD_IN_PASSENGERS", Enums.SubtaskType.DriveBusToTerminal, Enums.SubtaskType.PassengerBusAmount, Enums.SubtaskType.DriveBusToParkingSpot, Enums.SubtaskType.PassengerPlaneAmount);
                operation.SetOperationStages(new Tree<OperationStage>(new OperationStage_LoadInPassengers("Load Passengers.", operation, loadIn, spot, Enums.PassengerType.Bus)));
                var fromGate = loadIn.GetSubtask(Enums.SubtaskType.PassengerBusAmount);
                Assert.True(Engine.RunUntil(() => fromGate.State == FlightTask.TaskState.Completed && All(fromGate), 1000)); // the bus waiting open at the gate fills
                count = fromGate.FlightTaskRaw.GetExtraText();
                DriveTo(spot.GetBusArea());
                Assert.True(Engine.RunUntil(() => loadIn.State == FlightTask.TaskState.Completed, 1000)); // all up into the plane
                Assert.Equal(count, loadIn.GetSubtask(Enums.SubtaskType.PassengerPlaneAmount).FlightTaskRaw.GetExtraText());
            }
            finally { Engine.FrameTime = 0.02f; }
        }

        static void Tap(string key) { UnityEngine.InputSystem.InputSystem.Press(key); UnityEngine.InputSystem.InputSystem.Release(key); }
    }
}
