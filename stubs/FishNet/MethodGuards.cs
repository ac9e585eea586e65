// Stand-in for FishNet's code generator's guards on [Server] and [Client] methods: the generator writes at the top of
// such a method "return unless the server (the client; the owner, with RequireOwnership) is running here". The stand-in
// puts that check in front of each guarded method of a NetworkBehaviour class (with Harmony) when the class is first made.
using System.Collections.Generic;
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
                foreach (var method in t.GetMethods(Declared))
                {
                    string prefix = method.IsDefined(typeof(ServerAttribute)) ? nameof(ServerOnly) : method.IsDefined(typeof(ClientAttribute)) ? nameof(ClientOnly) : null;
                    if (prefix == null || method.IsAbstract || method.ContainsGenericParameters || !guarded.Add(method))
                        continue;
                    harmony.Patch(method, prefix: new HarmonyMethod(typeof(MethodGuards).GetMethod(prefix, BindingFlags.Static | BindingFlags.NonPublic)));
                }
        }

        // A skipped method returns its type's default value.
        static bool ServerOnly(NetworkBehaviour __instance) => __instance.IsServer;

        static bool ClientOnly(NetworkBehaviour __instance, MethodBase __originalMethod) =>
            __instance.IsClient && (!__originalMethod.GetCustomAttribute<ClientAttribute>().RequireOwnership || __instance.IsOwner);
    }
}
