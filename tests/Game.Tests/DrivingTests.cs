using System.Linq;
using JalroRen;
using JalroRen.Interactions;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Xunit;
using static SceneWiring;
using VehicleController = JalroRen.Vehicles.VehicleController;

namespace Game.Tests
{
    /// <summary>Driving the start's level's vehicles: trailers, the follow-me car, the playable area.</summary>
    public class DrivingTests
    {
        /// <summary>The start, FirstDeparture picked in its menu as the player does, up to its level; the player.</summary>
        static Character StartLevel()
        {
            Program.FramesToRun = 60;
            Program.Run(new[] { "FirstDeparture" }, false);
            return JalroRen.Player.PlayerManager.GetInstance().GetCharacter();
        }

        static VehicleController Vehicle(string name) => GameObject.Find(name).GetComponent<VehicleController>();

        static void Tap(string key) { InputSystem.Press(key); InputSystem.Release(key); }

        static ToggleInteraction Lever(VehicleController vehicle) => vehicle.GetComponentInChildren<ToggleInteraction>();

        [Fact]
        public void TheTractorHitchesTwoCartsItsLightsReachThemAndTheLeverUnhitchesThem()
        {
            var player = StartLevel();
            var tractor = Vehicle("BaggageTractor");
            var carts = new[] { Vehicle("BaggageCart1"), Vehicle("BaggageCart2") };
            Assert.True(Lever(tractor).InteractSingleplayer(player, Enums.Interaction.First));
            Assert.True(Lever(carts[0]).InteractSingleplayer(player, Enums.Interaction.First));
            Assert.Same(carts[0], tractor.attachedVehicleBack);
            Assert.Same(carts[1], carts[0].attachedVehicleBack);

            Assert.True(((SingleInteraction)Get(tractor, "doorInteraction")).InteractSingleplayer(player, Enums.Interaction.First));
            Tap("<Keyboard>/i");
            Assert.All(carts, cart => Assert.True(cart.EngineState && cart.transform.Find("Lamps").gameObject.activeSelf));
            Engine.RunFrames(110); // the engine's start blocks the pedals for two seconds
            InputSystem.Press("<Keyboard>/w");
            Engine.RunFrames(50);
            InputSystem.Release("<Keyboard>/w");
            Assert.True(carts[1].transform.position.z > -47.5f); // pulled along
            Tap("<Keyboard>/i");
            Assert.All(carts, cart => Assert.False(cart.transform.Find("Lamps").gameObject.activeSelf));
            Tap("<Keyboard>/e");

            Assert.True(Lever(tractor).InteractSingleplayer(player, Enums.Interaction.First));
            Assert.Null(tractor.attachedVehicleBack);
            Assert.Null(tractor.GetComponent<NWH.VehiclePhysics2.Modules.Trailer.TrailerHitchModuleWrapper>().GetAttachedTrailer());
            Assert.Same(carts[1], carts[0].attachedVehicleBack); // the carts stay coupled
        }

        [Fact]
        public void GettingIntoTheFollowMeCarOpensThePlaneDistancePanel()
        {
            var player = StartLevel();
            var car = Vehicle("FollowMeCar");
            car.FollowMeVehicle.SetGuidedPlane(Object.FindObjectOfType<Plane>()); // as the plane does when the car reaches it
            var panel = JalroRen.UI.UIManager.Instance.GetPlaneDistancePanel();

            Assert.True(((SingleInteraction)Get(car, "doorInteraction")).InteractSingleplayer(player, Enums.Interaction.First));
            Tap("<Keyboard>/k"); // the follow-me lights
            Assert.True(car.FollowMeVehicle.FollowMeLights);
            Assert.True(panel.IsOpen);
            Tap("<Keyboard>/e");
            Assert.False(panel.IsOpen);
        }

        [Fact]
        public void AVehicleDrivenOutOfThePlayableAreaIsPutBackWhenTheWarningsTimeIsUp()
        {
            var player = StartLevel();
            var tractor = Vehicle("BaggageTractor");
            foreach (var (tag, z) in new[] { ("BarrierInside", -36f), ("BarrierOutside", -32f) }) // the area's edge ahead of it
            {
                var barrier = Make<BoxCollider>(tag);
                barrier.isTrigger = true;
                barrier.size = new Vector3(100, 10, 1);
                barrier.tag = tag;
                barrier.transform.position = new Vector3(0, 0, z);
                barrier.gameObject.SetActive(true);
            }
            var warning = JalroRen.UI.UIManager.Instance.OutOfPlayableAreaWarining;
            bool warned = false;
            warning.OnOpen += () => warned = true;

            Assert.True(((SingleInteraction)Get(tractor, "doorInteraction")).InteractSingleplayer(player, Enums.Interaction.First));
            Tap("<Keyboard>/i");
            Engine.RunFrames(110);
            InputSystem.Press("<Keyboard>/w");
            Assert.True(Engine.RunUntil(() => warned, 300));
            InputSystem.Release("<Keyboard>/w");
            Assert.True(tractor.transform.position.z > -34f);
            Engine.FrameTime = 0.1f;
            try { Assert.True(Engine.RunUntil(() => !warning.IsOpen, 120)); } // ten seconds
            finally { Engine.FrameTime = 0.02f; }
            Engine.RunFrames(30);
            Assert.InRange(tractor.transform.position.z, -38f, -34f); // back inside, where it last crossed into the edge
            Assert.Equal(0f, tractor.GetComponent<NWH.VehiclePhysics2.VehicleController>().Speed);
        }
    }
}
