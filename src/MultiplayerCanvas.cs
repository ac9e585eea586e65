/*
 * Multiplayer menu panel whose two buttons hand off to LobbyManager: hosting starts lobby
 * creation, and searching passes GoLobbyListPanel as the callback that opens the lobby list with
 * the found IDs and then destroys this panel.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MultiplayerCanvas : InstantiatedPanel
{
    [SerializeField]
    Button hostButton;

    [SerializeField]
    Button findLobbyButton;

    protected override void Awake()
    {
        base.Awake();

        hostButton.onClick.AddListener(HostAction);
        findLobbyButton.onClick.AddListener(FindLobbyAction);

    }

    void HostAction()
    {
        LobbyManager.Instance.CreateLobby();
        UIAudio.Instance.Click();
    }

    async void FindLobbyAction()
    {
        LobbyManager.Instance.FindLobby(GoLobbyListPanel);
        UIAudio.Instance.Click();
    }


    /// <summary>
    /// Receives LobbyManager's reused result list.
    /// </summary>
    public void GoLobbyListPanel(List<Steamworks.CSteamID> cSteamIDs)
    {
        (MenuPanelManager.GetInstance().OpenNewPanel(Enums.MenuPanelPrefab.LobbyListPanel) as LobbyListPanel).Init(cSteamIDs);

        DestroyPanel();
    }
}
