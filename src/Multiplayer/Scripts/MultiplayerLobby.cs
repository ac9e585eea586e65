/*
 * Drives the multiplayer lobby panel. The host picks game mode, airport, scenario and password,
 * every player sees the briefing and the member slots, and the room owner can start once at least
 * two members are present. Awake subscribes to NetworkPlayer, LobbyManager and client-connection
 * events, and OnDestroy removes the same handlers. Most of those events funnel into
 * UpdateLobbyInfo, which refreshes the start button, the choice buttons, the briefing and the
 * slots. Each choice button opens another menu panel and destroys this one, and a stopping client
 * connection leaves the lobby and returns to the previous menu after a delay.
 */
using FishNet;
using FishNet.Managing.Client;
using FishNet.Transporting;
using Steamworks;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MultiplayerLobby : InstantiatedPanel
{
    [SerializeField] private int membersMaxCount = 4;

    [SerializeField] private Button startGameButton;

    [Header("Game settings panel: ")]
    [SerializeField] private Button gameModeChoiceButton;
    [SerializeField] private Button scenarioChoiceButton;
    [SerializeField] private Button airportChoiceButton;
    [SerializeField] private Button setPasswordButton;

    [SerializeField] private TextMeshProUGUI gameModeChoiceButtonTextDesc;
    [SerializeField] private TextMeshProUGUI scenarioChoiceButtonTextDesc;
    [SerializeField] private TextMeshProUGUI airportChoiceButtonTextDesc;
    [SerializeField] private TextMeshProUGUI setPasswordButtonTextDesc;

    private string selectGameModeDefaultTextKey = "MULTIPLAYER_BUTTON_CHOOSE_GAME_MODE_DESC";
    private string selectAirportDefaultTextKey = "MULTIPLAYER_BUTTON_CHOOSE_AIRPORT_DESC";
    private string selectScenarioDefaultTextKey = "MULTIPLAYER_BUTTON_CHOOSE_SCENARIO_DESC";
    private string SetPasswordButtonDefaultTextKey = "NO";
    private string scenarioNotAvailableKey = "MULTIPLAYER_BUTTON_NOT_AVAILABLE";

    [Header("Briefing panel: ")]
    [SerializeField] private TextMeshProUGUI briefingAirport;
    [SerializeField] private TextMeshProUGUI briefingDescription;
    [SerializeField] private Image previewImage;
    [SerializeField] private Transform operationOverviewParent;
    [SerializeField] private ScrollRect briefingScrollRect;

    [Header("Players panel: ")]
    [SerializeField] private PlayerButton[] playerButtons;

    /// <summary>
    /// Set only through SetIsEnoughPlayersToStart, which also copies it into the start button's
    /// interactable state.
    /// </summary>
    private bool isEnoughPlayersToStart;

    private List<JalroRen.UI.OperationOverview> visibleOperations = new List<JalroRen.UI.OperationOverview>();
    /// <summary>
    /// Becomes non-null once the disconnect return is scheduled, so repeated Stopping events start
    /// it just once for this panel.
    /// </summary>
    private Coroutine backToPreviousMenuCoroutine;

    /// <summary>
    /// Holds the password input panel while it is open; HideInputPanel destroys it and sets this
    /// back to null.
    /// </summary>
    private InputPanel inputPanel;

    private void SetIsEnoughPlayersToStart(bool value)
    {
        isEnoughPlayersToStart = value;
        TryActivatePlayButton();
    }

    #region InstantiatedPanel Methods

    protected override void Awake()
    {
        base.Awake();
        // Dispatches any Steam callbacks queued so far before the panel starts reading lobby
        // state.
        SteamAPI.RunCallbacks();

        gameModeChoiceButtonTextDesc.text = TextManager.GetStaticText(selectGameModeDefaultTextKey);
        scenarioChoiceButtonTextDesc.text = TextManager.GetStaticText(selectScenarioDefaultTextKey);
        airportChoiceButtonTextDesc.text = TextManager.GetStaticText(selectAirportDefaultTextKey);
        setPasswordButtonTextDesc.text = TextManager.GetStaticText(SetPasswordButtonDefaultTextKey);

        // Only the server side gets working choice buttons. On a client they stay visible but are
        // non-interactable and have no click handlers.
        if (InstanceFinder.IsServer)
        {
            gameModeChoiceButton.onClick.AddListener(ChooseGameMode);
            gameModeChoiceButton.interactable = true;

            scenarioChoiceButton.onClick.AddListener(ChooseScenario);
            scenarioChoiceButton.interactable = true;

            airportChoiceButton.onClick.AddListener(ChooseAirport);
            airportChoiceButton.interactable = true;

            setPasswordButton.onClick.AddListener(CreateSetPasswordPanel);
            setPasswordButton.interactable = true;
        }
        else
        {
            gameModeChoiceButton.interactable = false;
            scenarioChoiceButton.interactable = false;
            airportChoiceButton.interactable = false;
            setPasswordButton.interactable = false;
        }

        startGameButton.onClick.AddListener(PlayGame);
        // The start button starts hidden. UpdateStartButton shows it only for the room owner, and
        // TryActivatePlayButton decides whether it can be pressed.
        startGameButton.gameObject.SetActive(false);

        NetworkPlayer.ClientOnInfoUpdate += UpdateLobbyInfo;

        InstanceFinder.ClientManager.OnClientConnectionState += BackToPreviousMenuThroughClientDisconnection;

        NetworkPlayer.AuthorityOnRoomOwnerUpdate += UpdateStartButton;
        LobbyManager.ClientOnSelectedScenarioUpdate += UpdateLobbyInfo;
        LobbyManager.ClientOnSelectedGameModeUpdate += UpdateLobbyInfo;
        LobbyManager.ClientOnSelectedAirportUpdate += UpdateLobbyInfo;
        LobbyManager.ClientOnPasswordProtectedUpdate += UpdatePasswordInfo;
        // Every slot gets the same invite and kick callbacks; which controls a slot shows is
        // decided on each refresh in UpdateMembers.
        for (int i = 0; i < playerButtons.Length; i++)
            playerButtons[i].Initialize(InviteFriends, KickPlayer);

        LocalNetworkManager.GetInstance().MultiplayerEnabled = true;
        // Assigned with = rather than +=, so this panel replaces any other onLobbyDataUpdate
        // handler; OnDestroy clears it to null.
        LobbyManager.Instance.onLobbyDataUpdate = UpdateLobbyInfo;

        // The second argument also flips the scrollbar's rect layout to match the bottom-to-top
        // direction.
        briefingScrollRect.verticalScrollbar.SetDirection(Scrollbar.Direction.BottomToTop, true);
    }

    protected override void OnEnable()
    {
        // The settings-default input action is a shortcut for PlayGame, so it passes through the
        // same owner and member-count check as the button.
        InputManager.GetInstance().AddPerformed(Enums.Input.UiSettingsDefault, PlayGame);

        // Gives gamepad navigation a starting point on the airport choice button.
        EventSystem.current.SetSelectedGameObject(airportChoiceButton.gameObject);

        // Refreshing here shows the current lobby state at once instead of waiting for the next
        // lobby event.
        UpdateLobbyInfo();
        UpdatePasswordInfo();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        NetworkPlayer.ClientOnInfoUpdate -= UpdateLobbyInfo;

        InstanceFinder.ClientManager.OnClientConnectionState -= BackToPreviousMenuThroughClientDisconnection;


        NetworkPlayer.AuthorityOnRoomOwnerUpdate -= UpdateStartButton;
        LobbyManager.ClientOnSelectedScenarioUpdate -= UpdateLobbyInfo;
        LobbyManager.ClientOnSelectedGameModeUpdate -= UpdateLobbyInfo;
        LobbyManager.ClientOnSelectedAirportUpdate -= UpdateLobbyInfo;
        LobbyManager.ClientOnPasswordProtectedUpdate -= UpdatePasswordInfo;
        InputManager.GetInstance().RemovePerformed(Enums.Input.UiSettingsDefault, PlayGame);

        LobbyManager.Instance.onLobbyDataUpdate = null;

        for (int i = 0; i < playerButtons.Length; i++) playerButtons[i].Deinitialize();
        setPasswordButton.onClick.RemoveAllListeners();
    }
    #endregion

    #region Multiplayer Methods
    /// <summary>
    /// Opens the scenario panel for the lobby's current airport and destroys this panel; the
    /// selections are read back from LobbyManager rather than kept here.
    /// </summary>
    private void ChooseScenario()
    {
        AirportSO airportSO = MainMenu.GetInstance().GetAirportSO(LobbyManager.Instance.GetAirportType());
        MenuPanelManager.GetInstance().OpenScenarioPanel(airportSO, true);
        Destroy(gameObject);
    }

    private void ChooseGameMode()
    {
        MenuPanelManager.GetInstance().OpenNewPanel(Enums.MenuPanelInstance.GameMode, true);
        Destroy(gameObject);
    }

    private void ChooseAirport()
    {
        Enums.GameMode gameMode = LobbyManager.Instance.GetGameMode();
        // Airport choice opens the selection list that matches the current mode: scenario airports
        // for Scenario, free-play airports for FreePlay.
        switch (gameMode)
        {
            case Enums.GameMode.Scenario:
                MenuPanelManager.GetInstance().OpenNewPanel(Enums.MenuPanelInstance.ScenarioSelection, true);
                break;
            case Enums.GameMode.FreePlay:
                MenuPanelManager.GetInstance().OpenNewPanel(Enums.MenuPanelInstance.FreePlaySelection, true);
                break;
        }
        Destroy(gameObject);
    }

    private void PlayGame(UnityEngine.InputSystem.InputAction.CallbackContext context)
    {
        PlayGame();
    }

    private void PlayGame()
    {
        // The start request is sent only when the button is shown (this client owns the room) and
        // interactable (at least two members), whichever way PlayGame was triggered.
        if (startGameButton.gameObject.activeSelf && startGameButton.interactable)
            LocalNetworkManager.GetInstance().GetOwnedPlayer().ServerRpcStartGame();
    }

    /// <summary>
    /// Fills slots in member order, so slot i shows member i. A slot gets a kick button only when
    /// this instance is the server and the member is not the locally owned player, and the
    /// remaining slots become invite slots. For example, 3 members and 4 slots give three player
    /// entries, one invite slot and a start-ready flag of true.
    /// </summary>
    private void UpdateMembers(List<NetworkPlayer> lobbyMembers)
    {
        for (int i = 0; i < lobbyMembers.Count; i++)
        {
            NetworkPlayer lobbyMember = lobbyMembers[i];
            bool showKickButton = InstanceFinder.IsServer == true && lobbyMember.IsOwner == false;
            playerButtons[i].SetPlayer(lobbyMember, showKickButton);
        }

        for (int i = lobbyMembers.Count; i < playerButtons.Length; i++)
            playerButtons[i].SetEmpty();

        SetIsEnoughPlayersToStart(lobbyMembers.Count >= 2);
    }

    /// <summary>
    /// Builds the briefing text and the operation overview list from the lobby's mode, airport and
    /// scenario text, then sets the airport name and preview image from the airport asset.
    /// </summary>
    private void UpdateBriefing()
    {
        string missionText = "";

        Enums.GameMode gameMode = LobbyManager.Instance.GetGameMode();
        string scenarioText = LobbyManager.Instance.GetScenarioText();
        EAirportType airportType = LobbyManager.Instance.GetAirportType();

        if (gameMode == Enums.GameMode.Scenario)
        {
            // Scenario text is read as key|value lines. Windows line endings are turned into plain
            // newlines first so values carry no stray carriage return. Lines without a '|' are
            // skipped, columns past the second are ignored, and each key must appear once because
            // Dictionary.Add throws on a repeat.
            string[] scenarioLines = LobbyManager.Instance.GetScenarioText().Replace("\r\n", "\n").Split('\n');
            Dictionary<string, string> scenarioDict = new Dictionary<string, string>();
            foreach (string line in scenarioLines)
            {
                string[] cols = line.Split("|");
                if (cols.Length > 1)
                    scenarioDict.Add(cols[0], cols[1]);
            }

            if (scenarioDict.Count != 0)
            {
                string scenarioName = LobbyManager.Instance.GetSelectedScenarioName() + "\n";
                // The localized name key is "ScenarioName" followed by the current language's enum
                // name; without it, the selected scenario name is used.
                if (scenarioDict.ContainsKey("ScenarioName" + TextManager.GetCurrentLanguage().ToString()))
                {
                    scenarioName = scenarioDict["ScenarioName" + TextManager.GetCurrentLanguage().ToString()] + "\n";
                }

                string scenarioDescription = "";
                if (scenarioDict.ContainsKey("ScenarioDescrption"))
                {
                    scenarioDescription = scenarioDict["ScenarioDescrption"] + "\n";
                }
                // A language-specific description overrides the generic one when both exist.
                if (scenarioDict.ContainsKey("ScenarioDescrption" + TextManager.GetCurrentLanguage().ToString()))
                {
                    scenarioDescription = scenarioDict["ScenarioDescrption" + TextManager.GetCurrentLanguage().ToString()] + "\n";
                }

                string weatherPreset = "";
                if (scenarioDict.ContainsKey("WeatherPreset"))
                {
                    weatherPreset = scenarioDict["WeatherPreset"] + "\n";
                }

                string aircraftNames = "";
                if (scenarioDict.ContainsKey("PlayerOperationsCount"))
                {
                    aircraftNames = "Aircrafts: " + scenarioDict["PlayerOperationsCount"] + "\n";
                }

                // The parts join in a fixed order (name, description, weather, operation count),
                // each ending in a newline, and a missing entry adds nothing. For example, with
                // only WeatherPreset|Rain present, the text is the selected name line followed by
                // "Rain".
                missionText = scenarioName + scenarioDescription + weatherPreset + aircraftNames;

                // Old overviews are destroyed before new ones are made, so the list never mixes
                // entries from an earlier scenario.
                DeinitOperationView();
                InitOperationView(scenarioDict);
            }
        }
        else
        {
            // Outside Scenario mode, the briefing is just the mode and airport enum names on two
            // lines, and no operation overviews remain.
            missionText = gameMode.ToString() + "\n" + airportType.ToString();
            DeinitOperationView();
        }

        AirportSO airportSO = MainMenu.GetInstance().GetAirportSO(airportType);

        previewImage.sprite = airportSO.Image;

        briefingAirport.text = airportSO.AirportName;

        briefingDescription.text = missionText;
    }
    private void DeinitOperationView()
    {
        if (visibleOperations.Count > 0)
        {
            foreach(JalroRen.UI.OperationOverview operationOverview in visibleOperations)
            {
                EntityManager.GetInstance().DestroyObject(operationOverview.gameObject);
            }
            visibleOperations.Clear();
        }
    }
    private void InitOperationView(Dictionary<string, string> scenarioDict)
    {
        uint operationsCount = 0;
        // A missing or unparsable PlayerOperationsCount leaves the count at zero, since
        // uint.TryParse writes zero on failure. A value of "3" creates overviews for operations 0,
        // 1 and 2.
        if (scenarioDict.TryGetValue("PlayerOperationsCount", out string operationsCountText))
            uint.TryParse(operationsCountText, out operationsCount);
        for (uint i = 0; i < operationsCount; i++)
        {
            // Only objects that carry an OperationOverview component are initialized and tracked
            // for later cleanup.
            if (EntityManager.GetInstance().CreateObject(Enums.Prefab.OperationOverview, operationOverviewParent).TryGetComponent<JalroRen.UI.OperationOverview>(out var operationOverview))
            {
                operationOverview.InitializeTasks(
                    JalroRen.Scenarios.ScenarioSystem.GetPlaneCode(scenarioDict, i),
                    JalroRen.Scenarios.ScenarioSystem.GetOperationTasks(scenarioDict, i));
                visibleOperations.Add(operationOverview);
            }
        }
    }

    /// <summary>
    /// In FreePlay the scenario button is disabled and labeled not available. Otherwise it shows
    /// the selected scenario name, replaced by the translated name when scenario data for that
    /// airport and name is found.
    /// </summary>
    private void UpdateButtons()
    {
        if (LobbyManager.Instance.GetGameMode() == Enums.GameMode.FreePlay)
        {
            scenarioChoiceButton.interactable = false;
            scenarioChoiceButtonTextDesc.text = TextManager.GetStaticText(scenarioNotAvailableKey);
        }
        else
        {
            scenarioChoiceButton.interactable = true;
            scenarioChoiceButtonTextDesc.text = LobbyManager.Instance.GetSelectedScenarioName();

            ScenerioData scnearioData = MainMenu.GetInstance().GetScenarioData(LobbyManager.Instance.GetAirportType(), LobbyManager.Instance.GetSelectedScenarioName());
            if (scnearioData != null)
            {
                scenarioChoiceButtonTextDesc.text = scnearioData.GetNameTranslation();
            }
        }

        // Mode and airport show raw enum names, not translated text.
        gameModeChoiceButtonTextDesc.text = LobbyManager.Instance.GetGameMode().ToString();
        airportChoiceButtonTextDesc.text = LobbyManager.Instance.GetAirportType().ToString();
    }

    [ContextMenu(nameof(UpdateLobbyInfo_Test))]
    public void UpdateLobbyInfo_Test() { UpdateLobbyInfo(); }

    /// <summary>
    /// Central refresh for lobby events. It sets start button visibility from room ownership
    /// (skipped while no owned player exists), then refreshes the choice buttons, the briefing and
    /// the member slots through LobbyManager's callback, and finally sets the start button's
    /// interactable state.
    /// </summary>
    private void UpdateLobbyInfo()
    {
        NetworkPlayer networkPlayer = LocalNetworkManager.GetInstance().GetOwnedPlayer();
        if (networkPlayer != null)
        {
            UpdateStartButton(networkPlayer.GetIsRoomOwner());
        }

        UpdateButtons();

        UpdateBriefing();

        LobbyManager.Instance.RefreshLobbyMembers(UpdateMembers);

        TryActivatePlayButton();
    }

    private void UpdatePasswordInfo()
    {
        // Shows the password flag as the translated YES or NO text.
        setPasswordButtonTextDesc.text = TextManager.GetStaticText(LobbyManager.Instance.GetPasswordProtected() == true ? "YES" : "NO");
    }


    /// <summary>
    /// Locks this panel while the input panel is open. OK sends the first input field to
    /// ConfirmPassword and No just closes; both paths end in HideInputPanel, which unlocks the
    /// panel.
    /// </summary>
    private void CreateSetPasswordPanel()
    {
        ToggleInteractionWithPanel(false);

        inputPanel = EntityManager.GetInstance().CreateObject(Enums.Prefab.InputPanel).GetComponent<InputPanel>();

        inputPanel.InitYesButton(ConfirmPassword, TextManager.GetStaticText("MM_BUTTON_OK"));
        inputPanel.InitNoButton(HideInputPanel, TextManager.GetStaticText("MM_BUTTON_NO"));
        inputPanel.SetTitle(TextManager.GetStaticText("INPUT_PANEL_TITLE_SET_PASSWORD"));

        inputPanel.Init(null);
    }

    private void ConfirmPassword(InputPanel.InputData inputData)
    {
        string text = inputData.First;
        LobbyManager.Instance.SetLobbyPassword(text);

        HideInputPanel();
    }

    private void HideInputPanel()
    {
        EntityManager.GetInstance().DestroyObject(inputPanel.gameObject);
        inputPanel = null;
        ToggleInteractionWithPanel(true);
    }


    private void BackToPreviousMenuThroughClientDisconnection(ClientConnectionStateArgs args)
    {
        // Only the Stopping state is handled: the lobby is left at once, and the return to the
        // previous menu waits two seconds.
        if (args.ConnectionState == FishNet.Transporting.LocalConnectionState.Stopping)
        {
            LobbyManager.Instance.LeaveLobby();

            if (backToPreviousMenuCoroutine == null)
            {
                backToPreviousMenuCoroutine = StartCoroutine(BackToPreviousMenuCoroutine(2.0f));
            }
        }
    }

    private IEnumerator BackToPreviousMenuCoroutine(float time)
    {
        yield return new WaitForSeconds(time);
        // Calls the base version directly, skipping this class's override, which only leaves the
        // lobby and disables multiplayer.
        base.BackToPreviousMenu();
    }

    private void UpdateStartButton(bool isRoomOwner)
    {
        startGameButton.gameObject.SetActive(isRoomOwner);
    }

    private void TryActivatePlayButton()
    {
        startGameButton.interactable = isEnoughPlayersToStart;
    }

    /// <summary>
    /// Replaces the base back behaviour with lobby cleanup: leave the lobby and turn off the
    /// multiplayer flag that Awake turned on.
    /// </summary>
    protected override void BackToPreviousMenu()
    {
        LobbyManager.Instance.LeaveLobby();

        LocalNetworkManager.GetInstance().MultiplayerEnabled = false;
    }

    private void InviteFriends()
    {
        // This will activate the invite menu.
        SteamFriends.ActivateGameOverlay("friends");
    }

    private void KickPlayer(NetworkPlayer player)
    {
        LobbyManager.Instance.KickPlayer(player);
    }

    #endregion
}
