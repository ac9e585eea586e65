using System.Collections.Generic;
using System.Linq;
using JalroRen.Scenarios;
using JalroRen.Vehicles;
using UnityEngine;
using Xunit;
using static SceneWiring;

namespace Game.Tests
{
    /// <summary>The ground handling of a parked plane: the neo's refuel panel and pushback.</summary>
    public class GroundOperationsTests
    {
        /// <summary>The managers the airport's scenes hold, and a scenario with no operations running yet.</summary>
        static void Managers()
        {
            Engine.Clear(true);
            var managers = Make("Managers");
            Make<FishNet.Managing.NetworkManager>("NetworkManager", managers.transform).gameObject.ChildActive();
            var camera = Make<Camera>("MainCamera", managers.transform).gameObject.ChildActive();
            camera.tag = "MainCamera";
            Steamworks.SteamAPI.Init();
            foreach (var type in new[] { "LocalNetworkManager", "VehicleManager", "PlatformManager", "AudioManager", "JalroRen.UI.UIManager", "ScoreSystem" })
                Fill(Make(type, managers.transform).ChildActive().Add(type));
            var sounds = string.Join(",", System.Enum.GetValues(typeof(Enums.Audio)).Cast<int>().Select(a => "{\"audio\":" + a + ",\"fmodEvent\":{}}"));
            JsonUtility.FromJsonOverwrite("{\"audioObjects\":[" + sounds + "]}", managers.GetComponentInChildren<AudioManager>(true));
            var popups = Make("InteractionPopups", managers.transform).ChildActive();
            var popup = Make("Popup", popups.transform).ChildActive();
            Make<TMPro.TextMeshProUGUI>("Text", popup.transform).gameObject.SetActive(true);
            Fill(Set(popups.AddComponent<JalroRen.UI.InteractionPopupsManager>(), "popup", popup));
            Make("ScenarioSystem", managers.transform).ChildActive().AddComponent<ScenarioSystem>().enabled = false;
            managers.SetActive(true);
            typeof(ScenarioSystem).GetProperty("operations").SetValue(null, new List<Operation>());
        }

        /// <summary>The player: a first-person character with its rope snap point.</summary>
        static Character Player()
        {
            var go = Make("Player");
            go.AddComponent<StarterAssets.FirstPersonController>();
            var character = Fill(go.AddComponent<Character>());
            go.SetActive(true);
            return character;
        }

