using System.Collections.Generic;
using System.Linq;
using JalroRen.Scenarios;
using JalroRen.Vehicles;
using UnityEngine;
using Xunit;
using static SceneWiring;

namespace Game.Tests
{
    /// <summary>The ground handling of a parked plane: refuelling, the GPU, chocks, pushback, stairs and catering.</summary>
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

        /// <summary>A fuel tanker truck: its cistern and pump, the side panel, the fuel hose and the grounding cable.</summary>
        static Truck FuelTruck()
        {
            var go = Make("FuelTruck");
            go.AddComponent<Rigidbody>();
            go.AddComponent<NWH.VehiclePhysics2.VehicleController>();
            go.AddComponent<NWH_VehicleControllerAddon>();
            var cistern = Fill(go.AddComponent<Cistern>());
            cistern.enabled = false;
            var truck = Fill(go.AddComponent<Truck>());
            ((Component)Get(truck, "panelInteraction")).gameObject.AddComponent<BoxCollider>();
            Set(Get(truck, "carDashboard"), "dashboardControl", DashboardControl.Doors);
            Fill(go.AddComponent<JalroRen.Vehicles.VehicleController>());
            go.SetActive(true);
            return truck;
        }

        /// <summary>The level's start registers the vehicles the scene holds (tankers, GPUs, trailers).</summary>
        static void Registered()
        {
            Make<VehiclesRegister>("VehiclesRegister").gameObject.ChildActive().GetComponent<VehiclesRegister>().Initialize();
            Engine.RunFrames(1);
        }

        static bool Use(Interactable interactable, Character player, Enums.Interaction interaction = Enums.Interaction.First)
            => interactable.InteractSingleplayer(player, interaction);

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void RefuellingFillsTheOpenTankToTheWantedAmountAndTimesFuellingWithoutGrounding(bool grounded)
        {
            Managers();
            var plane = MakePlane();
            var truck = FuelTruck();
            var player = Player();
            var cistern = (Cistern)Get(truck, "cistern");
            Registered();

            Assert.True(Use((Interactable)Get(truck, "panelInteraction"), player));
            if (grounded)
            {
                Assert.True(Use((Interactable)Get(truck, "groundingRopeInteraction"), player));
                Assert.True(Use((Interactable)Get(plane, "groundingInteraction"), player));
            }
            Assert.True(Use((Interactable)Get(truck, "ropeInteraction"), player));
            plane.ToggleFuelPanelInteraction(true);
            Assert.True(Use((Interactable)Get(plane, "fuelPanelInteraction"), player));
            Assert.True(Use((Interactable)Get(plane, "connectFuelInteraction"), player));
            Assert.Equal(plane, cistern.GetConnectedPlane());

            var knob = plane.GetCentralTanker().GetComponent<TriStateSwitch>();
            Assert.True(Use((Interactable)Get(knob, "rightInteraction"), player, Enums.Interaction.Click));
            Engine.RunFrames(20);
            Assert.True(Use((Interactable)Get(knob, "leftInteraction"), player, Enums.Interaction.Click));
            Assert.True(Use((Interactable)Get(knob, "openClosedSwitch"), player, Enums.Interaction.Click));
            cistern.StartPomp();
            Engine.RunFrames(50);
            Assert.False(Use((Interactable)Get(plane, "connectFuelInteraction"), player)); // not while the pump runs

            Assert.Equal(100f, plane.Fuel.Value);
            Assert.Equal(grounded, plane.GetFuelingWithOutGroundingTime() == 0f);
        }

