/*
 * Builds a parked plane by hand with the SceneWiring helpers and drives its ground handling
 * through the game's own interactions and input. One test has a tug push the plane back through a
 * towbar. The other has a neo's refuel panel split fuel between its tanks. MakePlane sets every
 * field first, then activates the objects, calls Initialize and runs one frame before returning
 * the plane. Both tests start with Scenes.OnFoot, so the level's own towbar, tug and fuel truck
 * are found in the loaded scene and used with the plane built here.
 */
using System.Collections.Generic;
using System.Linq;
using JalroRen.Vehicles;
using UnityEngine;
using Xunit;
using static SceneWiring;

namespace Game.Tests
{
    /// <summary>The ground handling of a parked plane: the neo's refuel panel and pushback.</summary>
    public class GroundOperationsTests
    {
        /// <summary>A parked Boeing: two wing tanks and a central one, initialized as the spawn stage does.</summary>
        static Plane MakePlane() => MakePlane<Plane>(8000, 4000);

        /// <summary>
        /// The type argument chooses how the tanks are wired. Any Plane that is not a PlaneNeo gets
        /// a TriStateSwitch knob on each tank. A PlaneNeo gets a TankerManagerNeo panel that holds
        /// its two wing tanks and its central tank. With the default call, 8000 is the central tank
        /// size and 4000 is each wing tank size.
        /// </summary>
        static T MakePlane<T>(float centralTank, float wingTank) where T : Plane
        {
            var plane = Make<T>("Plane");
            var data = ScriptableObject.CreateInstance<PlaneData>();
            data.centralTankerSize = centralTank;
            data.sideTankerSize = wingTank;
            Set(plane, "planeData", data);
            bool knobs = !(plane is PlaneNeo); // the neo's tanks are worked from its refuel panel
            var wings = new[] { Tanker(plane, "LeftTank", knobs), Tanker(plane, "RightTank", knobs) };
            Set(plane, "wingsTankers", wings);
            Set(plane, "centralTanker", Tanker(plane, "CentralTank", knobs));
            if (!knobs)
            {
                var panel = Make<TankerManagerNeo>("RefuelPanel", plane.transform);
                // Set returns its target, so the three calls chain. They set the left wing tank,
                // then the right wing tank, then the central tanker, which is read back from the
                // plane after it was set just above.
                Set(Set(Set(panel, "wingLeftTanker", wings[0]), "wingRightTanker", wings[1]), "centralTanker", plane.GetCentralTanker());
                Set(plane, "tankerManagerNeo", Fill(panel));
                panel.gameObject.SetActive(true);
            }
            // The plane's door list holds a single left front door. Set returns the door, so it
            // can be filled, listed and activated in turn.
            var door = Set(Make<PlaneDoor>("LeftFrontDoor", plane.transform), "doorPlace", Enums.DoorPlace.LeftFront);
            Set(plane, "planeDoors", new List<PlaneDoor> { Fill(door) });
            door.gameObject.SetActive(true);
            Fill(plane);
            // The front wheel is placed on the plane's vehicleMovement after Fill and before
            // Initialize.
            Set(Get(plane, "vehicleMovement"), "wheel", Make("FrontWheel", plane.transform).ChildActive().transform);
            ((Component)Get(plane, "fuelPanelLight")).gameObject.AddComponent<UnityEngine.Rendering.HighDefinition.HDAdditionalLightData>();
            plane.gameObject.SetActive(true);
            // Initialize gets a null first argument and idle engines. One frame then runs, so the
            // plane has updated once before a test touches it.
            plane.Initialize(null, Enums.PlaneEngineState.Idle);
            Engine.RunFrames(1);
            return plane;
        }

        /// <summary>A fuel tank with its knob and open/closed switch (the knob's events as the scene wires them).</summary>
        static PlaneTanker Tanker(Plane plane, string name, bool knobs)
        {
            var tanker = Fill(Make<PlaneTanker>(name, plane.transform));
            // A neo tank gets no knob. Its object is activated through ChildActive, and the
            // PlaneTanker is fetched again from the result.
            if (!knobs) return tanker.gameObject.ChildActive().GetComponent<PlaneTanker>();
            var knob = Fill(tanker.gameObject.AddComponent<TriStateSwitch>());
            ((UnityEngine.Events.UnityEvent)Get(knob, "onPositive")).AddListener(() => tanker.StartChangingWantedValue(100));
            ((UnityEngine.Events.UnityEvent)Get(knob, "onNeutral")).AddListener(tanker.StopAllCoroutines);
            tanker.gameObject.SetActive(true);
            return tanker;
        }

