/*
 * Builds and edits scenario files for one airport through a panel with a list of planes, per-plane
 * arrival, departure and parameter task buttons, and a config tab for name, date, time, weather,
 * spawn point, runways and, in challenge mode, a time limit. Init puts the serialized buttons into
 * dictionaries keyed by enum, links their gamepad navigation, registers input actions and, when
 * given a path, fills the panel from an existing file. Task and parameter edits are stored on the
 * selected ScenarioCreatorPlaneButton. ReadNewScenarioData turns the whole panel back into
 * key/value pairs, and SaveConfirm writes them as "Key|Value" lines under the streaming assets
 * folder. prevScenarioData holds the last loaded or saved pairs so HasChanges can ask before
 * leaving. Before a confirmation dialog opens, the panel disables its canvas group and removes its
 * input handlers, and the dialog's callbacks restore both.
 */
using FMODUnity;
using JalroRen.UI;
using Steamworks;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using ToggleState = BasicToggle.ToggleState;

public class ScenarioCreatorPanel : InstantiatedPanel, ICustomPanel
{
    /// <summary>
    /// Pairs an enum value with the button that represents it in the inspector; Init passes the
    /// whole item as the button's callback object so the click handlers can read the task back with
    /// GetTask.
    /// </summary>
    [Serializable]
    private class ScenarioTask<T>
    {
        [SerializeField] private T task;
        [SerializeField] private CustomButton taskButton;
        public T GetTask() { return task; }
        public CustomButton GetTaskButton() { return taskButton; }
    }

    /// <summary>
    /// Lower bound for both luggage counts: UpdateBaggageAmount clamps to it, and UpdateParameters
    /// shows it while no plane is selected.
    /// </summary>
    private static int minLuggageCount = 6;

    [SerializeField] List<TMPro.TextMeshProUGUI> topBar;
    [SerializeField] private ScenarioPanelBoardButton scenariosBoard;
    [SerializeField] private ScenarioPanelBoardButton configBoard;
    [SerializeField] private GameObject scenarioTab;
    [SerializeField] private GameObject configTab;
    [SerializeField] private CustomButton customBack;
    [SerializeField] private CustomButton customUpload;
    [SerializeField] private CustomButton customSave;
    [SerializeField] private CustomButton planeCreate;
    [SerializeField] private CustomButton fuelLevel;
    [SerializeField] private CustomButton fuelToLoad;
    [SerializeField] private Transform planeHolder;
    /// <summary>
    /// These serialized lists are read once in Init; their order becomes the dictionary order that
    /// the ElementAt-based navigation and focus jumps rely on.
    /// </summary>
    [SerializeField] private List<ScenarioTask<Enums.ScenarioCreatorTasks>> arrivalButtonList;
    [SerializeField] private List<ScenarioTask<Enums.ScenarioCreatorTasks>> departureButtonList;
    [SerializeField] private List<ScenarioTask<Enums.ScenarioCreatorTaskParameters>> parameterButtonList;
    [SerializeField] private List<ScenarioTask<Enums.ScenarioCreatorConfig>> configButtonList;
    [SerializeField] private Toggle toggleTestIgnore;

    /// <summary>
    /// The single button that currently shows the highlight; Move, SelectButton and the focus jumps
    /// all start from it, so it must be set before any input action fires.
    /// </summary>
    private CustomButton currentHighlightedButton;
    private List<ScenarioCreatorPlaneButton> planeButtons;
    /// <summary>
    /// The plane whose tasks and parameters the middle column edits; null means no plane is open,
    /// and the task and parameter buttons are then deactivated.
    /// </summary>
    private ScenarioCreatorPlaneButton currentPlaneButton;

    /// <summary>
    /// Key/value pairs as last loaded from a file or last saved; HasChanges compares the live panel
    /// against these.
    /// </summary>
    private Dictionary<string, string> prevScenarioData = new Dictionary<string, string>();

    /// <summary>
    /// Internal spawn name from the map picker; stays empty until SpawnChosen runs, and
    /// GetCurrentPlayerSpawn then falls back to the button text.
    /// </summary>
    private string playerSpawn;

    /// <summary>
    /// Filled in Init from the serialized lists; ChallengeTimeLimit is left out of configTasks when
    /// not in challenge mode, so lookups of that key are only made under a challenge check.
    /// </summary>
    private Dictionary<Enums.ScenarioCreatorTasks, CustomButton> arrivalTasks;
    private Dictionary<Enums.ScenarioCreatorTasks, CustomButton> departureTasks;
    private Dictionary<Enums.ScenarioCreatorTaskParameters, CustomButton> parameterTasks;
    private Dictionary<Enums.ScenarioCreatorConfig, CustomButton> configTasks;
    private AirportSO airportSO;

    /// <summary>
    /// Chooses the Challenge or Scenario subfolder when saving and whether the challenge time limit
    /// is read and written.
    /// </summary>
    private bool challenge;

    /// <summary>
    /// True when Init got a file path; lets SaveScenarioCondition accept a name that already
    /// exists, so an edited scenario can be saved over itself.
    /// </summary>
    private bool editing;

    /// <summary>
    /// Prefers the name picked on the spawn map; otherwise returns the visible button text, which
    /// Init sets to the first spawn point and UpdateScenario to the file's SpawnPoint.
    /// </summary>
    private string GetCurrentPlayerSpawn()
    {
        if (!String.IsNullOrEmpty(playerSpawn))
        {
            return playerSpawn;
        } else
        {
            return configTasks[Enums.ScenarioCreatorConfig.PlayerSpawn].GetButtonText().text;
        }
    }

    public AirportSO GetAirport()
    {
        return airportSO;
    }

    /// <summary>
    /// Empty override so the base class Awake logic does not run; canvasGroup is fetched in Init
    /// instead.
    /// </summary>
    protected override void Awake()
    {

    }

