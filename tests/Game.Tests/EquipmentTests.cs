using System.Linq;
using JalroRen.Scenarios;
using JalroRen.Vehicles;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using static SceneWiring;

namespace Game.Tests
{
    /// <summary>The stand's equipment in the start's level: the truck, the GPU, chocks and cones, stairs, catering, the jetway.</summary>
    public class EquipmentTests
    {
        /// <summary>The start's level with FirstDeparture picked in the menu as the player does, its plane at stand 1.</summary>
        internal static (Character player, Plane plane) Level()
        {
            var player = Scenes.OnFoot();
            // The level's first operation carries the scenario's plane.
            return (player, ScenarioSystem.operations[0].Plane);
        }


        /// <summary>Walks up to the handle, looks at it and presses E (or holds the mouse button for the given frames).</summary>
        static void E(Character player, object handle) => PlayerOnFootTests.UseHandle(player, (Component)handle);

        static void Click(Character player, object button, int frames = 1)
        {
            // A single click goes through UseHandle. A held click instead looks at the collider's
            // centre, and the assert makes sure the hold lands on this button.
            if (frames == 1) { PlayerOnFootTests.UseHandle(player, (Component)button, "<Mouse>/leftButton"); return; }
            PlayerOnFootTests.LookAt(player, ((Component)button).GetComponent<Collider>().bounds.center);
            Assert.Same(button, Get(player, "interactable"));
            PlayerOnFootTests.Hold("<Mouse>/leftButton", frames);
        }

        /// <summary>The stairs car driven up to the front left door, facing the fuselage (or turned the given degrees off it) with its platform's front at the door.</summary>
        internal static void Dock(StairsCar stairs, Plane plane, float turn = 0)
        {
            // The door's right-hand axis, turned by the given degrees about the vertical. With
            // turn = 0 the stairs face straight into the fuselage.
            var facing = Quaternion.Euler(0, turn, 0) * plane.GetDoor(Enums.DoorPlace.LeftFront).transform.right;
            // The origin stands 2.5 m back from the connection point along the facing, so the
            // platform's front reaches the point.
            stairs.transform.SetPositionAndRotation(plane.GetConnectionPoint(Enums.AreaObject.StairsPlaneConnection) - facing * 2.5f, Quaternion.LookRotation(facing));
        }

        /// <summary>From the foot of the docked stairs the player walks up the steps to the top platform and uses the front left door's handle.</summary>
        internal static void UseDoor(Character player, StairsCar stairs, Plane plane)
        {
            player.TeleportPlayer(stairs.transform.TransformPoint(new Vector3(0, 0, -3))); // walked to the foot of the steps
            // The look goes 3.9 m up and 2 m forward, up the steps.
            PlayerOnFootTests.LookAt(player, stairs.transform.TransformPoint(new Vector3(0, 3.9f, 2)));
            InputSystem.Press("<Keyboard>/w");
            // The walk stops once the player is 1.3 m past the stairs' origin. The timeout is not
            // asserted; the height check below catches a failed climb.
            Engine.RunUntil(() => stairs.transform.InverseTransformPoint(player.transform.position).z > 1.3f, 600);
            InputSystem.Release("<Keyboard>/w");
            Assert.True(player.transform.position.y > 2); // up on the platform
            E(player, Get(plane.GetDoor(Enums.DoorPlace.LeftFront), "interaction"));
        }

        /// <summary>In the panel's view the pointer is moved onto the knob and the mouse button pressed.</summary>
        static void Point(Character player, object knob)
        {
            var c = (Component)knob;
            // The pointer is set to the knob's screen position. Two frames then pass before the
            // hovered interactable is read.
            UnityEngine.Input.mousePosition = Camera.main.WorldToScreenPoint(c.GetComponent<Collider>().bounds.center);
            Engine.RunFrames(2);
            // Asserting the hovered knob first makes sure the press turns this knob and no other.
            Assert.Same(c, Get(player, "interactable"));
            PlayerOnFootTests.Hold("<Mouse>/leftButton", 1);
        }

