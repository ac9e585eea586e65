// Stand-in for FishNet's RPC sending and receiving: what its code generator writes into a [ServerRpc]/[ObserversRpc]/
// [TargetRpc] method and the messages its transport carries. The call does not run where it is made (unless the attribute
// says RunLocally): while this side's client (ServerRpc) or server (ObserversRpc/TargetRpc) is not running it is dropped, else
// it is delivered on the next tick to the server, or to each client observing the object (a TargetRpc to the client holding
// the connection given first), including the client of another NetworkManager. A delivered call runs with InstanceFinder
// answering from the receiving NetworkManager, as it would in that process. A ServerRpc's optional last connection
// parameter arrives as the calling client's connection.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using FishNet.Connection;
using FishNet.Managing;
using FishNet.Managing.Client;
using UnityEngine;

namespace FishNet.Object
{
    internal static class Rpcs
    {
        class Message
        {
            public NetworkManager To;
            public bool ToServer;
            public int Frame;
            public NetworkBehaviour Target;
            public Action Run;
        }

        static readonly List<Message> messages = new List<Message>();
        static MethodBase delivering;

        /// <summary>Harmony's prefix of an RPC method: true runs its body here and now.</summary>
        internal static bool Send(NetworkBehaviour __instance, MethodBase __originalMethod, object[] __args)
        {
            if (delivering == __originalMethod)
            {
                delivering = null;
                return true;
            }
            var serverRpc = __originalMethod.GetCustomAttribute<ServerRpcAttribute>();
            var observersRpc = __originalMethod.GetCustomAttribute<ObserversRpcAttribute>();
            var targetRpc = __originalMethod.GetCustomAttribute<TargetRpcAttribute>();
            var args = (object[])__args.Clone();
            var parameters = __originalMethod.GetParameters();
            if (serverRpc != null && parameters.Length > 0 && parameters[^1].ParameterType == typeof(NetworkConnection) && parameters[^1].IsOptional)
                args[^1] = InstanceFinder.ClientManager.Connection;
            Action run = () =>
            {
                delivering = __originalMethod;
                __originalMethod.Invoke(__instance, args);
            };
            if (serverRpc != null)
            {
                if (!serverRpc.RequireOwnership || __instance.IsOwner) ToServer(__instance, run);
                return serverRpc.RunLocally;
            }
            if (targetRpc != null) ToClients(__instance, run, (connection, client) => connection == __args[0] as NetworkConnection);
            else ToClients(__instance, run, (connection, client) => !(observersRpc.ExcludeServer && client.NetworkManager == InstanceFinder.NetworkManager)
                && !(connection == __instance.Owner && (observersRpc.ExcludeOwner || !observersRpc.IncludeOwner)));
            return targetRpc?.RunLocally ?? observersRpc.RunLocally;
        }

        /// <summary>Sends a call from this side's client to its server.</summary>
        internal static void ToServer(NetworkBehaviour target, Action run)
        {
            if (target.IsClient) Queue(InstanceFinder.ClientManager.Host.NetworkManager, true, target, run);
        }

        /// <summary>Sends a call from this side's server to each of its clients that the filter lets through.</summary>
        internal static void ToClients(NetworkBehaviour target, Action run, Func<NetworkConnection, ClientManager, bool> filter)
        {
            if (!target.IsServer) return;
            foreach (var (connection, client) in InstanceFinder.ServerManager.Connected)
                if (filter(connection, client)) Queue(client.NetworkManager, false, target, run);
        }

        static void Queue(NetworkManager to, bool toServer, NetworkBehaviour target, Action run) =>
            messages.Add(new Message { To = to, ToServer = toServer, Frame = Time.frameCount, Target = target, Run = run });

        /// <summary>Runs the calls sent to this NetworkManager before this frame (called by it each frame).</summary>
        internal static void Deliver(NetworkManager to)
        {
            var arrived = messages.Where(m => m.To == to && m.Frame < Time.frameCount).ToList();
            messages.RemoveAll(m => arrived.Contains(m) || !m.To); // a NetworkManager gone receives nothing
            var current = NetworkManager.Instance;
            foreach (var m in arrived)
            {
                if (!m.Target || !(m.ToServer ? to.IsServer : to.IsClient)) continue;
                NetworkManager.Instance = to;
                try { m.Run(); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
                catch (Exception e) { Debug.LogException(e); }
                finally { delivering = null; NetworkManager.Instance = current; }
            }
        }
    }
}