    /// <summary>
    /// Must be called once after the panel is created. topBar must have no more entries than the
    /// serialized text list, and airportSO must be set before any config button is built because
    /// spawn points and runways come from it.
    /// </summary>
    public void Init(List<String> topBar, AirportSO airportSO, bool challenge, string scenarioPath)
    {
        // A non-null path means an existing file is being edited, which changes the duplicate-name
        // rule in SaveScenarioCondition.
        editing = scenarioPath != null;
        canvasGroup = GetComponent<CanvasGroup>();

        for (int i = 0; i < topBar.Count; i++)
        {
            this.topBar[i].text = topBar[i];
        }

        this.airportSO = airportSO;
        this.challenge = challenge;

        planeButtons = new List<ScenarioCreatorPlaneButton>();

        customBack.Init(BackClicked);
        customUpload.Init(UploadClicked);
        customSave.Init(SaveClicked);

        scenariosBoard.OnClicked += ScenariosTabClicked;
        configBoard.OnClicked += ConfigTabClicked;

        customBack.Init(BackToPreviousMenu);
        customUpload.Init(UploadClicked);
        customSave.Init(SaveClicked);

        planeCreate.Init(PlaneCreateClicked);

        // Dictionary.Add throws if two serialized entries share the same enum value, so each task
        // may appear once per list.
        arrivalTasks = new Dictionary<Enums.ScenarioCreatorTasks, CustomButton>();
        foreach (var item in arrivalButtonList)
        {
            arrivalTasks.Add(item.GetTask(), item.GetTaskButton());
            // Arrival and departure task buttons get both a click handler (select) and a toggle
            // handler (deselect), so the same task can be switched on and off.
            item.GetTaskButton().Init(ScenarioTaskClicked, item);
            item.GetTaskButton().InitToggle(ScenarioTaskToggled);
        }

        departureTasks = new Dictionary<Enums.ScenarioCreatorTasks, CustomButton>();
        foreach (var item in departureButtonList)
        {
            departureTasks.Add(item.GetTask(), item.GetTaskButton());
            item.GetTaskButton().Init(ScenarioTaskClicked, item);
            item.GetTaskButton().InitToggle(ScenarioTaskToggled);
        }

        parameterTasks = new Dictionary<Enums.ScenarioCreatorTaskParameters, CustomButton>();
        foreach (var item in parameterButtonList)
        {
            parameterTasks.Add(item.GetTask(), item.GetTaskButton());
            // The click overload opens the text input and blocks panel input; the string overload
            // runs when the input is submitted and copies the values to the plane.
            item.GetTaskButton().Init(ParameterButtonClicked, item);
            item.GetTaskButton().InitInput(ParameterButtonClicked);
        }

        configTasks = new Dictionary<Enums.ScenarioCreatorConfig, CustomButton>();
        foreach (var item in configButtonList)
        {
            // Outside challenge mode the time-limit button is hidden and not registered, which
            // keeps it out of navigation and out of ReadNewScenarioData.
            if (!challenge && item.GetTask() == Enums.ScenarioCreatorConfig.ChallengeTimeLimit)
            {
                item.GetTaskButton().gameObject.SetActive(false);
            }
            else
            {
                configTasks.Add(item.GetTask(), item.GetTaskButton());
            }
        }

        // Name and description share the same handler pair, which only opens the text input and
        // then restores panel input; their text is read later, when saving.
        CustomButton nameConfigTask = configTasks[Enums.ScenarioCreatorConfig.Name];
        nameConfigTask.Init(NameConfigButtonClicked);
        nameConfigTask.InitInput(NameConfigButtonClicked);

        // Three dropdowns in day, month, year order; ReadNewScenarioData and
        // DateConfigButtonClicked read them back by these same indexes.
        CustomDropdowns dateConfigTask = configTasks[Enums.ScenarioCreatorConfig.Date] as CustomDropdowns;
        List<List<string>> dateConfigDropdowns = new List<List<string>>();
        dateConfigDropdowns.Add(Utility.GetIntList(1, 31, 2));
        dateConfigDropdowns.Add(Utility.GetIntList(1, 12, 2));
        // The year range is centred on the current year, ten years either side.
        dateConfigDropdowns.Add(Utility.GetIntList(DateTime.Now.Year - 10, DateTime.Now.Year + 10, 2));
        dateConfigTask.InitDropdown(DateConfigButtonClicked, dateConfigDropdowns, this);

        CustomDropdowns timeConfigTask = configTasks[Enums.ScenarioCreatorConfig.LocalStartingTime] as CustomDropdowns;
        List<List<string>> timeDropdowns = new List<List<string>>();
        timeDropdowns.Add(Utility.GetIntList(0, 23, 2));
        timeDropdowns.Add(Utility.GetIntList(0, 59, 2));
        timeConfigTask.InitDropdown(TimeConfigButtonClicked, timeDropdowns, this);

        CustomDropdowns weatherConfigTask = configTasks[Enums.ScenarioCreatorConfig.Weather] as CustomDropdowns;
        List<string> weatherDropdowns = new List<string>();
        weatherDropdowns = Utility.GetWeatherList();
        weatherConfigTask.InitDropdown(WeatherConfigButtonClicked, weatherDropdowns, this);

        CustomButton spawnConfigTask = configTasks[Enums.ScenarioCreatorConfig.PlayerSpawn];
        spawnConfigTask.Init(PlayerSpawnClicked);
        // Starts with the airport's first spawn point so a new scenario always has a SpawnPoint
        // value.
        spawnConfigTask.SetButtonText(airportSO.airportSceneReferences.GetPlayerSpawnPoints()[0]);

        // Two dropdowns of 0 to 59, read as minutes and seconds; ReadNewScenarioData converts them
        // to ChallengeTimeSeconds.
        if (challenge)
        {
            CustomDropdowns challengeTimeTask = configTasks[Enums.ScenarioCreatorConfig.ChallengeTimeLimit] as CustomDropdowns;
            List<List<string>> challengeTimeDropdowns = new List<List<string>>();
            challengeTimeDropdowns.Add(Utility.GetIntList(0, 59, 2));
            challengeTimeDropdowns.Add(Utility.GetIntList(0, 59, 2));
            challengeTimeTask.InitDropdown(ChallengeTimeConfigButtonClicked, challengeTimeDropdowns, this);
        }

        CustomButton descriptionConfigTask = configTasks[Enums.ScenarioCreatorConfig.Description];
        descriptionConfigTask.Init(NameConfigButtonClicked);
        descriptionConfigTask.InitInput(NameConfigButtonClicked);

        CustomDropdowns runwaysConfigTask = configTasks[Enums.ScenarioCreatorConfig.Runways] as CustomDropdowns;
        runwaysConfigTask.InitDropdown(RunwayConfigButtonClicked, airportSO.airportSceneReferences.GetRunways(), this);

        // Links arrival buttons into a vertical chain; the last one points down to the first
        // parameter button, and each points right to the departure button in the same row or to
        // the last departure button when the departure list is shorter.
        for (int i = 0; i < arrivalTasks.Count; i++)
        {
            if (i + 1 != arrivalTasks.Count)
            {
                arrivalTasks.ElementAt(i).Value.SetNavigation(Enums.Direction.Down, arrivalTasks.ElementAt(i + 1).Value);
                arrivalTasks.ElementAt(i + 1).Value.SetNavigation(Enums.Direction.Up, arrivalTasks.ElementAt(i).Value);
            }
            else
            {
                arrivalTasks.ElementAt(i).Value.SetNavigation(Enums.Direction.Down, parameterTasks.ElementAt(0).Value);
            }
            if (i < departureTasks.Count)
            {
                arrivalTasks.ElementAt(i).Value.SetNavigation(Enums.Direction.Right, departureTasks.ElementAt(i).Value);
            }
            else
            {
                // For example, with five arrival and three departure tasks, arrival rows 3 and 4
                // both move right to departure row 2.
                arrivalTasks.ElementAt(i).Value.SetNavigation(Enums.Direction.Right, departureTasks.ElementAt(departureTasks.Count - 1).Value);
            }
        }

        for (int i = 0; i < departureTasks.Count; i++)
        {
            if (i + 1 != departureTasks.Count)
            {
                departureTasks.ElementAt(i).Value.SetNavigation(Enums.Direction.Down, departureTasks.ElementAt(i + 1).Value);
                departureTasks.ElementAt(i + 1).Value.SetNavigation(Enums.Direction.Up, departureTasks.ElementAt(i).Value);
            }
            else
            {
                departureTasks.ElementAt(i).Value.SetNavigation(Enums.Direction.Down, parameterTasks.ElementAt(0).Value);
            }
            if (i < arrivalTasks.Count)
            {
                departureTasks.ElementAt(i).Value.SetNavigation(Enums.Direction.Left, arrivalTasks.ElementAt(i).Value);
            }
            else
            {
                departureTasks.ElementAt(i).Value.SetNavigation(Enums.Direction.Left, arrivalTasks.ElementAt(arrivalTasks.Count - 1).Value);
            }
        }

        for (int i = 0; i < parameterTasks.Count; i++)
        {
            if (i + 1 != parameterTasks.Count)
            {
                parameterTasks.ElementAt(i).Value.SetNavigation(Enums.Direction.Down, parameterTasks.ElementAt(i + 1).Value);
                parameterTasks.ElementAt(i + 1).Value.SetNavigation(Enums.Direction.Up, parameterTasks.ElementAt(i).Value);
            }
        }
        // Moving up from the first parameter button returns to the last arrival task, closing the
        // loop set by the arrival loop above.
        parameterTasks.ElementAt(0).Value.SetNavigation(Enums.Direction.Up, arrivalTasks.ElementAt(arrivalTasks.Count - 1).Value);



        // Config buttons only get up/down links; their left and right links are left as they were.
        for (int i = 0; i < configTasks.Count; i++)
        {
            if (i + 1 != configTasks.Count)
            {
                configTasks.ElementAt(i).Value.SetNavigation(Enums.Direction.Down, configTasks.ElementAt(i + 1).Value);
                configTasks.ElementAt(i + 1).Value.SetNavigation(Enums.Direction.Up, configTasks.ElementAt(i).Value);
            }
        }

        // Handlers must be registered before the dialogs below can call BlockInput, which removes
        // them.
        AddInput();

        ScenariosTabClicked();

        // The plane list was just created and is still empty here, so planeCreate gets the
        // highlight; planes from a file are only added afterwards by UpdateScenario.
        if (planeButtons.Count > 0)
        {
            ChangeCurrentHighlightedObject(planeButtons[0].GetPlaneButton(Enums.ScenarioCreatorPlaneButtons.Aircraft));
        }
        else
        {
            ChangeCurrentHighlightedObject(planeCreate);
        }

        // With no plane selected these deactivate all task and parameter buttons and show the
        // default parameter values.
        UpdateTasks();
        UpdateParameters();

        //Reading the data
        if (scenarioPath!=null)
        {
            // If the file is malformed or refers to unknown keys, the exception is logged and the
            // baseline is reset to whatever the panel now shows, so HasChanges compares against
            // the partly filled panel.
            try
            {
                UpdateScenario(scenarioPath);
            }
            catch (Exception e)
            {
                Debug.LogError($"Error in scenario creator: {e}");
                prevScenarioData = ReadNewScenarioData();
            }
        }
        else
        {
            prevScenarioData = ReadNewScenarioData();
        }
    }

    /// <summary>
    /// Removes the handlers from InputManager so actions do not keep calling into a destroyed
    /// panel.
    /// </summary>
    private void OnDestroy()
    {
        RemoveInput();
    }

