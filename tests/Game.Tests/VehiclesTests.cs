/*
 * Drives vehicles through simulated input. Each test first loads the level on foot, so the scene
 * objects it looks up exist. It then finds the baggage tractor or builds a plane, sends keys
 * through the InputSystem helpers, and advances the game with Engine.RunFrames or Engine.RunUntil
 * before asserting on state. Ground-vehicle tests share GetIn, which moves the player near a door
 * only when it is far away. Plane tests assemble the plane in MakePlane and Door, wiring private
 * fields by name with SceneWiring's Get, Set and Fill, then call Initialize and run one frame
 * before using it.
 */
using System.Linq;
using JalroRen;
using JalroRen.Interactions;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using static SceneWiring;

namespace Game.Tests
{
    /// <summary>Driving the ground vehicles, their cameras, and the plane's engines, doors and path.</summary>
    public class VehiclesTests
    {
        /// <summary>The start's level, reached through the menu as the player does; the player on foot in it.</summary>
        internal static Character Level() => Scenes.OnFoot();

        /// <summary>The level's baggage tractor, parked by stand 1.</summary>
        static JalroRen.Vehicles.VehicleController Tractor()
            => Object.FindObjectsOfType<JalroRen.Vehicles.VehicleController>().First(v => v.name == "BaggageTractor");

        /// <summary>
        /// Press and release happen with no frame between them. Tests that need a key held across
        /// frames call InputSystem.Press and Release around Engine.RunFrames instead.
        /// </summary>
        static void Tap(string key) { InputSystem.Press(key); InputSystem.Release(key); }

        /// <summary>The player walks to the vehicle's door (taken near it first when it is far off) and gets in with E.</summary>
        internal static void GetIn(Character player, JalroRen.Vehicles.VehicleController vehicle, string door = "doorInteraction")
        {
            // The door is read by field name. It defaults to the driver's door; the passenger test
            // passes "passengerDoorInteraction".
            var handle = (Component)Get(vehicle, door);
            // Beyond 10 units, the player is placed at the handle's local position scaled by (3,
            // 0, 1) and turned into world space. Tripling x pushes the point outward from the
            // door's side, zeroing y drops it to the vehicle's origin height, and z is kept. A
            // handle at local (1, 1.5, 0.5) gives local (3, 0, 0.5).
            if (Vector3.Distance(player.transform.position, handle.transform.position) > 10)
                player.TeleportPlayer(vehicle.transform.TransformPoint(Vector3.Scale(handle.transform.localPosition, new Vector3(3, 0, 1))));
            // UseHandle does the walk to the handle and the use of it.
            PlayerOnFootTests.UseHandle(player, handle);
        }

