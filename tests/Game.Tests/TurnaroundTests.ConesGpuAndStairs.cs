using System.Linq;
using JalroRen.Scenarios;
using UnityEngine;
using Xunit;
using static SceneWiring;

namespace Game.Tests
{
    public partial class TurnaroundTests
    {
        /// <summary>Place cones: the chocks from the stand's box to the wheels, the bypass pin in, the stand's four cones
        /// picked up and put down one at each of the plane's cone places.</summary>
        internal static void PlaceCones(Character player, Operation operation)
        {
            Assert.True(Engine.RunUntil(() => !((GameObject)Get(JalroRen.Player.PlayerManager.GetInstance(), "playerThirdPersonBody")).activeSelf, 300)); // the marshall's last gesture: on foot again
            // Single throws unless exactly one place-cones stage is active.
            var stage = operation.GetActiveStages().OfType<OperationStage_PlaceCones>().Single();
            var plane = operation.Plane;
            var box = Object.FindObjectOfType<ChoksBox>();
            // Stands 3 m on the box's -x side.
            player.TeleportPlayer(box.transform.position + new Vector3(-3, 0, 0)); // walked up to it
            PlayerOnFootTests.UseHandle(player, (Component)Get(box, "chocksInteraction"));
            // Each wheel's chock handle in turn.
            foreach (var wheel in plane.GetAllChocksInteractions()) PlayerOnFootTests.UseHandle(player, wheel);
            PlayerOnFootTests.UseHandle(player, plane.GetBypassInteraction());

            // Every cone under the stand, so the count checked below is the stand's own.
            var cones = Object.FindObjectOfType<JalroRen.Airport.ParkingSpot>().GetComponentsInChildren<Bollard>(); // stacked in the stand's cone area
            player.TeleportPlayer(cones[0].transform.position + new Vector3(-3, 0, 0));
            foreach (var cone in cones) PlayerOnFootTests.PickUp(player, cone);
            Assert.Equal(cones.Length, player.GetPickupAmount());
            foreach (var place in plane.AllBollardPlaces) // from 1.2 m away the held cone is over the place: E puts it down
            {
                // 1.2 m out from the place, on the side away from the plane's origin, so the
                // player faces in toward the plane.
                player.TeleportPlayer(place.transform.position + (place.transform.position - plane.transform.position).normalized * 1.2f);
                PlayerOnFootTests.LookAt(player, place.transform.position + Vector3.up * 1.65f);
                // Twenty frames of R stand the held cone upright before it is put down.
                PlayerOnFootTests.Hold("<Keyboard>/r", 20); // upright
                PlayerOnFootTests.Hold("<Keyboard>/e", 1);
                // Sixty frames for the cone to settle before the next place.
                Engine.RunFrames(60);
            }
            Assert.Equal(4, plane.PlacedBollards.Value.Count);
            Assert.True(stage.IsCompleted);
        }

        /// <summary>Connect GPU: at the stand's GPU the player starts it and plugs its cable into the plane's panel; the APU is turned off.</summary>
        internal static void ConnectGpu(Character player, Operation operation)
        {
            var stage = operation.GetActiveStages().OfType<OperationStage_ConnectGPU>().Single();
            var gpu = Object.FindObjectOfType<GPU>();
            // 2.5 m along the GPU's own x axis, whichever way it is turned.
            player.TeleportPlayer(gpu.transform.TransformPoint(new Vector3(2.5f, 0, 0))); // walked to its panel's side
            EquipmentTests.PlugGpu(player, operation.Plane, gpu);
            Assert.True(stage.IsCompleted);
        }

        /// <summary>Connect stairs: the player drives the stairs car to the front left door, puts its stop pipes out (P), connects
        /// it (T), gets out, opens the door and drags both barriers out to it.</summary>
        internal static void ConnectStairs(Character player, Operation operation)
        {
            var stage = operation.GetActiveStages().OfType<OperationStage_ConnectStairs>().Single();
            var plane = operation.Plane;
            var stairs = Object.FindObjectOfType<JalroRen.Vehicles.StairsCar>();
            VehiclesTests.GetIn(player, stairs.GetComponent<JalroRen.Vehicles.VehicleController>());
            EquipmentTests.Dock(stairs, plane); // driven to the door
            Tap("<Keyboard>/i"); // the engine
            Tap("<Keyboard>/p"); // the stop pipes out
            // 110 frames for the pipes to extend before T connects the stairs.
            Engine.RunFrames(110);
            Tap("<Keyboard>/t");
            Tap("<Keyboard>/e"); // out
            Engine.RunFrames(30);
            EquipmentTests.UseDoor(player, stairs, plane); // the door opened
            Engine.RunFrames(60);
            EquipmentTests.DragBarriers(player, stairs);
            Assert.True(stage.IsCompleted);
        }
    }
}
