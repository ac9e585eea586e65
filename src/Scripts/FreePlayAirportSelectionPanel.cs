/*
 * Shows one button per configured airport and handles a click in one of two ways. In multiplayer
 * it stores the airport in the lobby and closes the sub-panel branch; otherwise it asks for
 * confirmation and then starts free play with the airport's free-play scenario lines. Buttons are
 * pooled: Awake collects the existing children, and each OnEnable reuses them in order,
 * instantiating more only when there are more airports than buttons.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

public class FreePlayAirportSelectionPanel : MainMenuPanel
{
    [SerializeField]
    private AirportSO[] airportsData = null;
    [SerializeField]
    private AirportButton airportButtonPrefab = null;

    [SerializeField]
    private CanvasGroup canvasGroup = null;

    [SerializeField]
    private List<AirportSceneReferences> airportSceneReferences;

    /// <summary>
    /// used for expanding
    /// We don't want to create after every time this panel is opened
    /// </summary>
    private List<AirportButton> allAirportButtons;
    private List<AirportButton> currentAirportButtons = new List<AirportButton>();

    private ConfirmationPanel confirmationPanel;
    /// <summary>
    /// The object to reselect when the confirmation is dismissed, set from outside through
    /// SetCurrentSelected.
    /// </summary>
    private GameObject currentSelected;

    public void SetCurrentSelected(GameObject currentSelected)
    {
        this.currentSelected = currentSelected;
    }

    protected override void Awake()
    {
        base.Awake();
        // Inactive children are included so buttons hidden in the scene still join the pool.
        allAirportButtons = new List<AirportButton>(GetComponentsInChildren<AirportButton>(true));
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        //first disable and clear all, then enable assigned ones to panel
        allAirportButtons.ForEach(obj => obj.gameObject.SetActive(false));
        currentAirportButtons.ForEach(obj => obj.gameObject.SetActive(false));
        currentAirportButtons.Clear();

        for (int i = 0; i < airportsData.Length; i++)
        {
            if (i >= allAirportButtons.Count)
            {
                // A new button goes under the previous button's parent, so at least one
                // AirportButton must already be a child.
                AirportButton button = Instantiate(airportButtonPrefab, allAirportButtons[i-1].transform.parent);
                allAirportButtons.Add(button);
            }
            currentAirportButtons.Add(allAirportButtons[i]);
            // Button i is bound to airport i on every open, so reordering airportsData reorders
            // the buttons.
            allAirportButtons[i].Init(airportsData[i], AirportClicked);
        }
    }

    protected override void Back(InputAction.CallbackContext context)
    {
        // While a confirmation is open, Back acts as its No button instead of leaving the panel.
        if (confirmationPanel != null)
        {
            confirmationPanel.CallNoAction();
            return;
        }

        if (backButton != null && inited)
            backButton.onClick?.Invoke();
    }

    private void AirportClicked(AirportSO data)
    {
        if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
        {
            OnChooseClick(data.AirportType);
            return;
        }

        // Single-player path: the panel is locked and auto-scroll is stopped until
        // BackFreePlayAirport undoes both. The airport goes into the confirmation's Init, and
        // OpenFreePlayAirport casts its object argument back to AirportSO.
        canvasGroup.interactable = false;
        scrollRectAutoScroll.SetStopScrolling(true);
        confirmationPanel = EntityManager.GetInstance().CreateObject(Enums.Prefab.ConfirmationPanel).GetComponent<ConfirmationPanel>();
        confirmationPanel.InitYesButton(OpenFreePlayAirport, TextManager.GetStaticText("BUTTON_PLAY"));
        confirmationPanel.InitNoButton(BackFreePlayAirport, TextManager.GetStaticText("BUTTON_BACK"));
        confirmationPanel.SetText(TextManager.GetStaticText("FREEPLAY_PLAY_WARNING", data.AirportName));
        confirmationPanel.SetTitle(TextManager.GetStaticText("CONFIRMATION_PANEL_TITLE"));

        confirmationPanel.Init(data);
    }

    private void OnChooseClick(EAirportType airportType)
    {
        LobbyManager.Instance.SetAirport(airportType);
        MenuPanelManager.GetInstance().CloseSubPanelBranch();
    }

    public void ClearAllWhiteBorders()
    {
        foreach (AirportButton button in allAirportButtons)
        {
            button.ResetWhiteBorder();
        }
    }

    private void OpenFreePlayAirport(object airportSO)
    {
        // Uses the first scene reference whose type matches. The scenario name is set to empty
        // before that airport's free-play scenario lines are passed on as an array.
        AirportSceneReferences a = GetAirport((airportSO as AirportSO).AirportType);

        JalroRen.Scenarios.ScenarioSystem.SetScenarioName("");
        ScenarioDependency.OnAssignedFileToRead.Invoke(a.GetFreePlayFakeScenario().ToArray());
    }

    private void BackFreePlayAirport()
    {
        confirmationPanel = null;
        EventSystem.current.SetSelectedGameObject(currentSelected);
        scrollRectAutoScroll.SetStopScrolling(false);
        canvasGroup.interactable = true;
    }

    private AirportSceneReferences GetAirport(EAirportType airportType)
    {
        foreach (AirportSceneReferences sceneRef in airportSceneReferences)
        {
            if (sceneRef.GetAirportType().Equals(airportType))
                return sceneRef;
        }
        return null;
    }
}
