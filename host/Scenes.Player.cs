// The player on foot as the level holds it: the player's fields (its cameras, carry point, layers, throw force), the
// apron's ground, the managers of what the player picks up and throws, the popups, the gamepad's virtual cursor, a few
// pick-ups, the safe room and the playable area's barriers.
using System.Collections.Generic;
using Cinemachine;
using JalroRen.Interactions;
using JalroRen.Player;
using StarterAssets;
using UnityEngine;
using UnityEngine.UI;
using static SceneWiring;

public static partial class Scenes
{
    const int PickupObjectLayer = 18; // the layer PickupObject gives its free objects

    /// <summary>The ground of the apron: what the player stands on and thrown things land on.</summary>
    public static int GroundLayer => LayerMask.NameToLayer("Ground");

    /// <summary>The layers the player's look ray reaches: interactive objects and pick-ups.</summary>
    public static LayerMask InteractionLayers => LayerMask.GetMask("Interactive") | 1 << PickupObjectLayer;

    /// <summary>The start as the player plays it: the menu, the scenario picked, its level; answers the player on foot there.</summary>
    public static Character OnFoot(string scenario = "FirstDeparture")
    {
        Program.FramesToRun = 60;
        Program.Run(new[] { scenario }, false);
        return PlayerManager.GetInstance().GetCharacter();
    }

    /// <summary>The register of the objects the player picks up and the vehicles, with their respawn points: in the airport's
    /// logic, as its vehicles and pick-ups register at their start, before GlobalLogic loads.</summary>
    static void PhysicalObjects(GameObject logic)
    {
        var objects = Make("PhysicalObjectManager", logic.transform).ChildActive();
        Fill(objects.AddComponent<PhysicalObjectManager>());
        var spawns = objects.AddComponent<PhysicalObjectSpawnPoints>();
        Set(Set(spawns, "defaultSpawnPoint", At(Make("DefaultSpawnPoint", objects.transform).ChildActive(), 6, 1, -32)),
            "vehicleSpawnPoint", At(Make("VehicleSpawnPoint", objects.transform).ChildActive(), 20, 1, -40));
    }

