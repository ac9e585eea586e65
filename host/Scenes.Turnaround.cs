// The stand's turnaround equipment, part 2: the plane's holds, passenger and pushback places and walkaround; the
// passengers, their gate and bus; the belt loader, baggage tractor and carts; the tug and towbar; the follow-me car;
// the terminal's luggage room and crowd; the passengers' and pushback crew's prefabs.
using System.Collections.Generic;
using System.Linq;
using JalroRen.Airport;
using JalroRen.Graphics;
using JalroRen.Graphics.Simulation;
using JalroRen.Interactions;
using JalroRen;
using JalroRen.Vehicles;
using UnityEngine;
using static SceneWiring;

public static partial class Scenes
{

    /// <summary>A check area of the given size that admits the given objects.</summary>
    public static CheckArea Area(string name, Transform parent, Vector3 size, params Enums.AreaObject[] allowed)
    {
        var area = Make<CheckArea>(name, parent);
        Set(area, "colliderSize", size);
        Set(area, "allowedObjects", new List<Enums.AreaObject>(allowed));
        area.gameObject.SetActive(true);
        return area;
    }

    /// <summary>The marker of an object that the check areas find.</summary>
    public static CheckObject Marker(MonoBehaviour owner, Enums.AreaObject areaObject, string name = "Check")
    {
        var check = Make<CheckObject>(name, owner.transform);
        check.gameObject.layer = CheckLayer; // with the BoxCollider a CheckObject requires
        check.SetAreaObject(areaObject);
        check.SetOwner(owner);
        check.gameObject.SetActive(true);
        return check;
    }

    static Transform Place(string name, Transform parent, Vector3 position)
    {
        var place = Make(name, parent).ChildActive().transform;
        place.localPosition = position;
        return place;
    }

    /// <summary>The point behind stand 1 that the plane is pushed back to, on its way to the departure runway.</summary>
    static Component PushbackPoint(Transform stand)
    {
        var point = Make<JalroRen.PathsTool.Point>("PushbackPoint", stand);
        point.transform.localPosition = new Vector3(0, 0, -60);
        point.gameObject.SetActive(true);
        return point;
    }

