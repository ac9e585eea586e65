// Stand-in for FishNet's ClientManager (FishNet.Managing.Client): the client half of this process. It connects to the
// server half of the same process (the host), else to a server another NetworkManager of this process has started (a
// host reached through the transport); broadcasts go to the handlers the server registered.
using System;
using System.Collections.Generic;
using System.Linq;
using FishNet.Broadcast;
using FishNet.Connection;
using FishNet.Object;
using FishNet.Transporting;

namespace FishNet.Managing.Client
{
    public class ClientManager
    {
        readonly NetworkManager networkManager;
        readonly Dictionary<Type, List<Delegate>> handlers = new Dictionary<Type, List<Delegate>>();
        internal bool Started;
        bool stopping;
        Server.ServerManager server;
        internal NetworkManager NetworkManager => networkManager;
        /// <summary>The server this client is connected to.</summary>
        internal Server.ServerManager Host => server;

        /// <summary>This client's connection; the empty connection while not connected.</summary>
        public NetworkConnection Connection { get; private set; } = NetworkManager.EmptyConnection;
        /// <summary>The connections this client knows of, by ClientId.</summary>
        public Dictionary<int, NetworkConnection> Clients => (server ?? networkManager.ServerManager).Clients;
        public event Action<ClientConnectionStateArgs> OnClientConnectionState;
        public event Action OnAuthenticated;

        internal ClientManager(NetworkManager networkManager) { this.networkManager = networkManager; }

        public bool StartConnection()
        {
            if (Started) return false;
            OnClientConnectionState?.Invoke(new ClientConnectionStateArgs(LocalConnectionState.Starting));
            server = networkManager.ServerManager.Started ? networkManager.ServerManager
                : UnityEngine.Object.FindObjectsOfType<NetworkManager>().Select(m => m.ServerManager).FirstOrDefault(s => s.Started);
            if (server == null)
            {
                // Nothing but a server of this process can be reached.
                OnClientConnectionState?.Invoke(new ClientConnectionStateArgs(LocalConnectionState.Stopped));
                return false;
            }
            Connection = server.ClientConnected(this);
            Started = true;
            OnClientConnectionState?.Invoke(new ClientConnectionStateArgs(LocalConnectionState.Started));
            OnAuthenticated?.Invoke();
            // the objects are this process's own: another manager's client does not start them again
            if (server == networkManager.ServerManager) foreach (var nob in server.Spawned.ToArray()) if (nob) StartObject(nob);
            return true;
        }

        public bool StopConnection()
        {
            // a stop asked for while stopping (by a handler of Stopping) finds the connection already going
            if (!Started || stopping) return false;
            stopping = true;
            OnClientConnectionState?.Invoke(new ClientConnectionStateArgs(LocalConnectionState.Stopping));
            if (server == networkManager.ServerManager)
                foreach (var nob in server.Spawned.ToArray()) if (nob) foreach (var b in nob.Behaviours) b.OnStopClient();
            Started = false;
            var conn = Connection;
            Connection = NetworkManager.EmptyConnection;
            server.ClientDisconnected(conn);
            server = null;
            stopping = false;
            OnClientConnectionState?.Invoke(new ClientConnectionStateArgs(LocalConnectionState.Stopped));
            return true;
        }

        /// <summary>A spawned object starts on this client.</summary>
        internal void StartObject(NetworkObject nob)
        {
            var behaviours = nob.Behaviours;
            foreach (var b in behaviours) b.OnStartClient();
            if (nob.Owner.IsValid) foreach (var b in behaviours) b.OnOwnershipClient(NetworkManager.EmptyConnection);
        }

        public void RegisterBroadcast<T>(Action<T> handler) where T : struct, IBroadcast
        {
            if (!handlers.TryGetValue(typeof(T), out var list)) handlers[typeof(T)] = list = new List<Delegate>();
            list.Add(handler);
        }

        public void UnregisterBroadcast<T>(Action<T> handler) where T : struct, IBroadcast
        {
            if (handlers.TryGetValue(typeof(T), out var list)) list.Remove(handler);
        }

        /// <summary>A broadcast from the server reaches this client's handlers for its type.</summary>
        internal void Receive<T>(T message)
        {
            if (!Started || !handlers.TryGetValue(typeof(T), out var list)) return;
            foreach (Action<T> h in list.ToArray()) h(message);
        }

        public void Broadcast<T>(T message, Channel channel = Channel.Reliable) where T : struct, IBroadcast
        {
            if (!Started)
            {
                networkManager.LogWarning("Cannot send broadcast to server because client is not active.");
                return;
            }
            server.Receive(Connection, message);
        }
    }
}