        /// <summary>A parked Boeing: two wing tanks and a central one, initialized as the spawn stage does.</summary>
        static Plane MakePlane() => MakePlane<Plane>(8000, 4000);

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
                Set(Set(Set(panel, "wingLeftTanker", wings[0]), "wingRightTanker", wings[1]), "centralTanker", plane.GetCentralTanker());
                Set(plane, "tankerManagerNeo", Fill(panel));
                panel.gameObject.SetActive(true);
            }
            var door = Set(Make<PlaneDoor>("LeftFrontDoor", plane.transform), "doorPlace", Enums.DoorPlace.LeftFront);
            Set(plane, "planeDoors", new List<PlaneDoor> { Fill(door) });
            door.gameObject.SetActive(true);
            Fill(plane);
            Set(Get(plane, "vehicleMovement"), "wheel", Make("FrontWheel", plane.transform).ChildActive().transform);
            ((Component)Get(plane, "fuelPanelLight")).gameObject.AddComponent<UnityEngine.Rendering.HighDefinition.HDAdditionalLightData>();
            plane.gameObject.SetActive(true);
            plane.Initialize(null, Enums.PlaneEngineState.Idle);
            Engine.RunFrames(1);
            return plane;
        }

        /// <summary>A fuel tank with its knob and open/closed switch (the knob's events as the scene wires them).</summary>
        static PlaneTanker Tanker(Plane plane, string name, bool knobs)
        {
            var tanker = Fill(Make<PlaneTanker>(name, plane.transform));
            if (!knobs) return tanker.gameObject.ChildActive().GetComponent<PlaneTanker>();
            var knob = Fill(tanker.gameObject.AddComponent<TriStateSwitch>());
            ((UnityEngine.Events.UnityEvent)Get(knob, "onPositive")).AddListener(() => tanker.StartChangingWantedValue(100));
            ((UnityEngine.Events.UnityEvent)Get(knob, "onNeutral")).AddListener(tanker.StopAllCoroutines);
            tanker.gameObject.SetActive(true);
            return tanker;
        }

        /// <summary>The level's start registers the vehicles the scene holds (tankers, GPUs, trailers).</summary>
        static void Registered()
        {
            Make<VehiclesRegister>("VehiclesRegister").gameObject.ChildActive().GetComponent<VehiclesRegister>().Initialize();
            Engine.RunFrames(1);
        }

        static bool Use(Interactable interactable, Character player, Enums.Interaction interaction = Enums.Interaction.First)
            => interactable.InteractSingleplayer(player, interaction);

        /// <summary>A vehicle of the game: NWH's controller and the game's own, with the job's component.</summary>
        static T Vehicle<T>(string name, Vector3 position) where T : Component
        {
            var go = Make(name);
            go.transform.position = position;
            go.AddComponent<Rigidbody>();
            go.AddComponent<NWH.VehiclePhysics2.VehicleController>();
            go.AddComponent<NWH_VehicleControllerAddon>();
            Fill(go.AddComponent<JalroRen.Vehicles.VehicleController>());
            return go.AddComponent<T>();
        }

        static void ConnectionArea(Plane plane, string field, Enums.AreaObject areaObject)
        {
            var area = (CheckArea)Get(plane, field);
            Set(area, "colliderSize", new Vector3(6, 6, 6));
            area.AddAllowed(areaObject);
        }

        /// <summary>A point of attachment at a world position, under its vehicle.</summary>
        static Transform Point(Component vehicle, Vector3 position)
        {
            var point = Make("AttachmentPoint", vehicle.transform).ChildActive().transform;
            point.position = position;
            return point;
        }

        [Fact]
        public void TugPushesThePlaneBackThroughTheTowbarLockedOnItsNoseWheel()
        {
            var player = VehiclesTests.Level();
            var plane = MakePlane();
            var noseWheel = plane.GetFrontWheel();
            noseWheel.position = new Vector3(0, 0, 10);
            Set(Get(plane, "vehicleMovement"), "movingObject", plane.transform);
            ((Component)Get(plane, "towbarConnect")).transform.position = noseWheel.position;
            ConnectionArea(plane, "towbarConnect", Enums.AreaObject.TowbarConnect);

            var physics = Make<JalroRen.Vehicles.PlanePushbackPhysics>("PlanePushbackPhysics");
            physics.gameObject.AddComponent<Rigidbody>();
            physics.gameObject.AddComponent<NWH.VehiclePhysics2.VehicleController>();
            physics.gameObject.AddComponent<NWH.VehiclePhysics2.Modules.Trailer.TrailerModuleWrapper>().module.attachmentPoint = Point(physics, noseWheel.position);
            Fill(physics).gameObject.SetActive(true);

            var towbar = Vehicle<Towbar>("Towbar", new Vector3(0, 0, 12));
            towbar.gameObject.AddComponent<NWH.VehiclePhysics2.Modules.Trailer.TrailerModuleWrapper>().module.attachmentPoint = Point(towbar, new Vector3(0, 0, 14));
            var towbarHitch = towbar.gameObject.AddComponent<NWH.VehiclePhysics2.Modules.Trailer.TrailerHitchModuleWrapper>();
            towbarHitch.module.attachmentPoint = Point(towbar, noseWheel.position);
            Set(towbar, "trailerHitch", towbarHitch);
            Set(towbar, "planeConnect", Scenes.AreaMarker(towbar, Enums.AreaObject.TowbarConnect));
            Fill(towbar);
            foreach (var handle in new[] { "frontDrag", "backDrag" }) ((Component)Get(towbar, handle)).gameObject.AddComponent<BoxCollider>();
            towbar.gameObject.SetActive(true);

            var tug = VehiclesTests.Tractor();
            tug.transform.SetPositionAndRotation(new Vector3(0, 0, 17), Quaternion.Euler(0, 180, 0));
            tug.gameObject.AddComponent<NWH.VehiclePhysics2.Modules.SpeedLimiter.SpeedLimiterModuleWrapper>();
            var tugHitch = tug.gameObject.AddComponent<NWH.VehiclePhysics2.Modules.Trailer.TrailerHitchModuleWrapper>();
            tugHitch.module.attachmentPoint = Point(tug, new Vector3(0, 0, 14));
            NWH.VehiclePhysics2.Modules.Trailer.TrailerHitchModule.FindSceneTrailerModules();
            plane.PreparePushbackMode(physics);
            plane.TowbarConnectStartChecking();
            Engine.RunFrames(2);

            tugHitch.AttachTrailer();
            Assert.True(Use(towbar.GetLockingMechanism(), player));
            Assert.Equal(towbar, plane.GetConnectedTowbar());
            var pump = (Interactable)Get(towbar, "pumpInteraction");
            Assert.True(pump.InteractDownSingleplayer(player, Enums.Interaction.First));
            Engine.FrameTime = 0.1f; // fifteen strokes of the pump take some twenty seconds
            try { Assert.True(Engine.RunUntil(() => plane.IsPushbackPumpMaxLevel, 250)); }
            finally { Engine.FrameTime = 0.02f; }
            pump.InteractUpSingleplayer(player, Enums.Interaction.First);

            Assert.True(((SingleInteraction)Get(tug, "doorInteraction")).InteractSingleplayer(player, Enums.Interaction.First));
            UnityEngine.InputSystem.InputSystem.Press("<Keyboard>/i");
            UnityEngine.InputSystem.InputSystem.Release("<Keyboard>/i");
            Engine.RunFrames(150);
            UnityEngine.InputSystem.InputSystem.Press("<Keyboard>/w");
            Engine.RunFrames(100);
            UnityEngine.InputSystem.InputSystem.Release("<Keyboard>/w");

            Assert.True(plane.transform.position.z < -1f);
            Assert.Equal(physics.transform.position, plane.transform.position);
        }

        [Fact]
        public void NeoRefuelPanelFillsTheWingTanksFirstAndTheRestIntoTheCentreTank()
        {
            Managers();
            var plane = MakePlane<PlaneNeo>(200, 100);
            var panel = plane.GetTankerManager();
            var truck = Scenes.FuelTruck(null, Vector3.zero);
            var player = Player();
            var cistern = (Cistern)Get(truck, "cistern");
            Registered();

            plane.ToggleFuelPanelInteraction(true);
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
            Assert.True(Use((Interactable)Get(panel, "buttonBlockerInteraction"), player, Enums.Interaction.Click));
            Assert.True(Use((Interactable)Get(panel, "buttonModeInteraction"), player, Enums.Interaction.Click));
            cistern.StartPomp();
            Engine.RunFrames(50);

            Assert.Equal(new[] { 75f, 75f, 0f }, plane.GetWingTankers().Select(t => t.InStorage).Append(plane.GetCentralTanker().InStorage));
            Engine.RunFrames(100);
            Assert.Equal(new[] { 100f, 100f, 100f }, plane.GetWingTankers().Select(t => t.InStorage).Append(plane.GetCentralTanker().InStorage));
            Assert.Equal(300f, plane.Fuel.Value);
        }

    }
}
