// The scenes the game loads, as the start builds them from the game's own classes (the editor's part: the objects
// a scene holds and the fields it sets). Classes still out of the build are named in the log and left out.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static SceneWiring;

public static partial class Scenes
{
    // What each part of the level adds to the scenes, in its own file (host/Scenes.*.cs); a part not written is left out.
    static partial void MenuPanels(GameObject managers, GameObject canvas, Component menu);
    static partial void MultiplayerMenu(GameObject managers, GameObject canvas, Component menu);
    static partial void EnvironmentObjects(GameObject enviro);
    static partial void Terminal(GameObject enviro);
    static partial void StandEquipment(GameObject logic, GameObject stand);
    static partial void TurnaroundEquipment(GameObject logic, GameObject stand);
    static partial void Vehicles(GameObject logic, GameObject stand);
    static partial void LevelManagers(GameObject global);
    static partial void PlayerOnFoot(GameObject global, GameObject player);
    static partial void PlaneEquipment(Component plane);
    static partial void PlaneTurnaround(Component plane);
    // the prefabs the kept EntityManager hands out, each part adding its own with Entity(prefabs, name, prefab)
    static partial void RingAndNpcPrefabs(Transform prefabs);
    static partial void EquipmentPrefabs(Transform prefabs);
    static partial void TurnaroundPrefabs(Transform prefabs);
    static partial void MenuPrefabs(Transform prefabs);
    static partial void MultiplayerPrefabs(Transform prefabs);

    static AirportSceneReferences airport;
    static AirportSO airportSO;
    static UnityEngine.Rendering.VolumeProfile skyProfile; // the sky's profile asset: the level's Sky volume and the graphics settings hold it
    static UnityEngine.Rendering.VolumeProfile postProcessProfile, rayTracingProfile; // the post-processing's and the ray tracing's: the level's PostProcess volume and the graphics settings hold the first

