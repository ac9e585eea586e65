// The stand's equipment, part 1: the plane prefab's doors, engines, movement and service areas; at stand 1 the fuel
// truck, the GPU, the chocks box, the cones, the stairs car, the catering car and the jetway; the scene's vehicle input
// providers and Updater; the catering NPC the EntityManager hands out.
using System.Collections.Generic;
using JalroRen;
using JalroRen.Vehicles;
using UnityEngine;
using static SceneWiring;

public static partial class Scenes
{

    /// <summary>The plane prefab's parts: doors, engines, its root moved along its path at the speed its curve gives
    /// by height, the cistern's park area at its right wing, the catering path, the bypass pin, the APU's start time.</summary>
    static partial void PlaneEquipment(Component component)
    {
        var plane = (Plane)component;
        var movement = (VehicleMovement)Get(plane, "vehicleMovement");
        Set(movement, "movingObject", plane.transform);
        Set(movement, "speed", new AnimationCurve(new Keyframe(0, 10), new Keyframe(150, 70)));
        var doors = new List<PlaneDoor>();
        foreach (var (place, at) in new[] { (Enums.DoorPlace.LeftFront, new Vector3(-2, 3, 14)), (Enums.DoorPlace.RightFront, new Vector3(2, 3, 14)),
            (Enums.DoorPlace.LeftBack, new Vector3(-2, 3, -14)), (Enums.DoorPlace.RightBack, new Vector3(2, 3, -14)) })
        {
            var door = Set(Make<PlaneDoor>(place + "Door", plane.transform), "doorPlace", place);
            door.transform.localPosition = at;
            var handle = Make<ToggleInteraction>("Handle", door.transform);
            handle.gameObject.AddComponent<BoxCollider>();
            Set(door, "interaction", handle);
            Fill(door).gameObject.SetActive(true);
            handle.gameObject.SetActive(true);
            doors.Add(door);
        }
        Set(plane, "planeDoors", doors);
        var engines = new List<PlaneEngine>();
        foreach (var side in new[] { "LeftEngine", "RightEngine" }) // each spools up in 15 s, down in 10 s
            engines.Add(Set(Set(Fill(Make(side, plane.transform).ChildActive().AddComponent<PlaneEngine>()), "waitTimeAfterEngineActivation", 15f), "waitTimeAfterEngineDeactivation", 10f));
        Set(plane, "engines", engines);
        // the cistern parks beside the right wing: an 8 x 20 m area (its polygon's corners, read when the area starts)
        var park = plane.CisternParkArea;
        park.transform.localPosition = new Vector3(12, 0, 0);
        var polygon = ((Component)Get(park, "polygon")).transform;
        foreach (var corner in new[] { new Vector3(-4, 0, -10), new Vector3(4, 0, -10), new Vector3(4, 0, 10), new Vector3(-4, 0, 10) })
            Make("Corner", polygon).ChildActive().transform.position = park.transform.position + corner;
        park.gameObject.SetActive(false); // shown while refuelling
        var path = new List<Transform>();
        foreach (var z in new[] { 0f, 2f, 4f }) { var point = Make("CateringPathPoint", plane.transform).ChildActive().transform; point.localPosition = new Vector3(2, 3, 10 + z); path.Add(point); }
        Set(plane, "cateringCasePathMovementPoints", path.ToArray());
        ((Component)Get(plane, "bypassPinInteraction")).gameObject.AddComponent<BoxCollider>();
        Set(Get(plane, "planeAudio"), "APUActivationTime", 5f);
        Set(Get(plane, "planeAudio"), "engineEvents", new[] { EngineSound("Left"), EngineSound("Right") });
    }

    static FmodEvent EngineSound(string side) => (FmodEvent)New(typeof(FmodEvent), "eventReference", new FMODUnity.EventReference { Path = "event:/Plane/Engine" + side });

    /// <summary>The stand's equipment parked at stand 1 and what drives the level's vehicles.</summary>
    static partial void StandEquipment(GameObject logic, GameObject stand)
    {
        var input = Make("VehicleInput", logic.transform).ChildActive();
        input.AddComponent<NWH.VehiclePhysics2.Input.InputSystemVehicleInputProvider>();
        input.AddComponent<NWH.VehiclePhysics2.Input.SteeringWheelInputProvider>();
        Make<Updater>("Updater", logic.transform).gameObject.SetActive(true);
        FuelTruck(stand.transform, new Vector3(12, 0, -30));
    }

