// The level's managers and in-game UI as the scenes hold them: the ring menu's prefabs, the managers the game looks up,
// the pause and end screens, the tablet's parts, the score table, the sounds, and the lights the environment's scripts drive.
using System.Linq;
using JalroRen.UI;
using UnityEngine;
using UnityEngine.UI;
using static SceneWiring;

public static partial class Scenes
{
    /// <summary>The ring menu and its piece, as their prefabs hold them.</summary>
    static partial void RingAndNpcPrefabs(Transform prefabs)
    {
        var ring = Make("UIRing", prefabs).ChildActive();
        ring.AddComponent<RectTransform>();
        Entity(prefabs, Enums.Prefab.UIRing, Fill(ring.AddComponent<Ring>()).gameObject);
        var piece = Make("UIRingPiece", prefabs).ChildActive();
        piece.AddComponent<RectTransform>();
        Entity(prefabs, Enums.Prefab.UIRingPiece, Fill(piece.AddComponent<RingElement>()).gameObject);
        FmodEvents(prefabs.root.GetComponentInChildren<UIAudio>(true)); // the kept managers' interface sounds
    }

    /// <summary>The managers the level's scripts look up, the HUD's score, the pause menu and the end screens, the tablet's parts.</summary>
    static partial void LevelManagers(GameObject global)
    {
        foreach (var type in new[] { typeof(UnityAsyncConnector), typeof(CoroutineCaller), typeof(JalroRen.EvleZa.TimeSystemMultiplayer), typeof(JalroRen.Weather.WeatherSystemMultiplayer) })
            Make(type.Name, global.transform).ChildActive().AddComponent(type);
        VolumeController(global.transform);
        var grid = Make<JalroRen.Graphics.Simulation.Grid>("GpsGrid", global.transform);
        Fill(Set(Set(grid, "gridWorldSize", new Vector2(6000, 6000)), "nodeRadius", 50f)).gameObject.SetActive(true);
        var ui = global.GetComponentInChildren<UIManager>(true);
        var scoreText = (RectTransform)Get(ui, "scoreText");
        scoreText.gameObject.AddComponent<TMPro.TextMeshProUGUI>();
        Set(scoreText.gameObject.AddComponent<UIScoreSystem>(), "scoreText", scoreText.GetComponent<TMPro.TextMeshProUGUI>());
        var endGame = ClosedPanel(ui.transform, "EndGameScreen");
        Replace(ui, "endGameScreen", Fill(Set(endGame.gameObject.AddComponent<EndGameScreen>(), "uiPanel", endGame))); // the one the game finds
        Replace(ui, "endTutorialScreen", Fill(ClosedPanel(ui.transform, "EndTutorialScreen").gameObject.AddComponent<EndTutorialScreen>()));
        var distance = (UIPanel)Get(ui, "planeDistancePanel"); // the follow-me car's distance to the plane it leads
        Set(distance, "texts", new[] { Make<TMPro.TextMeshProUGUI>("Distance", distance.transform).gameObject.ChildActive().GetComponent<TMPro.TextMeshProUGUI>() });
        foreach (var panel in ui.GetComponentsInChildren<UIPanel>(true))
        {
            panel.GetComponent<CanvasGroup>().alpha = 0; // the HUD's signs and screens, closed and without a close button Esc would press
            Set(panel, "closeBtn", null);
        }

        // Esc's pause menu: Resume, Settings, Exit (the game's way out: time, sounds and the player's controls back); the in-game
        // settings, the menu's pages
        var panels = Make<UIPanelsManager>("UIPanelsManager", global.transform);
        var pause = ClosedPanel(panels.transform, "PauseMenu");
        pause.gameObject.AddComponent<JalroRen.ComponentTags.PauseMenuTag>();
        pause.gameObject.AddComponent<JalroRen.ComponentTags.PausingPanelTag>();
        var resume = Child<Button>("Resume", pause.transform);
        resume.onClick.AddPersistentListener<bool>(panels.ToggleEscapePanel, false);
        Child<Button>("Settings", pause.transform).onClick.AddPersistentListener(panels.OpenSettings);
        Child<Button>("Exit", pause.transform).onClick.AddListener(PauseMenu.ExitToMainMenu);
        Set(pause, "closeBtn", resume);
        Fill(pause.gameObject.AddComponent<PauseMenu>());
        var settingsUI = Fill(Make("Settings", panels.transform).ChildActive().Add("JalroRen.Settings.SettingsUI"));
        foreach (var list in settingsUI.GetComponentsInChildren<DropdownListScroll>(true)) list.gameObject.AddComponent<ScrollRect>();
        var settings = SettingsPanel(settingsUI.gameObject, panels.transform);
        Set(Set(panels, "panelActivatedOnEscape", pause), "settingsPanel", settings);
        // the main camera's graphics (anti-aliasing, dynamic resolution) the settings apply, and its focus ahead of it
        var camera = global.transform.Find("MainCamera").gameObject;
        Set(Get(settingsUI, "graphicsSettings"), "mainCamera", camera.AddComponent<UnityEngine.Rendering.HighDefinition.HDAdditionalCameraData>());
        Set(camera.AddComponent<JalroRen.Graphics.CameraGraphicsIntegration>(), "root", camera);
        panels.gameObject.SetActive(true);

        // the tablet: a canvas, its tabs (flights, map, time and weather), its confirmations and the map's message each its own panel
        var tablet = global.GetComponentInChildren<Tablet>(true);
        tablet.gameObject.AddComponent<Canvas>();
        tablet.gameObject.AddComponent<CanvasScaler>();
        tablet.gameObject.AddComponent<GraphicRaycaster>();
        tablet.GetComponent<CanvasGroup>().alpha = 0;
        var tabs = new[] { "FlightsTab", "MapTab", "TimeAndWeatherTab" }.Select(name => ClosedPanel(tablet.transform, name)).ToArray();
        Set(tablet, "mainTabs", tabs);
        Set(tablet, "mainTabToggles", tabs.Select(tab => Child<Toggle>("Toggle", tab.transform)).ToArray());
        var map = (MapViewController)Get(tablet, "mapViewController");
        var message = ClosedPanel(map.transform, "Message");
        Set(map, "messagePanel", Set(message, "texts", new[] { Child<TMPro.TextMeshProUGUI>("Text", message.transform) }));
        // the map's point buttons teleport to their point once confirmed: Yes teleports, No stays
        var pointButton = (MapButton)Get(map, "vehicleBtnPrefab");
        ((Button)Get(pointButton, "button")).onClick.AddPersistentListener(pointButton.OnClick);
        var teleport = ClosedPanel(tablet.transform, "TeleportConfirm");
        Child<Button>("Yes", teleport.transform).onClick.AddPersistentListener(tablet.ApplyTeleport);
        Child<Button>("No", teleport.transform).onClick.AddPersistentListener(tablet.CancelTeleport);
        Set(tablet, "teleportConfirmPanel", teleport);
        // the time menu's hour slider, Revert and Apply (the tablet asks before closing on unapplied changes); one calendar, the
        // time menu's, its days buttons that pick their day
        var timeMenu = tablet.GetComponentInChildren<JalroRen.EvleZa.TimeSystemMenu>(true);
        var hours = (Slider)Get(timeMenu, "hoursSlider");
        Set(hours, "m_MaxValue", 24f);
        hours.onValueChanged.AddPersistentListener(timeMenu.UpdateHours);
        var revert = (Button)Get(timeMenu, "revertButton");
        var apply = (Button)Get(timeMenu, "applyButton");
        revert.interactable = apply.interactable = false;
        revert.onClick.AddPersistentListener(timeMenu.RevertTimeChanges);
        apply.onClick.AddPersistentListener(timeMenu.ApplyTimeChanges);
        Set(tablet, "revertTimeChangesBtn", revert);
        // closing the tablet on unapplied changes asks first: Yes applies them, No reverts them, and the tablet closes
        var timeChanges = ClosedPanel(tablet.transform, "TimeChangesConfirm");
        foreach (var (answer, changes) in new (string, UnityEngine.Events.UnityAction)[] { ("Yes", timeMenu.ApplyTimeChanges), ("No", timeMenu.RevertTimeChanges) })
        {
            var button = Child<Button>(answer, timeChanges.transform);
            button.onClick.AddPersistentListener(timeChanges.Close);
            button.onClick.AddPersistentListener(changes);
            button.onClick.AddPersistentListener(tablet.ContinueClosing);
        }
        Set(tablet, "confirmTimeChangesPanel", timeChanges);
        // the date opens the calendar over its own background panel (Esc closes it; the month and year keys page it)
        var calendar = (CalendarController)Get(timeMenu, "calendarController");
        Object.DestroyImmediate(((Component)Get(tablet, "calendarController")).gameObject);
        Set(tablet, "calendarController", calendar);
        Set(calendar, "calendarBgPanel", ClosedPanel(calendar.transform, "CalendarBackground"));
        Child<Button>("Date", ((Component)Get(timeMenu, "dateSelectionGroup")).transform).onClick.AddPersistentListener(tablet.OpenCalendar);
        var day = ((GameObject)Get(calendar, "dayPrefab")).GetComponent<CalendarDateItem>();
        day.gameObject.AddComponent<RectTransform>();
        day.gameObject.AddComponent<Button>().onClick.AddPersistentListener(day.OnDateItemClick);
        // the weather menu's live toggle; the airport's weather ambience and the plane's sounds with their FMOD events
        var weatherMenu = tablet.GetComponentInChildren<JalroRen.Weather.WeatherSystemMenu>(true);
        var live = (Toggle)Get(weatherMenu, "liveModeToggle");
        live.onValueChanged.AddPersistentListener(weatherMenu.SetLiveMode);
        Set(weatherMenu, "liveButton", live);
        foreach (var weather in (System.Array)Get(global.GetComponentInChildren<WeatherAudio>(true), "airportWeathers"))
            Set(weather, "WeatherAmbient", new FMODUnity.EventReference { Path = "event:/Ambience/" + Get(weather, "AirportICAOShortcut") });
        FmodEvents(global.transform.Find("Assets").GetComponentInChildren<PlaneAudio>(true));
        // the waypoint indicator's marker over its target and its arrow at the screen's edge (blank placeholder sprites)
        var indicator = (Indicator)Get(global.GetComponentInChildren<IndicatorSpawner>(true), "indicatorPrefab");
        foreach (var sprite in new[] { "fullSprite", "halfSprite" })
            Set(indicator, sprite, Sprite.Create(new Texture2D(2, 2) { name = sprite }, new Rect(0, 0, 2, 2), new Vector2(0.5f, 0.5f)));
        // the task tracker's fading and its subtask rows
        var tracker = global.GetComponentInChildren<TaskTrackerUI>(true);
        tracker.gameObject.AddComponent<CanvasGroup>();
        ((Component)Get(tracker, "subtaskPrefab")).gameObject.AddComponent<RectTransform>();
    }

