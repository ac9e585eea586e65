using System.Collections.Generic;
using JalroRen.Interactions;
using JalroRen.Scenarios;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using static SceneWiring;

namespace Game.Tests
{
    /// <summary>Luggage into and out of the holds, the luggage room, the belt loader, the trailers, the jetway and boarding passengers.</summary>
    public class LuggageAndJetwayTests
    {
        const int CheckLayer = 25;

        /// <summary>The managers the luggage and jetway jobs call, as the level holds them.</summary>
        static void Managers()
        {
            Steamworks.SteamAPI.Init();
            var managers = Make("Managers");
            foreach (var type in new[] { "LocalNetworkManager", "VehicleManager", "PhysicalObjectManager", "PopupsManager", "JalroRen.UI.UIManager", "ScoreSystem", "PlatformManager", "InputManager" })
                Fill(Make(type, managers.transform).ChildActive().Add(type));
            var popups = Make<JalroRen.UI.InteractionPopupsManager>("InteractionPopups", managers.transform);
            Set(popups, "popup", Make("Popup", popups.transform).ChildActive());
            Make("Text", ((GameObject)Get(popups, "popup")).transform).ChildActive().AddComponent<TMPro.TextMeshProUGUI>();
            Fill(popups).gameObject.SetActive(true);
            var scenario = Make<ScenarioSystem>("ScenarioSystem", managers.transform);
            scenario.enabled = false; // no scenario is read: the system only passes the events on
            scenario.gameObject.SetActive(true);
            // what the scenario's start sets: the airport's place and the weather, and its operations (none running here)
            managers.AddComponent<JalroRen.Location.LocationSystem>().Initialize(new JalroRen.Location.LocationData("EPWA", 52.2, 21.0, 1, 0));
            typeof(JalroRen.Weather.WeatherSystem).GetProperty("WeatherData").SetValue(null, new JalroRen.Weather.WeatherData(WeatherScenario.JustSky, new[] { 0, 0 }, 0, 0, 0, 0, 0));
            typeof(ScenarioSystem).GetProperty("operations").SetValue(null, new List<Operation>());
            typeof(ScenarioSystem).GetProperty("OperationStages").SetValue(null, new List<OperationStage>());
            managers.SetActive(true);
        }

        static Character Player()
        {
            var go = Make("Player");
            go.AddComponent<StarterAssets.FirstPersonController>();
            var character = Fill(go.AddComponent<Character>());
            character.enabled = false;
            var check = Make<CheckObject>("Check", go.transform);
            check.gameObject.layer = CheckLayer;
            check.gameObject.AddComponent<BoxCollider>();
            check.SetAreaObject(Enums.AreaObject.Player);
            check.SetOwner(character);
            check.gameObject.SetActive(true);
            go.SetActive(true);
            return character;
        }

        /// <summary>The level's bag prefab, kept under an inactive holder, so that only its copies wake.</summary>
        static LuggageBag BagPrefab() => Scenes.BagPrefab(Make("Prefabs").transform);

        static LuggageSpawner Spawner(LuggageBag prefab)
        {
            var spawner = Make<LuggageSpawner>("LuggageSpawner");
            Set(spawner, "allLuggagePrefabs", new[] { prefab });
            spawner.gameObject.SetActive(true);
            return spawner;
        }

        /// <summary>A plane with its front and back holds, each with two luggage slots; the front hold is returned.</summary>
        static (Plane plane, CargoBoeing cargo) PlaneWithCargo(string code)
        {
            var plane = Make<Plane>("Plane");
            var holds = new List<Cargo>();
            foreach (var place in new[] { Enums.CargoPlace.Front, Enums.CargoPlace.Back })
            {
                var cargo = Make<CargoBoeing>(place + "Cargo", plane.transform);
                cargo.transform.localPosition = new Vector3(0, 0, place == Enums.CargoPlace.Front ? 0 : -20);
                cargo.gameObject.AddComponent<MeshCollider>();
                Set(cargo, "cargoPlace", place);
                Set(cargo, "luggageDropArea", Scenes.Area("DropArea", cargo.transform, new Vector3(4, 4, 4), Enums.AreaObject.Luggage));
                Set(cargo, "luggageSpawnSlots", new List<LuggagePreview> { new LuggagePreview(Make("Slot1", cargo.transform).transform), new LuggagePreview(Make("Slot2", cargo.transform).transform) });
                Fill(cargo).gameObject.SetActive(true);
                holds.Add(cargo);
            }
            Set(plane, "cargos", holds.ToArray());
            Fill(plane);
            plane.SetPlaneCode(code);
            plane.SetArrivalTime("12:30");
            plane.gameObject.SetActive(true);
            Engine.RunFrames(1);
            return (plane, (CargoBoeing)holds[0]);
        }

