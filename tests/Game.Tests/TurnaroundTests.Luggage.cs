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
        /// <summary>The player walks up to the bag lying at the place (standing 1.2 m on its -x side unless told where), takes it with E,
        /// walks to the other place (standing 1.5 m on its -x side unless told) and puts it down there, where it lands.</summary>
        internal static LuggageBag Carry(Character player, Vector3 from, Vector3 to, Vector3? standFrom = null, Vector3? standTo = null)
        {
            // ?? binds looser than +, so the offset only applies to the default. A given stand
            // position is used as it is.
            player.TeleportPlayer(standFrom ?? Ground(from) + new Vector3(-1.2f, 0, 0)); // walked up to it
            // 0.35 m above the place, at the bag rather than the floor under it.
            PlayerOnFootTests.LookAt(player, from + new Vector3(0, 0.35f, 0));
            Tap("<Keyboard>/e");
            // Fails unless the held object is a bag.
            var bag = Assert.IsType<LuggageBag>(player.GetPickUpObjects()); // in the hands
            player.TeleportPlayer(standTo ?? Ground(to) + new Vector3(-1.5f, 0, 0)); // walked there
            PlayerOnFootTests.LookAt(player, to);
            // Capped at 200 frames. A bag still swinging is put down anyway.
            Engine.RunUntil(() => bag.Rb.velocity.magnitude < 0.2f, 200); // swung to rest in the hands
            Tap("<Keyboard>/e"); // put down in front
            Engine.RunFrames(30);
            return bag;
        }

        /// <summary>
        /// A y of 0 is the apron's surface.
        /// </summary>
        static Vector3 Ground(Vector3 at) => new Vector3(at.x, 0, at.z);

        /// <summary>Where a person stands at a hold: on the apron a metre out from its door.</summary>
        internal static Vector3 Outside(Cargo cargo) => Ground(cargo.transform.position + cargo.transform.right);

        /// <summary>Inside a hold, on its floor beyond the door, a little fore (along &gt; 0) or aft of the door's middle.</summary>
        internal static Vector3 Into(Cargo cargo, float along) => cargo.transform.position - cargo.transform.right * 0.8f + cargo.transform.forward * along + Vector3.up * 0.2f;

        /// <summary>On the bed of a baggage cart, a little ahead (along &gt; 0) or behind its middle.</summary>
        internal static Vector3 OnCart(Component cart, float along) => cart.transform.position + new Vector3(0, 0.5f, along);

        /// <summary>The player opens (or closes) a hold's door by its latch, from the apron.</summary>
        internal static void Door(Character player, Cargo cargo)
        {
            player.TeleportPlayer(Outside(cargo)); // walked to the hold
            // The view follows a teleport a frame or two late.
            Engine.RunFrames(2); // the view caught up
            PlayerOnFootTests.UseHandle(player, (ToggleInteraction)Get(cargo, "cargoDoor"));
        }

        /// <summary>The player lowers the left side of a baggage cart by its rail.</summary>
        internal static void LowerSide(Character player, Component cart)
        {
            var side = (ToggleInteraction)Get(cart.GetComponent<LuggageTrailer>(), "leftInteraction");
            player.TeleportPlayer(Ground(cart.transform.position) + new Vector3(-2, 0, 0)); // walked beside it
            PlayerOnFootTests.UseHandle(player, side);
            Assert.True(side.IsActive());
            Engine.RunFrames(110); // swung down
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
            LowerSide(player, cart);
            var bags = new System.Collections.Generic.List<LuggageBag>();
            foreach (var cargo in operation.Plane.GetCargos())
            {
                Door(player, cargo);
                while (cargo.GetCurrentLuggageCount() > 0)
                {
                    // The uncarried bag nearest this hold, so bags already on the cart are never
                    // taken again.
                    var inside = Object.FindObjectsOfType<LuggageBag>().Except(bags).OrderBy(b => Vector3.Distance(b.transform.position, cargo.transform.position)).First();
                    // bags.Count - 1.5 gives -1.5, -0.5, 0.5 and 1.5 for four bags: one metre
                    // apart, centred on the cart.
                    bags.Add(Carry(player, inside.transform.position, OnCart(cart, bags.Count - 1.5f), Outside(cargo))); // onto the cart
                }
            }
            Assert.All(bags, b => Assert.True(b.GetInTrailer())); // lying on its bed
            Assert.All(stage.FlightTask.SubTasks.Take(4), t => Assert.Equal(FlightTask.TaskState.Completed, t.State)); // holds open and emptied
            // The offset that puts the cart 6 m on the drop zone's -x side.
            var ride = GameObject.FindGameObjectWithTag("LuggageDropZone").transform.position + new Vector3(-6, 0, 0) - cart.transform.position;
            foreach (var part in new[] { tractor.transform, cart.transform }) part.position += ride; // driven to the terminal with the cart
            // The same offset keeps the bags on the bed.
            foreach (var bag in bags) bag.transform.position += ride; // on the cart
            // Two frames so physics picks up the moved positions.
            Engine.RunFrames(2);
            foreach (var bag in bags) Carry(player, bag.transform.position, GameObject.FindGameObjectWithTag("LuggageDropZone").transform.position);
            Assert.True(Engine.RunUntil(() => stage.IsCompleted, 300));
            Assert.Equal("4/4", stage.FlightTask.GetSubtask(Enums.SubtaskType.UnloadLuggage).FlightTaskRaw.GetExtraText());
            Assert.Equal(50, ((OperationScore)SceneWiring.Get(stage, "operationScore")).GetActionScorePoints(Enums.ScoreSystemAction.Luggage_BagsLoaded)); // all the bags: the action's points once
        }

        /// <summary>Load luggage: the luggage room's cart drops the departing flight's bags at the slide; the player puts them on
        /// the baggage cart, which the tractor tows beside the plane, puts two into each hold and closes the holds.</summary>
        internal static void LoadLuggage(Character player, Operation operation)
        {
            var stage = operation.GetActiveStages().OfType<OperationStage_LoadLuggage>().Single();
            FlightTask Subtask(Enums.SubtaskType type) => stage.FlightTask.GetSubtask(type);
            Assert.True(Engine.RunUntil(() => Subtask(Enums.SubtaskType.StartLuggage).State == FlightTask.TaskState.Completed, 3000)); // all four spawned in the room
            Assert.True(Engine.RunUntil(() => Subtask(Enums.SubtaskType.TakeLuggage).FlightTaskRaw.GetExtraText() == "4", 3000)); // and dropped at the slide
            var slide = LuggageSystem.Instance.GetComponentInChildren<LuggageSlide>().transform.position;
            var tractor = GameObject.Find("BaggageTractor").GetComponent<VehicleController>();
            var cart = tractor.attachedVehicleBack;
            // i - 1.5 spaces the four bags one metre apart along the cart.
            var bags = Enumerable.Range(0, 4).Select(i => Carry(player, slide, OnCart(cart, i - 1.5f))).ToArray(); // each taken from the slide onto the cart
            Assert.Equal(FlightTask.TaskState.Completed, Subtask(Enums.SubtaskType.TakeLuggage).State);
            var holds = operation.Plane.GetCargos();
            // Midway between the holds and 4 m out along the first hold's right side, on the
            // ground.
            var ride = Ground((holds[0].transform.position + holds[1].transform.position) / 2 + holds[0].transform.right * 4) - cart.transform.position;
            foreach (var part in new[] { tractor.transform, cart.transform }) part.position += ride; // towed beside the plane
            foreach (var bag in bags) bag.transform.position += ride; // on the cart
            Engine.RunFrames(2);
            // i % 2 alternates the holds, and i < 2 picks fore (0.6) or aft (-0.6). Bag 0 goes
            // fore into hold 0, bag 1 fore into hold 1, bags 2 and 3 aft.
            for (int i = 0; i < 4; i++) Carry(player, bags[i].transform.position, Into(holds[i % 2], i < 2 ? 0.6f : -0.6f), null, Outside(holds[i % 2])); // into each open hold
            Assert.Equal(FlightTask.TaskState.Completed, Subtask(Enums.SubtaskType.LoadCargoFront).State);
            Assert.Equal(FlightTask.TaskState.Completed, Subtask(Enums.SubtaskType.LoadCargoBack).State);
            // The latch toggles the door, so this second use closes it.
            foreach (var cargo in holds) Door(player, cargo); // its door closed
            Assert.True(stage.IsCompleted);
            Assert.Equal(50, ((OperationScore)SceneWiring.Get(stage, "operationScore")).GetActionScorePoints(Enums.ScoreSystemAction.Luggage_BagsLoaded)); // all the bags: the action's points once
        }
    }
}