    /// <summary>What the environment's scripts drive, and a teleport point on the apron by stand 1.</summary>
    static partial void EnvironmentObjects(GameObject enviro)
    {
        // the apron's mast lamps by stand 1, their lights and lit lamp heads switched with the day (initialised by the scenario)
        for (int i = 0; i < 2; i++)
        {
            var mast = Make("ApronMast", enviro.transform).ChildActive();
            mast.transform.position = new Vector3(i == 0 ? -40 : 40, 0, -40);
            mast.AddComponent<JalroRen.ComponentTags.InitializableElementTag>();
            mast.AddComponent<Light>();
            mast.AddComponent<UnityEngine.Rendering.HighDefinition.HDAdditionalLightData>();
            Fill(mast.AddComponent<JalroRen.Graphics.LightInstance>());
            var head = Make("LampHead", mast.transform).ChildActive();
            head.AddComponent<JalroRen.ComponentTags.InitializableElementTag>();
            head.AddComponent<MeshFilter>().mesh = new Mesh();
            Set(head.AddComponent<JalroRen.Graphics.LightMesh>(), "renderer", head.AddComponent<MeshRenderer>());
        }
        // the apron's reflection probe, rendered again when the time of day changes
        var probe = Make("ReflectionProbe", enviro.transform);
        Set(Set(probe.AddComponent<JalroRen.Graphics.ReflectionProbeUpdater>(), "probe", probe.GetComponent<ReflectionProbe>()), "data", probe.AddComponent<UnityEngine.Rendering.HighDefinition.HDAdditionalReflectionData>());
        probe.SetActive(true);
        // the apron's static props (the stands' markers' posts), drawn GPU-instanced as one batch
        var props = Make("StaticProps", enviro.transform).ChildActive();
        var postMesh = new Mesh();
        var postMaterial = new Material((Shader)null) { name = "Post" };
        for (int i = 0; i < 8; i++)
        {
            var post = Make("Post", props.transform);
            post.transform.position = new Vector3(-35 + 10 * i, 0, -45);
            post.AddComponent<MeshFilter>().sharedMesh = postMesh;
            post.AddComponent<MeshRenderer>().sharedMaterial = postMaterial;
            Set(Set(post.AddComponent<JalroRen.Graphics.Optimization.StaticGPUInstance>(), "mesh", post.GetComponent<MeshFilter>()), "rend", post.GetComponent<MeshRenderer>());
            post.SetActive(true);
        }
        TeleportPoint(Make("ApronTeleportPoint", enviro.transform).ChildActive(), Enums.TeleportPointName.TELEPORT_POINT).transform.position = new Vector3(-20, 0, -30);
    }