        [Fact]
        public void BagsPutIntoTheOpenedHoldAreCounted()
        {
            Engine.Clear(true);
            Managers();
            var player = Player();
            var spawner = Spawner(BagPrefab());
            var (plane, cargo) = PlaneWithCargo("LO123");
            cargo.SetLuggageToLoad(2);
            int toLoad = 2;
            cargo.AddToLoadObserver(v => toLoad = v);
            var door = (ToggleInteraction)Get(cargo, "cargoDoor");

            Assert.False(door.InteractInternal(player, Enums.Interaction.First)); // the hold may not open yet
            cargo.SetCanOpen(true);
            Assert.True(door.InteractInternal(player, Enums.Interaction.First));
            Assert.True(cargo.IsOpen.Value);

            var bag = spawner.SpawnLuggage(cargo.transform.position, "LO123");
            bag.Initialize("LO123", "12:00", false);
            Engine.RunFrames(2);

            Assert.Equal(1, cargo.GetCurrentLuggageCount());
            Assert.Equal(1, toLoad);
        }
    
        [Fact]
        public void HoldFlagsABagOfAnotherPlaneAndBagsBeyondItsLoad()
        {
            Engine.Clear(true);
            Managers();
            var spawner = Spawner(BagPrefab());
            var (plane, cargo) = PlaneWithCargo("RL100");
            cargo.SetCanOpen(true);
            cargo.ForceOpenCargoDoor();
            cargo.SetLuggageToLoad(1);
            var popup = (GameObject)Get(JalroRen.UI.InteractionPopupsManager.Instance, "popup");
            popup.SetActive(false);
            string Shown() => popup.activeSelf ? popup.GetComponentInChildren<TMPro.TextMeshProUGUI>().text : null;
            LuggageBag Put(string code)
            {
                var bag = spawner.SpawnLuggage(cargo.transform.position, code);
                bag.Initialize(code, "12:00", false);
                Engine.RunFrames(2);
                return bag;
            }

            var stray = Put("XX999");
            Assert.Equal(1, cargo.GetCurrentLuggageCount());
            Assert.Equal(TextManager.GetStaticText("CARGO_WRONG_PLANE_CODE"), Shown());
            stray.transform.position = new Vector3(0, 0, 50); // taken out again
            Engine.RunFrames(2);
            Assert.Equal(0, cargo.GetCurrentLuggageCount());
            Assert.Null(Shown());

            Put("RL100");
            Assert.Null(Shown());
            Put("RL100");
            Assert.Equal(2, cargo.GetCurrentLuggageCount());
            Assert.Equal(TextManager.GetStaticText("CARGO_OVERFLOWED"), Shown());
        }

        [Fact]
        public void DespawnStageRemovesTheBagsLeftInTheHolds()
        {
            Engine.Clear(true);
            Managers();
            var spawner = Spawner(BagPrefab());
            var (plane, cargo) = PlaneWithCargo("DS404");
            cargo.SetCanOpen(true);
            cargo.ForceOpenCargoDoor();
            var bags = new[] { spawner.SpawnLuggage(cargo.transform.position, "DS404"), spawner.SpawnLuggage(cargo.transform.position, "DS404") };
            foreach (var bag in bags) bag.Initialize("DS404", "12:00", false);
            Engine.RunFrames(2);
            Assert.Equal(2, cargo.GetCurrentLuggageCount());
            var operation = new Operation(false) { PlaneCode = "DS404" };
            operation.SetPlane(plane);
            ScenarioSystem.operations.Add(operation);
            var stage = new OperationStage_DespawnLuggage("Despawn luggage", operation);

            operation.SetOperationStages(new Tree<OperationStage>(stage)); // the operation starts its first stage
            Engine.RunFrames(1);

            Assert.True(stage.IsCompleted);
            Assert.Equal(0, cargo.GetCurrentLuggageCount());
            Assert.All(bags, b => Assert.True(b == null));
        }

