using System.Linq;
using JalroRen.Scenarios;
using JalroRen.UI;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public partial class TurnaroundTests
    {
        /// <summary>Walkaround: the plane's items shown; the player walks round the plane, aims at each item and holds the mouse
        /// button until it is identified, takes the litter found under the plane with E, closes what was found open (a hold's
        /// door, the fuel panel) and confirms the walkaround on the ring (Flight deck, Walkaround, Confirm walkaround).</summary>
        internal static void Walkaround(Character player, Operation operation)
        {
            var stage = operation.GetActiveStages().OfType<OperationStage_Walkaround>().Single();
            var plane = operation.Plane;
            var items = plane.GetComponentsInChildren<WalkaroundItem>();
            Assert.NotEmpty(items);
            foreach (var item in items)
            {
                player.TeleportPlayer(item.transform.position + new Vector3(0, 0, 2.4f)); // walked there
                PlayerOnFootTests.LookAt(player, item.GetComponentInChildren<Collider>().bounds.center);
                Engine.RunFrames(2); // the look settled on it
                Assert.Same(SceneWiring.Get(item, "interaction"), SceneWiring.Get(player, "interactable"));
                UnityEngine.InputSystem.InputSystem.Press("<Mouse>/leftButton"); // the button held
                Assert.True(Engine.RunUntil(() => !item.gameObject.activeSelf, 200)); // until identified
                UnityEngine.InputSystem.InputSystem.Release("<Mouse>/leftButton");
                Engine.RunFrames(1);
            }
            var litter = plane.GetComponentsInChildren<SingleInteraction>().Where(i => i.name.StartsWith("Walkaround")).ToArray();
            foreach (var piece in litter)
            {
                player.TeleportPlayer(piece.transform.position + new Vector3(1.5f, 0, 0));
                PlayerOnFootTests.UseHandle(player, piece);
                Assert.True(Engine.RunUntil(() => piece == null, 10)); // taken away
            }
            foreach (var cargo in plane.GetCargos().Where(c => ((ToggleInteraction)SceneWiring.Get(c, "cargoDoor")).IsActive()))
                Door(player, cargo); // closed
            if (plane.IsFuelFlapOpened) PlayerOnFootTests.UseHandle(player, (Component)SceneWiring.Get(plane, "fuelPanelInteraction")); // closed
            ScenarioAndMenuTests.Ring("Flight deck", "Walkaround", "Confirm walkaround");
            Assert.True(stage.IsCompleted);
            Assert.Equal($"{items.Length} / {items.Length}", stage.FlightTask.GetSubtask(Enums.SubtaskType.CheckPlane).FlightTaskRaw.GetExtraText());
            var events = stage.FlightTask.GetSubtask(Enums.SubtaskType.ManageEvents).FlightTaskRaw.GetExtraText().Split(" / ");
            Assert.Equal(events[1], events[0]); // all that was found, managed
        }

        /// <summary>Pushback: the towbar brought to the nose wheel and hitched to the tug, locked on the wheel and pumped; the
        /// tug pushes the plane back into the stand's pushback area and stops there; the crew unhooks the towbar and the
        /// player drives the tug and towbar away from the plane.</summary>
        static void Pushback(Character player, Operation operation)
        {
            Assert.True(Engine.RunUntil(() => operation.GetActiveStages().OfType<OperationStage_Pushback>().Any(), 300)); // the road is free
            var stage = operation.GetActiveStages().OfType<OperationStage_Pushback>().Single();
            var plane = operation.Plane;
            PushBack(player, plane, stage.FlightTask.GetSubtask(Enums.SubtaskType.PushbackPlane));
            Assert.True(Engine.RunUntil(() => plane.GetConnectedTowbar() == null, 1500)); // the supervisor unhooks the towbar
            var moveAway = stage.FlightTask.GetSubtask(Enums.SubtaskType.PushbackMoveAway);
            Assert.True(Engine.RunUntil(() => moveAway.State == FlightTask.TaskState.InProgress, 1500)); // he shows the pin and leaves
            UnityEngine.InputSystem.InputSystem.Press("<Keyboard>/s"); // the tug backs away from the nose with the towbar
            Assert.True(Engine.RunUntil(() => stage.IsCompleted, 600));
            UnityEngine.InputSystem.InputSystem.Release("<Keyboard>/s");
        }

        /// <summary>The towbar brought to the plane's nose wheel and hitched to the level's tug, locked on the wheel and pumped
        /// up; the player in the tug pushes the plane back until it has stood in the stand's pushback area for two seconds.</summary>
        static void PushBack(Character player, Plane plane, FlightTask planeTask)
        {
            var spot = Object.FindObjectOfType<JalroRen.Airport.ParkingSpot>();
            var towbar = Object.FindObjectOfType<JalroRen.Vehicles.Towbar>(); // the level's towbar and tug, brought to the nose wheel
            towbar.transform.position = plane.GetFrontWheel().position + new Vector3(0, 0, 1);
            var tug = GameObject.Find("Tug").GetComponent<JalroRen.Vehicles.VehicleController>();
            tug.transform.position = towbar.transform.position + new Vector3(0, 0, 5);
            Engine.RunFrames(2);
            tug.GetComponent<NWH.VehiclePhysics2.Modules.Trailer.TrailerHitchModuleWrapper>().AttachTrailer();
            player.TeleportPlayer(towbar.transform.TransformPoint(new Vector3(1.5f, 0, -1))); // walked up beside it
            PlayerOnFootTests.UseHandle(player, towbar.GetLockingMechanism()); // locked onto the nose wheel
            Assert.Same(towbar, plane.GetConnectedTowbar());
            var pump = (Component)SceneWiring.Get(towbar, "pumpInteraction");
            PlayerOnFootTests.LookAt(player, pump.GetComponent<Collider>().bounds.center);
            Assert.Same(pump, SceneWiring.Get(player, "interactable"));
            UnityEngine.InputSystem.InputSystem.Press("<Mouse>/leftButton"); // the pump's handle worked while the button is held
            Assert.True(Engine.RunUntil(() => plane.IsPushbackPumpMaxLevel, 250));
            UnityEngine.InputSystem.InputSystem.Release("<Mouse>/leftButton");
            VehiclesTests.GetIn(player, tug);
            Tap("<Keyboard>/i");
            Engine.RunFrames(30);
            UnityEngine.InputSystem.InputSystem.Press("<Keyboard>/w"); // forward: the tug faces the plane's nose
            Assert.True(Engine.RunUntil(() => plane.GetMoving().position.z < spot.transform.position.z - 53, 1500)); // the area lies 50 to 70 m behind the stand
            UnityEngine.InputSystem.InputSystem.Release("<Keyboard>/w");
            UnityEngine.InputSystem.InputSystem.Press("<Keyboard>/space"); // the handbrake
            Assert.True(Engine.RunUntil(() => planeTask.State == FlightTask.TaskState.Completed, 300)); // stopped in the area for two seconds
            UnityEngine.InputSystem.InputSystem.Release("<Keyboard>/space");
        }

        /// <summary>The departure: the plane taxies to runway 19 and departs by itself; the flight's tasks all done, the end
        /// screen opens, and the plane is released.</summary>
        static void Departure(Character player, Operation operation)
        {
            var endScreen = SceneWiring.Get(UIManager.Instance, "endGameScreen");
            Assert.True(Engine.RunUntil(() => ((UIPanel)SceneWiring.Get(endScreen, "uiPanel")).IsOpen, 1800));
            Assert.True(Engine.RunUntil(() => ScenarioSystem.OperationStages.OfType<OperationStage_ReleasePlane>().Single().IsCompleted, 1800));
        }
    }
}
