using System.Collections.Generic;
using System.Linq;
using JalroRen.Ropes;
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
            Steamworks.SteamAPI.Init();
            foreach (var type in new[] { "LocalNetworkManager", "VehicleManager", "PlatformManager", "AudioManager", "JalroRen.UI.UIManager" })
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
        static Plane MakePlane()
        {
            var plane = Make<Plane>("Plane");
            var data = ScriptableObject.CreateInstance<PlaneData>();
            data.centralTankerSize = 8000;
            data.sideTankerSize = 4000;
            Set(plane, "planeData", data);
            Set(plane, "wingsTankers", new[] { Tanker(plane, "LeftTank"), Tanker(plane, "RightTank") });
            Set(plane, "centralTanker", Tanker(plane, "CentralTank"));
            Fill(plane);
            Set(Get(plane, "vehicleMovement"), "wheel", Make("FrontWheel", plane.transform).ChildActive().transform);
            ((Component)Get(plane, "fuelPanelLight")).gameObject.AddComponent<UnityEngine.Rendering.HighDefinition.HDAdditionalLightData>();
            plane.gameObject.SetActive(true);
            plane.Initialize(null, Enums.PlaneEngineState.Idle);
            Engine.RunFrames(1);
            return plane;
        }

        /// <summary>A fuel tank with its knob and open/closed switch (the knob's events as the scene wires them).</summary>
        static PlaneTanker Tanker(Plane plane, string name)
        {
            var tanker = Fill(Make<PlaneTanker>(name, plane.transform));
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

        static bool Use(Interactable interactable, Character player, Enums.Interaction interaction = Enums.Interaction.First)
            => interactable.InteractSingleplayer(player, interaction);

        [Fact]
        public void RefuellingFillsTheOpenTankToTheWantedAmount()
        {
            Managers();
            var plane = MakePlane();
            var truck = FuelTruck();
            var player = Player();
            var cistern = (Cistern)Get(truck, "cistern");
            Engine.RunFrames(1);

            Assert.True(Use((Interactable)Get(truck, "panelInteraction"), player));
            Assert.True(Use((Interactable)Get(truck, "groundingRopeInteraction"), player));
            Assert.True(Use((Interactable)Get(plane, "groundingInteraction"), player));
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

            Assert.Equal(100f, plane.Fuel.Value);
            Assert.Equal(0f, plane.GetFuelingWithOutGroundingTime());
        }

        [Fact]
        public void GpuCablePowersThePlaneOnceTheEngineRunsAndDcOutputIsOn()
        {
            Managers();
            var plane = MakePlane();
            var go = Make("GPU");
            go.transform.position = new Vector3(5, 0, 0);
            go.AddComponent<NWH.VehiclePhysics2.VehicleController>();
            go.AddComponent<NWH_VehicleControllerAddon>();
            go.AddComponent<NWH.VehiclePhysics2.Modules.Trailer.TrailerModuleWrapper>();
            var gpu = Fill(go.AddComponent<GPU>());
            go.SetActive(true);
            Make<VehiclesRegister>("VehiclesRegister").gameObject.ChildActive().GetComponent<VehiclesRegister>().Initialize();
            var player = Player();
            Engine.RunFrames(1);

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
    }
}
