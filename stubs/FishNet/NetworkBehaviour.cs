// Stand-in for FishNet's NetworkBehaviour and its attributes (FishNet.Object). One process is host, server and client:
// IsServer/IsClient answer from the NetworkManager stand-in's started state; a [ServerRpc]/[ObserversRpc]/[TargetRpc]
// method called by the game is sent as Rpcs.cs says. The members the already-generated code overrides and calls
// (NetworkInitialize___Early, Awake___UserLogic, Register*/Send*_Internal) send the written RPC from the writer to the
// registered reader on the receiving side.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using FishNet.Connection;
using FishNet.Managing;
using FishNet.Managing.Client;
using FishNet.Managing.Logging;
using FishNet.Managing.Server;
using FishNet.Object.Delegating;
using FishNet.Object.Synchronizing;
using FishNet.Serializing;
using FishNet.Transporting;
using UnityEngine;

namespace FishNet.Object
{
    [AttributeUsage(AttributeTargets.Method)]
    public class ServerRpcAttribute : Attribute { public bool RequireOwnership = true; public bool RunLocally; }

    [AttributeUsage(AttributeTargets.Method)]
    public class ObserversRpcAttribute : Attribute { public bool ExcludeOwner; public bool ExcludeServer; public bool IncludeOwner = true; public bool BufferLast; public bool RunLocally; }

    [AttributeUsage(AttributeTargets.Method)]
    public class TargetRpcAttribute : Attribute { public bool RunLocally; }

    [AttributeUsage(AttributeTargets.Method)]
    public class ServerAttribute : Attribute { public LoggingType Logging = LoggingType.Warning; }

    [AttributeUsage(AttributeTargets.Method)]
    public class ClientAttribute : Attribute { public LoggingType Logging = LoggingType.Warning; public bool RequireOwnership; }

    public enum DespawnType : byte { Destroy = 0, Pool = 1 }

    public abstract class NetworkBehaviour : MonoBehaviour
    {
        static readonly HashSet<Type> awakeChecked = new HashSet<Type>();
        // Runtime state kept per instance (not copied when Instantiate copies the component's fields).
        class State
        {
            public readonly Dictionary<uint, ServerRpcDelegate> ServerRpcs = new Dictionary<uint, ServerRpcDelegate>();
            public readonly Dictionary<uint, ClientRpcDelegate> ObserversRpcs = new Dictionary<uint, ClientRpcDelegate>();
            public List<(FieldInfo field, MethodInfo onChange, object last)> WatchedSyncVars;
        }
        static readonly ConditionalWeakTable<NetworkBehaviour, State> states = new ConditionalWeakTable<NetworkBehaviour, State>();
        State state => states.GetOrCreateValue(this);
        NetworkObject networkObject;

        protected NetworkBehaviour()
        {
            // FishNet's code generator renames a user Awake to Awake___UserLogic and writes an Awake that runs
            // NetworkInitialize___Early, Awake___UserLogic, NetworkInitialize__Late. Where a class carries that
            // generated code, the engine stand-in's Awake message goes to that sequence.
            var type = GetType();
            if (!awakeChecked.Add(type)) return;
            MethodGuards.Apply(type);
            var userLogic = type.GetMethod(nameof(Awake___UserLogic)).DeclaringType;
            var awake = Engine.FindMethod(type, "Awake")?.DeclaringType ?? typeof(NetworkBehaviour);
            if (userLogic != typeof(NetworkBehaviour) && (userLogic == awake || userLogic.IsSubclassOf(awake)))
                Engine.UseMessageMethod(type, "Awake", typeof(NetworkBehaviour).GetMethod(nameof(GeneratedAwake), BindingFlags.Instance | BindingFlags.NonPublic));
        }

        void GeneratedAwake()
        {
            NetworkInitialize___Early();
            Awake___UserLogic();
            NetworkInitialize__Late();
        }

        public virtual void Awake() { }
        public virtual void Awake___UserLogic() { }
        public virtual void NetworkInitialize___Early() { }
        public virtual void NetworkInitialize__Late() { }
        public virtual void NetworkInitializeIfDisabled()
        {
            NetworkInitialize___Early();
            NetworkInitialize__Late();
        }
        public virtual bool ReadSyncVar(PooledReader reader, uint index, bool asServer) => false;

        public NetworkObject NetworkObject
        {
            get
            {
                if (networkObject is null) networkObject = gameObjectValue.GetComponentInParent<NetworkObject>(true) ?? gameObjectValue.AddComponent<NetworkObject>(); // kept, as FishNet keeps it: a destroyed behaviour still answers
                return networkObject;
            }
        }
        public NetworkManager NetworkManager => InstanceFinder.NetworkManager;
        public ServerManager ServerManager => InstanceFinder.ServerManager;
        public ClientManager ClientManager => InstanceFinder.ClientManager;

