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
            // Without true only active items are found, and an item is hidden once identified, so
            // this list is what is left to identify.
            var items = plane.GetComponentsInChildren<WalkaroundItem>();
            Assert.NotEmpty(items);
            foreach (var item in items)
            {
                player.TeleportPlayer(item.transform.position + new Vector3(0, 0, 2.4f)); // walked there
                PlayerOnFootTests.LookAt(player, item.GetComponentInChildren<Collider>().bounds.center);
                Engine.RunFrames(2); // the look settled on it
                // The look must land on this item's interaction, not a neighbour's, before the
                // button is held.
                Assert.Same(SceneWiring.Get(item, "interaction"), SceneWiring.Get(player, "interactable"));
                UnityEngine.InputSystem.InputSystem.Press("<Mouse>/leftButton"); // the button held
                Assert.True(Engine.RunUntil(() => !item.gameObject.activeSelf, 200)); // until identified
                UnityEngine.InputSystem.InputSystem.Release("<Mouse>/leftButton");
                Engine.RunFrames(1);
            }
            // Litter is told apart from other single interactions only by the name starting with
            // "Walkaround".
            var litter = plane.GetComponentsInChildren<SingleInteraction>().Where(i => i.name.StartsWith("Walkaround")).ToArray();
            foreach (var piece in litter)
            {
                player.TeleportPlayer(piece.transform.position + new Vector3(1.5f, 0, 0));
                PlayerOnFootTests.UseHandle(player, piece);
                // Unity's equality makes a destroyed object compare equal to null.
                Assert.True(Engine.RunUntil(() => piece == null, 10)); // taken away
            }
            // Only holds whose cargo door reads active are used.
            foreach (var cargo in plane.GetCargos().Where(c => ((ToggleInteraction)SceneWiring.Get(c, "cargoDoor")).IsActive()))
                Door(player, cargo); // closed
            if (plane.IsFuelFlapOpened) PlayerOnFootTests.UseHandle(player, (Component)SceneWiring.Get(plane, "fuelPanelInteraction")); // closed
            ScenarioAndMenuTests.Ring("Flight deck", "Walkaround", "Confirm walkaround");
            Assert.True(stage.IsCompleted);
            // Every item found at the start must be counted, so a plane with six items reads "6 /
            // 6".
            Assert.Equal($"{items.Length} / {items.Length}", stage.FlightTask.GetSubtask(Enums.SubtaskType.CheckPlane).FlightTaskRaw.GetExtraText());
            // Split on " / ", so "5 / 5" gives "5" and "5".
            var events = stage.FlightTask.GetSubtask(Enums.SubtaskType.ManageEvents).FlightTaskRaw.GetExtraText().Split(" / ");
            Assert.Equal(events[1], events[0]); // all that was found, managed
        }

        /// <summary>Pushback: the towbar brought to the nose wheel and hitched to the tug, locked on the wheel and pumped; the
        /// tug pushes the plane back into the stand's pushback area and stops there; the crew unhooks the towbar and the
        /// player drives the tug and towbar away from the plane.</summary>
        static void Pushback(Character player, Operation operation)
        {
            // The stage may not start at once; up to 300 frames are allowed.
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

        /// <summary>The level's towbar dragged to the plane's nose wheel, locked on the wheel and pumped up; the level's tug driven
        /// up to it and hitched with G, and the plane pushed back until it has stood in the stand's pushback area for two seconds.</summary>
        static void PushBack(Character player, Plane plane, FlightTask planeTask)
        {
            var spot = Object.FindObjectOfType<JalroRen.Airport.ParkingSpot>();
            var towbar = Object.FindObjectOfType<JalroRen.Vehicles.Towbar>();
            DragTowbar(player, towbar, plane.GetFrontWheel());
            player.TeleportPlayer(towbar.transform.TransformPoint(new Vector3(1.5f, 0, -1))); // walked up beside it
            PlayerOnFootTests.UseHandle(player, towbar.GetLockingMechanism()); // locked onto the nose wheel
            var pump = (Component)SceneWiring.Get(towbar, "pumpInteraction");
            PlayerOnFootTests.LookAt(player, pump.GetComponent<Collider>().bounds.center);
            Assert.Same(pump, SceneWiring.Get(player, "interactable"));
            UnityEngine.InputSystem.InputSystem.Press("<Mouse>/leftButton"); // the pump's handle worked while the button is held
            Assert.True(Engine.RunUntil(() => towbar.GetPushbackPomp().AchievedMaxLevel(), 250));
            UnityEngine.InputSystem.InputSystem.Release("<Mouse>/leftButton");
            var tug = GameObject.Find("Tug").GetComponent<JalroRen.Vehicles.VehicleController>();
            VehiclesTests.GetIn(player, tug);
            Tap("<Keyboard>/i");
            Engine.RunFrames(30);
            var hitch = tug.transform.Find("Hitch");
            var end = towbar.transform.Find("AttachmentPoint");
            var physics = tug.GetComponent<NWH.VehiclePhysics2.VehicleController>();
            Assert.True(Engine.RunUntil(() => // forward at a walking pace (the tug faces the plane's nose) up to the towbar's end
            {
                // The throttle is pressed only below a speed of 2 and let go above, so the speed
                // hovers near 2 as the hitch closes in.
                if (physics.Speed < 2f) UnityEngine.InputSystem.InputSystem.Press("<Keyboard>/w"); else UnityEngine.InputSystem.InputSystem.Release("<Keyboard>/w");
                // Within 0.9 m the hitch counts as at the towbar's end.
                return Vector3.Distance(hitch.position, end.position) < 0.9f;
            }, 1500));
            UnityEngine.InputSystem.InputSystem.Release("<Keyboard>/w");
            // The handbrake held first, so the tug stands still when G hitches it.
            PlayerOnFootTests.Hold("<Keyboard>/space", 10);
            PlayerOnFootTests.Hold("<Keyboard>/g", 1); // hitched
            Assert.Same(towbar, plane.GetConnectedTowbar());
            UnityEngine.InputSystem.InputSystem.Press("<Keyboard>/w"); // forward: the tug faces the plane's nose
            // 53 m behind the stand along z: 3 m past the area's near edge at 50 m, well short of
            // 70.
            Assert.True(Engine.RunUntil(() => plane.GetMoving().position.z < spot.transform.position.z - 53, 1500)); // the area lies 50 to 70 m behind the stand
            UnityEngine.InputSystem.InputSystem.Release("<Keyboard>/w");
            UnityEngine.InputSystem.InputSystem.Press("<Keyboard>/space"); // the handbrake
            // The handbrake stays on until the plane's row completes after its two seconds in the
            // area.
            Assert.True(Engine.RunUntil(() => planeTask.State == FlightTask.TaskState.Completed, 300)); // stopped in the area for two seconds
            UnityEngine.InputSystem.InputSystem.Release("<Keyboard>/space");
        }

        /// <summary>The towbar dragged by the grip at its plane end, the mouse button held on it: turned with the arrow key
        /// until that end points at the nose wheel, pulled onto the wheel as the player walks backwards looking at the grip, and
        /// turned back in line with the plane.</summary>
        static void DragTowbar(Character player, JalroRen.Vehicles.Towbar towbar, Transform noseWheel)
        {
            var wheel = noseWheel.position;
            var grip = (Component)SceneWiring.Get(towbar, "backDrag");
            // Scaling by (1, 0, 1) zeroes y, so the player stands on the ground 1.2 m behind the
            // grip.
            player.TeleportPlayer(Vector3.Scale(grip.transform.position - towbar.transform.forward * 1.2f, new Vector3(1, 0, 1))); // walked up behind it
            PlayerOnFootTests.LookAt(player, grip.GetComponent<Collider>().bounds.center);
            Assert.Same(grip, SceneWiring.Get(player, "interactable"));
            UnityEngine.InputSystem.InputSystem.Press("<Mouse>/leftButton");
            UnityEngine.InputSystem.InputSystem.Press("<Keyboard>/rightArrow");
            // The cross product's y is the distance to the wheel times the sine of the angle
            // between them, so at 10 m the towbar is within about 0.29 degrees.
            Assert.True(Engine.RunUntil(() => Mathf.Abs(Vector3.Cross(towbar.transform.forward, wheel - towbar.transform.position).y) < 0.05f, 1500));
            UnityEngine.InputSystem.InputSystem.Release("<Keyboard>/rightArrow");
            // The frame time in use is kept and put back after the pull.
            var frame = Engine.FrameTime;
            Engine.FrameTime = 0.02f; // the walk in step with the grip
            player.TeleportPlayer(Vector3.Scale(grip.transform.position - towbar.transform.forward * 1.2f, new Vector3(1, 0, 1))); // walked round behind it
            // The look 0.25 m behind the grip along the towbar.
            PlayerOnFootTests.LookAt(player, grip.transform.position - towbar.transform.forward * 0.25f);
            UnityEngine.InputSystem.InputSystem.Press("<Keyboard>/s");
            // The wheel must lie more than 0.75 m ahead of the grip along the towbar before the
            // pull stops.
            Assert.True(Engine.RunUntil(() => Vector3.Dot(wheel - grip.transform.position, towbar.transform.forward) > 0.75f, 1000)); // its end past the wheel
            UnityEngine.InputSystem.InputSystem.Release("<Keyboard>/s");
            Engine.FrameTime = frame;
            PlayerOnFootTests.LookAt(player, grip.transform.position);
            UnityEngine.InputSystem.InputSystem.Press("<Keyboard>/leftArrow");
            // Within half a degree of the nose wheel's heading.
            Assert.True(Engine.RunUntil(() => Vector3.Angle(towbar.transform.forward, noseWheel.forward) < 0.5f, 1500));
            UnityEngine.InputSystem.InputSystem.Release("<Keyboard>/leftArrow");
            UnityEngine.InputSystem.InputSystem.Release("<Mouse>/leftButton");
        }

        /// <summary>The departure: the plane taxies to runway 19 and departs by itself; the flight's tasks all done, the end
        /// screen opens, and the plane is released.</summary>
        static void Departure(Character player, Operation operation)
        {
            // Up to 1800 frames each for the end screen to open and then for the release stage to
            // finish.
            var endScreen = SceneWiring.Get(UIManager.Instance, "endGameScreen");
            Assert.True(Engine.RunUntil(() => ((UIPanel)SceneWiring.Get(endScreen, "uiPanel")).IsOpen, 1800));
            // OperationStages is static, and Single fails unless it holds exactly one release
            // stage.
            Assert.True(Engine.RunUntil(() => ScenarioSystem.OperationStages.OfType<OperationStage_ReleasePlane>().Single().IsCompleted, 1800));
        }
    }
}
