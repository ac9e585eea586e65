// The stand's equipment, part 1: the plane prefab's doors, engines, movement and service areas; at stand 1 the fuel
// truck, the GPU, the chocks box, the cones, the stairs car, the catering car and the jetway; the scene's vehicle input
// providers and Updater; the catering NPC the EntityManager hands out.
using System.Collections.Generic;
using System.Linq;
using JalroRen;
using JalroRen.Vehicles;
using UnityEngine;
using static SceneWiring;

public static partial class Scenes
{
    const int CheckLayer = 25; // the layer the plane's connection areas look for

    /// <summary>The layer of the areas where the player's ring offers a vehicle's actions (the player's ringCheckLayer).</summary>
    public static int RingAreaLayer => LayerMask.NameToLayer("RingArea");

    /// <summary>The plane prefab's parts: doors, engines, its body moved along its path at the speed its curve gives
    /// by height, the follow-me car's area ahead, the cistern's park area at its right wing, the catering path, the bypass pin, the APU's start time.</summary>
    static partial void PlaneEquipment(Component component)
    {
        var plane = (Plane)component;
        var movement = (VehicleMovement)Get(plane, "vehicleMovement");
        Set(movement, "speed", new AnimationCurve(new Keyframe(0, 10), new Keyframe(150, 70)));
        var doors = new List<PlaneDoor>();
        foreach (var (place, at) in new[] { (Enums.DoorPlace.LeftFront, new Vector3(-2, 3, 14)), (Enums.DoorPlace.RightFront, new Vector3(2, 3, 14)),
            (Enums.DoorPlace.LeftBack, new Vector3(-2, 3, -14)), (Enums.DoorPlace.RightBack, new Vector3(2, 3, -14)) })
        {
            var door = Set(Make<PlaneDoor>(place + "Door", plane.transform), "doorPlace", place);
            if (place == Enums.DoorPlace.RightBack) Set(door, "doorsAnimator", Opening(door.transform, plane.gameObject, Enums.AnimationEvent.PlaneBackRightDoorOpened));
            door.transform.localPosition = at;
            var handle = place == Enums.DoorPlace.RightBack ? null // that one the catering crew opens from inside: no hand handle
                : Toggle(Make<ToggleInteraction>("Handle", door.transform), new Vector3(Mathf.Sign(at.x) * 0.1f, 0, 0.4f), new Vector3(0.2f, 0.4f, 0.3f), Enums.PopUpText.PRESS_F_TO_OPEN, Enums.PopUpText.PRESS_F_TO_CLOSE);
            Set(door, "interaction", handle);
            Fill(door, 3, "interaction").gameObject.SetActive(true);
            handle?.gameObject.SetActive(true);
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
        // the catering car docks at the rear right door; its crew carries the cases from the door into the galley
        ((Component)Get(plane, "cateringConnectionArea")).transform.localPosition = plane.CateringIdealConnectionPoint.localPosition = new Vector3(5, 1, -14);
        Set(plane, "cateringCasePathMovementPoints", new[] { Place("CateringPathPoint", plane.transform, new Vector3(2.5f, 3, -14)), Place("CateringPathPoint", plane.transform, new Vector3(1, 3, -14)) });
        PlaneHandles(plane);
        // the wheels' chock places (the front one takes the small chocks), each chock's graphics shown when placed and
        // taken back at the same place: the nose wheel at the body's origin, the main gear behind it
        var wheels = plane.GetAllChocksInteractions();
        var takes = plane.GetAllChocksTakeInteractions().Reverse().ToArray(); // front, left, right as the places
        var chocks = new Chock[wheels.Length];
        for (int i = 0; i < wheels.Length; i++)
        {
            var item = i == 0 ? Enums.InventoryItem.ChocksSmall : Enums.InventoryItem.Chocks;
            var at = new[] { new Vector3(0, 0.2f, 0.7f), new Vector3(-2.8f, 0.2f, -2.3f), new Vector3(2.8f, 0.2f, -2.3f) }[i];
            Set(Handle(wheels[i], at, new Vector3(0.6f, 0.3f, 0.4f), Enums.PopUpText.PRESS_F_TO_PLACE_CHOCKS), "missItem", Enums.PopUpText.MISSING_CHOCKS_IN_INVENTORY);
            var graphics = (GameObject)Get(wheels[i], "graphics"); // beside its place (placing hides the place), with the handle that takes it
            graphics.transform.SetParent(plane.transform, false);
            graphics.transform.localPosition = at;
            takes[i].transform.SetParent(graphics.transform, false);
            Handle(takes[i], Vector3.zero, new Vector3(0.7f, 0.4f, 0.5f), Enums.PopUpText.PRESS_F_TO_PICKUP);
            graphics.SetActive(false); // until the chock is put there
            Set(wheels[i], "inventoryItem", item);
            chocks[i] = Set(Set(graphics.AddComponent<Chock>(), "plane", plane), "inventoryItem", item);
        }
        Set(plane, "chocks", chocks);
        // the cones' places: at the nose, the wing tips and the tail (each shown until a cone stands there)
        var places = new List<BollardPlace>();
        foreach (var at in new[] { new Vector3(0, 0, 22), new Vector3(-18, 0, 0), new Vector3(18, 0, 0), new Vector3(0, 0, -22) })
        {
            var place = Make<BollardPlace>("BollardPlace", plane.BollardsParent);
            place.transform.localPosition = at;
            place.gameObject.AddComponent<BoxCollider>().isTrigger = true;
            places.Add(Fill(Set(place, "plane", plane)));
            place.gameObject.SetActive(true);
        }
        Set(plane, "allBollardPlaces", places.ToArray());
        // where the stairs, the catering car and the jetway dock (their markers on layer 25); the jetway at the front left door,
        // the stairs car there too, facing the fuselage with its top platform at the door
        ((Component)Get(plane, "jetWayConnectionArea")).transform.localPosition = new Vector3(-3, 3, 14);
        ((Component)Get(plane, "stairsConnectionArea")).transform.localPosition = plane.StairsIdealConnectionPoint.localPosition = new Vector3(-2, 0, 14);
        foreach (var (area, allowed) in new[] { ("stairsConnectionArea", Enums.AreaObject.StairsPlaneConnection), ("cateringConnectionArea", Enums.AreaObject.CateringPlaneConnection),
            ("jetWayConnectionArea", Enums.AreaObject.JetWayPlaneConnection) })
        {
            Set(Get(plane, area), "colliderSize", new Vector3(6, 6, 6));
            ((CheckArea)Get(plane, area)).AddAllowed(allowed);
        }
        Set(Get(plane, "stairsConnectionArea"), "colliderSize", new Vector3(1, 6, 1)); // fits the stairs' marker at its platform's front
        // around the plane the player's ring offers its actions (APU, walkaround, fuel, engines)
        var ring = (CheckObject)Get(plane, "ringArea");
        ring.gameObject.layer = RingAreaLayer;
        var around = ring.gameObject.AddComponent<BoxCollider>();
        around.size = new Vector3(40, 10, 44);
        around.isTrigger = true;
        ring.SetAreaObject(Enums.AreaObject.Plane);
        // the follow-me car the pilots follow is seen ahead of the nose: 60 m wide, from 10 m behind the nose wheel to 90 m ahead
        var followMe = (CheckArea)Get(plane, "followMeCheckArea");
        followMe.transform.localPosition = new Vector3(0, 0, 40);
        Set(followMe, "colliderSize", new Vector3(60, 10, 100));
        followMe.AddAllowed(Enums.AreaObject.FollowMe);
        Set(Get(plane, "planeAudio"), "APUActivationTime", 5f);
        Set(Get(plane, "planeAudio"), "engineEvents", new[] { EngineSound("Left"), EngineSound("Right") });
    }

    /// <summary>A two-way handle (open and close, or take and put back): where its part stands, with the prompt of each way.</summary>
    static T Toggle<T>(T interaction, Vector3 at, Vector3 size, Enums.PopUpText open, Enums.PopUpText close) where T : ToggleInteraction
        => Set(Handle(interaction, at, size, open), "closeText", close);

    /// <summary>The plane's handles where their parts stand on the body (the nose wheel at its origin): the GPU flap on the
    /// fuselage's underside left of the nose wheel with its cable socket beside it, the bypass pin at the wheel, the refuelling
    /// panel under the right wing (its flap, the hose's coupling, the button that turns the player to the panel, and on the
    /// panel the three tanks' knobs and switches, shown while the player uses it), the grounding point at the right main gear.</summary>
    static void PlaneHandles(Plane plane)
    {
        var flap = Toggle(plane.GetGpuPanelInteraction(), new Vector3(-1.2f, 2.2f, 1.4f), new Vector3(0.1f, 0.4f, 0.4f), Enums.PopUpText.PRESS_F_TO_OPEN, Enums.PopUpText.PRESS_F_TO_CLOSE);
        var socket = Toggle((ToggleInteraction)Get(plane, "gpuPanelCableInteraction"), new Vector3(-1.2f, 2.2f, 0.8f), new Vector3(0.1f, 0.3f, 0.3f), Enums.PopUpText.PRESS_F_TO_ATTACH, Enums.PopUpText.PRESS_F_TO_DETACH);
        socket.gameObject.SetActive(false); // behind the closed flap
        plane.GPUConnectPoint.localPosition = socket.transform.localPosition;
        ((Transform)Get(plane, "gpuFlapHandle")).localPosition = ((Transform)Get(plane, "gpuLeftHandFlapHandle")).localPosition = flap.transform.localPosition;
        var pin = Toggle(plane.GetBypassInteraction(), new Vector3(0.5f, 0.8f, 0.3f), new Vector3(0.05f, 0.05f, 0.15f), Enums.PopUpText.PRESS_F_TO_BYPASSPIN, Enums.PopUpText.PRESS_F_TO_TAKE_BYPASSPIN);
        ((Transform)Get(plane, "bypassPin")).localPosition = pin.transform.localPosition;
        Toggle((ToggleInteraction)Get(plane, "fuelPanelInteraction"), new Vector3(7, 2.2f, 2), new Vector3(0.4f, 0.15f, 0.4f), Enums.PopUpText.PRESS_F_TO_OPEN, Enums.PopUpText.PRESS_F_TO_CLOSE);
        var hose = Toggle((ToggleInteraction)Get(plane, "connectFuelInteraction"), new Vector3(7.6f, 2.2f, 2), new Vector3(0.3f, 0.15f, 0.3f), Enums.PopUpText.PRESS_F_TO_ATTACH, Enums.PopUpText.PRESS_F_TO_DETACH);
        ((Transform)Get(plane, "fuelRopePistol")).localPosition = hose.transform.localPosition;
        var use = Handle((SingleInteraction)Get(plane, "usePanelInteraction"), new Vector3(6.4f, 2.2f, 2), new Vector3(0.3f, 0.15f, 0.3f), Enums.PopUpText.PRESS_F_TO_USE);
        hose.gameObject.SetActive(false); // inside the closed flap
        use.gameObject.SetActive(false);
        var panel = (GameObject)Get(plane, "fuelPanelGO");
        panel.transform.localPosition = new Vector3(7, 2.2f, 2.6f);
        var tanks = ((PlaneTanker[])Get(plane, "wingsTankers")).Append(plane.GetCentralTanker()).ToArray();
        for (int t = 0; t < tanks.Length; t++)
            foreach (var (part, z) in new[] { ("leftInteraction", -0.15f), ("rightInteraction", 0.15f), ("openClosedSwitch", 0.45f) })
            {
                var knob = (Interactable)Get(tanks[t].GetComponent<TriStateSwitch>(), part);
                knob.transform.SetParent(panel.transform, false);
                Handle(knob, new Vector3((t - 1) * 0.4f, 0, z), new Vector3(0.12f, 0.12f, 0.12f), Enums.PopUpText.PRESS_LMB_TO_USE);
                if (knob is ToggleInteraction) Set(knob, "closeText", Enums.PopUpText.PRESS_LMB_TO_USE);
            }
        panel.SetActive(false); // shown while the player uses the panel
        var grounding = Toggle((ToggleInteraction)Get(plane, "groundingInteraction"), new Vector3(3, 1, -2), new Vector3(0.3f, 0.3f, 0.3f), Enums.PopUpText.PRESS_F_TO_ATTACH, Enums.PopUpText.PRESS_F_TO_DETACH);
        ((Transform)Get(plane, "groundingRopePoint")).localPosition = grounding.transform.localPosition;
    }

    static FmodEvent EngineSound(string side) => (FmodEvent)New(typeof(FmodEvent), "eventReference", new FMODUnity.EventReference { Path = "event:/Plane/Engine" + side });

    /// <summary>The stand's equipment parked at stand 1 and what drives the level's vehicles.</summary>
    static partial void StandEquipment(GameObject logic, GameObject stand)
    {
        var input = Make("VehicleInput", logic.transform).ChildActive();
        input.AddComponent<NWH.VehiclePhysics2.Input.SteeringWheelInputProvider>();
        Make<Updater>("Updater", logic.transform).gameObject.SetActive(true);
        FuelTruck(stand.transform, new Vector3(12, 0, -30));
        Gpu(stand.transform, new Vector3(-6, 0, 8));
        ChocksBox(stand.transform, new Vector3(-6, 0, 14));
        Cones(stand.GetComponent<JalroRen.Airport.ParkingSpot>(), new Vector3(-8, 0, 30)); // ahead of the stand's litter area
        // the stand's area that Take cones clears: the plane's cone places, where cones left behind are litter
        var litter = (CheckArea)Get(stand.GetComponent<JalroRen.Airport.ParkingSpot>(), "litterArea");
        Set(litter, "colliderSize", new Vector3(44, 6, 52));
        litter.AddAllowed(Enums.AreaObject.Bollard);
        var stairs = Drivable("StairsCar", stand.transform, stand.transform.TransformPoint(new Vector3(-20, 0, 10)), 0, false).gameObject.AddComponent<StairsCar>();
        foreach (var part in new[] { "leftBarrier", "rightBarrier", "connectionLamps" }) Parts(Get(stairs, part), stairs.transform);
        // on the top platform each barrier slides 1 m forward to the plane's door, dragged by the handle it carries
        foreach (var (side, x) in new[] { ("leftBarrier", -0.8f), ("rightBarrier", 0.8f) })
        {
            var rail = (Transform)Get(Get(stairs, side), "barrier");
            rail.localPosition = new Vector3(x, 3, 1.5f);
            ((Transform)Get(Get(stairs, side), "barrierMaxLocalTransform")).localPosition = new Vector3(x, 3, 2.5f);
            rail.gameObject.layer = 14; // the layer the barrier's own travel check leaves out
            rail.gameObject.AddComponent<BoxCollider>().size = new Vector3(0.1f, 1, 0.1f);
            rail.gameObject.AddComponent<MeshFilter>();
            var handle = (SingleInteraction)Get(Get(stairs, side), "barrierInteraction");
            handle.transform.SetParent(rail, false);
            // its grip on the outer side, clear of the barrier's travel check; the barrier's code sizes its box 1 (2 while held) in the grip's scale
            Handle(handle, new Vector3(Mathf.Sign(x) * 0.2f, 0, 0), Vector3.one, Enums.PopUpText.DRAG_WITH_LMB).transform.localScale = new Vector3(0.1f, 0.1f, 0.3f);
        }
        // its flight of steps, each 0.25 m above the last, up to the top platform at the door (the ground the player walks on)
        for (int i = 1; i <= 9; i++)
        {
            var step = Make("Step", stairs.transform).ChildActive();
            step.layer = GroundLayer;
            float depth = i == 9 ? 1.5f : 0.4f, front = 1 - 0.4f * (9 - i);
            step.transform.localPosition = new Vector3(0, 0.125f * i, i == 9 ? 1.75f : front + 0.2f);
            Box(step, new Vector3(1.4f, 0.25f * i, depth), Vector3.zero);
        }
        Fill(stairs);
        ((Transform)Get(stairs, "connectPoint")).localPosition = Marker(stairs, Enums.AreaObject.StairsPlaneConnection).transform.localPosition = new Vector3(0, 0, 2.5f); // the platform's front
        stairs.gameObject.SetActive(true);
        var catering = Drivable("CateringCar", stand.transform, stand.transform.TransformPoint(new Vector3(20, 0, 20)), 0, false).gameObject.AddComponent<CateringCar>();
        Parts(Get(catering, "connectionLamps"), catering.transform);
        Set(catering, "anim", Opening(catering.transform, catering.gameObject, Enums.AnimationEvent.CateringBoxOpened)); // the box, raised to the door
        Set(catering, "casePathMovement", New(typeof(PathMovement), "ownerMovementPoints", new[] { Place("CasePoint", catering.transform, new Vector3(0, 3, 0)), Place("CasePoint", catering.transform, new Vector3(-1, 3, 0)) }));
        Fill(catering, 3, "planeInRangeToConnect"); // the plane it serves is the scenario's
        Set(Get(catering, "dashboardSetter"), "dashboardControl", DashboardControl.Supports);
        Marker(catering, Enums.AreaObject.CateringPlaneConnection);
        catering.gameObject.SetActive(true);
        var jetway = Jetway(stand.transform, new Vector3(-20, 0, 14));
        Set(stand.GetComponent<JalroRen.Airport.ParkingSpot>(), "Jetway", jetway);
        // where the jetway rests when it leaves the plane (its marking shown while the player drives it back)
        var rest = Make<JalroRen.Airport.JetwayRestArea>("JetwayRestArea", stand.transform);
        rest.transform.position = jetway.RestAreaCheckPos.position;
        Set(Set(Set(rest, "AreaVisualization", Make("Marking", rest.transform)), "maxDistance", 2f), "jetway", jetway).gameObject.SetActive(true);
        Set(stand.GetComponent<JalroRen.Airport.ParkingSpot>(), "JetwayRestArea", rest);
    }

    /// <summary>An animator that opens when its "Open" is set and then tells the receiver, through an AnimationSender, that it is open.</summary>
    static Animator Opening(Transform parent, GameObject receiver, Enums.AnimationEvent opened)
    {
        var animator = Make("Animator", parent).ChildActive().AddComponent<Animator>();
        var graph = new RuntimeAnimatorController();
        var closed = new AnimatorState { name = "Closed" };
        closed.transitions.Add(new AnimatorStateTransition { destinationState = "Open", parameter = "Open" });
        graph.states.Add(closed);
        graph.states.Add(new AnimatorState { name = "Open", motion = HoodClip(1, "OnAnimationEventPlay") });
        animator.runtimeAnimatorController = graph;
        Set(Set(animator.gameObject.AddComponent<AnimationSender>(), "animationHolder", receiver), "animationEventName", new[] { opened });
        return animator;
    }

    /// <summary>The catering car's crew member carrying a case from the car into the plane (moved along the path by the car).</summary>
    static partial void EquipmentPrefabs(Transform prefabs)
    {
        var npc = Make("CateringNPC", prefabs);
        Make("Model", npc.transform).ChildActive().AddComponent<Animator>();
        npc.SetActive(true);
        Entity(prefabs, Enums.Prefab.CateringNPC, npc);
    }

    static AnimationClip HoodClip(float length, params string[] calledAtEnd)
    {
        var clip = new AnimationClip { length = length };
        foreach (var call in calledAtEnd) clip.AddEvent(new AnimationEvent { time = length, functionName = call });
        return clip;
    }

    /// <summary>The stand's jetway as its prefab holds it: the chain of joints from the rotunda (root, turning about its
    /// column) through the tunnel's hinge (verticalRotator, its tilt) and two telescoping tunnel sections to the cab
    /// (horizontalRotator, turning on its own) with its controls and service stairs; the drive column's wheels under the
    /// tunnel's end steer it. The cab holds the connection point, the hood (the animator extends it, then calls back, or with
    /// Backwards set retracts it), the lamps, the interior camera and the door the player enters at the top of the stairs
    /// (the cab's interaction: the JetWay controls while inside, E to leave by the door); the passengers' end is at the
    /// rotunda. Parked 45 degrees off the plane's front left door; the scenario's start initializes it.</summary>
    public static JetWayController Jetway(Transform stand, Vector3 at)
    {
        var jetway = Make<JetWayController>("JetWay", stand);
        jetway.transform.localPosition = at;
        jetway.transform.localRotation = Quaternion.Euler(0, 45, 0);
        jetway.gameObject.AddComponent<JalroRen.ComponentTags.InitializableElementTag>();
        var movement = (JetWayMovementModule)Get(jetway, "movementModule");
        var turning = Quaternion.Euler(0, 0, 90); // a joint turning about its anchor's X axis, laid along the up axis
        ArticulationBody Joint(string part, Transform parent, Vector3 position, ArticulationJointType type, float lower, float upper, Quaternion? anchor = null)
        {
            var body = Make(part, parent).ChildActive().AddComponent<ArticulationBody>();
            body.transform.localPosition = position;
            body.jointType = type;
            body.anchorRotation = anchor ?? Quaternion.identity;
            body.xDrive = body.zDrive = new ArticulationDrive { lowerLimit = lower, upperLimit = upper };
            Set(body.gameObject.AddComponent<ArticulationBodyPreserve>(), "body", body);
            return body;
        }
        var root = Joint("root", jetway.transform, Vector3.zero, ArticulationJointType.RevoluteJoint, -90, 90, turning);
        var hinge = Joint("verticalRotator", root.transform, new Vector3(0, 3, 0), ArticulationJointType.RevoluteJoint, -10, 10);
        var tunnel1 = Joint("Tunnel1", hinge.transform, Vector3.zero, ArticulationJointType.PrismaticJoint, 0, 6);
        var tunnel2 = Joint("Tunnel2", tunnel1.transform, Vector3.zero, ArticulationJointType.PrismaticJoint, 0, 6);
        var cab = Joint("horizontalRotator", tunnel2.transform, new Vector3(0, 0, 6), ArticulationJointType.RevoluteJoint, -90, 90, turning).transform;
        var control = Joint("control", cab, new Vector3(0, 0, 1), ArticulationJointType.RevoluteJoint, -90, 90, turning);
        var stairs = Joint("stairs", cab, new Vector3(-2.5f, 0, 0), ArticulationJointType.RevoluteJoint, -90, 90);
        foreach (var (part, body) in new[] { ("root", root), ("verticalRotator", hinge), ("horizontalRotator", cab.GetComponent<ArticulationBody>()), ("control", control), ("stairs", stairs) })
            Set(movement, part, body);
        Set(movement, "extensions", new[] { tunnel1, tunnel2 });
        var wheels = Place("Wheels", tunnel2.transform, new Vector3(0, -3, 4)); // on the apron, on the rotunda's line
        Set(movement, "target", wheels);
        Set(movement, "wheelsAxis", Place("WheelsAxis", tunnel2.transform, new Vector3(0, -3, 4)));
        foreach (var (field, value) in new[] { ("rotationSpeed", 1f), ("extensionSpeed", 0.05f) }) Set(movement, field, value);
        // the service stairs: a landing at the cab's left door and eleven steps down to the apron behind it
        Box(stairs.gameObject, new Vector3(2, 0.2f, 2), new Vector3(0, -0.1f, 0)).gameObject.layer = GroundLayer;
        for (int i = 1; i <= 11; i++)
        {
            var step = Make("Step", stairs.transform).ChildActive();
            step.layer = GroundLayer;
            Box(step, new Vector3(2, 0.2f, 0.3f), new Vector3(0, -0.1f - 0.25f * i, -1.15f - 0.3f * i));
        }

        var hood = Make<JetWayHoodController>("Hood", cab);
        hood.transform.localPosition = new Vector3(0, 0, 1.5f);
        var hoodAnimator = hood.gameObject.AddComponent<Animator>();
        var graph = new RuntimeAnimatorController();
        var entry = new AnimatorState { name = "Entry" };
        entry.transitions.Add(new AnimatorStateTransition { destinationState = "Retract", parameter = "Backwards" });
        entry.transitions.Add(new AnimatorStateTransition { destinationState = "Extend" });
        graph.states.Add(entry);
        graph.states.Add(new AnimatorState { name = "Extend", motion = HoodClip(1, "FinalizeAnimation", "NotifyHoodFinished") });
        graph.states.Add(new AnimatorState { name = "Retract", motion = HoodClip(1, "FinalizeAnimation", "NotifyHoodFinishedBackwards") });
        hoodAnimator.runtimeAnimatorController = graph;
        hoodAnimator.enabled = false;
        Set(hood, "hoodAnimator", hoodAnimator);
        Fill(hood).gameObject.SetActive(true);
        Set(jetway, "hoodController", hood);

        var connection = Make<CheckObject>("ConnectionPoint", cab);
        connection.transform.localPosition = new Vector3(0, 0, 1.5f);
        connection.gameObject.layer = CheckLayer;
        connection.gameObject.AddComponent<BoxCollider>();
        connection.SetAreaObject(Enums.AreaObject.JetWayPlaneConnection);
        connection.SetOwner(jetway);
        connection.gameObject.SetActive(true);
        Set(jetway, "connectionPoint", connection);
        Set(jetway, "navMeshLinkConnectionPoint", Place("NavMeshLinkPoint", cab, new Vector3(0, 0, 2)));
        Set(jetway, "RestAreaCheckPos", Place("RestAreaCheckPos", cab, Vector3.zero));
        Set(jetway, "Tablet", Make("Tablet", control.transform));
        Set(jetway, "driverParent", Place("Driver", control.transform, Vector3.zero));
        var camera = Fill(Make<VehicleCamera>("InteriorCamera", control.transform));
        camera.transform.localPosition = new Vector3(0, 1.7f, -0.5f);
        Set(jetway, "interiorCamera", camera);
        var lamps = Get(jetway, "connectionLamps");
        Set(lamps, "redLamp", Make("RedLamp", cab).ChildActive().AddComponent<MeshRenderer>());
        Set(lamps, "greenLamp", Make("GreenLamp", cab).ChildActive().AddComponent<MeshRenderer>());

        // the cab's door at the stairs' landing: E there takes the controls, E inside leaves by the door onto the landing
        var door = Scenes.Handle(Make<SingleInteraction>("Door", cab), new Vector3(-1.5f, 1, 0), new Vector3(0.2f, 2, 1), Enums.PopUpText.PRESS_F_TO_ENTER);
        Set(jetway, "doorInteraction", Fill(door));
        door.gameObject.SetActive(true);
        var controls = Fill(control.gameObject.AddComponent<JalroRen.Interactions.Interaction>());
        controls.OnInteractionStart.AddPersistentListener(jetway.EnterJetway);
        controls.OnInteractionStart.AddPersistentListener(jetway.UseByPlayer);
        controls.OnInteractionStart.AddPersistentListener(controls.SwitchControlMap, "JetWay");
        controls.OnInteractionStart.AddPersistentListener(controls.EnableVehicleCamera, camera);
        controls.OnInteractionEnd.AddPersistentListener(jetway.StopUsingByPlayer);
        controls.OnInteractionEnd.AddPersistentListener(jetway.ExitJetway);
        controls.OnInteractionEnd.AddPersistentListener(controls.DisableVehicleCamera);
        controls.OnInteractionEnd.AddPersistentListener(controls.TeleportPlayer, Place("ExitPoint", stairs.transform, new Vector3(0, 0.5f, 0)));
        controls.OnInteractionEnd.AddPersistentListener(controls.SetPlayerInput);
        Set(jetway, "interaction", controls);

        var despawn = Make<CheckArea>("PassengerDespawnArea", jetway.transform);
        Set(despawn, "colliderSize", new Vector3(2, 4, 2));
        despawn.AddAllowed(Enums.AreaObject.Passenger);
        despawn.gameObject.SetActive(true);
        Set(jetway, "passengerDespawnArea", despawn);
        Set(jetway, "passengerDespawnPoint", despawn.transform);
        Fill(jetway).gameObject.SetActive(true);
        return jetway;
    }

    /// <summary>The ground power unit: a trailer with its panel (battery, engine, DC output) and its cable.</summary>
    static GPU Gpu(Transform stand, Vector3 at)
    {
        var go = Make("GPU", stand);
        go.transform.localPosition = at;
        go.AddComponent<NWH.VehiclePhysics2.VehicleController>();
        go.AddComponent<NWH_VehicleControllerAddon>();
        go.AddComponent<NWH.VehiclePhysics2.Modules.Trailer.TrailerModuleWrapper>();
        var gpu = go.AddComponent<GPU>();
        foreach (var (rope, z) in new[] { ("leftRope", -0.7f), ("rightRope", 0.7f) }) // the two cables' heads, each resting at its start point
        {
            var start = Place(rope + "StartPoint", go.transform, new Vector3(0.65f, 0.7f, z));
            var head = Make(rope, go.transform).ChildActive();
            head.transform.localPosition = start.localPosition;
            Set(gpu, rope, Set(head.AddComponent<JalroRen.Ropes.RopeBase>(), "headStartPoint", start));
        }
        Fill(Set(gpu, "gpuActivationTimeLabel", Make<TMPro.TextMeshPro>("ActivationTime", go.transform)));
        foreach (var lamp in go.GetComponentsInChildren<Lamp>(true)) Fill(lamp); // the panel's button lamps, each with its light
        // on its right side (towards the plane) the panel's door, behind it the buttons, and the cables hung beside it
        Toggle((ToggleInteraction)Get(gpu, "panelInteraction"), new Vector3(0.65f, 1, 0.45f), new Vector3(0.1f, 0.5f, 0.15f), Enums.PopUpText.PRESS_F_TO_OPEN, Enums.PopUpText.PRESS_F_TO_CLOSE);
        var buttons = (GameObject)Get(gpu, "panelButtons");
        buttons.transform.localPosition = new Vector3(0.7f, 1, 0);
        var names = new[] { "startBatteryButton", "stopBatteryButton", "startEngineButton", "runEngineButton", "idleEngineButton", "dCOutputStartButton", "dCOutputStopButton", "dCOutputStartButtonRight", "dCOutputStopButtonRight", "emergencyStopButton" };
        for (int i = 0; i < names.Length; i++)
        {
            var button = (SingleInteraction)Get(gpu, names[i]);
            button.transform.SetParent(buttons.transform, false);
            Handle(button, new Vector3(0, i % 2 == 0 ? 0.1f : -0.1f, -0.4f + 0.15f * (i / 2)), new Vector3(0.05f, 0.1f, 0.1f), names[i] == "startEngineButton" ? Enums.PopUpText.HOLD_LMB_TO_USE : Enums.PopUpText.PRESS_LMB_TO_USE);
        }
        buttons.SetActive(false); // shown while the panel is open
        foreach (var rope in new[] { "leftRope", "rightRope" })
            Toggle((ToggleInteraction)Get(gpu, rope + "Interaction"), ((Component)Get(gpu, rope)).transform.localPosition, new Vector3(0.2f, 0.3f, 0.3f), Enums.PopUpText.PRESS_F_TO_PICKUP, Enums.PopUpText.PRESS_F_TO_PUT_DOWN);
        go.SetActive(true);
        return gpu;
    }

    /// <summary>The box of chocks: two large ones for the main gear, a small one for the nose wheel.</summary>
    static ChoksBox ChocksBox(Transform stand, Vector3 at)
    {
        var box = stand.GetComponent<JalroRen.Airport.ParkingSpot>().GetChocksBox(); // the stand's own
        box.transform.localPosition = at;
        Handle((Interactable)Get(box, "chocksInteraction"), new Vector3(0, 0.3f, 0), new Vector3(0.8f, 0.6f, 0.5f), Enums.PopUpText.CHOCKSBOX);
        var collectables = new List<Collectable>();
        foreach (var item in new[] { Enums.InventoryItem.Chocks, Enums.InventoryItem.Chocks, Enums.InventoryItem.ChocksSmall })
            collectables.Add(Set(Make("Chock", box.transform).ChildActive().AddComponent<Collectable>(), "inventoryItem", item));
        Set(box, "collectables", collectables);
        return box;
    }

    /// <summary>Four cones stacked in the stand's cone area, where the scenario's start finds them.</summary>
    static void Cones(JalroRen.Airport.ParkingSpot spot, Vector3 at)
    {
        var area = (CheckArea)Get(spot, "bollardArea");
        area.transform.localPosition = at;
        Set(area, "colliderSize", new Vector3(3, 3, 3));
        area.AddAllowed(Enums.AreaObject.Bollard);
        for (int i = 0; i < 4; i++)
        {
            var cone = Pickup<Bollard>("Cone", spot.transform, spot.transform.TransformPoint(at + new Vector3(0, 0.1f * i, 0)), new Vector3(0.4f, 0.7f, 0.4f), true, Enums.AreaObject.Bollard);
            ((Component)Get(cone, "checkPickup")).gameObject.layer = CheckLayer;
        }
    }

    /// <summary>Gives a serialized plain class's empty object references blank objects under the owner, as the scene holds.</summary>
    static void Parts(object holder, Transform at)
    {
        foreach (var f in holder.GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public))
        {
            if (f.GetCustomAttributes(typeof(SerializeField), false).Length == 0 || f.GetValue(holder) is Object o && o) continue;
            var child = Make(f.Name, at).ChildActive();
            if (f.FieldType == typeof(GameObject)) f.SetValue(holder, child);
            else if (f.FieldType == typeof(Transform)) f.SetValue(holder, child.transform);
            else if (typeof(Component).IsAssignableFrom(f.FieldType)) f.SetValue(holder, Fill(child.AddComponent(f.FieldType)));
        }
    }

