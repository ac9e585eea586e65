/*
 * Builds the main menu's scenario catalogue and drives its panel navigation. Awake fills one
 * scenario list per airport type from three sources read in a fixed order: bundled text assets
 * under Resources, workshop file paths added through AddWorkshopScenariosPath, and .txt files
 * under the streaming-assets Scenarios folder. Each source is parsed from key|value lines into a
 * ScenerioData, with weather icons chosen from its values. Every kept scenario is also appended to
 * scenarioDataLookup, which GetScenarioData(int) indexes by id. Panels report opening and closing
 * through StateChanged, and a stack of open panels decides which panel reopens and when the top
 * bar and hangar fade change.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using JalroRen;
using JalroRen.Scenarios;
using JalroRen.Settings;
using JalroRen.SteamWorkshop;
using JalroRen.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class MainMenu : MonoBehaviour
{
    /// <summary>
    /// One list per EAirportType. Awake adds a key for every enum value before any scenario is
    /// read, so GetScenarios, AddScenario and the lookups by airport never miss a key. Lists keep
    /// load order, which GetFirstScenario relies on.
    /// </summary>
    private Dictionary<EAirportType, List<ScenerioData>> airportSceneriosDic = new Dictionary<EAirportType, List<ScenerioData>>();

    /// <summary>
    /// Maps the Airport_ICAO value read from a scenario file to its airport type, filled from the
    /// airportsCode inspector rows. A scenario whose code has no entry here is dropped while
    /// loading.
    /// </summary>
    private Dictionary<string, EAirportType> airportCodesDic = new Dictionary<string, EAirportType>();

    [SerializeField] private PlanesList planeList;

    [SerializeField] private MainMenuTopBar topBar;

    [SerializeField] private MainMenuPanel firstPanel;

    [SerializeField] private AirportCodeData[] airportsCode;

    [SerializeField] private List<AirportSO> airportsSO;

    [SerializeField] private MainMenuPanel mainButtonsPanel;

    [SerializeField] private MainMenuPanel tutorialsPanel;

    [SerializeField] private MainMenuPanel devicePanel;

    [SerializeField] private GameModePanel gameModePanel;

    [SerializeField] private ScenerioSelectionPanel scenarioSelectionPanel;

    [SerializeField] private ScenerioSelectionPanel challengeScenarioSelectionPanel;

    [SerializeField] private FreePlayAirportSelectionPanel freePlayScenarioSelectionPanel;

    [SerializeField] private ScenerioPanel scenarioPanel;

    [SerializeField] private ScenerioPanel challengeScenarioPanel;

    [Header("Weather Icons:")]
    [Space]
    [SerializeField] private Sprite rainIntensity1;

    [SerializeField] private Sprite rainIntensity2, rainIntensity3;

    [SerializeField] private Sprite snowIntensity1, snowIntensity2, snowIntensity3;

    [SerializeField] private Sprite sun;

    [SerializeField] private Sprite cloudIntensity1, cloudIntensity2, cloudIntensity3;

    [SerializeField] private Sprite storm;

    [SerializeField] private Sprite fog;

    [SerializeField] private Sprite blizzard;

    [SerializeField] private Sprite overcast;

    [Header("Preview Graphics: ")]
    [SerializeField] private Sprite clearSkyPreview;

    [SerializeField]
    private Sprite overcastPreview;

    [SerializeField]
    private Sprite rainPreview;

    [SerializeField]
    private Sprite stormPreview;

    [SerializeField]
    private Sprite fogPreview;

    [SerializeField]
    private Sprite snowPreview;

    [SerializeField]
    private Sprite blizzardPreview;

    [Header("Steam: ")]
    [SerializeField] private GameObject steamWorkshopUpload;

    [SerializeField] private GameObject steamWorkshopDownload;

    /// <summary>
    /// Set by the first MainMenu to wake; any later one destroys its GameObject.
    /// </summary>
    private static MainMenu instance;

    /// <summary>
    /// Open panels, oldest at the bottom. OnPanelStatedChanged pushes a panel when it reports
    /// opening and pops when one reports closing.
    /// </summary>
    private Stack<MainMenuPanel> mainMenuPanelsStack = new Stack<MainMenuPanel>();

    /// <summary>
    /// Every kept scenario in parse order, including ones left out of their airport list because
    /// the name was already taken. GetScenarioData(int) reads it by position.
    /// </summary>
    private readonly List<ScenerioData> scenarioDataLookup = new List<ScenerioData>();

    private List<WorkshopContent> workshopContents = new List<WorkshopContent>();

    private List<WorkshopContent> workshopScenarios = new List<WorkshopContent>();

    private List<WorkshopContent> workshopPlaneSkins = new List<WorkshopContent>();

    /// <summary>
    /// File paths of downloaded workshop scenarios. InitializeScenarios reads these after the
    /// bundled text assets and before the custom folder files.
    /// </summary>
    private List<string> workshopScenariosPath = new List<string>();

    /// <summary>
    /// Running id handed to each new ScenerioData. It is incremented each time a scenario is
    /// appended to scenarioDataLookup, by both InitializeScenarios and ReadScenerioData.
    /// </summary>
    private int scenariosQuantity;

    private const string steamWishURL = "https://store.steampowered.com/app/1715280/AirportSim/";
    private const string steamDiscURL = "https://steamcommunity.com/app/1715280/discussions/";
    private const string discordURL = "https://discord.com/invite/airportsim";

    /// <summary>
    /// Inspector row pairing a code string with an airport type; Awake copies the rows into
    /// airportCodesDic.
    /// </summary>
    [System.Serializable]
    private class AirportCodeData
    {
        public EAirportType Type;

        public string Code;
    }

    public static MainMenu GetInstance()
    {
        return instance;
    }

    /// <summary>
    /// Read-only view over the live dictionary; the lists inside it can still be changed by
    /// callers.
    /// </summary>
    public IReadOnlyDictionary<EAirportType, List<ScenerioData>> AirportSceneriosDic =>
        airportSceneriosDic;

    /// <summary>
    /// Returns null when no upload object is assigned in the inspector, so callers must check
    /// before use.
    /// </summary>
    public SteamWorkshopUpload GetSteamWorkshopUpload()
    {
        if (steamWorkshopUpload != null)
            return steamWorkshopUpload.GetComponent<SteamWorkshopUpload>();
        return null;
    }

    public SteamWorkshopDownload GetSteamWorkshopDownload()
    {
        if (steamWorkshopDownload != null)
            return steamWorkshopDownload.GetComponent<SteamWorkshopDownload>();
        return null;
    }

    /// <summary>
    /// Returns the live stack rather than a copy, so callers change the menu's navigation state
    /// directly.
    /// </summary>
    public Stack<MainMenuPanel> GetMainMenuPanelsStack()
    {
        return mainMenuPanelsStack;
    }

    /// <summary>
    /// A path is only read by the next InitializeScenarios call; adding it does not load the
    /// scenario.
    /// </summary>
    public void AddWorkshopScenariosPath(string path)
    {
        workshopScenariosPath.Add(path);
    }

    /// <summary>
    /// -1 means no scenario and yields null. Any other value indexes scenarioDataLookup directly,
    /// so an id outside 0..Count-1 throws ArgumentOutOfRangeException.
    /// </summary>
    public ScenerioData GetScenarioData(int id)
    {
        if (id == -1) return null;
        return scenarioDataLookup[id];
    }

    public List<ScenerioData> GetScenarios(EAirportType airportType)
    {
        return airportSceneriosDic[airportType];
    }

    /// <summary>
    /// Returns null when no scenario under this airport has a matching ScenarioName; the comparison
    /// is exact and case-sensitive.
    /// </summary>
    public ScenerioData GetScenarioData(EAirportType airportType, string scenarioName)
    {
        return airportSceneriosDic[airportType].Find(x => x.ScenarioName == scenarioName);
    }

    /// <summary>
    /// Walks the airport's list in load order and returns the first entry whose challenge flag
    /// equals the argument, or null when none does. For example, with challenge true it passes over
    /// ordinary scenarios until it reaches the first challenge.
    /// </summary>
    public ScenerioData GetFirstScenario(EAirportType airportType, bool challenge = false)
    {
        foreach (ScenerioData scenerioData in airportSceneriosDic[airportType])
        {
            if (scenerioData.GetChallenge() == challenge)
            {
                return scenerioData;
            }
        }

        return null;
    }

    public PlanesList GetPlanesList()
    {
        return planeList;
    }

    /// <summary>
    /// Returns null when no AirportSO in the inspector list has this type.
    /// </summary>
    public AirportSO GetAirportSO(EAirportType airportType)
    {
        return airportsSO.Find(x => x.AirportType == airportType);
    }

    /// <summary>
    /// The airport key always exists after Awake, so this only appends. Unlike InitializeScenarios,
    /// it does not check for a duplicate name.
    /// </summary>
    public void AddScenario(EAirportType airport, ScenerioData scenerioData)
    {
        airportSceneriosDic[airport].Add(scenerioData);
    }

    private void Awake()
    {
        // The first MainMenu becomes the shared instance; any later one destroys its GameObject.
        if (!instance)
            instance = this;
        else
            Destroy(gameObject);

        // Dictionary.Add throws ArgumentException on a repeated Code, which would stop Awake
        // before the scenarios load.
        foreach (AirportCodeData codeData in airportsCode)
        {
            airportCodesDic.Add(codeData.Code, codeData.Type);
        }

        // An empty list is created for every airport type up front, so InitializeScenarios can
        // clear and fill the lists without checking for missing keys.
        var listTypes = System.Enum.GetValues(typeof(EAirportType));
        foreach (EAirportType eAirportType in listTypes)
        {
            airportSceneriosDic.Add(eAirportType, new List<ScenerioData>());
        }

        SkinManager.instance.UpdateSkins(Enums.PlaneSkinType.Player);
        // Workshop data is gathered before the scenarios are parsed. A failure inside scenario
        // loading is logged, so the rest of the menu setup still runs.
        InitializeSteamData();
        try
        {
            InitializeScenarios();
        }
        catch (System.Exception e)
        {
            Debug.LogError($"Error in scenario system: {e}");
        }

        ScenarioSystem.OnApplicationStart();
        Cursor.visible = true;

        // Inactive panels are included. Each panel is subscribed to StateChanged, then switched on
        // and straight off, so Unity runs its Awake and OnEnable once while it stays hidden.
        foreach (MainMenuPanel mainMenuPanel in GetComponentsInChildren<MainMenuPanel>(true))
        {
            mainMenuPanel.StateChanged += OnPanelStatedChanged;
            mainMenuPanel.gameObject.SetActive(true);
            mainMenuPanel.gameObject.SetActive(false);
        }

        // The same on-off toggle for the top bar makes its Awake collect the texts and images
        // before the first Add.
        topBar.gameObject.SetActive(true);
        topBar.gameObject.SetActive(false);
        firstPanel.Init();
        SettingsUI.GetInstance().InitSettings();
    }

    void Start()
    {
        // Each serialized panel is registered with MenuPanelManager under its enum key. This runs
        // in Start, after every Awake, and ScenesManager is asked to open a panel only once all
        // panels are registered.
        MenuPanelManager.GetInstance().AddOldMenuPanel(Enums.MenuPanelInstance.MainMenu, mainButtonsPanel);

        MenuPanelManager.GetInstance().AddOldMenuPanel(Enums.MenuPanelInstance.GameMode, gameModePanel);

        MenuPanelManager.GetInstance().AddOldMenuPanel(Enums.MenuPanelInstance.ScenarioSelection, scenarioSelectionPanel);
        MenuPanelManager.GetInstance().AddOldMenuPanel(Enums.MenuPanelInstance.Scenario, scenarioPanel);

        MenuPanelManager.GetInstance().AddOldMenuPanel(Enums.MenuPanelInstance.Challenge, challengeScenarioPanel);
        MenuPanelManager.GetInstance().AddOldMenuPanel(
            Enums.MenuPanelInstance.ChallengeSelection,
            challengeScenarioSelectionPanel
        );

        MenuPanelManager.GetInstance().AddOldMenuPanel(
            Enums.MenuPanelInstance.FreePlaySelection,
            freePlayScenarioSelectionPanel
        );

        MenuPanelManager.GetInstance().AddOldMenuPanel(Enums.MenuPanelInstance.Tutorials, tutorialsPanel);
        MenuPanelManager.GetInstance().AddOldMenuPanel(Enums.MenuPanelInstance.DevicePanel, devicePanel);

        ScenesManager.Instance.ManageMainMenuPanelOpen();
    }

    public void CloseMainButtonsPanel()
    {
        mainButtonsPanel.Close();
    }

    /// <summary>
    /// Pairs with the InitSettings call in Awake.
    /// </summary>
    private void OnDestroy()
    {
        SettingsUI.GetInstance().DeinitSettings();
    }

    /// <summary>
    /// Keeps the panel stack, the top bar and the hangar fade in step with panel opens and closes.
    /// On opening, the current top panel is closed, the new panel is pushed, and it gets a top-bar
    /// entry when topBarable is set. On closing, the top entry is popped and its top-bar entry
    /// removed, and then the new top may reopen.
    /// </summary>
    private void OnPanelStatedChanged(bool inited, MainMenuPanel panel)
    {
        if (inited)
        {
            if (mainMenuPanelsStack.Count > 0) mainMenuPanelsStack.Peek().Close();

            mainMenuPanelsStack.Push(panel);

            if (panel.topBarable)
            {
                topBar.gameObject.SetActive(true);
                topBar.Add(panel.PanelName);
            }

            HangarManager.GetInstance()?.Fade(false);

            return;
        }

        mainMenuPanelsStack.Pop();

        if (panel.topBarable)
        {
            topBar.Remove();
        }


        // Only the base panel is left. For example, with the stack [main, gameMode], closing
        // gameMode leaves [main], so the top bar hides and the hangar fades back in.
        if (mainMenuPanelsStack.Count == 1)
        {
            topBar.gameObject.SetActive(false);
            HangarManager.GetInstance()?.Fade(true);
        }

        // In multiplayer the base panel is not reopened. With [main] left, Count is 1 and nothing
        // opens; with [main, modes] left, the modes panel reopens.
        if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
        {
            if (mainMenuPanelsStack.Count > 1)
            {
                mainMenuPanelsStack.Peek().Open();
            }

            return;
        }

        // Outside multiplayer, whatever is now on top reopens, including the base panel.
        if (mainMenuPanelsStack.Count > 0)
        {
            mainMenuPanelsStack.Peek().Open();
        }
    }
    
    /// <summary>
    /// Collects every .txt file in the Scenario and Challenge subfolders of each airport folder
    /// under StreamingAssets/Scenarios, creating missing subfolders on the way. The folder names
    /// decide neither the airport nor the challenge flag; both come from keys inside the file. If
    /// the Scenarios folder itself is absent, GetDirectories throws DirectoryNotFoundException, and
    /// InitializeScenarios stops before reading any scenario.
    /// </summary>
    private List<FileInfo> GetAllCustomScenarios()
    {
        List<FileInfo> scenarios = new List<FileInfo>();
        string scenariosPath = Path.Combine(Application.streamingAssetsPath, "Scenarios");
        
        DirectoryInfo airportRootFolder = new DirectoryInfo(scenariosPath);
        DirectoryInfo[] airportsFolders = airportRootFolder.GetDirectories();
        foreach (DirectoryInfo airportFolder in airportsFolders)
        {
            string scenarioFolderPath = Path.Combine(scenariosPath, airportFolder.Name, "Scenario");

            if (!Directory.Exists(scenarioFolderPath))
            {
                Directory.CreateDirectory(scenarioFolderPath);
            }

            string challengeFolderPath = Path.Combine(scenariosPath, airportFolder.Name, "Challenge");

            if (!Directory.Exists(challengeFolderPath))
            {
                Directory.CreateDirectory(challengeFolderPath);
            }

            DirectoryInfo scDir  = new DirectoryInfo(scenarioFolderPath);
            // Only top-level *.txt files are collected; deeper subdirectories are not searched.
            FileInfo[] scenFiles = scDir.GetFiles("*.txt");

            foreach (FileInfo fi in scenFiles)
            {
                scenarios.Add(fi);
            }
            
            DirectoryInfo chDir  = new DirectoryInfo(challengeFolderPath);
            FileInfo[] chalFiles = chDir.GetFiles("*.txt");

            foreach (FileInfo fi in chalFiles)
            {
                scenarios.Add(fi);
            }
        }

        return scenarios;
    }

    /// <summary>
    /// Does nothing without a download object. Otherwise it splits the downloaded items into the
    /// scenario and plane-skin lists; items of other content types stay only in workshopContents.
    /// </summary>
    public void InitializeSteamData()
    {
        if (GetSteamWorkshopDownload() == null)
            return;

        workshopContents = GetSteamWorkshopDownload().DownloadItems();

        for (int i = 0; i < workshopContents.Count; i++)
        {
            if (workshopContents[i].ContentType == Enums.WorkshopContentType.Scenario)
            {
                workshopScenarios.Add(workshopContents[i]);
            }

            if (workshopContents[i].ContentType == Enums.WorkshopContentType.PlaneSkin)
            {
                workshopPlaneSkins.Add(workshopContents[i]);
            }
        }
    }

    /// <summary>
    /// Rebuilds the per-airport lists. One index i runs over three sources back to back: with 3
    /// text assets, 2 workshop paths and 4 custom files, i 0–2 read assets, i 3–4 read workshop
    /// path i-3, and i 5–8 read custom file i-5. A missing required key or an unparsable value
    /// throws, the outer catch logs it, and only that scenario is skipped.
    /// </summary>
    public void InitializeScenarios()
    {
        // Resets the id counter and empties each airport list; scenarioDataLookup itself is not
        // emptied here.
        scenariosQuantity = 0;
        foreach (var item in airportSceneriosDic)
        {
            item.Value.Clear();
        }

        // Scenarios
        TextAsset[] scenriosTextAssets = Resources.LoadAll<TextAsset>("Scenarios");

        List<FileInfo> allCustomScenarios = GetAllCustomScenarios();

        for (int i = 0; i < scenriosTextAssets.Length + workshopScenariosPath.Count + allCustomScenarios.Count; i++)
        {
            try
            {
                // Counts how many times each score-operation name appears as a value in this file.
                // The counts build challenge descriptions and are stored on the scenario.
                Dictionary<Enums.ScoreSystemOperation, int> systemOperations =
                    new Dictionary<Enums.ScoreSystemOperation, int>();

                string name = "Scenario Name";
                string scenarioData;
                bool steamWorkshopScenario = false;

                Dictionary<string, string> scenarioConfigurations = new Dictionary<string, string>();
                if (i < scenriosTextAssets.Length) // loding scenarios from TextAssets
                {
                    name = scenriosTextAssets[i].name;
                    scenarioData = scenriosTextAssets[i].text;
                    string[] lines = scenarioData.Split('\n');

                    try
                    {
                        // Each line is key|value, and only the first two pieces are used. The last
                        // piece of the newline split is skipped; when the file ends with a
                        // newline, that piece is the empty remainder. A repeated key makes
                        // Dictionary.Add throw, which ends parsing of this file at that line; keys
                        // read before it are kept and the error is logged.
                        for (int j = 0; j < lines.Length - 1; j++)
                        {
                            string[] splitLine = lines[j].Split('|');
                            if (splitLine.Length >= 2)
                            {
                                // Trim drops the carriage return left by CRLF line endings, so
                                // int.Parse and bool.Parse see bare values.
                                scenarioConfigurations.Add(splitLine[0], splitLine[1].Trim('\r'));
                                AddOperationToDictionary(systemOperations, splitLine[1].Trim('\r'));
                            }
                        }
                    }
                    catch (System.Exception e)
                    {
                        Debug.LogError(scenriosTextAssets[i].name + " \n" + e.Message);
                    }

                }
                else if (i < scenriosTextAssets.Length + workshopScenariosPath.Count) // loading scenarios downloaded from workshop
                {
                    // Marks the scenario as workshop content; its name is the file name without
                    // extension.
                    steamWorkshopScenario = true;
                    name = Path.GetFileNameWithoutExtension(workshopScenariosPath[i - scenriosTextAssets.Length]);
                    scenarioData = System.IO.File.ReadAllText(workshopScenariosPath[i - scenriosTextAssets.Length]);

                    string[] lines = scenarioData.Split('\n');

                    try
                    {
                        for (int j = 0; j < lines.Length - 1; j++)
                        {
                            string[] splitLine = lines[j].Split('|');
                            if (splitLine.Length >= 2)
                            {
                                scenarioConfigurations.Add(splitLine[0], splitLine[1].Trim('\r'));
                                AddOperationToDictionary(systemOperations, splitLine[1].Trim('\r'));
                            }
                        }
                    }
                    catch (System.Exception e)
                    {
                        Debug.LogError(name + " \n" + e.Message);
                    }
                }
                else // loading custom scenarios
                {
                    // Offsets past both earlier sources to index the custom file list; the name is
                    // the file name with ".txt" removed.
                    scenarioData = System.IO.File.ReadAllText(allCustomScenarios[i - scenriosTextAssets.Length - workshopScenariosPath.Count].FullName);
                    name =  allCustomScenarios[i - scenriosTextAssets.Length - workshopScenariosPath.Count].Name.Replace(".txt", "");

                    string[] lines = scenarioData.Split('\n');

                    try
                    {
                        for (int j = 0; j < lines.Length - 1; j++)
                        {
                            string[] splitLine = lines[j].Split('|');
                            if (splitLine.Length >= 2)
                            {
                                scenarioConfigurations.Add(splitLine[0], splitLine[1].Trim('\r'));
                                AddOperationToDictionary(systemOperations, splitLine[1].Trim('\r'));
                            }
                        }
                    }
                    catch (System.Exception e)
                    {
                        Debug.LogError(name + " \n" + e.Message);
                    }

                }
                
                // When TestIgnore is true, the scenario is dropped before it gets an id. A
                // non-boolean value makes bool.Parse throw, and the error is logged.
                if (scenarioConfigurations.TryGetValue("TestIgnore", out string testIgnoreValueStr) && bool.Parse(testIgnoreValueStr))
                    continue;

                bool isChallenge = false;
                // Challenge defaults to false when the key is missing.
                if (scenarioConfigurations.TryGetValue("Challenge", out string challengeValue))
                {
                    isChallenge = bool.Parse(challengeValue);
                }

                // Required key: a missing Airport_ICAO throws KeyNotFoundException, which is
                // caught below, and the scenario is skipped.
                string airportCode = scenarioConfigurations["Airport_ICAO"];

                string scenarioDesc = "";
                // Ordinary scenarios take their description from the file. Challenges build one
                // line per counted operation from the localized, upper-cased operation name; for
                // example, two Fuel values give the static text for FUEL followed by " : 2".
                if (!isChallenge)
                {
                    scenarioDesc = scenarioConfigurations["ScenarioDescrption"];
                }
                else
                {
                    foreach (var operation in systemOperations)
                    {
                        scenarioDesc += TextManager.GetStaticText(operation.Key.ToString().ToUpper())
                                        + " : " + operation.Value + "\n";
                    }
                }


                // Enum.Parse is case-sensitive here and throws on an unknown preset name.
                WeatherScenario weatherScenario =
                    (WeatherScenario)System.Enum.Parse(
                        typeof(WeatherScenario),
                        scenarioConfigurations["WeatherPreset"]
                    );

                int cloudCoverage = int.Parse(scenarioConfigurations["CloudCoverage"]);
                int rainIntensity = int.Parse(scenarioConfigurations["RainIntensity"]);
                int snowIntensity = int.Parse(scenarioConfigurations["SnowIntensity"]);
                int snowCoverage = int.Parse(scenarioConfigurations["SnowCoverage"]);
                int minCloudHeight = int.Parse(scenarioConfigurations["MinCloudsHeight"]);
                int maxCloudHeight = int.Parse(scenarioConfigurations["MaxCloudsHeight"]);

                int hour = int.Parse(scenarioConfigurations["GameStartHour"]);
                int minutes = int.Parse(scenarioConfigurations["GameStartMinute"]);

                // Only the minutes are zero-padded: hour 9 and minute 5 give "9:05", while hour 14
                // and minute 30 give "14:30".
                string time = hour + ":" + (minutes < 10 ? "0" + minutes : minutes.ToString());

                int day = int.Parse(scenarioConfigurations["GameStartDay"]);
                int month = int.Parse(scenarioConfigurations["GameStartMonth"]);
                int year = int.Parse(scenarioConfigurations["GameStartYear"]);

                // DateTime rejects out-of-range parts, such as month 13 or hour 24, with
                // ArgumentOutOfRangeException, so the scenario is skipped. The short date string
                // follows the current culture.
                System.DateTime dateTime = new System.DateTime(year, month, day, hour, minutes, 0);

                string date = dateTime.ToShortDateString();

                Sprite scenarioSprite = null;
                Sprite cloudIcon = null;
                Sprite preview = null;

                // Localized names come from keys made of ScenarioName plus the language enum name,
                // such as ScenarioNameFrench; languages without such a key are left out.
                Dictionary<SystemLanguage, string> scenarioNames = new Dictionary<SystemLanguage, string>();
                foreach (var item in TextManager.GetAvailableLanguages())
                {
                    if (scenarioConfigurations.TryGetValue("ScenarioName" + item.ToString(), out string locName))
                        scenarioNames.Add(item, locName);
                }

                Dictionary<SystemLanguage, string> scenarioDescriptions = new Dictionary<SystemLanguage, string>();
                foreach (var item in TextManager.GetAvailableLanguages())
                {
                    if (scenarioConfigurations.TryGetValue("ScenarioDescrption" + item.ToString(), out string locDesc)
                    )
                        scenarioDescriptions.Add(item, locDesc);
                }

                // Picks the list icon and the preview by preset. ClearSky grades cloudCoverage in
                // steps of 25: 40 gives cloudIntensity1 and 80 gives cloudIntensity3. Rain and
                // Snow grade their own intensity with breaks at 25 and 75, so 50 gives the middle
                // icon, and they also set a separate cloud icon, where coverage under 25 already
                // maps to cloudIntensity1. The other listed presets use fixed sprites and leave
                // cloudIcon null.
                switch (weatherScenario)
                {
                    case WeatherScenario.ClearSky:
                        if (cloudCoverage < 25) scenarioSprite = sun;
                        else if (cloudCoverage < 50) scenarioSprite = cloudIntensity1;
                        else if (cloudCoverage < 75) scenarioSprite = cloudIntensity2;
                        else scenarioSprite = cloudIntensity3;
                        preview = clearSkyPreview;
                        break;

                    case WeatherScenario.Rain:
                        if (rainIntensity < 25) scenarioSprite = rainIntensity1;
                        else if (rainIntensity < 75) scenarioSprite = rainIntensity2;
                        else scenarioSprite = rainIntensity3;
                        if (cloudCoverage < 25) cloudIcon = cloudIntensity1;
                        else if (cloudCoverage < 75) cloudIcon = cloudIntensity2;
                        else cloudIcon = cloudIntensity3;
                        preview = rainPreview;
                        break;

                    case WeatherScenario.Snow:
                        if (snowIntensity < 25) scenarioSprite = snowIntensity1;
                        else if (snowIntensity < 75) scenarioSprite = snowIntensity2;
                        else scenarioSprite = snowIntensity3;
                        if (cloudCoverage < 25) cloudIcon = cloudIntensity1;
                        else if (cloudCoverage < 75) cloudIcon = cloudIntensity2;
                        else cloudIcon = cloudIntensity3;
                        preview = snowPreview;
                        break;

                    case WeatherScenario.Storm:
                        scenarioSprite = storm;
                        preview = stormPreview;
                        break;

                    case WeatherScenario.Blizzard:
                        scenarioSprite = blizzard;
                        preview = blizzardPreview;
                        break;

                    case WeatherScenario.Overcast:
                        scenarioSprite = overcast;
                        preview = overcastPreview;
                        break;

                    case WeatherScenario.Fog:
                        scenarioSprite = fog;
                        preview = fogPreview;
                        break;
                }

                // Only scenarios whose airport code is mapped are kept; the others are dropped
                // without using an id.
                if (airportCodesDic.TryGetValue(airportCode, out EAirportType airportType))
                {
                    ScenerioData scenerioData = new ScenerioData(
                        name,
                        scenarioNames,
                        scenarioData,
                        scenarioDesc,
                        scenarioDescriptions,
                        steamWorkshopScenario,
                        weatherScenario,
                        cloudCoverage,
                        rainIntensity,
                        snowIntensity,
                        snowCoverage,
                        minCloudHeight,
                        maxCloudHeight,
                        scenarioSprite,
                        preview,
                        cloudIcon,
                        time,
                        date,
                        scenariosQuantity
                    );
                    scenerioData.SetChallenge(isChallenge);
                    scenerioData.SetSystemOperations(systemOperations);
                    // The scenario enters the lookup and uses an id even when a same-named one is
                    // already listed. GetScenarioData(int) can reach it, while the airport list
                    // keeps the first one loaded, so a bundled asset wins over a workshop or
                    // custom file of the same name.
                    scenarioDataLookup.Add(scenerioData);
                    scenariosQuantity++;
                    if (!ScenarioAlreadyExists(airportType, name))
                    {
                        airportSceneriosDic[airportType].Add(scenerioData);
                    }
                }
            }
            catch (System.Exception e)
            {
                Debug.LogError($"Error in scenario system: {e}");
            }
        }
    }

    /// <summary>
    /// Exact, case-sensitive name match within one airport's list.
    /// </summary>
    private bool ScenarioAlreadyExists(EAirportType airportType, string scenarioName)
    {
        foreach (ScenerioData scenarioData in airportSceneriosDic[airportType])
        {
            if (scenarioData.ScenarioName == scenarioName)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Maps one file value to a score operation and counts it. Values matching none of the listed
    /// names stay Default and are ignored. For example, the values Fuel, Fuel and Pushback yield
    /// {Fuel: 2, Pushback: 1}. Some file spellings differ from the enum names; for instance,
    /// GPUConnect counts as ConnectGPU.
    /// </summary>
    private void AddOperationToDictionary(Dictionary<Enums.ScoreSystemOperation, int> systemOperations, string param)
    {
        Enums.ScoreSystemOperation operation = Enums.ScoreSystemOperation.Default;
        switch (param)
        {
            case "ClearParking":
                operation = Enums.ScoreSystemOperation.ClearParking;
                break;
            case "ConnectCatering":
                operation = Enums.ScoreSystemOperation.ConnectCatering;
                break;
            case "GPUConnect":
                operation = Enums.ScoreSystemOperation.ConnectGPU;
                break;
            case "GPUDisconnect":
                operation = Enums.ScoreSystemOperation.DisconnectGPU;
                break;
            case "JetwayConnectDeparture":
                operation = Enums.ScoreSystemOperation.ConnectJetway;
                break;
            case "JetwayDisconnectDeparture":
                operation = Enums.ScoreSystemOperation.DisconnectJetway;
                break;
            case "StairsConnectArrival":
                operation = Enums.ScoreSystemOperation.ConnectStairs;
                break;
            case "StairsDisconnectArrival":
                operation = Enums.ScoreSystemOperation.DisconnectStairs;
                break;
            case "FollowMe":
                operation = Enums.ScoreSystemOperation.FollowMe;
                break;
            case "Fuel":
                operation = Enums.ScoreSystemOperation.Fuel;
                break;
            case "LoadInPassengers":
                operation = Enums.ScoreSystemOperation.LoadInPassengers;
                break;
            case "LoadOutPassengers":
                operation = Enums.ScoreSystemOperation.LoadOutPassengers;
                break;
            case "LoadLuggage":
                operation = Enums.ScoreSystemOperation.LoadLuggage;
                break;
            case "Marshall":
                operation = Enums.ScoreSystemOperation.Marshall;
                break;
            case "TakeCones":
                operation = Enums.ScoreSystemOperation.TakeCones;
                break;
            case "PlaceCones":
                operation = Enums.ScoreSystemOperation.PlaceCones;
                break;
            case "Pushback":
                operation = Enums.ScoreSystemOperation.Pushback;
                break;
            case "UnloadLuggage":
                operation = Enums.ScoreSystemOperation.UnloadLuggage;
                break;
            case "Walkaround":
                operation = Enums.ScoreSystemOperation.Walkaround;
                break;
        }

        if (operation != Enums.ScoreSystemOperation.Default)
        {
            if (systemOperations.ContainsKey(operation))
            {
                systemOperations[operation]++;
            }
            else
            {
                systemOperations.Add(operation, 1);
            }
        }
    }

    /// <summary>
    /// Button handlers: each opens its panel prefab and hides the main buttons.
    /// </summary>
    public void OnCreditsClicked()
    {
        OnMainMenuButtonClicked(Enums.MenuPanelPrefab.Credits);
    }

    public void OnMultiplayerClicked()
    {
        OnMainMenuButtonClicked(Enums.MenuPanelPrefab.MultiplayerMenu);
    }

    public void OnExtrasClicked()
    {
        OnMainMenuButtonClicked(Enums.MenuPanelPrefab.ExtrasSelection);
    }

    public void OnHelpClicked()
    {
        OnMainMenuButtonClicked(Enums.MenuPanelPrefab.HelpPanel);
    }

    /// <summary>
    /// Opens the requested prefab panel through MenuPanelManager, then closes the main buttons
    /// panel.
    /// </summary>
    private void OnMainMenuButtonClicked(Enums.MenuPanelPrefab panelName)
    {
        MenuPanelManager.GetInstance().OpenNewPanel(panelName);
        mainButtonsPanel.Close();
    }

    /// <summary>
    /// Parses one text asset the same key|value way, but without score-operation counting, the
    /// TestIgnore, Challenge or airport-code checks, or any icons and preview. The scenario still
    /// gets the next id and is appended to scenarioDataLookup, but it is not added to any airport
    /// list.
    /// </summary>
    public ScenerioData ReadScenerioData(TextAsset scenarioAsset)
    {
        Dictionary<string, string> scenarioConfigurations = new Dictionary<string, string>();
        string scenarioData = scenarioAsset.text;

        string[] lines = scenarioData.Split('\n');
        string name = "Scenario Name";
        try
        {
            // Here a line without a separator throws IndexOutOfRangeException, which ends parsing
            // of the remaining lines; keys already read are kept.
            for (int i = 0; i < lines.Length - 1; i++)
            {
                string[] splitLine = lines[i].Split('|');
                scenarioConfigurations.Add(splitLine[0], splitLine[1].Trim('\r'));
            }
        }
        catch (System.Exception e)
        {
            Debug.LogError(e.Message);
        }

        string airportCode = scenarioConfigurations["Airport_ICAO"];

        string scenarioDesc = scenarioConfigurations["ScenarioDescrption"];

        WeatherScenario weatherScenario =
            (WeatherScenario)System.Enum.Parse(
                typeof(WeatherScenario),
                scenarioConfigurations["WeatherPreset"]
            );

        int cloudCoverage = int.Parse(scenarioConfigurations["CloudCoverage"]);
        int rainIntensity = int.Parse(scenarioConfigurations["RainIntensity"]);
        int snowIntensity = int.Parse(scenarioConfigurations["SnowIntensity"]);
        int snowCoverage = int.Parse(scenarioConfigurations["SnowCoverage"]);
        int minCloudHeight = int.Parse(scenarioConfigurations["MinCloudsHeight"]);
        int maxCloudHeight = int.Parse(scenarioConfigurations["MaxCloudsHeight"]);

        int hour = int.Parse(scenarioConfigurations["GameStartHour"]);
        int minutes = int.Parse(scenarioConfigurations["GameStartMinute"]);

        string time = hour + ":" + (minutes < 10 ? "0" + minutes : minutes.ToString());

        int day = int.Parse(scenarioConfigurations["GameStartDay"]);
        int month = int.Parse(scenarioConfigurations["GameStartMonth"]);
        int year = int.Parse(scenarioConfigurations["GameStartYear"]);

        System.DateTime dateTime = new System.DateTime(year, month, day, hour, minutes, 0);
        string date = dateTime.ToShortDateString();

        Dictionary<SystemLanguage, string> scenarioNames = new Dictionary<SystemLanguage, string>();
        foreach (var item in TextManager.GetAvailableLanguages())
        {
            if (scenarioConfigurations.TryGetValue("ScenarioName" + item.ToString(), out string locName))
                scenarioNames.Add(item, locName);
        }

        Dictionary<SystemLanguage, string> scenarioDescriptions = new Dictionary<SystemLanguage, string>();
        foreach (var item in TextManager.GetAvailableLanguages())
        {
            if (scenarioConfigurations.TryGetValue("ScenarioDescrption" + item.ToString(), out string locDesc))
                scenarioDescriptions.Add(item, locDesc);
        }

        ScenerioData scenarioData1 = new ScenerioData(
            name,
            scenarioNames,
            scenarioAsset.text,
            scenarioDesc,
            scenarioDescriptions,
            false,
            weatherScenario,
            cloudCoverage,
            rainIntensity,
            snowIntensity,
            snowCoverage,
            minCloudHeight,
            maxCloudHeight,
            null,
            null,
            null,
            time,
            date,
            scenariosQuantity
        );

        scenarioDataLookup.Add(scenarioData1);
        scenariosQuantity++;
        return scenarioData1;
    }

    /// <summary>
    /// These open fixed store, discussion and community pages through Application.OpenURL.
    /// </summary>
    public void OpenSteam()
    {
        Application.OpenURL(steamWishURL);
    }

    public void OpenDiscussion()
    {
        Application.OpenURL(steamDiscURL);
    }

    public void OpenDiscord()
    {
        Application.OpenURL(discordURL);
    }
    
    /// <summary>
    /// In the editor this does nothing; Application.Quit is only called in a built player.
    /// </summary>
    public void QuitStandaloneAndEditor()
    {
        if (!Application.isEditor){
            Application.Quit();
        }
    }
}