    /// <summary>The plane's front and rear holds with two luggage slots each, its passenger door area, the places of the
    /// pushback crew and the pushback physics it takes on the tug; its walkaround items come with Fill.</summary>
    static partial void PlaneTurnaround(Component component)
    {
        var plane = (Plane)component;
        var holds = new List<Cargo>();
        foreach (var place in new[] { Enums.CargoPlace.Front, Enums.CargoPlace.Back })
        {
            // the hold's door on the fuselage's right side, its sill 1.2 m above the apron; the hold's floor inside it
            var cargo = Make<CargoBoeing>(place + "Cargo", plane.transform);
            cargo.transform.localPosition = new Vector3(2, 1.2f, place == Enums.CargoPlace.Front ? 8 : -10);
            cargo.gameObject.AddComponent<MeshCollider>(); // the closed door
            Set(cargo, "cargoPlace", place);
            Box(Make("Floor", cargo.transform).ChildActive(), new Vector3(1.6f, 0.1f, 3), new Vector3(-0.8f, -0.05f, 0)); // what the bags put in lie on
            var drop = Area("DropArea", cargo.transform, new Vector3(2.5f, 1.2f, 3), Enums.AreaObject.Luggage); // the bags lying inside
            drop.transform.localPosition = new Vector3(-0.75f, 0.6f, 0);
            Set(cargo, "luggageDropArea", drop);
            Set(cargo, "luggageSpawnSlots", new List<LuggagePreview> { new LuggagePreview(Place("Slot1", cargo.transform, new Vector3(-0.6f, 0, 0.6f))), new LuggagePreview(Place("Slot2", cargo.transform, new Vector3(-0.6f, 0, -0.6f))) });
            var attachment = Box(Make("AttachmentArea", cargo.transform).ChildActive(), new Vector3(2, 2.4f, 3), new Vector3(1, 0, 0)); // before the door, where the belt's top end stands
            attachment.isTrigger = true;
            Set(cargo, "attachmentArea", attachment);
            var door = Handle(Fill(Make<ToggleInteraction>("CargoDoor", cargo.transform)), new Vector3(0.05f, 1.3f, -0.85f), new Vector3(0.1f, 0.3f, 0.2f), Enums.PopUpText.PRESS_F_TO_OPEN); // its latch at the opening's top aft corner, above the bags
            Set(cargo, "cargoDoor", Set(door, "closeText", Enums.PopUpText.PRESS_F_TO_CLOSE));
            door.gameObject.SetActive(true);
            Fill(cargo).gameObject.SetActive(true);
            holds.Add(cargo);
        }
        Set(plane, "cargos", holds.ToArray());
        var despawn = Area("PassengerDespawnArea", plane.transform, new Vector3(2, 4, 2), Enums.AreaObject.Passenger);
        despawn.transform.localPosition = new Vector3(-3, 0, 12);
        Set(plane, "passengerDespawnArea", despawn);
        Set(plane, "passengerDespawnPoint", despawn.transform);
        Set(plane, "passengerSpawnPoint", Place("PassengerSpawnPoint", plane.transform, new Vector3(-3, 0, 12)));
        Set(plane, "pushbackPlaces", new List<PushbackPlace>
        {
            (PushbackPlace)New(typeof(PushbackPlace), "state", Enums.PushbackState.Supervisor, "place", Place("Supervisor", plane.transform, new Vector3(-4, 0, 16))),
            (PushbackPlace)New(typeof(PushbackPlace), "state", Enums.PushbackState.LeftWingwalker, "place", Place("LeftWingwalker", plane.transform, new Vector3(-16, 0, 0))),
            (PushbackPlace)New(typeof(PushbackPlace), "state", Enums.PushbackState.RightWingwalker, "place", Place("RightWingwalker", plane.transform, new Vector3(16, 0, 0))),
        }.Concat(SupervisorPlaces(plane.transform)).ToList());
        VehicleFreeArea(plane);
        var prefabs = plane.transform.Find("Prefabs") ?? Make("Prefabs", plane.transform).transform;
        var physics = Make<PlanePushbackPhysics>("PlanePushbackPhysics", prefabs);
        physics.gameObject.AddComponent<Rigidbody>();
        physics.gameObject.AddComponent<NWH.VehiclePhysics2.VehicleController>();
        physics.gameObject.AddComponent<NWH.VehiclePhysics2.Modules.Trailer.TrailerModuleWrapper>(); // attached at its origin: its copies share the prefab's module, whose own point would stay with the prefab
        Fill(physics).gameObject.SetActive(true);
        plane.pushbackPhysicsPrefab = physics.gameObject;
        var towbarConnect = (CheckArea)Get(plane, "towbarConnect");
        Set(towbarConnect, "colliderSize", new Vector3(3, 3, 3));
        towbarConnect.AddAllowed(Enums.AreaObject.TowbarConnect);
        Marker(plane, Enums.AreaObject.Plane, "PlaneCheck");
        var items = new List<WalkaroundItem>();
        // each item's handle where its part stands above it: the nose wheel, the engines under the wings, the tail cone
        foreach (var (name, at, height, size) in new[] { ("NoseWheel", new Vector3(0, 0, 14), 0.6f, new Vector3(0.8f, 1.2f, 1.2f)), ("LeftEngine", new Vector3(-6, 0, 2), 1.5f, new Vector3(2, 2, 3)),
            ("RightEngine", new Vector3(6, 0, 2), 1.5f, new Vector3(2, 2, 3)), ("Tail", new Vector3(0, 0, -18), 2.5f, new Vector3(1.5f, 1.5f, 2)) })
        {
            var item = Make<WalkaroundItem>("Walkaround" + name, plane.transform);
            item.transform.localPosition = at;
            var interaction = Make<SingleInteraction>("Interaction", item.transform); // what the player aims at and holds the mouse button on
            Set(item, "interaction", Fill(Handle(interaction, new Vector3(0, height, 0), size, Enums.PopUpText.HOLD_LMB_TO_USE)));
            interaction.gameObject.SetActive(true);
            items.Add(Fill(item));
            item.gameObject.SetActive(true);
        }
        Set(Get(plane, "walkaround"), "itemsToCheck", items);
        Set(Get(plane, "walkaround"), "holdingTime", 1f);
        // litter that may lie under the plane when the walkaround starts, and the doors it may find open
        var litter = typeof(Walkaround).GetNestedType("RandomPickableItem", System.Reflection.BindingFlags.NonPublic);
        Set(Get(plane, "walkaround"), "pickableItems", new[] { (Enums.Prefab.WalkaroundGloves0, new Vector3(-2, 0, 6)), (Enums.Prefab.WalkaroundGloves1, new Vector3(2, 0, -6)), (Enums.Prefab.WalkaroundHeadphones, new Vector3(-2, 0, -12)) }
            .Select(l => New(litter, "prefabName", l.Item1, "spawnPoint", Place(l.Item1 + "Point", plane.transform, l.Item2), "likelihood", 0.5f)).ToList());
        var random = typeof(Walkaround).GetNestedType("RandomAction", System.Reflection.BindingFlags.NonPublic);
        Set(Get(plane, "walkaround"), "randomActions", new[] { Enums.WalkaroundRandomEvents.CargoDoorOpening, Enums.WalkaroundRandomEvents.FuelPanelOpening }
            .Select(e => New(random, "eventName", e, "likelihood", 0.5f)).ToList());
    }