        /// <summary>
        /// A frame runs after the press and after the release, so each is seen on its own frame.
        /// </summary>
        static void Tap(string key) { InputSystem.Press(key); Engine.RunFrames(1); InputSystem.Release(key); Engine.RunFrames(1); }

        /// <summary>
        /// First() throws when the level has no stage of that name.
        /// </summary>
        static OperationStage Stage(string name) => ScenarioSystem.OperationStages.First(s => s.Name == name);

        [Fact]
        public void PlayerDrivesTheTruckToThePlaneAndRefuelsIt()
        {
            var (player, plane) = Level();
            Refuel(player, plane, Stage("Refuel plane.").FlightTask);
        }

        /// <summary>The truck driven to the plane's right wing, grounded, the hose on, the tanks filled to 8000 kg, all put back.</summary>
        internal static void Refuel(Character player, Plane plane, JalroRen.UI.FlightTask task)
        {
            var truck = Object.FindObjectOfType<Truck>();
            var cistern = truck.GetComponent<Cistern>();

            // into the truck, the engine on, forward into the area at the right wing, brakes, engine off, out
            VehiclesTests.GetIn(player, truck.GetComponent<JalroRen.Vehicles.VehicleController>());
            Tap("<Keyboard>/i");
            Engine.RunFrames(110);
            InputSystem.Press("<Keyboard>/w");
            // The drive stops 10 m short of the park area along z, with up to 600 frames allowed.
            Engine.RunUntil(() => truck.transform.position.z > plane.CisternParkArea.transform.position.z - 10, 600);
            InputSystem.Release("<Keyboard>/w");
            // S, held for 100 frames, brakes the truck to a stop before the engine is switched
            // off.
            InputSystem.Press("<Keyboard>/s");
            Engine.RunFrames(100);
            InputSystem.Release("<Keyboard>/s");
            Tap("<Keyboard>/i");
            Tap("<Keyboard>/e");
            Engine.RunFrames(60);
            Assert.Equal(JalroRen.UI.FlightTask.TaskState.Completed, task.GetSubtask(Enums.SubtaskType.ParkCistern).State);

            // the side door open, grounding, the hose to the plane's panel, in the panel the central tank's knob up, its switch open, the pump on
            player.TeleportPlayer(truck.transform.TransformPoint(new Vector3(3, 0, -3))); // walked round to the truck's right side
            E(player, Get(truck, "panelInteraction"));
            Engine.RunFrames(150); // the door swung open
            E(player, Get(truck, "groundingRopeInteraction"));
            E(player, Get(plane, "groundingInteraction"));
            E(player, Get(truck, "ropeInteraction"));
            E(player, Get(plane, "fuelPanelInteraction"));
            E(player, Get(plane, "connectFuelInteraction"));
            // The central tank's three-way knob is used below for both directions and for the
            // switch.
            var knob = plane.GetCentralTanker().GetComponent<TriStateSwitch>();
            E(player, Get(plane, "usePanelInteraction"));
            // The player's spot at the panel is kept so the player can come back to it for
            // closing.
            var atPanel = player.transform.position;
            Point(player, Get(knob, "rightInteraction"));
            // The knob is held up until the wanted amount reaches at least 5000, then turned back
            // so it stops rising.
            Engine.RunUntil(() => plane.GetCentralTanker().WantedInStorage >= 5000, 3000);
            Point(player, Get(knob, "leftInteraction"));
            Point(player, Get(knob, "openClosedSwitch"));
            Tap("<Keyboard>/e"); // out of the panel
            // The same truck panel starts the pump here and, after the subtask completes, stops
            // it.
            E(player, cistern.CisternPanel);
            Engine.RunUntil(() => task.GetSubtask(Enums.SubtaskType.Refuel).State == JalroRen.UI.FlightTask.TaskState.Completed, 3000);
            E(player, cistern.CisternPanel);
            // Precision 0 compares after rounding to whole numbers, so for example 7999.6 passes
            // as 8000.
            Assert.Equal(8000f, plane.Fuel.Value, 0);

            // the tank's switch closed, the hose and the cable back on the truck, the plane's panel closed
            player.TeleportPlayer(atPanel); // walked back to the panel
            // The connections are undone in reverse order, except that the plane's fuel panel,
            // opened before the hose, is closed last.
            E(player, Get(plane, "usePanelInteraction"));
            Point(player, Get(knob, "openClosedSwitch"));
            Tap("<Keyboard>/e");
            E(player, Get(plane, "connectFuelInteraction"));
            E(player, Get(truck, "ropeInteraction"));
            E(player, Get(plane, "groundingInteraction"));
            E(player, Get(truck, "groundingRopeInteraction"));
            E(player, Get(plane, "fuelPanelInteraction"));
            Engine.RunFrames(60);
            Assert.True(truck.IsCableAtRest());
            Assert.All(new[] { Enums.SubtaskType.DisconnectGrounding, Enums.SubtaskType.ClosePanel }, t => Assert.Equal(JalroRen.UI.FlightTask.TaskState.Completed, task.GetSubtask(t).State));
        }

