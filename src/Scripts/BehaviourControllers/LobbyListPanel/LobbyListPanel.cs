/*
 * Builds a scrollable list of Steam lobbies from the IDs that LobbyManager.FindLobby passes back,
 * and handles joining one of them. Init clears any earlier items, creates one LobbyListItem per
 * lobby with scroll and join callbacks, links their buttons for up/down navigation, then selects
 * and scrolls to the first item. Join responses from LobbyManager open either a confirmation
 * panel, whose dismissal triggers a new lobby search, or a password input panel. Interaction with
 * this panel is switched off while either one is open. Refreshes come from the update button and
 * the UiRefresh input, and both are wired only while the panel is enabled.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Steamworks;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

#endregion

public class LobbyListPanel : InstantiatedPanel
{
    [SerializeField] private LobbyListItem itemPrefab;

    [SerializeField] private Transform itemsContainer;
    [SerializeField] private Button updateButton;
    [SerializeField] private ScrollRect scrollRect;

    [SerializeField] private GameObject noSessionFoundLabel;

    [SerializeField] private float scrollSpeed = 3;

    /// <summary>
    /// Items created by Init, in the order of the IDs. DestroyList empties it so that each Init
    /// starts from an empty list.
    /// </summary>
    private List<LobbyListItem> lobbyListItems = new List<LobbyListItem>();
    /// <summary>
    /// The focus coroutine that is running, or null if none is. It is kept so the next
    /// ScrollToPoint can stop it before starting another.
    /// </summary>
    private IEnumerator scrollCoroutine;

    /// <summary>
    /// Holds the open confirmation panel. HideInfoPanel destroys it and sets this back to null.
    /// </summary>
    private ConfirmationPanel informationPanel;

    private InputPanel inputPanel;


    /// <summary>
    /// Receives FindLobby results. An empty list shows the no-session label, hides the scroll view
    /// and selects nothing.
    /// </summary>
    public void Init(List<CSteamID> cSteamIDs)
    {
        if (lobbyListItems.Count > 0)
        {
            DestroyList();
        }

        if (cSteamIDs.Count > 0)
        {
            noSessionFoundLabel.SetActive(false);
            scrollRect.gameObject.SetActive(true);

            foreach (CSteamID cSteamID in cSteamIDs)
            {
                LobbyListItem lobbyListItem = Instantiate(itemPrefab, itemsContainer);
                string lobbyName = SteamMatchmaking.GetLobbyData(cSteamID, "name");

                // A lobby with no name data is shown with the fixed fallback text.
                if (lobbyName == "")
                {
                    lobbyName = "Empty";
                }

                // Passes ScrollToPoint and JoinLobby as callbacks. LobbyListItem decides when it
                // calls them.
                lobbyListItem.Init(lobbyName, cSteamID, ScrollToPoint, JoinLobby);
                lobbyListItems.Add(lobbyListItem);
            }

            // Runs only after every item exists, because each button links to both of its
            // neighbours.
            SetNavigation(lobbyListItems);
            SelectFirstItem();
            // First() cannot fail here, because this branch needs at least one ID.
            ScrollToPoint(lobbyListItems.First());
        }
        else
        {
            noSessionFoundLabel.SetActive(true);
            scrollRect.gameObject.SetActive(false);
        }
    }

    private void JoinLobby(CSteamID cSteamID)
    {
        LobbyManager.Instance.JoinLobby(cSteamID, HandleResponse);
    }

    /// <summary>
    /// Handles only these five responses. Any other value throws ArgumentOutOfRangeException.
    /// </summary>
    private void HandleResponse(Enums.JoinLobbyResponse response)
    {
        switch (response)
        {
            case Enums.JoinLobbyResponse.LobbyClosed:
                CreateInfoPanel("INFO_PANEL_TITLE", "MULTIPLAYER_LOBBY_ALREADY_CLOSED");
                break;
            case Enums.JoinLobbyResponse.SessionInProgress:
                CreateInfoPanel("INFO_PANEL_TITLE", "MULTIPLAYER_SESSION_IN_PROGRESS");
                break;
            case Enums.JoinLobbyResponse.VersionInvalid:
                CreateInfoPanel("VERSION_MISMATCH_T", "VERSION_MISMATCH");
                break;
            case Enums.JoinLobbyResponse.PasswordMismatch:
                CreateInfoPanel("INFO_PANEL_TITLE", "PASSWORD_MISMATCH");
                break;
            case Enums.JoinLobbyResponse.PasswordEntering:
                CreateInputPanel("INPUT_PANEL_TITLE_ENTER_PASSWORD");
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(response), response, null);
        }
    }

    private void CreateInfoPanel(string title, string content)
    {
        // Blocks this panel behind the overlay. HideInfoPanel turns interaction back on.
        ToggleInteractionWithPanel(false);
        informationPanel = EntityManager.GetInstance().CreateObject(Enums.Prefab.ConfirmationPanel)
            .GetComponent<ConfirmationPanel>();

        // Both buttons only close the panel.
        informationPanel.InitYesButton(HideInfoPanel, TextManager.GetStaticText("MM_BUTTON_OK"));
        informationPanel.InitNoButton(HideInfoPanel, TextManager.GetStaticText("MM_BUTTON_NO"));
        informationPanel.SetText(TextManager.GetStaticText(content));
        informationPanel.SetTitle(TextManager.GetStaticText(title));
        informationPanel.Init(null);
    }

    /// <summary>
    /// Has the object parameter the confirmation buttons expect. Closing the panel also starts a
    /// new lobby search.
    /// </summary>
    private void HideInfoPanel(object obj)
    {
        EntityManager.GetInstance().DestroyObject(informationPanel.gameObject);
        informationPanel = null;
        RefreshList();
        ToggleInteractionWithPanel(true);
    }

    private void HideInfoPanel()
    {
        HideInfoPanel(null);
    }

    private void CreateInputPanel(string title)
    {
        ToggleInteractionWithPanel(false);

        inputPanel = EntityManager.GetInstance().CreateObject(Enums.Prefab.InputPanel).GetComponent<InputPanel>();

        inputPanel.InitYesButton(ConfirmInputPanel, TextManager.GetStaticText("MM_BUTTON_OK"));
        inputPanel.InitNoButton(HideInputPanel, TextManager.GetStaticText("MM_BUTTON_NO"));
        inputPanel.SetTitle(TextManager.GetStaticText(title));
        inputPanel.Init(null);
    }

    /// <summary>
    /// Hands the entered password to LobbyManager and closes the input panel right away.
    /// </summary>
    private void ConfirmInputPanel(InputPanel.InputData data)
    {
        LobbyManager.Instance.ReceivePassword(data);
        HideInputPanel();
    }

    private void HideInputPanel()
    {
        EntityManager.GetInstance().DestroyObject(inputPanel.gameObject);
        inputPanel = null;
        ToggleInteractionWithPanel(true);
    }

    /// <summary>
    /// Subscriptions here are matched one for one in OnDisable, so a disabled panel neither
    /// refreshes nor piles up duplicate listeners.
    /// </summary>
    private void OnEnable()
    {
        InputManager.GetInstance().AddPerformed(Enums.Input.UiRefresh, RefreshList);
        updateButton.onClick.AddListener(RefreshList);
    }

    private void OnDisable()
    {
        InputManager.GetInstance().RemovePerformed(Enums.Input.UiRefresh, RefreshList);
        updateButton.onClick.RemoveListener(RefreshList);
    }

    /// <summary>
    /// Chains the buttons vertically. With items A, B and C: A goes down to B, B goes up to A and
    /// down to C, and C goes up to B. The first item has no up link and the last has no down link.
    /// Other directions keep whatever the button already had.
    /// </summary>
    private void SetNavigation(List<LobbyListItem> lobbyListItems)
    {
        for (int i = 0; i < lobbyListItems.Count; i++)
        {
            Navigation navigation = lobbyListItems[i].GetButton().navigation;
            navigation.mode = Navigation.Mode.Explicit;

            if (i < lobbyListItems.Count - 1)
            {
                navigation.selectOnDown = lobbyListItems[i + 1].GetButton();
            }

            if (i > 0)
            {
                navigation.selectOnUp = lobbyListItems[i - 1].GetButton();
            }

            // Navigation is a struct, so the edited copy has to be assigned back.
            lobbyListItems[i].GetButton().navigation = navigation;
        }
    }

    public void UpdateLobbyList()
    {
        LobbyManager.Instance.FindLobby(Init);
    }

    public void DestroyList()
    {
        foreach (LobbyListItem lobbyListItem in lobbyListItems)
        {
            Destroy(lobbyListItem.gameObject);
        }

        lobbyListItems.Clear();
    }

    /// <summary>
    /// Stops any scroll still running so two coroutines don't fight over the same ScrollRect.
    /// </summary>
    public void ScrollToPoint(LobbyListItem lobbyListItem)
    {
        if (scrollCoroutine != null)
        {
            StopCoroutine(scrollCoroutine);
            scrollCoroutine = null;
        }

        scrollCoroutine = ScrollViewFocusFunctions.FocusOnItemCoroutine(scrollRect,
            lobbyListItem.GetComponent<RectTransform>(), scrollSpeed);
        StartCoroutine(scrollCoroutine);
    }


    /// <summary>
    /// Has the InputAction callback signature for the UiRefresh binding.
    /// </summary>
    private void RefreshList(InputAction.CallbackContext callbackContext)
    {
        RefreshList();
    }

    public void RefreshList()
    {
        LobbyManager.Instance.FindLobby(Init);
    }

    /// <summary>
    /// Needs at least one item, because First() throws on an empty list. Init calls it only after
    /// adding items.
    /// </summary>
    public void SelectFirstItem()
    {
        EventSystem.current.SetSelectedGameObject(lobbyListItems.First().GetButton().gameObject);
    }
}
