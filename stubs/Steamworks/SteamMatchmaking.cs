// Stand-in for Steamworks.NET's SteamMatchmaking: lobbies exist in this process only. Creating one posts
// LobbyCreated_t and LobbyEnter_t; a lobby list returns the lobbies created here; another player's user may join them.
using System.Collections.Generic;
using System.Linq;

namespace Steamworks
{
    public enum ELobbyType { k_ELobbyTypePrivate, k_ELobbyTypeFriendsOnly, k_ELobbyTypePublic, k_ELobbyTypeInvisible }
    public enum ELobbyDistanceFilter { k_ELobbyDistanceFilterClose, k_ELobbyDistanceFilterDefault, k_ELobbyDistanceFilterFar, k_ELobbyDistanceFilterWorldwide }
    public enum EChatRoomEnterResponse { k_EChatRoomEnterResponseSuccess = 1, k_EChatRoomEnterResponseDoesntExist = 2, k_EChatRoomEnterResponseNotAllowed = 3, k_EChatRoomEnterResponseFull = 4 }

    public struct LobbyCreated_t
    {
        public EResult m_eResult;
        public ulong m_ulSteamIDLobby;
    }

    public struct LobbyEnter_t
    {
        public ulong m_ulSteamIDLobby;
        public uint m_EChatRoomEnterResponse;
    }

    public struct LobbyMatchList_t { public uint m_nLobbiesMatching; }
    public struct LobbyDataUpdate_t { public ulong m_ulSteamIDLobby; }
    public struct LobbyChatUpdate_t { public ulong m_ulSteamIDLobby; }
    public struct GameLobbyJoinRequested_t { public CSteamID m_steamIDLobby; }

    public static class SteamMatchmaking
    {
        class Lobby
        {
            public int maxMembers;
            public bool joinable = true;
            public readonly List<CSteamID> members = new List<CSteamID>();
            public readonly Dictionary<string, string> data = new Dictionary<string, string>();
        }

        static readonly Dictionary<CSteamID, Lobby> lobbies = new Dictionary<CSteamID, Lobby>();
        static ulong nextLobby = 109775240000000001UL;
        static int resultCount = 50;
        static List<CSteamID> lastList = new List<CSteamID>();

        static SteamMatchmaking() { SteamAPI.ShutDown += lobbies.Clear; }

        /// <summary>
        /// This returns nothing, where Steamworks.NET returns a SteamAPICall_t. The results arrive
        /// only as the two posted callbacks, LobbyCreated_t first, and both are delivered at the
        /// next SteamAPI.RunCallbacks.
        /// </summary>
        public static void CreateLobby(ELobbyType type, int maxMembers)
        {
            SteamAPI.Check();
            CSteamID id = new CSteamID(nextLobby++);
            // Here only invisible lobbies are closed and left out of lobby lists. In Steam an
            // invisible lobby can still be found by search, and private and friends-only lobbies
            // stay out of the list, but this stub lists them.
            lobbies[id] = new Lobby { maxMembers = maxMembers, joinable = type != ELobbyType.k_ELobbyTypeInvisible };
            lobbies[id].members.Add(SteamUser.LocalUser);
            SteamAPI.Post(new LobbyCreated_t { m_eResult = EResult.k_EResultOK, m_ulSteamIDLobby = id.m_SteamID });
            SteamAPI.Post(new LobbyEnter_t { m_ulSteamIDLobby = id.m_SteamID, m_EChatRoomEnterResponse = (uint)EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess });
        }

        public static void JoinLobby(CSteamID id)
        {
            SteamAPI.Check();
            var response = Join(id, SteamUser.LocalUser);
            SteamAPI.Post(new LobbyEnter_t { m_ulSteamIDLobby = id.m_SteamID, m_EChatRoomEnterResponse = (uint)response });
        }