        [Fact]
        public void PlayerEntersStartsDrivesBrakesReversesAndExitsTheTractor()
        {
            // Driver flow in one run: get in and check the hint, start with I, drive and steer,
            // brake with S, reverse on the same key, stop the engine, and get out.
            var player = Level();
            var vehicle = Tractor();
            var physics = vehicle.GetComponent<NWH.VehiclePhysics2.VehicleController>();
            var parked = vehicle.transform.position;

            GetIn(player, vehicle);
            Assert.True(vehicle.HasDriver());
            // The hint is matched by its title text against the vehicle's localized name.
            Assert.Contains(Object.FindObjectsOfType<JalroRen.UI.Hint>(), h => ((TMPro.TMP_Text)Get(h, "titleText")).text == TextManager.GetStaticText("VEHICLE_NAME_TUG660")); // its hint
            Tap("<Keyboard>/i");
            Assert.True(vehicle.EngineState);
            InputSystem.Press("<Keyboard>/w");
            InputSystem.Press("<Keyboard>/d");
            // At 60 frames a second (600 frames is counted as 10 s below), 90 frames is 1.5 s,
            // still inside the two-second block.
            Engine.RunFrames(90);
            Assert.Equal(0f, physics.Speed); // the engine's start blocks the pedals for two seconds
            // 60 more frames bring the total to 2.5 s, past the block, so the held W and D now
            // move the tractor.
            Engine.RunFrames(60);
            InputSystem.Release("<Keyboard>/w");
            InputSystem.Release("<Keyboard>/d");
            Assert.True(physics.Speed > 1f);
            // Compares world coordinates, so forward is read as +z and right as +x from where it
            // was parked.
            Assert.True(vehicle.transform.position.z > parked.z + 1f && vehicle.transform.position.x > parked.x); // forward, turning right

            InputSystem.Press("<Keyboard>/s");
            // RunUntil gives false if speed has not reached zero within 30 frames.
            Assert.True(Engine.RunUntil(() => physics.Speed == 0f, 30)); // brakes
            var stopped = vehicle.transform.position;
            Engine.RunFrames(60);
            InputSystem.Release("<Keyboard>/s");
            Assert.True(physics.SpeedSigned < -1f); // held at a standstill, S drives it backwards
            // The stop point lying more than 0.5 ahead in the tractor's own space means it has
            // backed away from it.
            Assert.True(vehicle.transform.InverseTransformPoint(stopped).z > 0.5f);

            Tap("<Keyboard>/i");
            Assert.False(vehicle.EngineState);
            Assert.False(physics.powertrain.engine.IsRunning);
            Tap("<Keyboard>/e");
            Engine.RunFrames(2);
            Assert.False(vehicle.HasDriver());
            Assert.True(physics.IsFrozen()); // left standing
            // Exact equality: the driver is put 2 units to the vehicle's left, at its origin
            // height.
            Assert.Equal(vehicle.transform.TransformPoint(new Vector3(-2, 0, 0)), player.transform.position);
        }

        /// <summary>Tab in the cab brings the tablet up to the cab's point, shown and its side mirrors off.</summary>
        [Fact]
        public void TabInTheCabOpensTheTablet()
        {
            var player = Level();
            var vehicle = Tractor();
            GetIn(player, vehicle);
            Tap("<Keyboard>/tab");
            // Opening is awaited for up to 120 frames rather than checked at once.
            Assert.True(Engine.RunUntil(() => JalroRen.UI.Tablet.IsOpened, 120));
            Assert.True(Object.FindObjectOfType<JalroRen.UI.Tablet>(true).gameObject.activeInHierarchy);
            // The mirrors component is disabled while the tablet is up.
            Assert.False(((Behaviour)Get(vehicle, "mirrors")).enabled);
        }

        /// <summary>The vehicle's hint, shown on getting in, closes after its time; F5 shows it again.</summary>
        [Fact]
        public void TheVehicleHintClosesAndF5ShowsItAgain()
        {
            var player = Level();
            GetIn(player, Tractor());
            Assert.Single(Object.FindObjectsOfType<JalroRen.UI.Hint>());
            // 600 frames at 60 a second is the hint's 10 s; afterwards no hint object remains.
            Engine.RunFrames(600); // 10 s
            Assert.Empty(Object.FindObjectsOfType<JalroRen.UI.Hint>());
            Tap("<Keyboard>/f5");
            // One frame lets F5 create the hint again.
            Engine.RunFrames(1);
            Assert.Single(Object.FindObjectsOfType<JalroRen.UI.Hint>());
        }