    /// <summary>The fuel truck: its cistern (four corners that must stand in the plane's park area) with the pump switch
    /// on its side panel, the fuel hose and the grounding cable, each head resting at its start point on the truck.</summary>
    public static Truck FuelTruck(Transform stand, Vector3 at)
    {
        var go = Drivable("FuelTruck", stand, stand.TransformPoint(at), 0, false).gameObject;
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
        // on its right side, behind the cab, the side door's handle, behind it the pump switch, the hose's and the cable's reels ahead of it
        Toggle((ToggleInteraction)Get(truck, "panelInteraction"), new Vector3(1.25f, 1.2f, -3f), new Vector3(0.1f, 0.4f, 0.2f), Enums.PopUpText.PRESS_F_TO_OPEN, Enums.PopUpText.PRESS_F_TO_CLOSE);
        var fuelPanel = ((Component)Get(truck, "fuelPanel")).transform;
        fuelPanel.localPosition = new Vector3(1.2f, 1.2f, -3.6f);
        cistern.CisternPanel.transform.SetParent(fuelPanel, false); // the pump switch, inside the side door
        Toggle(cistern.CisternPanel, Vector3.zero, new Vector3(0.1f, 0.15f, 0.15f), Enums.PopUpText.PRESS_F_TO_START_POMP, Enums.PopUpText.PRESS_F_TO_STOP_POMP);
        foreach (var (reel, rope) in new[] { ("ropeInteraction", "ropeHead"), ("groundingRopeInteraction", "groundingRopeHead") })
            Toggle((ToggleInteraction)Get(truck, reel), ((Component)Get(truck, rope)).transform.localPosition, new Vector3(0.2f, 0.3f, 0.3f), Enums.PopUpText.PRESS_F_TO_PICKUP, Enums.PopUpText.PRESS_F_TO_PUT_DOWN);
        Set(Get(truck, "carDashboard"), "dashboardControl", DashboardControl.Doors);
        go.SetActive(true);
        return truck;
    }
}