        /// <summary>Another player's Steam user (of another player's process: another NetworkManager here) joins a lobby of
        /// this process, as its own JoinLobby would; this process's members are told (LobbyChatUpdate_t). Answers whether it got in.</summary>
        public static bool JoinLobbyAs(CSteamID user, CSteamID id)
        {
            SteamAPI.Check();
            return Join(id, user) == EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess;
        }

        static EChatRoomEnterResponse Join(CSteamID id, CSteamID user)
        {
            if (!lobbies.TryGetValue(id, out Lobby lobby))
                return EChatRoomEnterResponse.k_EChatRoomEnterResponseDoesntExist;
            if (lobby.members.Contains(user))
                return EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess;
            if (!lobby.joinable)
                return EChatRoomEnterResponse.k_EChatRoomEnterResponseNotAllowed;
            if (lobby.members.Count >= lobby.maxMembers)
                return EChatRoomEnterResponse.k_EChatRoomEnterResponseFull;
            lobby.members.Add(user);
            SteamAPI.Post(new LobbyChatUpdate_t { m_ulSteamIDLobby = id.m_SteamID });
            return EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess;
        }

        public static void LeaveLobby(CSteamID id)
        {
            SteamAPI.Check();
            if (!lobbies.TryGetValue(id, out Lobby lobby))
                return;
            lobby.members.Remove(SteamUser.LocalUser);
            if (lobby.members.Count == 0)
                lobbies.Remove(id);
        }

        /// <summary>
        /// This counts the members of any lobby this process holds, whereas Steam gives the members
        /// only to a user inside the lobby.
        /// </summary>
        public static int GetNumLobbyMembers(CSteamID id)
        {
            SteamAPI.Check();
            return lobbies.TryGetValue(id, out Lobby lobby) ? lobby.members.Count : 0;
        }

        public static CSteamID GetLobbyMemberByIndex(CSteamID id, int index)
        {
            SteamAPI.Check();
            return lobbies.TryGetValue(id, out Lobby lobby) && index < lobby.members.Count ? lobby.members[index] : default;
        }

        /// <summary>
        /// Any caller may set data here; in Steam only the lobby's owner can.
        /// </summary>
        public static bool SetLobbyData(CSteamID id, string key, string value)
        {
            SteamAPI.Check();
            if (!lobbies.TryGetValue(id, out Lobby lobby))
                return false;
            lobby.data[key] = value;
            SteamAPI.Post(new LobbyDataUpdate_t { m_ulSteamIDLobby = id.m_SteamID });
            return true;
        }

        public static string GetLobbyData(CSteamID id, string key)
        {
            SteamAPI.Check();
            return lobbies.TryGetValue(id, out Lobby lobby) && lobby.data.TryGetValue(key, out string value) ? value : "";
        }

        public static bool RequestLobbyData(CSteamID id)
        {
            SteamAPI.Check();
            SteamAPI.Post(new LobbyDataUpdate_t { m_ulSteamIDLobby = id.m_SteamID });
            return lobbies.ContainsKey(id);
        }

        public static bool SetLobbyJoinable(CSteamID id, bool joinable)
        {
            SteamAPI.Check();
            if (!lobbies.TryGetValue(id, out Lobby lobby))
                return false;
            lobby.joinable = joinable;
            return true;
        }

        public static void AddRequestLobbyListResultCountFilter(int maxResults) => resultCount = maxResults;

        /// <summary>
        /// The filter is ignored here; Steam narrows the search by region distance.
        /// </summary>
        public static void AddRequestLobbyListDistanceFilter(ELobbyDistanceFilter filter) { }

        public static void RequestLobbyList()
        {
            SteamAPI.Check();
            lastList = lobbies.Where(l => l.Value.joinable).Select(l => l.Key).Take(resultCount).ToList();
            resultCount = 50;
            SteamAPI.Post(new LobbyMatchList_t { m_nLobbiesMatching = (uint)lastList.Count });
        }

        public static CSteamID GetLobbyByIndex(int index)
        {
            SteamAPI.Check();
            return index < lastList.Count ? lastList[index] : default;
        }
    }
}