    /// <summary>The tablet map's point of each of the level's vehicles that has one, under its name from the texts table, on the
    /// ground beside its driver's door (it moves with the vehicle).</summary>
    static void VehicleTeleportPoints(GameObject logic)
    {
        var names = new System.Collections.Generic.Dictionary<string, Enums.TeleportPointName> {
            ["FuelTruck"] = Enums.TeleportPointName.VEHICLE_NAME_TUNKER, ["StairsCar"] = Enums.TeleportPointName.VEHICLE_NAME_STAIRSCAR,
            ["CateringCar"] = Enums.TeleportPointName.VEHICLE_NAME_CATERING, ["BeltLoader"] = Enums.TeleportPointName.VEHICLE_NAME_TLD_NBL,
            ["BaggageTractor"] = Enums.TeleportPointName.VEHICLE_NAME_MULAG, ["Tug"] = Enums.TeleportPointName.VEHICLE_NAME_TUG660,
            ["ShuttleBus"] = Enums.TeleportPointName.VEHICLE_NAME_COBUS, ["FollowMe"] = Enums.TeleportPointName.VEHICLE_NAME_FOLLOWME };
        foreach (var vehicle in logic.GetComponentsInChildren<JalroRen.Vehicles.VehicleController>(true))
        {
            if (!names.TryGetValue(vehicle.name, out var name)) continue; // a towbar or a cart: none
            var point = TeleportPoint(vehicle.gameObject, name);
            point.transform.localPosition = new Vector3(-3, 0, 0);
            Set(vehicle, "teleportPoint", point);
        }
    }

