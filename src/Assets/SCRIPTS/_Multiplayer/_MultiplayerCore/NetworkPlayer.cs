/*
 * Represents one connected client in a FishNet lobby, keeping its account name, id, room-owner
 * flag and spawned avatar in SyncVars. On client start the object registers itself with
 * LocalNetworkManager, and its owner sends its account data to the server through ServerRpcs. The
 * resulting SyncVar changes raise static events for listeners. The room owner's start request fans
 * out an ObserversRpc to every registered player, and each owning client then passes scenario
 * lines to ScenarioDependency.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FishNet.Connection;
using FishNet.Managing;
using FishNet.Managing.Logging;
using FishNet.Managing.Scened;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using FishNet.Transporting;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class NetworkPlayer : NetworkBehaviour
{
    #region Events
    
    /// <summary>
    /// Raised on clients when a player registers, leaves or receives a new account name, so
    /// listeners can refresh player info.
    /// </summary>
    public static event Action ClientOnInfoUpdate;
    /// <summary>
    /// Raised only on the owning client, carrying the new room-owner value.
    /// </summary>
    public static event Action<bool> AuthorityOnRoomOwnerUpdate;
    /// <summary>
    /// Raised from OnStartClient only when that instance is also the server.
    /// </summary>
    public static event Action AuthorityOnStart;
    
    #endregion

    /// <summary>
    /// Assigned only in OnStartServer and not synced, so it stays unset on pure clients.
    /// </summary>
    private string debugName;

    [SyncVar(OnChange = nameof(ClientHandleAccountNameUpdate))]
    public string accountName;

    [SyncVar(OnChange = nameof(ClientHandleRoomOwnerUpdate))]
    public bool isRoomOwner = false;

    [SyncVar]
    public PlayerNetworkAvatar networkAvatarInstance;

    [SyncVar]
    public int clientId;

    [SyncVar]
    public ulong accountId;

    public string GetDebugName() => this.debugName;
    public string GetAccountName() => this.accountName;
    public ulong GetAccountId() => this.accountId;
    public bool GetIsRoomOwner() => this.isRoomOwner;
    public PlayerNetworkAvatar GetNetworkAvatar() => this.networkAvatarInstance;

    [ServerRpc]
    [Server(Logging = LoggingType.Off)]
    private void ServerRpcSetAccountName(string accountName)
    {
        this.accountName = accountName;
    }
    
    [ServerRpc]
    [Server(Logging = LoggingType.Off)]
    private void ServerRpcSetAccountId(ulong accountId)
    {
        this.accountId = accountId;
    }
    
    #region Server
    
    public override void OnStartServer()
    {
        base.OnStartServer();

        // OwnerId is copied into a SyncVar so clients can use it as the key for AddPlayer and
        // RemovePlayer.
        this.clientId = base.OwnerId;
        // The number comes from the client count at spawn, so the third connection is named
        // "Player 3".
        debugName = $"Player {base.ServerManager.Clients.Count}";

        // Only the first connection becomes room owner, which also makes it the host player and
        // resets the lobby data.
        if (base.ServerManager.Clients.Count == 1)
        {
            this.isRoomOwner = true;
            LocalNetworkManager.GetInstance().SetHostPlayer(this);
            LobbyManager.Instance.SetDefaultData();
        }
    }

    [ServerRpc]
    public void ServerRpcStartGame()
    {
        // The request is ignored unless this player is room owner and IsOwner is true on this
        // instance.
        if (!this.isRoomOwner || !base.IsOwner) return;
        
        foreach (var player in LocalNetworkManager.GetInstance().GetPlayers())
        {
            // Sent for every registered player, and each ObserverRpcStartGame acts only on that
            // player's owning client.
            player.ObserverRpcStartGame();
        }
        
        LobbyManager.Instance.LockLobby();
    }

    [ServerRpc]
    public void ServerRpcMultiplayerLoadMaps(List<string> maps, ReplaceOption replaceOption, int activeSceneIndex = -1)
    {
        LocalNetworkManager.GetInstance().MultiplayerLoadMaps(maps, replaceOption, activeSceneIndex);
    }

    [ServerRpc]
    public void ServerRpcCmdNotifyAboutPlayerReadiness()
    {
        LocalNetworkManager.GetInstance().NotifyAboutPlayerReadiness();
    }
    
    [ServerRpc]
    private void ServerRpcSpawnPlayerAvatar(int race, int gender, string nickname)
    {
        // Any race other than Afro or Asian falls to Caucasian, and gender 0 is male while any
        // other value is female, so Asian with gender 1 spawns PlayerNetworkAvatarAsianFemale.
        Enums.CharacterRace characterRace = (Enums.CharacterRace) race;
        Enums.Prefab prefab;
        switch (characterRace)
        {
            case Enums.CharacterRace.Afro:
                prefab = gender == 0 ? Enums.Prefab.PlayerNetworkAvatarAfroMale : Enums.Prefab.PlayerNetworkAvatarAfroFemale;
                break;
            case Enums.CharacterRace.Asian:
                prefab = gender == 0 ? Enums.Prefab.PlayerNetworkAvatarAsianMale : Enums.Prefab.PlayerNetworkAvatarAsianFemale;
                break;
            default:
                prefab = gender == 0 ? Enums.Prefab.PlayerNetworkAvatarCaucasianMale : Enums.Prefab.PlayerNetworkAvatarCaucasianFemale;
                break;
        }
        
        // The avatar is spawned at this object's position with this player's Owner, so the same
        // client owns it.
        this.networkAvatarInstance = EntityManager.GetInstance().SpawnObjectThroughNetwork(prefab, this.transform.position, this.Owner).GetComponent<PlayerNetworkAvatar>();
        this.networkAvatarInstance.ServerSetAvatarNickname(nickname);
    }
    
    #endregion
    
    #region Client
    
    public override void OnStartClient()
    {
        base.OnStartClient();

        // Registered under the synced clientId so that OnStopClient removes the same entry.
        LocalNetworkManager.GetInstance().AddPlayer(this.clientId, this);
        
        if (base.IsOwner)
        {
            // Only the owner has its local account data, so it sends that data to the server,
            // which writes the SyncVars back to every client.
            ServerRpcSetAccountName(LocalNetworkManager.GetInstance().GetLocalPlayerAccountName());
            ServerRpcSetAccountId(LocalNetworkManager.GetInstance().GetLocalPlayerAccountId());
        }

        if (base.IsServer)
        {
            AuthorityOnStart?.Invoke();
        }
        
        ClientOnInfoUpdate?.Invoke();
    }

    public override void OnStopClient()
    {
        base.OnStopClient();

        LocalNetworkManager.GetInstance().RemovePlayer(this.clientId);
        ClientOnInfoUpdate?.Invoke();
    }

    [Client]
    public void SpawnPlayerAvatar()
    {
        // PlayerPrefs returns 0 for missing keys, so an unset gender yields a male avatar.
        int race = PlayerPrefs.GetInt("PLAYER_RACE");
        int gender = PlayerPrefs.GetInt("PLAYER_GENDER");
        
        this.ServerRpcSpawnPlayerAvatar(race, gender, this.accountName);
    }
    
    private void ClientHandleRoomOwnerUpdate(bool prev, bool next, bool asServer)
    {
        // The server-side SyncVar callback is skipped, and only the owning client raises the
        // event.
        if (asServer) return;
        if (!IsOwner) return;

        AuthorityOnRoomOwnerUpdate?.Invoke(next);
    }
    
    private void ClientHandleAccountNameUpdate(string prev, string next, bool asServer)
    {
        if (asServer) return;
        
        ClientOnInfoUpdate?.Invoke();
    }
    
    [ObserversRpc]
    private void ObserverRpcStartGame()
    {    
        // Observers RPCs run on every client that sees this object, so this guard limits the start
        // to this player's owner.
        if (!IsOwner) return;
        
        switch (LobbyManager.Instance.GetGameMode())
        {
            case Enums.GameMode.Scenario:
                // Scenario mode splits the lobby's scenario text into lines, while FreePlay uses
                // the fake scenario lines of the selected airport.
                ScenarioDependency.OnAssignedFileToRead.Invoke(LobbyManager.Instance.GetScenarioText().Split('\n'));
                break;
            case Enums.GameMode.FreePlay:
                var airportData = MainMenu.GetInstance().GetAirportSO(LobbyManager.Instance.GetAirportType());
                AirportSceneReferences airportReferences = airportData.airportSceneReferences;
                ScenarioDependency.OnAssignedFileToRead.Invoke(airportReferences.GetFreePlayFakeScenario().ToArray());
                break;
        }
    }
    
    #endregion
}
