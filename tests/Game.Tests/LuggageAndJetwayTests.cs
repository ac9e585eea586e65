/*
 * Exercises luggage, holds, loaders, trailers and passengers in the level that Scenes.OnFoot
 * loads, mostly on the scenario's first operation's plane. Level waits for that plane. Put spawns
 * an initialized bag at a position and runs two frames, so the level reacts before the checks.
 * Some tests wire objects by hand with Make, Set and Fill. Others replace the operation's stages
 * with a single stage, so that stage starts at once. Checks run after a fixed number of frames or
 * after RunUntil, whose limit caps how long a test waits.
 */
using System.Collections.Generic;
using System.Linq;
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
        /// <summary>The start's level (FirstDeparture picked in the menu): its player on foot and the plane at stand 1.</summary>
        static (Character player, Plane plane) Level()
        {
            var player = Scenes.OnFoot();
            // Operations may not exist yet, so each step of the check is null-conditional. The
            // wait stops after 300 frames whether or not a plane appeared.
            Engine.RunUntil(() => ScenarioSystem.operations?.FirstOrDefault()?.Plane != null, 300);
            return (player, ScenarioSystem.operations[0].Plane);
        }

        static LuggageBag Put(string code, Vector3 at)
        {
            // The spawner places the bag, and Initialize gives it the same plane code, the time
            // 12:00 and false. The two frames let the surrounding areas react before the caller
            // asserts.
            var bag = Object.FindObjectOfType<LuggageSpawner>().SpawnLuggage(at, code);
            bag.Initialize(code, "12:00", false);
            Engine.RunFrames(2);
            return bag;
        }

        [Fact]
        public void BagsPutIntoTheOpenedHoldAreCounted()
        {
            var (player, plane) = Level();
            var cargo = plane.GetCargos()[0];
            // The hold expects two bags. The observer records each new count of bags still to
            // load.
            cargo.SetLuggageToLoad(2);
            int toLoad = 2;
            cargo.AddToLoadObserver(v => toLoad = v);
            var door = (ToggleInteraction)Get(cargo, "cargoDoor");

            cargo.SetCanOpen(false); // as before the turnaround lets the holds open
            // With opening disallowed, the door refuses the interaction and reports false. Allowed
            // again, the same interaction succeeds and the hold opens.
            Assert.False(door.InteractInternal(player, Enums.Interaction.First));
            cargo.SetCanOpen(true);
            Assert.True(door.InteractInternal(player, Enums.Interaction.First));
            Assert.True(cargo.IsOpen.Value);
            Put(plane.GetPlaneCode(), cargo.transform.position);

            Assert.Equal(1, cargo.GetCurrentLuggageCount());
            // One bag in the hold makes the count 1 and lowers the bags still to load from 2 to 1.
            Assert.Equal(1, toLoad);
        }

        [Fact]
        public void HoldFlagsABagOfAnotherPlaneAndBagsBeyondItsLoad()
        {
            var (_, plane) = Level();
            var cargo = plane.GetCargos()[0];
            cargo.SetCanOpen(true);
            cargo.ForceOpenCargoDoor();
            cargo.SetLuggageToLoad(1);
            var popup = (GameObject)Get(JalroRen.UI.InteractionPopupsManager.Instance, "popup");
            // The popup is hidden first, so Shown returns null until the hold shows a message.
            popup.SetActive(false);
            string Shown() => popup.activeSelf ? popup.GetComponentInChildren<TMPro.TextMeshProUGUI>().text : null;

            // A bag from another plane is still counted, but the popup flags its code.
            var stray = Put("XX999", cargo.transform.position);
            Assert.Equal(1, cargo.GetCurrentLuggageCount());
            Assert.Equal(TextManager.GetStaticText("CARGO_WRONG_PLANE_CODE"), Shown());
            stray.transform.position = cargo.transform.position + new Vector3(0, 0, 50); // taken out again
            Engine.RunFrames(2);
            // Fifty units away the bag no longer counts, and the popup is hidden again.
            Assert.Equal(0, cargo.GetCurrentLuggageCount());
            Assert.Null(Shown());

            Put(plane.GetPlaneCode(), cargo.transform.position);
            Assert.Null(Shown());
            // The second own bag makes two against a load of one, so the hold shows its overflow
            // text.
            Put(plane.GetPlaneCode(), cargo.transform.position);
            Assert.Equal(2, cargo.GetCurrentLuggageCount());
            Assert.Equal(TextManager.GetStaticText("CARGO_OVERFLOWED"), Shown());
        }

        [Fact]
        public void DespawnStageRemovesTheBagsLeftInTheHolds()
        {
            var (_, plane) = Level();
            var cargo = plane.GetCargos()[0];
            cargo.SetCanOpen(true);
            cargo.ForceOpenCargoDoor();
            var bags = new[] { Put(plane.GetPlaneCode(), cargo.transform.position), Put(plane.GetPlaneCode(), cargo.transform.position) };
            Assert.Equal(2, cargo.GetCurrentLuggageCount());
            var operation = ScenarioSystem.operations[0];
            var stage = new OperationStage_DespawnLuggage("Despawn luggage", operation);

            // With the stage tree holding only this stage, one frame starts it. The test expects
            // it to complete and destroy both bags.
            operation.SetOperationStages(new Tree<OperationStage>(stage)); // the operation starts its first stage
            Engine.RunFrames(1);

            Assert.True(stage.IsCompleted);
            Assert.Equal(0, cargo.GetCurrentLuggageCount());
            Assert.All(bags, b => Assert.True(b == null));
        }

        [Fact]
        public void BagsUnloadedFromTheHoldLeaveAtTheTerminalDropZone()
        {
            var (_, plane) = Level();
            var dropZone = GameObject.FindGameObjectWithTag("LuggageDropZone");

            // Unloading two bags reports 2. It spawns two bags with the plane's code and leaves
            // nothing to unload across the first two holds.
            Assert.Equal(2, plane.StartLuggageUnloading(2));
            var bags = Object.FindObjectsOfType<LuggageBag>();
            Assert.Equal(2, bags.Length);
            Assert.All(bags, b => Assert.Equal(plane.GetPlaneCode(), b.GetPlaneCode()));
            Assert.Equal(0, plane.GetCargos()[0].GetLuggageToUnload() + plane.GetCargos()[1].GetLuggageToUnload());

            bags[0].transform.position = dropZone.transform.position; // carried to the terminal
            // Only the bag at the drop zone is expected to be destroyed within 300 frames.
            Engine.RunUntil(() => bags[0] == null, 300);

            Assert.True(bags[0] == null);
            Assert.False(bags[1] == null);

            var departing = Put("TR100", dropZone.transform.position); // a departing bag left at the terminal
            Engine.RunFrames(150); // faded out, taken to the wrong bags' spot and shown there
            // A bag with another code at the drop zone is not destroyed. It is moved to the wrong
            // bags' spawn, whose x must match to one decimal place.
            Assert.Equal(LuggageSystem.Instance.GetWrongSpawn().position.x, departing.transform.position.x, 1);
            Assert.True(((Component)Get(departing, "interaction")).gameObject.activeSelf); // to be picked up again
        }

        [Fact]
        public void LoaderBeltCarriesABagOnlyWhileSwitchedOn()
        {
            var (player, _) = Level();
            var loader = Object.FindObjectOfType<LuggageLoader>();
            var belt = (ConveyorBelt)Get(loader, "conveyorBelt");
            var startStop = (SingleInteraction)Get(loader, "btnInteractionStartStopConveyor");

            // Until the loader's engine runs, the start/stop button refuses the click.
            Assert.False(startStop.InteractInternal(player, Enums.Interaction.Click)); // the engine is off
            loader.GetComponent<JalroRen.Vehicles.VehicleController>().TurnOnEngine();
            Assert.True(startStop.InteractInternal(player, Enums.Interaction.Click));
            Assert.True(loader.GetConveyorBeltEnabled());
            var bag = Put("BL100", belt.transform.position);
            Engine.RunFrames(10);
            var moved = bag.transform.position;
            // Ten frames on the running belt must move the bag more than 0.1 below the belt's z.
            Assert.True(moved.z < belt.transform.position.z - 0.1f); // carried along the belt

            startStop.InteractInternal(player, Enums.Interaction.Click);
            Engine.RunFrames(10);
            Assert.False(loader.GetConveyorBeltEnabled());
            // After the belt is switched off, ten frames leave the bag exactly where it was.
            Assert.Equal(moved, bag.transform.position);
        }

        [Fact]
        public void NeoHoldDoorRisesWhileTheRaiseKeyIsHeld()
        {
            var (player, _) = Level();
            // The plane and its hold are built by hand. Both areas are 4 by 4 by 4 boxes: one
            // takes luggage, the other the player.
            var plane = Make<Plane>("PlaneNeo"); // the level's plane is no A320neo
            plane.transform.position = player.transform.position + player.transform.forward; // the up key walks the player on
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
            // The flap and the latch must both be worked before the raise key moves the door.
            Engine.RunFrames(2); // the player stands at the panel
            InputSystem.Press("<Keyboard>/upArrow");
            // Ten frames at 0.02 s each are 0.2 s, less than the 0.5 s set as timeToOpen, so the
            // door is not open yet when the key is let go.
            Engine.RunFrames(10);
            InputSystem.Release("<Keyboard>/upArrow"); // let go halfway
            Engine.RunFrames(10);
            Assert.False(cargo.IsOpen.Value);
            InputSystem.Press("<Keyboard>/upArrow");
            Engine.RunUntil(() => cargo.IsOpen.Value, 200);
            InputSystem.Release("<Keyboard>/upArrow");

            Assert.True(cargo.IsOpen.Value);
            // The door counts as open only with its animation time at 0.95 or more.
            Assert.True(cargo.cargoTimeAnimation >= 0.95f);
        }

        [Fact]
        public void HostedGameSpawnsTheUnloadedBagsOnTheNetworkWithTheirLabels()
        {
            var (_, plane) = Level();
            FishNet.InstanceFinder.ServerManager.StartConnection();
            FishNet.InstanceFinder.ClientManager.StartConnection();
            // The server and the client are both started, and multiplayer is turned on, before the
            // unload is requested.
            LocalNetworkManager.GetInstance().MultiplayerEnabled = true;

            plane.StartLuggageUnloading(2);
            Engine.RunFrames(3); // the cargo's observers RPC, the bag's server RPC, then its observers RPC

            var bags = Object.FindObjectsOfType<LuggageBag>();
            Assert.Equal(2, bags.Length);
            // Each bag must be spawned on the network, carry the plane's code, and show that code
            // on its label.
            Assert.All(bags, b => Assert.True(b.NetworkObject.IsSpawned));
            Assert.All(bags, b => Assert.Equal(plane.GetPlaneCode(), b.GetPlaneCode())); // set through the bag's server and observers RPCs
            Assert.All(bags, b => Assert.Equal(plane.GetPlaneCode(), ((TMPro.TextMeshProUGUI)Get(b, "planeCodeLabel")).text));
        }

        [Fact]
        public void LuggageRoomCartCarriesANewBagRoundAndDropsItAtTheSlide()
        {
            Level();
            var room = LuggageSystem.Instance;
            var cart = room.GetComponentInChildren<LuggageCart>();
            var slide = room.GetComponentInChildren<LuggageSlide>();
            GameObject spawned = null;

            // The request returns the slide the bag will be dropped at. The callback keeps the
            // spawned object.
            Assert.Same(slide, room.AddSpawnTaskCart(1, "LS111", b => spawned = b));
            Engine.RunUntil(() => spawned != null, 300); // the cart goes round once before it is loaded
            var bag = spawned.GetComponent<LuggageBag>();
            Assert.True(bag.Rb.isKinematic);
            Engine.RunFrames(5);
            // While kinematic, the bag follows the cart's spawn point exactly.
            Assert.Equal(cart.BagSpawnPoint.position, bag.transform.position); // rides on the cart
            Engine.RunUntil(() => !bag.Rb.isKinematic, 300);

            Assert.False(bag.Rb.isKinematic); // dropped onto the slide
            // After the drop, the cart's total distance is 5, and the bag no longer has a
            // FollowPosition.
            Assert.Equal(5, cart.TotalDistance, 0); // where the slide asked
            Assert.Null(bag.GetComponent<JalroRen.Luggage.FollowPosition>());
        }

        [Fact]
        public void BagOnTheOpenedTrailerRidesThereWithoutDamage()
        {
            var (player, _) = Level();
            var trailer = Object.FindObjectOfType<LuggageTrailer>();
            var side = (ToggleInteraction)Get(trailer, "leftInteraction");
            var away = trailer.transform.position + new Vector3(30, 0, 0);
            // The bag starts 30 units to the side, away from the trailer.
            var bag = Put("TR100", away);

            Assert.True(side.InteractInternal(player, Enums.Interaction.First)); // the player lowers the side
            // The side's box collider is off while it swings. After 150 frames it is on again at a
            // local z angle of 140.
            Assert.False(side.GetComponent<BoxCollider>().enabled); // no walls while it swings
            Engine.RunFrames(150);
            Assert.True(side.GetComponent<BoxCollider>().enabled);
            Assert.Equal(140, side.transform.localEulerAngles.z, 0);

            bag.transform.position = trailer.transform.position;
            Engine.RunFrames(2);
            Assert.True(bag.GetInTrailer());
            bag.ReceiveDamage(5);
            // The same 5 damage leaves a health of 10 on the trailer and 5 once the bag is off it.
            Assert.Equal(10, bag.GetHealth());

            bag.transform.position = away; // taken off again
            Engine.RunFrames(2);
            Assert.False(bag.GetInTrailer());
            bag.ReceiveDamage(5);
            Assert.Equal(5, bag.GetHealth());
        }

        [Fact]
        public void PassengersWalkFromTheJetwayIntoThePlane()
        {
            var (_, plane) = Level();
            var passengers = Object.FindObjectOfType<PassengerManager>();
            var spot = Object.FindObjectOfType<JalroRen.Airport.ParkingSpot>();

            plane.StartPassengerDespawnArea();
            // Three passengers spawn in the jetway. Each one arriving is handed to the plane's
            // AddPassengerForce.
            passengers.SpawnInJetWayToPlane(spot, plane, 3, plane.AddPassengerForce);
            Engine.RunUntil(() => Object.FindObjectsOfType<NPCCharacter>().Length == 3, 200);
            var walking = Object.FindObjectsOfType<NPCCharacter>();
            Assert.Equal(3, walking.Length);
            // The wait allows up to 1500 frames for every one of the three to be destroyed.
            Engine.RunUntil(() => System.Array.TrueForAll(walking, n => n == null), 1500);

            Assert.All(walking, n => Assert.True(n == null)); // each was taken in at the plane's door
            Assert.False(passengers.ContainsPassenger(walking[0]));
        }

        /// <summary>A task the flight has after the one under test (so the flight is not done with it).</summary>
        static JalroRen.UI.FlightTask LaterTask() => new JalroRen.UI.FlightTask("LATER_TASK", new string[0], new JalroRen.UI.FlightTask[0]);

        [Fact]
        public void LoadOutStageCountsThePassengersLeavingThroughTheJetway()
        {
            var (_, plane) = Level();
            var gate = Object.FindObjectOfType<PassengerGate>();
            var spot = Object.FindObjectOfType<JalroRen.Airport.ParkingSpot>();
            // The amount subtask is both the load-out task's only child and a task initialized on
            // its own.
            var amount = new JalroRen.UI.FlightTask("PASSENGERS_AMOUNT", new string[0], Enums.SubtaskType.PassengerPlaneAmount);
            var task = new JalroRen.UI.FlightTask("LOAD_OUT_PASSENGERS", new string[0], new[] { amount });
            foreach (var t in new[] { task, amount })
                t.Initialize(new JalroRen.UI.Flight(true, System.DateTime.Now, plane.GetPlaneCode(), "Keflavik", "Stand1", new List<JalroRen.UI.FlightTask> { task, LaterTask() }),
                    Fill(Make("TaskRow").ChildActive().AddComponent<JalroRen.UI.FlightTaskRaw>()));
            // The score table is overwritten so this operation gives 20 points for jetway
            // passengers. The current difficulty's multiplier is set to 1, so the score must rise
            // by exactly 20.
            var operation = ScenarioSystem.operations[0];
            // the level's score table: 20 points for passengers taken out through a jetway, at x1
            JsonUtility.FromJsonOverwrite("{\"operationScoreDatas\":[{\"name\":" + (int)Enums.ScoreSystemOperation.LoadOutPassengers + ",\"pointsMin\":-100,\"pointsMax\":100,\"actionScoreDatas\":["
                + "{\"name\":" + (int)Enums.ScoreSystemAction.JetWay_LoadOutPassengers + ",\"points\":20}]}]}", ScoreSystem.Instance);
            ((Dictionary<Enums.Difficulty, float>)Get(ScoreSystem.Instance, "difficultyMultipliersDictionary"))[ScenarioSystem.GetDifficulty()] = 1;
            var score = ScoreSystem.Instance.GetScore();
            // The stage counts passengers leaving through the jetway, between this parking spot
            // and gate.
            var stage = new OperationStage_LoadOutPassengers("Load out passengers", operation, task, spot, gate, Enums.PassengerType.Jetway);

            operation.SetOperationStages(new Tree<OperationStage>(stage)); // the passengers get up and leave
            Engine.RunFrames(30);
            // Thirty frames in, passengers are walking and the stage is not done.
            Assert.False(stage.IsCompleted);
            Assert.NotEmpty(Object.FindObjectsOfType<NPCCharacter>());
            Engine.RunUntil(() => stage.IsCompleted, 3000);

            Assert.True(stage.IsCompleted); // every passenger counted at the terminal's end of the jetway
            Assert.Equal(JalroRen.UI.FlightTask.TaskState.Completed, amount.State);
            // Completion sets the amount subtask to Completed and adds the 20 points.
            Assert.Equal(score + 20, ScoreSystem.Instance.GetScore());
            // The walkers are then expected to be gone within 200 frames.
            Engine.RunUntil(() => Object.FindObjectsOfType<NPCCharacter>().Length == 0, 200);
            Assert.Empty(Object.FindObjectsOfType<NPCCharacter>());
        }
    }
}