    /// <summary>A ground vehicle: NWH's vehicle with the game's controller, its door (entering and leaving), exit point
    /// and two cameras, parked at a place near the stand.</summary>
    static GameObject GroundVehicle(string name, Transform stand, Vector3 at)
    {
        var go = Make(name, stand);
        go.transform.localPosition = at;
        go.AddComponent<Rigidbody>();
        go.AddComponent<NWH.VehiclePhysics2.VehicleController>();
        go.AddComponent<NWH_VehicleControllerAddon>();
        var interaction = go.AddComponent<JalroRen.Interactions.Interaction>();
        var vehicle = go.AddComponent<VehicleController>();
        var cameras = Make<VehicleCameraContainer>("Cameras", go.transform);
        var cabin = Fill(Make<VehicleCamera>("Cabin", cameras.transform));
        var outside = Fill(Set(Make<VehicleCamera>("Outside", cameras.transform), "IsThirdPersonCam", true));
        Set(cabin, "nextCamera", outside);
        Set(outside, "nextCamera", cabin);
        Set(cameras, "driverCameras", new[] { cabin, outside });
        cameras.gameObject.SetActive(true);
        Set(vehicle, "CameraContainer", cameras);
        var exit = Make("ExitPoint", go.transform).ChildActive();
        exit.transform.localPosition = new Vector3(-2, 0, 0);
        Set(Set(exit.AddComponent<JalroRen.Conditions.Condition_SphereCast>(), "inverted", true), "range", 0.5f); // free when nothing stands there
        Set(vehicle, "ExitPointDriver", exit.transform);
        Fill(vehicle, 3, "driverParent", "passengerParent", "wipers", "mirrors", "teleportPoint");
        Set(vehicle.GetVehicleAudio(), "go_vehicleController", go);
        interaction.OnInteractionStart.AddPersistentListener(vehicle.EnterVehicle);
        interaction.OnInteractionEnd.AddPersistentListener(vehicle.ExitVehicle);
        return go;
    }

    /// <summary>The fuel truck: its cistern (four corners that must stand in the plane's park area) with the pump switch
    /// on its side panel, the fuel hose and the grounding cable, each head resting at its start point on the truck.</summary>
    static Truck FuelTruck(Transform stand, Vector3 at)
    {
        var go = GroundVehicle("FuelTruck", stand, at);
        var cistern = go.AddComponent<Cistern>();
        cistern.enabled = false; // runs while the pump does
        var corners = new List<Transform>();
        foreach (var corner in new[] { new Vector3(-1.2f, 0, -4), new Vector3(1.2f, 0, -4), new Vector3(1.2f, 0, 4), new Vector3(-1.2f, 0, 4) })
        {
            var point = Make("ParkingSpotControlPoint", go.transform).ChildActive().transform;
            point.localPosition = corner;
            corners.Add(point);
        }
        Set(cistern, "ParkingSpotControlPoints", corners.ToArray());
        Set(cistern, "rb", go.GetComponent<Rigidbody>());
        var truck = go.AddComponent<Truck>();
        foreach (var (rope, type) in new[] { ("ropeHead", typeof(JalroRen.Ropes.FuelRope)), ("groundingRopeHead", typeof(JalroRen.Ropes.GroundingRope)) })
        {
            var start = Make(rope + "StartPoint", go.transform).ChildActive().transform;
            start.localPosition = new Vector3(1.3f, 1, rope == "ropeHead" ? -1 : -2);
            var head = Make(rope, go.transform).ChildActive();
            head.transform.localPosition = start.localPosition;
            Set(truck, rope, Set(head.AddComponent(type), "headStartPoint", start));
        }
        Set(Get(truck, "ropeHead"), "cistern", cistern);
        Fill(cistern);
        Fill(truck);
        ((Component)Get(truck, "panelInteraction")).gameObject.AddComponent<BoxCollider>();
        cistern.CisternPanel.transform.SetParent(((Component)Get(truck, "fuelPanel")).transform, false); // the pump switch, inside the side door
        cistern.CisternPanel.gameObject.AddComponent<BoxCollider>();
        Set(Get(truck, "carDashboard"), "dashboardControl", DashboardControl.Doors);
        go.SetActive(true);
        return truck;
    }
}