    /// <summary>
    /// Fills the panel from a saved file. Each line is "Key|Value"; missing keys or non-numeric
    /// values throw, which Init catches.
    /// </summary>
    private void UpdateScenario(string scenarioPath)
    {
        string text = File.ReadAllText(scenarioPath);

        // The baseline is taken from the raw file before the panel is touched, so differences
        // caused by loading itself (such as a replaced airline) count as changes.
        prevScenarioData = ReadPrevScenarioData(text);

        string[] tempStrings = text.Split('\n', StringSplitOptions.None);
        Dictionary<string, string> scenarioData = new Dictionary<string, string>();

        // The last piece after splitting is skipped; for files written by SaveConfirm it is the
        // empty text after the final line break. Blank lines and bare carriage returns from CRLF
        // files are also skipped.
        for (int i = 0; i < tempStrings.Length - 1; i++)
        {
            if (tempStrings[i] != "\r" && tempStrings[i] != "")
            {
                string[] splitStringArray = tempStrings[i].Split('|');
                // Only the text before the first and second '|' is used, and a repeated key makes
                // Add throw.
                scenarioData.Add(splitStringArray[0], splitStringArray[1].Trim('\r'));
            }
        }

        //Global ScenarioCreator setup
        configTasks[Enums.ScenarioCreatorConfig.Name].SetButtonText(new FileInfo(scenarioPath).Name.Replace(".txt",""));

        string challengeTime;
        // Outside challenge mode configTasks has no ChallengeTimeLimit entry, so a file with this
        // key throws here and Init's catch handles it.
        if(scenarioData.TryGetValue("ChallengeTimeSeconds", out challengeTime))
        {
            // Splits total seconds into the two dropdowns, e.g. 150 becomes 2 minutes and 30
            // seconds.
            int seconds = int.Parse(challengeTime);
            (configTasks[Enums.ScenarioCreatorConfig.ChallengeTimeLimit] as CustomDropdowns).SetDropdownTitle(0, (seconds / 60).ToString());
            (configTasks[Enums.ScenarioCreatorConfig.ChallengeTimeLimit] as CustomDropdowns).SetDropdownTitle(1, (seconds % 60).ToString());
        }

        // The file stores the start shifted by minus GMTTimeOffset; adding the offset back gives
        // the local time shown in the dropdowns. With an offset of 2, a stored 23:30 on the 4th
        // shows as 01:30 on the 5th.
        DateTime startDate = new DateTime(int.Parse(scenarioData["GameStartYear"]),
                               int.Parse(scenarioData["GameStartMonth"]),
                               int.Parse(scenarioData["GameStartDay"]),
                               int.Parse(scenarioData["GameStartHour"]),
                               int.Parse(scenarioData["GameStartMinute"]),
                               0);

        startDate = startDate.AddHours(airportSO.airportSceneReferences.GMTTimeOffset);

        configTasks[Enums.ScenarioCreatorConfig.Description].SetButtonText(scenarioData["ScenarioDescrption"]);
        configTasks[Enums.ScenarioCreatorConfig.PlayerSpawn].SetButtonText(scenarioData["SpawnPoint"]);
        (configTasks[Enums.ScenarioCreatorConfig.Weather] as CustomDropdowns).SetDropdownTitle(0, scenarioData["WeatherPreset"]);
        (configTasks[Enums.ScenarioCreatorConfig.Date] as CustomDropdowns).SetDropdownTitle(0, Utility.ExpandText(startDate.Day.ToString(), 2));
        (configTasks[Enums.ScenarioCreatorConfig.Date] as CustomDropdowns).SetDropdownTitle(1, Utility.ExpandText(startDate.Month.ToString(), 2));
        (configTasks[Enums.ScenarioCreatorConfig.Date] as CustomDropdowns).SetDropdownTitle(2, Utility.ExpandText(startDate.Year.ToString(), 2));
        (configTasks[Enums.ScenarioCreatorConfig.LocalStartingTime] as CustomDropdowns).SetDropdownTitle(0, Utility.ExpandText(startDate.Hour.ToString(), 2));
        (configTasks[Enums.ScenarioCreatorConfig.LocalStartingTime] as CustomDropdowns).SetDropdownTitle(1, Utility.ExpandText(startDate.Minute.ToString(), 2));

        //Panels

        for (int i = 0; i < int.Parse(scenarioData["PlayerOperationsCount"]); i++)
        {
            string playerOperationPath = "PlayerOperation_" + i.ToString() + "_";
            // PlaneCreate also appends to planeButtons and relinks navigation, so index i in the
            // file maps to index i in the list.
            ScenarioCreatorPlaneButton plane = PlaneCreate();

            (plane.GetPlaneButton(Enums.ScenarioCreatorPlaneButtons.Aircraft) as CustomDropdowns).SetDropdownTitle(0, scenarioData[playerOperationPath + "Plane"]);
            // An airline with no known skin is replaced by a fixed fallback skin, and the
            // displayed airline name becomes that skin's name.
            string airline = scenarioData[playerOperationPath + "PlaneAirline"];
            PlaneSkin skin = SkinManager.instance.GetPlaneSkin(airline);
            if (skin == null)
            {
                skin = SkinManager.instance.GetPlaneSkin("AirportSim");
                airline = skin.airlineName;
            }
            string airlinePrefix = skin.airlinePrefix;
            (plane.GetPlaneButton(Enums.ScenarioCreatorPlaneButtons.Airline) as CustomDropdowns).SetDropdownTitle(0, airline);
            // The stored code includes the airline prefix; only the rest is shown, e.g. prefix
            // "XY" and code "XY123" give "123". This assumes the code starts with the current
            // skin's prefix.
            string flight = scenarioData[playerOperationPath + "ArrivalFlightCode"].Substring(airlinePrefix.Length);
            plane.GetPlaneButton(Enums.ScenarioCreatorPlaneButtons.Flight).SetButtonText(flight);

            // Arrival and departure times are built on the stored start date and shifted by the
            // offset like the start time; only hour and minute are displayed, so a day change from
            // the shift is dropped.
            DateTime arrivalTime = new DateTime(int.Parse(scenarioData["GameStartYear"]),
                               int.Parse(scenarioData["GameStartMonth"]),
                               int.Parse(scenarioData["GameStartDay"]),
                               int.Parse(scenarioData[playerOperationPath + "ArrivalHour"]),
                               int.Parse(scenarioData[playerOperationPath+ "ArrivalMinute"]),
                               0);
            arrivalTime = arrivalTime.AddHours(airportSO.airportSceneReferences.GMTTimeOffset);
            DateTime departureTime = new DateTime(int.Parse(scenarioData["GameStartYear"]),
                               int.Parse(scenarioData["GameStartMonth"]),
                               int.Parse(scenarioData["GameStartDay"]),
                               int.Parse(scenarioData[playerOperationPath + "DepartureHour"]),
                               int.Parse(scenarioData[playerOperationPath + "DepartureMinute"]),
                               0);
            departureTime = departureTime.AddHours(airportSO.airportSceneReferences.GMTTimeOffset);
            (plane.GetPlaneButton(Enums.ScenarioCreatorPlaneButtons.Arrival) as CustomDropdowns).SetDropdownTitle(0, Utility.ExpandText(arrivalTime.Hour.ToString(), 2));
            (plane.GetPlaneButton(Enums.ScenarioCreatorPlaneButtons.Arrival) as CustomDropdowns).SetDropdownTitle(1, Utility.ExpandText(arrivalTime.Minute.ToString(), 2));
            (plane.GetPlaneButton(Enums.ScenarioCreatorPlaneButtons.Departure) as CustomDropdowns).SetDropdownTitle(0, Utility.ExpandText(departureTime.Hour.ToString(), 2));
            (plane.GetPlaneButton(Enums.ScenarioCreatorPlaneButtons.Departure) as CustomDropdowns).SetDropdownTitle(1, Utility.ExpandText(departureTime.Minute.ToString(), 2));

            plane.GetPlaneButton(Enums.ScenarioCreatorPlaneButtons.Gate).SetButtonText(scenarioData[playerOperationPath + "ParkingPlace"]);
            plane.GetPlaneButton(Enums.ScenarioCreatorPlaneButtons.ArrivalAP).SetButtonText(scenarioData[playerOperationPath + "ArrivalFromAirport"]);
            plane.GetPlaneButton(Enums.ScenarioCreatorPlaneButtons.DepartureAP).SetButtonText(scenarioData[playerOperationPath + "DepartureToAirport"]);

            plane.SetParameter(Enums.ScenarioCreatorTaskParameters.FuelLevel, scenarioData[playerOperationPath + "StoredFuel"]);
            plane.SetParameter(Enums.ScenarioCreatorTaskParameters.FuelToLoad, scenarioData[playerOperationPath + "FuelToLoad"]);
            plane.SetParameter(Enums.ScenarioCreatorTaskParameters.LuggageCountDeparture, scenarioData[playerOperationPath + "LuggageCountDeparture"]);
            plane.SetParameter(Enums.ScenarioCreatorTaskParameters.LuggageCountArrival, scenarioData[playerOperationPath + "LuggageCountArrival"]);

            // Each listed task is marked selected on the plane; Enum.Parse throws on a name that
            // is not a ScenarioCreatorTasks member.
            for (int j = 0; j < int.Parse(scenarioData[playerOperationPath + "OperationTasksCount"]); j++)
            {
                plane.SetSelectedTask((Enums.ScenarioCreatorTasks)Enum.Parse(typeof(Enums.ScenarioCreatorTasks), scenarioData[playerOperationPath + "OperationTask_" + j.ToString()]), true);
            }
        }

    }

    /// <summary>
    /// Registers every panel action; each call must be balanced by RemoveInput, since a second
    /// AddInput without a removal in between would register the handlers again.
    /// </summary>
    private void AddInput()
    {
        InputManager inputManager = InputManager.GetInstance();

        inputManager.AddPerformed(Enums.Input.UiLeftCategory, ShowScenarios);
        inputManager.AddPerformed(Enums.Input.UiRightCategory, ShowConfig);
        inputManager.AddPerformed(Enums.Input.UINavigate, Move);
        inputManager.AddPerformed(Enums.Input.UISelect, SelectButton);
        inputManager.AddPerformed(Enums.Input.UiBack, BackToPreviousMenu);
        inputManager.AddPerformed(Enums.Input.UiLeftSecondaryCategory, ChangeFocusLeft);
        inputManager.AddPerformed(Enums.Input.UiRightSecondaryCategory, ChangeFocusRight);
        inputManager.AddPerformed(Enums.Input.UiScenarioCreatorUpload, UploadClicked);
        inputManager.AddPerformed(Enums.Input.UiScenarioCreatorSave, SaveClicked);
    }

    /// <summary>
    /// Mirror of AddInput and must name the same delegates so each registration is removed.
    /// </summary>
    private void RemoveInput()
    {
        InputManager inputManager = InputManager.GetInstance();

        inputManager.RemovePerformed(Enums.Input.UiLeftCategory, ShowScenarios);
        inputManager.RemovePerformed(Enums.Input.UiRightCategory, ShowConfig);
        inputManager.RemovePerformed(Enums.Input.UINavigate, Move);
        inputManager.RemovePerformed(Enums.Input.UISelect, SelectButton);
        inputManager.RemovePerformed(Enums.Input.UiBack, BackToPreviousMenu);
        inputManager.RemovePerformed(Enums.Input.UiLeftSecondaryCategory, ChangeFocusLeft);
        inputManager.RemovePerformed(Enums.Input.UiRightSecondaryCategory, ChangeFocusRight);
        inputManager.RemovePerformed(Enums.Input.UiScenarioCreatorUpload, UploadClicked);
        inputManager.RemovePerformed(Enums.Input.UiScenarioCreatorSave, SaveClicked);
    }

    /// <summary>
    /// Only exact unit axis values move the highlight, checked in the order up, right, down, left;
    /// diagonal or partial stick values do nothing.
    /// </summary>
    void Move(InputAction.CallbackContext context)
    {
        Vector2 direction = context.ReadValue<Vector2>();
        CustomButton nextHighlightedButton = null;

        if (direction.y == 1)
        {
            nextHighlightedButton = currentHighlightedButton.Move(Enums.Direction.Up);
        }
        else if (direction.x == 1)
        {
            nextHighlightedButton = currentHighlightedButton.Move(Enums.Direction.Right);
        }
        else if (direction.y == -1)
        {
            nextHighlightedButton = currentHighlightedButton.Move(Enums.Direction.Down);
        }
        else if (direction.x == -1)
        {
            nextHighlightedButton = currentHighlightedButton.Move(Enums.Direction.Left);
        }

        // A button with no link in that direction returns null, and the highlight stays where it
        // is.
        if (nextHighlightedButton != null)
        {
            ChangeCurrentHighlightedObject(nextHighlightedButton);
        }
    }

    /// <summary>
    /// The on-screen back button always goes through the unsaved-changes check, unlike the input
    /// action, which first closes an open plane.
    /// </summary>
    private void BackClicked(CustomButton customButton, object objectAction)
    {
        TryBackToPreviousMenu();
    }

    #region Saving

    private void UploadClicked(InputAction.CallbackContext callbackContext)
    {
        UploadClicked(null, null);
    }

    /// <summary>
    /// Shows the workshop agreement dialog; the panel stays disabled until UploadConfirm or
    /// UploadCancel restores it.
    /// </summary>
    private void UploadClicked(CustomButton customButton, object objectAction)
    {
        canvasGroup.interactable = false;
        canvasGroup.blocksRaycasts = false;
        BlockInput();

        ConfirmationPanel tempPanel = EntityManager.GetInstance().CreateObject(Enums.Prefab.ConfirmationPanel).GetComponent<ConfirmationPanel>();
        tempPanel.InitYesButton(UploadConfirm, TextManager.GetStaticText("MM_BUTTON_YES"));
        tempPanel.InitNoButton(UploadCancel, TextManager.GetStaticText("MM_BUTTON_NO"));
        tempPanel.SetText(TextManager.GetStaticText("SKIN_EDITOR_WORKSHOP_AGREEMENTS_TEXT_1"));
        tempPanel.SetTitle(TextManager.GetStaticText("CONFIRMATION_PANEL_TITLE"));
        // Extra dialog button that opens the workshop legal agreement page in the Steam overlay.
        tempPanel.AddButton(TextManager.GetStaticText("SKIN_EDITOR_WORKSHOP_AGREEMENTS_TEXT_2"), AgreementPopup);
        tempPanel.Init(null);
    }