    /// <summary>The stand's passengers (manager and gate, bus stops at both ends), its pushback area, the belt loader,
    /// the baggage tractor with two carts, the tug with its towbar, the bus and the follow-me car, parked.</summary>
    static partial void TurnaroundEquipment(GameObject logic, GameObject stand)
    {
        var spot = stand.GetComponent<ParkingSpot>();
        var passengers = Make<PassengerManager>("PassengerManager", logic.transform);
        var gate = Make<PassengerGate>("Gate1", logic.transform);
        gate.transform.position = new Vector3(-150, 0, -60);
        Set(gate, "busArea", Area("BusArea", gate.transform, new Vector3(8, 4, 16), Enums.AreaObject.Cobus));
        ((Component)Get(gate, "busArea")).transform.localPosition = new Vector3(8, 0, 4); // beside the gate's door
        Set(gate, "spawnPoint", Place("SpawnPoint", gate.transform, new Vector3(3, 0, 0)));
        Set(gate, "despawnArea", Area("DespawnArea", gate.transform, new Vector3(2, 4, 2), Enums.AreaObject.Passenger));
        Set(gate, "pointsBeforePlane", new List<Transform> { Place("BeforePlane", gate.transform, new Vector3(0, 0, 4)) });
        Set(gate, "pointsAfterPlane", new List<Transform> { Place("AfterPlane", gate.transform, new Vector3(0, 0, 2)) });
        Fill(gate).gameObject.SetActive(true);
        Set(passengers, "spawnPoints", new List<PassengerGate> { gate });
        Set(passengers, "npcPrefabs", new List<Enums.Prefab> { Enums.Prefab.Passenger01 });
        Set(passengers, "spawnDelay", 0.2f);
        Fill(passengers).gameObject.SetActive(true);
        Set(spot, "busArea", Area("BusArea", stand.transform, new Vector3(8, 4, 16), Enums.AreaObject.Cobus));
        ((Component)Get(spot, "busArea")).transform.localPosition = new Vector3(-20, 0, 10);
        Set(spot, "supervisorSpawn", Place("SupervisorSpawn", stand.transform, new Vector3(-10, 0, 20)));
        Set(spot, "supervisorDespawnArea", Area("SupervisorDespawnArea", stand.transform, new Vector3(2, 4, 2), Enums.AreaObject.Passenger));
        ((Component)Get(spot, "supervisorDespawnArea")).transform.localPosition = new Vector3(-10, 0, 20);
        var back = stand.transform.Find("PushbackPoint").GetComponent<JalroRen.PathsTool.Point>();
        var area = Area("PushbackArea", back.transform, new Vector3(12, 8, 20), Enums.AreaObject.Plane);
        Set(spot, "pushbackAreas", new List<PushbackArea> { (PushbackArea)New(typeof(PushbackArea), "area", area, "visualArea", Make("Visual", area.transform),
            "secondPushbackPoint", back, "automaticPushbackPoint", back) });

        BeltLoader(logic.transform, stand.transform.position + new Vector3(8, 0, 8));
        var tractor = BaggageTractor(logic.transform, stand.transform.position + new Vector3(20, 0, 0));
        for (int i = 0; i < 2; i++) LuggageCart(logic.transform, tractor.transform.position + new Vector3(0, 0, -5 - 5 * i));
        var tug = Drivable("Tug", logic.transform, stand.transform.position + new Vector3(0, 0, 30), 180);
        tug.gameObject.AddComponent<NWH.VehiclePhysics2.Modules.SpeedLimiter.SpeedLimiterModuleWrapper>();
        Marker(tug, Enums.AreaObject.Tug);
        tug.gameObject.AddComponent<NWH.VehiclePhysics2.Modules.Trailer.TrailerHitchModuleWrapper>().module.attachmentPoint = Place("Hitch", tug.transform, new Vector3(0, 0, 3));
        Towbar(logic.transform, stand.transform.position + new Vector3(6, 0, 30));
        ShuttleBus(logic.transform, stand.transform.position + new Vector3(-30, 0, 0));
        var followMe = Drivable("FollowMe", logic.transform, new Vector3(15, 0, -220), 0, false); // by the runway exit, facing the stand
        var car = followMe.gameObject.AddComponent<FollowMeVehicle>();
        foreach (var (side, x) in new[] { ("operationLampsLeftGO", -0.8f), ("operationLampsRightGO", 0.8f) }) // the roof's flashing lamps (O)
        {
            var lamp = Make("OperationLamp", followMe.transform).ChildActive();
            lamp.transform.localPosition = new Vector3(x, 1.8f, 0);
            Set(Fill(Set(lamp.AddComponent<Lamp>(), "lamp", lamp.AddComponent<MeshRenderer>())), "intense", 10f);
            Set(car, side, new[] { lamp });
        }
        Marker(Fill(car, 3, "guidedPlane"), Enums.AreaObject.FollowMe); // the plane's area finds the car's FollowMeVehicle
        foreach (var sign in new[] { "followMeText", "stopText" }) ((Component)Get(car, sign)).gameObject.SetActive(false); // lit only while its sign is on
        followMe.gameObject.SetActive(true);
        // the marshall's place 20 m ahead of the wheel stop, facing the plane led in; across the stand's line the parking line 2 m
        // before the stop (from there the marshall's crossed arms stop the plane) and the finish line 3 m beyond it (it stops at once)
        spot.MarshallStandTransform.localPosition = new Vector3(0, 0, 20);
        spot.MarshallStandTransform.localRotation = Quaternion.Euler(0, 180, 0);
        foreach (var (line, z) in new[] { ("parkingLine", -2f), ("finishLine", 3f) })
            Set((ParkingLine)Get(spot, line), "endPoint", new Vector3(8, 0, 0)).transform.localPosition = new Vector3(-4, 0, z);
    }

