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

        static (Plane plane, CargoBoeing cargo) PlaneWithCargo(string code)
        {
            var plane = Make<Plane>("Plane");
            var cargo = Make<CargoBoeing>("FrontCargo", plane.transform);
            cargo.gameObject.AddComponent<MeshCollider>();
            Set(cargo, "luggageDropArea", Area("DropArea", cargo.transform, new Vector3(4, 4, 4), Enums.AreaObject.Luggage));
            Fill(cargo);
            Set(plane, "cargos", new Cargo[] { cargo });
            Fill(plane);
            plane.SetPlaneCode(code);
            cargo.gameObject.SetActive(true);
            plane.gameObject.SetActive(true);
            Engine.RunFrames(1);
            return (plane, cargo);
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
    }
}
