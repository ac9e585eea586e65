// Stand-in for FishNet's ServerManager (FishNet.Managing.Server): the server half of this process. It holds the
// connected clients (this process's own client, and the client of another NetworkManager in this process), spawns and
// despawns objects, and hands broadcasts to the handlers the client holding the connection registered.
using System;
using System.Collections.Generic;
using System.Linq;
using FishNet.Broadcast;
using FishNet.Connection;
using FishNet.Managing.Client;
using FishNet.Object;
using FishNet.Transporting;
using UnityEngine;

namespace FishNet.Managing.Server
{
    public class ServerManager
    {
        readonly NetworkManager networkManager;
        readonly Dictionary<Type, List<Delegate>> handlers = new Dictionary<Type, List<Delegate>>();
        internal readonly List<NetworkObject> Spawned = new List<NetworkObject>();
        readonly List<NetworkObject> sceneObjects = new List<NetworkObject>();
        internal bool Started;
        readonly Dictionary<NetworkConnection, ClientManager> connected = new Dictionary<NetworkConnection, ClientManager>();
        internal NetworkManager NetworkManager => networkManager;
        /// <summary>The connected clients, each with its connection.</summary>
        internal IEnumerable<(NetworkConnection, ClientManager)> Connected => connected.Select(c => (c.Key, c.Value)).ToArray();

        public Dictionary<int, NetworkConnection> Clients { get; } = new Dictionary<int, NetworkConnection>();
        public event Action<ServerConnectionStateArgs> OnServerConnectionState;
        public event Action<NetworkConnection, RemoteConnectionStateArgs> OnRemoteConnectionState;

        internal ServerManager(NetworkManager networkManager) { this.networkManager = networkManager; }

        /// <summary>
        /// In this stub, Starting and Started are both raised inside this call, and the server
        /// counts as started before it returns; in FishNet the transport reports these states
        /// later.
        /// </summary>
        public bool StartConnection()
        {
            if (Started) return false;
            OnServerConnectionState?.Invoke(new ServerConnectionStateArgs(LocalConnectionState.Starting));
            Started = true;
            OnServerConnectionState?.Invoke(new ServerConnectionStateArgs(LocalConnectionState.Started));
            SpawnSceneObjects();
            return true;
        }

        public bool StopConnection(bool sendDisconnectMessage)
        {
            if (!Started) return false;
            OnServerConnectionState?.Invoke(new ServerConnectionStateArgs(LocalConnectionState.Stopping));
            foreach (var client in connected.Values.ToArray()) client.StopConnection();
            foreach (var nob in Spawned.ToArray()) if (nob) foreach (var b in nob.Behaviours) b.OnStopServer();
            Spawned.Clear();
            sceneObjects.Clear();
            Started = false;
            OnServerConnectionState?.Invoke(new ServerConnectionStateArgs(LocalConnectionState.Stopped));
            return true;
        }

        /// <summary>A client connected: it gets a connection and sees the spawned objects start.</summary>
        internal NetworkConnection ClientConnected(ClientManager client)
        {
            var conn = new NetworkConnection(Enumerable.Range(0, Clients.Count + 1).First(id => !Clients.ContainsKey(id)));
            Clients[conn.ClientId] = conn;
            connected[conn] = client;
            OnRemoteConnectionState?.Invoke(conn, new RemoteConnectionStateArgs(RemoteConnectionState.Started, conn.ClientId));
            return conn;
        }

        internal void ClientDisconnected(NetworkConnection conn)
        {
            Clients.Remove(conn.ClientId);
            connected.Remove(conn);
            foreach (var nob in Spawned.ToArray()) if (nob && nob.Owner == conn) nob.RemoveOwnership();
            OnRemoteConnectionState?.Invoke(conn, new RemoteConnectionStateArgs(RemoteConnectionState.Stopped, conn.ClientId));
        }

        /// <summary>Spawns the networked objects standing in the loaded scenes.</summary>
        internal void SpawnSceneObjects()
        {
            foreach (var b in UnityEngine.Object.FindObjectsOfType<NetworkBehaviour>())
                if (b.NetworkObject.IsNetworked && !b.NetworkObject.IsSpawned)
                {
                    sceneObjects.Add(b.NetworkObject);
                    Spawn(b.NetworkObject.gameObject);
                }
        }

