/*
 * Shows one airport's scenarios as a list of toggles, then starts the chosen scenario or picks it
 * for the lobby. SetUp fills the airport header and rebuilds the toggles from MainMenu's
 * per-airport list, keeping only scenarios whose challenge flag matches this panel's. It then
 * selects the first visible toggle. Two filter toggles show or hide the standard and workshop
 * groups; each change re-checks the selection, relinks up/down navigation, resizes the scroll
 * content and restores focus. The selected toggle and the difficulty are state shared by the
 * confirm path and by the star and score displays, which read PlayerPrefs keys built from scenario
 * name, airport type and difficulty.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using JalroRen.Scenarios;
using TMPro;
using UnityEngine.InputSystem;

public class ScenerioPanel : MainMenuPanel
{
    public ScenarioToggle SelectedScenerio { get; private set; }
    /// <summary>
    /// Pairs a difficulty with its button, a highlight image shown while that difficulty is chosen,
    /// and a star shown when that difficulty or a harder one has a saved result.
    /// </summary>
    [System.Serializable]
    private class DifficultyContainer
    {
        [SerializeField]
        private Enums.Difficulty difficulty;
        [SerializeField]
        private Button button;
        [SerializeField]
        private Image image;
        [SerializeField]
        private Image star;
        public Enums.Difficulty GetDifficulty()
        {
            return difficulty;
        }
        public Button GetButton()
        {
            return button;
        }
        public void TurnOn()
        {
            image.gameObject.SetActive(true);
        }
        public void TurnOff()
        {
            image.gameObject.SetActive(false);
        }

        public void CompletedStar()
        {
            star.gameObject.SetActive(true);
        }

        public void ResetStar()
        {
            star.gameObject.SetActive(false);
        }
    }
    [HeaderAttribute("Scenerio Panel")]
    [SerializeField] private Button playButton;
    [SerializeField] private TextMeshProUGUI playButtonLabel;
    [SerializeField] private GameObject scenarioSelectButtonsParent;
    [SerializeField] private ScenarioToggle scenarioSelectButtonPrefab;
    [SerializeField] private ScenerioPanelBoardData boardData;
    [SerializeField] private TextMeshProUGUI airportName;
    [SerializeField] private TextMeshProUGUI airportDescription;
    [SerializeField] private Image airportImage;

    [SerializeField] private Toggle standarToggle;
    [SerializeField] private Toggle workshopToggle;
    [SerializeField] private ScrollbarExtension scrollbar;
    [SerializeField] private TextMeshProUGUI scoreText;
    [SerializeField] private List<DifficultyContainer> difficultyContainers = new();
    [SerializeField] private bool challenge;
    /// <summary>
    /// Every instantiated toggle in list order; standardScenerios and workshopScenerios split the
    /// same objects by their workshop flag.
    /// </summary>
    private List<ScenarioToggle> allScenerioToggles;
    /// <summary>
    /// The number of rows the content's original height is taken to hold; it is fractional, so one
    /// row's height is that height divided by 8.9.
    /// </summary>
    private const float BasicContentChildrenNumber = 8.9f;
    private List<ScenarioToggle> standardScenerios = new();
    private List<ScenarioToggle> workshopScenerios = new();

    private Vector2 basicContentSizeDelta;
    private float valuePerChildren;
    private ScrollRectExtension scrollRect;
    public bool GetChallenge()
    {
        return challenge;
    }
    /// <summary>
    /// Clearing blockFocus lets Update resume scrolling toward the new highlighted object.
    /// </summary>
    public void SetHighlightedObject(RectTransform highlightedObject)
    {
        this.highlightedObject = highlightedObject;
        blockFocus = false;
    }
    protected override void Awake()
    {
        // These are subscribed first, so every CurrentScenerioChanged raise refreshes the stars
        // and the score.
        CurrentScenerioChanged += UpdateStars;
        CurrentScenerioChanged += UpdateTimeScore;
        base.Awake();
        playButton.onClick.AddListener(OnConfirmClick);
        allScenerioToggles = new List<ScenarioToggle>();
        scrollRect = GetComponentInChildren<ScrollRectExtension>(true);
        workshopToggle.onValueChanged.AddListener(OnWorkshopToggle);
        standarToggle.onValueChanged.AddListener(OnStandardToggle);
        basicContentSizeDelta = scrollRect.content.sizeDelta;
        // Example: a content height of 890 gives 100 units per row, which UpdateScrollRect adds
        // for each extra visible scenario.
        valuePerChildren = basicContentSizeDelta.y / BasicContentChildrenNumber;
        scrollbar.SetOnBeginDrag(ScrollbarOnBeginDrag);
        scrollbar.SetOnEndDrag(ScrollbarOnEndDrag);
        // The wheel input is added here and removed in OnDestroy, so it lasts for the object's
        // lifetime; the category inputs come and go with Init, Open, Close and Deinit.
        InputManager.GetInstance().AddPerformed(Enums.Input.UiScrollWheel, Scroll);
        // A difficulty other than Easy, Medium or Hard gets no click listener.
        foreach (var item in difficultyContainers)
        {
            switch (item.GetDifficulty())
            {
                case Enums.Difficulty.Easy:
                    item.GetButton().onClick.AddListener(EasyButtonClicked);
                    break;
                case Enums.Difficulty.Medium:
                    item.GetButton().onClick.AddListener(MediumButtonClicked);
                    break;
                case Enums.Difficulty.Hard:
                    item.GetButton().onClick.AddListener(HardButtonClicked);
                    break;
            }
        }
    }
    private void Update()
    {
        // Each frame the view follows the highlighted item until the wheel or a scrollbar drag
        // sets blockFocus.
        if (highlightedObject != null && !blockFocus)
        {
            ScrollViewFocusFunctions.FocusOnItemMove(scrollRect, highlightedObject, 2);
        }
    }
    private void OnDestroy()
    {
        InputManager.GetInstance().RemovePerformed(Enums.Input.UiScrollWheel, Scroll);
    }
    private void Scroll(InputAction.CallbackContext context)
    {
        Vector2 readValue = context.ReadValue<Vector2>();
        if (readValue != Vector2.zero)
        {
            // Wheel y is scaled by 1/1000 into the normalised position: y = 120 moves the view by
            // 0.12, clamped to 0..1.
            scrollRect.verticalNormalizedPosition = System.Math.Clamp(scrollRect.verticalNormalizedPosition + (readValue.y / 1000), 0, 1);
            blockFocus = true;
        }
    }
    public override void Deinit()
    {
        // The selected toggle is switched off before base.Deinit hides the panel.
        SelectedScenerio?.BasicToggle.ForceToggleState(false, false);
        base.Deinit();
        ResetAllColor();
        RemoveInput();
        if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
        {
            backButton.onClick.RemoveListener(BackToMultiplayerLobby);
        }
    }
    public override void Init()
    {
        base.Init();
        AddInput();
        // This re-checks the current selection against the filters as they stand when the panel
        // opens.
        UpdateScenerios();
        boardData.SelectBriefing();
        playButtonLabel.text = TextManager.GetStaticText(LocalNetworkManager.GetInstance().MultiplayerEnabled ? Enums.ButtonStaticText.BUTTON_CHOOSE.ToString() : Enums.ButtonStaticText.BUTTON_PLAY.ToString());
        // Challenge mode always opens on Medium; the container lookup there tolerates a missing
        // Medium entry.
        if (challenge)
        {
            MediumButtonClicked();
        }
        // This drops the Deinit listener that base.Init added, so in multiplayer the back button
        // closes the sub-panel branch instead of running Deinit.
        if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
        {
            backButton.onClick.RemoveAllListeners();
            backButton.onClick.AddListener(BackToMultiplayerLobby);
        }
    }

    private void BackToMultiplayerLobby()
    {
        MenuPanelManager.GetInstance().CloseSubPanelBranch();
    }

    internal override void Open()
    {
        base.Open();
        AddInput();
    }

    internal override void Close()
    {
        base.Close();
        RemoveInput();
    }
    private void AddInput()
    {
        var inputManager = InputManager.GetInstance();
        inputManager.AddPerformed(Enums.Input.UiLeftSecondaryCategory, ToggleStandard);
        inputManager.AddPerformed(Enums.Input.UiRightSecondaryCategory, ToggleWorkshop);
    }
    private void RemoveInput()
    {
        var inputManager = InputManager.GetInstance();
        inputManager.RemovePerformed(Enums.Input.UiLeftSecondaryCategory, ToggleStandard);
        inputManager.RemovePerformed(Enums.Input.UiRightSecondaryCategory, ToggleWorkshop);
    }
    private EAirportType eAirportType;
    private BasicToggle toggleClicked;
    /// <summary>
    /// The steps run in a fixed order: the toggles are rebuilt and filtered, the scroll content is
    /// resized and moved back to its start, and then the first visible toggle is switched on and
    /// stored as the selection.
    /// </summary>
    public void SetUp(AirportSO data)
    {
        PanelName = data.AirportName;
        airportName.text = data.AirportName;
        eAirportType = data.AirportType;
        airportDescription.text = TextManager.GetStaticText(data.DescriptionTag);
        airportImage.sprite = data.Image;
        var scenarioData = mainMenu.AirportSceneriosDic[data.AirportType];
        SetScenerios(scenarioData);
        UpdateScrollRect(true);
        var first = FindFirstActiveScenario();
        first?.BasicToggle.ForceToggleState(true, true);
        SelectedScenerio = first;
        UpdateScore();
    }
    private void SetScenerios(List<ScenerioData> scenarios)
    {
        SelectedScenerio = null;
        // UpdateStars and UpdateScore both skip a null scenario, so the old stars and score stay
        // visible until a scenario is selected.
        CurrentScenerioChanged.Invoke(SelectedScenerio);
        if (allScenerioToggles.Count > 0)
            foreach (ScenarioToggle item in allScenerioToggles)
                item.Clicked -= OnSenerioButtonClicked;
        for (int i = allScenerioToggles.Count - 1; i >= 0; i--)
        {
            // DestroyImmediate removes the old toggles at once, before their replacements are
            // created under the same parent.
            DestroyImmediate(allScenerioToggles[i].gameObject);
        }
        allScenerioToggles.Clear();
        standardScenerios.Clear();
        workshopScenerios.Clear();
        int index = 0;
        foreach (var sceneriodata in scenarios)
        {
            if (sceneriodata.GetChallenge() == challenge)
            {
                // The pool is emptied above, so this branch creates a new toggle for every
                // matching scenario.
                if (index >= allScenerioToggles.Count)
                {
                    var instantiateScenarioSelectBtn = Instantiate(scenarioSelectButtonPrefab, scenarioSelectButtonsParent.transform);
                    allScenerioToggles.Add(instantiateScenarioSelectBtn);
                }
                var scenario = allScenerioToggles[index];
                scenario.Init(sceneriodata);
                scenario.Clicked += OnSenerioButtonClicked;
                scenario.BasicToggle.SetOwner(this);
                if (sceneriodata.WorkShop)
                {
                    workshopScenerios.Add(scenario);
                }
                else
                {
                    standardScenerios.Add(scenario);
                }
                index++;
            }
        }
        // Re-applying both filters hides any group whose toggle is off and runs the selection,
        // navigation and scroll updates over the new toggles.
        OnStandardToggle(standarToggle.isOn);
        OnWorkshopToggle(workshopToggle.isOn);
    }
    private void UpdateScrollRect(bool updatePos)
    {
        // Example, with 100 units per row: 12 visible toggles add (12 − 8.9) × 100 = 310 to the
        // height; 8 or fewer keep the base height plus 0.1.
        int active = HowManyActive(standardScenerios) + HowManyActive(workshopScenerios);
        if (active <= BasicContentChildrenNumber)
        {
            Vector2 vector2;
            vector2 = basicContentSizeDelta;
            vector2.y += 0.1f;
            scrollRect.content.sizeDelta = vector2;
        }
        else
        {
            float substractor = active - BasicContentChildrenNumber;
            var vector2 = basicContentSizeDelta;
            vector2.y += substractor * valuePerChildren;
            scrollRect.content.sizeDelta = vector2;
        }
        // Only SetUp passes true, which moves the content back to local y 0; filter changes keep
        // the current scroll position.
        if (updatePos)
        {
            var pos = scrollRect.content.localPosition;
            pos.y = 0;
            scrollRect.content.localPosition = pos;
        }
    }
    private RectTransform highlightedObject;
    private bool blockFocus;
    private Enums.Difficulty difficulty;

    public event System.Action<ScenarioToggle> CurrentScenerioChanged = (a) => { };
    private void OnSenerioButtonClicked(ScenarioToggle scenarioSelectBtn)
    {
        // A null or disabled toggle clears the selection and raises null; the code then continues
        // and stores the argument as the selection.
        if (scenarioSelectBtn == null || !scenarioSelectBtn.enabled)
        {
            SelectedScenerio = null;
            CurrentScenerioChanged.Invoke(null);
        }
        // Clicking the toggle that is already selected confirms it; the selection is then stored
        // again and the change is raised again.
        if (SelectedScenerio != null && SelectedScenerio == scenarioSelectBtn)
        {
            OnConfirmClick();
        }
        if (SelectedScenerio != null && SelectedScenerio != scenarioSelectBtn)
        {
            SelectedScenerio.BasicToggle.ForceToggleState(false, false);
        }
        SelectedScenerio = scenarioSelectBtn;
        CurrentScenerioChanged.Invoke(SelectedScenerio);
    }

    private void OnConfirmClick()
    {
        // The category shortcuts are removed first; only OnChooseClick adds them back, and only
        // when nothing is selected.
        RemoveInput();
        UIAudio.Instance.Apply();
        if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
        {
            OnChooseClick();
            return;
        }
        OnPlayClick();
    }

    private void OnPlayClick()
    {
        if (SelectedScenerio != null)
        {
            ScenarioSystem.SetDifficulty(difficulty);
            ScenarioSystem.SetScenarioName(SelectedScenerio.Data.ScenarioName);
            ScenarioSystem.SetBaseScenarioData(SelectedScenerio.Data);
            // The scenario text is split into lines on '\n' and passed to the OnAssignedFileToRead
            // listeners.
            ScenarioDependency.OnAssignedFileToRead.Invoke(SelectedScenerio.Data.ScenarioText.Split('\n'));
        }
    }

    private void OnChooseClick()
    {
        if (SelectedScenerio == null)
        {
            AddInput();
            return;
        }
        LobbyManager.Instance.SetScenarioData(SelectedScenerio.Data.ID, SelectedScenerio.Data.ScenarioName, SelectedScenerio.Data.ScenarioText);
        MenuPanelManager.GetInstance().CloseSubPanelBranch();
    }
    private void OnWorkshopToggle(bool value)
    {
        foreach (var item in workshopScenerios)
        {
            item.gameObject.SetActive(value);
        }
        UpdateScenerios();
        ChangeButtonsDirection();
        UpdateScrollRect(false);
        ResetHighlight();
    }
    private void OnStandardToggle(bool value)
    {
        foreach (var item in standardScenerios)
        {
            item.gameObject.SetActive(value);
        }
        UpdateScenerios();
        ChangeButtonsDirection();
        UpdateScrollRect(false);
        ResetHighlight();
    }
    /// <summary>
    /// Focus goes first to the highlighted item, then to the selected toggle, and otherwise to the
    /// first visible toggle, which is switched on.
    /// </summary>
    private void ResetHighlight()
    {
        if (HowManyActive(allScenerioToggles) > 0)
        {
            if (highlightedObject != null)
            {
                EventSystem.current.SetSelectedGameObject(highlightedObject.gameObject);
            }
            else if (SelectedScenerio != null)
            {
                EventSystem.current.SetSelectedGameObject(SelectedScenerio.gameObject);
            }
            else
            {
                FindFirstActiveScenario().BasicToggle.ForceToggleState(true, false);
            }
        }
    }
    /// <summary>
    /// Links each visible toggle to the nearest visible toggle above and below it, skipping hidden
    /// ones. With toggles 0, 1 and 2 and toggle 1 hidden, 0 moves down to 2 and 2 moves up to 0.
    /// Where no visible neighbour exists, the copied navigation keeps its earlier target.
    /// </summary>
    private void ChangeButtonsDirection()
    {
        for (int i = 0; i < allScenerioToggles.Count; i++)
        {
            if (allScenerioToggles[i].gameObject.activeSelf)
            {
                var nav = allScenerioToggles[i].BasicToggle.GetToggle().navigation;
                if (i != 0)
                {
                    int j = i - 1;
                    while (j >= 0)
                    {
                        if (allScenerioToggles[j].gameObject.activeSelf)
                        {
                            nav.selectOnUp = allScenerioToggles[j].BasicToggle.GetToggle();
                            break;
                        }
                        j--;
                    }
                }
                if (i + 1 < allScenerioToggles.Count)
                {
                    int j = i + 1;
                    while (j < allScenerioToggles.Count)
                    {
                        if (allScenerioToggles[j].gameObject.activeSelf)
                        {
                            nav.selectOnDown = allScenerioToggles[j].BasicToggle.GetToggle();
                            break;
                        }
                        j++;
                    }
                }
                allScenerioToggles[i].BasicToggle.GetToggle().navigation = nav;
            }
        }
    }
    private ScenarioToggle FindFirstActiveScenario()
    {
        foreach (var item in allScenerioToggles)
        {
            if (item.gameObject.activeSelf)
            {
                return item;
            }
        }
        return null;
    }
    private void ResetAllColor()
    {
        foreach (var item in allScenerioToggles)
        {
            item.BasicToggle.SetColor(BasicToggle.ToggleState.neutral);
        }
    }
    /// <summary>
    /// If both groups are hidden, play is disabled, the selection is cleared and focus moves to the
    /// back button. If only the selected toggle is hidden, the selection moves to the first entry
    /// of the group that still has visible toggles.
    /// </summary>
    private void UpdateScenerios()
    {
        if (HowManyActive(standardScenerios) == 0)
        {
            if (HowManyActive(workshopScenerios) == 0)
            {
                playButton.interactable = false;
                SelectedScenerio?.BasicToggle.ForceToggleState(false, false);
                OnSenerioButtonClicked(null);
                EventSystem.current.SetSelectedGameObject(backButton.gameObject);
                return;
            }
            else if (SelectedScenerio != null && !SelectedScenerio.gameObject.activeSelf)
            {
                SelectedScenerio.BasicToggle.ForceToggleState(false, false);
                OnSenerioButtonClicked(workshopScenerios[0]);
                SelectedScenerio.BasicToggle.ForceToggleState(true, false);
            }
        }
        else if (SelectedScenerio != null && !SelectedScenerio.gameObject.activeSelf)
        {
            SelectedScenerio.BasicToggle.ForceToggleState(false, false);
            OnSenerioButtonClicked(standardScenerios[0]);
            SelectedScenerio.BasicToggle.ForceToggleState(true, false);
        }
        playButton.interactable = true;
    }
    private int HowManyActive(List<ScenarioToggle> scenarios)
    {
        int index = 0;
        foreach (var item in scenarios)
        {
            // activeSelf ignores the parents' state, so this counts toggles that are switched on
            // even while the panel itself is hidden.
            if (item.gameObject.activeSelf)
            {
                index++;
            }
        }
        return index;
    }

    private void ShowBriefing(InputAction.CallbackContext context)
    {
        boardData.SelectBriefing();
    }
    private void ShowLeaderboard(InputAction.CallbackContext context)
    {
        boardData.SelectLeaderboard();
    }
    private void ToggleWorkshop(InputAction.CallbackContext context)
    {
        workshopToggle.isOn = !workshopToggle.isOn;
    }
    private void ToggleStandard(InputAction.CallbackContext context)
    {
        standarToggle.isOn = !standarToggle.isOn;
    }
    private void ScrollbarOnBeginDrag()
    {
        // Dragging the scrollbar stops auto-focus and clears the scrollbar's navigation; ending
        // the drag points it back at the highlighted toggle.
        blockFocus = true;
        scrollbar.SetAllNavigation(null);
    }
    private void ScrollbarOnEndDrag()
    {
        scrollbar.SetAllNavigation(highlightedObject.GetComponent<Toggle>());
    }

    private void TurnOffAll()
    {
        foreach (var item in difficultyContainers)
        {
            item.TurnOff();
        }
    }
    private DifficultyContainer GetDifficultyContianer(Enums.Difficulty difficulty)
    {
        foreach (var item in difficultyContainers)
        {
            if (item.GetDifficulty() == difficulty)
            {
                return item;
            }
        }
        return null;
    }
    /// <summary>
    /// Each difficulty handler hides every highlight, shows the one for its difficulty, and stores
    /// that difficulty for OnPlayClick and for the score key.
    /// </summary>
    private void EasyButtonClicked()
    {
        TurnOffAll();
        GetDifficultyContianer(Enums.Difficulty.Easy).TurnOn();
        difficulty = Enums.Difficulty.Easy;
        UpdateScore();
    }
    private void MediumButtonClicked()
    {
        TurnOffAll();
        GetDifficultyContianer(Enums.Difficulty.Medium)?.TurnOn();
        difficulty = Enums.Difficulty.Medium;
        UpdateScore();
    }
    private void HardButtonClicked()
    {
        TurnOffAll();
        GetDifficultyContianer(Enums.Difficulty.Hard).TurnOn();
        difficulty = Enums.Difficulty.Hard;
        UpdateScore();
    }

    /// <summary>
    /// Walks the containers from last to first; once one has a nonzero saved value, that one and
    /// all earlier ones get a star. With Easy, Medium and Hard listed in that order and only Medium
    /// saved, Medium and Easy are starred and Hard is reset.
    /// </summary>
    public void UpdateStars(ScenarioToggle newScenario)
    {
        if (newScenario)
        {
            bool isCompleted = false;
            for (int index = difficultyContainers.Count - 1; index >= 0; index--)
            {
                if (PlayerPrefs.GetFloat(newScenario.Data.ScenarioName + eAirportType.ToString() + difficultyContainers[index].GetDifficulty().ToString(), 0) != 0)
                {
                    isCompleted = true;
                }
                if (isCompleted)
                {
                    difficultyContainers[index].CompletedStar();
                }
                else
                {
                    difficultyContainers[index].ResetStar();
                }
            }
        }
    }
    private void UpdateTimeScore(ScenarioToggle newScenario)
    {
        UpdateScore();
    }
    private void UpdateScore()
    {
        if (SelectedScenerio != null)
        {
            // Challenge mode shows the saved time for the current difficulty; the normal mode
            // shows an integer score stored under a key without the difficulty.
            if (challenge)
            {
                scoreText.text = Utility.SecondsToString(PlayerPrefs.GetFloat(SelectedScenerio.Data.ScenarioName + eAirportType.ToString() + difficulty.ToString(), 0));
            }
            else
            {
                scoreText.text = PlayerPrefs.GetInt(SelectedScenerio.Data.ScenarioName + eAirportType.ToString(), 0).ToString();
            }
        }
    }
}
