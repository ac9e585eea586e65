using System.Linq;
using JalroRen.Scenarios;
using JalroRen.Vehicles;
using UnityEngine;
using Xunit;
using static SceneWiring;

namespace Game.Tests
{
    /// <summary>The Turnaround scenario's own stages from the refuelling to the chocks taken back, played as the player.</summary>
    public partial class TurnaroundTests
    {
        /// <summary>
        /// Waits up to 300 frames for a stage of type T and fails the test if none comes, unlike
        /// the null-returning Active in Arrival.
        /// </summary>
        static T Active<T>(Operation operation) where T : OperationStage
        {
            Assert.True(Engine.RunUntil(() => operation.GetActiveStages().OfType<T>().Any(), 300));
            return operation.GetActiveStages().OfType<T>().First();
        }

        /// <summary>
        /// A frame after the press and another after the release, so the press and the release land
        /// in different frames; Tap does both in one.
        /// </summary>
        static void Key(string key) { UnityEngine.InputSystem.InputSystem.Press(key); Engine.RunFrames(1); UnityEngine.InputSystem.InputSystem.Release(key); Engine.RunFrames(1); }

        /// <summary>The plane refuelled with the truck and confirmed on the ring; then the wait for the service (30 minutes before
        /// the departure): the player sets the tablet's clock to it.</summary>
        static void Refuel(Character player, Operation operation)
        {
            var fuel = Active<OperationStage_Fuel>(operation);
            // Both stages are fetched before the refuel, so the wait stage must already be active
            // alongside the fuel stage.
            var wait = Active<OperationStage_WaitTime>(operation);
            EquipmentTests.Refuel(player, operation.Plane, fuel.FlightTask);
            player.TeleportPlayer(operation.Plane.transform.TransformPoint(new Vector3(8, 0, 0))); // walked up to the plane
            Engine.RunFrames(2);
            ScenarioAndMenuTests.Ring("Flight deck", "Fuel", "Confirm refuelling");
            Assert.True(fuel.IsCompleted);

            // Still open here, so its completion below comes from the clock being set.
            Assert.False(wait.IsCompleted);
            // Tab opens the tablet; the second Tab closes it again.
            Key("<Keyboard>/tab");
            Assert.True(Engine.RunUntil(() => JalroRen.UI.Tablet.IsOpened, 120));
            // The true includes inactive objects, so the menu is found even while it is hidden.
            var menu = Object.FindObjectOfType<JalroRen.EvleZa.TimeSystemMenu>(true);
            ((UnityEngine.UI.Slider)Get(menu, "hoursSlider")).value = 9; // 09:00 UTC
            ((UnityEngine.UI.Button)Get(menu, "applyButton")).onClick.Invoke();
            Key("<Keyboard>/tab");
            Assert.True(Engine.RunUntil(() => wait.IsCompleted, 120));
        }

        /// <summary>The catering car's cases delivered to the rear door, the car driven away.</summary>
        static void Catering(Character player, Operation operation)
        {
            var stage = Active<OperationStage_ConnectCatering>(operation);
            EquipmentTests.DeliverCatering(player, operation.Plane, stage.FlightTask.SubTasks);
            Assert.True(stage.IsCompleted);
            Key("<Keyboard>/i"); // the engine off, out of the car
            Key("<Keyboard>/e");
            // Sixty frames to leave the car before the check.
            Engine.RunFrames(60);
            Assert.False(JalroRen.Player.PlayerManager.GetInstance().IsInVehicle());
        }

        /// <summary>The stairs' barriers pushed back in, the front door closed, the stairs car driven away from it.</summary>
        static void DisconnectStairs(Character player, Operation operation)
        {
            var stage = Active<OperationStage_DisconnectStairs>(operation);
            var stairs = Object.FindObjectOfType<StairsCar>();
            EquipmentTests.DragBarriers(player, stairs, false); // the barriers back in
            EquipmentTests.UseDoor(player, stairs, operation.Plane); // the door closed
            // Moved 20 m along the world's negative x, not driven.
            stairs.transform.position += new Vector3(-20, 0, 0); // driven away
            Engine.RunFrames(2);
            Assert.True(stage.IsCompleted);
        }

        /// <summary>The APU turned on from the ring and running, the GPU's cable unplugged from the plane and put back.</summary>
        static void DisconnectGpu(Character player, Operation operation)
        {
            var stage = Active<OperationStage_DisconnectGPU>(operation);
            var plane = operation.Plane;
            player.TeleportPlayer(plane.transform.TransformPoint(new Vector3(8, 0, 0)));
            Engine.RunFrames(2);
            ScenarioAndMenuTests.Ring("Flight deck", "APU", "Turn on APU");
            // Read by index: row 1 of the stage's task must stay the APU row.
            Assert.True(Engine.RunUntil(() => stage.FlightTask.SubTasks[1].State == JalroRen.UI.FlightTask.TaskState.Completed, 600)); // the APU running
            PlayerOnFootTests.UseHandle(player, (Component)Get(plane, "gpuPanelCableInteraction")); // unplugged
            PlayerOnFootTests.UseHandle(player, (Component)Get(Object.FindObjectOfType<GPU>(), "leftRopeInteraction")); // the cable back on the GPU
            // The rope goes back with the cable, so the player's hands are empty.
            Assert.False(player.IsHasRope());
            Assert.True(stage.IsCompleted);
        }

        /// <summary>Take cones: the chocks taken from the wheels into the player's hands, and the four cones picked up from the
        /// plane's places and carried out of the stand's area to the cone store, where E puts each down.</summary>
        internal static void TakeCones(Character player, Operation operation)
        {
            var stage = Active<OperationStage_TakeCones>(operation);
            foreach (var chock in operation.Plane.GetAllChocksTakeInteractions()) PlayerOnFootTests.UseHandle(player, chock);
            Assert.True(player.HasInventoryItem(Enums.InventoryItem.Chocks));
            var cones = operation.Plane.PlacedBollards.Value.Select(p => p.Bollard).ToArray();
            Assert.Equal(4, cones.Length);
            Engine.RunFrames(30);
            // Thirty frames on, the stage is still open although the chocks are taken.
            Assert.False(stage.IsCompleted); // the cones are litter in the stand's area
            foreach (var cone in cones)
            {
                player.TeleportPlayer(cone.transform.position + new Vector3(-3, 0, 0)); // walked up to it
                PlayerOnFootTests.PickUp(player, cone);
            }
            Assert.Equal(4, player.GetPickupAmount());
            var store = ((Component)Get(Object.FindObjectOfType<JalroRen.Airport.ParkingSpot>(), "bollardArea")).transform.position;
            player.TeleportPlayer(store + new Vector3(-1.2f, 0, 0));
            // One look point per cone, 0.5 m apart along z: -0.75, -0.25, 0.25 and 0.75 m about
            // the store, 1.65 m up.
            for (int i = 0; i < 4; i++)
            {
                PlayerOnFootTests.LookAt(player, store + new Vector3(0, 1.65f, 0.5f * i - 0.75f));
                PlayerOnFootTests.Hold("<Keyboard>/e", 1); // put down
                Engine.RunFrames(40); // on the ground, out of the look
            }
            Assert.Equal(0, player.GetPickupAmount());
            Assert.True(Engine.RunUntil(() => stage.IsCompleted, 300));
        }
    }
}