        public void Spawn(GameObject go, NetworkConnection ownerConnection = null)
        {
            if (!Started)
            {
                networkManager.LogWarning("Cannot spawn object because server is not active.");
                return;
            }
            var nob = go.GetComponent<NetworkObject>() ?? go.AddComponent<NetworkObject>();
            if (nob.IsSpawned) return;
            var owner = ownerConnection ?? NetworkManager.EmptyConnection;
            nob.GiveOwnership(owner);
            Spawned.Add(nob);
            var behaviours = nob.Behaviours;
            foreach (var b in behaviours) { b.NetworkInitializeIfDisabled(); b.CheckSyncVars(false, false); }
            foreach (var b in behaviours) b.OnStartServer();
            if (owner.IsValid) foreach (var b in behaviours) b.OnOwnershipServer(NetworkManager.EmptyConnection);
            if (networkManager.ClientManager.Started) networkManager.ClientManager.StartObject(nob);
        }

        public void Despawn(GameObject go, DespawnType? despawnType = null)
        {
            var nob = go != null ? go.GetComponent<NetworkObject>() : null;
            if (nob != null) Despawn(nob, despawnType);
        }

        public void Despawn(NetworkObject nob, DespawnType? despawnType = null)
        {
            if (!nob.IsSpawned) return;
            var behaviours = nob.Behaviours;
            if (networkManager.ClientManager.Started) foreach (var b in behaviours) b.OnStopClient();
            foreach (var b in behaviours) b.OnStopServer();
            Spawned.Remove(nob);
            if (sceneObjects.Remove(nob) || despawnType == DespawnType.Pool) nob.gameObject.SetActive(false);
            else UnityEngine.Object.Destroy(nob.gameObject);
        }

        /// <summary>
        /// requireAuthentication is ignored in this stub, so broadcasts from any connected client
        /// reach these handlers; FishNet drops broadcasts from unauthenticated clients when it is
        /// true.
        /// </summary>
        public void RegisterBroadcast<T>(Action<NetworkConnection, T> handler, bool requireAuthentication = true) where T : struct, IBroadcast
        {
            if (!handlers.TryGetValue(typeof(T), out var list)) handlers[typeof(T)] = list = new List<Delegate>();
            list.Add(handler);
        }

        public void UnregisterBroadcast<T>(Action<NetworkConnection, T> handler) where T : struct, IBroadcast
        {
            if (handlers.TryGetValue(typeof(T), out var list)) list.Remove(handler);
        }

        /// <summary>A broadcast from a client reaches the server's handlers for its type.</summary>
        internal void Receive<T>(NetworkConnection sender, T message)
        {
            if (!Started || !handlers.TryGetValue(typeof(T), out var list)) return;
            foreach (Action<NetworkConnection, T> h in list.ToArray()) h(sender, message);
        }

        public void Broadcast<T>(T message, bool requireAuthenticated = true, Channel channel = Channel.Reliable) where T : struct, IBroadcast
        {
            foreach (var conn in Clients.Values.ToArray()) Broadcast(conn, message, requireAuthenticated, channel);
        }

        /// <summary>
        /// requireAuthenticated and channel are ignored in this stub, and the message is handed
        /// straight to the receiving ClientManager, whereas FishNet sends it through the transport
        /// on the given channel.
        /// </summary>
        public void Broadcast<T>(NetworkConnection connection, T message, bool requireAuthenticated = true, Channel channel = Channel.Reliable) where T : struct, IBroadcast
        {
            if (!Started)
            {
                networkManager.LogWarning("Cannot send broadcast to client because server is not active.");
                return;
            }
            if (connected.TryGetValue(connection, out var client)) client.Receive(message);
        }

        public void Broadcast<T>(HashSet<NetworkConnection> connections, T message, bool requireAuthenticated = true, Channel channel = Channel.Reliable) where T : struct, IBroadcast
        {
            foreach (var conn in connections) Broadcast(conn, message, requireAuthenticated, channel);
        }

        public void BroadcastExcept<T>(NetworkConnection connection, T message, bool requireAuthenticated = true, Channel channel = Channel.Reliable) where T : struct, IBroadcast
        {
            foreach (var conn in Clients.Values.ToArray()) if (conn != connection) Broadcast(conn, message, requireAuthenticated, channel);
        }
    }
}