        /// <summary>With the gamepad, after an Enter in the level: the fuel panel in use shows the virtual cursor, the left stick
        /// steers it onto the central tank's knob and A turns it, as the mouse does; the panel stays open for a wing tank's knob,
        /// and X, which opened it, leaves it.</summary>
        [Fact]
        public void TheGamepadsCursorTurnsATanksKnobOnTheFuelPanel()
        {
            var (player, plane) = Level();
            Tap("<Keyboard>/enter");
            // X (buttonWest) is the gamepad's use key, and it is what closes the panel again at
            // the end.
            PlayerOnFootTests.UseHandle(player, (Component)Get(plane, "fuelPanelInteraction"), "<Gamepad>/buttonWest");
            PlayerOnFootTests.UseHandle(player, (Component)Get(plane, "usePanelInteraction"), "<Gamepad>/buttonWest");
            var cursorPanel = Object.FindObjectOfType<VirtualCursorPanel>();
            var cursor = (RectTransform)Get(cursorPanel, "cursor");
            Assert.True(cursor.gameObject.activeInHierarchy);
            // The central tank first, then a wing tank, with the panel left open between them.
            foreach (var tank in new[] { plane.GetCentralTanker(), plane.GetWingTankers()[0] })
            {
                var knob = (Component)Get(tank.GetComponent<TriStateSwitch>(), "rightInteraction");
                // The cast to Vector2 drops the depth, leaving the knob's screen point.
                var at = (Vector2)Camera.main.WorldToScreenPoint(knob.GetComponent<Collider>().bounds.center);
                // The stick is pushed at full deflection towards the knob and held until the
                // cursor hovers it, for up to 1000 frames.
                InputSystem.Press("<Gamepad>/leftStick", (at - (Vector2)cursor.position).normalized);
                Assert.True(Engine.RunUntil(() => Get(cursorPanel, "interactable") == knob, 1000));
                InputSystem.Release("<Gamepad>/leftStick");
                Tap("<Gamepad>/buttonSouth");
                Assert.True(Engine.RunUntil(() => tank.WantedInStorage > 0, 300));
            }
            Tap("<Gamepad>/buttonWest");
            Assert.False(cursor.gameObject.activeInHierarchy);
        }

        /// <summary>The GPU's panel opened, its battery and engine started, the DC output on, its cable taken to the plane's panel and plugged in.</summary>
        internal static void PlugGpu(Character player, Plane plane, GPU gpu)
        {
            E(player, Get(gpu, "panelInteraction"));
            Click(player, Get(gpu, "startBatteryButton"));
            // At 0.02 s a frame, 160 frames are 3.2 s of holding.
            Click(player, Get(gpu, "startEngineButton"), 160); // held until the engine runs
            Click(player, Get(gpu, "runEngineButton"));
            Click(player, Get(gpu, "dCOutputStartButton"));
            E(player, Get(gpu, "leftRopeInteraction"));
            E(player, plane.GetGpuPanelInteraction());
            E(player, Get(plane, "gpuPanelCableInteraction"));
        }

