using System.Collections.Generic;
using JalroRen.Interactions;
using JalroRen.Scenarios;
using UnityEngine;
using Xunit;
using static SceneWiring;

namespace Game.Tests
{
    public class LuggageAndJetwayTests
    {
        const int CheckLayer = 25;

        /// <summary>The managers the luggage and jetway jobs call, as the level holds them.</summary>
        static void Managers()
        {
            var managers = Make("Managers");
            foreach (var type in new[] { "LocalNetworkManager", "VehicleManager", "PhysicalObjectManager", "PopupsManager", "JalroRen.UI.UIManager" })
                Fill(Make(type, managers.transform).ChildActive().Add(type));
            var popups = Make<JalroRen.UI.InteractionPopupsManager>("InteractionPopups", managers.transform);
            Set(popups, "popup", Make("Popup", popups.transform).ChildActive());
            Make("Text", ((GameObject)Get(popups, "popup")).transform).ChildActive().AddComponent<TMPro.TextMeshProUGUI>();
            Fill(popups).gameObject.SetActive(true);
            var scenario = Make<ScenarioSystem>("ScenarioSystem", managers.transform);
            scenario.enabled = false; // no scenario is read: the system only passes the events on
            scenario.gameObject.SetActive(true);
            // what the scenario's start sets: the airport's place and the weather, and its operations (none running here)
            managers.AddComponent<JalroRen.Location.LocationSystem>().Initialize(new JalroRen.Location.LocationData("EPWA", 52.2, 21.0, 1, 0));
            typeof(JalroRen.Weather.WeatherSystem).GetProperty("WeatherData").SetValue(null, new JalroRen.Weather.WeatherData(WeatherScenario.JustSky, new[] { 0, 0 }, 0, 0, 0, 0, 0));
            typeof(ScenarioSystem).GetProperty("operations").SetValue(null, new List<Operation>());
            managers.SetActive(true);
        }

        static Character Player()
        {
            var go = Make("Player");
            go.AddComponent<StarterAssets.FirstPersonController>();
            var character = Fill(go.AddComponent<Character>());
            character.enabled = false;
            go.SetActive(true);
            return character;
        }

        static CheckArea Area(string name, Transform parent, Vector3 size, params Enums.AreaObject[] allowed)
        {
            var area = Make<CheckArea>(name, parent);
            Set(area, "colliderSize", size);
            Set(area, "allowedObjects", new List<Enums.AreaObject>(allowed));
            area.gameObject.SetActive(true);
            return area;
        }

        /// <summary>A bag prefab: kept under an inactive holder, so that only its copies wake.</summary>
        static LuggageBag BagPrefab()
        {
            var holder = Make("Prefabs");
            var bag = Make<LuggageBag>("Bag", holder.transform);
            bag.gameObject.AddComponent<Rigidbody>();
            var check = Make<CheckObject>("Check", bag.transform);
            check.gameObject.layer = CheckLayer;
            check.gameObject.AddComponent<BoxCollider>();
            check.SetAreaObject(Enums.AreaObject.Luggage);
            Set(bag, "checkObject", check);
            Set(bag, "luggageType", Enums.LuggageType.Suitcase);
            Set(bag, "mainCollider", bag.gameObject.AddComponent<BoxCollider>());
            Set(bag, "stackCollider", Make("Stack", bag.transform).AddComponent<BoxCollider>()); // shown only while bags are stacked
            Fill(bag);
            check.gameObject.SetActive(true);
            bag.gameObject.SetActive(true);
            return bag;
        }

        static LuggageSpawner Spawner(LuggageBag prefab)
        {
            var spawner = Make<LuggageSpawner>("LuggageSpawner");
            Set(spawner, "allLuggagePrefabs", new[] { prefab });
            spawner.gameObject.SetActive(true);
            return spawner;
        }

        /// <summary>A plane with its front and back holds, each with two luggage slots; the front hold is returned.</summary>
        static (Plane plane, CargoBoeing cargo) PlaneWithCargo(string code)
        {
            var plane = Make<Plane>("Plane");
            var holds = new List<Cargo>();
            foreach (var place in new[] { Enums.CargoPlace.Front, Enums.CargoPlace.Back })
            {
                var cargo = Make<CargoBoeing>(place + "Cargo", plane.transform);
                cargo.transform.localPosition = new Vector3(0, 0, place == Enums.CargoPlace.Front ? 0 : -20);
                cargo.gameObject.AddComponent<MeshCollider>();
                Set(cargo, "cargoPlace", place);
                Set(cargo, "luggageDropArea", Area("DropArea", cargo.transform, new Vector3(4, 4, 4), Enums.AreaObject.Luggage));
                Set(cargo, "luggageSpawnSlots", new List<LuggagePreview> { new LuggagePreview(Make("Slot1", cargo.transform).transform), new LuggagePreview(Make("Slot2", cargo.transform).transform) });
                Fill(cargo).gameObject.SetActive(true);
                holds.Add(cargo);
            }
            Set(plane, "cargos", holds.ToArray());
            Fill(plane);
            plane.SetPlaneCode(code);
            plane.SetArrivalTime("12:30");
            plane.gameObject.SetActive(true);
            Engine.RunFrames(1);
            return (plane, (CargoBoeing)holds[0]);
        }

        [Fact]
        public void BagsPutIntoTheOpenedHoldAreCounted()
        {
            Engine.Clear(true);
            Managers();
            var player = Player();
            var spawner = Spawner(BagPrefab());
            var (plane, cargo) = PlaneWithCargo("LO123");
            cargo.SetLuggageToLoad(2);
            int toLoad = 2;
            cargo.AddToLoadObserver(v => toLoad = v);
            var door = (ToggleInteraction)Get(cargo, "cargoDoor");

            Assert.False(door.InteractInternal(player, Enums.Interaction.First)); // the hold may not open yet
            cargo.SetCanOpen(true);
            Assert.True(door.InteractInternal(player, Enums.Interaction.First));
            Assert.True(cargo.IsOpen.Value);

            var bag = spawner.SpawnLuggage(cargo.transform.position, "LO123");
            bag.Initialize("LO123", "12:00", false);
            Engine.RunFrames(2);

            Assert.Equal(1, cargo.GetCurrentLuggageCount());
            Assert.Equal(1, toLoad);
        }
    
        [Fact]
        public void BagsUnloadedFromTheHoldLeaveAtTheTerminalDropZone()
        {
            Engine.Clear(true);
            Managers();
            Spawner(BagPrefab());
            var (plane, cargo) = PlaneWithCargo("UN456");
            var dropZone = Make("DropZone");
            dropZone.tag = "LuggageDropZone";
            dropZone.transform.position = new Vector3(50, 0, 0);
            dropZone.AddComponent<BoxCollider>().isTrigger = true;
            dropZone.SetActive(true);

            Assert.Equal(2, plane.StartLuggageUnloading(2));
            var bags = Object.FindObjectsOfType<LuggageBag>();
            Assert.Equal(2, bags.Length);
            Assert.All(bags, b => Assert.Equal("UN456", b.GetPlaneCode()));
            Assert.Equal(0, cargo.GetLuggageToUnload() + plane.GetCargos()[1].GetLuggageToUnload());

            bags[0].transform.position = dropZone.transform.position; // carried to the terminal
            Engine.RunUntil(() => bags[0] == null, 300);

            Assert.True(bags[0] == null);
            Assert.False(bags[1] == null);
        }
    }
}
