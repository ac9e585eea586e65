using System.Linq;
using JalroRen.Scenarios;
using JalroRen.UI;
using UnityEngine;
using Xunit;
using static SceneWiring;
using VehicleController = JalroRen.Vehicles.VehicleController;

namespace Game.Tests
{
    public partial class TurnaroundTests
    {
        /// <summary>The player walks up to the bag lying at the place, takes it with E, walks to the other place and puts it down there.</summary>
        static LuggageBag Carry(Character player, Vector3 from, Vector3 to)
        {
            player.TeleportPlayer(from + new Vector3(-1.2f, 0, 0)); // walked up to it
            PlayerOnFootTests.LookAt(player, from + new Vector3(0, 0.35f, 0));
            Tap("<Keyboard>/e");
            var bag = Assert.IsType<LuggageBag>(player.GetPickUpObjects()); // in the hands
            player.TeleportPlayer(to + new Vector3(-1.5f, 0, 0)); // walked there
            PlayerOnFootTests.LookAt(player, to);
            Tap("<Keyboard>/e"); // put down in front
            Engine.RunFrames(2);
            return bag;
        }

        /// <summary>Unload luggage: the player opens both holds and takes the arriving bags out onto the baggage tractor's cart,
        /// which the tractor tows to the terminal, where the bags go onto the drop zone.</summary>
        internal static void UnloadLuggage(Character player, Operation operation)
        {
            var stage = operation.GetActiveStages().OfType<OperationStage_UnloadLuggage>().Single();
            Assert.Equal(4, Object.FindObjectsOfType<LuggageBag>().Length); // the arriving flight's bags, in the holds' slots
            var tractor = GameObject.Find("BaggageTractor").GetComponent<VehicleController>();
            PlayerOnFootTests.UseHandle(player, DrivingTests.Lever(tractor)); // the cart behind it hitched
            var cart = tractor.attachedVehicleBack;
            var bags = new System.Collections.Generic.List<LuggageBag>();
            foreach (var cargo in operation.Plane.GetCargos())
            {
                player.TeleportPlayer(cargo.transform.position + new Vector3(-1.5f, 0, 0)); // walked to the hold
                Assert.True(((ToggleInteraction)Get(cargo, "cargoDoor")).InteractSingleplayer(player, Enums.Interaction.First));
                while (cargo.GetCurrentLuggageCount() > 0) bags.Add(Carry(player, cargo.transform.position, cart.transform.position + new Vector3(0, 0, bags.Count - 1.5f))); // onto the cart
            }
            Assert.All(stage.FlightTask.SubTasks.Take(4), t => Assert.Equal(FlightTask.TaskState.Completed, t.State)); // holds open and emptied
            var ride = GameObject.FindGameObjectWithTag("LuggageDropZone").transform.position + new Vector3(-6, 0, 0) - cart.transform.position;
            foreach (var part in new[] { tractor.transform, cart.transform }) part.position += ride; // driven to the terminal with the cart
            foreach (var bag in bags) bag.transform.position += ride; // on the cart
            Engine.RunFrames(2);
            foreach (var bag in bags) Carry(player, bag.transform.position, GameObject.FindGameObjectWithTag("LuggageDropZone").transform.position);
            Assert.True(Engine.RunUntil(() => stage.IsCompleted, 300));
            Assert.Equal("4/4", stage.FlightTask.GetSubtask(Enums.SubtaskType.UnloadLuggage).FlightTaskRaw.GetExtraText());
        }

        /// <summary>Load luggage: the luggage room's cart drops the departing flight's bags at the slide; the player carries them
        /// to the plane, two into each hold, and closes the holds (bags set down on the level's baggage cart sink through it).</summary>
        internal static void LoadLuggage(Character player, Operation operation)
        {
            var stage = operation.GetActiveStages().OfType<OperationStage_LoadLuggage>().Single();
            FlightTask Subtask(Enums.SubtaskType type) => stage.FlightTask.GetSubtask(type);
            Assert.True(Engine.RunUntil(() => Subtask(Enums.SubtaskType.StartLuggage).State == FlightTask.TaskState.Completed, 3000)); // all four spawned in the room
            Assert.True(Engine.RunUntil(() => Subtask(Enums.SubtaskType.TakeLuggage).FlightTaskRaw.GetExtraText() == "4", 3000)); // and dropped at the slide
            var slide = LuggageSystem.Instance.GetComponentInChildren<LuggageSlide>().transform.position;
            var holds = operation.Plane.GetCargos();
            for (int i = 0; i < 4; i++) Carry(player, slide, holds[i % 2].transform.position); // each bag taken from the slide into an open hold
            Assert.Equal(FlightTask.TaskState.Completed, Subtask(Enums.SubtaskType.TakeLuggage).State);
            Assert.Equal(FlightTask.TaskState.Completed, Subtask(Enums.SubtaskType.LoadCargoFront).State);
            Assert.Equal(FlightTask.TaskState.Completed, Subtask(Enums.SubtaskType.LoadCargoBack).State);
            foreach (var cargo in holds)
            {
                player.TeleportPlayer(cargo.transform.position + new Vector3(-1.5f, 0, 0)); // walked to the hold
                Assert.True(((ToggleInteraction)Get(cargo, "cargoDoor")).InteractSingleplayer(player, Enums.Interaction.First)); // its door closed
            }
            Assert.True(stage.IsCompleted);
        }
    }
}