        [Fact]
        public void GpuCableWithDcOutputOnPowersThePlaneAndUnplugsBackIntoTheHand()
        {
            var (player, plane) = Level();
            var gpu = Object.FindObjectOfType<GPU>();

            PlugGpu(player, plane, gpu);

            Assert.True(plane.GPUConnected.Value);
            Assert.True(plane.IsChargedByGPU());
            Assert.Equal(plane, gpu.GetPlane());

            E(player, Get(plane, "gpuPanelCableInteraction")); // unplugged: the cable back in the hand
            Assert.False(plane.GPUConnected.Value);
            Assert.True(gpu.IsAvaible);
            Assert.Equal(Get(gpu, "leftRope"), player.GetCurrentHeldRope());
            E(player, Get(gpu, "leftRopeInteraction")); // hung back on the GPU, at its start point
            Assert.True(((JalroRen.Ropes.RopeBase)Get(gpu, "leftRope")).IsAtRest());
        }

        [Fact]
        public void ConesAndChocksArePlacedAndChocksTakenFromTheBoxGoToTheWheelsAndNoneWithoutThem()
        {
            var (player, plane) = Level();
            var box = Object.FindObjectOfType<ChoksBox>();
            var wheels = plane.GetAllChocksInteractions();
            Assert.Equal(3, plane.PlacedChocks.Value.Count); // the scenario's start put the box's chocks at the wheels, the cones around
            Assert.Equal(4, plane.PlacedBollards.Value.Count);
            Assert.All(plane.PlacedBollards.Value, p => Assert.Equal(p.transform.position, p.Bollard.transform.position));
            // The chocks placed at the scenario's start are taken back, so the test starts with
            // none at the wheels.
            plane.DespawnChocksClientRpc(box); // and back

            // With empty hands, using a wheel places nothing.
            E(player, wheels[0]);
            Assert.Empty(plane.PlacedChocks.Value);

            E(player, Get(box, "chocksInteraction"));
            // The other wheels are done first. The nose wheel comes last, from a spot beside it.
            foreach (var wheel in wheels.Skip(1)) E(player, wheel);
            player.TeleportPlayer(plane.transform.TransformPoint(new Vector3(0.95f, 0, -0.2f))); // walked to the nose wheel's right, the bypass pin between
            E(player, wheels[0]);

            Assert.Equal(3, plane.PlacedChocks.Value.Count);
            Assert.All(wheels, w => Assert.True(w.GetGraphics().activeSelf));
            // The last chock leaves the hand empty.
            Assert.False(player.HasInventoryItem(Enums.InventoryItem.Chocks));
        }

        [Fact]
        public void StairsConnectToThePlaneInRangeOnlyWithTheStopPipesOut()
        {
            var (_, plane) = Level();
            var stairs = Object.FindObjectOfType<StairsCar>();
            Dock(stairs, plane); // driven to the door
            // The range check is started, and two frames pass before it is read.
            plane.StartStairsCheck();
            Engine.RunFrames(2);
            Assert.True(stairs.IsInRangeToConnect());

            stairs.TryConnectToPlane();
            // With the stop pipes in, the connection is refused.
            Assert.False(plane.StairsConnected.Value);

            stairs.ToggleStopPipesServerRpc();
            // Sixty frames let the pipes come out.
            Engine.RunFrames(60);
            stairs.TryConnectToPlane();

            Assert.True(plane.StairsConnected.Value);
            Assert.Equal(stairs, plane.ConnectedStairs);
            Assert.True(stairs.IsConnectedToPlane());
        }