        [Fact]
        public void BagsUnloadedFromTheHoldLeaveAtTheTerminalDropZone()
        {
            Engine.Clear(true);
            Managers();
            Spawner(BagPrefab());
            var (plane, cargo) = PlaneWithCargo("UN456");
            var dropZone = Make("DropZone");
            dropZone.tag = "LuggageDropZone";
            dropZone.transform.position = new Vector3(50, 0, 0);
            dropZone.AddComponent<BoxCollider>().isTrigger = true;
            dropZone.SetActive(true);

            Assert.Equal(2, plane.StartLuggageUnloading(2));
            var bags = Object.FindObjectsOfType<LuggageBag>();
            Assert.Equal(2, bags.Length);
            Assert.All(bags, b => Assert.Equal("UN456", b.GetPlaneCode()));
            Assert.Equal(0, cargo.GetLuggageToUnload() + plane.GetCargos()[1].GetLuggageToUnload());

            bags[0].transform.position = dropZone.transform.position; // carried to the terminal
            Engine.RunUntil(() => bags[0] == null, 300);

            Assert.True(bags[0] == null);
            Assert.False(bags[1] == null);
        }
    
        /// <summary>A plane spawned at the stand, with its front left door and the area where a jetway docks.</summary>
        static (Plane plane, PlaneDoor door, CheckArea area) PlaneForJetway(string code)
        {
            var (plane, _) = PlaneWithCargo(code);
            var door = Make<PlaneDoor>("LeftFrontDoor", plane.transform);
            Set(door, "doorPlace", Enums.DoorPlace.LeftFront);
            var handle = Make<ToggleInteraction>("Handle", door.transform);
            handle.gameObject.AddComponent<BoxCollider>();
            Set(door, "interaction", handle);
            Fill(door).gameObject.SetActive(true);
            handle.gameObject.SetActive(true);
            Set(plane, "planeDoors", new List<PlaneDoor> { door });
            var area = Scenes.Area("JetWayConnectionArea", plane.transform, new Vector3(6, 6, 6), Enums.AreaObject.JetWayPlaneConnection);
            Set(plane, "jetWayConnectionArea", area);
            plane.Initialize(null, Enums.PlaneEngineState.Idle);
            return (plane, door, area);
        }

        [Fact]
        public void LoaderBeltCarriesABagOnlyWhileSwitchedOn()
        {
            Engine.Clear(true);
            Managers();
            var player = Player();
            var bag = Object.Instantiate(BagPrefab());
            var loaderGo = Make("BeltLoader");
            loaderGo.AddComponent<Rigidbody>();
            Fill(loaderGo.AddComponent<NWH.VehiclePhysics2.VehicleController>());
            var vehicle = Fill(loaderGo.AddComponent<JalroRen.Vehicles.VehicleController>());
            var loader = loaderGo.AddComponent<LuggageLoader>();
            var direction = Make("Direction", loaderGo.transform).ChildActive().AddComponent<FloatValue>();
            var belt = Make<ConveyorBelt>("Belt", loaderGo.transform);
            belt.tag = "ConveyorBelt";
            var beltCollider = belt.gameObject.AddComponent<BoxCollider>();
            beltCollider.isTrigger = true;
            beltCollider.size = new Vector3(2, 1, 8);
            Set(belt, "speed", 0.05f);
            Set(belt, "direction", direction);
            Set(belt, "active", true);
            Fill(belt).enabled = false; // the loader switches its belt on
            belt.gameObject.SetActive(true);
            Set(loader, "conveyorBelt", belt);
            Set(loader, "direction", direction);
            Fill(loader);
            loaderGo.SetActive(true);
            Engine.RunFrames(1);
            var startStop = (SingleInteraction)Get(loader, "btnInteractionStartStopConveyor");

            Assert.False(startStop.InteractInternal(player, Enums.Interaction.Click)); // the engine is off
            vehicle.TurnOnEngine();
            Assert.True(startStop.InteractInternal(player, Enums.Interaction.Click));
            Assert.True(loader.GetConveyorBeltEnabled());
            bag.transform.position = belt.transform.position;
            Engine.RunFrames(10);
            var moved = bag.transform.position;
            Assert.True(moved.z < -0.1f); // carried along the belt

            startStop.InteractInternal(player, Enums.Interaction.Click);
            Engine.RunFrames(10);
            Assert.False(loader.GetConveyorBeltEnabled());
            Assert.Equal(moved, bag.transform.position);
        }
    