    static partial void PlayerOnFoot(GameObject global, GameObject player)
    {
        player.AddComponent<JalroRen.ComponentTags.InitializableElementTag>(); // the scenario's start puts it at the spawn point
        var root = player.transform.Find("PlayerCameraRoot");
        root.localPosition = new Vector3(0, 1.65f, 0);
        var character = player.GetComponent<Character>();
        var manager = player.GetComponent<PlayerManager>();
        var controller = player.GetComponent<FirstPersonController>();
        Set(Replace(controller, "cinemachineCameraTarget", root), "groundLayers", (LayerMask)(1 << GroundLayer));
        Set(character, "playerCharacterController", player.GetComponent<CharacterController>());
        Set(character, "interactionLayer", InteractionLayers);
        Set(character, "ringCheckLayer", (LayerMask)(1 << RingAreaLayer)); // the areas where the ring offers a vehicle's or the plane's actions
        // the vehicles' driving input, switched on while the player drives (not the player's own PlayerInput: walking stopped on getting out)
        Set(character, "vehicleInputReceiver", player.AddComponent<NWH.VehiclePhysics2.Input.InputSystemVehicleInputProvider>());
        Set(character, "pushForce", new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 3)));
        foreach (var box in Marker(character, Enums.AreaObject.Player).GetComponents<Collider>()) box.isTrigger = true; // the areas find it; nothing rests on it
        Replace(manager, "playerCapsuleTransform", player.transform);
        var mainCamera = global.transform.Find("MainCamera");
        Replace(Replace(manager, "mainCameraTransform", mainCamera), "mainCameraTransfrom", mainCamera);
        var carry = Make("CarryObjectPoint", root).ChildActive().transform;
        carry.localPosition = new Vector3(0, 0, 1.2f);
        Replace(manager, "carryObjectPoint", carry);
        // the cameras: the eyes follow the camera root, the tablet's takes over when switched on, the marshall's waits below
        var follow = VirtualCamera("PlayerFollowCamera", root, root, 10);
        follow.gameObject.AddComponent<CinemachineBasicMultiChannelPerlin>();
        Replace(Replace(manager, "playerFollowCamera", follow), "firstPersonController", controller);
        Replace(character, "followCameraTransform", follow.transform);
        var tablet = VirtualCamera("PlayerTabletCamera", root, root, 11);
        tablet.enabled = false;
        Replace(character, "playerTabletCamera", tablet);
        Replace(character, "tabletTransform", (Transform)Get(manager, "tabletTransform")); // one point the tablet hangs on, brought under the main camera
        var body = (GameObject)Get(manager, "playerThirdPersonBody"); // the body the marshall signals with
        // its gestures: the crossed arms held while the plane stops (5 s), then the engines cut, after which the player is on foot again
        var gestures = new RuntimeAnimatorController();
        foreach (var (state, next, parameter, length) in new[] { ("Idle", "Stop", "Stop", 0f), ("Stop", "TurnOffEngine", null, 5f), ("TurnOffEngine", "Idle", null, 2f) })
            gestures.states.Add(new AnimatorState { name = state, motion = new AnimationClip { length = length }, transitions = { new AnimatorStateTransition { destinationState = next, parameter = parameter, hasExitTime = parameter == null } } });
        gestures.states[2].behaviours.Add(ScriptableObject.CreateInstance<MarshallTurnOff>());
        body.AddComponent<Animator>().runtimeAnimatorController = gestures;
        Replace(manager, "marshallCamera", VirtualCamera("MarshallCamera", body.transform, null, 9));
        var ground = Make("Apron", global.transform).ChildActive();
        ground.layer = GroundLayer;
        Box(ground, new Vector3(4000, 1, 4000), new Vector3(0, -0.5f, 0));

        // what the player picks up, throws and reads (the objects' register stands in the airport's logic: PhysicalObjects)
        FmodEvents(Fill(Make("InteractionAudio", global.transform).ChildActive().AddComponent<InteractionAudio>()));
        var canvas = Make("PlayerCanvas", global.transform).ChildActive();
        canvas.AddComponent<Canvas>();
        Make("ThrowPowerBar", canvas.transform).ChildActive().AddComponent<Slider>().gameObject.AddComponent<ThrowPowerBar>();
        var hint = (JalroRen.UI.Hint)Get(Fill(Make("PopupsManager", canvas.transform).ChildActive().AddComponent<PopupsManager>()), "HintPrefab");
        foreach (var text in new[] { "titleText", "descriptionText" }) // what a hint shows (a vehicle's, F5)
            Set(hint, text, Make(text, hint.transform).ChildActive().AddComponent<TMPro.TextMeshProUGUI>());
        var popups = Make("InteractionPopups", canvas.transform);
        var popup = Make("Popup", popups.transform).ChildActive();
        Make("Text", popup.transform).ChildActive().AddComponent<TMPro.TextMeshProUGUI>();
        Fill(Set(popups.AddComponent<JalroRen.UI.InteractionPopupsManager>(), "popup", popup)).gameObject.SetActive(true);
        // the virtual cursor a gamepad steers over a panel in use: an overlay covering the screen, its ray finding the panels' handles
        var cursorPanel = (VirtualCursorPanel)Get(manager, "virtualCursorPanel");
        cursorPanel.transform.SetParent(global.transform, false);
        var overlay = (RectTransform)cursorPanel.gameObject.AddComponent<Canvas>().transform;
        overlay.gameObject.AddComponent<CanvasScaler>();
        overlay.sizeDelta = new Vector2(Screen.width, Screen.height);
        overlay.position = overlay.sizeDelta / 2;
        Set(Set(Replace(cursorPanel, "panel", overlay), "layerMask", (LayerMask)LayerMask.GetMask("Interactive")), "rayDistance", 3f); // the look's reach
        ((Component)Get(cursorPanel, "cursor")).gameObject.SetActive(false);
        cursorPanel.gameObject.SetActive(false); // shown with a panel

        // two cones and a bag on the apron beside the spawn point
        var pickups = Make("Pickups", global.transform).ChildActive().transform;
        Pickup<Bollard>("Cone", pickups, new Vector3(6, 0, -30), new Vector3(0.4f, 0.7f, 0.4f), true, Enums.AreaObject.Bollard);
        Pickup<Bollard>("Cone", pickups, new Vector3(6, 0, -29.4f), new Vector3(0.4f, 0.7f, 0.4f), true, Enums.AreaObject.Bollard);
        Pickup<PickupObject>("Bag", pickups, new Vector3(6, 0, -27), new Vector3(0.6f, 0.4f, 0.3f), false, Enums.AreaObject.Luggage);

        // the safe room a stuck player is taken to, and its sign by the spawn point (out of reach of where the player appears) that takes them there
        At(Make("PlayerSafeRoom", global.transform).ChildActive(), -10, 0, -40).gameObject.AddComponent<PlayerSafeRoom>();
        var sign = At(Make("StuckSign", global.transform).ChildActive(), -9, 0, -33).gameObject;
        sign.layer = LayerMask.NameToLayer("Interactive");
        Box(sign, new Vector3(1, 2, 0.2f), new Vector3(0, 1, 0));
        var stuck = Fill(sign.AddComponent<Interaction>());
        stuck.OnInteractionStart.AddListener(stuck.TeleportPlayerToSafeRoom);
        Fill(Set(Set(sign.AddComponent<InteractionTrigger_MouseHover>(), "interaction", stuck), "popupTextKey", "STUCK"), 3, "secondInteraction");

        // the playable area: inside it things stay, beyond it they are brought back
        Barrier(global.transform, "BarrierInside", Vector3.zero, new Vector3(2000, 400, 2000));
        foreach (var side in new[] { Vector3.forward, Vector3.back, Vector3.left, Vector3.right })
            Barrier(global.transform, "BarrierOutside", side * 1100, new Vector3(side.x == 0 ? 2400 : 200, 400, side.z == 0 ? 2400 : 200));
    }

    /// <summary>Sets a field that Fill gave a blank object of its own, and takes that blank object away.</summary>
    static T Replace<T>(T target, string field, Object value) where T : Component
    {
        var old = Get(target, field) as Object;
        var blank = old as GameObject ?? (old as Component)?.gameObject;
        if (blank != null && blank.name == field && blank != value) Object.DestroyImmediate(blank);
        return Set(target, field, value);
    }

    static CinemachineVirtualCamera VirtualCamera(string name, Transform parent, Transform follow, int priority)
    {
        var camera = Make(name, parent).ChildActive().AddComponent<CinemachineVirtualCamera>();
        camera.Follow = follow;
        camera.Priority = priority;
        return camera;
    }

    static Transform At(GameObject go, float x, float y, float z)
    {
        go.transform.position = new Vector3(x, y, z);
        return go.transform;
    }

    /// <summary>A pick-up standing on the ground: its body and collider on the pick-ups' layer, and the interaction
    /// the player's look ray finds.</summary>
    static T Pickup<T>(string name, Transform parent, Vector3 position, Vector3 size, bool stackable, Enums.AreaObject area) where T : PickupObject
    {
        var go = Make(name, parent);
        go.layer = PickupObjectLayer;
        go.transform.position = position;
        if (area == Enums.AreaObject.Bollard) // a cone's model stands on its forward axis (its stack and the plane's cone places read it so; R turns a held one upright)
            go.transform.rotation = Quaternion.Euler(Set(go.AddComponent<DefaultRotation>(), "Rotation", new Vector3(-90, 0, 0)).Rotation);
        go.AddComponent<Rigidbody>();
        var local = Quaternion.Inverse(go.transform.rotation) * size; // the boxes in the model's own axes
        var collider = Box(go, new Vector3(Mathf.Abs(local.x), Mathf.Abs(local.y), Mathf.Abs(local.z)), Quaternion.Inverse(go.transform.rotation) * new Vector3(0, size.y / 2, 0));
        var interaction = Make("Interaction", go.transform).ChildActive();
        interaction.layer = LayerMask.NameToLayer("Interactive"); // not the pick-up layer, which a carry leaves on it (it is off while carried)
        Box(interaction, collider.size * 1.2f, collider.center).isTrigger = true;
        var check = Make("Check", go.transform).ChildActive(); // what the areas that count cones and bags find
        Box(check, collider.size, collider.center).isTrigger = true;
        var pickup = go.AddComponent<T>();
        Set(Set(Set(pickup, "Collider", collider), "interaction", Fill(interaction.AddComponent<SingleInteraction>())), "stackable", stackable);
        Set(pickup, "checkPickup", Set(Set(check.AddComponent<CheckObject>(), "areaObject", area), "owner", pickup));
        Set(pickup, "stackCollider", Make("Stack", go.transform).AddComponent<BoxCollider>()); // shown while others are stacked on it
        Fill(pickup, 3, "clothCollider");
        go.SetActive(true);
        return pickup;
    }

    /// <summary>Puts a handle where its part stands on its owner (the position is the owner's local one): a box on the
    /// Interactive layer that the player's look ray finds, and the prompt that names what it does.</summary>
    public static T Handle<T>(T interaction, Vector3 at, Vector3 size, Enums.PopUpText prompt) where T : Component
    {
        interaction.transform.localPosition = at;
        interaction.gameObject.layer = LayerMask.NameToLayer("Interactive");
        var box = interaction.GetComponent<BoxCollider>() ?? interaction.gameObject.AddComponent<BoxCollider>();
        box.size = size;
        box.isTrigger = true;
        return Set(interaction, "popUpText", prompt);
    }

    static void Barrier(Transform parent, string tag, Vector3 center, Vector3 size)
    {
        var barrier = Make(tag, parent).ChildActive();
        barrier.tag = tag;
        barrier.transform.position = center;
        Box(barrier, size, Vector3.zero).isTrigger = true;
    }

    static BoxCollider Box(GameObject go, Vector3 size, Vector3 center)
    {
        var box = go.AddComponent<BoxCollider>();
        box.size = size;
        box.center = center;
        return box;
    }
}