    /// <summary>A teleport point the tablet's map lists (a vehicle's, or a place's), free while nothing of the vehicles' layer
    /// stands within 1.5 m of it.</summary>
    public static TeleportPoint TeleportPoint(GameObject at, Enums.TeleportPointName name)
    {
        var point = Make<TeleportPoint>("TeleportPoint", at.transform);
        point.gameObject.AddComponent<TMPro.TextMeshPro>();
        var cast = Set(Set(Set(point.gameObject.AddComponent<JalroRen.Conditions.Condition_SphereCast>(), "layerMask", (LayerMask)(1 << 9)), "range", 1.5f), "inverted", true);
        Fill(Set(Set(point, "teleportPointCast", cast), "pointName", name)).gameObject.SetActive(true);
        return point;
    }

    /// <summary>A vehicle's side mirrors: their glass, drawn with the mirrors' shader, and the camera that renders what they show
    /// (the tablet switches them off while it is up).</summary>
    static JalroRen.Graphics.Mirrors Mirrors(Transform vehicle)
    {
        var mirrors = Make<JalroRen.Graphics.Mirrors>("Mirrors", vehicle);
        var glass = Make<MeshRenderer>("Glass", mirrors.transform);
        glass.sharedMaterial = new Material(Shader.Find("HDRP/SpecialFX/Mirrors"));
        glass.gameObject.SetActive(true);
        Set(mirrors, "mirrors", new[] { new JalroRen.Graphics.Mirrors.Mirror { renderer = glass } });
        mirrors.gameObject.SetActive(true);
        return mirrors;
    }