    private void AgreementPopup()
    {
        SteamFriends.ActivateGameOverlayToWebPage("https://steamcommunity.com/sharedfiles/workshoplegalagreement",
                                                                    EActivateGameOverlayToWebPageMode.k_EActivateGameOverlayToWebPageMode_Default);
    }

    /// <summary>
    /// Restores the panel, then uploads the file at the same path SaveClicked would write, saving
    /// it first when no file exists yet.
    /// </summary>
    private void UploadConfirm(object objectAction)
    {
        canvasGroup.interactable = true;
        canvasGroup.blocksRaycasts = true;
        UnlockInput();

        AirportSceneReferences airportSceneReferences = airportSO.airportSceneReferences;
        string fullPath = Path.Combine(Application.streamingAssetsPath, "Scenarios", airportSO.AirportName);

        if (challenge)
        {
            fullPath = Path.Combine(fullPath, "Challenge");
        }
        else
        {
            fullPath = Path.Combine(fullPath, "Scenario");
        }

        fullPath = Path.Combine(fullPath, configTasks[Enums.ScenarioCreatorConfig.Name].GetButtonString() + ".txt");

        if (!File.Exists(fullPath))
        {
            // UnlockInput has just re-added the handlers and SaveConfirm adds them again; removing
            // them first keeps a single registration.
            BlockInput();
            SaveConfirm(fullPath);
        }

        // Uploads whether or not a save happened just now; if the file existed, its saved contents
        // are uploaded, not unsaved panel edits.
        MainMenu.GetInstance().GetSteamWorkshopUpload().Upload(fullPath, configTasks[Enums.ScenarioCreatorConfig.Name].GetButtonString(), configTasks[Enums.ScenarioCreatorConfig.Description].GetButtonString());
    }

    private void UploadCancel()
    {
        canvasGroup.interactable = true;
        canvasGroup.blocksRaycasts = true;
        UnlockInput();
    }

    private void SaveClicked(InputAction.CallbackContext callbackContext)
    {
        SaveClicked(null, null);
    }

    /// <summary>
    /// Validates first; when validation fails, the panel stays disabled and the error dialog's
    /// buttons call SaveCancel to restore it.
    /// </summary>
    private void SaveClicked(CustomButton customButton, object objectAction)
    {
        canvasGroup.interactable = false;
        canvasGroup.blocksRaycasts = false;
        BlockInput();

        if (!SaveScenarioCondition())
        {
            return;
        }

        AirportSceneReferences airportSceneReferences = airportSO.airportSceneReferences;
        string fullPath = Path.Combine(Application.streamingAssetsPath, "Scenarios", airportSO.AirportName);

        if (challenge)
        {
            fullPath = Path.Combine(fullPath, "Challenge");
        }
        else
        {
            fullPath = Path.Combine(fullPath, "Scenario");
        }
        // The folder is created on first save for this airport and mode.
        if (!Directory.Exists(fullPath))
        {
            Directory.CreateDirectory(fullPath);
        }
        fullPath = Path.Combine(fullPath, configTasks[Enums.ScenarioCreatorConfig.Name].GetButtonString() + ".txt");

        // Removes zero-width space characters (U+200B) from the file path only; the name shown in
        // the dialog text is left as is.
        fullPath = fullPath.Replace("\u200B", "");

        ConfirmationPanel tempPanel = EntityManager.GetInstance().CreateObject(Enums.Prefab.ConfirmationPanel).GetComponent<ConfirmationPanel>();
        tempPanel.InitYesButton(SaveConfirm, TextManager.GetStaticText("MM_BUTTON_YES"));
        tempPanel.InitNoButton(SaveCancel, TextManager.GetStaticText("MM_BUTTON_NO"));
        tempPanel.SetTitle(TextManager.GetStaticText("CONFIRMATION_PANEL_TITLE"));
        tempPanel.SetText(TextManager.GetStaticText("SCENARIO_EDITOR_SAVE_SCENARIO", new string[] { configTasks[Enums.ScenarioCreatorConfig.Name].GetButtonString() }));
        // The path travels through the dialog and comes back as SaveConfirm's argument.
        tempPanel.Init(fullPath);
    }

    /// <summary>
    /// Checks run in a fixed order and only the first failure is reported: bad name, duplicate name
    /// for a new scenario, no planes, then no selected tasks on any plane.
    /// </summary>
    private bool SaveScenarioCondition()
    {
        bool condition = true;
        string errorString = "";

        int totalTaskCount = 0;
        foreach (ScenarioCreatorPlaneButton plane in planeButtons)
        {
            // Tasks are summed over all planes, so one plane with a task is enough even if others
            // have none.
            totalTaskCount += plane.GetSelectedTaskList().Count;
        }

        bool exists = false;
        foreach (ScenerioData scenario in MainMenu.GetInstance().GetScenarios(airportSO.AirportType))
        {
            if (scenario.ScenarioName == configTasks[Enums.ScenarioCreatorConfig.Name].GetButtonString())
            {
                exists = true;
            }
        }
        string filename = configTasks[Enums.ScenarioCreatorConfig.Name].GetButtonString();
        // The character class matches / : * ? " < >, so a name containing any of them is rejected.
        bool containsSpecialChar = new Regex("[\\/\\:*?\"<>]").IsMatch(filename);

        if (String.IsNullOrEmpty(filename) || containsSpecialChar)
        {
            errorString = "SCENARIO_EDITOR_SAVE_ERROR_NAME";
            condition = false;
        } 
        else if (exists && !editing)
        {
            errorString = "SCENARIO_EDITOR_SAVE_ERROR_SCENARIO_EXISTS";
            condition = false;
        } else if (planeButtons.Count == 0)
        {
            errorString = "SCENARIO_EDITOR_SAVE_ERROR_PLANES";
            condition = false;
        } else if (totalTaskCount == 0)
        {
            errorString = "SCENARIO_EDITOR_SAVE_ERROR_TASKS";
            condition = false;
        }

        // Both dialog buttons cancel, because no choice other than returning to the panel is
        // offered.
        if (!condition)
        {
            ConfirmationPanel tempPanel = EntityManager.GetInstance().CreateObject(Enums.Prefab.ConfirmationPanel).GetComponent<ConfirmationPanel>();
            tempPanel.InitYesButton(SaveCancel, TextManager.GetStaticText("MM_BUTTON_OK"));
            tempPanel.InitNoButton(SaveCancel, TextManager.GetStaticText("MM_BUTTON_NO"));
            tempPanel.SetText(TextManager.GetStaticText(errorString));
            tempPanel.SetTitle(TextManager.GetStaticText("ERROR_PANEL_TITLE"));
            tempPanel.Init(null);
        }

        return condition;
    }

    private void SaveCancel(object obj)
    {
        SaveCancel();
    }
    private void SaveCancel()
    {
        canvasGroup.interactable = true;
        canvasGroup.blocksRaycasts = true;
        UnlockInput();
    }

    /// <summary>
    /// Restores the panel, then writes the current panel state to the path passed through the
    /// dialog. File.CreateText replaces any existing file.
    /// </summary>
    private void SaveConfirm(object objectAction)
    {
        canvasGroup.interactable = true;
        canvasGroup.blocksRaycasts = true;
        UnlockInput();

        AirportSceneReferences airportSceneReferences = airportSO.airportSceneReferences;
        string path = objectAction as string;

        Dictionary<string, string> newScenarioData = ReadNewScenarioData();

        // Each pair is written as "Key|Value" on its own line, the format UpdateScenario and
        // ReadPrevScenarioData parse.
        using (StreamWriter text = File.CreateText(path))
        {
            foreach (KeyValuePair<string, string> entry in newScenarioData)
            {
                text.WriteLine(entry.Key + "|" + entry.Value);
            }
        }

        // Counts the save toward the achievement stat and rebuilds the main menu's scenario list
        // so the new file appears there.
        PlatformManager.GetInstance().IncrementAchievementStat(Enums.AchievementStat.create_scenario_count);
        MainMenu.GetInstance().InitializeScenarios();

        // A copy of the written data becomes the new baseline, so HasChanges reports false right
        // after a save.
        prevScenarioData = new Dictionary<string, string>(newScenarioData);
    }

    #endregion

    #region PlaneCreation

    private void PlaneCreateClicked(CustomButton customButton, object objectAction)
    {
        PlaneCreate();

    }

    /// <summary>
    /// Instantiates a plane row under planeHolder and moves it to just before the child that was
    /// last before it was added, so earlier content keeps its place at the end.
    /// </summary>
    ScenarioCreatorPlaneButton PlaneCreate()
    {
        ScenarioCreatorPlaneButton tempPlaneButton = EntityManager.GetInstance().CreateObject(Enums.Prefab.ScenarioEditorPlane, planeHolder).GetComponent<ScenarioCreatorPlaneButton>();
        tempPlaneButton.transform.SetSiblingIndex(planeHolder.childCount - 2);
        // The row reports its own click and delete through these callbacks, passing itself as the
        // callback object.
        tempPlaneButton.Init(PLaneButtonClicked, PlaneDeleteClicked, this);
        planeButtons.Add(tempPlaneButton);
        UpdatePlaneButtonNavigation();

        return tempPlaneButton;
    }

    /// <summary>
    /// Removes the row from the list before navigation is rebuilt, so UpdatePlaneButtonNavigation
    /// never links to it.
    /// </summary>
    public void PlaneDeleteClicked(object planeButton)
    {
        ScenarioCreatorPlaneButton tempButton = planeButton as ScenarioCreatorPlaneButton;
        planeButtons.Remove(tempButton);
        // Unity destroys the object at the end of the frame, so the button is still usable for the
        // checks below.
        Destroy(tempButton.gameObject);
        if (tempButton == currentPlaneButton)
        {
            currentPlaneButton = null;
            UpdateTasks();
            UpdateParameters();
        }
        // If the highlight was inside the deleted row, it moves to the button linked below it,
        // which the old navigation still holds.
        if (tempButton.ContainsButton(currentHighlightedButton))
        {
            ChangeCurrentHighlightedObject(currentHighlightedButton.GetNavigation(Enums.Direction.Down));
        }

        UpdatePlaneButtonNavigation();
    }