    /// <summary>A drivable vehicle parked as the game parks them (frozen until a driver enters): NWH's vehicle with the
    /// game's controller, its door, exit point and cameras.</summary>
    public static JalroRen.Vehicles.VehicleController Drivable(string name, Transform parent, Vector3 at, float heading, bool active = true)
    {
        var go = Make(name, parent);
        go.transform.SetPositionAndRotation(at, Quaternion.Euler(0, heading, 0));
        go.layer = LayerMask.NameToLayer("Obstacles"); // parked, it stands in the way of a driver getting out beside it
        go.AddComponent<Rigidbody>();
        var physics = go.AddComponent<NWH.VehiclePhysics2.VehicleController>();
        go.AddComponent<NWH_VehicleControllerAddon>();
        var interaction = go.AddComponent<Interaction>();
        var vehicle = go.AddComponent<JalroRen.Vehicles.VehicleController>();
        var cameras = Make<VehicleCameraContainer>("Cameras", go.transform);
        var cabin = Fill(Make<VehicleCamera>("Cabin", cameras.transform));
        var outside = Fill(Set(Make<VehicleCamera>("Outside", cameras.transform), "IsThirdPersonCam", true));
        Set(cabin, "nextCamera", outside);
        Set(outside, "nextCamera", cabin);
        Set(cameras, "driverCameras", new VehicleCamera[] { cabin, outside });
        cameras.gameObject.SetActive(true);
        Set(vehicle, "CameraContainer", cameras);
        Set(vehicle, "ExitPointDriver", Place("ExitPoint", go.transform, new Vector3(-2, 0, 0)));
        Set(Set(Set(((Transform)Get(vehicle, "ExitPointDriver")).gameObject.AddComponent<JalroRen.Conditions.Condition_SphereCast>(), "inverted", true), "range", 0.5f), "layerMask", (LayerMask)LayerMask.GetMask("Obstacles")); // free when nothing stands there
        Set(vehicle, "ExitPointPassenger", Place("PassengerExitPoint", go.transform, new Vector3(2, 0, 0))); // beside the passenger's door
        Set(Set(Set(((Transform)Get(vehicle, "ExitPointPassenger")).gameObject.AddComponent<JalroRen.Conditions.Condition_SphereCast>(), "inverted", true), "range", 0.5f), "layerMask", (LayerMask)LayerMask.GetMask("Obstacles"));
        // the tablet brought up in the cab, ahead of the driver, and the camera that looks at it (off until Tab)
        Set(vehicle, "tabletTransform", Place("TabletPoint", go.transform, new Vector3(0, 1.5f, 1)));
        var tabletCamera = VirtualCamera("TabletCamera", go.transform, null, 11);
        tabletCamera.transform.localPosition = new Vector3(0, 1.6f, 0.6f);
        tabletCamera.enabled = false;
        Set(vehicle, "tabletCamera", tabletCamera.gameObject);
        Set(vehicle, "wipers", Wipers(go.transform));
        Fill(vehicle, 3, "driverParent", "passengerParent", "mirrors", "teleportPoint", "attachedVehicleFront", "attachedVehicleBack");
        Handle((SingleInteraction)Get(vehicle, "doorInteraction"), new Vector3(-1, 1, 0.5f), new Vector3(0.2f, 1.4f, 1), Enums.PopUpText.PRESS_F_TO_ENTER);
        Handle((SingleInteraction)Get(vehicle, "passengerDoorInteraction"), new Vector3(1, 1, 0.5f), new Vector3(0.2f, 1.4f, 1), Enums.PopUpText.PRESS_F_TO_ENTER);
        Set(vehicle, "initialHint", PopupData.ConstructNew("VEHICLE_NAME_" + VehicleNames[name], "VEHICLE_HINT_DRIVING", default, new PopupData.Briefing[0], Enums.PopupType.Hint)); // no voice-over: closes after its time
        Set(vehicle, "mirrors", Mirrors(go.transform));
        Set(vehicle.GetVehicleAudio(), "go_vehicleController", go);
        FmodEvents(vehicle.GetVehicleAudio());
        interaction.OnInteractionStart.AddListener(vehicle.EnterVehicle);
        interaction.OnInteractionEnd.AddListener(vehicle.ExitVehicle);
        interaction.OnInteractionEnd.AddListener(interaction.SetPlayerInput); // back on foot, the player's controls again
        physics.FreezeVehicle(NWH.VehiclePhysics2.VehicleController.VehicleFreezingType.Position);
        go.SetActive(active); // a caller adding parts activates it after
        return vehicle;
    }

