/*
 * Drives a menu panel that lists the airports from the serialized airports array and, for the
 * chosen airport, the .txt files in its Scenario and Challenge folders under the streaming assets
 * Scenarios directory. Button navigation is wired by hand: each list is chained up and down, and
 * every airport's Right target is the first button of the tab currently shown. Picking a file
 * reveals Edit and Delete; Edit and Create open the scenario creator panel and destroy this one,
 * while Delete asks for confirmation, removes the file and rebuilds the lists. Input handlers are
 * registered in Awake and removed on destroy or while the confirmation panel is open.
 */
using System.Collections.Generic;
using JalroRen.UI;
using System.IO;
using static Enums;
using UnityEngine;
using ToggleState = BasicToggle.ToggleState;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.InputSystem;

public class ScenarioEditorPanel : InstantiatedPanel, ICustomPanel
{
    [SerializeField] private ScenarioPanelBoardButton scenariosBoard;
    [SerializeField] private ScenarioPanelBoardButton challengeBoard;
    [SerializeField] private GameObject scenarioTab;
    [SerializeField] private GameObject challengeTab;
    [SerializeField] private AirportSO[] airports;
    [SerializeField] private Transform airportsHolder;
    [SerializeField] private Transform scenarioHolder;
    [SerializeField] private Transform challengeHolder;
    [SerializeField] private ScrollRectExtension scrollRectScenario;
    [SerializeField] private ScrollRectExtension scrollRectChallenge;
    [SerializeField] private ScrollbarExtension scrollbarScenario;
    [SerializeField] private ScrollbarExtension scrollbarChallenge;
    [SerializeField] private CustomButton customBack;
    [SerializeField] private CustomButton customEdit;
    [SerializeField] private CustomButton customDelete;
    [SerializeField] private CustomButton customCreate;

    /// <summary>
    /// Airport whose files are listed; reused to rebuild the lists after a delete and passed to the
    /// creator panel.
    /// </summary>
    private AirportSO currentAirportSO;
    private List<CustomButton> airportButtons;
    private List<CustomButton> challengeButtons;
    private List<CustomButton> scenarioButtons;

    private CustomButton currentSelectedAirport;
    private CustomButton currentSelectedScenario;
    /// <summary>
    /// Button that keyboard or gamepad input acts on; SelectButton calls its action and Move starts
    /// from it.
    /// </summary>
    private CustomButton currentHighlightedButton;

    /// <summary>
    /// Running scroll-to-item coroutine, kept so a new highlight can stop it before starting
    /// another.
    /// </summary>
    private Coroutine scrollCoroutine;


    protected override void Awake()
    {
        canvasGroup = this.GetComponent<CanvasGroup>();
        airportButtons = new List<CustomButton>();
        scenarioButtons = new List<CustomButton>();
        challengeButtons = new List<CustomButton>();

        // Both the start and the end of a scrollbar drag clear the EventSystem selection.
        scrollbarScenario.SetOnEndDrag(ScrollRectOnEndDrag);
        scrollbarScenario.SetOnBeginDrag(ScrollRectOnEndDrag);
        scrollbarChallenge.SetOnEndDrag(ScrollRectOnEndDrag);
        scrollbarChallenge.SetOnBeginDrag(ScrollRectOnEndDrag);


        scenariosBoard.OnClicked += ScenariosTabClicked;
        challengeBoard.OnClicked += ChallengeTabClicked;

        // Each new airport button links Up to the previous one and the previous one links Down to
        // it, forming a vertical chain in array order.
        foreach (AirportSO airportSO in airports)
        {
            CustomButton customButton = EntityManager.GetInstance().CreateObject(Prefab.ScenarioEditorAirport, airportsHolder.transform).GetComponent<CustomButton>();
            customButton.Init(AirportClicked, airportSO);
            customButton.SetButtonText(airportSO.AirportName);
            customButton.SetMoveAction(ButtonMoved);

            if (airportButtons.Count != 0)
            {
                customButton.SetNavigation(Direction.Up, airportButtons[airportButtons.Count - 1]);
                airportButtons[airportButtons.Count - 1].SetNavigation(Direction.Down, customButton);
            }

            airportButtons.Add(customButton);
        }

        // Wraps Up from the first airport to the last; needs at least one airport, as index 0 is
        // read here and below.
        airportButtons[0].SetNavigation(Direction.Up, airportButtons[airportButtons.Count - 1]);



        customBack.Init(BackToPreviousMenu, null);
        customEdit.Init(EditClicked, null);
        customDelete.Init(DeleteClicked, null);
        customCreate.Init(CreateClicked, null);

        // Edit and Delete stay hidden until a scenario or challenge button is selected.
        customEdit.gameObject.SetActive(false);
        customDelete.gameObject.SetActive(false);

        // Order matters: the first airport is highlighted and input registered, then its action
        // builds both file lists, and only then does ScenariosTabClicked show the scenario tab and
        // point the airports' Right navigation at the freshly built first scenario button.
        ChangeCurrentHighlightedObject(airportButtons[0]);
        AddInput();

        airportButtons[0].CallAction();
        ScenariosTabClicked();
    }

