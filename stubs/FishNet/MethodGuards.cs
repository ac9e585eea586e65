// Stand-in for FishNet's code generator's guards on [Server] and [Client] methods: the generator writes at the top of
// such a method "return unless the server (the client; the owner, with RequireOwnership) is running here". The stand-in
// puts that check in front of each guarded method of a NetworkBehaviour class (with Harmony) when the class is first made,
// and in front of each RPC method the sending that the generator writes into it (Rpcs.cs).
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;

namespace FishNet.Object
{
    internal static class MethodGuards
    {
        static readonly Harmony harmony = new Harmony("FishNet.MethodGuards");
        static readonly HashSet<MethodInfo> guarded = new HashSet<MethodInfo>();
        const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static void Apply(System.Type type)
        {
            for (var t = type; t != null && t != typeof(NetworkBehaviour); t = t.BaseType)
            {
                // a class carrying the generator's own code sends its RPCs through Send*Rpc_Internal
                bool generated = t.GetMethods(Declared).Any(m => m.Name.StartsWith("RpcWriter___"));
                foreach (var method in t.GetMethods(Declared))
                {
                    string prefix = method.IsDefined(typeof(ServerAttribute)) ? nameof(ServerOnly) : method.IsDefined(typeof(ClientAttribute)) ? nameof(ClientOnly)
                        : IsRpc(method) && !generated ? nameof(Rpcs.Send) : null;
                    if (prefix == null || method.IsAbstract || method.ContainsGenericParameters || !guarded.Add(method))
                        continue;
                    var holder = prefix == nameof(Rpcs.Send) ? typeof(Rpcs) : typeof(MethodGuards);
                    harmony.Patch(method, prefix: new HarmonyMethod(holder.GetMethod(prefix, BindingFlags.Static | BindingFlags.NonPublic)));
                }
            }
        }

        static bool IsRpc(MethodInfo method) =>
            method.IsDefined(typeof(ServerRpcAttribute)) || method.IsDefined(typeof(ObserversRpcAttribute)) || method.IsDefined(typeof(TargetRpcAttribute));

        // A skipped method returns its type's default value.
        static bool ServerOnly(NetworkBehaviour __instance) => __instance.IsServer;

        static bool ClientOnly(NetworkBehaviour __instance, MethodBase __originalMethod) =>
            __instance.IsClient && (!__originalMethod.GetCustomAttribute<ClientAttribute>().RequireOwnership || __instance.IsOwner);
    }
}