        [Fact]
        public void StairsStageEndsWithTheStairsConnectedTheDoorOpenAndBothBarriersDraggedOut()
        {
            var (player, plane) = Level();
            var stairs = Object.FindObjectOfType<StairsCar>();
            var connect = new JalroRen.UI.FlightTask("FLIGHT_SUBTASK_CONNECT_STAIRS", new string[0], Enums.SubtaskType.ConnectStairs);
            var barriers = new JalroRen.UI.FlightTask("FLIGHT_SUBTASK_STAIRCAR_BARRIERS", new string[0], Enums.SubtaskType.MoveBarriers);
            var stage = new OperationStage_ConnectStairs("Connect stairs.", ScenarioSystem.operations[0], Task("FLIGHT_TASK_CONNECT_STAIRS", connect,
                new JalroRen.UI.FlightTask("FLIGHT_SUBTASK_OPEN_PLANE_DOORS", new string[0], Enums.SubtaskType.OpenPlaneDoors), barriers));
            // The operation's stages are replaced by this one, so only its tasks are tracked.
            ScenarioSystem.operations[0].SetOperationStages(new Tree<OperationStage>(stage));
            VehiclesTests.GetIn(player, stairs.GetComponent<JalroRen.Vehicles.VehicleController>());
            // parked along the fuselage 0.4 m out from where it docks, its platform beside the door: T refused
            stairs.transform.SetPositionAndRotation(plane.StairsIdealConnectionPoint.position - plane.GetDoor(Enums.DoorPlace.LeftFront).transform.right * 2.9f, plane.transform.rotation);
            Tap("<Keyboard>/i"); // the engine
            Tap("<Keyboard>/p"); // the stop pipes out
            Engine.RunFrames(110);
            Tap("<Keyboard>/t");
            Assert.NotEqual(JalroRen.UI.FlightTask.TaskState.Completed, connect.State);
            // 5.3 degrees off square still connects.
            Dock(stairs, plane, 5.3f); // driven to the door, a few degrees off square
            Engine.RunFrames(2);
            Tap("<Keyboard>/t");
            Assert.Equal(JalroRen.UI.FlightTask.TaskState.Completed, connect.State);
            Tap("<Keyboard>/e"); // out
            DragBarriers(player, stairs, true, -0.8f); // the left one out: from the platform the look finds the door's handle beside its grip,
            UseDoor(player, stairs, plane); // and the door stays shut until the barrier is back in
            DragBarriers(player, stairs, false, -0.8f);
            UseDoor(player, stairs, plane); // the door opened
            Engine.RunFrames(60);

            // Without sides, both barriers are dragged forward.
            DragBarriers(player, stairs);

            Assert.Equal(JalroRen.UI.FlightTask.TaskState.Completed, barriers.State);
            Assert.True(stage.IsCompleted);
        }

        /// <summary>From beside the car the player grabs each barrier's grip (or the given ones') and drags it forward (out), or back in.</summary>
        internal static void DragBarriers(Character player, StairsCar stairs, bool forward = true, params float[] sides)
        {
            // Forward, the grip is moved from 1.5 m to 2.75 m; back, from 2.5 m to 1.25 m, in five
            // steps of 0.25 m.
            float from = forward ? 1.5f : 2.5f, step = forward ? 0.25f : -0.25f;
            foreach (var x in sides.Length > 0 ? sides : new[] { -0.8f, 0.8f })
            {
                var side = x < 0 ? -1 : 1;
                // The player stands 1.6 m to the outside of the barrier and looks 0.2 m outside
                // it, 3 m up.
                player.TeleportPlayer(stairs.transform.TransformPoint(new Vector3(x + side * 1.6f, 0, from)));
                PlayerOnFootTests.LookAt(player, stairs.transform.TransformPoint(new Vector3(x + side * 0.2f, 3, from)));
                InputSystem.Press("<Mouse>/leftButton");
                for (int i = 1; i <= 5; i++) PlayerOnFootTests.LookAt(player, stairs.transform.TransformPoint(new Vector3(x + side * 0.2f, 3, from + step * i)));
                InputSystem.Release("<Mouse>/leftButton");
                Engine.RunFrames(2);
            }
        }