    private void OnDestroy()
    {
        RemoveInput();
    }

    private void AddInput()
    {
        InputManager inputManager = InputManager.GetInstance();
        inputManager.AddPerformed(Enums.Input.UiLeftCategory, ShowScenarios);
        inputManager.AddPerformed(Enums.Input.UiRightCategory, ShowChallenges);
        inputManager.AddPerformed(Enums.Input.UINavigate, Move);
        inputManager.AddPerformed(Enums.Input.UISelect, SelectButton);
        inputManager.AddPerformed(Enums.Input.UiBack, BackToPreviousMenu);
        inputManager.AddPerformed(Enums.Input.UIEdit, EditClicked);
        inputManager.AddPerformed(Enums.Input.UICreate, CreateClicked);
        inputManager.AddPerformed(Enums.Input.UiRightSecondaryCategory, DeleteClicked);
    }

    private void RemoveInput()
    {
        InputManager inputManager = InputManager.GetInstance();
        inputManager.RemovePerformed(Enums.Input.UiLeftCategory, ShowScenarios);
        inputManager.RemovePerformed(Enums.Input.UiRightCategory, ShowChallenges);
        inputManager.RemovePerformed(Enums.Input.UINavigate, Move);
        inputManager.RemovePerformed(Enums.Input.UISelect, SelectButton);
        inputManager.RemovePerformed(Enums.Input.UiBack, BackToPreviousMenu);
        inputManager.RemovePerformed(Enums.Input.UIEdit, EditClicked);
        inputManager.RemovePerformed(Enums.Input.UICreate, CreateClicked);
        inputManager.RemovePerformed(Enums.Input.UiRightSecondaryCategory, DeleteClicked);
    }

    /// <summary>
    /// Move-action callback given to every button; records that button as highlighted so later
    /// Select and Navigate input start from it.
    /// </summary>
    private void ButtonMoved(CustomButton customButton)
    {
        currentHighlightedButton = customButton;
    }

    private void AirportClicked(CustomButton customButton, object objectAction)
    {
        // Clears the scenario selection before the lists are rebuilt, since the selected button is
        // among those destroyed, and hides Edit and Delete.
        ChangeCurrentSelectedScenario(null);

        ChangeScenarios(objectAction as AirportSO);

        currentSelectedAirport?.Deselect();
        currentSelectedAirport = customButton;
        currentSelectedAirport.Selected();
    }

    private void SelectButton(InputAction.CallbackContext context)
    {
        currentHighlightedButton.CallAction();
    }