        [Fact]
        public void InAMultiplayerGameTheHostTakesTheDriverSeatAndTheVehicle()
        {
            var player = Level();
            // Multiplayer is switched on, then server and client start in this process, making it
            // the host.
            LocalNetworkManager.GetInstance().MultiplayerEnabled = true;
            FishNet.InstanceFinder.ServerManager.StartConnection();
            FishNet.InstanceFinder.ClientManager.StartConnection();
            var connection = FishNet.InstanceFinder.ClientManager.Connection;
            // Two frames let the connection complete before the player object is looked up by
            // client id.
            Engine.RunFrames(2);
            var networkPlayer = LocalNetworkManager.GetInstance().GetPlayer(connection.ClientId); // the player's object, spawned for the host
            networkPlayer.networkAvatarInstance = Make<PlayerNetworkAvatar>("Avatar", networkPlayer.transform);
            var vehicle = Tractor();
            // The tractor is spawned on the server so its networked state and ownership exist
            // before anyone gets in.
            FishNet.InstanceFinder.ServerManager.Spawn(vehicle.gameObject);
            Engine.RunFrames(1);

            GetIn(player, vehicle);
            Engine.RunFrames(2); // the server's RPC, then the observers'
            // The driver seat takes the host's client id, the count of players inside becomes 1,
            // and the vehicle's addon is owned by this connection.
            Assert.Equal(connection.ClientId, vehicle.driverClientId);
            Assert.Equal(1, vehicle.numberOfPlayersInside);
            Assert.True(vehicle.NWH_Addon.IsOwner);
            Tap("<Keyboard>/e");
            Engine.RunFrames(2);
            Assert.False(vehicle.HasDriver());
            Assert.Equal(0, vehicle.numberOfPlayersInside);
        }

        [Fact]
        public void TheDriverCannotGetOutWhileSomethingBlocksTheDoor()
        {
            var player = Level();
            var vehicle = Tractor();
            GetIn(player, vehicle);
            var parked = vehicle.transform.position;
            // Moving the transform directly skips physics to put the driver's door against the
            // wall.
            vehicle.transform.position = new Vector3(-133, 0, -110); // driven up to the terminal's wall, the driver's door against it

            // E is refused while the door is blocked, so the driver stays.
            Tap("<Keyboard>/e");
            Assert.True(vehicle.HasDriver());
            vehicle.transform.position = parked; // back in the open
            // One frame runs after moving back so the new position is in effect before the next E.
            Engine.RunFrames(1);
            Tap("<Keyboard>/e");
            Engine.RunFrames(2);
            Assert.False(vehicle.HasDriver());
        }

        [Fact]
        public void APassengerRidesButCannotStartTheEngineAndGetsOutBesideTheCar()
        {
            var player = Level();
            var vehicle = Tractor();
            GetIn(player, vehicle, "passengerDoorInteraction");
            // Entering by the passenger door leaves the driver seat empty.
            Assert.False(vehicle.HasDriver());
            // The current camera is the f1 camera fetched with true, whereas the driver's cameras
            // are fetched with false.
            Assert.Same(vehicle.CameraContainer.GetCamera(VehicleCameraContainer.Fn.f1, true), vehicle.GetCurrentVehicleCamera());
            Tap("<Keyboard>/i");
            Assert.False(vehicle.EngineState);

            Tap("<Keyboard>/e");
            Engine.RunFrames(2);
            Assert.Equal(vehicle.transform.TransformPoint(new Vector3(2, 0, 0)), player.transform.position); // beside the passenger's door
        }

        [Fact]
        public void ThePlayerCarryingSomethingCannotGetIn()
        {
            var player = Level();
            var vehicle = Tractor();
            // A Bollard found under the Pickups object is put in the player's hands before
            // approaching.
            PlayerOnFootTests.PickUp(player, GameObject.Find("Pickups").GetComponentInChildren<Bollard>()); // a cone in the hands

            GetIn(player, vehicle);
            Assert.False(vehicle.HasDriver());
            // The flag that would mark the player in a vehicle stays unset.
            Assert.False(FlagsManager.GetFlag(FlagName.PlayerInVehicle));
        }