        [Fact]
        public void NeoHoldDoorRisesWhileTheRaiseKeyIsHeld()
        {
            Engine.Clear(true);
            Managers();
            var player = Player();
            var plane = Make<Plane>("PlaneNeo");
            var cargo = Make<CargoNeo>("FrontCargo", plane.transform);
            Set(cargo, "luggageDropArea", Scenes.Area("DropArea", cargo.transform, new Vector3(4, 4, 4), Enums.AreaObject.Luggage));
            Set(cargo, "doorMovingArea", Scenes.Area("DoorMovingArea", cargo.transform, new Vector3(4, 4, 4), Enums.AreaObject.Player));
            Set(cargo, "timeToOpen", 0.5f);
            Fill(cargo).gameObject.SetActive(true);
            Set(plane, "cargos", new Cargo[] { cargo });
            Fill(plane).gameObject.SetActive(true);
            cargo.SetCanOpen(true);
            var door = (ToggleInteraction)Get(cargo, "cargoDoor");
            var flap = (ToggleInteraction)Get(cargo, "bottomInteraction");

            Assert.True(flap.InteractInternal(player, Enums.Interaction.First)); // the panel under the hold
            Assert.True(door.InteractInternal(player, Enums.Interaction.First)); // the door's latch
            Engine.RunFrames(2); // the player stands at the panel
            InputSystem.Press("<Keyboard>/upArrow");
            Engine.RunFrames(10);
            InputSystem.Release("<Keyboard>/upArrow"); // let go halfway
            Engine.RunFrames(10);
            Assert.False(cargo.IsOpen.Value);
            InputSystem.Press("<Keyboard>/upArrow");
            Engine.RunUntil(() => cargo.IsOpen.Value, 200);
            InputSystem.Release("<Keyboard>/upArrow");

            Assert.True(cargo.IsOpen.Value);
            Assert.True(cargo.cargoTimeAnimation >= 0.95f);
        }
    
        [Fact]
        public void HostedGameSpawnsTheUnloadedBagsOnTheNetworkWithTheirLabels()
        {
            Engine.Clear(true);
            Managers();
            Make<FishNet.Managing.NetworkManager>("NetworkManager").gameObject.SetActive(true);
            FishNet.InstanceFinder.ServerManager.StartConnection();
            FishNet.InstanceFinder.ClientManager.StartConnection();
            LocalNetworkManager.GetInstance().MultiplayerEnabled = true;
            Spawner(BagPrefab());
            var (plane, _) = PlaneWithCargo("MP321");

            plane.StartLuggageUnloading(2);
            Engine.RunFrames(3); // the cargo's observers RPC, the bag's server RPC, then its observers RPC

            var bags = Object.FindObjectsOfType<LuggageBag>();
            Assert.Equal(2, bags.Length);
            Assert.All(bags, b => Assert.True(b.NetworkObject.IsSpawned));
            Assert.All(bags, b => Assert.Equal("MP321", b.GetPlaneCode())); // set through the bag's server and observers RPCs
            Assert.All(bags, b => Assert.Equal("MP321", ((TMPro.TextMeshProUGUI)Get(b, "planeCodeLabel")).text));
        }
    
        [Fact]
        public void LuggageRoomCartCarriesANewBagRoundAndDropsItAtTheSlide()
        {
            Engine.Clear(true);
            Managers();
            Spawner(BagPrefab());
            var room = Scenes.LuggageRoom(null, Vector3.zero);
            var cart = room.GetComponentInChildren<LuggageCart>();
            var slide = room.GetComponentInChildren<LuggageSlide>();
            GameObject spawned = null;

            Assert.Same(slide, room.AddSpawnTaskCart(1, "LS111", b => spawned = b));
            Engine.RunUntil(() => spawned != null, 300); // the cart goes round once before it is loaded
            var bag = spawned.GetComponent<LuggageBag>();
            Assert.True(bag.Rb.isKinematic);
            Engine.RunFrames(5);
            Assert.Equal(cart.BagSpawnPoint.position, bag.transform.position); // rides on the cart
            Engine.RunUntil(() => !bag.Rb.isKinematic, 300);

            Assert.False(bag.Rb.isKinematic); // dropped onto the slide
            Assert.Equal(5, cart.TotalDistance, 0); // where the slide asked
            Assert.Null(bag.GetComponent<JalroRen.Luggage.FollowPosition>());
        }
    