        [Fact]
        public void GpuCableWithDcOutputOnPowersThePlaneAndUnplugsBackIntoTheHand()
        {
            Managers();
            var plane = MakePlane();
            var go = Make("GPU");
            go.transform.position = new Vector3(5, 0, 0);
            go.AddComponent<NWH.VehiclePhysics2.VehicleController>();
            go.AddComponent<NWH_VehicleControllerAddon>();
            go.AddComponent<NWH.VehiclePhysics2.Modules.Trailer.TrailerModuleWrapper>();
            var gpu = go.AddComponent<GPU>();
            Fill(Set(gpu, "gpuActivationTimeLabel", Make<TMPro.TextMeshPro>("ActivationTime", go.transform)));
            go.SetActive(true);
            var player = Player();
            Registered();

            Assert.True(Use((Interactable)Get(gpu, "panelInteraction"), player));
            Assert.True(Use((Interactable)Get(gpu, "startBatteryButton"), player, Enums.Interaction.Click));
            var startEngine = (Interactable)Get(gpu, "startEngineButton");
            startEngine.InteractDownSingleplayer(player, Enums.Interaction.Click);
            Engine.RunFrames(160);
            startEngine.InteractUpSingleplayer(player, Enums.Interaction.Click);
            Assert.True(Use((Interactable)Get(gpu, "runEngineButton"), player, Enums.Interaction.Click));
            Assert.True(Use((Interactable)Get(gpu, "dCOutputStartButton"), player, Enums.Interaction.Click));
            Assert.True(Use((Interactable)Get(gpu, "leftRopeInteraction"), player));
            Assert.True(Use(plane.GetGpuPanelInteraction(), player));
            Assert.True(Use((Interactable)Get(plane, "gpuPanelCableInteraction"), player));

            Assert.True(plane.GPUConnected.Value);
            Assert.True(plane.IsChargedByGPU());
            Assert.Equal(plane, gpu.GetPlane());

            Assert.True(Use((Interactable)Get(plane, "gpuPanelCableInteraction"), player)); // unplugged: the cable back in the hand
            Assert.False(plane.GPUConnected.Value);
            Assert.True(gpu.IsAvaible);
            Assert.Equal(Get(gpu, "leftRope"), player.GetCurrentHeldRope());
        }

        [Fact]
        public void ChocksTakenFromTheBoxArePlacedAtTheWheelsAndNoneWithoutThem()
        {
            Managers();
            var plane = MakePlane();
            var player = Player();
            var box = Make<ChoksBox>("ChocksBox");
            var collectables = new List<Collectable>();
            foreach (var item in new[] { Enums.InventoryItem.Chocks, Enums.InventoryItem.Chocks, Enums.InventoryItem.ChocksSmall })
                collectables.Add(Set(Make<Collectable>("Chock", box.transform), "inventoryItem", item));
            collectables.ForEach(c => c.gameObject.SetActive(true));
            Set(box, "collectables", collectables);
            Fill(box).gameObject.SetActive(true);
            var wheels = plane.GetAllChocksInteractions();
            for (int i = 0; i < wheels.Length; i++)
            {
                Set(wheels[i], "inventoryItem", i == 0 ? Enums.InventoryItem.ChocksSmall : Enums.InventoryItem.Chocks);
                Set(((GameObject)Get(wheels[i], "graphics")).AddComponent<Chock>(), "plane", plane);
            }
            Engine.RunFrames(1);

            Assert.True(Use(wheels[0], player));
            Assert.Empty(plane.PlacedChocks.Value);

            Assert.True(Use((Interactable)Get(box, "chocksInteraction"), player));
            foreach (var wheel in wheels) Assert.True(Use(wheel, player));

            Assert.Equal(3, plane.PlacedChocks.Value.Count);
            Assert.All(wheels, w => Assert.True(w.GetGraphics().activeSelf));
            Assert.False(player.HasInventoryItem(Enums.InventoryItem.Chocks));
        }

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

        /// <summary>The vehicle's marker that the plane's connection area detects (layer 25, as the areas' mask).</summary>
        static CheckObject AreaMarker(Component owner, Enums.AreaObject areaObject)
        {
            var marker = Make("AreaMarker", owner.transform);
            marker.layer = 25;
            marker.AddComponent<BoxCollider>();
            var checkObject = Set(Set(marker.AddComponent<CheckObject>(), "areaObject", areaObject), "owner", owner);
            marker.SetActive(true);
            return checkObject;
        }