        /// <summary>Holds a key of the jetway's controls until the condition holds.</summary>
        static void Drive(string key, System.Func<bool> until)
        {
            InputSystem.Press(key);
            // RunUntil's result is not taken. The assert below checks the condition one frame
            // after the key is let go, so it must still hold once driving stops.
            Engine.RunUntil(until, 1000);
            InputSystem.Release(key);
            Engine.RunFrames(1);
            Assert.True(until());
        }

        [Fact]
        public void PlayerDrivesTheJetwayFromItsCabToTheFrontDoorDocksItAndParksItAgain()
        {
            // a scenario made with the editor: FirstDeparture's plane, leaving at 8:30 (its service due at once), with the jetway's connect and disconnect tasks
            var folder = System.IO.Path.Combine(Application.streamingAssetsPath, "Scenarios", "Keflavik", "Scenario");
            System.IO.Directory.CreateDirectory(folder);
            var file = System.IO.Path.Combine(folder, "Jetway.txt");
            // The departure changes from 9:00 to 8:30. Lines are split on '\n' with '\r' trimmed.
            // The filter also drops the original OperationTasksCount line, since it starts with
            // the same prefix, and the new count of 2 replaces it.
            System.IO.File.WriteAllLines(file, Resources.Load<TextAsset>("Scenarios/FirstDeparture").text
                .Replace("DepartureHour|9", "DepartureHour|8").Replace("DepartureMinute|0", "DepartureMinute|30").Split('\n')
                .Select(l => l.TrimEnd('\r')).Where(l => !l.StartsWith("PlayerOperation_0_OperationTask")).Concat(new[] {
                "PlayerOperation_0_OperationTasksCount|2", "PlayerOperation_0_OperationTask_0|JetwayConnectDeparture", "PlayerOperation_0_OperationTask_1|JetwayDisconnectDeparture" }));
            // The scenario is named after the file without its extension.
            var player = Scenes.OnFoot("Jetway");
            // The file is deleted as soon as the level has loaded it.
            System.IO.File.Delete(file);
            var plane = ScenarioSystem.operations[0].Plane;
            var jetway = Object.FindObjectOfType<JalroRen.Airport.ParkingSpot>().Jetway;
            var module = jetway.MovementModule;
            var root = ((ArticulationBody)Get(module, "root")).transform;
            var door = (ToggleInteraction)Get(plane.GetDoor(Enums.DoorPlace.LeftFront), "interaction");
            var (connect, disconnect) = (Stage("Connect jetway."), Stage("Disconnect jetway."));

            // to the foot of the service stairs behind the cab, up them to its door, E
            var foot = ((ArticulationBody)Get(module, "stairs")).transform.TransformPoint(new Vector3(0, 0, -5));
            PlayerOnFootTests.LookAt(player, foot);
            // The distance is measured on the ground plane only, so a difference in height doesn't
            // stop the walk.
            Drive("<Keyboard>/w", () => Vector2.Distance(new Vector2(player.transform.position.x, player.transform.position.z), new Vector2(foot.x, foot.z)) < 0.5f);
            PlayerOnFootTests.UseHandle(player, (Component)Get(jetway, "doorInteraction"));
            Assert.True(player.transform.position.y > 2); // up on the stairs
            Assert.Equal("JetWay", JalroRen.Player.PlayerManager.GetInstance().GetPlayerInput().currentActionMap.name);

            Tap("<Keyboard>/t"); // docking while still away does nothing
            Assert.False(jetway.ConnectedToPlane);
            // the wheels turned right, forward until the tunnel points at the door, the wheels straight, forward into range, T
            var toDoor = plane.GetConnectionPoint(Enums.AreaObject.JetWayPlaneConnection) - root.position;
            // 89 or more counts as the wheels fully turned right.
            Drive("<Keyboard>/d", () => module.GetTargetRotation() >= 89);
            // The drive stops once the tunnel's heading reaches or passes the door's direction on
            // the ground plane.
            Drive("<Keyboard>/w", () => Vector3.SignedAngle(root.forward, new Vector3(toDoor.x, 0, toDoor.z), Vector3.up) <= 0);
            Drive("<Keyboard>/a", () => module.GetTargetRotation() <= 0);
            Drive("<Keyboard>/w", () => jetway.InRangeToConnect.Value);
            Tap("<Keyboard>/t");
            Engine.RunUntil(() => connect.IsCompleted, 600);
            Assert.True(jetway.FullConnectedToPlane.Value);
            Assert.True(door.IsActive()); // the plane's door opened

            Tap("<Keyboard>/t"); // undock: the hood retracts, the door closes
            // The disconnect stage's first subtask completes with the undocking.
            Engine.RunUntil(() => disconnect.FlightTask.SubTasks[0].State == JalroRen.UI.FlightTask.TaskState.Completed, 600);
            Assert.False(jetway.ConnectedToPlane);
            Assert.False(door.IsActive());
            // back: the tunnel drawn in, the wheels right and backwards until it stands as it was parked
            Drive("<Keyboard>/s", () => module.GetExtensionLength() <= 0);
            // Drawing the tunnel in is not enough; the disconnect stage also needs the root turned
            // back to 0.
            Assert.False(disconnect.IsCompleted);
            Drive("<Keyboard>/d", () => module.GetTargetRotation() >= 89);
            Drive("<Keyboard>/s", () => module.GetRootRotation() <= 0);
            Engine.RunFrames(2);
            Assert.True(disconnect.IsCompleted);

            Tap("<Keyboard>/e"); // out by the door onto the stairs' landing, on foot again
            Assert.Equal("Player", JalroRen.Player.PlayerManager.GetInstance().GetPlayerInput().currentActionMap.name);
            Assert.True(player.transform.position.y > 2);
        }