        [Fact]
        public void CameraKeysAndTheSwitchKeyChangeTheVehicleCamera()
        {
            var player = Level();
            var vehicle = Tractor();
            GetIn(player, vehicle);
            var cabin = vehicle.CameraContainer.GetCamera(VehicleCameraContainer.Fn.f1, false);
            var outside = vehicle.CameraContainer.GetCamera(VehicleCameraContainer.Fn.f2, false);
            Assert.Same(cabin, vehicle.GetCurrentVehicleCamera());

            // F2 activates the outside camera, deactivates the cabin one and sets the third-person
            // flag.
            Tap("<Keyboard>/f2");
            Assert.Same(outside, vehicle.GetCurrentVehicleCamera());
            Assert.True(outside.gameObject.activeSelf && !cabin.gameObject.activeSelf);
            Assert.True(vehicle.UsingThirdPersonCam);

            // V switches back from the outside view to the cabin, reversing every effect of F2.
            Tap("<Keyboard>/v");
            Assert.Same(cabin, vehicle.GetCurrentVehicleCamera());
            Assert.True(cabin.gameObject.activeSelf && !outside.gameObject.activeSelf);
            Assert.False(vehicle.UsingThirdPersonCam);
        }

        /// <summary>A plane with two engines (short spool times), two front doors and its path follower, parked in the given engine state.</summary>
        static Plane MakePlane(Enums.PlaneEngineState state, JalroRen.PathsTool.Point parkedAt = null)
        {
            var plane = Make<Plane>("Plane");
            // A fresh, default PlaneData asset is given to the plane.
            Set(plane, "planeData", ScriptableObject.CreateInstance<JalroRen.Vehicles.PlaneData>());
            var engines = new[] { "LeftEngine", "RightEngine" }.Select(name =>
            {
                var engine = Make<PlaneEngine>(name, plane.transform);
                // Each engine gets its own state machine, filled before being assigned.
                Set(engine, "stateMachine", Fill(engine.gameObject.AddComponent<Vehicles.PlaneEngineStateMachine>()));
                // One-second waits after activation and deactivation keep the spool short enough
                // for the frame budgets in the plane tests.
                Set(engine, "waitTimeAfterEngineActivation", 1f);
                Set(engine, "waitTimeAfterEngineDeactivation", 1f);
                // The engine object is activated only after its fields are set.
                engine.gameObject.SetActive(true);
                return engine;
            }).ToArray();
            Set(plane, "engines", engines);
            Set(plane, "planeDoors", new System.Collections.Generic.List<PlaneDoor> { Door(plane, Enums.DoorPlace.LeftFront), Door(plane, Enums.DoorPlace.RightFront) });
            // The plane is filled after engines and doors are set.
            Fill(plane);
            Set(Get(plane, "planeAudio"), "engineEvents", new[] { new FmodEvent(), new FmodEvent() });
            var movement = Get(plane, "vehicleMovement");
            Set(movement, "movingObject", plane.transform);
            Set(movement, "wheel", Make("FrontWheel", plane.transform).ChildActive().transform);
            Set(movement, "followPoint", Make("FollowPoint").ChildActive().transform);
            // Constant 8 across the curve's keys from -100 to 100.
            Set(movement, "speed", new AnimationCurve(new Keyframe(-100, 8f), new Keyframe(100, 8f))); // taxiing at 8 m/s
            plane.gameObject.SetActive(true);
            // parkedAt may be null, as in every caller except the taxi test.
            plane.Initialize(parkedAt, state);
            // One frame lets Initialize's setup run before the caller uses the plane.
            Engine.RunFrames(1);
            return plane;
        }

        static PlaneDoor Door(Plane plane, Enums.DoorPlace place)
        {
            // The door object is named from its place, for example "LeftFrontDoor".
            var door = Make<PlaneDoor>(place + "Door", plane.transform);
            var interaction = Make<ToggleInteraction>("Handle", door.transform);
            // The handle gets a BoxCollider alongside its ToggleInteraction.
            interaction.gameObject.AddComponent<BoxCollider>();
            Set(door, "interaction", Fill(interaction));
            Set(door, "doorPlace", place);
            Fill(door).gameObject.SetActive(true);
            // The handle is activated after the door.
            interaction.gameObject.SetActive(true);
            return door;
        }