    /// <summary>
    /// Chains plane selectors vertically; the last selector points down to planeCreate, and
    /// planeCreate points right to the newest selector.
    /// </summary>
    private void UpdatePlaneButtonNavigation()
    {
        for (int i = 0; i < planeButtons.Count; i++)
        {
            if (i + 1 != planeButtons.Count)
            {
                planeButtons[i].GetPlaneSelector().SetNavigation(Enums.Direction.Down, planeButtons[i + 1].GetPlaneSelector());
                planeButtons[i + 1].GetPlaneSelector().SetNavigation(Enums.Direction.Up, planeButtons[i].GetPlaneSelector());
            }
            else
            {
                planeButtons[i].GetPlaneSelector().SetNavigation(Enums.Direction.Down, planeCreate);
            }
        }

        if (planeButtons.Count != 0)
        {
            planeCreate.SetNavigation(Enums.Direction.Right, planeButtons[planeButtons.Count - 1].GetPlaneSelector());
        }
    }

    #endregion

    #region Input

    /// <summary>
    /// Runs the highlighted button's action, the same as clicking it.
    /// </summary>
    private void SelectButton(InputAction.CallbackContext context)
    {
        currentHighlightedButton.CallAction();
    }

    /// <summary>
    /// Jumps to the first button of the visible tab: the first arrival task on the scenario tab,
    /// otherwise the first config entry.
    /// </summary>
    private void ChangeFocusRight(InputAction.CallbackContext context)
    {
        if (scenarioTab.activeSelf)
        {
            ChangeCurrentHighlightedObject(arrivalTasks.ElementAt(0).Value);
        } else
        {
            ChangeCurrentHighlightedObject(configTasks.ElementAt(0).Value);
        }
    }

    /// <summary>
    /// Returns to the plane list: the open plane's aircraft button, the first plane's selector, or
    /// planeCreate when there are no planes.
    /// </summary>
    private void ChangeFocusLeft(InputAction.CallbackContext context)
    {
        if (planeButtons.Count != 0)
        {
            if (currentPlaneButton != null)
            {
                ChangeCurrentHighlightedObject(currentPlaneButton.GetPlaneButton(Enums.ScenarioCreatorPlaneButtons.Aircraft));
            }
            else
            {
                ChangeCurrentHighlightedObject(planeButtons[0].GetPlaneSelector());
            }
        }
        else
        {
            ChangeCurrentHighlightedObject(planeCreate);
        }
    }

    /// <summary>
    /// Switching tabs also moves the highlight to the first button of the new tab, so the highlight
    /// never stays on a hidden button.
    /// </summary>
    private void ScenariosTabClicked()
    {
        configTab.SetActive(false);
        scenarioTab.SetActive(true);
        configBoard.SetColor(ToggleState.neutral);
        scenariosBoard.SetColor(ToggleState.selected);
        ChangeCurrentHighlightedObject(arrivalTasks.ElementAt(0).Value);
    }

    private void ConfigTabClicked()
    {
        configTab.SetActive(true);
        scenarioTab.SetActive(false);
        configBoard.SetColor(ToggleState.selected);
        scenariosBoard.SetColor(ToggleState.neutral);
        ChangeCurrentHighlightedObject(configTasks.ElementAt(0).Value);
    }

    private void ShowScenarios(InputAction.CallbackContext context)
    {
        ScenariosTabClicked();
    }

    private void ShowConfig(InputAction.CallbackContext context)
    {
        ConfigTabClicked();
    }

    /// <summary>
    /// With a plane open, back only closes that plane (its buttons off, selector re-enabled and
    /// highlighted) and clears the task column; leaving the panel takes a second back press.
    /// </summary>
    private void BackToPreviousMenu(InputAction.CallbackContext context)
    {
        if (currentPlaneButton == null)
        {
            TryBackToPreviousMenu();
        } else
        {
            currentPlaneButton.EnableButtons(false);
            currentPlaneButton.GetPlaneSelector().Deselect();
            currentPlaneButton.GetPlaneSelector().Activate(true);
            ChangeCurrentHighlightedObject(currentPlaneButton.GetPlaneSelector());
            currentPlaneButton = null;
            UpdateTasks();
            UpdateParameters();
        }
    }

    private void BackToPreviousMenu(CustomButton customButton, object objectAction)
    {
        TryBackToPreviousMenu();
    }

    private void BackToPreviousMenu(object obj)
    {
        BackToPreviousMenu();
    }

    /// <summary>
    /// Leaves at once when nothing changed; otherwise asks first. The no button reuses
    /// UploadCancel, which only restores the panel and input.
    /// </summary>
    private void TryBackToPreviousMenu()
    {
        if (HasChanges())
        {
            canvasGroup.interactable = false;
            canvasGroup.blocksRaycasts = false;
            BlockInput();
            ConfirmationPanel tempPanel = EntityManager.GetInstance().CreateObject(Enums.Prefab.ConfirmationPanel).GetComponent<ConfirmationPanel>();
            tempPanel.InitYesButton(BackToPreviousMenu, TextManager.GetStaticText("MM_BUTTON_YES"));
            tempPanel.InitNoButton(UploadCancel, TextManager.GetStaticText("MM_BUTTON_NO"));
            tempPanel.SetText(TextManager.GetStaticText("SETTING_COMFIRM_PANEL_TITLE"));
            tempPanel.SetTitle(TextManager.GetStaticText("CONFIRMATION_PANEL_TITLE"));
            tempPanel.Init(null);
        } else
        {
            BackToPreviousMenu();
        }
    }

    /// <summary>
    /// Only keys in the baseline are checked; a key missing from the current data or a different
    /// value counts as a change, while keys found only in the current data do not. Adding a first
    /// plane is still detected because PlayerOperationsCount changes from 0 to 1.
    /// </summary>
    public bool HasChanges()
    {
        bool condition = false;

        Dictionary<string, string> newScenarioData = ReadNewScenarioData();
        foreach(KeyValuePair<string, string> pair in prevScenarioData)
        {
            string newScanarioDataValue;
            if (newScenarioData.TryGetValue(pair.Key, out newScanarioDataValue))
            {
                if(pair.Value != newScanarioDataValue)
                {
                    condition = true;
                }
            } else
            {
                condition = true;
            }
        }

        return condition;
    }

    /// <summary>
    /// Same line parsing as UpdateScenario: "Key|Value" lines, blank lines skipped, and the final
    /// piece after the last line break ignored.
    /// </summary>
    private Dictionary<string, string> ReadPrevScenarioData(string text)
    {
        string[] tempStrings = text.Split('\n', StringSplitOptions.None);
        Dictionary<string, string> scenarioData = new Dictionary<string, string>();

        for (int i = 0; i < tempStrings.Length - 1; i++)
        {
            if (tempStrings[i] != "\r" && tempStrings[i] != "")
            {
                string[] splitStringArray = tempStrings[i].Split('|');
                scenarioData.Add(splitStringArray[0], splitStringArray[1].Trim('\r'));
            }
        }

        return scenarioData;
    }

