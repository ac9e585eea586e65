/*
 * Runs the Steam lobby side of multiplayer and keeps the host's lobby settings (game mode,
 * airport, scenario, password flag) mirrored on FishNet clients. Hosting starts with CreateLobby;
 * Steam answers in OnLobbyCreated, which publishes host address, version and name as lobby data
 * and starts the FishySteamworks server. Joining goes JoinLobby or OnJoinRequest, then
 * TryJoinLobby, which waits for the next onLobbyDataUpdate so TryJoinLobbyInternal can check
 * version and password before asking Steam to join; OnLobbyEntered then connects the FishNet
 * client to the host address. The [Server] setters store a value and broadcast it, and client-only
 * peers copy it back in the ClientHandle methods and raise the static events.
 */
using FishNet;
using FishNet.Broadcast;
using FishNet.Connection;
using FishNet.Object;
using Steamworks;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

public partial class LobbyManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first LobbyManager to wake; any later copy destroys its GameObject in Awake, so
    /// other code reaches the lobby through this field.
    /// </summary>
    public static LobbyManager Instance;


    /// <summary>
    /// Keys for Steam lobby data: the host writes them in OnLobbyCreated and SetLobbyPassword, and
    /// joiners read them in TryJoinLobbyInternal, ReceivePassword and OnLobbyEntered.
    /// </summary>
    public const string KeyName = "name";
    const string KeyPassword = "password";
    const string KeyHostAddress = "HostAddress";
    const string KeyVersion = "version";

    /// <summary>
    /// Lobby settings: the host sets them through the [Server] setters, client-only peers overwrite
    /// them from broadcasts.
    /// </summary>
    private Enums.GameMode selectedGameMode;
    private EAirportType selectedAirport;

    private int selectedScenarioID;
    private string selectedScenarioName = "";
    private string selectedScenarioText = "";

    /// <summary>
    /// True when the host set a non-empty password; only this flag is broadcast, while the hash
    /// stays in Steam lobby data.
    /// </summary>
    private bool passwordProtected;

    /// <summary>
    /// Lobby whose data TryJoinLobby requested; read again by TryJoinLobbyInternal and
    /// ReceivePassword, and reset to 0 by ReceivePassword.
    /// </summary>
    private ulong lobbyIdCurrentlyJoiningTo;

    private int membersMaxCount = 4;
    /// <summary>
    /// Steam ID of the lobby this peer created or entered; LeaveLobby sets it back to 0.
    /// </summary>
    public ulong Current_lobbyID { get; set; }


    /// <summary>
    /// Seconds a kicked client waits before calling LeaveLobby.
    /// </summary>
    const float SecondsToEndKickingBroadcast = 0.5f;

    /// <summary>
    /// Steam callback handles created in Start and held in fields so the registrations stay
    /// referenced for this object's life.
    /// </summary>
    private Callback<LobbyCreated_t> Callback_lobbyCreated;
    private Callback<LobbyEnter_t> Callback_lobbyEnter;
    private Callback<GameLobbyJoinRequested_t> Callback_joinRequest;
    private Callback<LobbyMatchList_t> Callback_lobbyList;
    private Callback<LobbyDataUpdate_t> Callback_lobbyInfo;
    private Callback<LobbyChatUpdate_t> Callback_lobbyChatUpdate;
    FishySteamworks.FishySteamworks fishySteamworks;

    /// <summary>
    /// Raised by OnLobbyDataUpdate and OnLobbyChatUpdate; TryJoinLobby also adds
    /// TryJoinLobbyInternal here for one call.
    /// </summary>
    public Action onLobbyDataUpdate;
    public Action<List<CSteamID>> onGetLobbyList;
    /// <summary>
    /// Set by the public JoinLobby; receives only failure or password-prompt outcomes, never a
    /// success value.
    /// </summary>
    Action<Enums.JoinLobbyResponse> joinCallback;

    int lobbyMaxCount = 50;
    /// <summary>
    /// The same list object is cleared and refilled on each search, so a list given to
    /// onGetLobbyList changes when the next results arrive.
    /// </summary>
    List<CSteamID> lobbyIDs = new List<CSteamID>();

    /// <summary>
    /// Raised on client-only peers after a broadcast value is applied;
    /// ClientOnPasswordProtectedUpdate is also raised by every Steam lobby data update.
    /// </summary>
    public static event Action ClientOnSelectedGameModeUpdate;
    public static event Action ClientOnSelectedAirportUpdate;
    public static event Action ClientOnSelectedScenarioUpdate;
    public static event Action ClientOnPasswordProtectedUpdate;

    public int GetScenarioID() {  return selectedScenarioID; }
    public string GetSelectedScenarioName() { return selectedScenarioName; }
    public string GetScenarioText() { return selectedScenarioText; }
    public Enums.GameMode GetGameMode() { return selectedGameMode; }
    public EAirportType GetAirportType() { return selectedAirport; }
    public bool GetPasswordProtected() { return passwordProtected; }

    /// <summary>
    /// The host keeps its value directly, since the broadcast handlers are registered only on
    /// client-only peers.
    /// </summary>
    [Server]
    public void SetGameMode(Enums.GameMode gameMode)
    {
        this.selectedGameMode = gameMode;

        InstanceFinder.ServerManager.Broadcast(new NetworkGameModeData
        {
            gameMode = this.selectedGameMode
        });
    }

    /// <summary>
    /// Changing the airport also resets the scenario to that airport's first scenario, so clients
    /// receive an airport broadcast followed by a scenario broadcast.
    /// </summary>
    [Server]
    public void SetAirport(EAirportType airportType)
    {
        this.selectedAirport = airportType;

        InstanceFinder.ServerManager.Broadcast(new NetworkEAirportData
        {
            airportType = this.selectedAirport
        });

        ScenerioData data = MainMenu.GetInstance().GetFirstScenario(selectedAirport, false);
        SetScenarioData(data.ID, data.ScenarioName, data.ScenarioText);
    }

    [Server]
    public void SetScenarioData(int id, string name, string text)
    {
        this.selectedScenarioID = id;
        this.selectedScenarioName = name;
        this.selectedScenarioText = text;
        InstanceFinder.ServerManager.Broadcast(new NetworkScenarioData
        {
            id = selectedScenarioID,
            scenarioName = this.selectedScenarioName,
            text = this.selectedScenarioText
        });
    }

    /// <summary>
    /// Broadcast payloads, one per settings group, so a change sends only the group it affects.
    /// </summary>
    public struct NetworkGameModeData : IBroadcast
    {
        public Enums.GameMode gameMode;
    }
    public struct NetworkScenarioData : IBroadcast
    {
        public int id;
        public string scenarioName;
        public string text;
    }

    public struct NetworkEAirportData : IBroadcast
    {
        public EAirportType airportType;
    }

    /// <summary>
    /// An empty password turns protection off and writes an empty value; otherwise only the
    /// PasswordHasher hash is stored, and TryJoinLobbyInternal treats any non-empty stored value as
    /// requiring a password.
    /// </summary>
    [Server]
    public void SetLobbyPassword(string password)
    {
        passwordProtected = password != "";
        password = password != "" ? PasswordHasher.Hash(password) : "";
        SteamMatchmaking.SetLobbyData((CSteamID)Current_lobbyID, KeyPassword, password);

        InstanceFinder.ServerManager.Broadcast(new NetworkPasswordData
        {
            PasswordProtected = passwordProtected
        });
    }

    public struct NetworkPasswordData : IBroadcast
    {
        public bool PasswordProtected;
    }

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
            return;
        }
    }

    /// <summary>
    /// Steam callbacks route lobby events to the handlers below; on the FishNet side, client
    /// broadcasts are registered on authentication, dropped when the client stops, and the full
    /// state is resent whenever a NetworkPlayer raises AuthorityOnStart.
    /// </summary>
    void Start()
    {
        Callback_lobbyCreated = Callback<LobbyCreated_t>.Create(OnLobbyCreated);
        Callback_lobbyEnter = Callback<LobbyEnter_t>.Create(OnLobbyEntered);
        Callback_joinRequest = Callback<GameLobbyJoinRequested_t>.Create(OnJoinRequest);
        Callback_lobbyList = Callback<LobbyMatchList_t>.Create(OnGetLobbiesList);
        Callback_lobbyInfo = Callback<LobbyDataUpdate_t>.Create(OnLobbyDataUpdate);
        Callback_lobbyChatUpdate = Callback<LobbyChatUpdate_t>.Create(OnLobbyChatUpdate);

        InstanceFinder.ClientManager.OnAuthenticated += RegisterClientBroadcasts;
        InstanceFinder.ClientManager.OnClientConnectionState += UnregisterClientBroadcasts;
        NetworkPlayer.AuthorityOnStart += ServerUpdateLobbyDataOnClients;
    }

    void OnDestroy()
    {
        NetworkPlayer.AuthorityOnStart -= ServerUpdateLobbyDataOnClients;
        InstanceFinder.ClientManager.OnAuthenticated -= RegisterClientBroadcasts;
        InstanceFinder.ClientManager.OnClientConnectionState -= UnregisterClientBroadcasts;
    }

    /// <summary>
    /// Resends all four settings groups so a newly started player receives the current state, not
    /// only later changes.
    /// </summary>
    [Server]
    void ServerUpdateLobbyDataOnClients()
    {
        InstanceFinder.ServerManager.Broadcast(new NetworkGameModeData
        {
            gameMode = this.selectedGameMode
        });
        InstanceFinder.ServerManager.Broadcast(new NetworkEAirportData
        {
            airportType = this.selectedAirport
        });
        InstanceFinder.ServerManager.Broadcast(new NetworkScenarioData
        {
            id = selectedScenarioID,
            scenarioName = this.selectedScenarioName,
            text = this.selectedScenarioText
        });
        InstanceFinder.ServerManager.Broadcast(new NetworkPasswordData
        {
            PasswordProtected = passwordProtected
        });
    }

    /// <summary>
    /// Only client-only peers register, because a host already holds the values the setters stored.
    /// </summary>
    void RegisterClientBroadcasts()
    {
        if (InstanceFinder.IsClientOnly)
        {
            InstanceFinder.ClientManager.RegisterBroadcast<NetworkGameModeData>(ClientHandleSelectedGameModeUpdate);
            InstanceFinder.ClientManager.RegisterBroadcast<NetworkEAirportData>(ClientHandleSelectedAirportUpdate);
            InstanceFinder.ClientManager.RegisterBroadcast<NetworkScenarioData>(ClientHandleSelectedScenarioUpdate);

            InstanceFinder.ClientManager.RegisterBroadcast<NetworkPasswordData>(ClientHandlePasswordProtectedUpdate);
            InstanceFinder.ClientManager.RegisterBroadcast<NetworkKickPlayer>(ClientHandlePlayerKick);
        }
    }

    /// <summary>
    /// Ignores every state but Stopping, then removes exactly the handlers RegisterClientBroadcasts
    /// added.
    /// </summary>
    void UnregisterClientBroadcasts(FishNet.Transporting.ClientConnectionStateArgs args)
    {
        if (args.ConnectionState != FishNet.Transporting.LocalConnectionState.Stopping)
            return;

        InstanceFinder.ClientManager.UnregisterBroadcast<NetworkGameModeData>(ClientHandleSelectedGameModeUpdate);
        InstanceFinder.ClientManager.UnregisterBroadcast<NetworkEAirportData>(ClientHandleSelectedAirportUpdate);
        InstanceFinder.ClientManager.UnregisterBroadcast<NetworkScenarioData>(ClientHandleSelectedScenarioUpdate);

        InstanceFinder.ClientManager.UnregisterBroadcast<NetworkPasswordData>(ClientHandlePasswordProtectedUpdate);
        InstanceFinder.ClientManager.UnregisterBroadcast<NetworkKickPlayer>(ClientHandlePlayerKick);
    }



    /// <summary>
    /// Looks up the transport on the NetworkManager once and caches it.
    /// </summary>
    FishySteamworks.FishySteamworks GetFishySteamworks()
    {
        if (fishySteamworks == null)
        {
            fishySteamworks = InstanceFinder.NetworkManager.GetComponent<FishySteamworks.FishySteamworks>();
        }

        return fishySteamworks;
    }

    /// <summary>
    /// Steam reports the outcome asynchronously through OnLobbyCreated.
    /// </summary>
    public async void CreateLobby()
    {
        SteamMatchmaking.CreateLobby(ELobbyType.k_ELobbyTypePublic, membersMaxCount);
    }

    /// <summary>
    /// Opens the lobby panel once the server reaches Started; other server states are ignored.
    /// </summary>
    static void ServerStateChanged(FishNet.Transporting.ServerConnectionStateArgs args)
    {
        if (args.ConnectionState != FishNet.Transporting.LocalConnectionState.Started)
            return;

        MenuPanelManager.GetInstance().OpenLobbyDirectly();
    }

    /// <summary>
    /// Leaves the Steam lobby and stops the client connection; on the server it also stops the
    /// server side before clearing Current_lobbyID.
    /// </summary>
    public async void LeaveLobby()
    {
        SteamMatchmaking.LeaveLobby((CSteamID)Current_lobbyID);
        GetFishySteamworks().StopConnection(false);

        if (InstanceFinder.IsServer)
        {
            GetFishySteamworks().StopConnection(true);
        }
        Current_lobbyID = 0;
    }

    /// <summary>
    /// Maps each Steam lobby member, by index, to a NetworkPlayer looked up by Steam ID, then calls
    /// afterRefresh once with the whole list.
    /// </summary>
    public async Task RefreshLobbyMembers(Action<List<NetworkPlayer>> afterRefresh)
    {
        List<NetworkPlayer> members = new List<NetworkPlayer>();

        members.Clear();
        int nMembers = SteamMatchmaking.GetNumLobbyMembers((CSteamID)Current_lobbyID);
        for (int i = 0; i < nMembers; i++)
        {
            CSteamID otherClient = SteamMatchmaking.GetLobbyMemberByIndex((CSteamID)Current_lobbyID, i);
            members.Add(LocalNetworkManager.GetInstance().GetPlayer(otherClient.m_SteamID));
        }

        afterRefresh(members);
    }

    /// <summary>
    /// UI entry point for joining; the stored callback is used by every later step of this join.
    /// </summary>
    public void JoinLobby(CSteamID steamID, Action<Enums.JoinLobbyResponse> callback)
    {
        joinCallback = callback;

        Debug.Log("Attempting to join lobby with ID: " + steamID.m_SteamID);
        TryJoinLobby(steamID);
    }

    /// <summary>
    /// Asks Steam for up to lobbyMaxCount lobbies worldwide; results arrive in OnGetLobbiesList.
    /// Calling without a callback clears the previous one.
    /// </summary>
    public void FindLobby(Action<List<CSteamID>> onGetLobbyList = null)
    {
        this.onGetLobbyList = onGetLobbyList;

        SteamMatchmaking.AddRequestLobbyListResultCountFilter(lobbyMaxCount);
        SteamMatchmaking.AddRequestLobbyListDistanceFilter(ELobbyDistanceFilter.k_ELobbyDistanceFilterWorldwide);
        SteamMatchmaking.RequestLobbyList();
    }

    /// <summary>
    /// Stops new players joining through Steam; current members stay.
    /// </summary>
    public async void LockLobby()
    {
        SteamMatchmaking.SetLobbyJoinable(new CSteamID(Current_lobbyID), false);
    }

    /// <summary>
    /// Sends the kick broadcast only to that player's connection; the client then leaves by itself
    /// after SecondsToEndKickingBroadcast.
    /// </summary>
    [Server]
    public void KickPlayer(NetworkPlayer player)
    {
        NetworkConnection playerConn = LocalNetworkManager.GetInstance().ServerGetPlayerConnection(player);
        InstanceFinder.ServerManager.Broadcast(playerConn, new NetworkKickPlayer());
    }

    [ContextMenu("FindLobby_Test")]
    public void FindLobby_Test()
    {
        FindLobby();
    }

    [ContextMenu("CreateLobby_Test")]
    public void CreateLobby_Test()
    {
        CreateLobby();
    }

    /// <summary>
    /// Resets the settings locally without broadcasting; clients get them later through
    /// ServerUpdateLobbyDataOnClients or the setters.
    /// </summary>
    public void SetDefaultData()
    {
        selectedGameMode = Enums.GameMode.Scenario;
        selectedAirport = EAirportType.Keflavik;
        ScenerioData data = MainMenu.GetInstance().GetFirstScenario(selectedAirport, false);
        selectedScenarioID = data.ID;
        selectedScenarioName = data.ScenarioName;
        selectedScenarioText = data.ScenarioText;

        passwordProtected = false;
    }


    /// <summary>
    /// Each handler stores the received values first, so subscribers to the event read the new
    /// state through the getters.
    /// </summary>
    [Client]
    void ClientHandleSelectedGameModeUpdate(NetworkGameModeData newData)
    {
        this.selectedGameMode = newData.gameMode;

        ClientOnSelectedGameModeUpdate?.Invoke();
    }
    [Client]
    void ClientHandleSelectedAirportUpdate(NetworkEAirportData newData)
    {
        this.selectedAirport = newData.airportType;

        ClientOnSelectedAirportUpdate?.Invoke();
    }
    [Client]
    void ClientHandleSelectedScenarioUpdate(NetworkScenarioData newData)
    {
        this.selectedScenarioID = newData.id;
        this.selectedScenarioName = newData.scenarioName;
        this.selectedScenarioText = newData.text;

        ClientOnSelectedScenarioUpdate?.Invoke();
    }

    [Client]
    void ClientHandlePasswordProtectedUpdate(NetworkPasswordData newData)
    {
        passwordProtected = newData.PasswordProtected;

        ClientOnPasswordProtectedUpdate?.Invoke();
    }

    /// <summary>
    /// The leave is deferred by a coroutine on this object; LeaveLobby then leaves Steam and stops
    /// the client.
    /// </summary>
    [Client]
    void ClientHandlePlayerKick(NetworkKickPlayer newData)
    {
        StartCoroutine(DelayingCoroutine(LeaveLobby, SecondsToEndKickingBroadcast));
    }

    IEnumerator DelayingCoroutine(Action action, float delay)
    {
        yield return new WaitForSeconds(delay);
        action();
    }

    /// <summary>
    /// Fires for every lobby data update, including the per-lobby requests made by
    /// OnGetLobbiesList.
    /// </summary>
    public void OnLobbyDataUpdate(LobbyDataUpdate_t result)
    {
        onLobbyDataUpdate?.Invoke();
        ClientOnPasswordProtectedUpdate?.Invoke();
    }
    /// <summary>
    /// On success the host's Steam ID becomes the address joiners connect to, the app version lets
    /// TryJoinLobbyInternal reject mismatched builds, and the name is the persona name plus "'s
    /// game"; the server then starts. A failed creation only logs.
    /// </summary>
    private void OnLobbyCreated(LobbyCreated_t result)
    {
        //Create Failed
        if (result.m_eResult == EResult.k_EResultOK)
            Debug.Log("Lobby created -- SUCCESS!");
        else
        {
            Debug.Log("Lobby created -- failure ...");
            return;
        }

        //Host uses the created lobby
        Current_lobbyID = result.m_ulSteamIDLobby;

        string userName = (SteamFriends.GetPersonaName() as string);
        SteamMatchmaking.SetLobbyData(new CSteamID(result.m_ulSteamIDLobby), KeyHostAddress, SteamUser.GetSteamID().ToString());
        SteamMatchmaking.SetLobbyData(new CSteamID(result.m_ulSteamIDLobby), KeyVersion, Application.version);
        SteamMatchmaking.SetLobbyData(new CSteamID(result.m_ulSteamIDLobby), KeyName, userName + "'s game");
        GetFishySteamworks().SetClientAddress(SteamUser.GetSteamID().ToString());

        GetFishySteamworks().StartConnection(true);
    }

    /// <summary>
    /// Current_lobbyID is set before the result is checked. DoesntExist maps to LobbyClosed and
    /// NotAllowed to SessionInProgress; other failures only log. On success the client connects to
    /// the KeyHostAddress value and the lobby panel opens.
    /// </summary>
    private void OnLobbyEntered(LobbyEnter_t result)
    {
        Current_lobbyID = result.m_ulSteamIDLobby;
        FishySteamworks.FishySteamworks fishySteamworks = InstanceFinder.NetworkManager.GetComponent<FishySteamworks.FishySteamworks>();

        if (result.m_EChatRoomEnterResponse == (uint)EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess)
        {
            Debug.Log("Lobby joined! Lobby ID: " + result.m_ulSteamIDLobby);
        }
        else
        {
            if (result.m_EChatRoomEnterResponse == (uint)EChatRoomEnterResponse.k_EChatRoomEnterResponseDoesntExist)
            {
                joinCallback?.Invoke(Enums.JoinLobbyResponse.LobbyClosed);
            }
            else if (result.m_EChatRoomEnterResponse == (uint)EChatRoomEnterResponse.k_EChatRoomEnterResponseNotAllowed)
            {
                joinCallback?.Invoke(Enums.JoinLobbyResponse.SessionInProgress);
            }
            else
            {
                Debug.Log("Failed to join lobby. Lobby ID: " + result.m_ulSteamIDLobby);
            }
            return;
        }

        fishySteamworks.SetClientAddress(SteamMatchmaking.GetLobbyData(new CSteamID(result.m_ulSteamIDLobby), KeyHostAddress));
        fishySteamworks.StartConnection(false);

        MenuPanelManager.GetInstance().OpenLobbyDirectly();
    }

    /// <summary>
    /// Invites accepted through Steam take the same checks as UI joins but reuse whatever
    /// joinCallback is already stored.
    /// </summary>
    private void OnJoinRequest(GameLobbyJoinRequested_t request)
    {
        Debug.Log("Request to join Lobby");
        TryJoinLobby(request.m_steamIDLobby);
    }

    /// <summary>
    /// Steam delivers the requested data later, so the check is deferred to the next
    /// onLobbyDataUpdate.
    /// </summary>
    void TryJoinLobby(CSteamID lobbyId)
    {
        lobbyIdCurrentlyJoiningTo = lobbyId.m_SteamID;
        SteamMatchmaking.RequestLobbyData(lobbyId);//initiate OnLobbyDataUpdate
        onLobbyDataUpdate += TryJoinLobbyInternal;
    }

    /// <summary>
    /// Unsubscribes first so it runs once per request. A version that differs from
    /// Application.version gives VersionInvalid; a non-empty stored hash gives PasswordEntering and
    /// leaves the pending ID for ReceivePassword; otherwise Steam is asked to join.
    /// </summary>
    void TryJoinLobbyInternal()
    {
        onLobbyDataUpdate -= TryJoinLobbyInternal;
        CSteamID lobbyId = new CSteamID(lobbyIdCurrentlyJoiningTo);

        string lobbyVersion = SteamMatchmaking.GetLobbyData(lobbyId, KeyVersion);
        string passwordHash = SteamMatchmaking.GetLobbyData(lobbyId, KeyPassword);

        if (lobbyVersion != Application.version)
        {
            joinCallback?.Invoke(Enums.JoinLobbyResponse.VersionInvalid);
            return;
        }

        //Request Password
        if (passwordHash != null && passwordHash != "")
        {
            joinCallback?.Invoke(Enums.JoinLobbyResponse.PasswordEntering);
            lobbyIdCurrentlyJoiningTo = lobbyId.m_SteamID;
            return;
        }

        JoinLobby(lobbyId);
    }

    /// <summary>
    /// Checks the typed text against the stored hash: a match joins, anything else reports
    /// PasswordMismatch; the pending ID is cleared in both cases.
    /// </summary>
    public void ReceivePassword(InputPanel.InputData data)
    {
        CSteamID lobbyId = new CSteamID(lobbyIdCurrentlyJoiningTo);
        if (PasswordHasher.Verify(data.First, SteamMatchmaking.GetLobbyData(lobbyId, KeyPassword)))
        {
            JoinLobby(lobbyId);
        }
        else
        {
            joinCallback(Enums.JoinLobbyResponse.PasswordMismatch);
        }

        lobbyIdCurrentlyJoiningTo = 0;
    }

    /// <summary>
    /// Steam answers through OnLobbyEntered.
    /// </summary>
    void JoinLobby(CSteamID lobbyId)
    {
        SteamMatchmaking.JoinLobby(lobbyId);
    }

    /// <summary>
    /// Each lobby's data is requested so its name and other keys can be read later, but
    /// onGetLobbyList is invoked right away, before that data arrives.
    /// </summary>
    void OnGetLobbiesList(LobbyMatchList_t result)
    {
        Debug.Log("Found " + result.m_nLobbiesMatching + " lobbies!");

        lobbyIDs.Clear();
        for (int i = 0; i < result.m_nLobbiesMatching; i++)
        {
            CSteamID lobbyID = SteamMatchmaking.GetLobbyByIndex(i);
            lobbyIDs.Add(lobbyID);
            SteamMatchmaking.RequestLobbyData(lobbyID);
        }
        onGetLobbyList?.Invoke(lobbyIDs);
    }

    /// <summary>
    /// Member joins and leaves reuse the data-update path, so the same listeners refresh.
    /// </summary>
    private void OnLobbyChatUpdate(LobbyChatUpdate_t result)
    {
        onLobbyDataUpdate?.Invoke();
    }

    /// <summary>
    /// Sends a Steam game invite with an empty connect string; the returned flag is only logged.
    /// </summary>
    public void InviteFriend(CSteamID friendId)
    {
        bool a = SteamFriends.InviteUserToGame(friendId, "");
        Debug.Log("Was it sent? " + a);
    }

}