        [Fact]
        public void PlaneEnginesAndApuStartAndStop()
        {
            Level();
            var plane = MakePlane(Enums.PlaneEngineState.Idle);
            var turbine = plane.GetComponentInChildren<Vehicles.PlaneEngineStateMachine>();

            // With one-second engine waits, 150 frames (2.5 s) is enough both to reach Neutral and
            // to wind back down to Idle.
            plane.StartAPU(true);
            plane.ToggleEngine(true);
            Engine.RunFrames(150);
            Assert.Equal(Enums.PlaneEngineState.Neutral, plane.GetPlaneEngineState());
            Assert.True(turbine.TurbineSpeed > 0f);
            Assert.True(plane.IsAPUEnabled());

            plane.ToggleEngine(false);
            // The APU is stopped with a zero argument before the shutdown frames run.
            plane.StopAPU(true, 0f);
            Engine.RunFrames(150);
            Assert.Equal(Enums.PlaneEngineState.Idle, plane.GetPlaneEngineState());
            Assert.Equal(0f, turbine.TargetTurbineSpeed);
            Assert.False(plane.IsAPUEnabled());
        }

        [Fact]
        public void PlaneEnginesReachIdleAndTakeOffThrustApplies()
        {
            Level();
            var plane = MakePlane(Enums.PlaneEngineState.Idle);
            var turbines = plane.GetComponentsInChildren<Vehicles.PlaneEngineStateMachine>();

            plane.ToggleEngine(true);
            // Waits up to 1000 frames until both turbines are in the Neutral state.
            Assert.True(Engine.RunUntil(() => turbines.All(t => t.CheckCurrentState(typeof(Vehicles.PlaneEngineStateNeutral))), 1000)); // spun up to idle
            // Departure with a null argument sets each turbine's target to its maximum within two
            // frames.
            plane.StartDeparture(null);
            Engine.RunFrames(2);
            Assert.All(turbines, t => Assert.Equal(t.MaxTurbineSpeed, t.TargetTurbineSpeed));
        }

        [Fact]
        public void CateringDoorOpensAndClosesButTheStairsDoorWaitsForStairs()
        {
            // This level comes with a player and a plane already placed.
            var (player, plane) = EquipmentTests.Level();
            var catering = plane.GetDoor(Enums.DoorPlace.RightFront);
            var handle = (ToggleInteraction)Get(catering, "interaction");
            var animator = (Animator)Get(catering, "doorsAnimator");

            // The first use opens the catering door, raising the animator's Open bool and enabling
            // its NavMeshLink. The second use closes it.
            PlayerOnFootTests.UseHandle(player, handle); // reached from the apron under the door
            Assert.True(animator.GetBool("Open"));
            Assert.True(((Unity.AI.Navigation.NavMeshLink)Get(catering, "link")).enabled);
            PlayerOnFootTests.UseHandle(player, handle);
            Assert.False(animator.GetBool("Open"));

            // The left front door does not open, so DoorsOpen stays false.
            PlayerOnFootTests.UseHandle(player, (ToggleInteraction)Get(plane.GetDoor(Enums.DoorPlace.LeftFront), "interaction"));
            Assert.False(plane.DoorsOpen.Value);
        }

