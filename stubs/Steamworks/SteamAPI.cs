// Stand-in for Steamworks.NET's core: SteamAPI (start and the callback pump), CSteamID, Callback<T> and
// the result enums. Steam runs in this process with one local user once SteamAPI.Init() has been called
// (by the start or a test); before that, and after SteamAPI.Shutdown(), every Steam call answers "not initialised".
using System;
using System.Collections.Generic;

namespace Steamworks
{
    public enum EResult { k_EResultOK = 1, k_EResultFail = 2, k_EResultNotLoggedOn = 21, k_EResultInvalidParam = 8 }

    public static class SteamAPI
    {
        static readonly Queue<Action> pending = new Queue<Action>();

        public static bool IsInitialized { get; private set; }

        /// <summary>Starts Steam here: one local user, signed in to nothing outside this process.</summary>
        public static bool Init()
        {
            IsInitialized = true;
            return true;
        }

        /// <summary>Ends Steam here: its lobbies, waiting callbacks and callback handlers go with it.</summary>
        public static void Shutdown()
        {
            IsInitialized = false;
            pending.Clear();
            ShutDown?.Invoke();
        }

        internal static event Action ShutDown;

        public static void RunCallbacks()
        {
            for (int n = pending.Count; n > 0; n--)
                pending.Dequeue()();
        }

        internal static void Post<T>(T value) => pending.Enqueue(() => Callback<T>.Dispatch(value));
        internal static void PostAction(Action action) => pending.Enqueue(action);

        internal static void Check()
        {
            if (!IsInitialized)
                throw new InvalidOperationException("Steamworks is not initialized.");
        }
    }

    public struct CSteamID : IEquatable<CSteamID>
    {
        public ulong m_SteamID;

        public CSteamID(ulong id) { m_SteamID = id; }

        public static explicit operator CSteamID(ulong id) => new CSteamID(id);
        public bool Equals(CSteamID other) => m_SteamID == other.m_SteamID;
        public override bool Equals(object other) => other is CSteamID id && Equals(id);
        public override int GetHashCode() => m_SteamID.GetHashCode();
        public override string ToString() => m_SteamID.ToString();
    }

    /// <summary>A handler of one kind of Steam callback; handlers run in SteamAPI.RunCallbacks.</summary>
    public sealed class Callback<T>
    {
        static readonly List<Callback<T>> registered = new List<Callback<T>>();
        static Callback() { SteamAPI.ShutDown += registered.Clear; }
        readonly Action<T> func;

        Callback(Action<T> func) { this.func = func; }

        public static Callback<T> Create(Action<T> func)
        {
            Callback<T> callback = new Callback<T>(func);
            registered.Add(callback);
            return callback;
        }

        internal static void Dispatch(T value)
        {
            foreach (Callback<T> callback in registered.ToArray())
                callback.func(value);
        }
    }
}