        /// <summary>A flight task of the level's flight (with one after it, so that the flight goes on).</summary>
        static JalroRen.UI.FlightTask Task(string tag, params JalroRen.UI.FlightTask[] subtasks)
        {
            // Each task gets a flight listing it and a later task, so it is never the flight's
            // last. Each also gets its own row.
            var task = new JalroRen.UI.FlightTask(tag, new string[0], subtasks);
            var later = new JalroRen.UI.FlightTask("LATER_TASK", new string[0], new JalroRen.UI.FlightTask[0]);
            foreach (var t in subtasks.Prepend(task))
                t.Initialize(new JalroRen.UI.Flight(false, System.DateTime.Now, "FI204", "EGLL", "Stand1", new System.Collections.Generic.List<JalroRen.UI.FlightTask> { task, later }),
                    Fill(Make("TaskRow").ChildActive().AddComponent<JalroRen.UI.FlightTaskRaw>()));
            return task;
        }

        [Fact]
        public void StairsStageCompletesWhenTheDoorIsClosedAndTheStairsDriveAway()
        {
            var (player, plane) = Level();
            var stairs = Object.FindObjectOfType<StairsCar>();
            Dock(stairs, plane);
            plane.StartStairsCheck();
            Engine.RunFrames(2);
            stairs.ToggleStopPipesServerRpc();
            Engine.RunFrames(60);
            stairs.TryConnectToPlane();
            UseDoor(player, stairs, plane);
            Assert.True(((ToggleInteraction)Get(plane.GetDoor(Enums.DoorPlace.LeftFront), "interaction")).IsActive()); // opened
            var closeDoors = new JalroRen.UI.FlightTask("FLIGHT_SUBTASK_CLOSE_PLANE_DOORS", new string[0], Enums.SubtaskType.None);
            var moveAway = new JalroRen.UI.FlightTask("FLIGHT_SUBTASK_GO_AWAY_STAIRS", new string[0], Enums.SubtaskType.None);
            var stage = new OperationStage_DisconnectStairs("Disconnect stairs.", ScenarioSystem.operations[0], Task("FLIGHT_TASK_DISCONNECT_STAIRS", closeDoors, moveAway));
            ScenarioSystem.operations[0].SetOperationStages(new Tree<OperationStage>(stage));
            Engine.RunFrames(2);

            UseDoor(player, stairs, plane); // the door closed
            Assert.Equal(JalroRen.UI.FlightTask.TaskState.Completed, closeDoors.State);
            // 10 m away is not far enough for the stairs to count as gone; 20 m in all is.
            stairs.transform.position += new Vector3(-10, 0, 0);
            Engine.RunFrames(2);
            Assert.False(stage.IsCompleted);
            stairs.transform.position += new Vector3(-10, 0, 0); // driven away
            Engine.RunFrames(2);

            Assert.True(stage.IsCompleted);
        }

