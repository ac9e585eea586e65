/*
 * Keeps a single scene-persistent registry of NetworkPlayer objects keyed by connection id, reads
 * the local account name and id from Steamworks, and drives server-side scene changes through
 * FishNet's SceneManager for every connected client. Each client reports readiness through
 * NotifyAboutPlayerReadiness; once the count of reports equals the server's client count, the
 * server spawns the operation-stage sync manager and additively loads GlobalLogic. When that load
 * ends, MultiplayerUnloadLoader unloads MapLoader and detaches itself. Each [Server] method
 * repeats an IsServer check that logs a warning and returns on non-server instances, and
 * StopHostOrClient is the client-side counterpart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FishNet;
using FishNet.Connection;
using FishNet.Managing.Logging;
using FishNet.Managing.Scened;
using FishNet.Object;
using JalroRen.Scenarios;
using NWH.VehiclePhysics2;
using VehicleController = JalroRen.Vehicles.VehicleController;
using UnityEngine;
using UnityEngine.SceneManagement;

public class LocalNetworkManager : MonoBehaviour
{
    /// <summary>
    /// Filled and emptied only through AddPlayer and RemovePlayer; the key is the FishNet
    /// connection id, not the account id.
    /// </summary>
    private readonly Dictionary<int, NetworkPlayer> playersLookup = new();

    private NetworkPlayer hostPlayer;
    /// <summary>
    /// Counts readiness reports in the current round; it returns to zero once it reaches the
    /// server's client count.
    /// </summary>
    private int playersReadyToPlay;
    private bool multiplayerEnabled;

    private static LocalNetworkManager instance;

    public const string LOG_NETWORK_COMP_INACTIVE = "Cannot complete action because the server is not active on this instance.";
    
    public OperationStageMultiplayerSyncManager OperationStageMultiplayerSyncManager { get; set; }

    public bool MultiplayerEnabled
    {
        get { return multiplayerEnabled; }
        // The flag is also pushed to VehicleController's static state, so vehicles follow the same
        // mode as this manager.
        set
        {
            multiplayerEnabled = value;
            VehicleController.SetIsMultiplayerEnabled(value);
        }
    }

    public static LocalNetworkManager GetInstance()
    {
        return instance;
    }

    public string GetLocalPlayerAccountName()
    {
        return Steamworks.SteamFriends.GetPersonaName();
    }

    public ulong GetLocalPlayerAccountId()
    {
        return Steamworks.SteamUser.GetSteamID().m_SteamID;
    }

    [Server]
    public NetworkConnection ServerGetPlayerConnection(NetworkPlayer player)
    {
        foreach (var networkPlayer in GetPlayers())
        {
            if (networkPlayer.GetAccountId() == player.GetAccountId())
            {
                return networkPlayer.Owner;
            }
        }

        return null;
    }

    public List<NetworkPlayer> GetPlayers()
    {
        // Returns a copy, so callers can iterate it while players are added or removed.
        return new List<NetworkPlayer>(playersLookup.Values);
    }

    public NetworkPlayer GetPlayer(int connectionId)
    {
        if (!playersLookup.TryGetValue(connectionId, out NetworkPlayer networkPlayer))
        {
            return null;
        }

        return networkPlayer;
    }

    /// <summary>
    /// Linear scan over a copy of the values; if two players share an account id, whichever the
    /// dictionary yields first is returned.
    /// </summary>
    public NetworkPlayer GetPlayer(ulong accountId)
    {
        foreach (var playerPair in GetPlayers())
        {
            if (playerPair.GetAccountId() == accountId)
                return playerPair;
        }

        return null;
    }

    private NetworkConnection[] GetPlayersConnections()
    {
        // Uses the server's client table rather than playersLookup, so scene operations reach
        // every connected client, registered as a player or not.
        return InstanceFinder.ServerManager.Clients.Values.ToArray();
    }

    public NetworkPlayer GetOwnedPlayer()
    {
        // The key is the local client's ClientId; before this client's player has been added the
        // method logs a warning and returns null.
        var clientId = InstanceFinder.ClientManager.Connection.ClientId;
        if (!playersLookup.ContainsKey(clientId))
        {
            Debug.LogWarning("Player with that client's ownership has not been found.");
            return null;
        }
        return playersLookup[clientId];
    }
    
    public int GetPlayersCount()
    {
        // Counts server clients, not registered players, and the readiness check compares against
        // this number.
        return InstanceFinder.ServerManager.Clients.Count;
    }

    public NetworkPlayer GetHostPlayer()
    {
        return hostPlayer;
    }

    public void SetHostPlayer(NetworkPlayer networkPlayer)
    {
        hostPlayer = networkPlayer;
    }

    private void Awake()
    {
        // The first instance becomes the singleton; any later one destroys its own GameObject.
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            Destroy(gameObject);
        }

        // Applied to the root so the whole hierarchy this component sits in survives scene loads.
        DontDestroyOnLoad(transform.root);
    }

    public void AddPlayer(int connectionId, NetworkPlayer networkPlayer)
    {
        // Dictionary.Add throws an ArgumentException if the connection id is already registered.
        playersLookup.Add(connectionId, networkPlayer);
    }

    public void RemovePlayer(int connectionId)
    {
        playersLookup.Remove(connectionId);
    }
    
    /// <summary>
    /// Loads maps for multiple players and sets the currently loaded level.
    /// </summary>
    [Server]
    public void MultiplayerLoadMaps(List<string> maps, ReplaceOption replaceOption, int activeSceneIndex = -1)
    {
        if (!InstanceFinder.IsServer)
        {
            InstanceFinder.NetworkManager?.LogWarning(
                $"Cannot complete action because server is not active. This may also occur if the object is not yet initialized or if it does not contain a NetworkObject component. This message may be disabled by setting the Logging field in your attribute to {LoggingType.Off}");
            return;
        }
        
        // One lookup per map, in the same order as maps, so activeSceneIndex indexes straight into
        // the list.
        SceneLookupData[] sceneLookupData = new SceneLookupData[maps.Count];

        for (int i = 0; i < maps.Count; i++)
        {
            sceneLookupData[i] = new SceneLookupData() { Name = maps[i] };
        }

        SceneLoadData sceneLoadData = new SceneLoadData(sceneLookupData)
        {
            ReplaceScenes = replaceOption
        };

        // Example: maps ["A", "B"] with activeSceneIndex 1 makes B the preferred active scene; a
        // negative index keeps the default, and an index of 2 or more would throw
        // IndexOutOfRangeException.
        if(activeSceneIndex >= 0)
            sceneLoadData.PreferredActiveScene = sceneLookupData[activeSceneIndex];
        
        InstanceFinder.SceneManager.LoadConnectionScenes(GetPlayersConnections(), sceneLoadData);
    }

    [Server]
    private void MultiplayerUnloadMaps(List<string> maps)
    {
        if (!InstanceFinder.IsServer)
        {
            InstanceFinder.NetworkManager?.LogWarning(
                $"Cannot complete action because server is not active. This may also occur if the object is not yet initialized or if it does not contain a NetworkObject component. This message may be disabled by setting the Logging field in your attribute to {LoggingType.Off}");
            return;
        }
        
        var sceneUnloadData = new SceneUnloadData(maps);
        InstanceFinder.SceneManager.UnloadConnectionScenes(GetPlayersConnections(), sceneUnloadData);
    }

    [Server]
    public void MoveToMainMenu(Action<SceneLoadEndEventArgs> action)
    {
        if (!InstanceFinder.IsServer)
        {
            InstanceFinder.NetworkManager?.LogWarning(
                $"Cannot complete action because server is not active. This may also occur if the object is not yet initialized or if it does not contain a NetworkObject component. This message may be disabled by setting the Logging field in your attribute to {LoggingType.Off}");
            return;
        }
        
        // ReplaceOption.All swaps every loaded scene for the main menu; the caller's handler is
        // attached to OnLoadEnd afterward, and detaching it is left to the caller.
        var scene = new List<string> { "NewMainMenu" };
        MultiplayerLoadMaps(scene, ReplaceOption.All);
        InstanceFinder.SceneManager.OnLoadEnd += action;
    }
    
    [Server]
    public void NotifyAboutPlayerReadiness() 
    {
        if (!InstanceFinder.IsServer)
        {
            InstanceFinder.NetworkManager?.LogWarning(
                $"Cannot complete action because server is not active. This may also occur if the object is not yet initialized or if it does not contain a NetworkObject component. This message may be disabled by setting the Logging field in your attribute to {LoggingType.Off}");
            return;
        }
        
        // Example: with three clients connected, the third report makes the count 3 == 3 and
        // starts the shared stage; the first two only increment.
        playersReadyToPlay++;
        
        if (playersReadyToPlay == GetPlayersCount())
        {
            // Spawned through EntityManager at this object's position, and the component is kept
            // for later access through the property.
            OperationStageMultiplayerSyncManager = EntityManager.GetInstance().SpawnObjectThroughNetwork(Enums.Prefab.OperationStageMultiplayerSyncManager, transform.position, null).GetComponent<OperationStageMultiplayerSyncManager>();
            
            var scene = new List<string> { "GlobalLogic" };
            // ReplaceOption.None loads GlobalLogic on top of the scenes already loaded.
            MultiplayerLoadMaps(scene, ReplaceOption.None);
            
            // When the GlobalLogic load finishes, the handler unloads MapLoader.
            InstanceFinder.SceneManager.OnLoadEnd += MultiplayerUnloadLoader;
            playersReadyToPlay = 0;
        }
    }

    [Server]
    private void MultiplayerUnloadLoader(SceneLoadEndEventArgs args)
    {
        if (!InstanceFinder.IsServer)
        {
            InstanceFinder.NetworkManager?.LogWarning(
                $"Cannot complete action because server is not active. This may also occur if the object is not yet initialized or if it does not contain a NetworkObject component. This message may be disabled by setting the Logging field in your attribute to {LoggingType.Off}");
            return;
        }
        
        var scene = new List<string> { "MapLoader" };
        MultiplayerUnloadMaps(scene);
        // The handler detaches itself, so each readiness round unloads MapLoader only once.
        InstanceFinder.SceneManager.OnLoadEnd -= MultiplayerUnloadLoader;
    }

    [Client]
    public void StopHostOrClient()
    {
        if (!InstanceFinder.IsClient)
        {
            InstanceFinder.NetworkManager?.LogWarning(
                $"Cannot complete action because client is not active. This may also occur if the object is not yet initialized or if it does not contain a NetworkObject component. This message may be disabled by setting the Logging field in your attribute to {LoggingType.Off}.");
            return;
        }

        // A host runs both sides, so the server is stopped here and the client connection in the
        // next check; a pure client only reaches the second step.
        if (InstanceFinder.IsHost)
        {
            InstanceFinder.ServerManager.StopConnection(true);
        }

        if (InstanceFinder.IsClient)
        {
            InstanceFinder.ClientManager.StopConnection();
        }
    }
}