        /// <summary>
        /// Runs a single-player interaction. The refuel test asserts the returned flag to know that
        /// each step was accepted.
        /// </summary>
        static bool Use(Interactable interactable, Character player, Enums.Interaction interaction = Enums.Interaction.First)
            => interactable.InteractSingleplayer(player, interaction);

        static void ConnectionArea(Plane plane, string field, Enums.AreaObject areaObject)
        {
            // The named CheckArea on the plane gets a 6 by 6 by 6 collider, and the given object
            // type is allowed into it.
            var area = (CheckArea)Get(plane, field);
            Set(area, "colliderSize", new Vector3(6, 6, 6));
            area.AddAllowed(areaObject);
        }

        /// <summary>A point of attachment at a world position, under its vehicle.</summary>
        static Transform Point(Component vehicle, Vector3 position)
        {
            var point = Make("AttachmentPoint", vehicle.transform).ChildActive().transform;
            // The world position is set after parenting, so the point lands there whatever the
            // vehicle's transform is.
            point.position = position;
            return point;
        }

        /// <summary>
        /// The nose wheel sits at z 10, the towbar at z 12, and the tug at z 17 turned by 180
        /// degrees. The pushback body's trailer attachment point is on the nose wheel. Once the
        /// towbar is locked, pumped and the tug driven, the plane must end below z -1 and share the
        /// pushback body's position exactly.
        /// </summary>
        [Fact]
        public void TugPushesThePlaneBackThroughTheTowbarLockedOnItsNoseWheel()
        {
            var player = Scenes.OnFoot();
            var plane = MakePlane();
            var noseWheel = plane.GetFrontWheel();
            noseWheel.position = new Vector3(0, 0, 10);
            // The vehicle movement moves the plane's own transform, which is the position the
            // final checks read.
            Set(Get(plane, "vehicleMovement"), "movingObject", plane.transform);
            ((Component)Get(plane, "towbarConnect")).transform.position = noseWheel.position;
            ConnectionArea(plane, "towbarConnect", Enums.AreaObject.TowbarConnect);

            var physics = Make<JalroRen.Vehicles.PlanePushbackPhysics>("PlanePushbackPhysics");
            physics.gameObject.AddComponent<Rigidbody>();
            physics.gameObject.AddComponent<NWH.VehiclePhysics2.VehicleController>();
            // The trailer module's attachment point is put on the nose wheel, where the towbar
            // connection area was also placed.
            physics.gameObject.AddComponent<NWH.VehiclePhysics2.Modules.Trailer.TrailerModuleWrapper>().module.attachmentPoint = Point(physics, noseWheel.position);
            Fill(physics).gameObject.SetActive(true);

            var towbar = Object.FindObjectOfType<Towbar>(); // the level's towbar and tug, brought to the nose wheel
            towbar.transform.position = new Vector3(0, 0, 12);
            var tug = Object.FindObjectsOfType<JalroRen.Vehicles.VehicleController>().First(v => v.name == "Tug");
            tug.transform.SetPositionAndRotation(new Vector3(0, 0, 17), Quaternion.Euler(0, 180, 0));
            var tugHitch = tug.GetComponent<NWH.VehiclePhysics2.Modules.Trailer.TrailerHitchModuleWrapper>();
            // The scene's trailer modules are searched again after the pushback body was added and
            // before the tug's hitch attaches.
            NWH.VehiclePhysics2.Modules.Trailer.TrailerHitchModule.FindSceneTrailerModules();
            plane.PreparePushbackMode(physics);
            plane.TowbarConnectStartChecking();
            // Two frames let the towbar connection check run before the hitch attaches and the
            // towbar is locked.
            Engine.RunFrames(2);

            tugHitch.AttachTrailer();
            player.TeleportPlayer(towbar.transform.TransformPoint(new Vector3(1.5f, 0, -1))); // walked up beside it
            PlayerOnFootTests.UseHandle(player, towbar.GetLockingMechanism());
            Assert.Equal(towbar, plane.GetConnectedTowbar());
            var pump = (Component)Get(towbar, "pumpInteraction");
            PlayerOnFootTests.LookAt(player, pump.GetComponent<Collider>().bounds.center);
            Assert.Same(pump, Get(player, "interactable"));
            UnityEngine.InputSystem.InputSystem.Press("<Mouse>/leftButton"); // the pump's handle worked while the button is held
            Engine.FrameTime = 0.1f; // fifteen strokes of the pump take some twenty seconds
            // RunUntil gives up after 250 frames, which is 25 seconds at 0.1 s per frame. The
            // finally restores the 0.02 s frame time even when the assertion fails.
            try { Assert.True(Engine.RunUntil(() => plane.IsPushbackPumpMaxLevel, 250)); }
            finally { Engine.FrameTime = 0.02f; }
            UnityEngine.InputSystem.InputSystem.Release("<Mouse>/leftButton");

            VehiclesTests.GetIn(player, tug);
            UnityEngine.InputSystem.InputSystem.Press("<Keyboard>/i");
            UnityEngine.InputSystem.InputSystem.Release("<Keyboard>/i");
            Engine.RunFrames(150);
            UnityEngine.InputSystem.InputSystem.Press("<Keyboard>/w");
            Engine.RunFrames(100);
            UnityEngine.InputSystem.InputSystem.Release("<Keyboard>/w");

            Assert.True(plane.transform.position.z < -1f);
            // The plane must coincide with the pushback body, not merely have moved.
            Assert.Equal(physics.transform.position, plane.transform.position);
        }