    /// <summary>
    /// Rebuilds both file lists for airportSO and records it as currentAirportSO for later delete
    /// refreshes and for the creator panel.
    /// </summary>
    private void ChangeScenarios(AirportSO airportSO)
    {
        currentAirportSO = airportSO;
        List<ScenerioData> scenerioDatas = MainMenu.GetInstance().AirportSceneriosDic[airportSO.AirportType];

        string scenarioPath;
        string challengePath;

        // Old buttons are removed from the scene with Destroy and dropped from their list, so the
        // chaining below starts from an empty list.
        foreach (Transform child in scenarioHolder)
        {
            GameObject.Destroy(child.gameObject);
        }
        scenarioButtons.Clear();

        foreach (Transform child in challengeHolder)
        {
            GameObject.Destroy(child.gameObject);
        }
        challengeButtons.Clear();

        // Folders resolve to streaming assets/Scenarios/<AirportName>/Scenario and /Challenge and
        // are created when missing, so GetFiles below always has a directory to read.
        string storageDirectory = Path.Combine(Application.streamingAssetsPath, "Scenarios");
        string airportDirectory = Path.Combine(storageDirectory, airportSO.AirportName);
        scenarioPath = Path.Combine(airportDirectory, "Scenario");
        challengePath = Path.Combine(airportDirectory, "Challenge");

        if (!Directory.Exists(scenarioPath))
            Directory.CreateDirectory(scenarioPath);

        if (!Directory.Exists(challengePath))
            Directory.CreateDirectory(challengePath);

        var info = new DirectoryInfo(scenarioPath);
        var fileInfo = info.GetFiles("*.txt");
        foreach (var file in fileInfo)
        {
            CustomButton customButton = EntityManager.GetInstance().CreateObject(Prefab.ScenarioEditorScenario, scenarioHolder).GetComponent<CustomButton>();
            // The button's object action is the file's full path, which EditScenario and
            // DeleteConfirm read back; its label drops the extension, so Storm.txt shows as Storm.
            customButton.Init(ScenarioClicked, file.FullName);

            if (scenarioButtons.Count != 0)
            {
                customButton.SetNavigation(Direction.Up, scenarioButtons[scenarioButtons.Count - 1]);
                scenarioButtons[scenarioButtons.Count - 1].SetNavigation(Direction.Down, customButton);
            }

            scenarioButtons.Add(customButton);
            customButton.SetMoveAction(ButtonMoved);
            customButton.SetButtonText(file.Name.Replace(".txt", ""));
            // Left from any list entry goes to the first airport button.
            customButton.SetNavigation(Direction.Left, airportButtons[0]);
        }

        info = new DirectoryInfo(challengePath);
        fileInfo = info.GetFiles("*.txt");
        foreach (var file in fileInfo)
        {
            CustomButton customButton = EntityManager.GetInstance().CreateObject(Prefab.ScenarioEditorScenario, challengeHolder).GetComponent<CustomButton>();
            customButton.Init(ScenarioClicked, file.FullName);

            if (challengeButtons.Count != 0)
            {
                customButton.SetNavigation(Direction.Up, challengeButtons[challengeButtons.Count - 1]);
                challengeButtons[challengeButtons.Count - 1].SetNavigation(Direction.Down, customButton);
            }

            challengeButtons.Add(customButton);
            customButton.SetMoveAction(ButtonMoved);
            customButton.SetButtonText(file.Name.Replace(".txt", ""));
            customButton.SetNavigation(Direction.Left, airportButtons[0]);
        }

        // Airports point Right at the first button of whichever tab is visible, or at null when
        // that list is empty.
        if (scenarioTab.activeSelf)
        {
            UpdateAirportNavigation(scenarioButtons.Count != 0 ? scenarioButtons[0] : null);
        }
        else
        {
            UpdateAirportNavigation(challengeButtons.Count != 0 ? challengeButtons[0] : null);
        }
    }

    private void ScenarioClicked(CustomButton customButton, object objectAction)
    {
        ChangeCurrentSelectedScenario(customButton);
    }