        [Fact]
        public void PlaneTaxisAlongThePathToItsEnd()
        {
            Level();
            // Three points: (0,0,0), (0,0,40) and (30,0,70).
            var points = new[] { new Vector3(0, 0, 0), new Vector3(0, 0, 40), new Vector3(30, 0, 70) }.Select((p, i) =>
            {
                var point = Make<JalroRen.PathsTool.Point>("Point" + i);
                point.transform.position = p;
                point.gameObject.SetActive(true);
                return point;
            }).ToArray();
            for (int i = 0; i < 2; i++)
            {
                var connection = Make<JalroRen.PathsTool.PointsConnection>("Connection" + i);
                connection.firstPoint = points[i];
                connection.secondPoint = points[i + 1];
                // The first leg's tangents sit at (0,0,10) and (0,0,30), so it runs straight along
                // +z. The second leg's tangents sit at (0,0,60) and (30,0,70)-(20,0,0) =
                // (10,0,70), so it leaves heading +z and arrives heading +x.
                var bend = i == 0 ? new Vector3(0, 0, 10) : new Vector3(0, 0, 20); // the second leg turns right
                connection.firstPointTangent = Make<PointTangent>("T1", connection.transform);
                connection.firstPointTangent.transform.position = points[i].transform.position + bend;
                connection.secondPointTangent = Make<PointTangent>("T2", connection.transform);
                connection.secondPointTangent.transform.position = points[i + 1].transform.position - (i == 0 ? bend : new Vector3(20, 0, 0));
                connection.gameObject.SetActive(true);
            }
            // The graph is built from the points and connections just made, before GetPath is
            // called.
            Pathfinding.CreatePathsGraph();
            var plane = MakePlane(Enums.PlaneEngineState.Neutral, points[0]);
            var path = Pathfinding.GetPath(points[0], points[2]);
            // For this three-point route, the path's Count is 2.
            Assert.Equal(2, path.Count);

            bool reached = false;
            plane.SetNewDestination(path, false, () => reached = true);
            // The callback sets reached. Up to 3000 frames are allowed for the taxi to finish.
            Assert.True(Engine.RunUntil(() => reached, 3000));
            Assert.Same(points[2], plane.LastNonVirtualPoint);
            // The front wheel must end within 5 units of the last point.
            Assert.True(Vector3.Distance(plane.GetFrontWheel().position, points[2].transform.position) < 5f);
            // East is a yaw of 90, so more than 45 shows the turn onto the second leg.
            Assert.True(plane.transform.eulerAngles.y > 45f); // turned towards the last leg's heading (east)
        }

        [Fact]
        public void MarshallSignalsTurnThePlaneAndCrossedArmsStopItAndItsEngines()
        {
            Level();
            var plane = MakePlane(Enums.PlaneEngineState.Neutral);
            // A rotation speed of 20 makes the turn visible within 100 frames.
            Set(plane, "rotationSpeedInMarshall", 20f);
            // The zone flag is set directly instead of walking the player into the zone, so M
            // enters marshall mode.
            FlagsManager.SetFlag(FlagName.PlayerInMarhallModeEnterZone, true); // the player stands in the marshall's zone
            Tap("<Keyboard>/m");
            Assert.True(FlagsManager.GetFlag(FlagName.PlayerInMarhallMode));
            plane.InitialiseMarshallController(); // the marshall stage, once the player is in marshall mode

            InputSystem.Press("<Keyboard>/a");
            Engine.RunFrames(100);
            InputSystem.Release("<Keyboard>/a");
            Assert.True(plane.transform.position.z > 0.5f); // rolls forward
            Assert.InRange(plane.transform.eulerAngles.y, 1f, 90f); // the marshall faces the plane: their left is the plane's right

            // Stopping must be enabled first. Pressing A and D together, the crossed arms, then
            // halts the plane.
            plane.MarshallEnableStopping(); // the front wheel reached the parking line
            InputSystem.Press("<Keyboard>/a");
            InputSystem.Press("<Keyboard>/d");
            Engine.RunFrames(300);
            Assert.True(plane.GetMarshallStopping());
            Assert.Equal(0f, plane.GetCurrentSpeed());
            // After another 100 frames the engines have wound back to Idle.
            Engine.RunFrames(100);
            Assert.Equal(Enums.PlaneEngineState.Idle, plane.GetPlaneEngineState());
        }
    }
}