        public bool IsServer => NetworkObject.IsNetworked && InstanceFinder.IsServer;
        public bool IsClient => NetworkObject.IsNetworked && InstanceFinder.IsClient;
        public bool IsHost => IsServer && IsClient;
        public bool IsClientOnly => IsClient && !IsServer;
        public bool IsServerOnly => IsServer && !IsClient;
        public bool IsOwner => NetworkObject.IsOwner;
        public NetworkConnection Owner => NetworkObject.Owner;
        public int OwnerId => Owner.ClientId;

        public virtual void OnStartServer() { }
        public virtual void OnStopServer() { }
        public virtual void OnStartClient() { }
        public virtual void OnStopClient() { }
        public virtual void OnOwnershipServer(NetworkConnection prevOwner) { }
        public virtual void OnOwnershipClient(NetworkConnection prevOwner) { }

        public void GiveOwnership(NetworkConnection newOwner) => NetworkObject.GiveOwnership(newOwner);
        public void RemoveOwnership() => NetworkObject.RemoveOwnership();
        public void Spawn(GameObject go, NetworkConnection ownerConnection = null) => ServerManager.Spawn(go, ownerConnection);
        public void Despawn(DespawnType? despawnType = null) => ServerManager.Despawn(gameObject, despawnType);
        public void Despawn(GameObject go, DespawnType? despawnType = null) => ServerManager.Despawn(go, despawnType);

        protected internal void RegisterServerRpc_Internal(uint hash, ServerRpcDelegate del) => state.ServerRpcs[hash] = del;
        protected internal void RegisterObserversRpc_Internal(uint hash, ClientRpcDelegate del) => state.ObserversRpcs[hash] = del;

        /// <summary>The client sends a written [ServerRpc]: the server reads and runs it on the next tick.</summary>
        protected internal void SendServerRpc_Internal(uint hash, PooledWriter methodWriter, Channel channel)
        {
            if (!state.ServerRpcs.ContainsKey(hash)) NetworkInitializeIfDisabled();
            if (!state.ServerRpcs.TryGetValue(hash, out var reader)) return;
            var bytes = methodWriter.GetBytes();
            var sender = ClientManager.Connection;
            Rpcs.ToServer(this, () => reader(new PooledReader(bytes), channel, sender));
        }

        /// <summary>The server sends a written [ObserversRpc] to the observers: each reads and runs it on the next tick.</summary>
        protected internal void SendObserversRpc_Internal(uint hash, PooledWriter methodWriter, Channel channel, bool bufferLast, bool excludeServer, bool excludeOwner)
        {
            if (!state.ObserversRpcs.ContainsKey(hash)) NetworkInitializeIfDisabled();
            if (!state.ObserversRpcs.TryGetValue(hash, out var reader)) return;
            var bytes = methodWriter.GetBytes();
            Rpcs.ToClients(this, () => reader(new PooledReader(bytes), channel),
                (connection, client) => !(excludeServer && client.NetworkManager == InstanceFinder.NetworkManager) && !(excludeOwner && connection == Owner));
        }

        /// <summary>Calls the OnChange method of each [SyncVar] field whose value changed since the last look.</summary>
        internal void CheckSyncVars(bool asServer, bool asClient)
        {
            var watchedSyncVars = state.WatchedSyncVars;
            if (watchedSyncVars == null)
            {
                watchedSyncVars = state.WatchedSyncVars = new List<(FieldInfo, MethodInfo, object)>();
                for (var t = GetType(); t != typeof(NetworkBehaviour); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        var sv = f.GetCustomAttribute<SyncVarAttribute>();
                        var m = sv?.OnChange == null ? null : t.GetMethod(sv.OnChange, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                        if (m != null) watchedSyncVars.Add((f, m, f.GetValue(this)));
                    }
            }
            for (int i = 0; i < watchedSyncVars.Count; i++)
            {
                var (field, onChange, last) = watchedSyncVars[i];
                var next = field.GetValue(this);
                if (Equals(last, next)) continue;
                watchedSyncVars[i] = (field, onChange, next);
                if (asServer) onChange.Invoke(this, new[] { last, next, true });
                if (asClient) onChange.Invoke(this, new[] { last, next, false });
            }
        }
    }
}

namespace UnityEngine
{
    public static partial class Engine
    {
        /// <summary>Makes the named message go to the given method for objects of this type (FishNet's generated Awake).</summary>
        internal static void UseMessageMethod(Type type, string name, MethodInfo method) => methods[(type, name)] = method;
    }
}