    /// <summary>
    /// Single place that swaps the selected scenario: the old one is deselected, and Edit and
    /// Delete are shown only while a button is selected.
    /// </summary>
    private void ChangeCurrentSelectedScenario(CustomButton customButton)
    {
        if (currentSelectedScenario != null)
        {
            currentSelectedScenario.Deselect();
        }

        currentSelectedScenario = customButton;

        if (customButton == null)
        {
            customEdit.gameObject.SetActive(false);
            customDelete.gameObject.SetActive(false);
        }
        else
        {
            currentSelectedScenario.Selected();
            customEdit.gameObject.SetActive(true);
            customDelete.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Shows the scenario list, marks its header selected, retargets airport Right navigation to
    /// that list and clears any selection carried over from the other tab.
    /// </summary>
    private void ScenariosTabClicked()
    {
        challengeTab.SetActive(false);
        scenarioTab.SetActive(true);
        challengeBoard.SetColor(ToggleState.neutral);
        scenariosBoard.SetColor(ToggleState.selected);
        
        UpdateAirportNavigation(scenarioButtons.Count != 0 ? scenarioButtons[0] : null);

        ChangeCurrentSelectedScenario(null);
    }

    /// <summary>
    /// Mirror of ScenariosTabClicked for the challenge list.
    /// </summary>
    private void ChallengeTabClicked()
    {
        challengeTab.SetActive(true);
        scenarioTab.SetActive(false);
        challengeBoard.SetColor(ToggleState.selected);
        scenariosBoard.SetColor(ToggleState.neutral);
        
        UpdateAirportNavigation(challengeButtons.Count != 0 ? challengeButtons[0] : null);

        ChangeCurrentSelectedScenario(null);
    }

    /// <summary>
    /// Passing null sets every airport's Right target to null.
    /// </summary>
    private void UpdateAirportNavigation(CustomButton customButton)
    {
        foreach (CustomButton airportButton in airportButtons)
        {
            airportButton.SetNavigation(Direction.Right, customButton);
        }
    }

    /// <summary>
    /// Input-system and button callbacks come in pairs of overloads that only forward to one shared
    /// method, so keys and clicks behave the same.
    /// </summary>
    private void ShowScenarios(InputAction.CallbackContext context)
    {
        ScenariosTabClicked();
    }

    private void ShowChallenges(InputAction.CallbackContext context)
    {
        ChallengeTabClicked();
    }

    private void BackToPreviousMenu(InputAction.CallbackContext context)
    {
        BackToPreviousMenu();
    }

    private void BackToPreviousMenu(CustomButton customButton, object objectAction)
    {
        BackToPreviousMenu();
    }

    private void EditClicked(InputAction.CallbackContext context)
    {
        EditScenario();
    }

    private void EditClicked(CustomButton customButton, object objectAction)
    {
        EditScenario();
    }

    /// <summary>
    /// Editing reuses the create path with the selected button's stored file path; nothing happens
    /// when no button is selected.
    /// </summary>
    private void EditScenario()
    {
        if (currentSelectedScenario == null)
        {
            return;
        }
        CreateClicked(currentSelectedScenario.GetObjectAction() as string);
    }

    private void DeleteClicked(InputAction.CallbackContext context)
    {
        DeleteScenario();
    }

    private void DeleteClicked(CustomButton customButton, object objectAction)
    {
        DeleteScenario();
    }

    private void DeleteScenario()
    {
        if (currentSelectedScenario == null)
        {
            return;
        }
        
        // The canvas group stops taking clicks and the input handlers are removed so only the
        // confirmation panel responds; both yes and no restore them.
        canvasGroup.interactable = false;
        canvasGroup.blocksRaycasts = false;
        BlockInput();

        ConfirmationPanel confirmationPanel = EntityManager.GetInstance().CreateObject(Prefab.ConfirmationPanel).GetComponent<ConfirmationPanel>();
        confirmationPanel.InitYesButton(DeleteConfirm, TextManager.GetStaticText("MM_BUTTON_YES"));
        confirmationPanel.InitNoButton(DeleteCancel, TextManager.GetStaticText("MM_BUTTON_NO"));
        // The warning text is filled in with the selected button's label.
        confirmationPanel.SetText(TextManager.GetStaticText("SCENARIO_EDITOR_DELETE_WARNING", currentSelectedScenario.GetButtonString()));
        confirmationPanel.SetTitle(TextManager.GetStaticText("CONFIRMATION_PANEL_TITLE"));
        confirmationPanel.Init(null);
    }

    /// <summary>
    /// Re-enables this panel, deletes the file at the selected button's stored path, has MainMenu
    /// reload its scenarios, then rebuilds the lists for the same airport.
    /// </summary>
    private void DeleteConfirm(object action)
    {
        canvasGroup.interactable = true;
        canvasGroup.blocksRaycasts = true;
        UnlockInput();
        
        if (currentSelectedScenario != null)
        {
            string pathToDelete = currentSelectedScenario.GetObjectAction() as string;
            File.Delete(pathToDelete);
        }

        MainMenu.GetInstance().InitializeScenarios();

        ChangeScenarios(currentAirportSO);

        // The highlighted button may be one the rebuild just destroyed, so the highlight moves
        // back to the selected airport before the selection is cleared.
        ChangeCurrentHighlightedObject(currentSelectedAirport);

        ChangeCurrentSelectedScenario(null);
    }

    private void DeleteCancel()
    {
        canvasGroup.interactable = true;
        canvasGroup.blocksRaycasts = true;
        UnlockInput();
    }

    private void CreateClicked(InputAction.CallbackContext context)
    {
        CreateClicked(null);
    }

    private void CreateClicked(CustomButton customButton, object objectAction)
    {
        CreateClicked(null);
    }

    /// <summary>
    /// Create passes null and Edit passes the selected file's path; both go on to the creator
    /// panel's Init.
    /// </summary>
    private void CreateClicked(string scenarioPath)
    {
        bool editChallenge = false;
        // Input is removed before the new panel opens, as this panel is destroyed at the end of
        // the method.
        RemoveInput();
        ScenarioCreatorPanel scenarioCreatorPanel = MenuPanelManager.GetInstance().OpenNewPanel(Enums.MenuPanelPrefab.ScenarioCreator) as ScenarioCreatorPanel;
        List<string> initList = new List<string>();
        initList.Add(TextManager.GetStaticText("SCENARIO_EDITOR"));
        // The three strings passed on are the editor title, the mode of the visible tab and the
        // airport name; editChallenge is true only when the challenge tab is showing.
        if (scenarioTab.activeSelf)
        {
            initList.Add(TextManager.GetStaticText("GAME_MODE_SCENARIO"));
            editChallenge = false;
        }
        else
        {
            initList.Add(TextManager.GetStaticText("GAME_MODE_CHALLENGE"));
            editChallenge = true;
        }
        initList.Add(currentAirportSO.AirportName);

        scenarioCreatorPanel.Init(initList, currentAirportSO, editChallenge, scenarioPath);
        Destroy(this.gameObject);
    }

    /// <summary>
    /// Only exact unit values count, checked Up, Right, Down, Left in that order, so a diagonal of
    /// (1, 1) moves Up; a move that returns null leaves the highlight where it is.
    /// </summary>
    private void Move(InputAction.CallbackContext context)
    {
        Vector2 movement = context.ReadValue<Vector2>();

        CustomButton buttonToGetHighlighted = null;

        if (movement.y == 1)
        {
            buttonToGetHighlighted = currentHighlightedButton.Move(Direction.Up);
        }
        else if (movement.x == 1)
        {
            buttonToGetHighlighted = currentHighlightedButton.Move(Direction.Right);
        }
        else if (movement.y == -1)
        {
            buttonToGetHighlighted = currentHighlightedButton.Move(Direction.Down);
        }
        else if (movement.x == -1)
        {
            buttonToGetHighlighted = currentHighlightedButton.Move(Direction.Left);
        }

        if (buttonToGetHighlighted != null)
        {
            ChangeCurrentHighlightedObject(buttonToGetHighlighted);
        }
    }
    /// <summary>
    /// Precondition: customButton is not null, as Highlight is called on it directly.
    /// </summary>
    private void ChangeCurrentHighlightedObject(CustomButton customButton)
    {
        if (currentHighlightedButton != null)
        {
            currentHighlightedButton.DeHighlight();
        }

        currentHighlightedButton = customButton;

        currentHighlightedButton.Highlight();

        // A running scroll is stopped so two coroutines never drive the view at once; the new one
        // scrolls the list holding the button, and airport buttons start no scroll.
        if (scrollCoroutine != null)
        {
            StopCoroutine(scrollCoroutine);
        }

        if (scenarioButtons.Contains(currentHighlightedButton))
        {
            scrollCoroutine = StartCoroutine(ScrollViewFocusFunctions.FocusOnItemCoroutine(scrollRectScenario, currentHighlightedButton.GetComponent<RectTransform>(), focusSpeed: 2));
        }
        else if (challengeButtons.Contains(currentHighlightedButton))
        {
            scrollCoroutine = StartCoroutine(ScrollViewFocusFunctions.FocusOnItemCoroutine(scrollRectChallenge, currentHighlightedButton.GetComponent<RectTransform>(), focusSpeed: 2));
        }
    }


    private void ScrollRectOnEndDrag()
    {
        EventSystem.current.SetSelectedGameObject(null);
    }

    /// <summary>
    /// DeleteScenario and its confirm and cancel paths use this pair: UnlockInput re-adds every
    /// input handler and BlockInput removes them.
    /// </summary>
    public void UnlockInput()
    {
        AddInput();
    }

    public void BlockInput()
    {
        RemoveInput();
    }


}