        [Fact]
        public void BagOnTheOpenedTrailerRidesThereWithoutDamage()
        {
            Engine.Clear(true);
            Managers();
            var player = Player();
            var bag = Object.Instantiate(BagPrefab(), new Vector3(30, 0, 0), Quaternion.identity);
            var trailerGo = Make("LuggageTrailer");
            trailerGo.AddComponent<Rigidbody>();
            var load = Make("LoadSpace", trailerGo.transform);
            load.tag = "LuggageCart";
            var space = load.AddComponent<BoxCollider>();
            space.isTrigger = true;
            space.size = new Vector3(2, 2, 4);
            load.SetActive(true);
            var side = Make<ToggleInteraction>("LeftSide", trailerGo.transform);
            side.gameObject.AddComponent<BoxCollider>();
            side.gameObject.SetActive(true);
            var trailer = trailerGo.AddComponent<LuggageTrailer>();
            Set(trailer, "leftInteraction", side);
            Fill(trailer);
            trailerGo.SetActive(true);
            Engine.RunFrames(1);

            Assert.True(side.InteractInternal(player, Enums.Interaction.First)); // the player lowers the side
            Assert.False(side.GetComponent<BoxCollider>().enabled); // no walls while it swings
            Engine.RunFrames(150);
            Assert.True(side.GetComponent<BoxCollider>().enabled);
            Assert.Equal(140, side.transform.localEulerAngles.z, 0);

            bag.transform.position = trailerGo.transform.position;
            Engine.RunFrames(2);
            Assert.True(bag.GetInTrailer());
            bag.ReceiveDamage(5);
            Assert.Equal(10, bag.GetHealth());

            bag.transform.position = new Vector3(30, 0, 0); // taken off again
            Engine.RunFrames(2);
            Assert.False(bag.GetInTrailer());
            bag.ReceiveDamage(5);
            Assert.Equal(5, bag.GetHealth());
        }
    
        /// <summary>The entity manager holding one passenger prefab (a walking NPC that the plane's areas find).</summary>
        static void PassengerPrefab()
        {
            var npc = Scenes.NpcPrefab(Make("Prefabs").transform, "Passenger");
            var entities = Make<EntityManager>("EntityManager");
            var entryType = typeof(EntityManager).GetNestedType("EntityObject", System.Reflection.BindingFlags.NonPublic);
            var entry = System.Activator.CreateInstance(entryType);
            Set(entry, "gameObj", npc.gameObject);
            Set(entry, "name", Enums.Prefab.Passenger01);
            var list = (System.Collections.IList)System.Activator.CreateInstance(typeof(List<>).MakeGenericType(entryType));
            list.Add(entry);
            Set(entities, "entityObjects", list);
            entities.gameObject.SetActive(true);
        }

        static PassengerManager Passengers()
        {
            PassengerPrefab();
            var passengers = Make<PassengerManager>("PassengerManager");
            Set(passengers, "npcPrefabs", new List<Enums.Prefab> { Enums.Prefab.Passenger01 });
            Set(passengers, "spawnDelay", 0.02f);
            Fill(passengers).gameObject.SetActive(true);
            return passengers;
        }

        [Fact]
        public void PassengersWalkFromTheJetwayIntoThePlane()
        {
            Engine.Clear(true);
            Managers();
            var passengers = Passengers();
            var (plane, _) = PlaneWithCargo("PX555");
            var despawn = Scenes.Area("PassengerDespawnArea", plane.transform, new Vector3(2, 4, 2), Enums.AreaObject.Passenger);
            despawn.transform.position = new Vector3(0, 0, 10);
            Set(plane, "passengerDespawnArea", despawn);
            Set(plane, "passengerDespawnPoint", despawn.transform);
            plane.Initialize(null, Enums.PlaneEngineState.Idle);
            var jetway = Scenes.Jetway(null, new Vector3(0, 0, 30));
            jetway.Initialize(); // as the scenario system initializes the level's elements
            var spot = Make<JalroRen.Airport.ParkingSpot>("Stand1");
            Set(spot, "Jetway", jetway);
            spot.gameObject.SetActive(true);

            plane.StartPassengerDespawnArea();
            passengers.SpawnInJetWayToPlane(spot, plane, 3, plane.AddPassengerForce);
            Engine.RunUntil(() => Object.FindObjectsOfType<NPCCharacter>().Length == 3, 200);
            var walking = Object.FindObjectsOfType<NPCCharacter>();
            Assert.Equal(3, walking.Length);
            Engine.RunUntil(() => System.Array.TrueForAll(walking, n => n == null), 1500);

            Assert.All(walking, n => Assert.True(n == null)); // each was taken in at the plane's door
            Assert.False(passengers.ContainsPassenger(walking[0]));
        }
    