    /// <summary>
    /// Builds the full key/value set for the file from the panel's current state. Every dropdown is
    /// parsed as an integer, so a non-numeric title throws.
    /// </summary>
    private Dictionary<string, string> ReadNewScenarioData()
    {
        Dictionary<string, string> scenarioData = new Dictionary<string, string>();

        AirportSceneReferences airportSceneReferences = airportSO.airportSceneReferences;
        DateTime startDate;

        // The challenge keys are written only in challenge mode; a time of 2 minutes 30 seconds is
        // stored as 150.
        if (challenge)
        {
            scenarioData.Add("Challenge", challenge.ToString());
            int timeMinute = int.Parse(Utility.TrimText((configTasks[Enums.ScenarioCreatorConfig.ChallengeTimeLimit] as CustomDropdowns).GetDropdownTitle(0)));
            int timeSecond = int.Parse(Utility.TrimText((configTasks[Enums.ScenarioCreatorConfig.ChallengeTimeLimit] as CustomDropdowns).GetDropdownTitle(1)));
            scenarioData.Add("ChallengeTimeSeconds", ((timeMinute * 60 + timeSecond)).ToString());
        }

        scenarioData.Add("Airport_Name", airportSO.AirportName);
        scenarioData.Add("Airport_ICAO", airportSceneReferences.AirportICAO);
        scenarioData.Add("Airport_Country", airportSceneReferences.Country);
        scenarioData.Add("Airport_Latitude", airportSceneReferences.AirportLatitude.ToString());
        scenarioData.Add("Airport_Longitute", airportSceneReferences.AirportLongitude.ToString());
        scenarioData.Add("ScenarioDescrption", configTasks[Enums.ScenarioCreatorConfig.Description].GetButtonString());
        // Uses the map-picked internal name when one exists, else the button text.
        scenarioData.Add("SpawnPoint", GetCurrentPlayerSpawn());
        scenarioData.Add("WeatherPreset", (configTasks[Enums.ScenarioCreatorConfig.Weather] as CustomDropdowns).GetDropdownTitle(0));
        // The weather detail values are fixed constants; only the preset comes from the panel.
        scenarioData.Add("CloudCoverage", "50");
        scenarioData.Add("RainIntensity", "50");
        scenarioData.Add("SnowIntensity", "50");
        scenarioData.Add("FogDensity", "50");
        scenarioData.Add("SnowCoverage", "50");
        scenarioData.Add("MinCloudsHeight", "8000");
        scenarioData.Add("MaxCloudsHeight", "18000");


        // The local date and time from the dropdowns are shifted by minus GMTTimeOffset before
        // storing; with offset 2, local 01:30 on the 5th is stored as 23:30 on the 4th.
        startDate = new DateTime(int.Parse(Utility.TrimText((configTasks[Enums.ScenarioCreatorConfig.Date] as CustomDropdowns).GetDropdownTitle(2))),
                                int.Parse(Utility.TrimText((configTasks[Enums.ScenarioCreatorConfig.Date] as CustomDropdowns).GetDropdownTitle(1))),
                                int.Parse(Utility.TrimText((configTasks[Enums.ScenarioCreatorConfig.Date] as CustomDropdowns).GetDropdownTitle(0))),
                                int.Parse(Utility.TrimText((configTasks[Enums.ScenarioCreatorConfig.LocalStartingTime] as CustomDropdowns).GetDropdownTitle(0))),
                                int.Parse(Utility.TrimText((configTasks[Enums.ScenarioCreatorConfig.LocalStartingTime] as CustomDropdowns).GetDropdownTitle(1))),
                                0);
        startDate = startDate.AddHours(-airportSO.airportSceneReferences.GMTTimeOffset);
        scenarioData.Add("GameStartDay", startDate.Day.ToString());
        scenarioData.Add("GameStartMonth", startDate.Month.ToString());
        scenarioData.Add("GameStartYear", startDate.Year.ToString());
        scenarioData.Add("GameStartHour", startDate.Hour.ToString());
        scenarioData.Add("GameStartMinute", startDate.Minute.ToString());

        // Plane indexes are written 0 to count minus 1 with the prefix PlayerOperation_i_,
        // matching the reader's loop.
        scenarioData.Add("PlayerOperationsCount", planeButtons.Count.ToString());

        for (int i = 0; i < planeButtons.Count; i++)
        {
            string playerOperationPath = "PlayerOperation_" + i.ToString() + "_";
            ScenarioCreatorPlaneButton plane = planeButtons[i];
            DateTime arrivalTime;
            DateTime departureTime;

            scenarioData.Add(playerOperationPath + "Plane", (plane.GetPlaneButton(Enums.ScenarioCreatorPlaneButtons.Aircraft) as CustomDropdowns).GetDropdownTitle(0));
            
            bool arrivalCondition = false;
            bool departureCondition = false;

            if (plane.IsArrival())
            {
                arrivalCondition = true;
            }
            if (plane.IsDeparture())
            {
                departureCondition = true;
            }

            // Both flags give ArrivalAndDeparture; with neither set, no OperationType key is
            // written for that plane.
            if (arrivalCondition & departureCondition)
            {
                scenarioData.Add(playerOperationPath + "OperationType", "ArrivalAndDeparture");
            } else
            {
                if (arrivalCondition)
                {
                    scenarioData.Add(playerOperationPath + "OperationType", "Arrival");
                }
                if (departureCondition)
                {
                    scenarioData.Add(playerOperationPath + "OperationType", "Departure");
                }
            }

            // Times are built on the already shifted start date and then shifted again by the
            // offset, so only their hour and minute are stored.
            arrivalTime = new DateTime(startDate.Year, startDate.Month, startDate.Day, int.Parse(Utility.TrimText((plane.GetPlaneButton(Enums.ScenarioCreatorPlaneButtons.Arrival) as CustomDropdowns).GetDropdownTitle(0))),
                int.Parse(Utility.TrimText((plane.GetPlaneButton(Enums.ScenarioCreatorPlaneButtons.Arrival) as CustomDropdowns).GetDropdownTitle(1))), 0);
            arrivalTime = arrivalTime.AddHours(-airportSO.airportSceneReferences.GMTTimeOffset);
            departureTime = new DateTime(startDate.Year, startDate.Month, startDate.Day, int.Parse(Utility.TrimText((plane.GetPlaneButton(Enums.ScenarioCreatorPlaneButtons.Departure) as CustomDropdowns).GetDropdownTitle(0))), 
                int.Parse(Utility.TrimText((plane.GetPlaneButton(Enums.ScenarioCreatorPlaneButtons.Departure) as CustomDropdowns).GetDropdownTitle(1))), 0);
            departureTime = departureTime.AddHours(-airportSO.airportSceneReferences.GMTTimeOffset);

            scenarioData.Add(playerOperationPath + "ArrivalHour", arrivalTime.Hour.ToString());
            scenarioData.Add(playerOperationPath + "ArrivalMinute", arrivalTime.Minute.ToString());
            scenarioData.Add(playerOperationPath + "DepartureHour", departureTime.Hour.ToString());
            scenarioData.Add(playerOperationPath + "DepartureMinute", departureTime.Minute.ToString());

            // The runway text must contain a '-': the part before it is used for landing and the
            // part after for departure, e.g. "09-27" gives 09 and 27. The same runway pair is
            // written for every plane.
            scenarioData.Add(playerOperationPath + "LandingRunway", configTasks[Enums.ScenarioCreatorConfig.Runways].GetButtonString().Split("-")[0]);
            scenarioData.Add(playerOperationPath + "DepartureRunway", configTasks[Enums.ScenarioCreatorConfig.Runways].GetButtonString().Split("-")[1]);
            scenarioData.Add(playerOperationPath + "ArrivalFromAirport", plane.GetPlaneButton(Enums.ScenarioCreatorPlaneButtons.ArrivalAP).GetButtonString());
            scenarioData.Add(playerOperationPath + "DepartureToAirport", plane.GetPlaneButton(Enums.ScenarioCreatorPlaneButtons.DepartureAP).GetButtonString());

            string airline = (plane.GetPlaneButton(Enums.ScenarioCreatorPlaneButtons.Airline) as CustomDropdowns).GetDropdownTitle(0);
            scenarioData.Add(playerOperationPath + "PlaneAirline", airline);

            // Assumes the airline title matches a known skin; the prefix is prepended to the
            // flight number.
            string airlinePrefix = SkinManager.instance.GetPlaneSkin(airline).airlinePrefix;

            // The arrival code is prefix plus flight, and the departure code adds "D", e.g.
            // "XY123" and "XY123D".
            scenarioData.Add(playerOperationPath + "ArrivalFlightCode", airlinePrefix + plane.GetPlaneButton(Enums.ScenarioCreatorPlaneButtons.Flight).GetButtonString());
            scenarioData.Add(playerOperationPath + "DepartureFlightCode", airlinePrefix + plane.GetPlaneButton(Enums.ScenarioCreatorPlaneButtons.Flight).GetButtonString() + "D");

            // The gate comes from the plane row's own current gate, not from the gate button text
            // UpdateScenario fills.
            scenarioData.Add(playerOperationPath + "ParkingPlace", plane.GetCurrentGateName());
            scenarioData.Add(playerOperationPath + "StoredFuel", plane.GetParameter(Enums.ScenarioCreatorTaskParameters.FuelLevel));
            scenarioData.Add(playerOperationPath + "FuelToLoad", plane.GetParameter(Enums.ScenarioCreatorTaskParameters.FuelToLoad));
            scenarioData.Add(playerOperationPath + "LuggageCountArrival", plane.GetParameter(Enums.ScenarioCreatorTaskParameters.LuggageCountArrival));
            scenarioData.Add(playerOperationPath + "LuggageCountDeparture", plane.GetParameter(Enums.ScenarioCreatorTaskParameters.LuggageCountDeparture));

            // The task count is written before the tasks themselves, and the reader uses it as its
            // loop bound.
            List<Enums.ScenarioCreatorTasks> selectedTasks = plane.GetSelectedTaskList();

            scenarioData.Add(playerOperationPath + "OperationTasksCount", selectedTasks.Count.ToString());

            for (int j = 0; j < selectedTasks.Count; j++)
            {
                scenarioData.Add(playerOperationPath + "OperationTask_" + j.ToString(), selectedTasks[j].ToString());
            }
        }

        return scenarioData;
    }


    #endregion

    #region Config Buttons

    /// <summary>
    /// Keeps a single highlight: the old button is unhighlighted before the new one is stored.
    /// Passing null just clears it.
    /// </summary>
    private void ChangeCurrentHighlightedObject(CustomButton customButton)
    {
        if (currentHighlightedButton != null)
        {
            currentHighlightedButton.DeHighlight();
        }
        currentHighlightedButton = customButton;
        if (currentHighlightedButton != null)
        {
            currentHighlightedButton.Highlight();
        }
    }

    #region Scenario Tasks

    /// <summary>
    /// Marks the clicked task on the open plane, lets UpdatePlaneTask turn off tasks the plane
    /// cannot have, then copies the resulting toggle states back so the plane matches the buttons.
    /// Clicks do nothing while no plane is open.
    /// </summary>
    private void ScenarioTaskClicked(CustomButton customButton, object objectAction)
    {
        Enums.ScenarioCreatorTasks tempTask = (objectAction as ScenarioTask<Enums.ScenarioCreatorTasks>).GetTask();
        if (currentPlaneButton != null)
        {
            currentPlaneButton.SetSelectedTask(tempTask, true);
            UpdatePlaneTask();
            UpdateSelectedTasks();
        }
    }

    /// <summary>
    /// Same flow as a click but marks the task as not selected.
    /// </summary>
    private void ScenarioTaskToggled(CustomButton customButton, object objectAction)
    {
        Enums.ScenarioCreatorTasks tempTask = (objectAction as ScenarioTask<Enums.ScenarioCreatorTasks>).GetTask();
        if (currentPlaneButton != null)
        {
            currentPlaneButton.SetSelectedTask(tempTask, false);
            UpdatePlaneTask();
            UpdateSelectedTasks();
        }
    }

    /// <summary>
    /// Copies every arrival and departure toggle into the open plane; currentPlaneButton must not
    /// be null.
    /// </summary>
    public void UpdateSelectedTasks()
    {
        foreach (KeyValuePair<Enums.ScenarioCreatorTasks, CustomButton> task in departureTasks) {
            currentPlaneButton.SetSelectedTask(task.Key, task.Value.GetToggled());
        }
        foreach (KeyValuePair<Enums.ScenarioCreatorTasks, CustomButton> task in arrivalTasks)
        {
            currentPlaneButton.SetSelectedTask(task.Key, task.Value.GetToggled());
        }
    }

    #endregion

    #region Config Tasks

    /// <summary>
    /// Picks the spawn map prefab for the airport type; a type matching no case keeps the first
    /// map.
    /// </summary>
    private void PlayerSpawnClicked(CustomButton customButton, object objectAction)
    {
        Enums.Prefab mapType = Enums.Prefab.EditorKeflavikPlayerSpawn;
        switch (airportSO.AirportType)
        {
            case EAirportType.Keflavik:
                mapType = Enums.Prefab.EditorKeflavikPlayerSpawn;
                break;
            case EAirportType.Vagar:
                mapType = Enums.Prefab.EditorVagarPlayerSpawn;
                break;
            case EAirportType.Warsaw:
                mapType = Enums.Prefab.EditorWarsawPlayerSpawn;
                break;
            case EAirportType.KeyWest:
                mapType = Enums.Prefab.EditorKeyWestPlayerSpawn;
                break;
        }
        EntityManager.GetInstance().CreateObject(mapType).GetComponent<ScenarioEditorMap>().Init(this, SpawnChosen);
    }

