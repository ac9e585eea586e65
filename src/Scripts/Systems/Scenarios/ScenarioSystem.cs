/*
 * Turns a scenario into a running airport session. The scenario is a static key/value dictionary
 * parsed from "key|value" lines. The class picks the airport assets and scenes and sets up
 * location, time, weather, parking spots and runways. It builds each flight as an Operation
 * holding a tree of OperationStage steps, plus FlightTask lists for the Tablet, and builds
 * free-play planes the same way at runtime through AddOperation. Start runs PreStartGame
 * everywhere and StartGame on the server or in single player, while clients start StartGame on the
 * server's runway broadcast; two FishNet barriers keep peers in step.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine;
using JalroRen.Airport;
using JalroRen.Location;
using JalroRen.EvleZa;
using JalroRen.Tutorials;
using JalroRen.UI;
using JalroRen.Weather;
using FMODUnity;
using UnityEngine.Playables;
using JalroRen.Player;
using FishNet;
using FishNet.Managing.Scened;
using FishNet.Connection;
using FishNet.Broadcast;

namespace JalroRen.Scenarios
{
    public class ScenarioSystem : MonoBehaviour
    {
        /// <summary>
        /// Lead time, in game minutes, subtracted from each departure time to get the moment the
        /// wait-for-service task ends and departure service may begin. With the default 30, a 14:00
        /// departure gives a service start of 13:30, which TaskFuel hands to
        /// AddWaitingForServiceTask.
        /// </summary>
        [SerializeField]
        private int minutesBeforeDepartureToStartService = 30;
        /// <summary>
        /// Number of catering cases handed to every OperationStage_ConnectCatering that
        /// TaskCatering builds, for scripted and free-play operations alike.
        /// </summary>
        [SerializeField]
        private int defaultCateringCasesToLoad = 3;
        /// <summary>
        /// Lower bound passed to OperationStage_LoadLuggage for departure luggage; together with
        /// maxLuggageToLoad it is replaced by luggageToLoadCheat when enableCheats is set.
        /// </summary>
        [SerializeField]
        private int minLuggageToLoad = 15;
        [SerializeField]
        private int maxLuggageToLoad = 31;
        /// <summary>
        /// When enableCheats is set, TaskLuggageDeparture passes this value as the minimum, the
        /// maximum and the explicit luggage count, so with the default 1 all three become 1 for
        /// every departure load.
        /// </summary>
        [SerializeField]
        private int luggageToLoadCheat = 1;

        /// <summary>
        /// Catalogue of plane models, initialized in PreStartGame. It is then queried for random
        /// task or roaming models, prefab addresses, plane objects and per-model data such as cone
        /// and chock counts and the wheel offset used to correct parking positions.
        /// </summary>
        [SerializeField]
        private PlanesList planesList;
        /// <summary>
        /// Overlay faded from alpha 1 to 0 over one second at the end of StartGame; if it is not
        /// assigned, the tween still runs but each update skips the assignment.
        /// </summary>
        [SerializeField]
        private CanvasGroup loadingScreen;

        [Header("Cheats")]
        [SerializeField]
        private bool enableCheats;

        /// <summary>
        /// Landing FlightTasks gathered while operations are built. ActivateTasksCoroutine calls
        /// Active on every entry; the list keeps its entries between calls, so each activation pass
        /// goes over all tasks collected so far.
        /// </summary>
        private List<FlightTask> tasksToActivate = new List<FlightTask>();

        private List<ulong> readyPlayers = new List<ulong>();

        private List<ulong> playersCompletedSetup = new List<ulong>();

        /// <summary>
        /// Spawn stages waiting for a free road, served oldest first by SpawnPlaneCoroutine at a
        /// rate of at most one stage per second.
        /// </summary>
        private List<OperationStage_SpawnPlane> spawnPlaneQueue = new List<OperationStage_SpawnPlane>();

        /// <summary>
        /// Caps for free-play planes that start already parked: departure planes without tasks, and
        /// with tasks. The server replaces these defaults of 1 with random values in
        /// InitializeAirport and clients receive them in InitAirportsSync, so every peer applies
        /// the same limits.
        /// </summary>
        int freePlayDepartureMaxCount = 1;
        int freePlayDepartureTaskMaxCount = 1;

        /// <summary>
        /// Every Operation of the session. InitializeOperations replaces the list,
        /// AddOperationInternal appends to it, and SendEvent and SendStageCheckpoint iterate it, so
        /// those calls throw NullReferenceException while it is still null before the first
        /// InitializeOperations.
        /// </summary>
        public static List<Operation> operations { get; private set; }
        /// <summary>
        /// Stages looked up by index in SendMessageToStage, so the ID used there must equal the
        /// stage's position in this list. It is recreated in the same step as
        /// OperationStage.ResetNextID.
        /// </summary>
        public static List<OperationStage> OperationStages { get; private set; }
        public bool GameStarted { get => _gameStarted; }
        public bool Initialized { get => _initialized; }

        /// <summary>
        /// Set in Awake, so it refers to the most recently awakened ScenarioSystem and is null
        /// before any has awakened.
        /// </summary>
        private static ScenarioSystem instance;

        /// <summary>
        /// Scenario settings keyed by name, e.g. "GameStartHour" or "PlayerOperation_0_Plane". The
        /// field is static so it survives the scene load started by StartLoadedScenario.
        /// InitializeOperations hands it to ScenesManager and sets it to null, so a later session
        /// needs ReadScenarioData or LoadScenarioData again, or PreStartGame reads the bundled
        /// TestJetway scenario.
        /// </summary>
        private static Dictionary<string, string> scenarioData;
        private static string scenarioName;
        /// <summary>
        /// When set, supplies the translated scenario name; otherwise GetScenariuoNameTranslation
        /// returns scenarioName.
        /// </summary>
        private static ScenerioData baseScenarioData;
        /// <summary>
        /// Airport assets for this scene, chosen by ICAO code in PreStartGame with the Keflavik
        /// resource as fallback; supplies location data, runway pairs, random airports and
        /// free-play task lists.
        /// </summary>
        private AirportSceneReferences airportSceneReferences;

        /// <summary>
        /// Parking spots keyed by GameObject name, filled once in InitializeAirport; the list
        /// beside it receives the same spots in the same order.
        /// </summary>
        private Dictionary<string, ParkingSpot> parkingSpots;
        private List<ParkingSpot> avaibleParkingSpots;
        /// <summary>
        /// Runways keyed by RunwayName. Both the scenario's runway keys and the "landing-departure"
        /// strings from the airport asset resolve through these dictionaries, so each name must
        /// match a runway in the scene.
        /// </summary>
        private Dictionary<string, LandingRunway> landingRunways;
        private Dictionary<string, DepartureRunway> departureRunways;

        /// <summary>
        /// Static so they can be set before the airport scene exists. StartLoadedScenario sets
        /// tutorialType to None and StartTutorialScenario sets the chosen type.
        /// </summary>
        private static Enums.Tutorial tutorialType;
        private static Enums.Difficulty difficulty;

        /// <summary>
        /// Runway pair used by free-play operations and returned by the getters. It is set in
        /// InitializeAirport or, on a client whose scenario names no runways, in
        /// ClientHandleInitAirportBroadcast.
        /// </summary>
        private DepartureRunway currentDepartureRunway;
        private LandingRunway currentLandingRunway;

        /// <summary>
        /// Set true at the top of Start. StartGame waits for it, which holds back a client whose
        /// InitAirportsSync would arrive before Start had run.
        /// </summary>
        private bool _gameStarted;
        /// <summary>
        /// Set once operations are built and the first waiting-stage pass is done; until then
        /// Update returns at once and no ITime object is ticked.
        /// </summary>
        private bool _initialized;
        private bool _allPlayersCompletedSetup;
        /// <summary>
        /// Count of start-up planes still pending. StartGame keeps the loading screen up while it
        /// is above zero, for at most about ten seconds; AddNumberOfPlanesToSpawnOnInit changes it,
        /// with negative values counting down.
        /// </summary>
        private int numberOfPlanesToSpawnOnInit;
        private bool challenge;
        private bool freePlay;
        /// <summary>
        /// First parking spot given to a task roaming plane; the player is teleported when it is
        /// first set.
        /// </summary>
        private ParkingSpot firstRoamingSpot;

        /// <summary>
        /// Parked free-play departure planes already created, compared with the two caps above.
        /// Clients replay the same AddOperationInternal calls, so their counts move in step with
        /// the server's.
        /// </summary>
        int freePlayDepartureCount = 0;
        int freePlayDepartureTaskCount = 0;

        /// <summary>
        /// Handle of the running SpawnPlaneCoroutine, or null when none runs;
        /// AddSpawnPlaneStageToQueue uses it so that at most one drain coroutine exists.
        /// </summary>
        private Coroutine spawnPlaneQueueCoroutine;

        /// <summary>
        /// Two runway names, landing first and departure second, from splitting an airport entry
        /// such as "09-27" on "-". It stays null when the scenario names its own runways.
        /// </summary>
        private string[] runway;

        public static ScenarioSystem GetInstance()
        {
            return instance;
        }

        public PlanesList GetPlanesList()
        {
            return planesList;
        }

        public bool GetChallenge()
        {
            return challenge;
        }

        /// <summary>
        /// Throws KeyNotFoundException for a name that is not a parking spot, and
        /// NullReferenceException while the dictionary is still null before InitializeAirport.
        /// </summary>
        public ParkingSpot GetParkingSpotByName(string name)
        {
            return parkingSpots[name];
        }

        /// <summary>
        /// Changes the start-up spawn counter that StartGame waits on; pass a negative number to
        /// count a spawned plane off.
        /// </summary>
        public void AddNumberOfPlanesToSpawnOnInit(int add)
        {
            numberOfPlanesToSpawnOnInit += add;
        }

        public int GetNumberOfPlanesToSpawnOnInit()
        {
            return numberOfPlanesToSpawnOnInit;
        }

        public Enums.Tutorial GetTutorialType()
        {
            return tutorialType;
        }

        /// <summary>
        /// Null until InitializeAirport has chosen runways or, on clients whose scenario names
        /// none, until InitAirportsSync has been handled.
        /// </summary>
        public DepartureRunway GetCurrentDepartureRunway()
        {
            return currentDepartureRunway;
        }

        public LandingRunway GetCurrentLandingRunway()
        {
            return currentLandingRunway;
        }

        /// <summary>
        /// Static so the difficulty can be chosen before any ScenarioSystem exists.
        /// </summary>
        public static void SetDifficulty(Enums.Difficulty dif)
        {
            difficulty = dif;
        }

        public static Enums.Difficulty GetDifficulty()
        {
            return difficulty;
        }

        public AirportSceneReferences GetAirportSceneReferences()
        {
            return airportSceneReferences;
        }

        public bool GetFreePlay()
        {
            return freePlay;
        }

        /// <summary>
        /// Null until the first task roaming plane has been built in AddOperationInternal.
        /// </summary>
        public ParkingSpot GetFirstRoamingSpot()
        {
            return firstRoamingSpot;
        }

        /// <summary>
        /// Registered in OnApplicationStart as the callback for a scenario file to read. It parses
        /// the lines into scenarioData and then loads the airport scenes, so the scenario must be
        /// parsed before StartLoadedScenario looks up Airport_ICAO.
        /// </summary>
        private static void ReadScenarioDataAndRunScenario(string[] lines)
        {
            ReadScenarioData(lines);
            StartLoadedScenario();
        }

        public static void SetScenarioName(string scenario)
        {
            scenarioName = scenario;
        }

        /// <summary>
        /// Prefers the translation from baseScenarioData and falls back to the raw scenario name
        /// when no base data has been set.
        /// </summary>
        public static string GetScenariuoNameTranslation()
        {
            if (baseScenarioData != null)
            {
                return baseScenarioData.GetNameTranslation();
            }

            return scenarioName;
        }

        public static string GetScenarioName()
        {
            return scenarioName;
        }

        public static void SetBaseScenarioData(ScenerioData data)
        {
            baseScenarioData = data;
        }

        /// <summary>
        /// Builds a fresh dictionary from lines of the form "key|value". Lines that do not split
        /// into exactly two parts, such as blank lines or values containing another "|", are
        /// skipped. Carriage returns are trimmed from both ends of the value only, so
        /// "Challenge|True\r" from a CRLF file gives key "Challenge" and value "True"; keys keep
        /// any spaces. A repeated key makes Dictionary.Add throw ArgumentException.
        /// </summary>
        public static void ReadScenarioData(string[] lines)
        {
            scenarioData = new Dictionary<string, string>();
            for (int i = 0; i < lines.Length; i++)
            {
                string[] line = lines[i].Split('|');
                if (line.Length == 2)
                {
                    scenarioData.Add(line[0], line[1].Trim('\r'));
                }
            }
        }

        /// <summary>
        /// Keeps the given dictionary itself rather than a copy, so changes the caller makes later
        /// are seen here until InitializeOperations drops the reference.
        /// </summary>
        public static void LoadScenarioData(Dictionary<string, string> data)
        {
            scenarioData = data;
        }

        // Start is called at the start of the application
        public static void OnApplicationStart()
        {
            // Wires this class into ScenarioDependency: a scenario file to read runs
            // ReadScenarioDataAndRunScenario, and ITime objects join and leave the static tick
            // list through AddTimeUpdated and RemoveTimeUpdated. OnDestroy calls
            // ScenarioDependency.ClearAll.
            ScenarioDependency.SetOnAssignFileToRead(ReadScenarioDataAndRunScenario);
            ScenarioDependency.SetAddTimeUpdated(AddTimeUpdated);
            ScenarioDependency.SetRemoveTimeUpdated(RemoveTimeUpdated);
        }

        void Awake()
        {
            instance = this;
        }

        // Start is called before the first frame update
        void Start()
        {
            // The flag is raised first so a StartGame started from a broadcast is not blocked.
            // PreStartGame runs on every peer and starts InitializeAirport; Unity runs a coroutine
            // up to its first yield inside StartCoroutine, so parking spots and runways are
            // registered before StartGame is started below.
            _gameStarted = true;

            PreStartGame();

            if (!LocalNetworkManager.GetInstance().MultiplayerEnabled || InstanceFinder.IsServer)
            {
                // Only the server or a single-player game starts StartGame here; a client starts
                // it from ClientHandleInitAirportBroadcast once the server's runway choice and
                // free-play caps are known.
                StartCoroutine(StartGame());
            }
        }

        void OnEnable()
        {
            // Handlers are registered only in multiplayer. A host is both server and client and
            // registers all six: the server side counts barrier notifications, and the client side
            // receives runway choices, free-play operations and barrier releases.
            if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
            {
                if (InstanceFinder.IsServer)
                {
                    InstanceFinder.ServerManager.RegisterBroadcast<ReachingInitializeOperationsNotification>(ServerHandleReachingInitializeOperationsNotification);
                    InstanceFinder.ServerManager.RegisterBroadcast<ReachingInitializeAirportsNotification>(ServerHandleReachingInitializeAirportsNotification);
                }

                if (InstanceFinder.IsClient)
                {
                    InstanceFinder.ClientManager.RegisterBroadcast<InitAirportsSync>(ClientHandleInitAirportBroadcast);
                    InstanceFinder.ClientManager.RegisterBroadcast<AddOperationSync>(ClientHandleAddOperationBroadcast);
                    InstanceFinder.ClientManager.RegisterBroadcast<ReachingInitializeOperationsNotification>(ClientHandleReachingInitializeOperationsNotification);
                    InstanceFinder.ClientManager.RegisterBroadcast<ReachingInitializeAirportsNotification>(ClientHandleReachingInitializeAirportsNotification);
                }
            }
        }

        private void PreStartGame()
        {
            // The waiting-stage list is static, so it is recreated here before any stage can queue
            // itself; otherwise entries from a previous session would remain.
            planesList.Init();
            sortedByTimeWaitingOperation = new List<Pair<DateTime, OperationStage>>();

            // When nothing has set scenarioData, or a previous InitializeOperations cleared it,
            // the bundled TestJetway scenario is read. Splitting on '\n' leaves any '\r' at line
            // ends, which ReadScenarioData trims.
            if (scenarioData == null)
            {
                ReadScenarioData(Resources.Load<TextAsset>("Scenarios/TestJetway").text.Split('\n'));
            }
            // GetAirport matches the scenario's Airport_ICAO key against the assets under
            // Resources/Airports; with no match the Keflavik asset is used.
            airportSceneReferences = GetAirport();
            if (airportSceneReferences == null)
            {
                airportSceneReferences = Resources.Load<AirportSceneReferences>("Airports/Keflavik");
            }

            // Every active object tagged with DisableKinematicTag gets gravity on its Rigidbody;
            // an object without a Rigidbody makes GetComponent return null and this line throw.
            foreach (JalroRen.ComponentTags.DisableKinematicTag tag in FindObjectsOfType<JalroRen.ComponentTags.DisableKinematicTag>())
            {
                tag.GetComponent<Rigidbody>().useGravity = true;
            }

            LogCreator.Log("Initialized Airport: " + airportSceneReferences.GetAirportType().ToString());
            // Runs as a coroutine because in multiplayer it waits at the airport barrier until all
            // peers have registered their spots and runways.
            StartCoroutine(InitializeAirport());
        }

        private IEnumerator StartGame()
        {
            // Passes at once when Start has already run, which is the case whenever Start itself
            // started this coroutine.
            yield return new WaitUntil(() => _gameStarted);

            // Restores normal speed, so a time scale of 0 or any other value left over from
            // earlier does not carry into the session.
            Time.timeScale = 1;

            // Order matters: location, time, weather and the path graph come first, then scene
            // elements, then operations, which read TimeSystem and the chosen runways. The
            // tutorial begins only after operations exist.
            InitializeSystems();

            InitializeElements();

            yield return InitializeOperations();

            InitializeTutorial();

            // One pass right after building so stages whose time has already passed complete at
            // once; _initialized then lets Update start ticking ITime objects.
            UpdateTimeWaitingOperations();
            _initialized = true;

            yield return new WaitForSeconds(1f);

            float deltaTime = 0;
            // Waits while start-up planes are pending, capped at about ten seconds of summed frame
            // time so a plane that never reports cannot hold the loading screen forever. At 60
            // frames per second the cap is reached after roughly 600 frames.
            while (numberOfPlanesToSpawnOnInit > 0 && deltaTime <= 10)
            {
                deltaTime += Time.deltaTime;
                yield return null;
            }

            // Tutorial sessions show neither counter; challenges show the remaining time and the
            // challenge screen, and any other game shows the score.
            if (!FlagsManager.GetFlag(FlagName.Tutorial))
            {
                if (challenge)
                {
                    UIManager.Instance.TurnOnTimeText();
                    UIManager.Instance.ShowChallengeScreen();
                }
                else
                {
                    UIManager.Instance.TurnOnScoreText();
                }
            }

            // Fades the loading overlay from opaque to transparent over one second once everything
            // is set up.
            LeanTween.value(1, 0, 1).setOnUpdate((float val) =>
            {
                if (loadingScreen != null)
                {
                    loadingScreen.alpha = val;
                }
            });
        }

        void OnDisable()
        {
            // Unregisters all six handlers whatever the role or mode, covering whichever of them
            // OnEnable registered.
            InstanceFinder.ServerManager.UnregisterBroadcast<ReachingInitializeOperationsNotification>(ServerHandleReachingInitializeOperationsNotification);
            InstanceFinder.ServerManager.UnregisterBroadcast<ReachingInitializeAirportsNotification>(ServerHandleReachingInitializeAirportsNotification);
            InstanceFinder.ClientManager.UnregisterBroadcast<InitAirportsSync>(ClientHandleInitAirportBroadcast);
            InstanceFinder.ClientManager.UnregisterBroadcast<AddOperationSync>(ClientHandleAddOperationBroadcast);
            InstanceFinder.ClientManager.UnregisterBroadcast<ReachingInitializeOperationsNotification>(ClientHandleReachingInitializeOperationsNotification);
            InstanceFinder.ClientManager.UnregisterBroadcast<ReachingInitializeAirportsNotification>(ClientHandleReachingInitializeAirportsNotification);
        }

        public void OnDestroy()
        {
            // timeUpdated is static, so it is cleared here to drop ITime objects that belonged to
            // the destroyed scene.
            ScenarioDependency.ClearAll();
            timeUpdated.Clear();
        }

        /// <summary>
        /// Sends event to a given set of operations. Be aware that it it tries to send an event to oneself in stage it will probably cause an error.
        /// </summary>
        /// <param name="plane">Plane whose operations recieve an event.</param>
        /// <param name="operationStage">Event to send.</param>
        /// <returns>Returns true if something recieved an event.</returns>
        public bool SendEvent(Plane plane, Enums.OperationStage operationStage, object obj = null)
        {
            // Logs None as an error but still delivers it. Every operation whose Plane equals the
            // given plane receives the event, even after another one accepted it, because
            // SendEvent runs before the output check; the result is true if at least one accepted.
            // Operations with no plane yet are skipped.
            if (operationStage == Enums.OperationStage.None)
            {
                Debug.LogError("SendEvent: operationStage must not be " + operationStage.ToString());
            }
            bool output = false;
            foreach (var operation in operations)
            {
                if (operation.Plane != null && operation.Plane.Equals(plane))
                {
                    bool value = operation.SendEvent(operationStage, obj);
                    if (!output)
                    {
                        output = value;
                    }
                }
            }
            return output;
        }

        /// <summary>
        /// Sends event to a given set of operations. Be aware that it it tries to send an event to oneself in stage it will probably cause an error.
        /// </summary>
        /// <param name="planeCode">Code of the plane whose operations recieve an event.</param>
        /// <param name="operationStage">Event to send.</param>
        /// <returns>Returns true if something recieved an event.</returns>
        public bool SendEvent(string planeCode, Enums.OperationStage operationStage, object obj = null)
        {
            // Same as the Plane overload but matches operations by their PlaneCode string; there
            // is no None check in this overload.
            bool output = false;
            foreach (var operation in operations)
            {
                if (operation.PlaneCode == planeCode)
                {
                    bool value = operation.SendEvent(operationStage, obj);
                    if (!output)
                    {
                        output = value;
                    }
                }
            }
            return output;
        }

        void Update()
        {
            // Per-frame ticking of ITime objects starts only after StartGame has built the
            // operations.
            if (!_initialized)
            {
                return;
            }

            UpdateTimeDependedElements();
        }

        /// <summary>
        /// Initializes all systems based on the time/weather/scenario data 
        /// </summary>
        void InitializeSystems()
        {
            // Challenge and FreePlay are optional; when present they must read True or False in
            // any letter case, or bool.Parse throws FormatException. ChallengeTimeSeconds, when
            // present, sets the score system's countdown.
            if (scenarioData.TryGetValue("Challenge", out string challengeValue))
            {
                challenge = bool.Parse(challengeValue);

                if (challenge)
                {
                    LogCreator.Log("Started Game Mode: Challenge");
                }
            }

            if (scenarioData.TryGetValue("FreePlay", out string freePlayValue))
            {
                freePlay = bool.Parse(freePlayValue);

                if (freePlay)
                {
                    LogCreator.Log("Started Game Mode: Freeplay");
                }
            }            
            
            if (scenarioData.TryGetValue("ChallengeTimeSeconds", out string challengeTime))
            {
                ScoreSystem.Instance.SetTimeLeft(int.Parse(challengeTime));
            }

            //Initialize location system
            LocationSystem locationSystem = FindObjectOfType<LocationSystem>();
            // Location comes from the airport asset rather than the scenario, so every scenario at
            // one airport shares coordinates, time offset and scene orientation.
            locationSystem.Initialize(new LocationData(
                airportSceneReferences.AirportICAO,
                airportSceneReferences.AirportLatitude,
                airportSceneReferences.AirportLongitude,
                airportSceneReferences.GMTTimeOffset,
                airportSceneReferences.SceneOrientationOffset));

            //Initialize Time System
            TimeSystem timeSystem = FindObjectOfType<TimeSystem>();

            // Scripted games start at the scenario's date and time; free play starts at the
            // device's current local time, to the minute.
            if (!freePlay)
            {
                timeSystem.Initialize(new TimeData(
                int.Parse(scenarioData["GameStartYear"]),
                int.Parse(scenarioData["GameStartMonth"]),
                int.Parse(scenarioData["GameStartDay"]),
                int.Parse(scenarioData["GameStartHour"]),
                int.Parse(scenarioData["GameStartMinute"])));
            }
            else
            {
                DateTime time = DateTime.Now;

                timeSystem.Initialize(new TimeData(
                time.Year,
                time.Month,
                time.Day,
                time.Hour,
                time.Minute));
            }

            // Each TimeSystem time update rechecks the waiting stages, so a timed stage completes
            // on the first update at or after its time.
            TimeSystem.OnTimeUpdate += UpdateTimeWaitingOperations;

            //Initialize Weather System
            WeatherSystem weatherSystem = FindObjectOfType<WeatherSystem>();
            // Both branches read the same weather keys, so a free-play scenario also needs all of
            // them; only the final flag differs, false for scripted games and true for free play.
            // float.Parse uses the current culture.
            if (!freePlay)
            {
                weatherSystem.Initialize(new WeatherData(
                (WeatherScenario)Enum.Parse(typeof(WeatherScenario), scenarioData["WeatherPreset"]),
                new int[] { int.Parse(scenarioData["MinCloudsHeight"]), int.Parse(scenarioData["MaxCloudsHeight"]) },
                float.Parse(scenarioData["CloudCoverage"]),
                float.Parse(scenarioData["SnowCoverage"]),
                float.Parse(scenarioData["RainIntensity"]),
                float.Parse(scenarioData["SnowIntensity"]),
                float.Parse(scenarioData["FogDensity"])), false);
            }
            else
            {
                weatherSystem.Initialize(new WeatherData(
                (WeatherScenario)Enum.Parse(typeof(WeatherScenario), scenarioData["WeatherPreset"]),
                new int[] { int.Parse(scenarioData["MinCloudsHeight"]), int.Parse(scenarioData["MaxCloudsHeight"]) },
                float.Parse(scenarioData["CloudCoverage"]),
                float.Parse(scenarioData["SnowCoverage"]),
                float.Parse(scenarioData["RainIntensity"]),
                float.Parse(scenarioData["SnowIntensity"]),
                float.Parse(scenarioData["FogDensity"])), true);
            }

            // The path graph is built after the location, time and weather systems and before
            // InitializeElements and InitializeOperations run.
            Pathfinding.CreatePathsGraph();
        }

        /// <summary>
        /// Initialized Elements that implemenet the interface
        /// </summary>
        void InitializeElements()
        {
            // Only GameObjects marked with InitializableElementTag are visited, and every
            // IInitializableElement on each of them is initialized; FindObjectsOfType skips
            // inactive objects.
            foreach (JalroRen.ComponentTags.InitializableElementTag tag in FindObjectsOfType<JalroRen.ComponentTags.InitializableElementTag>())
            {
                foreach (IInitializableElement component in tag.GetComponents<IInitializableElement>())
                {
                    component.Initialize();
                }
            }
        }

        private AirportSceneReferences GetAirport()
        {
            // Throws KeyNotFoundException when the scenario has no Airport_ICAO key; returns null
            // when no asset under Resources/Airports has that code, leaving the fallback to
            // PreStartGame.
            string airportName = scenarioData["Airport_ICAO"];
            AirportSceneReferences[] airports = Resources.LoadAll<AirportSceneReferences>("Airports");
            for (int f = 0; f < airports.Length; f++)
            {
                if (airports[f].AirportICAO == airportName)
                {
                    return airports[f];
                }
            }
            return null;
        }

        /// <summary>
        /// Starts the loaded scenario
        /// </summary>
        public static void StartLoadedScenario()
        {
            // Clears the tutorial flag before loading so StartGame and InitializeTutorial treat
            // the session as a normal game. When no airport asset matches Airport_ICAO, the loop
            // ends without loading anything and without logging an error.
            LogCreator.Log("Started Scenario: " + scenarioName);
            FlagsManager.SetFlag(FlagName.Tutorial, false);
            tutorialType = Enums.Tutorial.None;

            string airportName = scenarioData["Airport_ICAO"];

            AirportSceneReferences[] airports = Resources.LoadAll<AirportSceneReferences>("Airports");
            for (int f = 0; f < airports.Length; f++)
            {
                if (airports[f].AirportICAO == airportName)
                {
                    MapLoader.LoadMaps(airports[f].AirportEnviroScene, airports[f].AirportLogicScene, "GlobalLogic");
                    return;
                }
            }
        }

        public static void StartTutorialScenario(Enums.Tutorial type)
        {
            // Same lookup as StartLoadedScenario, but it sets the tutorial flag and type and loads
            // the airport's tutorial scene instead of its normal logic scene. scenarioData must
            // already hold Airport_ICAO.
            LogCreator.Log("Started Tutorial Scenario: " + type.ToString());
            FlagsManager.SetFlag(FlagName.Tutorial, true);
            tutorialType = type;

            string airportName = scenarioData["Airport_ICAO"];

            AirportSceneReferences[] airports = Resources.LoadAll<AirportSceneReferences>("Airports");
            for (int f = 0; f < airports.Length; f++)
            {
                if (airports[f].AirportICAO == airportName)
                {
                    MapLoader.LoadMaps(airports[f].AirportEnviroScene, airports[f].AirportTutorialsScene, "GlobalLogic");
                    return;
                }
            }
        }

        /// <summary>
        /// Sets up the spawn point, parking spots and runways of the airport
        /// </summary>
        private IEnumerator InitializeAirport()
    {
        // SpawnPoint must be present in the scenario or the indexer throws before any setup
        // happens.
        string spawnPointName = scenarioData["SpawnPoint"];
        PlayerSpawnPoint[] spawnPoints = FindObjectsOfType<PlayerSpawnPoint>();

        //Setup spawn point
        for (int i = 1; i < spawnPoints.Length; i++)
        {
            // Every spawn point except the first in the array is disabled; if one matches the
            // scenario's name, the first is disabled too and the match enabled. With points [A, B,
            // C] and name C, only C stays active; with an unknown name only A does.
            // FindObjectsOfType gives no guaranteed order, so the default is whichever point comes
            // first.
            spawnPoints[i].gameObject.SetActive(false);
        }
        for (int i = 0; i < spawnPoints.Length; i++)
        {
            if (spawnPoints[i].Name == spawnPointName)
            {
                spawnPoints[0].gameObject.SetActive(false);
                spawnPoints[i].gameObject.SetActive(true);
                break;
            }
        }


        //  Setup parking spots
        parkingSpots = new Dictionary<string, ParkingSpot>();
        // A spot whose name repeats is logged and skipped, keeping the first one found; both the
        // duplicate check and the key use the GameObject name.
        avaibleParkingSpots = new List<ParkingSpot>();
        ParkingSpot[] parkingSpotsArray = FindObjectsOfType<ParkingSpot>();
        for (int i = 0; i < parkingSpotsArray.Length; i++)
        {
            if (parkingSpots.ContainsKey(parkingSpotsArray[i].name))
            {
                Debug.LogError("Parking spot with name " + parkingSpotsArray[i].name + " already exists");
                continue;
            }
            parkingSpots.Add(parkingSpotsArray[i].gameObject.name, parkingSpotsArray[i]);
            avaibleParkingSpots.Add(parkingSpotsArray[i]);
        }

        //  Setup runway
        landingRunways = new Dictionary<string, LandingRunway>();
        // Runway names must be unique per runway type: Dictionary.Add throws ArgumentException on
        // a repeated RunwayName.
        LandingRunway[] landingRunwaysArray = FindObjectsOfType<LandingRunway>();
        for (int i = 0; i < landingRunwaysArray.Length; i++)
        {
            landingRunways.Add(landingRunwaysArray[i].RunwayName, landingRunwaysArray[i]);
        }

        departureRunways = new Dictionary<string, DepartureRunway>();
        DepartureRunway[] departureRunwaysArray = FindObjectsOfType<DepartureRunway>();
        for (int i = 0; i < departureRunwaysArray.Length; i++)
        {
            departureRunways.Add(departureRunwaysArray[i].RunwayName, departureRunwaysArray[i]);
        }

        // Scripted runways come from operation 0 only. When it names a landing runway, its
        // DepartureRunway key must also exist, and both names must match runways in the scene or
        // the indexers throw.
        if (scenarioData.TryGetValue("PlayerOperation_" + 0.ToString() + "_LandingRunway", out string runwaysLanding))
        {
            currentLandingRunway = landingRunways[runwaysLanding];
            currentDepartureRunway = departureRunways[scenarioData["PlayerOperation_" + 0.ToString() + "_DepartureRunway"]];
        }
        else
        {
            // Otherwise only the server or a single-player game draws a random "landing-departure"
            // entry from the airport. Random.Range with int arguments excludes its maximum, so any
            // index from 0 to Count-1 can be drawn; an entry "09-27" gives landing 09 and
            // departure 27. Clients leave the runways unset until InitAirportsSync arrives.
            List<string> runways = airportSceneReferences.GetRunways();
            if (!LocalNetworkManager.GetInstance().MultiplayerEnabled || InstanceFinder.IsServer)
            {
                runway = runways[UnityEngine.Random.Range(0, runways.Count)].Split("-");
                currentLandingRunway = landingRunways[runway[0]];
                currentDepartureRunway = departureRunways[runway[1]];
            }
        }

        if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
        {
            // All peers must reach this point, with their parking spots and runways registered,
            // before the server sends its choices.
            yield return WaitForClientsToReachThisPointAirports();
        }

        if (!LocalNetworkManager.GetInstance().MultiplayerEnabled || InstanceFinder.IsServer)
        {
            // Random.Range(1, N + 1) yields 1 to N inclusive, so with a configured maximum of 3
            // the cap becomes 1, 2 or 3.
            freePlayDepartureMaxCount = UnityEngine.Random.Range(1, airportSceneReferences.GetRoamingPlaneConfig().GetFreePlayMaxDepartureNoTaskPlanes() + 1);
            freePlayDepartureTaskMaxCount = UnityEngine.Random.Range(1, airportSceneReferences.GetRoamingPlaneConfig().GetFreePlayMaxDepartureTaskPlanes() + 1);

            // Sent to every connection except the host's own. runway is null here when the
            // scenario named its runways, and clients then keep their own scripted runways instead
            // of reading it.
            InstanceFinder.ServerManager.Broadcast(GetNetworkConnectionsExceptThis(), new InitAirportsSync() { Runway = runway, FreePlayDepartureMaxCount = freePlayDepartureMaxCount, FreePlayDepartureTaskMaxCount = freePlayDepartureTaskMaxCount });
        }
    }

        /// <summary>
        /// The server's random start-up choices, sent once so clients use the same runways and
        /// free-play caps as the server.
        /// </summary>
        private struct InitAirportsSync : IBroadcast
        {
            public string[] Runway;
            public int FreePlayDepartureMaxCount;
            public int FreePlayDepartureTaskMaxCount;
        }

        private void ClientHandleInitAirportBroadcast(InitAirportsSync initAirportsSync)
        {
            // Clients whose scenario names runways already set them in InitializeAirport and keep
            // them; otherwise the server's pair is used. scenarioData is still available here
            // because InitializeOperations, which clears it, runs only inside the StartGame
            // started below.
            runway = initAirportsSync.Runway;
            if (!scenarioData.TryGetValue("PlayerOperation_" + 0.ToString() + "_LandingRunway", out string runwaysLanding))
            {
                currentLandingRunway = landingRunways[runway[0]];
                currentDepartureRunway = departureRunways[runway[1]];
            }

            freePlayDepartureMaxCount = initAirportsSync.FreePlayDepartureMaxCount;
            freePlayDepartureTaskMaxCount = initAirportsSync.FreePlayDepartureTaskMaxCount;

            // The point where a client starts StartGame, since Start only starts it on the server
            // or in single player.
            StartCoroutine(StartGame());
        }

        void InitializeTutorial()
        {
            if (FlagsManager.GetFlag(FlagName.Tutorial))
            {
                // Runs only in tutorial sessions, and does nothing if no TutorialManager instance
                // exists.
                TutorialManager.GetInstance()?.BeginTutorial(tutorialType);
            }
        }

        /// <summary>
        /// Used to spawn planes for game mode like freeplay/challenges, where planes spawn over time.
        /// </summary>
        public void AddOperation(int arrivalDelay, int departureDelay, ParkingSpot parkingSpot, bool taskPlane, bool firstSpawn, int planeCounter)
        {
            // The random choices, both airports and both task lists derived from the tasks the
            // parking spot requires, are made here and passed in, so AddOperationInternal can be
            // replayed on clients with the values carried by AddOperationSync.
            string arrivalAirport = airportSceneReferences.GetRandomArrivalAirport();
            string departureAirport = airportSceneReferences.GetRandomDepartureAirport();
            var departureTasks = airportSceneReferences.GetFreePlayTaskDeparture(parkingSpot.CalculateRequiredTask());
            var tasks = airportSceneReferences.GetFreePlayTask(parkingSpot.CalculateRequiredTask());

            AddOperationInternal(arrivalDelay, departureDelay, parkingSpot, taskPlane, firstSpawn, tasks, departureTasks, arrivalAirport, departureAirport, planeCounter);
        }

        private void AddOperationInternal(int arrivalDelay, int departureDelay, ParkingSpot parkingSpot, bool taskPlane, bool firstSpawn, List<string> freePlayTasks, List<string> freePlayDepartureTasks, string arrivalAirport, string departureAirport, int planeCounter)
        {
            int Year, Month, Day;

            // Arrival and departure keep the game's current date and take only the time of day
            // after adding the delays. Example: at 10:00:00 with arrivalDelay 600 and
            // departureDelay 3600, arrival is 10:10:00 and departure 11:10:00.
            Year = TimeSystem.TimeData.DateTime.Year;
            Month = TimeSystem.TimeData.DateTime.Month;
            Day = TimeSystem.TimeData.DateTime.Day;

            DateTime arrivalTime = new DateTime(Year, Month, Day, TimeSystem.TimeData.DateTime.AddSeconds(arrivalDelay).Hour, TimeSystem.TimeData.DateTime.AddSeconds(arrivalDelay).Minute, TimeSystem.TimeData.DateTime.AddSeconds(arrivalDelay).Second);
            DateTime departureTime = new DateTime(Year, Month, Day, arrivalTime.AddSeconds(departureDelay).Hour, arrivalTime.AddSeconds(departureDelay).Minute, arrivalTime.AddSeconds(departureDelay).Second);

            // Keeps departure after arrival when the delay crosses midnight: arrival 23:30 with
            // departureDelay 3600 first gives 00:30 on the same date, which is earlier, so a day
            // is added.
            if (departureTime < arrivalTime)
            {
                departureTime = departureTime.AddDays(1);
            }

            // The original task list is kept for the broadcast because freePlayTasks may be
            // replaced by the departure list below; clients receive the original and make the same
            // replacement themselves.
            List<string> syncedFreePlayTasks = freePlayTasks;

            // Task planes and roaming planes draw their model from different pools in planesList.
            string planeModel = taskPlane ? planesList.GetRandomTaskPlane() : planesList.GetRandomRoamingPlane();
            string airline = "Random";

            // Default operation for a plane without tasks; the task branch replaces it with a
            // TaskRoaming operation.
            Operation operation = new Operation(false, Enums.Roaming.Roaming);
            operation.SetPlaneModel(planeModel);

            if (!taskPlane)
            {
                // A plane without tasks is built only as a first spawn while below its cap: it
                // appears parked at the spot, is snapped to the model's corrected position, has
                // its lights off and chocks placed, and registers itself on the spot. Otherwise no
                // operation is added, though the broadcast below still goes out.
                if (firstSpawn && freePlayDepartureCount < freePlayDepartureMaxCount)
                {
                    Tree<OperationStage> operationStages = new Tree<OperationStage>(
                    new OperationStage_SpawnPlane("Spawning plane.", operation, planesList.GetPlaneAddress(planeModel), parkingSpot.GetComponent<PlaneSpawnPoint>(), "666", parkingSpot, airline, planesList.GetPlaneObject(planeModel), arrivalTime.ToShortTimeString(), Enums.PlaneEngineState.Idle, true, false));
                    operationStages.AddToNewest(new OperationStage_TeleportPlane("Correct plane parking position.", operation, parkingSpot.GetCorrectedPosition(planesList.GetPlaneData(planeModel).wheelB737)));

                    operationStages.AddToNewest(new OperationStage_SwitchLights("Turn off all the lights.", operation, PlaneLightingController.LightAction.EngineOff));
                    operationStages.AddToNewest(new OperationStage_AutomaticBollards("Spawn chocks", operation, parkingSpot));
                    operationStages.AddToNewest(new OperationStage_CustomEvent("Set parkingSpot Plane", operation, (Plane plane) => { parkingSpot.SetPlane(plane); }));

                    freePlayDepartureCount++;

                    operation.SetOperationStages(operationStages);
                    operations.Add(operation);
                }
            }
            else
            {
                operation = new Operation(false, Enums.Roaming.TaskRoaming);
                operation.SetPlaneModel(planeModel);

                // The first task plane's spot is remembered and the player is teleported once, at
                // the moment the spot is first set.
                if (firstRoamingSpot == null)
                {
                    firstRoamingSpot = parkingSpot;

                    PlayerManager.GetInstance().TeleportToClosestSpot();
                }

                //UI
                List<FlightTask> arrivalTasks = new List<FlightTask>();
                List<FlightTask> departureTasks = new List<FlightTask>();

                Tablet tablet = FindObjectOfType<Tablet>(true);

                // Example: with departure 11:10 and the default 30 minutes, the wait-for-service
                // time is 10:40.
                DateTime returnTime = departureTime.AddMinutes(-minutesBeforeDepartureToStartService);

                // Codes combine the counter with a suffix, so planeCounter 7 gives 7A for the
                // arrival flight and 7D for the departure flight.
                string arrivalCode = planeCounter.ToString() + "A";
                string departureCode = planeCounter.ToString() + "D";

                string parkingSpotName = parkingSpot.name;
                int maxTasksCount;

                // Counted before freePlayTasks may be swapped for the departure list, so the
                // arrival list's size drives the wait-task rules in TaskFuel and TaskWaitAPU.
                maxTasksCount = freePlayTasks.Count;

                Tree<OperationStage> operationStages;
                OperationStage_SpawnPlane spawnPlane;
                List<Flight> flights = new List<Flight>();

                // A first-spawn task plane below its cap starts parked and gets only the departure
                // half of the turnaround; any other task plane arrives by landing and gets the
                // full arrival and departure sequence.
                if (firstSpawn && freePlayDepartureTaskCount < freePlayDepartureTaskMaxCount)
                {
                    freePlayTasks = freePlayDepartureTasks;

                    operationStages =
                    new Tree<OperationStage>(
                    spawnPlane = new OperationStage_SpawnPlane("Spawning plane.", operation, planesList.GetPlaneAddress(planeModel), parkingSpot.GetComponent<PlaneSpawnPoint>(), departureCode, parkingSpot, airline, planesList.GetPlaneObject(planeModel), "", Enums.PlaneEngineState.Idle, true, false)
                    );
                    operationStages.AddToNewest(new OperationStage_TeleportPlane("Correct plane parking position.", operation, parkingSpot.GetCorrectedPosition(planesList.GetPlaneData(planeModel).wheelB737)));

                    operationStages.AddToNewest(new OperationStage_SwitchLights("Turn off all the lights.", operation, PlaneLightingController.LightAction.EngineOff));
                    operationStages.AddToNewest(new OperationStage_AutomaticBollards("Spawn chocks", operation, parkingSpot));
                    operationStages.AddToNewest(new OperationStage_CustomEvent("Set parkingSpot Plane", operation, (Plane plane) => { parkingSpot.SetPlane(plane); }));

                    if (freePlayTasks.Contains("JetwayConnectDeparture") || freePlayTasks.Contains("JetwayDisconnectDeparture"))
                    {
                        // The jetway is scheduled in its Parked stage because the plane spawns
                        // already at the stand.
                        operationStages.AddToNewest(new OperationStage_ScheduleJetway("Schedule Jetway.", operation, parkingSpot, Enums.JetwayStage.Parked));
                    }

                    TaskGPUConnectDeparture(freePlayTasks, operation, departureTasks, operationStages, parkingSpotName);

                    // Branching pattern: expandMergeHere holds the stage that the next parallel
                    // tasks are attached to through Tree.Add, and mergeHere collects the last
                    // stage of each such branch. When any branch was added, an empty CustomEvent
                    // stage is added against mergeHere, so later AddToNewest calls continue from
                    // one stage after all branches.
                    var lastTask = operationStages.Newest;
                    List<OperationStage> expandMergeHere = new List<OperationStage>() { lastTask };
                    List<OperationStage> mergeHere = new List<OperationStage>();

                    // Free-play fuel amounts are random: 3000 to 7900 to load and 3000 to 6900
                    // stored, in steps of 100, because the int maximum of Random.Range is
                    // exclusive.
                    TaskFuel(freePlayTasks, operation, departureTasks, operationStages, expandMergeHere, mergeHere, maxTasksCount, returnTime, UnityEngine.Random.Range(30, 80) * 100, UnityEngine.Random.Range(30, 70) * 100, challenge);
                    if (mergeHere.Count > 0)
                    {
                        operationStages.Add(new OperationStage_CustomEvent("Stage only for task merge.", operation, (Plane Plane) => { }), mergeHere);
                    }                    
                    
                    lastTask = operationStages.Newest;
                    expandMergeHere = new List<OperationStage>() { lastTask };
                    mergeHere = new List<OperationStage>();

                    // Catering, jetway and stairs connections branch from the stage newest after
                    // refuelling. The stairs connection is not merged here (false), while the
                    // passenger, stairs-disconnect, jetway-disconnect and luggage stages are
                    // recorded in mergeHere.
                    TaskCatering(freePlayTasks, operation, departureTasks, operationStages, parkingSpotName, expandMergeHere, mergeHere);
                    TaskJetwayConnectDeparture(freePlayTasks, operation, departureTasks, operationStages, expandMergeHere, mergeHere, parkingSpot, parkingSpotName);
                    TaskStairsConnectDeparture(freePlayTasks, operation, departureTasks, operationStages, expandMergeHere, mergeHere, parkingSpotName, false);
                    TaskPassengersDeparture(freePlayTasks, operation, departureTasks, operationStages, mergeHere, parkingSpot, parkingSpotName);
                    TaskStairsDisconnectDeparture(freePlayTasks, operation, departureTasks, operationStages, mergeHere, parkingSpotName, true);
                    TaskJetwayDisconnect("JetwayDisconnectDeparture", freePlayTasks, operation, departureTasks, operationStages, mergeHere, parkingSpot, parkingSpotName);
                    TaskLuggageDeparture(freePlayTasks, operation, departureTasks, operationStages, departureCode, departureTime, expandMergeHere, mergeHere, 0);
                    if (mergeHere.Count > 0)
                    {
                        operationStages.Add(new OperationStage_CustomEvent("Stage only for task merge.", operation, (Plane Plane) => { }), mergeHere);
                    }
                    // Called with false: no APU or hydraulic-pump shut-down stages are added
                    // before start-up for a plane that spawned parked.
                    TaskWaitAPU(freePlayTasks, operation, departureTasks, operationStages, maxTasksCount, departureTime, false);
                    TaskGPUDisconnectDeparture(freePlayTasks, operation, departureTasks, operationStages, parkingSpotName);
                    TaskTakeCones(freePlayTasks, operation, departureTasks, operationStages, parkingSpot, parkingSpotName, planeModel);
                    TaskWalkaround(freePlayTasks, operation, departureTasks, operationStages);
                    TaskPushback(freePlayTasks, operation, departureTasks, operationStages, parkingSpot, parkingSpotName, currentDepartureRunway.StartDeparturePoint);

                    // Spots marked to skip their first path point pass an extra true to the taxi
                    // stage toward the departure runway.
                    if (parkingSpot != null && parkingSpot.GetSkipFirstPointDeparture())
                    {
                        operationStages.AddToNewest(new OperationStage_MoveTo("Go to departure runway start.", operation, currentDepartureRunway.StartDeparturePoint, true, Pathfinding.EditPath_NullImplement, true));
                    }
                    else
                    {
                        operationStages.AddToNewest(new OperationStage_MoveTo("Go to departure runway start.", operation, currentDepartureRunway.StartDeparturePoint, true, Pathfinding.EditPath_NullImplement));
                    }
                    // In this branch the spot is released after the taxi-out move is added; the
                    // landing branch below releases it before that move.
                    operationStages.AddToNewest(new OperationStage_CustomEvent("Set parkingSpot Plane", operation, (Plane plane) => { parkingSpot.SetPlane(null); }));

                    operationStages.AddToNewest(new OperationStage_Departure("Departure start.", operation));

                    operationStages.AddToNewest(new OperationStage_SwitchLights("Turn on landing lights.", operation, PlaneLightingController.LightAction.FlyOff));
                    operationStages.AddToNewest(new OperationStage_ClearRoad("take road", operation));

                    operationStages.AddToNewest(new OperationStage_DepartureFollow("Departure.", operation, currentDepartureRunway.DepartureEndPoint.transform));
                    operationStages.AddToNewest(new OperationStage_ReleasePlane("Release plane.", operation, parkingSpot));

                    // Counted only after the whole sequence is built, so the cap check above
                    // always uses the count from earlier calls.
                    freePlayDepartureTaskCount++;
                }
                else
                {
                    // The arriving plane's tree starts by waiting until arrivalTime.
                    operationStages =
                    new Tree<OperationStage>(
                    new OperationStage_WaitTime("Waiting for arrival time.", operation, arrivalTime));

                    string code = "FLIGHT_TASK_LANDING";
                    // The landing task shows the local time of arrival plus the landing runway's
                    // extra minutes.
                    string[] parameters = new string[] { TimeSystem.ConvertToLocalTime(arrivalTime.AddMinutes(currentLandingRunway.ExtraTimeToArrivalTime)).ToShortTimeString() };

                    FlightTask landingTask = new FlightTask(code, parameters, Enums.SubtaskType.None);
                    tasksToActivate.Add(landingTask);
                    arrivalTasks.Add(landingTask);

                    // Any jetway task, arrival or departure, schedules the jetway in its Scheduled
                    // stage before the plane spawns.
                    if (freePlayTasks.Contains("JetwayConnectArrival") || freePlayTasks.Contains("JetwayDisconnectArrival") || freePlayTasks.Contains("JetwayConnectDeparture") || freePlayTasks.Contains("JetwayDisconnectDeparture"))
                    {
                        operationStages.AddToNewest(new OperationStage_ScheduleJetway("Schedule Jetway.", operation, parkingSpot, Enums.JetwayStage.Scheduled));
                    }

                    // Spawns at the landing runway's spawn point in Landing engine state; the
                    // stage is kept so the flights can be attached once they exist.
                    operationStages.AddToNewest(spawnPlane = new OperationStage_SpawnPlane("Spawning plane.", operation, planesList.GetPlaneAddress(planeModel), currentLandingRunway.PlaneSpawnPoint, arrivalCode, parkingSpot, airline, planesList.GetPlaneObject(planeModel), arrivalTime.ToShortTimeString(), Enums.PlaneEngineState.Landing, false, false));

                    operationStages.AddToNewest(new OperationStage_SpawnPilots("Show Pilots.", operation, true));
                    operationStages.AddToNewest(new OperationStage_TakeRoad("take road", operation, 3));
                    operationStages.AddToNewest(new OperationStage_SwitchLights("Turn on landing lights.", operation, PlaneLightingController.LightAction.FlyIn));
                    operationStages.AddToNewest(new OperationStage_PlaneLanding("Plane landing.", operation, currentLandingRunway, landingTask, parkingSpot));

                    // true because the plane spawned on the runway, so FollowMe first taxis it off
                    // the runway to the follow-me wait point.
                    TaskFollowMe(
                        freePlayTasks, operation, arrivalTasks, operationStages,
                        parkingSpot, parkingSpotName, planeModel,
                        currentLandingRunway.WaitForFollowMePoint, true);

                    operationStages.AddToNewest(new OperationStage_SwitchLights("Turn off taxiing lights.", operation, PlaneLightingController.LightAction.TaxiingOff));


                    TaskMarshall(freePlayTasks, operation, arrivalTasks, operationStages, parkingSpot, parkingSpotName);

                    // Without follow-me or marshalling the plane taxis straight to the spot's
                    // corrected position under a FLIGHT_TASK_PARKING entry and shuts its engines
                    // down; otherwise those tasks already brought it in, and only the road is
                    // cleared.
                    if (!freePlayTasks.Contains("FollowMe") && !freePlayTasks.Contains("Marshall"))
                    {
                        FlightTask ParkingTask = new FlightTask("FLIGHT_TASK_PARKING", new string[] { parkingSpotName }, Enums.SubtaskType.None);
                        arrivalTasks.Add(ParkingTask);
                        operationStages.AddToNewest(new OperationStage_MoveTo("Go to parking spot.", operation, parkingSpot.GetComponent<PathsTool.Point>(), true, new JalroRen.EditPath_AddVirtualPoint(parkingSpot.GetCorrectedPosition(planesList.GetPlaneData(planeModel).wheelB737)), ParkingTask));
                        operationStages.AddToNewest(new OperationStage_ClearRoad("take road", operation));
                        operationStages.AddToNewest(new OperationStage_ToggleEngines("Turn off engines.", operation, false));
                    }
                    else
                    {
                        operationStages.AddToNewest(new OperationStage_ClearRoad("take road", operation));
                    }
                    // Here the lights go off before the pilots are hidden, the reverse of the
                    // scripted arrival order.
                    operationStages.AddToNewest(new OperationStage_SwitchLights("Turn off all the lights.", operation, PlaneLightingController.LightAction.EngineOff));
                    operationStages.AddToNewest(new OperationStage_SpawnPilots("Hide Pilots.", operation, false));

                    TaskPlaceCones(freePlayTasks, operation, arrivalTasks, operationStages, parkingSpot, parkingSpotName, planeModel);

                    TaskGPUConnectArrival(freePlayTasks, operation, arrivalTasks, operationStages, parkingSpotName);
                    var lastTask = operationStages.Newest;
                    List<OperationStage> expandMergeHere = new List<OperationStage>() { lastTask };
                    List<OperationStage> mergeHere = new List<OperationStage>();
                    // The jetway takes precedence when the arrival list contains both the jetway
                    // and the stairs connect task.
                    if (freePlayTasks.Contains("JetwayConnectArrival"))
                    {
                        TaskJetwayConnectArrival(freePlayTasks, operation, arrivalTasks, operationStages, parkingSpot, parkingSpotName, mergeHere, expandMergeHere);
                    }
                    else if (freePlayTasks.Contains("StairsConnectArrival"))
                    {
                        TaskStairsConnectArrival(freePlayTasks, operation, arrivalTasks, operationStages, parkingSpot, parkingSpotName, mergeHere, expandMergeHere);
                    }
                    // Free-play arrivals pass 0 as the luggage count.
                    TaskLuggageArrival(freePlayTasks, operation, arrivalTasks, operationStages, arrivalTime, expandMergeHere, mergeHere, 0);
                    TaskGPUDisconnectArrival(freePlayTasks, operation, arrivalTasks, operationStages, parkingSpotName);
                    if (mergeHere.Count > 0)
                    {
                        operationStages.Add(new OperationStage_CustomEvent("Stage only for task merge.", operation, (Plane Plane) => { }), mergeHere);
                    }

                    lastTask = operationStages.Newest;
                    expandMergeHere = new List<OperationStage>() { lastTask };
                    mergeHere = new List<OperationStage>();
                    // Refuelling branches from the stage after the arrival merge and is listed
                    // under the departure flight.
                    TaskFuel(freePlayTasks, operation, departureTasks, operationStages, expandMergeHere, mergeHere, maxTasksCount, returnTime, UnityEngine.Random.Range(30, 80) * 100, UnityEngine.Random.Range(30, 70) * 100, challenge);
                    if (mergeHere.Count > 0)
                    {
                        operationStages.Add(new OperationStage_CustomEvent("Stage only for task merge.", operation, (Plane Plane) => { }), mergeHere);
                    }

                    lastTask = operationStages.Newest;
                    expandMergeHere = new List<OperationStage>() { lastTask };
                    mergeHere = new List<OperationStage>();
                    //ACTIVE TASKS
                    TaskGPUConnectDeparture(freePlayTasks, operation, departureTasks, operationStages, parkingSpotName);
                    // A null expand list makes catering chain after the newest stage instead of
                    // branching.
                    TaskCatering(freePlayTasks, operation, departureTasks, operationStages, parkingSpotName, null, mergeHere);
                    TaskJetwayConnectDeparture(freePlayTasks, operation, departureTasks, operationStages, expandMergeHere, mergeHere, parkingSpot, parkingSpotName);
                    TaskStairsConnectDeparture(freePlayTasks, operation, departureTasks, operationStages, expandMergeHere, mergeHere, parkingSpotName, true);
                    TaskPassengersDeparture(freePlayTasks, operation, departureTasks, operationStages, mergeHere, parkingSpot, parkingSpotName);
                    TaskJetwayDisconnect("JetwayDisconnectDeparture", freePlayTasks, operation, departureTasks, operationStages, mergeHere, parkingSpot, parkingSpotName);
                    TaskStairsDisconnectDeparture(freePlayTasks, operation, departureTasks, operationStages, mergeHere, parkingSpotName, true);
                    TaskLuggageDeparture(freePlayTasks, operation, departureTasks, operationStages, departureCode, departureTime, expandMergeHere, mergeHere, 0);
                    if (mergeHere.Count > 0)
                    {
                        operationStages.Add(new OperationStage_CustomEvent("Stage only for task merge.", operation, (Plane Plane) => { }), mergeHere);
                    }
                    // true: the APU and pump are switched off seven minutes before departure
                    // before being enabled again.
                    TaskWaitAPU(freePlayTasks, operation, departureTasks, operationStages, maxTasksCount, departureTime, true);
                    TaskGPUDisconnectDeparture(freePlayTasks, operation, departureTasks, operationStages, parkingSpotName);
                    TaskTakeCones(freePlayTasks, operation, departureTasks, operationStages, parkingSpot, parkingSpotName, planeModel);
                    TaskWalkaround(freePlayTasks, operation, departureTasks, operationStages);
                    TaskPushback(freePlayTasks, operation, departureTasks, operationStages, parkingSpot, parkingSpotName, currentDepartureRunway.StartDeparturePoint);

                    // The spot is released before the taxi-out move here, unlike the first-spawn
                    // branch above.
                    operationStages.AddToNewest(new OperationStage_CustomEvent("Set parkingSpot Plane", operation, (Plane plane) => { parkingSpot.SetPlane(null); }));
                    if (parkingSpot != null && parkingSpot.GetSkipFirstPointDeparture())
                    {
                        operationStages.AddToNewest(new OperationStage_MoveTo("Go to departure runway start.", operation, currentDepartureRunway.StartDeparturePoint, true, Pathfinding.EditPath_NullImplement, true));
                    }
                    else
                    {
                        operationStages.AddToNewest(new OperationStage_MoveTo("Go to departure runway start.", operation, currentDepartureRunway.StartDeparturePoint, true, Pathfinding.EditPath_NullImplement));
                    }

                    operationStages.AddToNewest(new OperationStage_Departure("Departure start.", operation));

                    operationStages.AddToNewest(new OperationStage_SwitchLights("Turn on landing lights.", operation, PlaneLightingController.LightAction.FlyOff));
                    operationStages.AddToNewest(new OperationStage_ClearRoad("take road", operation));
                    operationStages.AddToNewest(new OperationStage_DepartureFollow("Departure.", operation, currentDepartureRunway.DepartureEndPoint.transform));
                    operationStages.AddToNewest(new OperationStage_ReleasePlane("Release plane.", operation, parkingSpot));

                    // Only the landing branch has an arrival flight on the Tablet; both branches
                    // add the departure flight below.
                    Flight arrivalFlight = new Flight(true, arrivalTime, arrivalCode, arrivalAirport, parkingSpot.name, arrivalTasks);
                    flights.Add(arrivalFlight);
                    tablet.AddFlightRaw(arrivalFlight);
                }

                Flight departureFlight = new Flight(false, departureTime, departureCode, departureAirport, parkingSpot.name, departureTasks);
                flights.Add(departureFlight);
                tablet.AddFlightRaw(departureFlight);

                // spawnPlane is assigned in both branches, so the flights always reach the stage
                // that spawns the plane.
                spawnPlane.SetFlights(flights);

                // Queues activation of the landing tasks gathered so far.
                ActivateTasks();

                operation.SetOperationStages(operationStages);
                operations.Add(operation);
            }

            // Only a server relays the call, to every connection except the host's own; clients
            // replaying it see IsServer false and send nothing.
            if (InstanceFinder.IsServer)
            {
                InstanceFinder.ServerManager.Broadcast(GetNetworkConnectionsExceptThis(), new AddOperationSync()
                {
                    ArrivalDelay = arrivalDelay,
                    DepartureDelay = departureDelay,
                    ParkingSpotName = parkingSpot.name,
                    TaskPlane = taskPlane,
                    FirstSpawn = firstSpawn,
                    FreePlayTasks = syncedFreePlayTasks,
                    FreePlayDepartureTasks = freePlayDepartureTasks,
                    ArrivalAirport = arrivalAirport,
                    DepartureAirport = departureAirport,
                    PlaneCounter = planeCounter
                });
            }
        }

        private IEnumerator InitializeOperations()
        {
            // The Tablet may be inactive, hence the includeInactive argument.
            Tablet tablet = FindObjectOfType<Tablet>(true);

            // Stage IDs restart and both static lists are recreated, so operations and stages from
            // an earlier session do not remain.
            OperationStage.ResetNextID();
            operations = new List<Operation>();
            OperationStages = new List<OperationStage>();

            // PlayerOperationsCount must exist; operation keys are read as PlayerOperation_0 up to
            // the count minus one.
            int operationCount = int.Parse(scenarioData["PlayerOperationsCount"]);

            // Candidate custom spawn points, matched by GameObject name for each operation.
            PlaneSpawnPoint[] customSpawnPoints = FindObjectsOfType<PlaneSpawnPoint>();

            int Year, Month, Day;

            // The date comes from the scenario keys rather than TimeSystem, so the GameStart date
            // keys are parsed here even in free play.
            Year = int.Parse(scenarioData["GameStartYear"]);
            Month = int.Parse(scenarioData["GameStartMonth"]);
            Day = int.Parse(scenarioData["GameStartDay"]);

            List<Flight> arrivalFlights = new List<Flight>();
            List<Flight> departureFlights = new List<Flight>();

            for (int i = 0; i < operationCount; i++)
            {
                List<FlightTask> arrivalTasks = new List<FlightTask>();
                List<FlightTask> departureTasks = new List<FlightTask>();

                //Setup stuff
                string planeModel = scenarioData["PlayerOperation_" + i.ToString() + "_Plane"];
                // Two scenario spellings are mapped to the model names planesList uses.
                if (planeModel == "Boeing 737 MAX 8")
                {
                    planeModel = "B 737 MAX 8";
                }
                else if (planeModel == "NEO")
                {
                    planeModel = "A320 Neo";
                }

                // The airline stays "Random" when the key is missing.
                string airline = "Random";
                if (scenarioData.ContainsKey("PlayerOperation_" + i.ToString() + "_PlaneAirline"))
                {
                    airline = scenarioData["PlayerOperation_" + i.ToString() + "_PlaneAirline"];
                }

                // Arrival and departure times have their seconds set to 0.
                DateTime arrivalTime = new DateTime(Year, Month, Day,
                        int.Parse(scenarioData["PlayerOperation_" + i.ToString() + "_ArrivalHour"]),
                        int.Parse(scenarioData["PlayerOperation_" + i.ToString() + "_ArrivalMinute"]),
                        0);

                DateTime departureTime = new DateTime(Year, Month, Day,
                        int.Parse(scenarioData["PlayerOperation_" + i.ToString() + "_DepartureHour"]),
                        int.Parse(scenarioData["PlayerOperation_" + i.ToString() + "_DepartureMinute"]),
                        0);

                // Overnight turnaround: arrival 22:00 with departure 01:30 gives a departure
                // earlier than arrival on the same date, so it moves to 01:30 the next day.
                if (departureTime < arrivalTime)
                {
                    departureTime = departureTime.AddDays(1);
                }

                // Example: a departure at 01:30 next day minus the default 30 minutes gives a
                // service start at 01:00 next day.
                DateTime returnTime = departureTime.AddMinutes(-minutesBeforeDepartureToStartService);

                string parkingSpotName = scenarioData["PlayerOperation_" + i.ToString() + "_ParkingPlace"];

                string landingRunwayName = scenarioData["PlayerOperation_" + i.ToString() + "_LandingRunway"];
                string departureRunwayName = scenarioData["PlayerOperation_" + i.ToString() + "_DepartureRunway"];
                int maxTasksCount = int.Parse(scenarioData["PlayerOperation_" + i.ToString() + "_OperationTasksCount"]);

                // Luggage counts are optional; a missing key or an empty value leaves 0.
                int maxArrivalLuggagePiecesCount = 0;
                if (scenarioData.ContainsKey("PlayerOperation_" + i.ToString() + "_LuggageCountArrival"))
                {
                    string data = scenarioData["PlayerOperation_" + i.ToString() + "_LuggageCountArrival"];
                    if (data != null && data != "")
                    {
                        maxArrivalLuggagePiecesCount = int.Parse(data);
                    }
                }

                int maxDepartureLuggagePiecesCount = 0;
                if (scenarioData.ContainsKey("PlayerOperation_" + i.ToString() + "_LuggageCountDeparture"))
                {
                    string data = scenarioData["PlayerOperation_" + i.ToString() + "_LuggageCountDeparture"];
                    if (data != null && data != "")
                    {
                        maxDepartureLuggagePiecesCount = int.Parse(data);
                    }
                }

                // Every index below OperationTasksCount must have its OperationTask key or the
                // indexer throws.
                var tasks = new List<string>();
                for (int m = 0; m < maxTasksCount; m++)
                {
                    tasks.Add(scenarioData["PlayerOperation_" + i.ToString() + "_OperationTask_" + m.ToString()]);
                }

                string customSpawnPointName = "";
                if (scenarioData.ContainsKey("PlayerOperation_" + i.ToString() + "_CustomSpawn"))
                {
                    customSpawnPointName = scenarioData["PlayerOperation_" + i.ToString() + "_CustomSpawn"];
                }
                PlaneSpawnPoint customSpawnPoint = null;
                // If the named spawn point is not in the scene, the operation falls back to the
                // landing runway's spawn point.
                for (int m = 0; m < customSpawnPoints.Length; m++)
                {
                    if (customSpawnPoints[m].name == customSpawnPointName)
                    {
                        customSpawnPoint = customSpawnPoints[m];
                        break;
                    }
                }
                if (customSpawnPoint == null)
                {
                    customSpawnPointName = "";
                }

                // The parking place must name a spot registered in InitializeAirport or this
                // throws.
                ParkingSpot parkingSpot = parkingSpots[parkingSpotName];

                // Only operation 0, and only when a RunTutorial key exists, passes true as the
                // first constructor argument.
                Operation operation = new Operation((i == 0 && scenarioData.ContainsKey("RunTutorial")), Enums.Roaming.None);

                // OperationType is parsed by name and case-sensitively; Arrival and Full take the
                // landing path below, and any other type the departure path.
                OperationType operationType = (OperationType)Enum.Parse(typeof(OperationType), scenarioData["PlayerOperation_" + i.ToString() + "_OperationType"]);

                // Read for every operation, so even arrival-only operations need a
                // DepartureFlightCode key.
                string departureCode = scenarioData["PlayerOperation_" + i.ToString() + "_DepartureFlightCode"];

                operation.SetPlaneModel(planeModel);

                Tree<OperationStage> operationStages;
                OperationStage_SpawnPlane operationStage_SpawnPlane;

                if (operationType == OperationType.Arrival || operationType == OperationType.Full)
                {
                    LandingRunway landingRunway = landingRunways[landingRunwayName];

                    //Create flight tasks
                    FlightTask landingTask = new FlightTask("FLIGHT_TASK_LANDING", new string[] { TimeSystem.ConvertToLocalTime(arrivalTime.AddMinutes(landingRunway.ExtraTimeToArrivalTime)).ToShortTimeString() }, Enums.SubtaskType.None);
                    // The landing task is queued for activation, and the tree's root waits for
                    // arrivalTime.
                    tasksToActivate.Add(landingTask);
                    arrivalTasks.Add(landingTask);

                    operationStages =
                        new Tree<OperationStage>(
                            new OperationStage_WaitTime("Waiting for arrival time.", operation, arrivalTime));

                    string arrivalCode = scenarioData["PlayerOperation_" + i.ToString() + "_ArrivalFlightCode"];
                    // Any jetway task, arrival or departure, schedules the jetway before the plane
                    // spawns.
                    if (tasks.Contains("JetwayConnectArrival") || tasks.Contains("JetwayDisconnectArrival") || tasks.Contains("JetwayConnectDeparture") || tasks.Contains("JetwayDisconnectDeparture"))
                    {
                        operationStages.AddToNewest(new OperationStage_ScheduleJetway("Schedule Jetway.", operation, parkingSpot, Enums.JetwayStage.Scheduled));
                    }

                    //Spawn arriving plane
                    if (customSpawnPoint == null)
                    {
                        // Runway spawn: the plane appears in Landing engine state and the landing
                        // stage completes landingTask.
                        operationStages.AddToNewest(operationStage_SpawnPlane = new OperationStage_SpawnPlane("Spawning plane.", operation, planesList.GetPlaneAddress(planeModel), landingRunway.PlaneSpawnPoint, arrivalCode, parkingSpot, airline, planesList.GetPlaneObject(planeModel), arrivalTime.ToShortTimeString(), Enums.PlaneEngineState.Landing, false, false));

                        operationStages.AddToNewest(new OperationStage_SpawnPilots("Show Pilots.", operation, true));
                        operationStages.AddToNewest(new OperationStage_TakeRoad("take road", operation, 3));
                        operationStages.AddToNewest(new OperationStage_SwitchLights("Turn on landing lights.", operation, PlaneLightingController.LightAction.FlyIn));
                        operationStages.AddToNewest(new OperationStage_PlaneLanding("Plane landing.", operation, landingRunway, landingTask, parkingSpot));
                    }
                    else
                    {
                        // Custom spawn: the plane appears in Neutral engine state with no landing
                        // stage, claims its parking spot at once, switches from landing to taxiing
                        // lights, and landingTask is completed directly.
                        operationStages.AddToNewest(operationStage_SpawnPlane = new OperationStage_SpawnPlane("Spawning plane.", operation, planesList.GetPlaneAddress(planeModel), customSpawnPoint, arrivalCode, parkingSpot, airline, planesList.GetPlaneObject(planeModel), arrivalTime.ToShortTimeString(), Enums.PlaneEngineState.Neutral, false, false));

                        operationStages.AddToNewest(new OperationStage_SpawnPilots("Show Pilots.", operation, true));
                        operationStages.AddToNewest(new OperationStage_CustomEvent("set parkingSpot Plane", operation, (Plane plane) => { parkingSpot.SetPlane(plane); }));
                        operationStages.AddToNewest(new OperationStage_SwitchLights("Turn on landing lights.", operation, PlaneLightingController.LightAction.FlyIn));
                        operationStages.AddToNewest(new OperationStage_SwitchLights("Turn off landing lights. Start taxiing.", operation, PlaneLightingController.LightAction.Taxiing));
                        operationStages.AddToNewest(new OperationStage_CustomEvent("Complete landing", operation, (Plane plane) => { landingTask.Complete(); }));
                    }

                    // The last argument is true only for runway spawns, where FollowMe first taxis
                    // off the runway to WaitForFollowMePoint; a custom-spawned plane instead takes
                    // the road right away.
                    TaskFollowMe(
                        tasks, operation, arrivalTasks, operationStages,
                        parkingSpot, parkingSpotName, planeModel,
                        landingRunway.WaitForFollowMePoint, customSpawnPoint == null);

                    operationStages.AddToNewest(new OperationStage_SwitchLights("Turn off taxiing lights.", operation, PlaneLightingController.LightAction.TaxiingOff));

                    TaskMarshall(tasks, operation, arrivalTasks, operationStages, parkingSpot, parkingSpotName);

                    if (!tasks.Contains("FollowMe") && !tasks.Contains("Marshall"))
                    {
                        FlightTask ParkingTask = new FlightTask("FLIGHT_TASK_PARKING", new string[] { parkingSpotName }, Enums.SubtaskType.None);
                        arrivalTasks.Add(ParkingTask);
                        operationStages.AddToNewest(new OperationStage_MoveTo("Go to parking spot.", operation, parkingSpot.GetComponent<PathsTool.Point>(), true, new JalroRen.EditPath_AddVirtualPoint(parkingSpot.GetCorrectedPosition(planesList.GetPlaneData(planeModel).wheelB737)), ParkingTask));
                        operationStages.AddToNewest(new OperationStage_ClearRoad("take road", operation));
                        // The extra flag is true when the operation has no tasks at all.
                        operationStages.AddToNewest(new OperationStage_ToggleEngines("Turn off engines.", operation, false, maxTasksCount == 0));
                    }
                    else
                    {
                        operationStages.AddToNewest(new OperationStage_ClearRoad("take road", operation));
                    }

                    // Pilots are hidden before the lights go off, the reverse of the free-play
                    // arrival order.
                    operationStages.AddToNewest(new OperationStage_SpawnPilots("Hide Pilots.", operation, false));
                    operationStages.AddToNewest(new OperationStage_SwitchLights("Turn off all the lights.", operation, PlaneLightingController.LightAction.EngineOff));

                    // From here the arrival services run: cones or automatic chocks, GPU
                    // connection, then the door-side and luggage branches that are merged below.
                    TaskPlaceCones(tasks, operation, arrivalTasks, operationStages, parkingSpot, parkingSpotName, planeModel);

                    TaskGPUConnectArrival(tasks, operation, arrivalTasks, operationStages, parkingSpotName);
                    var lastTask = operationStages.Newest;
                    List<OperationStage> expandMergeHere = new List<OperationStage>() { lastTask };
                    List<OperationStage> mergeHere = new List<OperationStage>();
                    if (tasks.Contains("JetwayConnectArrival"))
                    {
                        TaskJetwayConnectArrival(tasks, operation, arrivalTasks, operationStages, parkingSpot, parkingSpotName, mergeHere, expandMergeHere);
                    }
                    else if (tasks.Contains("StairsConnectArrival"))
                    {
                        TaskStairsConnectArrival(tasks, operation, arrivalTasks, operationStages, parkingSpot, parkingSpotName, mergeHere, expandMergeHere);
                    }
                    TaskLuggageArrival(tasks, operation, arrivalTasks, operationStages, arrivalTime, expandMergeHere, mergeHere, maxArrivalLuggagePiecesCount);
                    TaskGPUDisconnectArrival(tasks, operation, arrivalTasks, operationStages, parkingSpotName);
                    if (mergeHere.Count > 0)
                    {
                        operationStages.Add(new OperationStage_CustomEvent("Stage only for task merge.", operation, (Plane Plane) => { }), mergeHere);
                    }

                    lastTask = operationStages.Newest;
                    expandMergeHere = new List<OperationStage>() { lastTask };
                    mergeHere = new List<OperationStage>();

                    // Full operations continue with refuelling and the departure services on the
                    // same tree; arrival-only operations end after the arrival services.
                    if (operationType == OperationType.Full)
                    {
                        DepartureRunway departureRunway = departureRunways[departureRunwayName];

                        // FuelToLoad and StoredFuel are required for Full operations.
                        TaskFuel(tasks, operation, departureTasks, operationStages, expandMergeHere, mergeHere, maxTasksCount, returnTime, int.Parse(scenarioData["PlayerOperation_" + i.ToString() + "_FuelToLoad"]), int.Parse(scenarioData["PlayerOperation_" + i.ToString() + "_StoredFuel"]), challenge);
                        if (mergeHere.Count > 0)
                        {
                            operationStages.Add(new OperationStage_CustomEvent("Stage only for task merge.", operation, (Plane Plane) => { }), mergeHere);
                        }

                        lastTask = operationStages.Newest;
                        expandMergeHere = new List<OperationStage>() { lastTask };
                        mergeHere = new List<OperationStage>();

                        //ACTIVE TASKS
                        TaskGPUConnectDeparture(tasks, operation, arrivalTasks, operationStages, parkingSpotName);
                        // Catering chains after whatever stage is newest (null expand list), while
                        // the jetway and stairs connections branch from the stage recorded before
                        // the GPU connection.
                        TaskCatering(tasks, operation, departureTasks, operationStages, parkingSpotName, null, mergeHere);
                        TaskJetwayConnectDeparture(tasks, operation, departureTasks, operationStages, expandMergeHere, mergeHere, parkingSpot, parkingSpotName);
                        TaskStairsConnectDeparture(tasks, operation, departureTasks, operationStages, expandMergeHere, mergeHere, parkingSpotName, true);
                        TaskPassengersDeparture(tasks, operation, departureTasks, operationStages, mergeHere, parkingSpot, parkingSpotName);
                        TaskJetwayDisconnect("JetwayDisconnectDeparture", tasks, operation, departureTasks, operationStages, mergeHere, parkingSpot, parkingSpotName);
                        TaskStairsDisconnectDeparture(tasks, operation, departureTasks, operationStages, mergeHere, parkingSpotName, true);
                        TaskLuggageDeparture(tasks, operation, departureTasks, operationStages, departureCode, departureTime, expandMergeHere, mergeHere, maxDepartureLuggagePiecesCount);
                        if (mergeHere.Count > 0)
                        {
                            operationStages.Add(new OperationStage_CustomEvent("Stage only for task merge.", operation, (Plane Plane) => { }), mergeHere);
                        }
                        // true: the APU and pump are shut off seven minutes before departure and
                        // then started again.
                        TaskWaitAPU(tasks, operation, departureTasks, operationStages, maxTasksCount, departureTime, true);
                        TaskGPUDisconnectDeparture(tasks, operation, departureTasks, operationStages, parkingSpotName);
                        TaskTakeCones(tasks, operation, departureTasks, operationStages, parkingSpot, parkingSpotName, planeModel);
                        TaskWalkaround(tasks, operation, departureTasks, operationStages);
                        TaskPushback(tasks, operation, departureTasks, operationStages, parkingSpot, parkingSpotName, departureRunway.StartDeparturePoint);
                        operationStages.AddToNewest(new OperationStage_CustomEvent("Set parkingSpot Plane", operation, (Plane plane) => { parkingSpot.SetPlane(null); }));
                        if (parkingSpot != null && parkingSpot.GetSkipFirstPointDeparture())
                        {
                            operationStages.AddToNewest(new OperationStage_MoveTo("Go to departure runway start.", operation, departureRunway.StartDeparturePoint, true, Pathfinding.EditPath_NullImplement, true));
                        }
                        else
                        {
                            operationStages.AddToNewest(new OperationStage_MoveTo("Go to departure runway start.", operation, departureRunway.StartDeparturePoint, true, Pathfinding.EditPath_NullImplement));
                        }

                        operationStages.AddToNewest(new OperationStage_Departure("Departure start.", operation));

                        operationStages.AddToNewest(new OperationStage_SwitchLights("Turn on landing lights.", operation, PlaneLightingController.LightAction.FlyOff));
                        operationStages.AddToNewest(new OperationStage_ClearRoad("take road", operation));
                        operationStages.AddToNewest(new OperationStage_DepartureFollow("Departure.", operation, departureRunway.DepartureEndPoint.transform));
                        operationStages.AddToNewest(new OperationStage_ReleasePlane("Release plane.", operation, parkingSpot));

                    }
                    else
                    {
                        // Without GPUDisconnectArrival the arrival-only plane switches its APU and
                        // hydraulic pump off at the end.
                        if (!tasks.Contains("GPUDisconnectArrival"))
                        {
                            operationStages.AddToNewest(new OperationStage_ToggleAPU("Turn off APU.", operation, false));
                            operationStages.AddToNewest(new OperationStage_ToggleHydraulicPump("Turn off hydraulic pump.", operation, false));
                        }
                    }
                }
                else
                {
                    // Departure-only: the plane spawns idle at its parking spot, whose GameObject
                    // must carry a PlaneSpawnPoint.
                    DepartureRunway departureRunway = departureRunways[departureRunwayName];

                    //Spawn operation plane on parking spot
                    operationStages =
                        new Tree<OperationStage>(
                            operationStage_SpawnPlane = new OperationStage_SpawnPlane("Spawning plane.", operation, planesList.GetPlaneAddress(planeModel), parkingSpot.GetComponent<PlaneSpawnPoint>(), departureCode, parkingSpot, airline, planesList.GetPlaneObject(planeModel), "", Enums.PlaneEngineState.Idle, true, false));

                    // Snaps the plane to the spot's position corrected for the model's wheel data.
                    operationStages.AddToNewest(new OperationStage_TeleportPlane("Correct plane parking position.", operation, parkingSpot.GetCorrectedPosition(planesList.GetPlaneData(planeModel).wheelB737)));

                    operationStages.AddToNewest(new OperationStage_SwitchLights("Turn off all the lights.", operation, PlaneLightingController.LightAction.EngineOff));
                    operationStages.AddToNewest(new OperationStage_AutomaticBollards("Spawn chocks", operation, parkingSpot));
                    operationStages.AddToNewest(new OperationStage_CustomEvent("Set parkingSpot Plane", operation, (Plane plane) => { parkingSpot.SetPlane(plane); }));

                    if (tasks.Contains("JetwayConnectDeparture") || tasks.Contains("JetwayDisconnectDeparture"))
                    {
                        // The jetway is scheduled as Parked because the plane spawns at the stand.
                        operationStages.AddToNewest(new OperationStage_ScheduleJetway("Schedule Jetway.", operation, parkingSpot, Enums.JetwayStage.Parked));
                    }

                    //No arrival
                    TaskGPUConnectDeparture(tasks, operation, departureTasks, operationStages, parkingSpotName);


                    // Same branch-and-merge pattern as the free-play builder: refuelling branches
                    // from here, then catering, the connections, boarding and luggage branch from
                    // the stage after the fuel merge.
                    var lastTask = operationStages.Newest;
                    List<OperationStage> expandMergeHere = new List<OperationStage>() { lastTask };
                    List<OperationStage> mergeHere = new List<OperationStage>();
                    TaskFuel(tasks, operation, departureTasks, operationStages, expandMergeHere, mergeHere, maxTasksCount, returnTime, int.Parse(scenarioData["PlayerOperation_" + i.ToString() + "_FuelToLoad"]), int.Parse(scenarioData["PlayerOperation_" + i.ToString() + "_StoredFuel"]), challenge);
                    if (mergeHere.Count > 0)
                    {
                        operationStages.Add(new OperationStage_CustomEvent("Stage only for task merge.", operation, (Plane Plane) => { }), mergeHere);
                    }

                    lastTask = operationStages.Newest;
                    expandMergeHere = new List<OperationStage>() { lastTask };
                    mergeHere = new List<OperationStage>();
                    TaskCatering(tasks, operation, departureTasks, operationStages, parkingSpotName, expandMergeHere, mergeHere);
                    TaskJetwayConnectDeparture(tasks, operation, departureTasks, operationStages, expandMergeHere, mergeHere, parkingSpot, parkingSpotName);
                    // false: the stairs connection is not recorded in mergeHere on this path,
                    // unlike the Full path.
                    TaskStairsConnectDeparture(tasks, operation, departureTasks, operationStages, expandMergeHere, mergeHere, parkingSpotName, false);
                    TaskPassengersDeparture(tasks, operation, departureTasks, operationStages, mergeHere, parkingSpot, parkingSpotName);
                    TaskStairsDisconnectDeparture(tasks, operation, departureTasks, operationStages, mergeHere, parkingSpotName, true);
                    TaskJetwayDisconnect("JetwayDisconnectDeparture", tasks, operation, departureTasks, operationStages, mergeHere, parkingSpot, parkingSpotName);
                    TaskLuggageDeparture(tasks, operation, departureTasks, operationStages, departureCode, departureTime, expandMergeHere, mergeHere, maxDepartureLuggagePiecesCount);
                    if (mergeHere.Count > 0)
                    {
                        operationStages.Add(new OperationStage_CustomEvent("Stage only for task merge.", operation, (Plane Plane) => { }), mergeHere);
                    }

                    // false: no APU or pump shut-down before start-up for a plane that spawned
                    // idle.
                    TaskWaitAPU(tasks, operation, departureTasks, operationStages, maxTasksCount, departureTime, false);
                    TaskGPUDisconnectDeparture(tasks, operation, departureTasks, operationStages, parkingSpotName);
                    TaskTakeCones(tasks, operation, departureTasks, operationStages, parkingSpot, parkingSpotName, planeModel);
                    TaskWalkaround(tasks, operation, departureTasks, operationStages);
                    TaskPushback(tasks, operation, departureTasks, operationStages, parkingSpot, parkingSpotName, departureRunway.StartDeparturePoint);

                    if (parkingSpot != null && parkingSpot.GetSkipFirstPointDeparture())
                    {
                        operationStages.AddToNewest(new OperationStage_MoveTo("Go to departure runway start.", operation, departureRunway.StartDeparturePoint, true, Pathfinding.EditPath_NullImplement, true));
                    }
                    else
                    {
                        operationStages.AddToNewest(new OperationStage_MoveTo("Go to departure runway start.", operation, departureRunway.StartDeparturePoint, true, Pathfinding.EditPath_NullImplement));
                    }
                    operationStages.AddToNewest(new OperationStage_CustomEvent("Set parkingSpot Plane", operation, (Plane plane) => { parkingSpot.SetPlane(null); }));

                    operationStages.AddToNewest(new OperationStage_Departure("Departure start.", operation));

                    operationStages.AddToNewest(new OperationStage_SwitchLights("Turn on landing lights.", operation, PlaneLightingController.LightAction.FlyOff));
                    operationStages.AddToNewest(new OperationStage_ClearRoad("take road", operation));
                    operationStages.AddToNewest(new OperationStage_DepartureFollow("Departure.", operation, departureRunway.DepartureEndPoint.transform));
                    operationStages.AddToNewest(new OperationStage_ReleasePlane("Release plane.", operation, parkingSpot));
                }

                // Flights for the Tablet. Arrival times shown include the landing runway's extra
                // minutes; departure times do not.
                List<Flight> flights = new List<Flight>();
                if (operationType == OperationType.Arrival)
                {
                    flights.Add(
                        new Flight(
                            true,
                            arrivalTime.AddMinutes(landingRunways[landingRunwayName].ExtraTimeToArrivalTime),
                            scenarioData["PlayerOperation_" + i.ToString() + "_ArrivalFlightCode"],
                            scenarioData["PlayerOperation_" + i.ToString() + "_ArrivalFromAirport"],
                            scenarioData["PlayerOperation_" + i.ToString() + "_ParkingPlace"],
                            arrivalTasks
                        )
                    );
                    arrivalFlights.Add(flights[flights.Count - 1]);
                }
                else if (operationType == OperationType.Full)
                {
                    flights.Add(
                        new Flight(
                            true,
                            arrivalTime.AddMinutes(landingRunways[landingRunwayName].ExtraTimeToArrivalTime),
                            scenarioData["PlayerOperation_" + i.ToString() + "_ArrivalFlightCode"],
                            scenarioData["PlayerOperation_" + i.ToString() + "_ArrivalFromAirport"],
                            scenarioData["PlayerOperation_" + i.ToString() + "_ParkingPlace"],
                            arrivalTasks
                        )
                    );
                    arrivalFlights.Add(flights[flights.Count - 1]);

                    flights.Add(
                        new Flight(
                            false,
                            departureTime,
                            scenarioData["PlayerOperation_" + i.ToString() + "_DepartureFlightCode"],
                            scenarioData["PlayerOperation_" + i.ToString() + "_DepartureToAirport"],
                            scenarioData["PlayerOperation_" + i.ToString() + "_ParkingPlace"],
                            departureTasks
                        )
                    );
                    departureFlights.Add(flights[flights.Count - 1]);
                }
                else if (operationType == OperationType.Departure)
                {
                    flights.Add(
                        new Flight(
                            false,
                            departureTime,
                            scenarioData["PlayerOperation_" + i.ToString() + "_DepartureFlightCode"],
                            scenarioData["PlayerOperation_" + i.ToString() + "_DepartureToAirport"],
                            scenarioData["PlayerOperation_" + i.ToString() + "_ParkingPlace"],
                            departureTasks
                        )
                    );
                    departureFlights.Add(flights[flights.Count - 1]);
                }

                // Every branch assigns the spawn stage, so the operation's flights always reach
                // it.
                operationStage_SpawnPlane.SetFlights(flights);

                operation.SetOperationStages(operationStages);
                operations.Add(operation);
            }

            // Arrivals and departures are sorted separately by date, then added arrivals first.
            SortTaks(ref arrivalFlights);
            SortTaks(ref departureFlights);

            AddFlightsTablet(arrivalFlights, tablet);
            AddFlightsTablet(departureFlights, tablet);            
            ActivateTasks();

            // The scenario is handed to ScenesManager and then dropped; any later read of
            // scenarioData in this session would fail.
            ScenesManager.Instance.SetLastLoadedScenarioData(scenarioData);
            scenarioData = null;

            if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
            {
                // All peers must finish building operations before roaming planes start.
                yield return WaitForClientsToReachThisPoint();
            }

            // Only on the server or in single player
            if (!LocalNetworkManager.GetInstance().MultiplayerEnabled || InstanceFinder.IsServer)
            {
                // Only the server or a single-player game drives roaming plane spawns.
                StartCoroutine(SpawnRoamingPlanes());
            }
        }

        /// <summary>
        /// Barrier: a host counts itself and a pure client sends a notification to the server,
        /// whose handler counts it. When the count reaches ServerManager.Clients.Count, which
        /// includes the host's own connection, the server sets the flag and broadcasts it. Example:
        /// a host plus two clients gives a target of 3; the host's increment plus two notifications
        /// reach it. A host playing alone reaches 1 of 1 at once.
        /// </summary>
        private IEnumerator WaitForClientsToReachThisPoint()
        {
            if (InstanceFinder.IsClient)
            {
                if (InstanceFinder.IsServer)
                {
                    clientsWithInitializedOperations++;
                    if (clientsWithInitializedOperations >= InstanceFinder.ServerManager.Clients.Count)
                    {
                        allClientsInitializedOperations = true;

                        InstanceFinder.ServerManager.Broadcast(GetNetworkConnectionsExceptThis(), new ReachingInitializeOperationsNotification() { AllClientsInitializedOperations = allClientsInitializedOperations });
                    }
                }
                else
                {
                    // The server handler ignores the payload; only the arrival of a notification
                    // counts.
                    InstanceFinder.ClientManager.Broadcast(new ReachingInitializeOperationsNotification() { AllClientsInitializedOperations = allClientsInitializedOperations });
                }
            }

            while (!allClientsInitializedOperations)
            {
                yield return null;
            }
        }

        /// <summary>
        /// Counters and flags for the two barriers; neither counter is reset in this class.
        /// </summary>
        private int clientsWithInitializedOperations;
        private bool allClientsInitializedOperations;

        private int clientsWithInitializedAirports;
        private bool allClientsInitializedAirports;

        /// <summary>
        /// Same barrier as WaitForClientsToReachThisPoint, used once parking spots and runways are
        /// registered in InitializeAirport.
        /// </summary>
        private IEnumerator WaitForClientsToReachThisPointAirports()
        {
            if (InstanceFinder.IsClient)
            {
                if (InstanceFinder.IsServer)
                {
                    clientsWithInitializedAirports++;
                    if (clientsWithInitializedAirports >= InstanceFinder.ServerManager.Clients.Count)
                    {
                        allClientsInitializedAirports = true;

                        InstanceFinder.ServerManager.Broadcast(GetNetworkConnectionsExceptThis(), new ReachingInitializeAirportsNotification() { AllClientsInitializedAirports = allClientsInitializedAirports });
                    }
                }
                else
                {
                    InstanceFinder.ClientManager.Broadcast(new ReachingInitializeAirportsNotification() { AllClientsInitializedAirports = allClientsInitializedAirports });
                }
            }

            while (!allClientsInitializedAirports)
            {
                yield return null;
            }
        }

        /// <summary>
        /// Barrier messages: clients send one to report arrival, and the server sends one with the
        /// flag set true to release them.
        /// </summary>
        private struct ReachingInitializeOperationsNotification : IBroadcast
        {
            public bool AllClientsInitializedOperations;
        }

        private struct ReachingInitializeAirportsNotification : IBroadcast
        {
            public bool AllClientsInitializedAirports;
        }

        private void ServerHandleReachingInitializeOperationsNotification(NetworkConnection networkConnection, ReachingInitializeOperationsNotification reachingInitializeOperationsNotification)
        {
            // Counts every notification received without checking which connection sent it.
            clientsWithInitializedOperations++;
            if (clientsWithInitializedOperations >= InstanceFinder.ServerManager.Clients.Count)
            {
                allClientsInitializedOperations = true;
                InstanceFinder.ServerManager.Broadcast(GetNetworkConnectionsExceptThis(), new ReachingInitializeOperationsNotification() { AllClientsInitializedOperations = allClientsInitializedOperations });
            }
        }

        private void ServerHandleReachingInitializeAirportsNotification(NetworkConnection networkConnection, ReachingInitializeAirportsNotification reachingInitializeOperationsNotification)
        {
            clientsWithInitializedAirports++;
            if (clientsWithInitializedAirports >= InstanceFinder.ServerManager.Clients.Count)
            {
                allClientsInitializedAirports = true;
                InstanceFinder.ServerManager.Broadcast(GetNetworkConnectionsExceptThis(), new ReachingInitializeAirportsNotification() { AllClientsInitializedAirports = allClientsInitializedAirports });
            }
        }

        private void ClientHandleReachingInitializeOperationsNotification(ReachingInitializeOperationsNotification reachingInitializeOperationsNotification)
        {
            // The client copies the server's flag, which is true whenever the server sends it.
            allClientsInitializedOperations = reachingInitializeOperationsNotification.AllClientsInitializedOperations;
        }

        private void ClientHandleReachingInitializeAirportsNotification(ReachingInitializeAirportsNotification reachingInitializeOperationsNotification)
        {
            allClientsInitializedAirports = reachingInitializeOperationsNotification.AllClientsInitializedAirports;
        }

        /// <summary>
        /// Collects every server-side connection except the one whose ClientId equals this peer's
        /// own client connection, so a host does not broadcast to itself after it has already
        /// applied the change locally.
        /// </summary>
        private HashSet<NetworkConnection> GetNetworkConnectionsExceptThis()
        {
            HashSet<NetworkConnection> networkConnections = new HashSet<NetworkConnection>();

            foreach (var networkConnectionPair in InstanceFinder.ServerManager.Clients)
            {
                if (networkConnectionPair.Value.ClientId != InstanceFinder.ClientManager.Connection.ClientId)
                {
                    networkConnections.Add(networkConnectionPair.Value);
                }
            }

            return networkConnections;
        }

        /// <summary>
        /// Adds a walkaround stage after the newest stage, with three subtasks in order: check
        /// plane, manage events, confirm.
        /// </summary>
        private void TaskWalkaround(List<string> tasks, Operation operation, List<FlightTask> departureTasks, Tree<OperationStage> operationStages)
        {
            if (tasks.Contains("Walkaround"))
            {
                //Tasks
                FlightTask checkTask = new FlightTask("SUBTASK_CHECK_PLANE", new string[] { }, Enums.SubtaskType.CheckPlane);
                FlightTask manageEventsTask = new FlightTask("SUBTASK_MANAGE_EVENTS", new string[] { }, Enums.SubtaskType.ManageEvents);
                FlightTask confirmTask = new FlightTask("SUBTASK_CONFIRM_TASK", new string[] { }, Enums.SubtaskType.ConfirmTask);
                FlightTask walkaroundTask = new FlightTask("FLIGHT_TASK_WALKAROUND", new string[] { }, new FlightTask[] { checkTask, manageEventsTask, confirmTask });
                departureTasks.Add(walkaroundTask);
                operationStages.AddToNewest(new OperationStage_Walkaround("Walkaround.", operation, walkaroundTask));
            }
        }

        /// <summary>
        /// Adds the luggage-loading stage as a branch from the stages in expandTasksHereList and
        /// records it in mergeTasksHereList. The first subtask depends on whether LuggageSystem
        /// uses carts. With enableCheats, the minimum, maximum and count all become
        /// luggageToLoadCheat.
        /// </summary>
        private void TaskLuggageDeparture(List<string> tasks, Operation operation, List<FlightTask> departureTasks, Tree<OperationStage> operationStages, string departureFlightCode, DateTime departureTime, List<OperationStage> expandTasksHereList, List<OperationStage> mergeTasksHereList, int luggageCount)
        {
            if (tasks.Contains("LuggageDeparture"))
            {
                FlightTask QueryForLuggage;
                if (LuggageSystem.Instance.IsUsingCarts())
                {
                    QueryForLuggage = new FlightTask("SUBTASK_WAIT_FOR_LUGGAGE_SPAWN", new string[] { }, Enums.SubtaskType.StartLuggage);
                }
                else
                {
                    QueryForLuggage = new FlightTask("SUBTASK_CALL_FOR_LUGGAGE", new string[] { }, Enums.SubtaskType.StartLuggage);
                }
                FlightTask takeLuggage = new FlightTask("SUBTASK_TAKE_LUGGAGE_ROOM", new string[] { }, Enums.SubtaskType.TakeLuggage);
                FlightTask loadFrontCargo = new FlightTask("SUBTASK_LOADIN_LUGGAGE_FRONT", new string[] { }, Enums.SubtaskType.LoadCargoFront);
                FlightTask loadBackCargo = new FlightTask("SUBTASK_LOADIN_LUGGAGE_BACK", new string[] { }, Enums.SubtaskType.LoadCargoBack);
                FlightTask closeDoors = new FlightTask("SUBTASK_CLOSE_CARGO_DOOR", new string[] { }, Enums.SubtaskType.CloseCargoDoors);
                FlightTask luggageLoadInTask = new FlightTask("FLIGHT_TASK_LOADIN_LUGGAGE", new string[] { }, new FlightTask[] { QueryForLuggage, takeLuggage, loadFrontCargo, loadBackCargo, closeDoors });
                departureTasks.Add(luggageLoadInTask);
                operationStages.Add(new OperationStage_LoadLuggage("Load luggage.", operation, luggageLoadInTask, departureFlightCode, departureTime.ToShortTimeString(), enableCheats ? luggageToLoadCheat : minLuggageToLoad, enableCheats ? luggageToLoadCheat : maxLuggageToLoad,
                    enableCheats ? luggageToLoadCheat : luggageCount), expandTasksHereList);

                mergeTasksHereList.Add(operationStages.Newest);
            }
        }

        /// <summary>
        /// Unloading branches like loading. When LuggageDeparture is also planned, the cargo-door
        /// closing subtask is left out and nextFlightDepart is false, since the departure loading
        /// task ends with its own door-closing subtask.
        /// </summary>
        private void TaskLuggageArrival(List<string> tasks, Operation operation, List<FlightTask> flightTasks, Tree<OperationStage> operationStages, DateTime dateTime, List<OperationStage> expandTasksHereList, List<OperationStage> mergeTasksHereList, int luggageCount)
        {
            if (tasks.Contains("LuggageArrival"))
            {
                FlightTask openCargoDoorFrontTask = new FlightTask("SUBTASK_OPEN_CARGO_DOOR_FRONT", new string[] { }, Enums.SubtaskType.OpenCargoDoorFront);
                FlightTask openCargoDoorBackTask = new FlightTask("SUBTASK_OPEN_CARGO_DOOR_BACK", new string[] { }, Enums.SubtaskType.OpenCargoDoorBack);
                FlightTask takeCargoFrontTask = new FlightTask("SUBTASK_TAKE_LUGGAGE_CARGO_FRONT", new string[] { }, Enums.SubtaskType.TakeLuggageCargoFront);
                FlightTask takeCargoBackTask = new FlightTask("SUBTASK_TAKE_LUGGAGE_CARGO_BACK", new string[] { }, Enums.SubtaskType.TakeLuggageCargoBack);
                FlightTask loadOutTask = new FlightTask("SUBTASK_UNLOAD_LUGGAGE", new string[] { }, Enums.SubtaskType.UnloadLuggage);
                bool nextFlightDepart = true;

                FlightTask luggageLoadOutTask;
                if (tasks.Contains("LuggageDeparture"))
                {
                    nextFlightDepart = false;
                    luggageLoadOutTask = new FlightTask("FLIGHT_TASK_UNLOAD_LUGGAGE", new string[] { }, new FlightTask[] { openCargoDoorFrontTask, openCargoDoorBackTask, takeCargoFrontTask, takeCargoBackTask, loadOutTask });
                }
                else
                {
                    FlightTask closeDoors = new FlightTask("SUBTASK_CLOSE_CARGO_DOOR", new string[] { }, Enums.SubtaskType.CloseCargoDoors);
                    luggageLoadOutTask = new FlightTask("FLIGHT_TASK_UNLOAD_LUGGAGE", new string[] { }, new FlightTask[] { openCargoDoorFrontTask, openCargoDoorBackTask, takeCargoFrontTask, takeCargoBackTask, loadOutTask, closeDoors });
                }

                flightTasks.Add(luggageLoadOutTask);
                operationStages.Add(new OperationStage_UnloadLuggage("Unload luggage.", operation, luggageLoadOutTask, dateTime.ToShortTimeString(), nextFlightDepart, luggageCount), expandTasksHereList);

                mergeTasksHereList.Add(operationStages.Newest);
            }
        }

        /// <summary>
        /// Boarding type: jetway if either jetway connect task is planned; otherwise bus when both
        /// the passenger gate and the spot have a bus area, which adds drive-to-terminal,
        /// bus-amount and drive-to-stand subtasks before the plane amount; otherwise terminal. The
        /// stage chains after the newest stage and is recorded for merging.
        /// </summary>
        private void TaskPassengersDeparture(List<string> tasks, Operation operation, List<FlightTask> departureTasks, Tree<OperationStage> operationStages, List<OperationStage> mergeTasksHereList, ParkingSpot parkingSpot, string parkingSpotName)
        {
            if (tasks.Contains("PassengersDeparture"))
            {
                Enums.PassengerType passengerType = Enums.PassengerType.Terminal;
                List<FlightTask> subtasks = new List<FlightTask>();
                FlightTask subtask;
                if (tasks.Contains("JetwayConnectDeparture") || tasks.Contains("JetwayConnectArrival"))
                {
                    passengerType = Enums.PassengerType.Jetway;
                }
                else if (PassengerManager.GetInstance().GetPassengerGate(parkingSpot).GetBusArea() != null && parkingSpot.GetBusArea() != null)
                {
                    passengerType = Enums.PassengerType.Bus;
                    FlightTask busTask = new FlightTask("SUBTASK_BUS_TERMINAL", new string[] { }, Enums.SubtaskType.DriveBusToTerminal);
                    FlightTask busTaskAmount = new FlightTask("SUBTASK_LOAD_IN_PASSENGERS_TO_BUS_AMOUNT", new string[] { }, Enums.SubtaskType.PassengerBusAmount);
                    FlightTask busTaskEnd = new FlightTask("SUBTASK_BUS_PARKINGSPOT", new string[] { }, Enums.SubtaskType.DriveBusToParkingSpot);
                    subtasks.Add(busTask);
                    subtasks.Add(busTaskAmount);
                    subtasks.Add(busTaskEnd);
                }
                subtask = new FlightTask("SUBTASK_LOAD_IN_PASSENGERS_TO_PLANE_AMOUNT", new string[] { }, Enums.SubtaskType.PassengerPlaneAmount);

                subtasks.Add(subtask);
                FlightTask departureTask = new FlightTask("FLIGHT_TASK_LOAD_IN_PASSENGERS", new string[] { parkingSpotName }, subtasks.ToArray());
                departureTasks.Add(departureTask);
                operationStages.AddToNewest(new OperationStage_LoadInPassengers("Load Passengers.", operation, departureTask, parkingSpot, passengerType));

                mergeTasksHereList.Add(operationStages.Newest);
            }
        }

        /// <summary>
        /// mergeTasks decides whether the disconnect stage is recorded in mergeTasksHereList; every
        /// caller passes true.
        /// </summary>
        private void TaskStairsDisconnectDeparture(List<string> tasks, Operation operation, List<FlightTask> departureTasks, Tree<OperationStage> operationStages, List<OperationStage> mergeTasksHereList, string parkingSpotName, bool mergeTasks)
        {
            if (tasks.Contains("StairsDisconnectDeparture"))
            {
                FlightTask closeHoodTask = new FlightTask("FLIGHT_SUBTASK_CLOSE_PLANE_DOORS", new string[] { }, Enums.SubtaskType.None);
                FlightTask moveStairsTask = new FlightTask("FLIGHT_SUBTASK_GO_AWAY_STAIRS", new string[] { }, Enums.SubtaskType.None);
                FlightTask parentStairTask = new FlightTask("FLIGHT_TASK_DISCONNECT_STAIRS", new string[] { parkingSpotName }, new FlightTask[] { closeHoodTask, moveStairsTask });
                departureTasks.Add(parentStairTask);
                operationStages.AddToNewest(new OperationStage_DisconnectStairs("Disconnect stairs.", operation, parentStairTask));

                if (mergeTasks)
                {
                    mergeTasksHereList.Add(operationStages.Newest);
                }
            }
        }

        /// <summary>
        /// Arrival variant without merge handling; TaskStairsConnectArrival records the newest
        /// stage itself after calling it.
        /// </summary>
        private void TaskStairsDisconnectArrival(List<string> tasks, Operation operation, List<FlightTask> arrivalTasks, Tree<OperationStage> operationStages, string parkingSpotName)
        {
            if (tasks.Contains("StairsDisconnectArrival"))
            {
                FlightTask closeHoodTask = new FlightTask("FLIGHT_SUBTASK_CLOSE_PLANE_DOORS", new string[] { }, Enums.SubtaskType.None);
                FlightTask moveStairsTask = new FlightTask("FLIGHT_SUBTASK_GO_AWAY_STAIRS", new string[] { }, Enums.SubtaskType.None);
                FlightTask parentStairTask = new FlightTask("FLIGHT_TASK_DISCONNECT_STAIRS", new string[] { parkingSpotName }, new FlightTask[] { closeHoodTask, moveStairsTask });
                arrivalTasks.Add(parentStairTask);
                operationStages.AddToNewest(new OperationStage_DisconnectStairs("Disconnect stairs.", operation, parentStairTask));
            }
        }

        /// <summary>
        /// taskName selects the arrival or departure disconnect key. A null merge list, as
        /// TaskJetwayConnectArrival passes, is allowed by the null-conditional Add.
        /// </summary>
        private void TaskJetwayDisconnect(string taskName, List<string> tasks, Operation operation, List<FlightTask> flightTasks, Tree<OperationStage> operationStages, List<OperationStage> mergeTasksHereList, ParkingSpot parkingSpot, string parkingSpotName)
        {
            if (tasks.Contains(taskName))
            {
                FlightTask closeHoodTask = new FlightTask("FLIGHT_SUBTASK_Hide_Hood", new string[] { }, Enums.SubtaskType.None);
                FlightTask moveJetwayTask = new FlightTask("FLIGHT_SUBTASK_MOVE_JETWAY_TO_REST", new string[] { }, Enums.SubtaskType.None);
                FlightTask parentJetwayTask = new FlightTask("FLIGHT_TASK_DISCONNECT_JETWAY", new string[] { parkingSpotName }, new FlightTask[] { closeHoodTask, moveJetwayTask });
                flightTasks.Add(parentJetwayTask);
                operationStages.AddToNewest(new OperationStage_DisconnectJetway("Disconnect jetway.", operation, parentJetwayTask, parkingSpot));

                mergeTasksHereList?.Add(operationStages.Newest);
            }
        }

        /// <summary>
        /// The task goes into whichever list the caller passes; every caller passes its arrival
        /// task list.
        /// </summary>
        private void TaskGPUDisconnectArrival(List<string> tasks, Operation operation, List<FlightTask> departureTasks, Tree<OperationStage> operationStages, string parkingSpotName)
        {
            if (tasks.Contains("GPUDisconnectArrival"))
            {
                FlightTask task3 = new FlightTask("SUBTASK_DISCONNECT_GPU", new string[] { }, Enums.SubtaskType.None);
                FlightTask parentTask3 = new FlightTask("FLIGHT_TASK_DISCONNECT_GPU", new string[] { parkingSpotName }, new FlightTask[] { task3 });
                departureTasks.Add(parentTask3);
                operationStages.AddToNewest(new OperationStage_DisconnectGPU("Disconnect GPU.", operation, parentTask3));
            }
        }

        /// <summary>
        /// Departure GPU removal also starts the APU and waits for it. When this task exists
        /// TaskWaitAPU adds nothing, so the two are alternatives.
        /// </summary>
        private void TaskGPUDisconnectDeparture(List<string> tasks, Operation operation, List<FlightTask> departureTasks, Tree<OperationStage> operationStages, string parkingSpotName)
        {
            if (tasks.Contains("GPUDisconnectDeparture"))
            {
                FlightTask startAPUTask = new FlightTask("SUBTASK_TURN_ON_APU", new string[] { }, Enums.SubtaskType.None);
                FlightTask waitForAPUTask = new FlightTask("SUBTASK_WAIT_TILL_APU_IS_RUNNING", new string[] { }, Enums.SubtaskType.None);
                FlightTask task3 = new FlightTask("SUBTASK_DISCONNECT_GPU", new string[] { }, Enums.SubtaskType.None);
                FlightTask parentTask3 = new FlightTask("FLIGHT_TASK_DISCONNECT_GPU", new string[] { parkingSpotName }, new FlightTask[] { startAPUTask, waitForAPUTask, task3 });
                departureTasks.Add(parentTask3);
                operationStages.AddToNewest(new OperationStage_DisconnectGPU("Disconnect GPU.", operation, parentTask3));
            }
        }

        /// <summary>
        /// Branches from expandTasksHereList; mergeTasks decides whether the stage is recorded for
        /// merging.
        /// </summary>
        private void TaskStairsConnectDeparture(List<string> tasks, Operation operation, List<FlightTask> departureTasks, Tree<OperationStage> operationStages, List<OperationStage> expandTasksHereList, List<OperationStage> mergeTasksHereList, string parkingSpotName, bool mergeTasks)
        {
            if (tasks.Contains("StairsConnectDeparture"))
            {
                FlightTask task1 = new FlightTask("FLIGHT_SUBTASK_CONNECT_STAIRS", new string[] { }, Enums.SubtaskType.ConnectStairs);
                FlightTask task2 = new FlightTask("FLIGHT_SUBTASK_OPEN_PLANE_DOORS", new string[] { }, Enums.SubtaskType.OpenPlaneDoors);
                FlightTask task3 = new FlightTask("FLIGHT_SUBTASK_STAIRCAR_BARRIERS", new string[] { }, Enums.SubtaskType.MoveBarriers);
                FlightTask parentTask3 = new FlightTask("FLIGHT_TASK_CONNECT_STAIRS", new string[] { parkingSpotName }, new FlightTask[] { task1, task2, task3 });
                departureTasks.Add(parentTask3);
                operationStages.Add(new OperationStage_ConnectStairs("Connect stairs.", operation, parentTask3), expandTasksHereList);

                if (mergeTasks)
                {
                    mergeTasksHereList.Add(operationStages.Newest);
                }
            }
        }

        /// <summary>
        /// When JetwayDisconnectDeparture is also planned, the disconnect stage added later ends
        /// this branch, so the connect stage is recorded for merging only without it.
        /// </summary>
        private void TaskJetwayConnectDeparture(List<string> tasks, Operation operation, List<FlightTask> departureTasks, Tree<OperationStage> operationStages, List<OperationStage> expandTasksHereList, List<OperationStage> mergeTasksHereList, ParkingSpot parkingSpot, string parkingSpotName)
        {
            if (tasks.Contains("JetwayConnectDeparture"))
            {
                FlightTask task1 = new FlightTask("FLIGHT_TASK_CONNECT_JETWAY", new string[] { parkingSpotName }, Enums.SubtaskType.None);
                departureTasks.Add(task1);
                operationStages.Add(new OperationStage_ConnectJetway("Connect jetway.", operation, task1, parkingSpot), expandTasksHereList);

                if (!tasks.Contains("JetwayDisconnectDeparture"))
                {
                    mergeTasksHereList.Add(operationStages.Newest);
                }
            }
        }

        /// <summary>
        /// The arrival GPU connection also includes turning the APU off.
        /// </summary>
        private void TaskGPUConnectArrival(List<string> tasks, Operation operation, List<FlightTask> arrivalTask, Tree<OperationStage> operationStages, string parkingSpotName)
        {
            if (tasks.Contains("GPUConnectArrival"))
            {
                FlightTask task1 = new FlightTask("SUBTASK_CONNECT_GPU", new string[] { }, Enums.SubtaskType.ConnectGPU);
                FlightTask task2 = new FlightTask("SUBTASK_TURN_OFF_APU", new string[] { }, Enums.SubtaskType.TurnOffAPU);
                FlightTask parentTask2 = new FlightTask("FLIGHT_TASK_CONNECT_GPU", new string[] { parkingSpotName }, new FlightTask[] { task1, task2 });
                arrivalTask.Add(parentTask2);
                operationStages.AddToNewest(new OperationStage_ConnectGPU("Connect GPU.", operation, parentTask2));
            }
        }

        /// <summary>
        /// The departure GPU connection is followed directly by enabling the hydraulic pump.
        /// </summary>
        private void TaskGPUConnectDeparture(List<string> tasks, Operation operation, List<FlightTask> departureTasks, Tree<OperationStage> operationStages, string parkingSpotName)
        {
            if (tasks.Contains("GPUConnectDeparture"))
            {
                FlightTask task1 = new FlightTask("SUBTASK_CONNECT_GPU", new string[] { }, Enums.SubtaskType.ConnectGPU);
                FlightTask parentTask2 = new FlightTask("FLIGHT_TASK_CONNECT_GPU", new string[] { parkingSpotName }, new FlightTask[] { task1 });
                departureTasks.Add(parentTask2);
                operationStages.AddToNewest(new OperationStage_ConnectGPU("Connect GPU.", operation, parentTask2));
                operationStages.AddToNewest(new OperationStage_ToggleHydraulicPump("Enable hydraulic pump.", operation, true));
            }
        }

        /// <summary>
        /// Runs only without GPUDisconnectDeparture. waitTime is seven minutes before departure:
        /// for 14:00 it is 13:53, handed to the APU and pump shut-down stages when turnOffAPU is
        /// set. With no tasks at all a WaitTime until 13:55 is inserted. Then the pump is enabled
        /// and the APU started, the latter with a visible wait-till-running task.
        /// </summary>
        private void TaskWaitAPU(List<string> tasks, Operation operation, List<FlightTask> departureTasks, Tree<OperationStage> operationStages, int tasksCount, DateTime departureTime, bool turnOffAPU = true)
        {
            if (!tasks.Contains("GPUDisconnectDeparture"))
            {
                DateTime waitTime = departureTime.AddMinutes(-7);
                if (turnOffAPU)
                {
                    operationStages.AddToNewest(new OperationStage_ToggleAPU("Turn off APU.", operation, false, waitTime));
                    operationStages.AddToNewest(new OperationStage_ToggleHydraulicPump("Turn off hydraulic pump.", operation, false, waitTime));
                }
                if (tasksCount == 0)
                {
                    if (turnOffAPU)
                    {
                        operationStages.AddToNewest(new OperationStage_WaitTime("Waiting for hydraulic pump activation.", operation, departureTime.AddMinutes(-5), waitTime));
                    }
                    else
                    {
                        operationStages.AddToNewest(new OperationStage_WaitTime("Waiting for hydraulic pump activation.", operation, departureTime.AddMinutes(-5)));
                    }
                }
                operationStages.AddToNewest(new OperationStage_ToggleHydraulicPump("Enable hydraulic pump.", operation, true));

                FlightTask waitForAPUTask = new FlightTask("SUBTASK_WAIT_TILL_APU_IS_RUNNING", new string[] { }, Enums.SubtaskType.None);
                departureTasks.Add(waitForAPUTask);
                operationStages.AddToNewest(new OperationStage_ToggleAPU("Enable APU.", operation, true, waitForAPUTask));
            }
        }

        /// <summary>
        /// The bypass-pin subtask is added only without Pushback, and the stage is told whether
        /// pushback follows. Without TakeCones an automatic bollard-removal stage is chained
        /// instead.
        /// </summary>
        private void TaskTakeCones(List<string> tasks, Operation operation, List<FlightTask> departureTasks, Tree<OperationStage> operationStages, ParkingSpot parkingSpot, string parkingSpotName, string planeName)
        {
            if (tasks.Contains("TakeCones"))
            {
                List<FlightTask> subtasks = new List<FlightTask>();

                FlightTask taskTask1 = new FlightTask("FLIGHT_SUBTASK_CLEAR_AREA", new string[] { }, Enums.SubtaskType.None);
                subtasks.Add(taskTask1);
                FlightTask taskTask2 = new FlightTask("FLIGHT_SUBTASK_TAKE_CHOCKS", new string[] { }, Enums.SubtaskType.None);
                subtasks.Add(taskTask2);
                if (!tasks.Contains("Pushback"))
                {
                    FlightTask taskTask3 = new FlightTask("FLIGHT_SUBTASK_TAKE_BYPASSPIN", new string[] { }, Enums.SubtaskType.TakeBypassPin);
                    subtasks.Add(taskTask3);
                }
                FlightTask parentTask = new FlightTask("FLIGHT_TASK_TAKE_CONES", new string[] { parkingSpotName }, subtasks.ToArray());
                departureTasks.Add(parentTask);
                operationStages.AddToNewest(new OperationStage_TakeCones("Take cones.", operation, parentTask, planesList.GetPlaneData(planeName).conesCount, planesList.GetPlaneData(planeName).chocksCount, parkingSpot, tasks.Contains("Pushback")));
            }
            else
            {
                operationStages.AddToNewest(new OperationStage_AutomaticRemoveBollards("Spawn chocks", operation, parkingSpot));
            }
        }

        /// <summary>
        /// Refuelling branches and is recorded for merging. Outside challenges, a wait-for-service
        /// task is also added when other tasks remain: with Fuel that needs a task count above 1,
        /// without Fuel above 0. Example: tasks [Fuel] add no wait, tasks [Catering] add one.
        /// </summary>
        private void TaskFuel(List<string> tasks, Operation operation, List<FlightTask> departureTasks, Tree<OperationStage> operationStages, List<OperationStage> expandTasksHereList, List<OperationStage> mergeTasksHereList, int tasksCount, DateTime startDepartureServiceTime, int fuelToTransfer, int storedFuel, bool challenge)
        {
            if (tasks.Contains("Fuel"))
            {
                FlightTask parkCisternTask = new FlightTask("SUBTASK_PARK_CISTERN", new string[] { }, Enums.SubtaskType.ParkCistern);
                FlightTask connectGroundingTask = new FlightTask("SUBTASK_CONNECT_GROUNDING", new string[] { }, Enums.SubtaskType.ConnectGrounding);
                FlightTask refuelTask = new FlightTask("SUBTASK_REFUEL", new string[] { }, Enums.SubtaskType.Refuel);
                FlightTask disconnectGroundingTask = new FlightTask("SUBTASK_DISCONNECT_GROUNDING", new string[] { }, Enums.SubtaskType.DisconnectGrounding);
                FlightTask closeFuelPanelTask = new FlightTask("SUBTASK_CLOSE_FUEL_PANEL", new string[] { }, Enums.SubtaskType.ClosePanel);
                FlightTask confirmTask = new FlightTask("SUBTASK_CONFIRM_TASK", new string[] { }, Enums.SubtaskType.ConfirmTask);

                FlightTask fuelTask = new FlightTask("FLIGHT_TASK_REFUEL", new string[] { }, new FlightTask[] { parkCisternTask, connectGroundingTask, refuelTask, disconnectGroundingTask, closeFuelPanelTask, confirmTask });
                departureTasks.Add(fuelTask);
                operationStages.Add(new OperationStage_Fuel("Refuel plane.", operation, fuelTask, fuelToTransfer, storedFuel), expandTasksHereList);

                mergeTasksHereList.Add(operationStages.Newest);

                if (tasksCount > 1 && !challenge)
                {
                    //Add wait as an actual FlighShowTask
                    AddWaitingForServiceTask(startDepartureServiceTime, departureTasks, operationStages, operation, expandTasksHereList, mergeTasksHereList);
                }
            }
            else
            {
                if (tasksCount > 0 && !challenge)
                {
                    //Add wait as an actual FlighShowTask
                    AddWaitingForServiceTask(startDepartureServiceTime, departureTasks, operationStages, operation, expandTasksHereList, mergeTasksHereList);
                }
            }
        }

        /// <summary>
        /// A null expand list chains catering after the newest stage; otherwise it branches from
        /// the given stages. Either way it is recorded for merging.
        /// </summary>
        private void TaskCatering(List<string> tasks, Operation operation, List<FlightTask> departureTasks, Tree<OperationStage> operationStages, string parkingSpotName, List<OperationStage> expandTasksHereList, List<OperationStage> mergeTasksHereList)
        {
            if (tasks.Contains("Catering"))
            {
                FlightTask connectTask = new FlightTask("SUBTASK_CONNECT_CATERING", new string[] { }, Enums.SubtaskType.None);
                FlightTask unloadTask = new FlightTask("SUBTASK_UNLOADING_CATERING", new string[] { }, Enums.SubtaskType.None);
                FlightTask disconnactTask = new FlightTask("SUBTASK_DICONNECT_CATERING", new string[] { }, Enums.SubtaskType.None);
                FlightTask leaveTask = new FlightTask("SUBTASK_VEHICLE_AWAY", new string[] { }, Enums.SubtaskType.None);
                FlightTask cateringTask = new FlightTask("FLIGHT_TASK_CATERING", new string[] { parkingSpotName }, new FlightTask[] { connectTask, unloadTask, disconnactTask, leaveTask });

                departureTasks.Add(cateringTask);
                if (expandTasksHereList == null)
                {
                    operationStages.AddToNewest(new OperationStage_ConnectCatering("Deliver catering.", operation, cateringTask, defaultCateringCasesToLoad));
                }
                else
                {
                    operationStages.Add(new OperationStage_ConnectCatering("Deliver catering.", operation, cateringTask, defaultCateringCasesToLoad), expandTasksHereList);
                }
                mergeTasksHereList.Add(operationStages.Newest);
            }
        }

        /// <summary>
        /// With Pushback the plane shows pilots, takes the road with a visible wait-for-clear-road
        /// task listed before the pushback task, despawns luggage and is pushed back. Without it, a
        /// spot with pushback areas gets an automatic push-back sequence with engines on and
        /// backward movement enabled; a spot without them only starts engines and taxi lights.
        /// </summary>
        private void TaskPushback(List<string> tasks, Operation operation, List<FlightTask> departureTasks, Tree<OperationStage> operationStages, ParkingSpot parkingSpot, string parkingSpotName, PathsTool.Point departurePoint)
        {
            if (tasks.Contains("Pushback"))
            {
                FlightTask moveTask = new FlightTask("SUBTASK_PUSHBACK_MOVE_AWAY", new string[] { }, Enums.SubtaskType.PushbackMoveAway);
                FlightTask planeTask = new FlightTask("SUBTASK_PUSHBACK_PLANE", new string[] { }, Enums.SubtaskType.PushbackPlane);
                FlightTask pushbackTask = new FlightTask("FLIGHT_TASK_PUSHBACK", new string[] { parkingSpotName }, new FlightTask[] { planeTask, moveTask });

                FlightTask waitClearRoadTask = new FlightTask("FLIGHT_TASK_WAIT_CLEAR_ROAD", new string[] { parkingSpotName }, Enums.SubtaskType.None);

                departureTasks.Add(waitClearRoadTask);
                departureTasks.Add(pushbackTask);
                operationStages.AddToNewest(new OperationStage_SpawnPilots("Show Pilots.", operation, true));
                operationStages.AddToNewest(new OperationStage_TakeRoad("take road", operation, 5, waitClearRoadTask));
                operationStages.AddToNewest(new OperationStage_DespawnLuggage("Despawn luggage", operation));
                operationStages.AddToNewest(new OperationStage_Pushback("Pushback.", operation, pushbackTask, parkingSpot, departurePoint));
            }
            else
            {
                if (parkingSpot.GetPushbackAreas().Count > 0)
                {
                    operationStages.AddToNewest(new OperationStage_SpawnPilots("Show Pilots.", operation, true));
                    operationStages.AddToNewest(new OperationStage_SwitchLights("Start Pushback.", operation, PlaneLightingController.LightAction.Pushback));
                    operationStages.AddToNewest(new OperationStage_SwitchLights("Turn on positional lights.", operation, PlaneLightingController.LightAction.EngineOn));
                    operationStages.AddToNewest(new OperationStage_ToggleEngines("Turn on engines.", operation, true, true));
                    operationStages.AddToNewest(new OperationStage_TakeRoad("take road", operation, 2));
                    operationStages.AddToNewest(new OperationStage_EnableBackwardMove("Enable backward movement.", operation));
                    operationStages.AddToNewest(new OperationStage_DespawnLuggage("Despawn luggage", operation));
                    operationStages.AddToNewest(new OperationStage_AutomaticPushback("Go to parking push back point.", operation, parkingSpot, departurePoint, Pathfinding.EditPath_NullImplement, false));
                    operationStages.AddToNewest(new OperationStage_SwitchLights("Start taxiing.", operation, PlaneLightingController.LightAction.Taxiing));
                }
                else
                {
                    operationStages.AddToNewest(new OperationStage_SpawnPilots("Show Pilots.", operation, true));
                    operationStages.AddToNewest(new OperationStage_SwitchLights("Turn on positional lights.", operation, PlaneLightingController.LightAction.EngineOn));
                    operationStages.AddToNewest(new OperationStage_ToggleEngines("Turn on engines.", operation, true, true));
                    operationStages.AddToNewest(new OperationStage_TakeRoad("take road", operation, 2));
                    operationStages.AddToNewest(new OperationStage_DespawnLuggage("Despawn luggage", operation));
                    operationStages.AddToNewest(new OperationStage_SwitchLights("Start taxiing.", operation, PlaneLightingController.LightAction.Taxiing));
                }
            }
        }

        /// <summary>
        /// For runway-spawned planes (checkCustomSpawn true) FollowMe first taxis off the runway to
        /// destination with taxi lights; others just take the road. The FollowMe stage learns
        /// whether marshalling follows; without Marshall the plane then parks at the corrected
        /// position and shuts down its engines.
        /// </summary>
        private void TaskFollowMe(List<string> tasks, Operation operation, List<FlightTask> arrivalTasks, Tree<OperationStage> operationStages, ParkingSpot parkingSpot, string parkingSpotName, string plane, PathsTool.Point destination, bool checkCustomSpawn)
        {
            if (tasks.Contains("FollowMe"))
            {
                FlightTask followMeTask = new FlightTask("FLIGHT_TASK_FOLLOW_ME", new string[] { parkingSpotName }, Enums.SubtaskType.None);
                arrivalTasks.Add(followMeTask);

                if (checkCustomSpawn)
                {
                    operationStages.AddToNewest(new OperationStage_MoveTo("Goes off runway.", operation, destination, true, Pathfinding.EditPath_NullImplement, false));
                    operationStages.AddToNewest(new OperationStage_SwitchLights("Turn off landing lights. Start taxiing.", operation,
                    PlaneLightingController.LightAction.Taxiing));
                }
                else
                {
                    operationStages.AddToNewest(new OperationStage_TakeRoad("take road", operation, 3));
                }
                operationStages.AddToNewest(new OperationStage_FollowMe("Follow me.", operation, parkingSpot, followMeTask, tasks.Contains("Marshall")));
                if (!tasks.Contains("Marshall"))
                {
                    operationStages.AddToNewest(new OperationStage_MoveTo("Go to parking spot.", operation, parkingSpot.GetComponent<PathsTool.Point>(), true, new JalroRen.EditPath_AddVirtualPoint(parkingSpot.GetCorrectedPosition(planesList.GetPlaneData(plane).wheelB737))));
                    operationStages.AddToNewest(new OperationStage_ToggleEngines("Turn off engines.", operation, false));
                }
            }
        }

        /// <summary>
        /// Without FollowMe the plane first moves to the spot's marshal wait point. A clear-area
        /// stage and the marshalling stage follow, each with its own Tablet entry.
        /// </summary>
        private void TaskMarshall(List<string> tasks, Operation operation, List<FlightTask> arrivalTasks, Tree<OperationStage> operationStages, ParkingSpot parkingSpot, string parkingSpotName)
        {
            if (tasks.Contains("Marshall"))
            {
                FlightTask marshallTask = new FlightTask("FLIGHT_TASK_PARKING", new string[] { parkingSpotName }, Enums.SubtaskType.None);
                if (!tasks.Contains("FollowMe"))
                {
                    operationStages.AddToNewest(new OperationStage_MoveTo("Go to parking spot and wait for marshall.", operation, parkingSpot.WaitForMarshalPoint, true, Pathfinding.EditPath_NullImplement, false));
                }

                //Clear area
                FlightTask taskAreaClear = new FlightTask("FLIGHT_SUBTASK_CLEAR_AREA", new string[] { }, Enums.SubtaskType.None);
                FlightTask taskAreaClearParent = new FlightTask("FLIGHT_SUBTASK_CLEAR_AREA_MARSHALL", new string[] { parkingSpotName }, new FlightTask[] { taskAreaClear });
                arrivalTasks.Add(taskAreaClearParent);
                operationStages.AddToNewest(new OperationStage_ClearParking("Clear Area", operation, taskAreaClearParent, parkingSpot));

                FlightTask taskParking = new FlightTask("FLIGHT_TASK_MARSHALL", new string[] { parkingSpotName }, Enums.SubtaskType.None);
                arrivalTasks.Add(taskParking);
                operationStages.AddToNewest(new OperationStage_Marshall("Marshall.", operation, parkingSpot, taskParking));
            }
        }

        /// <summary>
        /// Cones, chocks and a bypass pin as subtasks, with counts taken from the plane model;
        /// without PlaceCones chocks are placed automatically.
        /// </summary>
        private void TaskPlaceCones(List<string> tasks, Operation operation, List<FlightTask> arrivalTasks, Tree<OperationStage> operationStages, ParkingSpot parkingSpot, string parkingSpotName, string plane)
        {
            if (tasks.Contains("PlaceCones"))
            {
                FlightTask taskCone = new FlightTask("FLIGHT_SUBTASK_PLACE_CONES", new string[] { }, Enums.SubtaskType.None);
                FlightTask taskChock = new FlightTask("FLIGHT_SUBTASK_PLACE_CHOCKS", new string[] { }, Enums.SubtaskType.None);
                FlightTask taskBypass = new FlightTask("FLIGHT_TASK_INSERT_BYPASS", new string[] { }, Enums.SubtaskType.PlaceConesBypassPin);
                FlightTask taskPlaceCones = new FlightTask("FLIGHT_TASK_PLACE_CONES", new string[] { parkingSpotName }, new FlightTask[] { taskCone, taskChock, taskBypass });
                arrivalTasks.Add(taskPlaceCones);
                operationStages.AddToNewest(new OperationStage_PlaceCones("Place cones.", operation, taskPlaceCones, planesList.GetPlaneData(plane).conesCount, planesList.GetPlaneData(plane).chocksCount));
            }
            else
            {
                operationStages.AddToNewest(new OperationStage_AutomaticBollards("Spawn chocks", operation, parkingSpot));
            }
        }

        /// <summary>
        /// The jetway connection branches from expandTasksHereList. Deplaning through the jetway
        /// and the arrival jetway disconnect chain after it, and whichever stage is newest at the
        /// end is recorded for merging.
        /// </summary>
        private void TaskJetwayConnectArrival(List<string> tasks, Operation operation, List<FlightTask> arrivalTasks, Tree<OperationStage> operationStages, ParkingSpot parkingSpot, string parkingSpotName, List<OperationStage> mergeTasksHereList, List<OperationStage> expandTasksHereList)
        {
            if (tasks.Contains("JetwayConnectArrival"))
            {
                FlightTask taskOpenJetway = new FlightTask("FLIGHT_TASK_CONNECT_JETWAY", new string[] { parkingSpotName }, Enums.SubtaskType.None);
                arrivalTasks.Add(taskOpenJetway);
                operationStages.Add(new OperationStage_ConnectJetway("Connect jetway.", operation, taskOpenJetway, parkingSpot), expandTasksHereList);

                if (tasks.Contains("PassengersArrival"))
                {
                    PassengerGate gate = PassengerManager.GetInstance().GetPassengerGate(parkingSpot);
                    Enums.PassengerType passengerType = Enums.PassengerType.Jetway;

                    List<FlightTask> subtasks = new List<FlightTask>();
                    FlightTask subtask = new FlightTask("SUBTASK_LOAD_OUT_PASSENGERS_FROM_PLANE_AMOUNT", new string[] { }, Enums.SubtaskType.PassengerPlaneAmount);
                    subtasks.Add(subtask);

                    FlightTask taskPassengerAll = new FlightTask("FLIGHT_TASK_LOAD_OUT_PASSENGERS", new string[] { parkingSpotName }, subtasks.ToArray());
                    arrivalTasks.Add(taskPassengerAll);
                    operationStages.AddToNewest(new OperationStage_LoadOutPassengers("Load Passengers.", operation, taskPassengerAll, parkingSpot, gate, passengerType));

                    mergeTasksHereList.Add(operationStages.Newest);
                }

                TaskJetwayDisconnect("JetwayDisconnectArrival", tasks, operation, arrivalTasks, operationStages, null, parkingSpot, parkingSpotName);

                mergeTasksHereList.Add(operationStages.Newest);
            }
        }

        /// <summary>
        /// The stairs connection branches and is recorded for merging at once. With
        /// PassengersArrival, bus deplaning lists drive-to-stand, plane amount, drive-to-terminal
        /// and bus amount in that order. The arrival stairs disconnect follows, and the newest
        /// stage is recorded for merging.
        /// </summary>
        private void TaskStairsConnectArrival(List<string> tasks, Operation operation, List<FlightTask> arrivalTasks, Tree<OperationStage> operationStages, ParkingSpot parkingSpot, string parkingSpotName, List<OperationStage> mergeTasksHereList, List<OperationStage> expandTasksHereList)
        {
            if (tasks.Contains("StairsConnectArrival"))
            {
                FlightTask task1 = new FlightTask("FLIGHT_SUBTASK_CONNECT_STAIRS", new string[] { }, Enums.SubtaskType.ConnectStairs);
                FlightTask task2 = new FlightTask("FLIGHT_SUBTASK_OPEN_PLANE_DOORS", new string[] { }, Enums.SubtaskType.OpenPlaneDoors);
                FlightTask task3 = new FlightTask("FLIGHT_SUBTASK_STAIRCAR_BARRIERS", new string[] { }, Enums.SubtaskType.MoveBarriers);
                FlightTask parentTask3 = new FlightTask("FLIGHT_TASK_CONNECT_STAIRS", new string[] { parkingSpotName }, new FlightTask[] { task1, task2, task3 });
                arrivalTasks.Add(parentTask3);
                operationStages.Add(new OperationStage_ConnectStairs("Connect stairs.", operation, parentTask3), expandTasksHereList);

                mergeTasksHereList.Add(operationStages.Newest);

                if (tasks.Contains("PassengersArrival"))
                {
                    FlightTask subtask = new FlightTask("SUBTASK_LOAD_OUT_PASSENGERS_FROM_PLANE_AMOUNT", new string[] { }, Enums.SubtaskType.PassengerPlaneAmount);
                    PassengerGate gate = PassengerManager.GetInstance().GetPassengerGate(parkingSpot);
                    Enums.PassengerType passengerType = Enums.PassengerType.Terminal;
                    List<FlightTask> subtasks = new List<FlightTask>();
                    if (gate.GetBusArea() != null && parkingSpot.GetBusArea() != null)
                    {
                        FlightTask busTaskEnd = new FlightTask("SUBTASK_BUS_PARKINGSPOT", new string[] { }, Enums.SubtaskType.DriveBusToParkingSpot);
                        passengerType = Enums.PassengerType.Bus;
                        FlightTask busTask = new FlightTask("SUBTASK_BUS_TERMINAL", new string[] { }, Enums.SubtaskType.DriveBusToTerminal);
                        FlightTask busTaskAmount = new FlightTask("SUBTASK_LOAD_OUT_PASSENGERS_FROM_BUS_AMOUNT", new string[] { }, Enums.SubtaskType.PassengerBusAmount);
                        subtasks.Add(busTaskEnd);
                        subtasks.Add(subtask);
                        subtasks.Add(busTask);
                        subtasks.Add(busTaskAmount);
                    }
                    else
                    {
                        subtasks.Add(subtask);
                    }
                    FlightTask taskPassengerAll = new FlightTask("FLIGHT_TASK_LOAD_OUT_PASSENGERS", new string[] { parkingSpotName }, subtasks.ToArray());
                    arrivalTasks.Add(taskPassengerAll);
                    operationStages.AddToNewest(new OperationStage_LoadOutPassengers("Load Passengers.", operation, taskPassengerAll, parkingSpot, gate, passengerType));

                    mergeTasksHereList.Add(operationStages.Newest);
                }

                TaskStairsDisconnectArrival(tasks, operation, arrivalTasks, operationStages, parkingSpotName);

                mergeTasksHereList.Add(operationStages.Newest);
            }
        }

        /// <summary>
        /// Do-while: it waits before each call, one frame while free-play departures are below
        /// their cap and ten seconds otherwise, and stops once PlaneManager.AddSpawnPlane returns
        /// false.
        /// </summary>
        private IEnumerator SpawnRoamingPlanes()
        {
            do
            {
                if (freePlayDepartureCount < freePlayDepartureMaxCount)
                {
                    yield return new WaitForEndOfFrame();
                }
                else
                {
                    yield return new WaitForSeconds(10);
                }
            }
            while (PlaneManager.GetInstance().AddSpawnPlane(true));
        }

        /// <summary>
        /// Adds the flights in list order, so callers sort the list first.
        /// </summary>
        private void AddFlightsTablet(List<Flight> flights, Tablet tablet)
        {
            foreach (var item in flights)
            {
                tablet.AddFlightRaw(item);
            }
        }

        /// <summary>
        /// Bubble sort by Date, oldest first, always making Count-1 full passes. Equal dates are
        /// never swapped, so their order is kept. Example: [12:00, 09:00, 10:00] becomes [09:00,
        /// 10:00, 12:00] after the first pass.
        /// </summary>
        private void SortTaks(ref List<Flight> arr)
        {
            if (arr.Count < 2)
            {
                return;
            }

            for (int i = 0; i <= arr.Count - 2; i++)
            {
                for (int j = 0; j <= arr.Count - 2; j++)
                {

                    /* For decreasing order use < */
                    if (arr[j].Date > arr[j + 1].Date)
                    {
                        Flight temp = arr[j + 1];
                        arr[j + 1] = arr[j];
                        arr[j] = temp;
                    }
                }
            }
        }

        /// <summary>
        /// Adds a Tablet task showing the local service start time and a WaitTime stage that
        /// branches from expandTasksHereList and is recorded for merging.
        /// </summary>
        void AddWaitingForServiceTask(DateTime startDepartureServiceTime, List<FlightTask> departureTasks, Tree<OperationStage> operationStages, Operation operation, List<OperationStage> expandTasksHereList, List<OperationStage> mergeTasksHereList)
        {
            string code = "FLIGHT_TASK_WAIT_TIME";
            string[] parameters = new string[] { TimeSystem.ConvertToLocalTime(startDepartureServiceTime).ToShortTimeString() };
            FlightTask taskTime = new FlightTask(code, parameters, Enums.SubtaskType.WaitForService, false);
            departureTasks.Add(taskTime);
            operationStages.Add(new OperationStage_WaitTime("Waiting for service to start.", operation, taskTime, startDepartureServiceTime), expandTasksHereList);
            mergeTasksHereList.Add(operationStages.Newest);
        }

        void ActivateTasks()
        {
            StartCoroutine(ActivateTasksCoroutine());
        }

        /// <summary>
        /// Waits until CheckAllPlayersCompletedSetup returns true, then calls Active on every task
        /// collected in tasksToActivate.
        /// </summary>
        IEnumerator ActivateTasksCoroutine()
        {
            yield return new WaitUntil(() => CheckAllPlayersCompletedSetup());

            for (int t = 0; t < tasksToActivate.Count; t++)
            {
                tasksToActivate[t].Active();
            }
        }

        bool CheckAllPlayersCompletedSetup()
        {
            return true;
        }

        /// <summary>
        /// Looks up one operation's departure flight code in the given dictionary. On any failure
        /// it logs the exception, plus a wrong-ID message when the ID exceeds
        /// PlayerOperationsCount, and returns an empty string.
        /// </summary>
        public static string GetPlaneCode(Dictionary<string, string> scenarioData, uint operationID)
        {
            try
            {
                return scenarioData["PlayerOperation_" + operationID.ToString() + "_DepartureFlightCode"];
            }
            catch (Exception e)
            {
                if (operationID > int.Parse(scenarioData["PlayerOperationsCount"]))
                {
                    Debug.LogError("Provided wrong operation ID");
                }

                Debug.LogError("Exception: " + e.Message);
                return "";
            }
        }

        /// <summary>
        /// Returns one operation's task names translated for display, in scenario order, or null
        /// after logging when a key is missing or a count cannot be parsed.
        /// </summary>
        public static List<string> GetOperationTasks(Dictionary<string, string> scenarioData, uint operationID)
        {
            try
            {
                List<string> tasks = new List<string>();
                for (int m = 0; m < int.Parse(scenarioData["PlayerOperation_" + operationID.ToString() + "_OperationTasksCount"]); m++)
                {
                    string rawTask = scenarioData["PlayerOperation_" + operationID.ToString() + "_OperationTask_" + m.ToString()];
                    tasks.Add(TranslateOperationTask(rawTask));
                }

                return tasks;
            }
            catch (Exception e)
            {
                if (operationID > int.Parse(scenarioData["PlayerOperationsCount"]))
                {
                    Debug.LogError("Provided wrong operation ID");
                }

                Debug.LogError("Exception: " + e.Message);
                return null;
            }
        }

        private static string TranslateOperationTask(string rawName)
        {
            var toReturn = rawName;

            // Names that are not ScenarioCreatorTasks values come back unchanged without a text
            // lookup; Enum.TryParse also accepts numeric strings.
            if (!Enum.TryParse(rawName, out Enums.ScenarioCreatorTasks task))
            {
                return toReturn;
            }

            // Each known task maps to its scenario-editor text key, which TextManager resolves
            // below; a value without a case passes its raw name as the key.
            switch(task)
            {
                case Enums.ScenarioCreatorTasks.Catering:
                    toReturn = "SCENARIO_EDITOR_CATERING";
                    break;
                case Enums.ScenarioCreatorTasks.FollowMe:
                    toReturn = "SCENARIO_EDITOR_FOLLOWME";
                    break;
                case Enums.ScenarioCreatorTasks.Fuel:
                    toReturn = "SCENARIO_EDITOR_FUEL";
                    break;
                case Enums.ScenarioCreatorTasks.GPUConnectArrival:
                    toReturn = "SCENARIO_EDITOR_GPUCONNECTARRIVAL";
                    break;
                case Enums.ScenarioCreatorTasks.GPUConnectDeparture:
                    toReturn = "SCENARIO_EDITOR_GPUCONNECTDEPARTURE";
                    break;
                case Enums.ScenarioCreatorTasks.GPUDisconnectArrival:
                    toReturn = "SCENARIO_EDITOR_GPUDISCONNECTARRIVAL";
                    break;
                case Enums.ScenarioCreatorTasks.GPUDisconnectDeparture:
                    toReturn = "SCENARIO_EDITOR_GPUDISCONNECTDEPARTURE";
                    break;
                case Enums.ScenarioCreatorTasks.JetwayConnectArrival:
                    toReturn = "SCENARIO_EDITOR_JETWAYCONNECTARRIVAL";
                    break;
                case Enums.ScenarioCreatorTasks.JetwayConnectDeparture:
                    toReturn = "SCENARIO_EDITOR_JETWAYCONNECTDEPARTURE";
                    break;
                case Enums.ScenarioCreatorTasks.JetwayDisconnectArrival:
                    toReturn = "SCENARIO_EDITOR_JETWAYDISCONNECTARRIVAL";
                    break;
                case Enums.ScenarioCreatorTasks.JetwayDisconnectDeparture:
                    toReturn = "SCENARIO_EDITOR_JETWAYDISCONNECTDEPARTURE";
                    break;
                case Enums.ScenarioCreatorTasks.LuggageArrival:
                    toReturn = "SCENARIO_EDITOR_LUGGAGEARRIVAL";
                    break;
                case Enums.ScenarioCreatorTasks.LuggageDeparture:
                    toReturn = "SCENARIO_EDITOR_LUGGAGEDEPARTURE";
                    break;
                case Enums.ScenarioCreatorTasks.Marshall:
                    toReturn = "SCENARIO_EDITOR_MARSHALL";
                    break;
                case Enums.ScenarioCreatorTasks.PassengersArrival:
                    toReturn = "SCENARIO_EDITOR_PASSENGERARRIVAL";
                    break;
                case Enums.ScenarioCreatorTasks.PassengersDeparture:
                    toReturn = "SCENARIO_EDITOR_PASSENGERSDEPARTURE";
                    break;
                case Enums.ScenarioCreatorTasks.PlaceCones:
                    toReturn = "SCENARIO_EDITOR_PLACECONES";
                    break;
                case Enums.ScenarioCreatorTasks.Pushback:
                    toReturn = "SCENARIO_EDITOR_PUSHBACK";
                    break;
                case Enums.ScenarioCreatorTasks.StairsConnectArrival:
                    toReturn = "SCENARIO_EDITOR_STAIRSCONNECTARRIVAL";
                    break;
                case Enums.ScenarioCreatorTasks.StairsConnectDeparture:
                    toReturn = "SCENARIO_EDITOR_STAIRSCONNECTDEPARTURE";
                    break;
                case Enums.ScenarioCreatorTasks.StairsDisconnectArrival:
                    toReturn = "SCENARIO_EDITOR_STAIRSDISCONNECTARRIVAL";
                    break;
                case Enums.ScenarioCreatorTasks.StairsDisconnectDeparture:
                    toReturn = "SCENARIO_EDITOR_STAIRSDISCONNECTDEPARTURE";
                    break;
                case Enums.ScenarioCreatorTasks.TakeCones:
                    toReturn = "SCENARIO_EDITOR_TAKECONES";
                    break;
                case Enums.ScenarioCreatorTasks.Walkaround:
                    toReturn = "SCENARIO_EDITOR_WALKAROUND";
                    break;
            }

            return TextManager.GetStaticText(toReturn);
        }

        /// <summary>
        /// Stages waiting for a game time, kept sorted oldest first. Static, so PreStartGame
        /// recreates it for each session.
        /// </summary>
        private static List<Pair<DateTime, OperationStage>> sortedByTimeWaitingOperation = new List<Pair<DateTime, OperationStage>>();
        /// <summary>
        /// Inserts before the first entry with a strictly later time, so equal times keep the order
        /// they were added in: adding C at 10:00 to [10:00 A, 10:05 B] gives [A, C, B].
        /// </summary>
        public static void AddTimeWaitingOperationStage(OperationStage operationStage, DateTime dateTime)
        {
            int indexToInsert = sortedByTimeWaitingOperation.Count;
            for (int i = 0; i < sortedByTimeWaitingOperation.Count; i++)
            {
                if (sortedByTimeWaitingOperation[i].key > dateTime)
                {
                    indexToInsert = i;
                    break;
                }
            }

            sortedByTimeWaitingOperation.Insert(indexToInsert, new Pair<DateTime, OperationStage>(dateTime, operationStage));
        }

        /// <summary>
        /// Removes only the first entry holding this exact stage, and does nothing if it is absent.
        /// </summary>
        public static void RemoveTimeWaitingOperationStage(OperationStage operationStage)
        {
            for (int i = 0; i < sortedByTimeWaitingOperation.Count; i++)
            {
                if (sortedByTimeWaitingOperation[i].value == operationStage)
                {
                    sortedByTimeWaitingOperation.RemoveAt(i);
                    return;
                }
            }
        }

        /// <summary>
        /// Collects the leading entries whose time is at or before the current game time, stopping
        /// at the first later one thanks to the sort order. Completions run only after the scan, so
        /// they cannot shift indices during it. Entries are not removed here.
        /// </summary>
        void UpdateTimeWaitingOperations()
        {
            List<OperationStage> operationStages = new List<OperationStage>();
            for (int i = 0; i < sortedByTimeWaitingOperation.Count; i++)
            {
                if (sortedByTimeWaitingOperation[i].key <= TimeSystem.TimeData.DateTime)
                {
                    operationStages.Add(sortedByTimeWaitingOperation[i].value);
                }
                else
                {
                    break;
                }
            }

            foreach (var operationStage in operationStages)
            {
                operationStage.Complete();
            }
        }

        #region TimeDependent

        /// <summary>
        /// ITime objects ticked every frame once initialized; static, hence cleared in OnDestroy.
        /// </summary>
        private static List<ITime> timeUpdated = new List<ITime>();
        private void UpdateTimeDependedElements()
        {
            // Adds the TimeData seconds to its DateTime: 10:15:00 with 42 seconds gives 10:15:42.
            // The value is published to TimeDependency and passed to each registered object. The
            // loop re-reads Count, so an object added during the loop is also updated in the same
            // frame.
            DateTime currentTime = JalroRen.EvleZa.TimeSystem.TimeData.DateTime.AddSeconds(JalroRen.EvleZa.TimeSystem.TimeData.Seconds);

            TimeDependency.CurrentTime = currentTime;

            for (int i = 0; i < timeUpdated.Count; i++)
            {
                timeUpdated[i].Update(currentTime);
            }
        }

        public static void AddTimeUpdated(ITime o)
        {
            timeUpdated.Add(o);
        }
        public static void RemoveTimeUpdated(ITime o)
        {
            timeUpdated.Remove(o);
        }

        /// <summary>
        /// Returns TimeData.DateTime without the extra seconds that UpdateTimeDependedElements
        /// adds.
        /// </summary>
        public static DateTime GetCurrentTime()
        {
            return TimeSystem.TimeData.DateTime;
        }
        #endregion

        #region SyncMethods
        /// <summary>
        /// Invokes every sync method on the stage whose key matches, not only the first. stageID
        /// indexes OperationStages, so an ID outside the list throws.
        /// </summary>
        public static void SendMessageToStage(string methodName, int stageID)
        {
            if (OperationStages[stageID].SyncMethods != null)
            {
                for (int i = 0; i < OperationStages[stageID].SyncMethods.Length; i++)
                {
                    if (OperationStages[stageID].SyncMethods[i].key == methodName)
                    {
                        OperationStages[stageID].SyncMethods[i].value();
                    }
                }
            }
        }

        /// <summary>
        /// Same lookup for sync methods that take a string parameter.
        /// </summary>
        public static void SendMessageToStage(string methodName, int stageID, string param)
        {
            if (OperationStages[stageID].SyncMethodsWithParams != null)
            {
                for (int i = 0; i < OperationStages[stageID].SyncMethodsWithParams.Length; i++)
                {
                    if (OperationStages[stageID].SyncMethodsWithParams[i].key == methodName)
                    {
                        OperationStages[stageID].SyncMethodsWithParams[i].value(param);
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Everything AddOperationInternal needs, so a client builds the same free-play operation
        /// as the server.
        /// </summary>
        private struct AddOperationSync : IBroadcast
        {
            public int ArrivalDelay;
            public int DepartureDelay;
            public string ParkingSpotName;
            public bool TaskPlane;
            public bool FirstSpawn;
            public List<string> FreePlayTasks;
            public List<string> FreePlayDepartureTasks;
            public string ArrivalAirport;
            public string DepartureAirport;
            public int PlaneCounter;
        }

        private void ClientHandleAddOperationBroadcast(AddOperationSync addOperationSync)
        {
            // The parking spot is resolved by name on the client, so that name must exist in the
            // client's scene or the lookup throws.
            AddOperationInternal(addOperationSync.ArrivalDelay, addOperationSync.DepartureDelay, parkingSpots[addOperationSync.ParkingSpotName], addOperationSync.TaskPlane, addOperationSync.FirstSpawn, addOperationSync.FreePlayTasks, addOperationSync.FreePlayDepartureTasks, addOperationSync.ArrivalAirport, addOperationSync.DepartureAirport, addOperationSync.PlaneCounter);
        }

        /// <summary>
        /// Starts the drain coroutine only if none is running.
        /// </summary>
        public void AddSpawnPlaneStageToQueue(OperationStage_SpawnPlane operationStage_SpawnPlane)
        {
            spawnPlaneQueue.Add(operationStage_SpawnPlane);
            if (spawnPlaneQueueCoroutine == null)
            {
                spawnPlaneQueueCoroutine = StartCoroutine(SpawnPlaneCoroutine());
            }
        }

        /// <summary>
        /// Takes the oldest stage only while PlaneManager reports the road free, and checks once
        /// per second. Three queued stages with a free road spawn at about 0, 1 and 2 seconds. The
        /// handle is cleared at the end so the next queued stage starts a new run.
        /// </summary>
        private IEnumerator SpawnPlaneCoroutine()
        {
            while (spawnPlaneQueue.Count > 0)
            {
                if (!PlaneManager.GetInstance().GetRoadTaken())
                {
                    var stage = spawnPlaneQueue.First();
                    stage.ReceiveEvent(Enums.OperationStage.SpawnPLane);
                    spawnPlaneQueue.Remove(stage);
                }

                yield return new WaitForSeconds(1);
            }
            spawnPlaneQueueCoroutine = null;
        }

        /// <summary>
        /// Passes the checkpoint to every operation and returns true if any of them accepted it.
        /// </summary>
        public bool SendStageCheckpoint(bool asServer, int ID, Enums.MultiplayerStageCheckpoint checkpoint, OperationStageMultiplayerSyncManager.SyncData syncData = default)
        {
            bool output = false;
            foreach (var operation in operations)
            {
                bool value = operation.SendStageCheckpoint(asServer, ID, checkpoint, syncData);
                if (!output)
                {
                    output = value;
                }
            }
            return output;
        }
    }
}