    /// <summary>The texts table's name of each drivable vehicle (VEHICLE_NAME_...), the title of its hint.</summary>
    static readonly Dictionary<string, string> VehicleNames = new Dictionary<string, string> { ["BaggageTractor"] = "TUG660", ["Tug"] = "BISON",
        ["FollowMe"] = "FOLLOWME", ["BeltLoader"] = "TLD_NBL", ["ShuttleBus"] = "COBUS", ["StairsCar"] = "STAIRSCAR", ["CateringCar"] = "CATERING", ["FuelTruck"] = "TUNKER" };

    /// <summary>The windscreen's wipers: their animator and the rain's particles on the glass, which Y sets going.</summary>
    static JalroRen.Vehicles.Wipers Wipers(Transform vehicle)
    {
        var wipers = Make<JalroRen.Vehicles.Wipers>("Wipers", vehicle);
        wipers.transform.localPosition = new Vector3(0, 1.5f, 1);
        Set(wipers, "windShieldRenderers", new[] { wipers.gameObject.AddComponent<MeshRenderer>() });
        Set(wipers, "wipersAnimations", new[] { new JalroRen.Vehicles.Wipers.AnimatorIntSelector { anim = Make<Animator>("Wiper", wipers.transform),
            particleSystems = new[] { Make<ParticleSystem>("Drops", wipers.transform) } } });
        foreach (Transform part in wipers.transform) part.gameObject.SetActive(true);
        wipers.gameObject.SetActive(true);
        return wipers;
    }

    public static JalroRen.Vehicles.VehicleController BaggageTractor(Transform parent, Vector3 at)
    {
        var tractor = Drivable("BaggageTractor", parent, at, 0);
        tractor.gameObject.AddComponent<NWH.VehiclePhysics2.Modules.Trailer.TrailerHitchModuleWrapper>().module.attachmentPoint = Place("Hitch", tractor.transform, new Vector3(0, 0, -2));
        return tractor;
    }

    /// <summary>A baggage cart: a trailer with its bed (0.5 m up) and the load space above it, and two sides the player
    /// lowers by their top rails, each swinging down outwards on its lower edge with its wall.</summary>
    public static LuggageTrailer LuggageCart(Transform parent, Vector3 at)
    {
        var go = Make("LuggageTrailer", parent);
        go.transform.position = at;
        go.AddComponent<Rigidbody>();
        go.AddComponent<NWH.VehiclePhysics2.VehicleController>();
        go.AddComponent<NWH.VehiclePhysics2.Modules.Trailer.TrailerModuleWrapper>().module.attachmentPoint = Place("AttachmentPoint", go.transform, new Vector3(0, 0, 2));
        Box(Make("Bed", go.transform).ChildActive(), new Vector3(1.6f, 0.1f, 3.6f), new Vector3(0, 0.45f, 0)); // what the bags put on it lie on
        var load = Make("LoadSpace", go.transform);
        load.tag = "LuggageCart";
        Box(load, new Vector3(1.6f, 1, 3.6f), new Vector3(0, 1, 0)).isTrigger = true;
        load.SetActive(true);
        var trailer = go.AddComponent<LuggageTrailer>();
        foreach (var (side, x) in new[] { ("left", -0.85f), ("right", 0.85f) })
        {
            var interaction = Make<ToggleInteraction>(side + "Interaction", go.transform);
            Box(interaction.gameObject, Vector3.one, new Vector3(0, 0.55f, 0)); // its top rail
            Set(Handle(interaction, new Vector3(x, 0.5f, 0), new Vector3(0.15f, 0.1f, 3.6f), Enums.PopUpText.PRESS_F_TO_OPEN), "closeText", Enums.PopUpText.PRESS_F_TO_CLOSE);
            interaction.gameObject.SetActive(true);
            Set(trailer, side + "Interaction", interaction);
            Set(trailer, side + "BoxCollider", Box(Make("Wall", interaction.transform).ChildActive(), new Vector3(0.1f, 0.6f, 3.6f), new Vector3(0, 0.3f, 0)));
        }
        Fill(trailer);
        go.SetActive(true);
        return trailer;
    }

