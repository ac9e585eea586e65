// The level's vehicles the player drives, as their prefabs hold them: the baggage tractor with its two carts behind it
// (each hitch's attach and detach events wired to its vehicle's Register/UnregisterVehicleAttachmentBack, a lever on
// each to hitch and unhitch), and the follow-me car (getting in and out wired to FollowMeVehicle.Enter/Exit). Each
// driven vehicle keeps to the playable area (VehiclePlayableAreaController), and its lamps follow its lights.
using JalroRen;
using JalroRen.Interactions;
using NWH.VehiclePhysics2.Modules.Trailer;
using UnityEngine;
using UnityEngine.Events;
using static SceneWiring;
using VehicleController = JalroRen.Vehicles.VehicleController;

public static partial class Scenes
{
    const int ObstacleLayer = 9;

    static partial void Vehicles(GameObject logic, GameObject stand)
    {
        foreach (var vehicle in new[] { DrivenVehicle("BaggageTractor", logic.transform, new Vector3(-20, 0, -40)),
            Cart("BaggageCart1", logic.transform, new Vector3(-20, 0, -44)), Cart("BaggageCart2", logic.transform, new Vector3(-20, 0, -48)) })
            Hitch(vehicle).gameObject.ChildActive();

        var car = DrivenVehicle("FollowMeCar", logic.transform, new Vector3(-300, 0, -20), "FollowMeVehicle");
        var interaction = car.GetComponent<Interaction>();
        interaction.OnInteractionStart.AddPersistentListener(car.GetComponent<FollowMeVehicle>().Enter);
        interaction.OnInteractionEnd.AddPersistentListener(car.GetComponent<FollowMeVehicle>().Exit);
        car.gameObject.ChildActive();
    }

    /// <summary>NWH's vehicle with the game's controller (and the given parts), its doors, exit point, two cameras, lamps
    /// and the playable area's check; inactive until the caller has added its own parts.</summary>
    static VehicleController DrivenVehicle(string name, Transform parent, Vector3 position, params string[] parts)
    {
        var go = Make(name, parent);
        go.transform.position = position;
        go.AddComponent<Rigidbody>();
        var physics = go.AddComponent<NWH.VehiclePhysics2.VehicleController>();
        Fill(go.AddComponent<JalroRen.Vehicles.NWH_VehicleControllerAddon>());
        var interaction = go.AddComponent<Interaction>();
        foreach (var part in parts) Fill(go.Add(part), 3, "guidedPlane"); // the plane it guides is the scenario's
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
        var exitCheck = exit.AddComponent<JalroRen.Conditions.Condition_SphereCast>();
        Set(Set(Set(exitCheck, "inverted", true), "range", 0.5f), "layerMask", (LayerMask)(1 << ObstacleLayer)); // free when nothing stands there
        Set(vehicle, "ExitPointDriver", exit.transform);
        Fill(vehicle, 3, "driverParent", "passengerParent", "wipers", "mirrors", "teleportPoint", "trailerHitchModuleFront", "trailerHitchModuleBack");
        Set(vehicle.GetVehicleAudio(), "go_vehicleController", go);
        Lamps(vehicle);
        interaction.OnInteractionStart.AddPersistentListener(vehicle.EnterVehicle);
        interaction.OnInteractionEnd.AddPersistentListener(vehicle.ExitVehicle);
        go.AddComponent<BoxCollider>();
        Set(Set(go.AddComponent<VehiclePlayableAreaController>(), "vehicleController", vehicle), "vehicleControllerPhysics", physics);
        return vehicle;
    }

    /// <summary>A baggage cart: a trailer at its front, its own hitch behind, lamps that follow the tractor's lights; no seats.</summary>
    static VehicleController Cart(string name, Transform parent, Vector3 position)
    {
        var go = Make(name, parent);
        go.transform.position = position;
        go.AddComponent<Rigidbody>();
        go.AddComponent<NWH.VehiclePhysics2.VehicleController>();
        Fill(go.AddComponent<JalroRen.Vehicles.NWH_VehicleControllerAddon>());
        go.AddComponent<TrailerModuleWrapper>().module.attachmentPoint = Point(go.transform, "Drawbar", 2f);
        var cart = go.AddComponent<VehicleController>();
        Fill(cart, 3, "driverParent", "passengerParent", "wipers", "mirrors", "teleportPoint", "doorInteraction", "passengerDoorInteraction",
            "ExitPointDriver", "ExitPointPassenger", "trailerHitchModuleFront", "trailerHitchModuleBack");
        Set(cart.GetVehicleAudio(), "go_vehicleController", go);
        Lamps(cart);
        return cart;
    }

    /// <summary>The vehicle's hitch behind it, wired to its controller, and the lever the player hitches and unhitches with.</summary>
    static VehicleController Hitch(VehicleController vehicle)
    {
        var hitch = vehicle.gameObject.AddComponent<TrailerHitchModuleWrapper>();
        hitch.module.attachmentPoint = Point(vehicle.transform, "Hitch", -2f);
        hitch.module.onTrailerAttach.AddPersistentListener(vehicle.RegisterVehicleAttachmentBack);
        hitch.module.onTrailerDetach.AddPersistentListener(vehicle.UnregisterVehicleAttachmentBack);
        Set(vehicle, "trailerHitchModuleBack", hitch);
        var lever = Make("HitchLever", hitch.module.attachmentPoint).ChildActive().AddComponent<ToggleInteraction>();
        lever.gameObject.AddComponent<BoxCollider>();
        Fill(lever);
        Set(vehicle.GetComponent<JalroRen.Vehicles.NWH_VehicleControllerAddon>(), "attachComponents", new[] {
            (VehicleAttachComponent)New(typeof(VehicleAttachComponent), "interaction", lever, "trailerAttach", hitch.module.attachmentPoint, "trailerHitch", hitch) });
        return vehicle;
    }

    static Transform Point(Transform vehicle, string name, float z)
    {
        var point = Make(name, vehicle).ChildActive().transform;
        point.localPosition = new Vector3(0, 0, z);
        return point;
    }

    /// <summary>The vehicle's lamps, lit and put out by its lights' events.</summary>
    static void Lamps(VehicleController vehicle)
    {
        var lamps = Make("Lamps", vehicle.transform);
        lamps.AddComponent<Light>();
        ((UnityEvent)Get(Get(vehicle, "lightsToggleOn"), "toDo")).AddPersistentListener<bool>(lamps.SetActive, true);
        ((UnityEvent)Get(Get(vehicle, "lightsToggleOff"), "toDo")).AddPersistentListener<bool>(lamps.SetActive, false);
    }
}
