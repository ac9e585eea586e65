/*
 * Drives the start level's vehicles with simulated key presses and stepped frames, then checks the
 * results on the scene's objects. Each test starts on foot with Scenes.OnFoot and finds its
 * vehicle by object name. The player gets in through VehiclesTests.GetIn. The order of press,
 * RunFrames and release decides what a vehicle receives. The playable-area test changes the shared
 * Engine.FrameTime and puts it back in a finally block, so later tests keep the usual step.
 */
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
        /// <summary>
        /// If no object has that name, GameObject.Find returns null and the GetComponent call
        /// throws instead of returning null.
        /// </summary>
        static VehicleController Vehicle(string name) => GameObject.Find(name).GetComponent<VehicleController>();

        /// <summary>
        /// Unlike EquipmentTests' Tap, no frame runs between the press and the release, or after
        /// them.
        /// </summary>
        static void Tap(string key) { InputSystem.Press(key); InputSystem.Release(key); }

        /// <summary>
        /// The lever is looked up by the child path Hitch/HitchLever, so a vehicle without that
        /// child throws here.
        /// </summary>
        internal static ToggleInteraction Lever(VehicleController vehicle) => vehicle.transform.Find("Hitch/HitchLever").GetComponent<ToggleInteraction>();

        [Fact]
        public void TheTractorHitchesTwoCartsItsLightsReachThemAndAfterATurnTheLeversUnhitchThem()
        {
            var player = Scenes.OnFoot();
            var tractor = Vehicle("BaggageTractor");
            // Sorting by distance from the tractor makes carts[0] the cart hitched to the tractor
            // and carts[1] the cart behind it, as the two Assert.Same lines check.
            var carts = Object.FindObjectsOfType<LuggageTrailer>().Select(c => c.GetComponent<VehicleController>())
                .OrderBy(c => Vector3.Distance(c.transform.position, tractor.transform.position)).ToArray();
            PlayerOnFootTests.UseHandle(player, Lever(carts[0])); // each cart pulled in to the hitch before it
            PlayerOnFootTests.UseHandle(player, Lever(tractor));
            Assert.Same(carts[0], tractor.attachedVehicleBack);
            Assert.Same(carts[1], carts[0].attachedVehicleBack);
            var cartAt = carts[1].transform.position;

            VehiclesTests.GetIn(player, tractor);
            Tap("<Keyboard>/i");
            Assert.All(carts, cart => Assert.True(cart.EngineState && cart.transform.Find("Lamps").gameObject.activeSelf));
            // At the default 0.02 s frame, 110 frames are 2.2 s, just past the two-second block.
            Engine.RunFrames(110); // the engine's start blocks the pedals for two seconds
            InputSystem.Press("<Keyboard>/w");
            // This gives 50 frames (1 s) straight, then 70 frames (1.4 s) with D held.
            Engine.RunFrames(50);
            InputSystem.Press("<Keyboard>/d"); // through a right-angle turn
            Engine.RunFrames(70);
            InputSystem.Release("<Keyboard>/d");
            InputSystem.Release("<Keyboard>/w");
            Assert.True(carts[1].transform.position.z > cartAt.z + 0.5f); // pulled along
            Tap("<Keyboard>/i");
            Assert.All(carts, cart => Assert.False(cart.transform.Find("Lamps").gameObject.activeSelf));
            Tap("<Keyboard>/e");
            var parked = tractor.transform.position;
            var standing = player.transform.position;
            InputSystem.Press("<Keyboard>/w"); // on foot again: W walks the player, not the tractor
            Engine.RunFrames(30);
            InputSystem.Release("<Keyboard>/w");
            Assert.True(Vector3.Distance(standing, player.transform.position) > 1f);
            // Assert.Equal compares the Vector3 exactly, so the tractor must not move at all once
            // the player is out.
            Assert.Equal(parked, tractor.transform.position);

            PlayerOnFootTests.UseHandle(player, Lever(tractor));
            Assert.Null(tractor.attachedVehicleBack);
            // Both the controller's back link and the physics hitch module's trailer must be
            // cleared.
            Assert.Null(tractor.GetComponent<NWH.VehiclePhysics2.Modules.Trailer.TrailerHitchModuleWrapper>().GetAttachedTrailer());
            Assert.Same(carts[1], carts[0].attachedVehicleBack); // the carts stay coupled
            PlayerOnFootTests.UseHandle(player, Lever(carts[0]));
            Assert.Null(carts[0].attachedVehicleBack);
        }

        [Fact]
        public void InTheFollowMeCarQOpensItsRingAndItsLightsOpenThePlaneDistancePanel()
        {
            var player = Scenes.OnFoot();
            var car = Vehicle("FollowMe");
            car.FollowMeVehicle.SetGuidedPlane(Object.FindObjectOfType<Plane>()); // as the plane does when the car reaches it
            var panel = JalroRen.UI.UIManager.Instance.GetPlaneDistancePanel();

            VehiclesTests.GetIn(player, car);
            Tap("<Keyboard>/q"); // the vehicle's ring, with the car's own options
            var ring = JalroRen.UI.UIManager.Instance.GetRing();
            // The ring's element list and each element's label are read by field name through Get.
            Assert.Contains(TextManager.GetStaticText("CONTEXT_MENU_FOLLOWME_OPTIONS"),
                ((System.Collections.Generic.List<JalroRen.UI.RingElement>)Get(ring, "ringElements")).Select(e => ((TMPro.TextMeshProUGUI)Get(e, "text")).text));
            Tap("<Keyboard>/q");
            Engine.RunFrames(60);
            Tap("<Keyboard>/k"); // the follow-me lights
            Assert.True(car.FollowMeVehicle.FollowMeLights);
            Assert.True(panel.IsOpen);
            Tap("<Keyboard>/e");
            Assert.False(panel.IsOpen);
        }

        [Fact]
        public void AVehicleDrivenOutOfThePlayableAreaIsPutBackWhenTheWarningsTimeIsUp()
        {
            var player = Scenes.OnFoot();
            var tractor = Vehicle("BaggageTractor");
            var start = tractor.transform.position;
            var edge = Make<BoxCollider>("BarrierOutside"); // the area's edge, brought near (the level's lies a kilometre away)
            edge.isTrigger = true;
            edge.size = new Vector3(20, 10, 1);
            edge.tag = "BarrierOutside";
            edge.transform.position = start + new Vector3(0, 0, 6);
            edge.gameObject.SetActive(true);
            var warning = JalroRen.UI.UIManager.Instance.OutOfPlayableAreaWarining;
            bool warned = false;
            // The handler only raises a flag, so RunUntil can poll it for up to 300 frames.
            warning.OnOpen += () => warned = true;

            VehiclesTests.GetIn(player, tractor);
            Tap("<Keyboard>/i");
            Engine.RunFrames(110);
            InputSystem.Press("<Keyboard>/w");
            Assert.True(Engine.RunUntil(() => warned, 300));
            InputSystem.Release("<Keyboard>/w");
            Assert.True(tractor.transform.position.z > start.z + 4f);
            // With 0.1 s frames, 120 frames cover 12 s, which is enough for the warning to run
            // out. The finally block restores 0.02 even if the assertion fails.
            Engine.FrameTime = 0.1f;
            try { Assert.True(Engine.RunUntil(() => !warning.IsOpen, 120)); } // ten seconds
            finally { Engine.FrameTime = 0.02f; }
            Engine.RunFrames(30);
            Assert.True(Vector3.Distance(start, tractor.transform.position) < 0.5f); // back where it came into the area
            // This is the physics package's own VehicleController, not the game's class aliased
            // above.
            Assert.Equal(0f, tractor.GetComponent<NWH.VehiclePhysics2.VehicleController>().Speed);
        }
    }
}
