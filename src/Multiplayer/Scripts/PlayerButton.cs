/*
 * Shows one lobby slot as either a player entry (a name plus an optional kick button) or an invite
 * button. Initialize must run first to store the callbacks and attach the click handlers, and
 * Deinitialize removes all listeners from both buttons.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PlayerButton : MonoBehaviour
{
    [SerializeField] private Button inviteFriendButton;

    [SerializeField] private GameObject playerEntry;
    [SerializeField] private TextMeshProUGUI playerEntryLabel;
    [SerializeField] private Button kickButton;

    private Action inviteFriendAction;
    private Action<NetworkPlayer> kickPlayerAction;

    private NetworkPlayer networkPlayer;

    public void Initialize(Action inviteFriendAction, Action<NetworkPlayer> kickPlayerAction)
    {
        this.inviteFriendAction = inviteFriendAction;
        this.kickPlayerAction = kickPlayerAction;

        inviteFriendButton.onClick.AddListener(InviteFriend);
        kickButton.onClick.AddListener(KickPlayer);
    }

    public void Deinitialize()
    {
        inviteFriendButton.onClick.RemoveAllListeners();
        kickButton.onClick.RemoveAllListeners();
    }

    public void SetPlayer(NetworkPlayer lobbyMember, bool showKickButton)
    {
        playerEntry.SetActive(true);
        kickButton.gameObject.SetActive(showKickButton);
        inviteFriendButton.gameObject.SetActive(false);

        playerEntryLabel.text = lobbyMember.GetAccountName();

        // Kept so the kick button can pass this member to the kick callback.
        networkPlayer = lobbyMember;
    }

    public void SetEmpty()
    {
        playerEntry.SetActive(false);
        // An empty slot swaps the entry for the invite button; the last assigned player stays
        // stored but is not shown.
        inviteFriendButton.gameObject.SetActive(true);
    }

    private void InviteFriend()
    {
        inviteFriendAction.Invoke();
    }

    private void KickPlayer()
    {
        kickPlayerAction.Invoke(networkPlayer);
    }
}