    public static void Register()
    {
        // the folders a player build ships: custom scenarios, and the community's plane skins two folders up (as the game puts it)
        System.IO.Directory.CreateDirectory(System.IO.Path.Combine(Application.streamingAssetsPath, "Scenarios"));
        System.IO.Directory.CreateDirectory(System.IO.Path.Combine(System.IO.Path.GetFullPath(System.IO.Path.Combine(Application.streamingAssetsPath, @"..\..\")), "Community", "PlaneSkins"));
        airport = Resources.Load<AirportSceneReferences>("Airports/Keflavik");
        airportSO = ScriptableObject.CreateInstance<AirportSO>();
        Set(airportSO, "AirportName", "Keflavik");
        Set(airportSO, "AirportType", airport.GetAirportType());
        Set(airportSO, "descriptionTag", "KEFLAVIK_DESCRIPTION");
        Set(airportSO, "airportSceneReferences", airport);
        skyProfile = SkyProfile();
        postProcessProfile = Profile(typeof(UnityEngine.Rendering.HighDefinition.HDShadowSettings), typeof(UnityEngine.Rendering.HighDefinition.ScreenSpaceReflection),
            typeof(UnityEngine.Rendering.HighDefinition.GlobalIllumination), typeof(UnityEngine.Rendering.HighDefinition.MotionBlur), typeof(UnityEngine.Rendering.HighDefinition.DepthOfField),
            typeof(UnityEngine.Rendering.HighDefinition.ChromaticAberration), typeof(UnityEngine.Rendering.HighDefinition.Exposure));
        rayTracingProfile = Profile(typeof(UnityEngine.Rendering.HighDefinition.GlobalIllumination));

        SceneManager.RegisterBuilder("MainMenu", MainMenu);
        SceneManager.RegisterBuilder("NewMainMenu", NewMainMenu);
        SceneManager.RegisterBuilder("MapLoader", MapLoader);
        SceneManager.RegisterBuilder("GlobalLogic", GlobalLogic);
        SceneManager.RegisterBuilder(airport.AirportEnviroScene, AirportEnviro);
        SceneManager.RegisterBuilder(airport.AirportLogicScene, AirportLogic);
        SceneManager.RegisterBuilder(airport.AirportTutorialsScene, AirportTutorials);
    }

    /// <summary>The player's clicks: back from the devices panel of the first launch, Play, scenario mode, the airport,
    /// the scenario, Play, and Play again when the level has loaded.</summary>
    public static void Play(string scenario)
    {
        if (Find("DevicePanel") is Component devices) Click(Get(devices, "backButton"));
        Click(GameObject.Find("PlayButton"));
        Click(Get(Find("GameModePanel"), "scenarioModeButton"));
        Click(Find("AirportButton"));
        dynamic panel = Find("ScenerioPanel");
        foreach (dynamic toggle in panel.GetComponentsInChildren(Game("ScenarioToggle")))
            if (toggle.Data.ScenarioName == scenario && toggle != panel.SelectedScenerio) Click(toggle.BasicToggle.GetToggle());
        if (panel.SelectedScenerio?.Data.ScenarioName != scenario) throw new System.ArgumentException("No scenario of that name: " + scenario);
        Click(Get(panel, "playButton"));
        Engine.RunUntil(() => Find("MapLoader") is Component loader && ((Button)Get(loader, "playButton")).gameObject.activeInHierarchy, 600);
        Click(Get(Find("MapLoader"), "playButton"));
    }

    static System.Type Game(string type) => System.Reflection.Assembly.Load("Game").GetType(type);

    /// <summary>Gives the EntityManager above the prefabs holder a prefab under its name.</summary>
    public static GameObject Entity(Transform prefabs, Enums.Prefab name, GameObject prefab)
    {
        var list = (System.Collections.IList)Get(prefabs.GetComponentInParent<EntityManager>(true), "entityObjects");
        list.Add(New(typeof(EntityManager).GetNestedType("EntityObject", System.Reflection.BindingFlags.NonPublic), "gameObj", prefab, "name", name));
        return prefab;
    }

    static Component Find(string type) => Object.FindObjectsOfType(Game(type)).Cast<Component>().FirstOrDefault();

    static void Click(object ui)
    {
        var go = ui as GameObject ?? ((Component)ui).gameObject;
        go.GetComponents<Component>().OfType<UnityEngine.EventSystems.ISubmitHandler>().First().OnSubmit(null);
        Engine.RunFrames(2);
    }

    // ---- MainMenu: the managers kept for the whole game, and the menu with its panels ----
    /// <summary>The first scene: the managers kept for the whole game, started a frame before the menu (NewMainMenu) comes.</summary>
    static void MainMenu()
    {
        KeptManagers();
        SceneManager.LoadSceneAsync("NewMainMenu");
    }

    /// <summary>The menu, on the kept managers (the first time and each time the player comes back from a level).</summary>
    static void NewMainMenu() => MainMenu(Object.FindObjectOfType<EntityManager>().transform.parent.gameObject);

    static GameObject KeptManagers()
    {
        var managers = Make("Managers");
        Make<FishNet.Managing.NetworkManager>("NetworkManager", managers.transform).gameObject.ChildActive();
        Make<SteamManager>("SteamManager", managers.transform).gameObject.ChildActive();
        Make<UnityEngine.EventSystems.EventSystem>("EventSystem", managers.transform).gameObject.ChildActive();
        foreach (var type in new[] { "LocalNetworkManager", "ScenesManager", "InputManager", "AudioManager", "DeviceManager", "PlatformManager", "SkinManager", "UIAudio", "TeleportManager" })
            Fill(Make(type, managers.transform).ChildActive().Add(type));
        // every sound the audio manager plays, each with its FMOD event
        var sounds = new List<object>();
        foreach (var audio in System.Enum.GetValues(typeof(Enums.Audio)))
            sounds.Add(New(Game("AudioManager+AudioObject"), "audio", audio, "fmodEvent",
                New(typeof(FmodEvent), "eventReference", new FMODUnity.EventReference { Path = "event:/" + audio })));
        Set(managers.GetComponentInChildren(Game("AudioManager"), true), "audioObjects", sounds);
        // the EntityManager, kept with the managers, and the prefabs it hands out (an inactive holder: assets, not scene objects)
        var entities = Make("EntityManager", managers.transform).ChildActive().AddComponent<EntityManager>();
        var entityPrefabs = Make("Prefabs", entities.transform).transform;
        Set(entities, "entityObjects", new List<object>());
        RingAndNpcPrefabs(entityPrefabs);
        EquipmentPrefabs(entityPrefabs);
        TurnaroundPrefabs(entityPrefabs);
        MenuPrefabs(entityPrefabs);
        MultiplayerPrefabs(entityPrefabs);
        // the default livery the scene's skin manager holds for the one plane (under its type, as the skins name it), with the
        // texture a skin may replace and its set of cones (a prefab)
        var skins = managers.GetComponentInChildren(Game("SkinManager"), true);
        var cones = Make("Cones", Make("Assets", skins.transform).transform).ChildActive();
        Set(skins, "defaultSkinsDatas", new[] { New(Game("SkinManager+DefaultSkinData"), "planeName", "B737", "defaultSkinName", "Default",
            "textures2D", new List<Texture2D> { new Texture2D(2, 2) { name = "Fuselage" } }, "bollardPrefabs", new List<GameObject> { cones }) });
        Set(skins, "planeSkins", new[] { New(Game("PlaneSkin"), "skinName", "Default",
            "planeName", "B737", "airlineName", "Icelandair", "airlinePrefix", "FI", "skinType", "Default", "selected", true,
            "textures2D", new List<Texture2D>(), "bollardPrefabIndexes", new[] { 1 },
            "airports", new List<EAirportType> { airport.GetAirportType() }) });
        managers.SetActive(true);
        return managers;
    }

    static void MainMenu(GameObject managers)
    {
        var canvas = Make("Canvas");
        Fill(Make("Settings", canvas.transform).ChildActive().Add("JalroRen.Settings.SettingsUI"));
        if (Game("DropdownListScroll") is System.Type listScroll)
            foreach (var list in canvas.GetComponentsInChildren(listScroll, true)) list.gameObject.AddComponent<ScrollRect>();
        // the hangar's showcase (Resources/MainMenuData) refers to prefabs: the plane on show and the season's decorations
        if (Resources.Load("MainMenuData", Game("ShowcaseData")) is Object showcase)
        {
            var prefabs = Make("Prefabs", canvas.transform);
            var onShow = Make("B 737 MAX 8", prefabs.transform).ChildActive().Add("PlaneSkinGraphics"); // its model, without cones
            Fill(Set(onShow, "planeName", "B737"), 2, "plane", "bollardPointsContainer");
            Fuselage(onShow.transform);
            Set(showcase, "data", new[] { New(Game("ShowcaseData+AssetData"), "vehicleName", "B 737 MAX 8", "descriptionTag", "", "vehicle", onShow.gameObject, "scaleOverride", 1f) });
            Set(showcase, "templates", System.Enum.GetValues(typeof(Enums.ExclusiveEvent)).Cast<object>()
                .Select(e => New(Game("ShowcaseData+HangarTemplate"), "templatePrefab", Make(e.ToString(), prefabs.transform).ChildActive(), "type", e)).ToList());
        }
        var hangar = Make("Hangar", canvas.transform).ChildActive();
        Set(hangar.Add("JalroRen.UI.Fade"), "initializeOnAwake", true);
        Fill(hangar.Add("JalroRen.UI.HangarManager"));
        Fill(Make("MenuPanels", canvas.transform).ChildActive().Add("MenuPanelManager"));
        var menu = Make("MainMenu", canvas.transform).ChildActive().Add("MainMenu");
        if (menu != null)
        {
            var topBar = Make("TopBar", menu.transform).Add("MainMenuTopBar");
            var crumbs = Make("Crumbs", topBar.transform).ChildActive();
            for (int i = 0; i < 4; i++)
            {
                Make("Crumb", crumbs.transform).ChildActive().AddComponent<TMPro.TextMeshProUGUI>();
                Make("Arrow", crumbs.transform).ChildActive().AddComponent<Image>();
            }
            var main = Panel(menu, "MainButtons", "MainMenuPanel");
            var gameMode = Panel(menu, "GameMode", "GameModePanel");
            var play = Make("PlayButton", main.transform).ChildActive().AddComponent<Button>();
            play.onClick.AddListener(() => ((dynamic)gameMode).Init());
            var scenario = Panel(menu, "Scenario", "ScenerioPanel");
            var challenge = Set(Panel(menu, "Challenge", "ScenerioPanel"), "challenge", true);
            var selection = Set(Panel(menu, "ScenarioSelection", "ScenerioSelectionPanel"), "scenerioPanel", scenario);
            var challengeSelection = Set(Panel(menu, "ChallengeSelection", "ScenerioSelectionPanel"), "scenerioPanel", challenge);
            foreach (var s in new[] { selection, challengeSelection }) Set(s, "airportsData", new[] { airportSO });
            var freePlay = Set(Panel(menu, "FreePlaySelection", "FreePlayAirportSelectionPanel"), "airportsData", new[] { airportSO });
            Set(freePlay, "airportSceneReferences", new List<AirportSceneReferences> { airport });
            Set(menu, "topBar", topBar);
            Set(menu, "firstPanel", main);
            Set(menu, "mainButtonsPanel", main);
            Set(menu, "tutorialsPanel", Panel(menu, "Tutorials", "MainMenuPanel"));
            Set(menu, "devicePanel", Panel(menu, "Devices", "DevicePanel"));
            Set(menu, "gameModePanel", gameMode);
            Set(menu, "scenarioSelectionPanel", selection);
            Set(menu, "challengeScenarioSelectionPanel", challengeSelection);
            Set(menu, "freePlayScenarioSelectionPanel", freePlay);
            Set(menu, "scenarioPanel", scenario);
            Set(menu, "challengeScenarioPanel", challenge);
            Set(menu, "airportsSO", new List<AirportSO> { airportSO });
            JsonUtility.FromJsonOverwrite("{\"airportsCode\":[{\"Type\":\"" + airport.GetAirportType() + "\",\"Code\":\"" + airport.AirportICAO + "\"}]}", menu);
            Fill(menu);
            foreach (var panel in menu.GetComponentsInChildren(Game("MainMenuPanel"), true)) Fill(panel, 3, panel == main ? new[] { "backButton" } : new string[0]); // the root panel has no back
            foreach (var panel in new[] { scenario, challenge }) ((Toggle)Get(panel, "standarToggle")).SetIsOnWithoutNotify(true);
        }
        MenuPanels(managers, canvas, menu);
        MultiplayerMenu(managers, canvas, menu);
        Complete(canvas);
        canvas.SetActive(true);
    }

    /// <summary>A menu panel, inactive until the menu opens it; the airport lists get one button, the scenario list a scroll view.</summary>
    static Component Panel(Component menu, string name, string type)
    {
        var panel = Make(name, menu.transform).Add(type);
        if (panel != null && type.EndsWith("SelectionPanel"))
        {
            var button = Make("AirportButton", panel.transform);
            button.AddComponent<Button>();
            Set(panel, "airportButtonPrefab", Fill(button.Add("AirportButton")));
        }
        if (panel != null && type == "ScenerioPanel")
        {
            var scroll = Make("Scroll", panel.transform).ChildActive();
            var content = Make("Content", scroll.transform).ChildActive().AddComponent<RectTransform>();
            Set(scroll.Add("ScrollRectExtension"), "m_Content", content);
            Set(panel, "scenarioSelectButtonsParent", content.gameObject);
            Set(panel, "scenarioSelectButtonPrefab", Fill(Make("ScenarioToggle").Add("ScenarioToggle")));
        }
        return panel;
    }

    // ---- the level: the loading screen, the airport's scenes and the global logic ----
    static void MapLoader()
    {
        var loader = Fill(Make("MapLoader").Add("MapLoader"));
        if (loader != null)
        {
            var play = (Button)Get(loader, "playButton");
            play.onClick.AddListener(() => ((dynamic)loader).FinishLoading());
            play.gameObject.SetActive(false); // shown once the scenes are loaded (ShowPlayPopup)
        }
        loader?.gameObject.SetActive(true);
    }

    /// <summary>The airport's environment: its terrain, sun and moon, its graphics.</summary>
    static void AirportEnviro()
    {
        var enviro = Make("Environment");
        Make("Terrain", enviro.transform).ChildActive().AddComponent<Terrain>().materialTemplate = new Material((Shader)null);
        foreach (var type in new[] { "JalroRen.EvleZa.SunController", "JalroRen.EvleZa.MoonController" })
        {
            var light = Make(type, enviro.transform).ChildActive();
            light.AddComponent<MeshFilter>().mesh = new Mesh();
            light.AddComponent<Light>();
            light.AddComponent<UnityEngine.Rendering.HighDefinition.HDAdditionalLightData>();
            Fill(light.Add(type));
        }
        Fill(Make("SceneGraphics", enviro.transform).ChildActive().Add("JalroRen.Graphics.SceneGraphicsManager"));
        EnvironmentObjects(enviro);
        Terminal(enviro);
        Complete(enviro);
        enviro.SetActive(true);
    }

    /// <summary>The airport's markers and taxiways: the player's spawn point and stand 1 at the middle, runway 01 300 m
    /// south of it for landing from the west (approach, touchdown, ground, wait for follow-me at its exit, on the stand's
    /// line) and 19 for departure to the east, joined by straight one-way paths: approach to the stand's wait-for-marshal
    /// point and stand 1, stand 1 to the departure runway's end.</summary>
    static void AirportLogic()
    {
        var logic = Make("AirportLogic");
        Make("VehicleManager", logic.transform).ChildActive().Add("VehicleManager"); // here, as a hosted game tells its vehicles before GlobalLogic loads
        PhysicalObjects(logic);
        var spawn = Make("Stand1", logic.transform).ChildActive();
        spawn.transform.position = new Vector3(0, 0, -30);
        spawn.tag = "PlayerSpawnPoint";
        Set(spawn.Add("JalroRen.Airport.PlayerSpawnPoint"), "spawnPointName", "Stand1");
        var stand = Make("Stand1", logic.transform).ChildActive();
        var standPoint = stand.Add("JalroRen.PathsTool.Point");
        stand.Add("JalroRen.Airport.PlaneSpawnPoint");
        var marshal = Make("WaitForMarshalPoint", stand.transform).ChildActive().AddComponent<JalroRen.PathsTool.Point>(); // where the follow-me car leads the plane
        Fill(Set(stand.Add("JalroRen.Airport.ParkingSpot"), "waitForMarshalPoint", marshal), 3, "Jetway", "JetwayRestArea"); // its jetway: StandEquipment
        var landing = Make("Runway01", logic.transform).ChildActive();
        landing.Add("JalroRen.ComponentTags.InitializableElementTag");
        var approach = Make("PlaneSpawnPoint", landing.transform).ChildActive();
        var runway01 = Set(landing.Add("JalroRen.Airport.LandingRunway"), "runwayName", "01");
        Fill(Set(runway01, "planeSpawnPoint", approach.Add("JalroRen.Airport.PlaneSpawnPoint")));
        var runway19 = Fill(Set(Make("Runway19", logic.transform).ChildActive().Add("JalroRen.Airport.DepartureRunway"), "runwayName", "19"));
        if (runway01 != null && runway19 != null)
            Connect(logic.transform, At(approach.Add("JalroRen.PathsTool.Point"), -1000, 60, -300), At(Get(runway01, "landingStartPoint"), -400, 0, -300),
                At(Get(runway01, "groundPoint"), -200, 0, -300), At(Get(runway01, "waitForFolowMePoint"), 0, 0, -300),
                At(marshal, 0, 0, -40), standPoint, PushbackPoint(stand.transform),
                At(Get(runway19, "startDeparturePoint"), 300, 0), At(Get(runway19, "departureEndPoint"), 2300, 0));
        StandEquipment(logic, stand);
        TurnaroundEquipment(logic, stand);
        Vehicles(logic, stand);
        VehicleTeleportPoints(logic);
        Complete(logic);
        logic.SetActive(true);
    }

    static Component At(object point, float x, float y, float z = 0)
    {
        ((Component)point).transform.position = new Vector3(x, y, z);
        return (Component)point;
    }

    /// <summary>One-way straight paths from each point to the next.</summary>
    static void Connect(Transform parent, params Component[] points)
    {
        for (int i = 0; i + 1 < points.Length; i++)
        {
            var path = Make("Path", parent).ChildActive().Add("JalroRen.PathsTool.PointsConnection");
            Set(Set(path, "firstPoint", points[i]), "secondPoint", points[i + 1]);
            Set(path, "firstPointTangent", Make("Tangent", points[i].transform).ChildActive().Add("PointTangent"));
            Set(path, "secondPointTangent", Make("Tangent", points[i + 1].transform).ChildActive().Add("PointTangent"));
        }
    }

    /// <summary>The systems every airport shares: scenario, time, weather, location, score, UI, planes, vehicles, the player.</summary>
    static void GlobalLogic()
    {
        var global = Make("GlobalLogic");
        foreach (var type in new[] { "JalroRen.Location.LocationSystem", "JalroRen.EvleZa.TimeSystem", "JalroRen.Weather.WeatherSystem", "ScoreSystem",
            "JalroRen.UI.UIManager", "PlaneManager", "JalroRen.Tutorials.TutorialManager", "WeatherAudio", "FlightTasksMultiplayerSync", "MultiplayerAddressables", "JalroRen.UI.TaskTrackerUI", "JalroRen.UI.IndicatorSpawner" })
            Fill(Make(type, global.transform).ChildActive().Add(type));
        // the score system's table (Resources/ScoreSystem.json: each operation's points for each action its stage reports) and each
        // difficulty's share of the time (a challenge's limit, an operation's): Easy more, Hard less
        var score = global.GetComponentInChildren(Game("ScoreSystem"), true);
        JsonUtility.FromJsonOverwrite(Resources.Load<TextAsset>("ScoreSystem").text, score);
        var multipliers = new[] { 1.5f, 1f, 0.75f };
        Set(score, "difficultyMultipliers", System.Enum.GetValues(typeof(Enums.Difficulty)).Cast<object>()
            .Select(d => New(Game("DifficultyMultiplier"), "difficulty", d, "multiplier", multipliers[(int)d])).ToList());
        // the stands free play sends planes to: the airport's parking spots (its logic scene is loaded first)
        Set(global.GetComponentInChildren(Game("PlaneManager"), true), "parkingSpots", Object.FindObjectsOfType<JalroRen.Airport.ParkingSpot>()
            .Select(spot => new PlaneManager.ParkingSpotContainer(spot)).ToList());
        var register = Make("VehiclesRegister", global.transform).ChildActive();
        register.Add("JalroRen.ComponentTags.InitializableElementTag");
        register.Add("JalroRen.Vehicles.VehiclesRegister");
        Set(global.GetComponentInChildren(Game("WeatherAudio"), true), "airportWeathers",
            new[] { New(Game("WeatherAudio+AirportWeather"), "AirportICAOShortcut", airport.AirportICAO) });
        var tablet = Make("Tablet", global.transform).ChildActive();
        tablet.AddComponent<RectTransform>();
        tablet.AddComponent<CanvasGroup>();
        tablet.Add("JalroRen.UI.UIPanel");
        var transition = Make("TabletTransition", tablet.transform).ChildActive().AddComponent<Image>();
        Make("Background", transition.transform).ChildActive().AddComponent<RectTransform>();
        var weatherTab = Make("WeatherTab", tablet.transform).ChildActive();
        weatherTab.AddComponent<CanvasGroup>();
        weatherTab.AddComponent<Image>();
        var tabletUI = Fill(Set(Set(tablet.Add("JalroRen.UI.Tablet"), "tabletTransition", transition), "weatherTab", weatherTab));
        foreach (var row in new[] { "flightTableRawPrefab", "flightTaskRawPrefab", "classicSubTaskPrefab", "counterSubTaskPrefab" })
            ((Component)Get(tabletUI, row))?.gameObject.AddComponent<Button>(); // the flights' and tasks' rows are buttons
        Fill(Make("TimeMenu", tablet.transform).ChildActive().Add("JalroRen.EvleZa.TimeSystemMenu"));
        Fill(Make("WeatherMenu", tablet.transform).ChildActive().Add("JalroRen.Weather.WeatherSystemMenu"));
        foreach (var calendar in tablet.GetComponentsInChildren(Game("JalroRen.UI.CalendarController"), true))
            Set(calendar, "dayPrefab", Fill(Make("Day", tablet.transform).Add("JalroRen.UI.CalendarDateItem")).gameObject);
        var camera = Make("MainCamera", global.transform).ChildActive();
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();
        camera.AddComponent<Cinemachine.CinemachineBrain>();
        var player = Make("Player", global.transform).ChildActive();
        Make("PlayerCameraRoot", player.transform).ChildActive();
        player.AddComponent<CharacterController>();
        var input = player.AddComponent<UnityEngine.InputSystem.PlayerInput>();
        input.actions = (UnityEngine.InputSystem.InputActionAsset)Get(InputManager.GetInstance(), "playerControlsAsset"); // the kept asset the controls page rebinds
        input.defaultActionMap = "Player";
        foreach (var type in new[] { "StarterAssets.StarterAssetsInputs", "StarterAssets.FirstPersonController", "Character", "JalroRen.Player.PlayerManager" })
            Fill(player.Add(type));
        var assets = Make("Assets", global.transform); // stays inactive: what it holds are the build's assets, not scene objects
        var plane = PlanePrefab(assets.transform) as Plane;
        if (plane != null) UnityEngine.AddressableAssets.Addressables.Register("B 737 MAX 8", plane.gameObject);
        var scenario = Make("ScenarioSystem", global.transform).ChildActive().Add("JalroRen.Scenarios.ScenarioSystem");
        // the planes list names the plane's prefab, which a hosted game spawns on the network
        Fill(Set(scenario, "planesList", Set(Resources.Load<ScriptableObject>("Planes/PlanesList"), "planeObjects", new[] { new Pair<string, Plane>("B 737 MAX 8", plane) })));
        LevelManagers(global);
        ChallengeScreen(global.GetComponentInChildren<JalroRen.UI.UIManager>(true));
        PlayerOnFoot(global, player);
        Complete(global);
        global.SetActive(true);
    }

    /// <summary>The plane the planes list names, as its prefab holds it: its livery, its data, two wing tanks and a central
    /// one (each with its knob as the prefab wires it), its wheels and fuel panel light.</summary>
    static Component PlanePrefab(Transform assets)
    {
        var plane = Make("B 737 MAX 8", assets).ChildActive().Add("Plane");
        if (plane == null) return null;
        plane.gameObject.Add("PlaneSkinGraphics");
        Set(plane, "planeData", Resources.Load<ScriptableObject>("Planes/B737MAX8"));
        Set(plane, "wingsTankers", new[] { Tanker(plane, "LeftTank"), Tanker(plane, "RightTank") });
        Set(plane, "centralTanker", Tanker(plane, "CentralTank"));
        Fill(plane);
        Set(Get(plane, "skinGraphics"), "planeName", "B737");
        Fuselage(plane.transform);
        Set(Get(plane, "vehicleMovement"), "wheel", Make("FrontWheel", plane.transform).ChildActive().transform);
        ((Component)Get(plane, "fuelPanelLight")).gameObject.AddComponent<UnityEngine.Rendering.HighDefinition.HDAdditionalLightData>();
        PlaneEquipment(plane);
        PlaneTurnaround(plane);
        TutorialInteractions((Plane)plane);
        // the prefab's root stays where it spawns (the game puts it at zero): its body, with every part, moves after the follow point beside it
        var body = Make("Body", plane.transform).ChildActive().transform;
        foreach (var part in plane.transform.Cast<Transform>().Where(t => t != body && t != ((Plane)plane).GetFollowPoint()).ToList()) part.SetParent(body, false);
        Set(Get(plane, "vehicleMovement"), "movingObject", body);
        return plane;
    }

    /// <summary>The plane's body, its material named after the texture a livery gives it.</summary>
    static void Fuselage(Transform plane) =>
        Make("Fuselage", plane).ChildActive().AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null) { name = "Fuselage" };

    /// <summary>The challenge's screen: its time limit, and the button that closes it and starts the clock; its end screens.</summary>
    static void ChallengeScreen(JalroRen.UI.UIManager ui)
    {
        var panel = (JalroRen.UI.UIPanel)Get(ui, "challengeScreen"); // closed, as the level's screens are
        panel.gameObject.AddComponent<JalroRen.ComponentTags.CursorControllerPanelTag>(); // the cursor shown to click Start
        Object.DestroyImmediate(panel.transform.Find("closeBtn").gameObject); // the blank one Fill gave it (its field emptied with the HUD's): Start takes its place
        var start = Make<Button>("Start", panel.transform);
        start.onClick.AddPersistentListener(panel.Close);
        start.onClick.AddPersistentListener(ui.StartTime);
        var description = Make<TMPro.TextMeshProUGUI>("Description", panel.transform);
        Set(Set(panel, "closeBtn", start), "texts", new[] { description });
        start.gameObject.SetActive(true);
        description.gameObject.SetActive(true);
        // the end screens, completed and failed: each its one button, which closes it back to the main menu; the completed one its text
        foreach (var (field, hide) in new (string, UnityEngine.Events.UnityAction)[] { ("endChallengeScreen", ui.HideEndChallengeScreen), ("failedChallengeScreen", ui.HideFailedChallengeScreen) })
        {
            var screen = (JalroRen.UI.UIPanel)Get(ui, field);
            screen.gameObject.AddComponent<JalroRen.ComponentTags.CursorControllerPanelTag>(); // the cursor shown to click it
            Object.DestroyImmediate(screen.transform.Find("closeBtn").gameObject); // the blank one Fill gave it, calling nothing
            var menu = Child<Button>("MainMenu", screen.transform);
            menu.onClick.AddPersistentListener(hide);
            Set(screen, "closeBtn", menu);
        }
        var end = (JalroRen.UI.UIPanel)Get(ui, "endChallengeScreen");
        Set(end, "texts", new[] { Child<TMPro.TextMeshProUGUI>("Description", end.transform) });
    }

    static Component Tanker(Component plane, string name)
    {
        var tanker = Fill(Make(name, plane.transform).ChildActive().Add("PlaneTanker"));
        var knob = Fill(tanker.gameObject.Add("TriStateSwitch"));
        ((UnityEngine.Events.UnityEvent)Get(knob, "onPositive")).AddPersistentListener<int>(((PlaneTanker)tanker).StartChangingWantedValue, 100);
        ((UnityEngine.Events.UnityEvent)Get(knob, "onNeutral")).AddPersistentListener(((MonoBehaviour)tanker).StopAllCoroutines);
        return tanker;
    }
}
