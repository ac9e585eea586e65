/*
 * Lets the player choose a game mode, with different behaviour in multiplayer. In single player
 * each mode button opens its selection panel. In multiplayer, scenario and free play store the
 * mode on the lobby and close the sub-panel branch, the challenge button is hidden, and back is
 * rewired to close the branch. Init and Deinit each read MultiplayerEnabled at the time they are
 * called.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameModePanel : MainMenuPanel
{
    [SerializeField] private Button scenarioModeButton;
    [SerializeField] private Button freePlayModeButton;
    [SerializeField] private Button challengeModeButton;

    protected override void Awake()
    {
        base.Awake();
        scenarioModeButton.onClick.AddListener(ChooseScenarioMode);
        freePlayModeButton.onClick.AddListener(ChooseFreePlayMode);
        challengeModeButton.onClick.AddListener(ChooseChallengeMode);
    }

    public override void Init()
    {
        base.Init();
        if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
        {
            // RemoveAllListeners also drops any back handler added by the base class, so in
            // multiplayer back only closes the branch.
            backButton.onClick.RemoveAllListeners();
            backButton.onClick.AddListener(BackToMultiplayerLobby);
            challengeModeButton.gameObject.SetActive(false);
        }else
        {
            challengeModeButton.gameObject.SetActive(true);
        }
    }

    public override void Deinit()
    {
        base.Deinit();
        if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
        {
            // Removes only the multiplayer back listener, and only if multiplayer is still
            // enabled.
            backButton.onClick.RemoveListener(BackToMultiplayerLobby);
        }
    }

    private void ChooseScenarioMode()
    {
        if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
        {
            OnChooseClick(Enums.GameMode.Scenario);
        }
        else
        {
            MenuPanelManager.GetInstance().OpenNewPanel(Enums.MenuPanelInstance.ScenarioSelection, false);
        }
    }
    private void ChooseFreePlayMode()
    {
        if(LocalNetworkManager.GetInstance().MultiplayerEnabled)
        {
            OnChooseClick(Enums.GameMode.FreePlay);
        }else
        {
            MenuPanelManager.GetInstance().OpenNewPanel(Enums.MenuPanelInstance.FreePlaySelection, false);
        }
    }
    /// <summary>
    /// Reachable only in single player, since Init hides this button in multiplayer.
    /// </summary>
    private void ChooseChallengeMode()
    {
        MenuPanelManager.GetInstance().OpenNewPanel(Enums.MenuPanelInstance.ChallengeSelection, false);
    }

    private void BackToMultiplayerLobby()
    {
        MenuPanelManager.GetInstance().CloseSubPanelBranch();
    }
    private void OnChooseClick(Enums.GameMode gameMode)
    {
        // The mode is stored on the lobby before the branch closes.
        LobbyManager.Instance.SetGameMode(gameMode);
        MenuPanelManager.GetInstance().CloseSubPanelBranch();
    }
}