    /// <summary>A belt loader: NWH's vehicle with the game's controller and its conveyor belt.</summary>
    public static LuggageLoader BeltLoader(Transform parent, Vector3 at)
    {
        var vehicle = Drivable("BeltLoader", parent, at, 0, false); // its controller finds the loader when it wakes
        var go = vehicle.gameObject;
        var loader = go.AddComponent<LuggageLoader>();
        var direction = Make("Direction", go.transform).ChildActive().AddComponent<FloatValue>();
        var belt = Make<ConveyorBelt>("Belt", go.transform);
        belt.tag = "ConveyorBelt";
        var beltCollider = belt.gameObject.AddComponent<BoxCollider>();
        beltCollider.isTrigger = true;
        beltCollider.size = new Vector3(2, 1, 8);
        Set(belt, "speed", 0.05f);
        Set(belt, "direction", direction);
        Set(belt, "active", true);
        Fill(belt).enabled = false; // the loader switches its belt on
        belt.gameObject.SetActive(true);
        Set(loader, "conveyorBelt", belt);
        Set(loader, "direction", direction);
        Fill(loader);
        // its panels, clicked: by the driver's seat on the left, and at the belt's foot where the loader stands (with the place
        // where the keys raise and lower the belt)
        foreach (var (panel, first) in new[] { ("", new Vector3(-1.1f, 1.2f, 1)), ("_BackPanel", new Vector3(-1.1f, 1, -4)) })
        {
            var buttons = new[] { "btnStopEngine", "btnInteractionStartStopConveyor", "btnInteractionDirectionForward", "btnInteractionDirectionBack" };
            for (int i = 0; i < buttons.Length; i++)
                Handle((Component)Get(loader, buttons[i] + panel), first + new Vector3(0, 0, 0.2f * i), new Vector3(0.1f, 0.15f, 0.15f), Enums.PopUpText.PRESS_LMB_TO_USE);
        }
        var rising = Set(Set((CheckArea)Get(loader, "conveyorRisingArea"), "colliderSize", new Vector3(2, 3, 2)), "allowedObjects", new List<Enums.AreaObject> { Enums.AreaObject.Player });
        rising.transform.localPosition = new Vector3(-1.5f, 0, -4);
        go.SetActive(true);
        return loader;
    }

    /// <summary>A towbar: a trailer hitched to the tug, locked onto the nose wheel, with its pump.</summary>
    public static Towbar Towbar(Transform parent, Vector3 at)
    {
        var go = Make("Towbar", parent);
        go.transform.position = at;
        go.AddComponent<Rigidbody>();
        go.AddComponent<NWH.VehiclePhysics2.VehicleController>();
        go.AddComponent<NWH_VehicleControllerAddon>();
        Fill(go.AddComponent<JalroRen.Vehicles.VehicleController>(), 3, "wipers", "teleportPoint");
        var towbar = go.AddComponent<Towbar>();
        go.AddComponent<NWH.VehiclePhysics2.Modules.Trailer.TrailerModuleWrapper>().module.attachmentPoint = Place("AttachmentPoint", go.transform, new Vector3(0, 0, 2));
        var hitch = go.AddComponent<NWH.VehiclePhysics2.Modules.Trailer.TrailerHitchModuleWrapper>();
        hitch.module.attachmentPoint = Place("Hitch", go.transform, new Vector3(0, 0, -2));
        Set(towbar, "trailerHitch", hitch);
        Set(towbar, "planeConnect", Marker(towbar, Enums.AreaObject.TowbarConnect));
        Set(towbar, "pushbackPlaces", TowbarPlaces(go.transform));
        Marker(towbar, Enums.AreaObject.Towbar, "VehicleCheck");
        Fill(towbar);
        // its grips at its two ends, held with the mouse button to drag it (at a walking pace) and turn it (the arrow keys)
        foreach (var (handle, z) in new[] { ("frontDrag", 2f), ("backDrag", -2f) })
            Handle((Component)Get(towbar, handle), new Vector3(0, 0.5f, z), new Vector3(0.4f, 0.1f, 0.1f), Enums.PopUpText.DRAG_WITH_LMB);
        Set(towbar, "dragForce", 5f);
        // the lock at its plane end, closed onto the nose wheel, and the hydraulic pump's handle at its side (the mouse button held pumps it)
        Set(Handle(towbar.GetLockingMechanism(), new Vector3(0.3f, 0.4f, -1.6f), new Vector3(0.3f, 0.3f, 0.3f), Enums.PopUpText.PRESS_F_TO_ATTACH), "closeText", Enums.PopUpText.PRESS_F_TO_DETACH);
        Handle((Component)Get(towbar, "pumpInteraction"), new Vector3(0.4f, 0.6f, 0), new Vector3(0.3f, 0.6f, 0.3f), Enums.PopUpText.PUSHBACK_POMP);
        go.SetActive(true);
        return towbar;
    }

