using System.Linq;
using JalroRen;
using JalroRen.Interactions;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using static SceneWiring;

namespace Game.Tests
{
    /// <summary>Driving the ground vehicles, their cameras, and the plane's engines, doors and path.</summary>
    public class VehiclesTests
    {
        /// <summary>The managers a level holds, the player with its input and camera, and NWH's driving input.</summary>
        static Character Level()
        {
            Engine.Clear(true);
            var managers = Make("Managers");
            foreach (var type in new[] { "LocalNetworkManager", "InputManager", "VehicleManager", "PhysicalObjectManager", "PopupsManager", "AudioManager", "JalroRen.UI.UIManager" })
                Fill(Make(type, managers.transform).ChildActive().Add(type));
            managers.AddComponent<NWH.VehiclePhysics2.Input.InputSystemVehicleInputProvider>();
            managers.AddComponent<NWH.VehiclePhysics2.Input.SteeringWheelInputProvider>();
            var tablet = Make("Tablet", managers.transform).ChildActive();
            tablet.AddComponent<RectTransform>();
            tablet.AddComponent<CanvasGroup>();
            tablet.AddComponent<JalroRen.UI.UIPanel>();
            var transition = Make("TabletTransition", tablet.transform).ChildActive().AddComponent<UnityEngine.UI.Image>();
            Make("Background", transition.transform).ChildActive().AddComponent<RectTransform>();
            Fill(Set(tablet.AddComponent<JalroRen.UI.Tablet>(), "tabletTransition", transition));
            managers.SetActive(true);
            JalroRen.Graphics.Common.GraphicsData.SetGraphicsData(JalroRen.Graphics.Common.GraphicsSettingsData.ConstructNewData(ScriptableObject.CreateInstance<JalroRen.Graphics.Common.GraphicsSettingsPreset>())); // the settings' load
            var camera = Make("MainCamera").ChildActive();
            camera.tag = "MainCamera";
            camera.AddComponent<Camera>();
            camera.AddComponent<Cinemachine.CinemachineBrain>();
            var player = Make("Player");
            Make("PlayerCameraRoot", player.transform).ChildActive();
            player.AddComponent<CharacterController>();
            var input = player.AddComponent<PlayerInput>();
            input.actions = new PlayerControls().asset;
            input.defaultActionMap = "Player";
            player.AddComponent<StarterAssets.StarterAssetsInputs>();
            Fill(player.AddComponent<StarterAssets.FirstPersonController>());
            var character = Fill(player.AddComponent<Character>());
            Fill(player.AddComponent<JalroRen.Player.PlayerManager>());
            player.SetActive(true);
            Engine.RunFrames(1);
            return character;
        }

        /// <summary>A baggage tractor: NWH's vehicle with the game's controller, its door, exit point and two cameras.</summary>
        static JalroRen.Vehicles.VehicleController Tractor()
        {
            var go = Make("Tractor");
            go.AddComponent<Rigidbody>();
            go.AddComponent<NWH.VehiclePhysics2.VehicleController>();
            go.AddComponent<JalroRen.Vehicles.NWH_VehicleControllerAddon>();
            var interaction = go.AddComponent<Interaction>();
            var vehicle = go.AddComponent<JalroRen.Vehicles.VehicleController>();
            var cameras = Make<VehicleCameraContainer>("Cameras", go.transform);
            var cabin = Fill(Make<VehicleCamera>("Cabin", cameras.transform));
            var outside = Fill(Set(Make<VehicleCamera>("Outside", cameras.transform), "IsThirdPersonCam", true));
            Set(cabin, "nextCamera", outside);
            Set(outside, "nextCamera", cabin);
            Set(cameras, "driverCameras", new[] { cabin, outside });
            cameras.gameObject.SetActive(true);
            Set(vehicle, "CameraContainer", cameras);
            Set(vehicle, "ExitPointDriver", Make("ExitPoint", go.transform).ChildActive().transform);
            ((Transform)Get(vehicle, "ExitPointDriver")).localPosition = new Vector3(-2, 0, 0);
            Fill(vehicle);
            interaction.OnInteractionStart.AddListener(vehicle.EnterVehicle);
            interaction.OnInteractionEnd.AddListener(vehicle.ExitVehicle);
            go.SetActive(true);
            Engine.RunFrames(1);
            return vehicle;
        }

        static void Tap(string key) { InputSystem.Press(key); InputSystem.Release(key); }

        [Fact]
        public void PlayerEntersStartsDrivesBrakesAndExitsTheTractor()
        {
            var player = Level();
            var vehicle = Tractor();
            var physics = vehicle.GetComponent<NWH.VehiclePhysics2.VehicleController>();

            Assert.True(((SingleInteraction)Get(vehicle, "doorInteraction")).InteractSingleplayer(player, Enums.Interaction.First));
            Assert.True(vehicle.HasDriver());
            Tap("<Keyboard>/i");
            Assert.True(vehicle.EngineState);
            Engine.RunFrames(150); // the engine's start blocks the pedals for two seconds

            InputSystem.Press("<Keyboard>/w");
            InputSystem.Press("<Keyboard>/d");
            Engine.RunFrames(60);
            InputSystem.Release("<Keyboard>/w");
            InputSystem.Release("<Keyboard>/d");
            Assert.True(physics.Speed > 1f);
            Assert.True(vehicle.transform.position.z > 1f && vehicle.transform.position.x > 0f); // forward, turning right

            InputSystem.Press("<Keyboard>/s");
            Engine.RunFrames(60);
            InputSystem.Release("<Keyboard>/s");
            Assert.Equal(0f, physics.Speed);

            Tap("<Keyboard>/e");
            Assert.False(vehicle.HasDriver());
            Assert.Equal(vehicle.transform.TransformPoint(new Vector3(-2, 0, 0)), player.transform.position);
        }
    }
}