        /// <summary>A task the flight has after the one under test (so the flight is not done with it).</summary>
        static JalroRen.UI.FlightTask LaterTask() => new JalroRen.UI.FlightTask("LATER_TASK", new string[0], new JalroRen.UI.FlightTask[0]);

        [Fact]
        public void LoadOutStageCountsThePassengersLeavingThroughTheJetway()
        {
            Engine.Clear(true);
            Managers();
            var tasks = Make("Tasks");
            foreach (var type in new[] { "FlightTasksMultiplayerSync", "JalroRen.UI.TaskTrackerUI", "UIAudio" })
                Fill(Make(type, tasks.transform).ChildActive().Add(type));
            tasks.SetActive(true);
            var passengers = Passengers();
            var gate = Fill(Make<PassengerGate>("Gate1"));
            gate.gameObject.SetActive(true);
            Set(passengers, "spawnPoints", new List<PassengerGate> { gate });
            var (plane, door, _) = PlaneForJetway("PX600");
            var jetway = Scenes.Jetway(null, new Vector3(0, 0, 4));
            jetway.Initialize();
            var spot = Make<JalroRen.Airport.ParkingSpot>("Stand1");
            Set(spot, "Jetway", jetway);
            spot.gameObject.SetActive(true);
            var amount = new JalroRen.UI.FlightTask("PASSENGERS_AMOUNT", new string[0], Enums.SubtaskType.PassengerPlaneAmount);
            var task = new JalroRen.UI.FlightTask("LOAD_OUT_PASSENGERS", new string[0], new[] { amount });
            foreach (var t in new[] { task, amount })
                t.Initialize(new JalroRen.UI.Flight(true, System.DateTime.Now, "PX600", "Keflavik", "Stand1", new List<JalroRen.UI.FlightTask> { task, LaterTask() }),
                    Fill(Make("TaskRow").ChildActive().AddComponent<JalroRen.UI.FlightTaskRaw>()));
            var operation = new Operation(false) { PlaneCode = "PX600" };
            operation.SetPlane(plane);
            ScenarioSystem.operations.Add(operation);
            // the level's score table: 20 points for passengers taken out through a jetway, at x1
            JsonUtility.FromJsonOverwrite("{\"operationScoreDatas\":[{\"name\":" + (int)Enums.ScoreSystemOperation.LoadOutPassengers + ",\"pointsMin\":-100,\"pointsMax\":100,\"actionScoreDatas\":["
                + "{\"name\":" + (int)Enums.ScoreSystemAction.JetWay_LoadOutPassengers + ",\"points\":20}]}]}", ScoreSystem.Instance);
            ((Dictionary<Enums.Difficulty, float>)Get(ScoreSystem.Instance, "difficultyMultipliersDictionary"))[ScenarioSystem.GetDifficulty()] = 1;
            var stage = new OperationStage_LoadOutPassengers("Load out passengers", operation, task, spot, gate, Enums.PassengerType.Jetway);

            operation.SetOperationStages(new Tree<OperationStage>(stage)); // the passengers get up and leave
            Engine.RunFrames(30);
            Assert.False(stage.IsCompleted);
            Assert.NotEmpty(Object.FindObjectsOfType<NPCCharacter>());
            Engine.RunUntil(() => stage.IsCompleted, 3000);

            Assert.True(stage.IsCompleted); // every passenger counted at the terminal's end of the jetway
            Assert.Equal(JalroRen.UI.FlightTask.TaskState.Completed, amount.State);
            Assert.Equal(20, ScoreSystem.Instance.GetScore());
            Engine.RunUntil(() => Object.FindObjectsOfType<NPCCharacter>().Length == 0, 200);
            Assert.Empty(Object.FindObjectsOfType<NPCCharacter>());
        }
    }
}