    /// <summary>
    /// The map returns both the text to show on the button and the internal name stored in the
    /// file.
    /// </summary>
    private void SpawnChosen(object objectAction, string logicName)
    {
        configTasks[Enums.ScenarioCreatorConfig.PlayerSpawn].SetButtonText(objectAction as string);
        playerSpawn = logicName;
    }

    /// <summary>
    /// Opens the text input and removes panel input so typing does not trigger navigation; the
    /// string overload restores input on submit.
    /// </summary>
    public void NameConfigButtonClicked(CustomButton customButton, object objectAction)
    {
        customButton.ShowInput();
        BlockInput();
    }

    public void NameConfigButtonClicked(CustomButton customButton, string objectAction)
    {
        UnlockInput();
    }

    /// <summary>
    /// Clamps the day to the chosen month, e.g. 31/02/2024 becomes 29 because 2024 is a leap year;
    /// a valid date is left unchanged.
    /// </summary>
    public void DateConfigButtonClicked(CustomButton customButton, string objectAction)
    {
        CustomDropdowns dateDropdown = customButton as CustomDropdowns;
        int day = int.Parse(Utility.TrimText(dateDropdown.GetDropdownTitle(0)));
        int month = int.Parse(Utility.TrimText(dateDropdown.GetDropdownTitle(1)));
        int year = int.Parse(Utility.TrimText(dateDropdown.GetDropdownTitle(2)));

        int daysInMonth = DateTime.DaysInMonth(year, month);
        if (day > daysInMonth)
        {
            dateDropdown.SetDropdownTitle(0, daysInMonth.ToString());
        }
    }

    /// <summary>
    /// These dropdown handlers only log the choice; the values are read from the dropdown titles
    /// when saving.
    /// </summary>
    public void TimeConfigButtonClicked(CustomButton customButton, string objectAction)
    {
        Debug.Log(objectAction);
    }

    public void WeatherConfigButtonClicked(CustomButton customButton, string objectAction)
    {
        Debug.Log(objectAction);
    }

    public void RunwayConfigButtonClicked(CustomButton customButton, string objectAction)
    {
        Debug.Log(objectAction);
    }

    public void ChallengeTimeConfigButtonClicked(CustomButton customButton, string objectAction)
    {
        Debug.Log(objectAction);
    }


    public void DescriptionConfigButtonClicked(CustomButton customButton, object objectAction)
    {
        customButton.ShowInput();
        BlockInput();
    }

    public void DescriptionConfigButtonClicked(CustomButton customButton, string objectAction)
    {
        UnlockInput();
    }

    #endregion

    #region Parameter Tasks

    /// <summary>
    /// Opens the parameter's text input and removes panel input until it is submitted.
    /// </summary>
    public void ParameterButtonClicked(CustomButton customButton, object objectAction)
    {
        customButton.ShowInput();
        BlockInput();
    }

    /// <summary>
    /// On submit, all four parameter texts are copied to the open plane, then fuel and luggage are
    /// clamped against the aircraft's limits and written back to both the plane and the buttons.
    /// </summary>
    public void ParameterButtonClicked(CustomButton customButton, string objectAction)
    {
        if (currentPlaneButton != null)
        {
            foreach (KeyValuePair<Enums.ScenarioCreatorTaskParameters, CustomButton> task in parameterTasks)
            {
                currentPlaneButton.SetParameter(task.Key, task.Value.GetButtonString());
            }
        }

        UpdateFuel();
        UpdateBaggageAmount();

        UnlockInput();
    }

    #endregion

    #endregion

    /// <summary>
    /// Opens a plane: the previously open plane is closed and its selector re-enabled, then the new
    /// plane's buttons are enabled and the highlight moves to its aircraft button.
    /// </summary>
    public void PLaneButtonClicked(CustomButton customButton, object objectAction)
    {
        if (currentPlaneButton != null)
        {
            currentPlaneButton.GetPlaneSelector().Deselect();
            currentPlaneButton.GetPlaneSelector().Activate(true);
            currentPlaneButton.EnableButtons(false);
        }
        currentPlaneButton = objectAction as ScenarioCreatorPlaneButton;
        currentPlaneButton.EnableButtons(true);
        ChangeCurrentHighlightedObject(currentPlaneButton.GetPlaneButton(Enums.ScenarioCreatorPlaneButtons.Aircraft));
        // The selector of the open plane is shown as selected and deactivated so it cannot be
        // opened again while open.
        customButton.Selected();
        customButton.Activate(false);

        // Order matters: UpdateTasks copies the plane's stored selections into the toggles before
        // UpdatePlaneTask disables tasks the plane cannot have.
        UpdateTasks();
        UpdateParameters();
        UpdatePlaneTask();

        UpdateFuel();
        UpdateBaggageAmount();
    }
    #region Scenario Updates

    /// <summary>
    /// Works out which task buttons the open plane may use. The first pass sets the arrival and
    /// departure columns on or off from the operation type. Later calls use ActivateTask's default,
    /// which only turns buttons off, so passing true there leaves the first pass's state.
    /// </summary>
    public void UpdatePlaneTask()
    {
        if (currentPlaneButton.IsArrival())
        {
            foreach (CustomButton arrivalTask in arrivalTasks.Values)
            {
                ActivateTask(arrivalTask, true, false);
            }
        } else
        {
            foreach (CustomButton arrivalTask in arrivalTasks.Values)
            {
                ActivateTask(arrivalTask, false, false);
            }
        }

        if (currentPlaneButton.IsDeparture())
        {
            foreach (CustomButton departureTask in departureTasks.Values)
            {
                ActivateTask(departureTask, true, false);
            }
        }
        else
        {
            foreach (CustomButton departureTask in departureTasks.Values)
            {
                ActivateTask(departureTask, false, false);
            }
        }

        // Gate checks ask the airport whether the chosen gate has a marshall spot, a pushback spot
        // or a jetway; without one, the matching task is turned off and cleared.
        if (airportSO.airportSceneReferences.HasRequiredSpot(currentPlaneButton.GetPlaneButton(Enums.ScenarioCreatorPlaneButtons.Gate).GetButtonString(), Enums.FreePlayRequiredSpot.Marshall))
        {
            ActivateTask(arrivalTasks[Enums.ScenarioCreatorTasks.Marshall], true);
        }
        else
        {
            ActivateTask(arrivalTasks[Enums.ScenarioCreatorTasks.Marshall], false);
        }

        if (airportSO.airportSceneReferences.HasRequiredSpot(currentPlaneButton.GetPlaneButton(Enums.ScenarioCreatorPlaneButtons.Gate).GetButtonString(), Enums.FreePlayRequiredSpot.Pushback))
        {
            ActivateTask(departureTasks[Enums.ScenarioCreatorTasks.Pushback], true);
        }
        else
        {
            ActivateTask(departureTasks[Enums.ScenarioCreatorTasks.Pushback], false);
        }

        if (airportSO.airportSceneReferences.HasRequiredSpot(currentPlaneButton.GetPlaneButton(Enums.ScenarioCreatorPlaneButtons.Gate).GetButtonString(), Enums.FreePlayRequiredSpot.Jetway))
        {
            ActivateTask(arrivalTasks[Enums.ScenarioCreatorTasks.JetwayConnectArrival], true);
            ActivateTask(arrivalTasks[Enums.ScenarioCreatorTasks.JetwayDisconnectArrival], true);
            ActivateTask(departureTasks[Enums.ScenarioCreatorTasks.JetwayConnectDeparture], true);
            ActivateTask(departureTasks[Enums.ScenarioCreatorTasks.JetwayDisconnectDeparture], true);

            ActivateTask(arrivalTasks[Enums.ScenarioCreatorTasks.StairsConnectArrival], false);
            ActivateTask(arrivalTasks[Enums.ScenarioCreatorTasks.StairsDisconnectArrival], false);
            ActivateTask(departureTasks[Enums.ScenarioCreatorTasks.StairsConnectDeparture], false);
            ActivateTask(departureTasks[Enums.ScenarioCreatorTasks.StairsDisconnectDeparture], false);
        }
        else
        {
            ActivateTask(arrivalTasks[Enums.ScenarioCreatorTasks.JetwayConnectArrival], false);
            ActivateTask(arrivalTasks[Enums.ScenarioCreatorTasks.JetwayDisconnectArrival], false);
            ActivateTask(departureTasks[Enums.ScenarioCreatorTasks.JetwayConnectDeparture], false);
            ActivateTask(departureTasks[Enums.ScenarioCreatorTasks.JetwayDisconnectDeparture], false);

            ActivateTask(arrivalTasks[Enums.ScenarioCreatorTasks.StairsConnectArrival], true);
            ActivateTask(arrivalTasks[Enums.ScenarioCreatorTasks.StairsDisconnectArrival], true);
            ActivateTask(departureTasks[Enums.ScenarioCreatorTasks.StairsConnectDeparture], true);
            ActivateTask(departureTasks[Enums.ScenarioCreatorTasks.StairsDisconnectDeparture], true);
        }

        // Applies the connect/disconnect pairing rules to GPU, stairs and jetway in turn, after
        // the gate checks have cleared unavailable ones.
        CheckPlaneDuoTasks(Enums.ScenarioCreatorTasks.GPUConnectArrival, Enums.ScenarioCreatorTasks.GPUDisconnectArrival, Enums.ScenarioCreatorTasks.GPUConnectDeparture, Enums.ScenarioCreatorTasks.GPUDisconnectDeparture);
        CheckPlaneDuoTasks(Enums.ScenarioCreatorTasks.StairsConnectArrival, Enums.ScenarioCreatorTasks.StairsDisconnectArrival, Enums.ScenarioCreatorTasks.StairsConnectDeparture, Enums.ScenarioCreatorTasks.StairsDisconnectDeparture);
        CheckPlaneDuoTasks(Enums.ScenarioCreatorTasks.JetwayConnectArrival, Enums.ScenarioCreatorTasks.JetwayDisconnectArrival, Enums.ScenarioCreatorTasks.JetwayConnectDeparture, Enums.ScenarioCreatorTasks.JetwayDisconnectDeparture);

        // Arrival passengers are turned off unless stairs or jetway is connected on arrival.
        if (!arrivalTasks[Enums.ScenarioCreatorTasks.StairsConnectArrival].GetToggled())
        {
            if (!arrivalTasks[Enums.ScenarioCreatorTasks.JetwayConnectArrival].GetToggled())
            {
                ActivateTask(arrivalTasks[Enums.ScenarioCreatorTasks.PassengersArrival], false);
            }
        }

        // Departure passengers are turned off unless any departure stairs or jetway task, connect
        // or disconnect, is toggled.
        if (!departureTasks[Enums.ScenarioCreatorTasks.StairsConnectDeparture].GetToggled())
        {
            if (!departureTasks[Enums.ScenarioCreatorTasks.JetwayConnectDeparture].GetToggled())
            {
                if (!departureTasks[Enums.ScenarioCreatorTasks.StairsDisconnectDeparture].GetToggled())
                {
                    if (!departureTasks[Enums.ScenarioCreatorTasks.JetwayDisconnectDeparture].GetToggled())
                    {
                        ActivateTask(departureTasks[Enums.ScenarioCreatorTasks.PassengersDeparture], false);
                    }
                }
            }
        }

        // For these two airport types the FollowMe arrival task is always turned off.
        if(airportSO.AirportType == EAirportType.Vagar || airportSO.AirportType == EAirportType.KeyWest)
        {
            ActivateTask(arrivalTasks[Enums.ScenarioCreatorTasks.FollowMe], false);
        }
    }

