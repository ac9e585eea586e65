/*
 * One lobby-list row. Init shows the name, stores the lobby ID and wires the join button to pass
 * that ID to the click callback; OnSelect passes the row itself to the selection callback.
 */
using System;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class LobbyListItem : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI lobbyNameText;
    [SerializeField] private Button joinButton;

    private CSteamID cSteamID;

    private Action<CSteamID> clickAction;

    public Action<LobbyListItem> onSelect;

    public Button GetButton()
    {
        return joinButton;
    }

    public void Init(string lobbyName, CSteamID cSteamID, Action<LobbyListItem> onSelect, Action<CSteamID> onClick)
    {
        lobbyNameText.text = lobbyName;
        this.cSteamID = cSteamID;
        this.onSelect = onSelect;
        clickAction = onClick;
        // Each Init call adds one more listener to the button.
        joinButton.onClick.AddListener(ClickAction);
    }

    private void ClickAction()
    {
        clickAction.Invoke(cSteamID);
    }

    public void OnSelect(BaseEventData eventData)
    {
        onSelect?.Invoke(this);
    }
}