    /// <summary>The sky's, the fog's and the post-processing volumes, with the profiles of each time of day and each weather.</summary>
    static void VolumeController(Transform parent)
    {
        var volumes = Make("VolumeController", parent);
        UnityEngine.Rendering.Volume Volume(string name, UnityEngine.Rendering.VolumeProfile profile)
        {
            var volume = Make<UnityEngine.Rendering.Volume>(name, volumes.transform);
            volume.gameObject.SetActive(true);
            volume.profile = profile;
            return volume;
        }
        Volume("Sky", skyProfile);
        var controller = volumes.AddComponent<JalroRen.Graphics.VolumeController>();
        controller.mainPostProcess = Volume("PostProcess", postProcessProfile);
        controller.exposurePostProcess = Volume("ExposurePostProcess", Profile(typeof(UnityEngine.Rendering.HighDefinition.Exposure)));
        controller.rainPostProcess = Volume("RainPostProcess", Profile(typeof(JalroRen.Graphics.Refraction)));
        var dayTimes = ScriptableObject.CreateInstance<JalroRen.Graphics.VolumeSettingsPerDayTime>();
        foreach (var time in new[] { "dawn", "sunriseStart", "sunsetEnd", "dusk" }) Set(dayTimes, time, SkyProfile());
        var weathers = ScriptableObject.CreateInstance<JalroRen.Graphics.VolumeSettingsPerWeather>();
        foreach (var (weather, lux) in new[] { ("clearSky", 100000), ("overcast", 20000), ("rain", 15000), ("storm", 8000), ("fog", 10000), ("snow", 20000), ("blizzard", 8000) })
            Set(weathers, weather, new JalroRen.Graphics.WeatherOptions { profile = SkyProfile(), sunIntensity = lux });
        var particles = Make("Particles", volumes.transform); // stays inactive: the weathers' particle prefabs
        foreach (var name in new[] { "rainParticles", "snowParticles", "stormParticles", "blizzardParticles" })
            Set(weathers, name, Make<ParticleSystem>(name, particles.transform));
        Set(Set(controller, "volumeSettingsPerDayTimeSetup", dayTimes), "volumeSettingsPerWeatherSetup", weathers);
        volumes.SetActive(true);
    }

    static UnityEngine.Rendering.VolumeProfile SkyProfile() => Profile(typeof(UnityEngine.Rendering.HighDefinition.VolumetricClouds),
        typeof(UnityEngine.Rendering.HighDefinition.Fog), typeof(UnityEngine.Rendering.HighDefinition.PhysicallyBasedSky));

    static UnityEngine.Rendering.VolumeProfile Profile(params System.Type[] components)
    {
        var profile = ScriptableObject.CreateInstance<UnityEngine.Rendering.VolumeProfile>();
        foreach (var type in components) profile.components.Add((UnityEngine.Rendering.VolumeComponent)ScriptableObject.CreateInstance(type));
        return profile;
    }

    /// <summary>Gives each sound a component plays and has no FMOD event for yet its event, event:/Class/field, as the scene's references name them.</summary>
    static void FmodEvents(Component audio)
    {
        foreach (var f in audio.GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
        {
            var path = new FMODUnity.EventReference { Path = "event:/" + audio.GetType().Name + "/" + f.Name };
            if (f.FieldType == typeof(FMODUnity.EventReference) && ((FMODUnity.EventReference)f.GetValue(audio)).IsNull) f.SetValue(audio, path);
            else if (f.FieldType == typeof(FmodEvent) && (f.GetValue(audio) as FmodEvent)?.IsNull() != false) f.SetValue(audio, New(typeof(FmodEvent), "eventReference", path));
        }
    }

    /// <summary>A panel as a scene holds it closed: a UI object whose canvas group is see-through until it opens.</summary>
    static UIPanel ClosedPanel(Transform parent, string name)
    {
        var panel = Make(name, parent);
        if (panel.GetComponent<RectTransform>() == null) panel.AddComponent<RectTransform>();
        panel.AddComponent<CanvasGroup>().alpha = 0;
        return panel.ChildActive().AddComponent<UIPanel>();
    }

    static T Child<T>(string name, Transform parent) where T : Component
    {
        var child = Make<T>(name, parent);
        child.gameObject.SetActive(true);
        return child;
    }
}
