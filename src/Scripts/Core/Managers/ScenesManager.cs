/*
 * Holds menu state that outlives a scene change and prepares the game before a scene load. It
 * stores which menu panel to open after returning to the main menu, along with the last loaded
 * scenario data. CleanupBeforeLoad resets audio, time scale and input, and both MoveToMainMenu
 * overloads run it before loading the main menu. ManageMainMenuPanelOpen uses the stored panel
 * once and then resets it to MainMenu.
 */
using FMODUnity;
using System.Collections.Generic;
using UnityEngine;

public class ScenesManager : MonoBehaviour
{
    public static ScenesManager Instance;
    private Enums.MenuPanelInstance panelToLoadOnStart = Enums.MenuPanelInstance.MainMenu;
    private Dictionary<string, string> lastLoadedScenarioData = new();

    public void SetPanelToLoadOnStart(Enums.MenuPanelInstance panel)
    {
        panelToLoadOnStart = panel;
    }

    public Enums.MenuPanelInstance GetPanelToLoadOnStart()
    {
        return panelToLoadOnStart;
    }

    public void ResetPanelToLoadOnStart()
    {
        panelToLoadOnStart = Enums.MenuPanelInstance.MainMenu;
    }

    public void SetLastLoadedScenarioData(Dictionary<string, string> data)
    {
        // The caller's dictionary is stored by reference, so later changes to it show up in
        // GetLastLoadedScenarioData.
        lastLoadedScenarioData = data;
    }

    public Dictionary<string, string> GetLastLoadedScenarioData()
    {
        return lastLoadedScenarioData;
    }

    private void Awake()
    {
        // The first instance is kept; any later one destroys its own game object.
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    public void CleanupBeforeLoad()
    {
        // Unpause audio to make sure GUI sounds are played
        RuntimeManager.PauseAllEvents(false);

        // Stop events if some are still playing (e.g. music)
        RuntimeManager.GetBus("Bus:/").stopAllEvents(FMOD.Studio.STOP_MODE.IMMEDIATE);

        // Reset time scale in case the pause menu disabled it
        Time.timeScale = 1.0f;

        // Enable input in case the starter cutscene disabled it
        InputManager.GetInstance().EnableInput(Enums.Map.Global, true);
        InputManager.GetInstance().SwitchControlsMap("Player");
    }

    public void MoveToMainMenu()
    {
        CleanupBeforeLoad();
        MapLoader.LoadMainMenu();
    }

    /// <summary>
    /// Handles FishNet client connection changes. Only the Stopped state acts: the handler
    /// unsubscribes itself so it runs once, then leaves multiplayer before loading.
    /// </summary>
    public void MoveToMainMenu(FishNet.Transporting.ClientConnectionStateArgs clientConnectionStateArgs)
    {
        if (clientConnectionStateArgs.ConnectionState != FishNet.Transporting.LocalConnectionState.Stopped)
        {
            return;
        }

        FishNet.InstanceFinder.ClientManager.OnClientConnectionState -= MoveToMainMenu;
        LocalNetworkManager.GetInstance().MultiplayerEnabled = false;

        MoveToMainMenu();
    }

    public void ManageMainMenuPanelOpen()
    {
        // MainMenu means there is nothing extra to open. The panel opens one frame later, and then
        // the stored choice resets so the next menu load starts at the main menu.
        if (panelToLoadOnStart != Enums.MenuPanelInstance.MainMenu)
        {
            StartCoroutine(CoroutineCaller.WaitForFrames(1,
            () =>
            {
                MenuPanelManager.GetInstance().OpenNewPanel(panelToLoadOnStart);
                ResetPanelToLoadOnStart();
            }));
        }
    }
}
