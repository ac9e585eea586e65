using System.Linq;
using JalroRen.Scenarios;
using JalroRen.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    /// <summary>The turnaround's jobs at stand 1, in the start's level.</summary>
    public partial class TurnaroundTests : System.IDisposable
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
            // Both the main and the fallback address point at the loopback interface, so no
            // weather request leaves this machine.
            JalroRen.Weather.WeatherSystem.MetarDataAddress = JalroRen.Weather.WeatherSystem.MetarDataFallbackAddress = "http://127.0.0.1:9/metar?stationString={icao}";
            SceneManager.LoadScene("MainMenu");
            Engine.RunFrames(5);
            Scenes.Play(scenario);
            Engine.RunUntil(() => ScenarioSystem.operations?.FirstOrDefault()?.Plane != null, 300);
            Engine.RunFrames(5);
            return ScenarioSystem.operations[0].Plane;
        }

        /// <summary>The tablet's row of a task of the plane's flight, with its subtasks' rows.</summary>
        static FlightTask Task(Plane plane, string name, params Enums.SubtaskType[] types)
        {
            // Each subtask row is named after its type, has no stands and is typed by it, so
            // GetSubtask can find it by type.
            var subtasks = types.Select(t => new FlightTask(t.ToString(), new string[0], t)).ToArray();
            var task = new FlightTask(name, new[] { "Stand1" }, subtasks);
            // Append puts the parent row last; every row, parent included, gets its own Flight
            // listing only this task, and its own new TaskRow.
            foreach (var t in subtasks.Append(task))
                t.Initialize(new Flight(false, System.DateTime.Now, plane.GetPlaneCode(), "EGLL", "Stand1", new System.Collections.Generic.List<FlightTask> { task }),
                    SceneWiring.Fill(SceneWiring.Make("TaskRow").ChildActive().AddComponent<FlightTaskRaw>()));
            return task;
        }

        [Fact]
        public void BagsLeaveTheHoldsForTheTerminalAndBagsFromTheLuggageRoomGoIn()
        {
            var plane = Level("FirstDeparture");
            var front = plane.GetCargos()[0];

            // Four bags asked for, four unloaded.
            Assert.Equal(4, plane.StartLuggageUnloading(4)); // two bags in each hold's slots
            var unloaded = Object.FindObjectsOfType<LuggageBag>();
            Assert.Equal(4, unloaded.Length);
            var dropZone = GameObject.FindGameObjectWithTag("LuggageDropZone");
            foreach (var bag in unloaded) bag.transform.position = dropZone.transform.position; // carried to the terminal
            // This wait is not asserted; the Assert.All below fails if any bag is still there.
            Engine.RunUntil(() => unloaded.All(b => b == null), 300);
            // A destroyed bag compares equal to null through Unity's equality.
            Assert.All(unloaded, b => Assert.True(b == null));

            GameObject spawned = null;
            LuggageSystem.Instance.AddSpawnTaskCart(1, plane.GetPlaneCode(), b => spawned = b); // the departing flight's bag in the luggage room
            Engine.RunUntil(() => spawned != null && !spawned.GetComponent<Rigidbody>().isKinematic, 600);
            // The hold is allowed to open and forced open, and told to expect one bag, before the
            // bag is dropped in.
            front.SetCanOpen(true);
            front.ForceOpenCargoDoor();
            front.SetLuggageToLoad(1);
            int toLoad = 1;
            // toLoad starts at 1, so the 0 checked at the end shows the observer fired.
            front.AddToLoadObserver(v => toLoad = v);
            spawned.transform.position = front.transform.position; // carried to the front hold
            Engine.RunFrames(2);

            Assert.Equal(1, front.GetCurrentLuggageCount());
            Assert.Equal(0, toLoad);
        }
        /// <summary>Load luggage: the player puts the bags from the slide on the baggage cart and from the cart into the holds,
        /// where they are counted and the close-doors step is shown; a bag taken out again puts its hold's row in warning and
        /// takes the close-doors step back, the other hold's row staying done.</summary>
        [Fact]
        public void BagsCarriedOnTheCartIntoTheHoldsAreCountedAndOneTakenOutTakesBackTheCloseDoorsStep()
        {
            var player = Scenes.OnFoot();
            var operation = ScenarioSystem.operations[0];
            var plane = operation.Plane;
            var task = Task(plane, "FLIGHT_TASK_LOADIN_LUGGAGE", Enums.SubtaskType.StartLuggage, Enums.SubtaskType.TakeLuggage,
                Enums.SubtaskType.LoadCargoFront, Enums.SubtaskType.LoadCargoBack, Enums.SubtaskType.CloseCargoDoors);
            operation.SetOperationStages(new Tree<OperationStage>(new OperationStage_LoadLuggage("Load luggage.", operation, task, "FI204", "09:00", 2, 2, 2)));
            // A bag counts as at the slide once its rigidbody is no longer kinematic; exactly two
            // must arrive within 900 frames.
            Assert.True(Engine.RunUntil(() => Object.FindObjectsOfType<LuggageBag>().Count(b => !b.GetComponent<Rigidbody>().isKinematic) == 2, 900)); // at the slide
            var slide = LuggageSystem.Instance.GetComponentInChildren<LuggageSlide>().transform.position;
            var cart = Object.FindObjectOfType<LuggageTrailer>();
            LowerSide(player, cart);
            var bags = new[] { Carry(player, slide, OnCart(cart, 0.6f)), Carry(player, slide, OnCart(cart, -0.6f)) };
            Assert.All(bags, b => Assert.True(b.GetInTrailer())); // lying on its bed
            var holds = plane.GetCargos();
            // Bag 0 goes to hold 0 and bag 1 to hold 1, so each hold ends with one bag.
            for (int i = 0; i < 2; i++)
            {
                Door(player, holds[i]); // its door opened
                Carry(player, bags[i].transform.position, Into(holds[i], 0), null, Outside(holds[i]));
                Assert.Equal(1, holds[i].GetCurrentLuggageCount());
            }
            var closeDoors = task.GetSubtask(Enums.SubtaskType.CloseCargoDoors);
            // With a bag in each hold the front row is done and the close-doors step opens.
            Assert.Equal(FlightTask.TaskState.Completed, task.GetSubtask(Enums.SubtaskType.LoadCargoFront).State);
            Assert.Equal(FlightTask.TaskState.InProgress, closeDoors.State);

            // The bag is carried 2 m out to the hold's right of its outside point.
            Carry(player, bags[0].transform.position, Outside(holds[0]) + holds[0].transform.right * 2, Outside(holds[0])); // taken out of the front hold again
            Assert.Equal(FlightTask.TaskState.InWarning, task.GetSubtask(Enums.SubtaskType.LoadCargoFront).State);
            Assert.Equal(FlightTask.TaskState.Completed, task.GetSubtask(Enums.SubtaskType.LoadCargoBack).State);
            // Removing the bag drops the close-doors step back to not active.
            Assert.Equal(FlightTask.TaskState.NotActive, closeDoors.State);
        }
        /// <summary>Take cones ends only when the chocks are taken and the cones left at the plane carried out of the stand's area.</summary>
        [Fact]
        public void TakeConesEndsWhenTheChocksAreTakenAndTheConesCarriedOutOfTheStandsArea()
        {
            var player = Scenes.OnFoot();
            var operation = ScenarioSystem.operations[0];
            var spot = Object.FindObjectOfType<JalroRen.Airport.ParkingSpot>();
            // Both rows are typed None, so they are told apart by index.
            var task = Task(operation.Plane, "FLIGHT_TASK_TAKE_CONES", Enums.SubtaskType.None, Enums.SubtaskType.None);
            operation.SetOperationStages(new Tree<OperationStage>(new OperationStage_TakeCones("Take cones.", operation, task, 4, 3, spot, false)));
            TakeCones(player, operation);
            Assert.Equal("0", task.SubTasks[0].FlightTaskRaw.GetExtraText()); // no litter left
        }

        /// <summary>The walkaround at stand 1 finds litter under the plane (taken with E) and a hold's door and the fuel panel
        /// open (closed), and ends when the player confirms it, each item identified.</summary>
        [Fact]
        public void WalkaroundShowsThePlanesItemsAndEndsWhenThePlayerConfirmsIt()
        {
            var player = Scenes.OnFoot();
            var operation = ScenarioSystem.operations[0];
            var plane = operation.Plane;
            var task = Task(plane, "FLIGHT_TASK_WALKAROUND", Enums.SubtaskType.CheckPlane, Enums.SubtaskType.ManageEvents, Enums.SubtaskType.ConfirmTask);
            // The true includes inactive items, which are all hidden at this point.
            var items = plane.GetComponentsInChildren<WalkaroundItem>(true);
            Assert.NotEmpty(items);
            Assert.All(items, i => Assert.False(i.gameObject.activeSelf)); // hidden until the walkaround starts
            var stage = new OperationStage_Walkaround("Walkaround.", operation, task);

            // The seed is set before the stage starts; another seed or another draw in between
            // changes what is found and the counts asserted below.
            Random.InitState(1); // a draw under every likelihood: all the litter and both random openings
            operation.SetOperationStages(new Tree<OperationStage>(stage));
            Engine.RunFrames(2);
            Assert.All(items, i => Assert.True(i.gameObject.activeSelf));
            // Three pieces of litter here, with the hold's door and the fuel panel, make the five
            // events counted at the end.
            Assert.Equal(3, plane.GetComponentsInChildren<SingleInteraction>().Count(i => i.name.StartsWith("Walkaround")));
            Assert.True(((ToggleInteraction)SceneWiring.Get(plane.GetCargos()[0], "cargoDoor")).IsActive());
            Assert.True(plane.IsFuelFlapOpened);
            Walkaround(player, operation);

            // Three pieces of litter, one hold's door and the fuel panel: 3 + 1 + 1 = 5.
            Assert.Equal("5 / 5", task.GetSubtask(Enums.SubtaskType.ManageEvents).FlightTaskRaw.GetExtraText());
            Assert.False(plane.IsFuelFlapOpened);
            Assert.All(items, i => Assert.False(i.gameObject.activeSelf));
        }
        /// <summary>A walkaround confirmed with no item identified and nothing found managed is scored without the approval.</summary>
        [Fact]
        public void AWalkaroundConfirmedWithNothingIdentifiedLosesTheApproval()
        {
            var player = Scenes.OnFoot();
            var operation = ScenarioSystem.operations[0];
            var task = Task(operation.Plane, "FLIGHT_TASK_WALKAROUND", Enums.SubtaskType.CheckPlane, Enums.SubtaskType.ManageEvents, Enums.SubtaskType.ConfirmTask);
            var stage = new OperationStage_Walkaround("Walkaround.", operation, task);
            operation.SetOperationStages(new Tree<OperationStage>(stage));
            Engine.RunFrames(2);
            var item = operation.Plane.GetComponentInChildren<WalkaroundItem>();
            // Looking at an item without holding the button, so nothing is identified.
            player.TeleportPlayer(item.transform.position + new Vector3(0, 0, 2.4f)); // walked to the plane, looking at it
            PlayerOnFootTests.LookAt(player, item.GetComponentInChildren<Collider>().bounds.center);
            ScenarioAndMenuTests.Ring("Flight deck", "Walkaround", "Confirm walkaround");
            Assert.True(stage.IsCompleted);
            var score = (OperationScore)SceneWiring.Get(stage, "operationScore");
            Assert.Equal(0, score.GetActionScorePoints(Enums.ScoreSystemAction.Walkaround_AllItems_Approval));
            // Confirmed without all items, the walkaround earns no approval points and a penalty
            // of -10.
            Assert.Equal(-10, score.GetActionScorePoints(Enums.ScoreSystemAction.Walkaround_Approval_WithOut_AllItems));
        }
        /// <summary>Turnaround picked in the menu and played as the player, stage by stage, to its end screen: the plane lands,
        /// the follow-me car leads it to stand 1 and the marshall stops it; cones, chocks and the pin, the GPU, the stairs; the bags
        /// out to the terminal and the passengers out by bus; refuelling after the wait for service; catering, the departing bags
        /// in and the passengers in by bus; the stairs, the GPU, the cones and chocks away; the walkaround, the pushback, and the
        /// plane departs.</summary>
        [Fact]
        public void TheTurnaroundIsPlayedStageByStageToItsEndScreen()
        {
            var player = Arrival();
            var operation = ScenarioSystem.operations[0];
            PlaceCones(player, operation);
            ConnectGpu(player, operation);
            ConnectStairs(player, operation);
            UnloadLuggage(player, operation);
            PassengersOut(player, operation);
            // PassengersOut leaves the player driving; E gets out at the gate, and thirty frames
            // pass before the refuel.
            Tap("<Keyboard>/e"); // out of the bus at the gate
            Engine.RunFrames(30);
            Refuel(player, operation);
            Catering(player, operation);
            LoadLuggage(player, operation);
            PassengersIn(player, operation);
            Tap("<Keyboard>/e"); // out of the bus at the stand
            Engine.RunFrames(30);
            DisconnectStairs(player, operation);
            DisconnectGpu(player, operation);
            TakeCones(player, operation);
            // Both the frame time and the physics step go to 0.1 for the last three stages; the
            // finally puts both back even on a failure.
            Engine.FrameTime = Time.fixedDeltaTime = 0.1f;
            try
            {
                Walkaround(player, operation);
                Pushback(player, operation);
                Departure(player, operation);
            }
            finally { Engine.FrameTime = Time.fixedDeltaTime = 0.02f; }
        }

        /// <summary>The Turnaround scenario started from the menu, its arrival played: the plane lands on runway 01 and waits at its exit; the player gets in the
        /// follow-me car parked ahead of it, starts it, switches its follow-me sign on, backs up to the plane's nose and drives
        /// ahead of it (30 to 60 m), and the plane follows to stand 1's wait-for-marshal point; out of the car, at the marshall's
        /// place, the player takes marshall mode, the plane rolls in and the crossed arms at the parking line stop it at the stop.</summary>
        internal static Character Arrival()
        {
            var player = Scenes.OnFoot("Turnaround");
            Engine.RunUntil(() => ScenarioSystem.operations?.FirstOrDefault()?.Plane != null, 300);
            var operation = ScenarioSystem.operations[0];
            var plane = operation.Plane;
            var spot = Object.FindObjectOfType<JalroRen.Airport.ParkingSpot>();
            var car = GameObject.Find("FollowMe").GetComponent<JalroRen.Vehicles.VehicleController>();
            // Shadows the class's Active: returns null at once instead of waiting and asserting.
            OperationStage Active<T>() => operation.GetActiveStages().OfType<T>().Cast<OperationStage>().FirstOrDefault();
            void Hold(string key, bool down) { if (down) UnityEngine.InputSystem.InputSystem.Press(key); else UnityEngine.InputSystem.InputSystem.Release(key); }
            // Press and release in the same frame, as the class's Tap does.
            void Tap(string key) { Hold(key, true); Hold(key, false); }
            // The finally restores both time steps and lets go of every key this method may hold,
            // so a failed assert leaves no key held.
            Engine.FrameTime = Time.fixedDeltaTime = 0.1f;
            try
            {
                Assert.True(Engine.RunUntil(() => Active<OperationStage_FollowMe>() != null, 1500)); // landed and off the runway
                var followMe = Active<OperationStage_FollowMe>();
                // The plane must stand within 3 m of the runway's follow-me point.
                Assert.True(Vector3.Distance(plane.FrontWheelPos, Object.FindObjectOfType<JalroRen.Airport.LandingRunway>().WaitForFollowMePoint.transform.position) < 3);

                VehiclesTests.GetIn(player, car);
                Tap("<Keyboard>/i"); // the engine
                Tap("<Keyboard>/k"); // the follow-me sign
                Engine.RunFrames(25); // the engine's start
                Assert.False(followMe.IsCompleted); // the plane waits for the car in front of it
                Hold("<Keyboard>/s", true);
                Assert.True(Engine.RunUntil(() => car.GetComponent<FollowMeVehicle>().HasGuidedPlane, 300));
                Hold("<Keyboard>/s", false);
                Assert.True(Engine.RunUntil(() =>
                {
                    // Under 30 m ahead the car speeds up, over 60 m it brakes, and at 45 m neither
                    // key is held.
                    float ahead = car.transform.position.z - plane.FrontWheelPos.z;
                    Hold("<Keyboard>/w", ahead < 30);
                    Hold("<Keyboard>/space", ahead > 60);
                    return followMe.IsCompleted;
                }, 600));
                Assert.True(Vector3.Distance(plane.FrontWheelPos, spot.WaitForMarshalPoint.transform.position) < 3);

                // The brake stays held until the finally lets it go.
                Hold("<Keyboard>/space", true);
                Engine.RunFrames(30);
                Tap("<Keyboard>/e"); // out of the car
                Assert.True(Engine.RunUntil(() => Active<OperationStage_Marshall>() != null, 50));
                var marshall = Active<OperationStage_Marshall>();
                // Set directly on the transform, not through TeleportPlayer.
                player.transform.position = spot.MarshallStandTransform.position; // walked to the marshall's place
                Engine.RunFrames(2);
                Tap("<Keyboard>/m");
                Assert.True(FlagsManager.GetFlag(FlagName.PlayerInMarhallMode));
                // The nose wheel must come within 0.5 m of the parking line's start along z.
                Assert.True(Engine.RunUntil(() => plane.FrontWheelPos.z > spot.GetParkingLine().GetStartPoint().z - 0.5f, 400)); // rolled in to the parking line
                // A and D held together cross the arms.
                Hold("<Keyboard>/a", true); // arms crossed
                Hold("<Keyboard>/d", true);
                Assert.True(Engine.RunUntil(() => marshall.IsCompleted, 200));
                // Stopped within 2.5 m either side of the stop.
                Assert.InRange(plane.FrontWheelPos.z - spot.WheelStopB737.position.z, -2.5f, 2.5f);
                Engine.RunFrames(5);
                // Exactly one Marshall score entry: the stop is scored once.
                Assert.Single((System.Collections.Generic.List<OperationScore>)SceneWiring.Get(ScoreSystem.Instance, "operationScores"), s => s.Name == Enums.ScoreSystemOperation.Marshall); // scored once
            }
            finally
            {
                Engine.FrameTime = Time.fixedDeltaTime = 0.02f;
                foreach (var key in new[] { "<Keyboard>/s", "<Keyboard>/w", "<Keyboard>/space", "<Keyboard>/a", "<Keyboard>/d" }) Hold(key, false);
            }
            return player;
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
            var task = Task(plane, "FLIGHT_TASK_PUSHBACK", Enums.SubtaskType.PushbackPlane, Enums.SubtaskType.PushbackMoveAway);
            var planeTask = task.GetSubtask(Enums.SubtaskType.PushbackPlane);
            var spot = Object.FindObjectOfType<JalroRen.Airport.ParkingSpot>();
            // The stages are replaced by the pushback alone, with the departure runway's start
            // point.
            operation.SetOperationStages(new Tree<OperationStage>(new OperationStage_Pushback("Pushback.", operation, task, spot, Object.FindObjectOfType<JalroRen.Airport.DepartureRunway>().StartDeparturePoint)));
            Engine.RunFrames(2);
            Engine.FrameTime = 0.1f;
            try { PushBack(player, plane, planeTask); }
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
            var bus = IntoBus(player);
            Engine.FrameTime = 0.1f;
            try
            {
                var loadOut = Task(plane, "FLIGHT_TASK_LOAD_OUT_PASSENGERS", Enums.SubtaskType.DriveBusToParkingSpot, Enums.SubtaskType.PassengerPlaneAmount, Enums.SubtaskType.DriveBusToTerminal, Enums.SubtaskType.PassengerBusAmount);
                operation.SetOperationStages(new Tree<OperationStage>(new OperationStage_LoadOutPassengers("Load Passengers.", operation, loadOut, spot, gate, Enums.PassengerType.Bus)));
                DriveTo(bus, spot.GetBusArea());
                var intoBus = loadOut.GetSubtask(Enums.SubtaskType.PassengerPlaneAmount);
                Assert.True(Engine.RunUntil(() => intoBus.State == FlightTask.TaskState.Completed && All(intoBus), 1000)); // every passenger down the stairs into the bus
                var count = intoBus.FlightTaskRaw.GetExtraText();
                // With everyone aboard, the drive-to-terminal row is the one in progress.
                Assert.Equal(FlightTask.TaskState.InProgress, loadOut.GetSubtask(Enums.SubtaskType.DriveBusToTerminal).State);
                DriveTo(bus, gate.GetBusArea());
                Assert.True(Engine.RunUntil(() => loadOut.State == FlightTask.TaskState.Completed, 1000)); // all off at the terminal
                Assert.Equal(count, loadOut.GetSubtask(Enums.SubtaskType.PassengerBusAmount).FlightTaskRaw.GetExtraText());

                var loadIn = Task(plane, "FLIGHT_TASK_LOAD_IN_PASSENGERS", Enums.SubtaskType.DriveBusToTerminal, Enums.SubtaskType.PassengerBusAmount, Enums.SubtaskType.DriveBusToParkingSpot, Enums.SubtaskType.PassengerPlaneAmount);
                // No gate is passed here: the bus is already standing open at the gate from the
                // load-out.
                operation.SetOperationStages(new Tree<OperationStage>(new OperationStage_LoadInPassengers("Load Passengers.", operation, loadIn, spot, Enums.PassengerType.Bus)));
                var fromGate = loadIn.GetSubtask(Enums.SubtaskType.PassengerBusAmount);
                Assert.True(Engine.RunUntil(() => fromGate.State == FlightTask.TaskState.Completed && All(fromGate), 1000)); // the bus waiting open at the gate fills
                count = fromGate.FlightTaskRaw.GetExtraText();
                DriveTo(bus, spot.GetBusArea());
                Assert.True(Engine.RunUntil(() => loadIn.State == FlightTask.TaskState.Completed, 1000)); // all up into the plane
                Assert.Equal(count, loadIn.GetSubtask(Enums.SubtaskType.PassengerPlaneAmount).FlightTaskRaw.GetExtraText());
            }
            finally { Engine.FrameTime = 0.02f; }
        }

        internal static void Tap(string key) { UnityEngine.InputSystem.InputSystem.Press(key); UnityEngine.InputSystem.InputSystem.Release(key); }

        /// <summary>The driver's key for the bus's left doors, tapped when the bus may open or close them.</summary>
        internal static void Doors(ShuttleBus bus, bool open)
        {
            // Z is tapped only while the doors differ from the wanted state, so asking for the
            // state they are in taps nothing; fifteen frames after each try, up to 40 tries.
            Assert.True(Engine.RunUntil(() => { if (bus.HasOpenedDoors() != open) Tap("<Keyboard>/z"); Engine.RunFrames(15); return bus.HasOpenedDoors() == open; }, 40));
        }

        /// <summary>A counted row's count on the tablet is n of n.</summary>
        internal static bool All(FlightTask counted) => System.Text.RegularExpressions.Regex.IsMatch(counted.FlightTaskRaw.GetExtraText(), @"^(\d+)/\1$");

        /// <summary>The bus driven with its doors shut to a stop, which asks for the doors; the driver opens them.</summary>
        internal static void DriveTo(ShuttleBus bus, Component stop)
        {
            var popup = (GameObject)SceneWiring.Get(InteractionPopupsManager.Instance, "popup");
            // The doors must be shut before the bus moves, so the stop can ask for them.
            Doors(bus, false);
            bus.transform.position = stop.transform.position; // driven there
            // The popup is hidden first, so an active popup after the frames shows the stop raised
            // it, not an earlier one.
            popup.SetActive(false);
            Engine.RunFrames(2);
            // A hidden popup gives null, which fails the comparison.
            Assert.Equal(TextManager.GetStaticText("OPEN_COBUS_DOORS"), popup.activeSelf ? popup.GetComponentInChildren<TMPro.TextMeshProUGUI>().text : null); // the stop asks for the doors
            Doors(bus, true);
        }
    }
}