    /// <summary>The terminal: the luggage room (carts going round past the slides, the spawner with its bag prefab),
    /// the drop zone where unloaded bags leave, and the hall with its crowd.</summary>
    static partial void Terminal(GameObject enviro)
    {
        var terminal = Make("Terminal", enviro.transform).ChildActive();
        terminal.transform.position = new Vector3(-150, 0, -80);
        var building = Make("Building", terminal.transform).ChildActive(); // its walls round the hall, which a driver cannot get out into
        building.layer = LayerMask.NameToLayer("Obstacles");
        Box(building, new Vector3(30, 10, 30), new Vector3(0, 5, -30));
        var spawner = Make<LuggageSpawner>("LuggageSpawner", terminal.transform);
        Set(spawner, "allLuggagePrefabs", new[] { BagPrefab(Make("Prefabs", spawner.transform).transform) });
        spawner.gameObject.SetActive(true);
        LuggageRoom(terminal.transform, terminal.transform.position);
        var dropZone = Make("DropZone", terminal.transform);
        dropZone.tag = "LuggageDropZone";
        dropZone.transform.localPosition = new Vector3(0, 0, 20);
        var zone = dropZone.AddComponent<BoxCollider>();
        zone.isTrigger = true;
        zone.size = new Vector3(6, 4, 6);
        dropZone.SetActive(true);
        var hall = Crowd("Hall", terminal.transform, new Vector3(0, 0, -30), 20, true);
        var seats = Make<SittingArea>("Seats", hall.transform); // a row of seats along the hall
        seats.fromRaw = new Vector3(-8, 0, 4);
        seats.toRaw = new Vector3(8, 0, 4);
        Set(hall, "sittingAreas", new[] { seats });
        seats.gameObject.SetActive(true);
        hall.gameObject.SetActive(true);
    }

    /// <summary>A crowd (inactive: the caller activates it) in a square field of the given size around the place, its people
    /// blank instanced figures; the terminal's fills its hall at its start, a bus's only as passengers board.</summary>
    public static Crowd Crowd(string name, Transform parent, Vector3 at, float size, bool initializeOnAwake)
    {
        var go = Make(name, parent);
        go.transform.localPosition = at;
        var field = go.AddComponent<PolygonalAreaField>();
        field.SnapToCollision = false;
        var area = new MeshArea(go.transform.position, 0);
        area.areaPoints = new List<Vector3> { new Vector3(1, 0, 1), new Vector3(1, 0, -1), new Vector3(-1, 0, -1), new Vector3(-1, 0, 1) }
            .ConvertAll(corner => go.transform.position + corner * size / 2);
        field.areas.Add(area);
        var person = Make<AnimationInstancing.AnimationInstancing>("Person", Make("Prefabs", go.transform).transform);
        var data = ScriptableObject.CreateInstance<CrowdData>();
        Set(data, "characters", new List<Crowd.Character> { new Crowd.Character { character = person, gender = JalroRen.Graphics.Simulation.Crowd.Gender.Female } });
        Set(data, "animations", System.Enum.GetValues(typeof(Crowd.AnimationType)).Cast<Crowd.AnimationType>()
            .Select(type => new CrowdData.Animation { type = type, name = type.ToString() }).ToArray());
        var crowd = go.AddComponent<Crowd>();
        Set(Set(Set(crowd, "crowdData", data), "initializeOnAwake", initializeOnAwake), "sittingAreas", new SittingArea[0]);
        Set(crowd, "clusterAreas", new ClusterArea[0]);
        return crowd;
    }