        [Fact]
        public void NeoRefuelPanelFillsTheWingTanksFirstAndTheRestIntoTheCentreTank()
        {
            var player = Scenes.OnFoot();
            // The central tank is 200 and each wing tank 100, so a wanted total of 300 needs the
            // central tank as well as both full wings.
            var plane = MakePlane<PlaneNeo>(200, 100);
            var panel = plane.GetTankerManager();
            var truck = Object.FindObjectOfType<Truck>(); // the level's fuel truck
            var cistern = (Cistern)Get(truck, "cistern");

            plane.ToggleFuelPanelInteraction(true);
            // The player's steps run in order: the plane's fuel panel, its neo wing interaction,
            // the truck's panel and rope, then the fuel connection on the plane. Every step must
            // be accepted.
            Assert.True(Use((Interactable)Get(plane, "fuelPanelInteraction"), player));
            Assert.True(Use((Interactable)Get(plane, "fuelPanelNeoWingInteraction"), player));
            Assert.True(Use((Interactable)Get(truck, "panelInteraction"), player));
            Assert.True(Use((Interactable)Get(truck, "ropeInteraction"), player));
            Assert.True(Use((Interactable)Get(plane, "connectFuelInteraction"), player));

            Assert.True(Use((Interactable)Get(panel, "buttonPowerInteraction"), player, Enums.Interaction.Click));
            var preselect = (Interactable)Get(panel, "buttonDecIncItnteractionRight");
            Assert.True(Use(preselect, player, Enums.Interaction.Click));
            Engine.RunFrames(35); // three steps of 100 kg, one each 0.2 s
            Assert.True(Use(preselect, player, Enums.Interaction.Click));
            Assert.Equal(300f, panel.WantedInStorage);
            // The blocker and mode buttons are pressed after the preselected amount is fixed at
            // 300.
            Assert.True(Use((Interactable)Get(panel, "buttonBlockerInteraction"), player, Enums.Interaction.Click));
            Assert.True(Use((Interactable)Get(panel, "buttonModeInteraction"), player, Enums.Interaction.Click));
            cistern.StartPomp();
            Engine.RunFrames(50);

            // After 50 frames only the wings hold fuel, 75 each, and the central tank is still at
            // 0.
            Assert.Equal(new[] { 75f, 75f, 0f }, plane.GetWingTankers().Select(t => t.InStorage).Append(plane.GetCentralTanker().InStorage));
            Engine.RunFrames(100);
            // Each wing stops at its size of 100. The other 100 of the 300 goes into the central
            // tank, which stays below its size of 200, and the plane's fuel totals 300.
            Assert.Equal(new[] { 100f, 100f, 100f }, plane.GetWingTankers().Select(t => t.InStorage).Append(plane.GetCentralTanker().InStorage));
            Assert.Equal(300f, plane.Fuel.Value);
        }

    }
}