    /// <summary>
    /// Reads both fuel values from the open plane (unparsable text becomes 0), rounds them with
    /// MetricsSystem.ConvertAndRoundWeight in steps of 50, and clamps against tank capacity.
    /// </summary>
    public void UpdateFuel()
    {
        float currentFuelValue;
        float.TryParse(currentPlaneButton.GetParameter(Enums.ScenarioCreatorTaskParameters.FuelLevel), out currentFuelValue);
        float planeCentralFuelMax = MainMenu.GetInstance().GetPlanesList().GetPlaneCentralTankerSize(currentPlaneButton.GetPlaneString());
        float planeSideFuelMax = MainMenu.GetInstance().GetPlanesList().GetPlaneSideTankerSize(currentPlaneButton.GetPlaneString());
        float fuelToLoadValue;
        float.TryParse(currentPlaneButton.GetParameter(Enums.ScenarioCreatorTaskParameters.FuelToLoad), out fuelToLoadValue);

        // Capacity is two side tanks plus the central tank, e.g. 5000 side and 10000 central give
        // 20000.
        float fuelMax = planeSideFuelMax * 2 + planeCentralFuelMax;
        currentFuelValue = MetricsSystem.ConvertAndRoundWeight(currentFuelValue, 50, Enums.RoundingOption.Nearest);
        fuelToLoadValue = MetricsSystem.ConvertAndRoundWeight(fuelToLoadValue, 50, Enums.RoundingOption.Nearest);

        // A fuel level of 23000 against 20000 is cut to 20000, which leaves 0 for fuel to load.
        if (fuelMax < currentFuelValue)
        {
            currentFuelValue = fuelMax;
        }

        // Fuel to load is capped at the space left, so level plus load never exceeds capacity.
        if (fuelToLoadValue > (fuelMax - currentFuelValue))
        {
            fuelToLoadValue = (fuelMax - currentFuelValue);
        }

        currentPlaneButton.SetParameter(Enums.ScenarioCreatorTaskParameters.FuelLevel, currentFuelValue.ToString());
        parameterTasks[Enums.ScenarioCreatorTaskParameters.FuelLevel].SetButtonText(currentFuelValue.ToString());
        currentPlaneButton.SetParameter(Enums.ScenarioCreatorTaskParameters.FuelToLoad, fuelToLoadValue.ToString());
        parameterTasks[Enums.ScenarioCreatorTaskParameters.FuelToLoad].SetButtonText(fuelToLoadValue.ToString());
    }

    /// <summary>
    /// Unparsable counts become 0 and are then clamped up to minLuggageCount; values above the
    /// aircraft's maximum are cut to it.
    /// </summary>
    public void UpdateBaggageAmount()
    {
        int.TryParse(currentPlaneButton.GetParameter(Enums.ScenarioCreatorTaskParameters.LuggageCountDeparture), out int departureCountValue);
        int.TryParse(currentPlaneButton.GetParameter(Enums.ScenarioCreatorTaskParameters.LuggageCountArrival), out int arrivalCountValue);
        int maxLuggageValue = MainMenu.GetInstance().GetPlanesList().GetPlaneLuggageMaxCount(currentPlaneButton.GetPlaneString());
        departureCountValue = Mathf.Clamp(departureCountValue, minLuggageCount, maxLuggageValue);
        arrivalCountValue = Mathf.Clamp(arrivalCountValue, minLuggageCount, maxLuggageValue);
        currentPlaneButton.SetParameter(Enums.ScenarioCreatorTaskParameters.LuggageCountDeparture, departureCountValue.ToString());
        parameterTasks[Enums.ScenarioCreatorTaskParameters.LuggageCountDeparture].SetButtonText(departureCountValue.ToString());
        currentPlaneButton.SetParameter(Enums.ScenarioCreatorTaskParameters.LuggageCountArrival, arrivalCountValue.ToString());
        parameterTasks[Enums.ScenarioCreatorTaskParameters.LuggageCountArrival].SetButtonText(arrivalCountValue.ToString());
    }

    /// <summary>
    /// Pairing rules for one piece of equipment. A disconnect is only offered after the matching
    /// connect; when it is connected for departure, the departure disconnect is locked on, and if
    /// it is also connected on arrival, the arrival disconnect is locked on too.
    /// </summary>
    private void CheckPlaneDuoTasks(Enums.ScenarioCreatorTasks arrivalCon, Enums.ScenarioCreatorTasks arrivalDis, Enums.ScenarioCreatorTasks departureCon, Enums.ScenarioCreatorTasks departureDis)
    {
        // With arrival connect on, the arrival disconnect becomes available; the departure
        // disconnect is offered only while departure connect is off, and is cleared once the
        // arrival disconnect is chosen.
        if (arrivalTasks[arrivalCon].GetToggled())
        {
            arrivalTasks[arrivalDis].Activate(true);

            if (!departureTasks[departureCon].GetToggled())
            {
                departureTasks[departureDis].Activate(true);
            }

            if (arrivalTasks[arrivalDis].GetToggled())
            {
                ActivateTask(departureTasks[departureDis], false);
            }
        }
        else
        {
            ActivateTask(arrivalTasks[arrivalDis], false);
        }

        // Departure connect forces the departure disconnect on and makes it unclickable; with
        // neither connect on, the departure disconnect is cleared.
        if (departureTasks[departureCon].GetToggled())
        {
            departureTasks[departureDis].Activate(false);
            departureTasks[departureDis].ForceActivateToggle(true);

            if (arrivalTasks[arrivalCon].GetToggled())
            {
                arrivalTasks[arrivalDis].Activate(false);
                arrivalTasks[arrivalDis].ForceActivateToggle(true);
            }
        }
        else
        {
            if (!arrivalTasks[arrivalCon].GetToggled())
            {
                ActivateTask(departureTasks[departureDis], false);
            }
        }
    }

    /// <summary>
    /// With onlyDeactivate true (the default), only a false call does anything: it disables the
    /// button and clears its toggle. With false, the button is set to active, and clearing still
    /// happens when deactivating.
    /// </summary>
    private void ActivateTask(CustomButton task, bool active, bool onlyDeactivate = true)
    {
        if (!onlyDeactivate)
        {
            task.Activate(active);
            if (!active)
            {
                task.ForceActivateToggle(false);
            }
        } else
        {
            if (!active)
            {
                task.Activate(false);
                task.ForceActivateToggle(false);
            }
        }
    }

    /// <summary>
    /// With a plane open, enables every task and parameter button and shows the plane's stored
    /// selections; with none, disables them and clears all toggles.
    /// </summary>
    private void UpdateTasks()
    {
        if (currentPlaneButton != null)
        {
            ActivateTasks(true);

            foreach (KeyValuePair<Enums.ScenarioCreatorTasks, CustomButton> task in arrivalTasks)
            {
                task.Value.ForceActivateToggle(currentPlaneButton.GetSelectedTask(task.Key));
            }
            foreach (KeyValuePair<Enums.ScenarioCreatorTasks, CustomButton> task in departureTasks)
            {
                task.Value.ForceActivateToggle(currentPlaneButton.GetSelectedTask(task.Key));
            }
        }
        else
        {
            ActivateTasks(false);

            foreach (KeyValuePair<Enums.ScenarioCreatorTasks, CustomButton> task in arrivalTasks)
            {
                task.Value.ForceActivateToggle(false);
            }
            foreach (KeyValuePair<Enums.ScenarioCreatorTasks, CustomButton> task in departureTasks)
            {
                task.Value.ForceActivateToggle(false);
            }
        }
    }

    /// <summary>
    /// With no plane open, shows zero fuel and the minimum luggage count as placeholders.
    /// </summary>
    private void UpdateParameters()
    {
        if (currentPlaneButton != null)
        {
            foreach (KeyValuePair<Enums.ScenarioCreatorTaskParameters, CustomButton> task in parameterTasks)
            {
                task.Value.SetButtonText(currentPlaneButton.GetParameter(task.Key));
            }
        }
        else
        {
            parameterTasks[Enums.ScenarioCreatorTaskParameters.FuelLevel].SetButtonText("0");
            parameterTasks[Enums.ScenarioCreatorTaskParameters.FuelToLoad].SetButtonText("0");
            parameterTasks[Enums.ScenarioCreatorTaskParameters.LuggageCountArrival].SetButtonText(minLuggageCount.ToString());
            parameterTasks[Enums.ScenarioCreatorTaskParameters.LuggageCountDeparture].SetButtonText(minLuggageCount.ToString());
        }
    }

    /// <summary>
    /// Enables or disables arrival, departure and parameter buttons together.
    /// </summary>
    private void ActivateTasks(bool activate)
    {
        foreach (KeyValuePair<Enums.ScenarioCreatorTasks, CustomButton> task in arrivalTasks)
        {
            task.Value.Activate(activate);
        }
        foreach (KeyValuePair<Enums.ScenarioCreatorTasks, CustomButton> task in departureTasks)
        {
            task.Value.Activate(activate);
        }
        foreach (KeyValuePair<Enums.ScenarioCreatorTaskParameters, CustomButton> task in parameterTasks)
        {
            task.Value.Activate(activate);
        }
    }

    #endregion

    /// <summary>
    /// Used while a dialog or text input is open; must be paired with UnlockInput, which
    /// re-registers the same handlers.
    /// </summary>
    public void BlockInput()
    {
        RemoveInput();
    }

    public void UnlockInput()
    {
        AddInput();
    }
}
