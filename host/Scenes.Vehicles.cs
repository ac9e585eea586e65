// What the level's vehicles (placed with the turnaround's equipment) hold for driving, as their prefabs do: the baggage
// tractor's and each cart's hitch with its attach and detach events wired to the vehicle's Register/UnregisterVehicleAttachmentBack
// and a lever to hitch and unhitch, the carts' own controller and lamps (the tractor's engine and lights reach them), the
// follow-me car's getting in and out wired to FollowMeVehicle.Enter/Exit, and each driven vehicle's playable area check.
using System.Linq;
using NWH.VehiclePhysics2.Modules.Trailer;
using UnityEngine;
using UnityEngine.Events;
using static SceneWiring;
using VehicleController = JalroRen.Vehicles.VehicleController;

public static partial class Scenes
{
    static partial void Vehicles(GameObject logic, GameObject stand)
    {
        var tractor = logic.transform.Find("BaggageTractor").GetComponent<VehicleController>();
        var carts = logic.GetComponentsInChildren<LuggageTrailer>(true).OrderBy(c => Vector3.Distance(c.transform.position, tractor.transform.position));
        foreach (var vehicle in new[] { tractor }.Concat(carts.Select(Cart)))
            Lamps(Hitch(vehicle));

        var car = logic.transform.Find("FollowMe").GetComponent<VehicleController>();
        var interaction = car.GetComponent<JalroRen.Interactions.Interaction>();
        interaction.OnInteractionStart.AddPersistentListener(car.GetComponent<FollowMeVehicle>().Enter);
        interaction.OnInteractionEnd.AddPersistentListener(car.GetComponent<FollowMeVehicle>().Exit);
        foreach (var driven in logic.GetComponentsInChildren<JalroRen.Interactions.Interaction>(true).Select(i => i.GetComponent<VehicleController>()).Where(v => v != null))
            KeepInPlayableArea(driven);
    }

    /// <summary>A cart's controller (no seats) and NWH's addon that holds its lever.</summary>
    static VehicleController Cart(LuggageTrailer trailer)
    {
        var go = trailer.gameObject;
        Fill(go.AddComponent<JalroRen.Vehicles.NWH_VehicleControllerAddon>());
        var cart = go.AddComponent<VehicleController>();
        Fill(cart, 3, "driverParent", "passengerParent", "wipers", "mirrors", "teleportPoint", "doorInteraction", "passengerDoorInteraction",
            "ExitPointDriver", "ExitPointPassenger", "trailerHitchModuleFront", "trailerHitchModuleBack", "attachedVehicleFront", "attachedVehicleBack");
        Set(cart.GetVehicleAudio(), "go_vehicleController", go);
        FmodEvents(cart.GetVehicleAudio());
        return cart;
    }

    /// <summary>The vehicle's hitch behind it (a cart gets one), wired to its controller, and the lever the player hitches and unhitches with.</summary>
    static VehicleController Hitch(VehicleController vehicle)
    {
        var hitch = vehicle.GetComponent<TrailerHitchModuleWrapper>() ?? vehicle.gameObject.AddComponent<TrailerHitchModuleWrapper>();
        if (hitch.module.attachmentPoint == null)
        {
            hitch.module.attachmentPoint = Make("Hitch", vehicle.transform).ChildActive().transform;
            hitch.module.attachmentPoint.localPosition = new Vector3(0, 0, -2);
        }
        hitch.module.onTrailerAttach.AddPersistentListener(vehicle.RegisterVehicleAttachmentBack);
        hitch.module.onTrailerDetach.AddPersistentListener(vehicle.UnregisterVehicleAttachmentBack);
        Set(vehicle, "trailerHitchModuleBack", hitch);
        var lever = Make("HitchLever", hitch.module.attachmentPoint).ChildActive().AddComponent<ToggleInteraction>();
        Set(Fill(Handle(lever, new Vector3(0, 0.6f, 0), new Vector3(0.4f, 0.4f, 0.4f), Enums.PopUpText.PRESS_F_TO_ATTACH)), "closeText", Enums.PopUpText.PRESS_F_TO_DETACH);
        Set(vehicle.GetComponent<JalroRen.Vehicles.NWH_VehicleControllerAddon>(), "attachComponents", new[] {
            (VehicleAttachComponent)New(typeof(VehicleAttachComponent), "interaction", lever, "trailerAttach", hitch.module.attachmentPoint, "trailerHitch", hitch) });
        return vehicle;
    }

    /// <summary>The vehicle's lamps, lit and put out by its lights' events.</summary>
    static void Lamps(VehicleController vehicle)
    {
        var lamps = Make("Lamps", vehicle.transform);
        lamps.AddComponent<Light>();
        ((UnityEvent)Get(Get(vehicle, "lightsToggleOn"), "toDo")).AddPersistentListener<bool>(lamps.SetActive, true);
        ((UnityEvent)Get(Get(vehicle, "lightsToggleOff"), "toDo")).AddPersistentListener<bool>(lamps.SetActive, false);
    }

    /// <summary>The body the playable area's volumes meet, and the check that warns and puts the vehicle back.</summary>
    static void KeepInPlayableArea(VehicleController vehicle)
    {
        if (vehicle.GetComponent<Collider>() == null) vehicle.gameObject.AddComponent<BoxCollider>();
        Set(Set(vehicle.gameObject.AddComponent<VehiclePlayableAreaController>(), "vehicleController", vehicle),
            "vehicleControllerPhysics", vehicle.GetComponent<NWH.VehiclePhysics2.VehicleController>());
    }
}
