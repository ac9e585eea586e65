using System.Linq;
using JalroRen.Scenarios;
using JalroRen.Vehicles;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using static SceneWiring;

namespace Game.Tests
{
    /// <summary>The stand's equipment in the start's level: the truck, the GPU, chocks and cones, stairs, catering, the jetway.</summary>
    public class EquipmentTests
    {
        /// <summary>The start's level with FirstDeparture picked in the menu as the player does, its plane at stand 1.</summary>
        internal static (Character player, Plane plane) Level()
        {
            Engine.Clear(true);
            Application.RunInitializeOnLoadMethods(typeof(ScenarioSystem).Assembly);
            Steamworks.SteamAPI.Init();
            Scenes.Register();
            JalroRen.Weather.WeatherSystem.MetarDataAddress = JalroRen.Weather.WeatherSystem.MetarDataFallbackAddress = "http://127.0.0.1:9/metar?stationString={icao}";
            // until the level holds them (issue 18): the player's popups and the physical objects' register
            var extras = Make("LevelExtras");
            Object.DontDestroyOnLoad(extras);
            foreach (var type in new[] { "PopupsManager", "PhysicalObjectManager" }) Fill(Make(type, extras.transform).ChildActive().Add(type));
            var popups = Make<JalroRen.UI.InteractionPopupsManager>("InteractionPopups", extras.transform);
            Make<TMPro.TextMeshProUGUI>("Text", Set(popups, "popup", Make("Popup", popups.transform).ChildActive()).transform.Find("Popup")).gameObject.SetActive(true);
            Fill(popups).gameObject.SetActive(true);
            extras.SetActive(true);
            UnityEngine.SceneManagement.SceneManager.LoadScene("MainMenu");
            Engine.RunFrames(5);
            Scenes.Play("FirstDeparture");
            Engine.RunFrames(60);
            return (Object.FindObjectOfType<Character>(), ScenarioSystem.operations[0].Plane);
        }

        static bool Use(object interactable, Character player, Enums.Interaction interaction = Enums.Interaction.First)
            => ((Interactable)interactable).InteractSingleplayer(player, interaction);

        static void Tap(string key) { InputSystem.Press(key); Engine.RunFrames(1); InputSystem.Release(key); Engine.RunFrames(1); }

        static OperationStage Stage(string name) => ScenarioSystem.OperationStages.First(s => s.Name == name);

        [Fact]
        public void PlayerDrivesTheTruckToThePlaneAndRefuelsIt()
        {
            var (player, plane) = Level();
            var truck = Object.FindObjectOfType<Truck>();
            var cistern = truck.GetComponent<Cistern>();
            var task = Stage("Refuel plane.").FlightTask;

            // into the truck, the engine on, forward into the area at the right wing, brakes, engine off, out
            Assert.True(Use(Get(truck.GetComponent<JalroRen.Vehicles.VehicleController>(), "doorInteraction"), player));
            Tap("<Keyboard>/i");
            Engine.RunFrames(110);
            InputSystem.Press("<Keyboard>/w");
            Engine.RunUntil(() => truck.transform.position.z > plane.CisternParkArea.transform.position.z - 10, 600);
            InputSystem.Release("<Keyboard>/w");
            InputSystem.Press("<Keyboard>/s");
            Engine.RunFrames(100);
            InputSystem.Release("<Keyboard>/s");
            Tap("<Keyboard>/i");
            Tap("<Keyboard>/e");
            Engine.RunFrames(60);
            Assert.Equal(JalroRen.UI.FlightTask.TaskState.Completed, task.GetSubtask(Enums.SubtaskType.ParkCistern).State);

            // grounding, the hose to the plane's panel, the central tank's knob up, open, the pump on
            Assert.True(Use(Get(truck, "panelInteraction"), player));
            Assert.True(Use(Get(truck, "groundingRopeInteraction"), player));
            Assert.True(Use(Get(plane, "groundingInteraction"), player));
            Assert.True(Use(Get(truck, "ropeInteraction"), player));
            Assert.True(Use(Get(plane, "fuelPanelInteraction"), player));
            Assert.True(Use(Get(plane, "connectFuelInteraction"), player));
            var knob = plane.GetCentralTanker().GetComponent<TriStateSwitch>();
            Assert.True(Use(Get(knob, "rightInteraction"), player, Enums.Interaction.Click));
            Engine.RunUntil(() => plane.GetCentralTanker().WantedInStorage >= 5000, 3000);
            Assert.True(Use(Get(knob, "leftInteraction"), player, Enums.Interaction.Click));
            Assert.True(Use(Get(knob, "openClosedSwitch"), player, Enums.Interaction.Click));
            Assert.True(Use(cistern.CisternPanel, player));
            Engine.RunUntil(() => task.GetSubtask(Enums.SubtaskType.Refuel).State == JalroRen.UI.FlightTask.TaskState.Completed, 3000);
            Assert.True(Use(cistern.CisternPanel, player));
            Assert.Equal(8000f, plane.Fuel.Value, 0);

            // the tank's switch closed, the hose and the cable back on the truck, the plane's panel closed
            Assert.True(Use(Get(knob, "openClosedSwitch"), player, Enums.Interaction.Click));
            Assert.True(Use(Get(plane, "connectFuelInteraction"), player));
            Assert.True(Use(Get(truck, "ropeInteraction"), player));
            Assert.True(Use(Get(plane, "groundingInteraction"), player));
            Assert.True(Use(Get(truck, "groundingRopeInteraction"), player));
            Assert.True(Use(Get(plane, "fuelPanelInteraction"), player));
            Engine.RunFrames(60);
            Assert.True(truck.IsCableAtRest());
            Assert.All(new[] { Enums.SubtaskType.DisconnectGrounding, Enums.SubtaskType.ClosePanel }, t => Assert.Equal(JalroRen.UI.FlightTask.TaskState.Completed, task.GetSubtask(t).State));
        }
    }
}
