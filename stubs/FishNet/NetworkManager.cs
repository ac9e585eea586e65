// Stand-in for FishNet's NetworkManager (FishNet.Managing) and InstanceFinder (FishNet). One process is the host:
// ServerManager.StartConnection starts the server, ClientManager.StartConnection connects this process's own client
// to it, or to the server another NetworkManager of this process has started (another player's host). Until they are
// started InstanceFinder answers not server / not client; while an RPC is delivered to one, it answers from that one.
using System.Collections.Generic;
using System.Linq;
using FishNet.Connection;
using FishNet.Managing.Client;
using FishNet.Managing.Server;
using UnityEngine;

namespace FishNet.Managing
{
    public class NetworkManager : MonoBehaviour
    {
        /// <summary>The connection of nobody: the owner of an unowned object.</summary>
        public static readonly NetworkConnection EmptyConnection = new NetworkConnection(-1);
        internal static NetworkManager Instance;

        public ServerManager ServerManager { get; }
        public ClientManager ClientManager { get; }
        public SceneManager SceneManager { get; }

        public bool IsServer => ServerManager.Started;
        public bool IsClient => ClientManager.Started;

        public NetworkManager()
        {
            ServerManager = new ServerManager(this);
            ClientManager = new ClientManager(this);
            SceneManager = new SceneManager(this);
        }

        void Awake()
        {
            if (Instance == null) Instance = this;
            DontDestroyOnLoad(gameObject);
            UnityEngine.SceneManagement.SceneManager.sceneLoaded += (scene, mode) => { if (this && IsServer) ServerManager.SpawnSceneObjects(); };
        }

        void OnDestroy()
        {
            if (Instance == this) Instance = null;
        }

        void Update()
        {
            SceneManager.RunQueued();
            FishNet.Object.Rpcs.Deliver(this);
        }

        void LateUpdate()
        {
            foreach (var nob in ServerManager.Spawned.ToArray())
                if (nob) foreach (var b in nob.Behaviours) b.CheckSyncVars(IsServer, IsClient);
        }

        public void LogWarning(string message) => Debug.LogWarning(message);

        /// <summary>Does what this NetworkManager's process does (another player's, for a second NetworkManager): while the
        /// action runs, InstanceFinder answers from this one.</summary>
        public void Run(System.Action action)
        {
            var current = Instance;
            Instance = this;
            try { action(); }
            finally { Instance = current; }
        }
    }
}

namespace FishNet
{
    using FishNet.Managing;

    /// <summary>Finds the NetworkManager and answers the network's state from it.</summary>
    public static class InstanceFinder
    {
        public static NetworkManager NetworkManager => NetworkManager.Instance ? NetworkManager.Instance : (NetworkManager.Instance = UnityEngine.Object.FindObjectOfType<NetworkManager>());
        public static ServerManager ServerManager => NetworkManager?.ServerManager;
        public static ClientManager ClientManager => NetworkManager?.ClientManager;
        public static SceneManager SceneManager => NetworkManager?.SceneManager;

        public static bool IsServer => NetworkManager != null && NetworkManager.IsServer;
        public static bool IsClient => NetworkManager != null && NetworkManager.IsClient;
        public static bool IsHost => IsServer && IsClient;
        public static bool IsClientOnly => IsClient && !IsServer;
        public static bool IsServerOnly => IsServer && !IsClient;
    }
}