        [Fact]
        public void CateringStageConnectsOnlyWithTheBoxRaisedLoadsTheCasesAndEndsWhenTheCarDrivesAway()
        {
            var (player, plane) = Level();
            var tasks = new[] { "SUBTASK_CONNECT_CATERING", "SUBTASK_UNLOADING_CATERING", "SUBTASK_DICONNECT_CATERING", "SUBTASK_VEHICLE_AWAY" }
                .Select(t => new JalroRen.UI.FlightTask(t, new string[0], Enums.SubtaskType.None)).ToArray();
            var stage = new OperationStage_ConnectCatering("Deliver catering.", ScenarioSystem.operations[0], Task("FLIGHT_TASK_CATERING", tasks), 3);
            ScenarioSystem.operations[0].SetOperationStages(new Tree<OperationStage>(stage));
            Engine.RunFrames(2);
            DeliverCatering(player, plane, tasks);

            Assert.True(stage.IsCompleted);
        }

        /// <summary>The catering car driven to the rear door, its box raised and connected, the cases carried in, down and away.</summary>
        internal static void DeliverCatering(Character player, Plane plane, JalroRen.UI.FlightTask[] tasks)
        {
            var catering = Object.FindObjectOfType<CateringCar>();
            VehiclesTests.GetIn(player, catering.GetComponent<JalroRen.Vehicles.VehicleController>());
            // The car is moved straight onto the connection point, standing for the drive.
            catering.transform.position = plane.GetConnectionPoint(Enums.AreaObject.CateringPlaneConnection); // driven to the rear door
            Tap("<Keyboard>/i");
            Tap("<Keyboard>/p"); // the supports out
            Engine.RunFrames(110);
            Tap("<Keyboard>/t");
            // With the box down, T does not connect.
            Assert.False(catering.IsConnectedToPlane()); // the box is still down

            // Page Up, held for 120 frames, raises the box high enough to connect.
            InputSystem.Press("<Keyboard>/pageUp");
            Engine.RunFrames(120);
            InputSystem.Release("<Keyboard>/pageUp");
            Tap("<Keyboard>/t");
            Assert.Equal(JalroRen.UI.FlightTask.TaskState.Completed, tasks[0].State);
            Engine.RunUntil(() => tasks[1].State == JalroRen.UI.FlightTask.TaskState.Completed, 3000); // three cases carried in
            Assert.Equal(JalroRen.UI.FlightTask.TaskState.Completed, tasks[1].State);
            Tap("<Keyboard>/t");
            Assert.False(catering.IsConnectedToPlane());
            Assert.Equal(JalroRen.UI.FlightTask.TaskState.Completed, tasks[2].State);
            // The car is moved 20 m along x, then 60 frames run for the departure to register.
            catering.transform.position += new Vector3(20, 0, 0); // driven away
            Engine.RunFrames(60);
        }
}
}