    /// <summary>The luggage room: a cart going round a loop past a slide, where it drops the bag it was loaded with.</summary>
    public static LuggageSystem LuggageRoom(Transform parent, Vector3 start)
    {
        var room = Make<LuggageSystem>("LuggageSystem", parent);
        var path = new List<PathElement> { Line(start, start + new Vector3(10, 0, 0)), Line(start + new Vector3(10, 0, 0), start) };
        var cart = Fill(Make<LuggageCart>("Cart", room.transform), 3, "BagFollowPosition");
        cart.Initialize(path[0], 0, 0);
        cart.gameObject.SetActive(true);
        var slide = Make<LuggageSlide>("Slide1", room.transform);
        slide.transform.position = start + new Vector3(5, 0, 0); // 5 m along the loop, where the cart drops its bag
        slide.Initialize(5, 5);
        Set(slide, "SlideCode", "1");
        Set(slide, "luggageCheck", Area("LuggageCheck", slide.transform, new Vector3(4, 2, 4), Enums.AreaObject.Luggage)); // counts the bags lying there
        Fill(slide).gameObject.SetActive(true);
        Set(room, "cartsSpeed", 10f);
        Set(room, "path", path);
        Set(room, "carts", new List<LuggageCart> { cart });
        Set(room, "slidesList", new List<LuggageSlide> { slide });
        Fill(room).gameObject.SetActive(true);
        return room;
    }

    public static PathElement Line(Vector3 from, Vector3 to) => new PathElement(new JalroRen.PathsTool.BezierCurve(from, from, to, to), 1, null);

    /// <summary>A suitcase: its body, its check marker and the collider shown while bags are stacked.</summary>
    public static LuggageBag BagPrefab(Transform prefabs)
    {
        var bag = Make<LuggageBag>("Bag", prefabs);
        bag.gameObject.layer = PickupObjectLayer;
        bag.gameObject.AddComponent<Rigidbody>();
        bag.gameObject.AddComponent<LuggageObject>();
        var check = Marker(bag, Enums.AreaObject.Luggage);
        Set(Set(bag, "checkObject", check), "checkPickup", check); // what the holds, the slide and the cart count; off while carried
        Set(bag, "luggageType", Enums.LuggageType.Suitcase);
        var body = Box(bag.gameObject, new Vector3(0.5f, 0.7f, 0.3f), new Vector3(0, 0.35f, 0));
        var mark = check.GetComponent<BoxCollider>(); // the body's size, passing through what the bag lies on
        mark.size = body.size;
        mark.center = body.center;
        mark.isTrigger = true;
        Set(Set(bag, "mainCollider", body), "Collider", body);
        var handle = Make("Interaction", bag.transform).ChildActive(); // what the player aims at to take it
        handle.layer = LayerMask.NameToLayer("Interactive"); // not the pick-up layer, which stays the carrying one after a carry (the handle is off while carried)
        Box(handle, new Vector3(0.6f, 0.85f, 0.4f), new Vector3(0, 0.35f, 0)).isTrigger = true;
        Set(bag, "interaction", Fill(handle.AddComponent<SingleInteraction>()));
        Set(bag, "stackCollider", Make("Stack", bag.transform).AddComponent<BoxCollider>()); // shown only while bags are stacked
        Fill(bag, 3, "clothCollider"); // no cloth here: a blank 2 m capsule would hold the bag up a metre above what it lies on
        bag.gameObject.SetActive(true);
        return bag;
    }

    /// <summary>A walking NPC (a passenger or one of the pushback crew) that the areas find.</summary>
    public static NPCCharacter NpcPrefab(Transform prefabs, string name)
    {
        var npc = Make<NPCCharacter>(name, prefabs);
        npc.gameObject.AddComponent<UnityEngine.AI.NavMeshAgent>().speed = 10;
        Make("Model", npc.transform).ChildActive().AddComponent<Animator>();
        Set(npc, "charCollider", npc.gameObject.AddComponent<CapsuleCollider>());
        Marker(npc, Enums.AreaObject.Passenger);
        npc.gameObject.SetActive(true);
        return npc;
    }

    static partial void TurnaroundPrefabs(Transform prefabs)
    {
        Entity(prefabs, Enums.Prefab.Passenger01, NpcPrefab(prefabs, "Passenger").gameObject);
        Entity(prefabs, Enums.Prefab.Supervisor, SupervisorPrefab(prefabs).gameObject);
        Entity(prefabs, Enums.Prefab.Wingwalker, NpcPrefab(prefabs, "Wingwalker").gameObject);
        foreach (var name in new[] { Enums.Prefab.WalkaroundGloves0, Enums.Prefab.WalkaroundGloves1, Enums.Prefab.WalkaroundHeadphones })
        {
            var item = Make(name.ToString(), prefabs); // taken with E
            Fill(Handle(item.AddComponent<SingleInteraction>(), Vector3.zero, new Vector3(0.3f, 0.1f, 0.3f), Enums.PopUpText.PRESS_F_TO_PICKUP));
            Entity(prefabs, name, item.ChildActive());
        }
    }
}