        /// <summary>Gives a serialized plain class's empty object references blank objects under the owner, as the scene holds.</summary>
        static void Parts(object holder, Transform at)
        {
            foreach (var f in holder.GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public))
            {
                if (f.GetCustomAttributes(typeof(SerializeField), false).Length == 0 || f.GetValue(holder) is Object o && o) continue;
                var child = Make(f.Name, at).ChildActive();
                if (f.FieldType == typeof(GameObject)) f.SetValue(holder, child);
                else if (f.FieldType == typeof(Transform)) f.SetValue(holder, child.transform);
                else if (typeof(Component).IsAssignableFrom(f.FieldType)) f.SetValue(holder, Fill(child.AddComponent(f.FieldType)));
            }
        }

        static void ConnectionArea(Plane plane, string field, Enums.AreaObject areaObject)
        {
            var area = (CheckArea)Get(plane, field);
            Set(area, "colliderSize", new Vector3(6, 6, 6));
            area.AddAllowed(areaObject);
        }

        [Fact]
        public void StairsConnectToThePlaneInRangeOnlyWithTheStopPipesOut()
        {
            Managers();
            var plane = MakePlane();
            ConnectionArea(plane, "stairsConnectionArea", Enums.AreaObject.StairsPlaneConnection);
            var stairs = Vehicle<StairsCar>("StairsCar", plane.GetConnectionPoint(Enums.AreaObject.StairsPlaneConnection));
            foreach (var part in new[] { "leftBarrier", "rightBarrier", "connectionLamps" }) Parts(Get(stairs, part), stairs.transform);
            Fill(stairs);
            AreaMarker(stairs, Enums.AreaObject.StairsPlaneConnection);
            stairs.gameObject.SetActive(true);
            plane.StartStairsCheck();
            Engine.RunFrames(2);
            Assert.True(stairs.IsInRangeToConnect());

            stairs.TryConnectToPlane();
            Assert.False(plane.StairsConnected.Value);

            stairs.ToggleStopPipesServerRpc();
            Engine.RunFrames(60);
            stairs.TryConnectToPlane();

            Assert.True(plane.StairsConnected.Value);
            Assert.Equal(stairs, plane.ConnectedStairs);
            Assert.True(stairs.IsConnectedToPlane());
        }

        [Fact]
        public void CateringConnectsOnlyWithItsBoxRaisedToTheDoor()
        {
            Managers();
            var plane = MakePlane();
            ConnectionArea(plane, "cateringConnectionArea", Enums.AreaObject.CateringPlaneConnection);
            var catering = Vehicle<CateringCar>("CateringCar", plane.GetConnectionPoint(Enums.AreaObject.CateringPlaneConnection));
            Parts(Get(catering, "connectionLamps"), catering.transform);
            Fill(catering);
            Set(Get(catering, "dashboardSetter"), "dashboardControl", DashboardControl.Supports);
            AreaMarker(catering, Enums.AreaObject.CateringPlaneConnection);
            catering.gameObject.SetActive(true);
            plane.StartCateringCheck();
            Engine.RunFrames(2);
            Assert.True(catering.IsInRangeToConnect());

            catering.ToggleStopPipesServerRpc();
            Engine.RunFrames(60);
            Assert.True(catering.IsProppedUp());
            catering.TryConnectToPlane();
            Assert.False(catering.IsConnectedToPlane());

            for (int i = 0; i < 110; i++) { catering.RiseUp(); Engine.RunFrames(1); }
            catering.TryConnectToPlane();

            Assert.True(catering.IsConnectedToPlane());
            Assert.Equal(catering, plane.ConnectedCateringCar.Value);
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
            Set(towbar, "planeConnect", AreaMarker(towbar, Enums.AreaObject.TowbarConnect));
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
            var truck = FuelTruck();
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
