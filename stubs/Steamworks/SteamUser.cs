// Stand-in for Steamworks.NET's SteamUser, SteamFriends and SteamUserStats: the one local user, no friends
// and no overlay; the app's achievements (as its configuration lists them) and the user's stats kept in memory for this process.
using System.Collections.Generic;
using System.Linq;

namespace Steamworks
{
    public enum EActivateGameOverlayToWebPageMode { k_EActivateGameOverlayToWebPageMode_Default, k_EActivateGameOverlayToWebPageMode_Modal }

    public struct UserStatsReceived_t { public EResult m_eResult; }
    public struct UserStatsStored_t { public EResult m_eResult; }
    public struct UserAchievementStored_t
    {
        public string m_rgchAchievementName;
        public uint m_nCurProgress;
        public uint m_nMaxProgress;
    }

    public static class SteamUser
    {
        /// <summary>
        /// A fixed ID stands in for the signed-in account that Steam's GetSteamID reports, so every
        /// process of the game gets this same one.
        /// </summary>
        internal static readonly CSteamID LocalUser = new CSteamID(76561197960265729UL);
        /// <summary>The Steam user of another player's process (another NetworkManager in this one).</summary>
        public static readonly CSteamID OtherUser = new CSteamID(76561197960265730UL);

        public static CSteamID GetSteamID()
        {
            SteamAPI.Check();
            return LocalUser;
        }
    }

    public static class SteamFriends
    {
        public static string GetPersonaName()
        {
            SteamAPI.Check();
            // Gives the operating system's user name, not the Steam persona name that the real
            // call returns.
            return System.Environment.UserName;
        }

        public static void ActivateGameOverlay(string dialog) => SteamAPI.Check();

        public static void ActivateGameOverlayToWebPage(string url, EActivateGameOverlayToWebPageMode mode = EActivateGameOverlayToWebPageMode.k_EActivateGameOverlayToWebPageMode_Default) => SteamAPI.Check();

        /// <summary>The local user has no friends to invite here.</summary>
        public static bool InviteUserToGame(CSteamID friend, string connectString)
        {
            SteamAPI.Check();
            return false;
        }
    }

    public static class SteamUserStats
    {
        /// <summary>The app's achievements, as its Steamworks configuration lists them (the start gives them).</summary>
        public static string[] AppAchievements = new string[0];
        static readonly Dictionary<string, bool> achievements = new Dictionary<string, bool>();
        static readonly Dictionary<string, int> stats = new Dictionary<string, int>();
        static readonly List<string> unstored = new List<string>();

        public static bool RequestCurrentStats()
        {
            SteamAPI.Check();
            SteamAPI.Post(new UserStatsReceived_t { m_eResult = EResult.k_EResultOK });
            return true;
        }

        public static bool StoreStats()
        {
            SteamAPI.Check();
            foreach (string name in unstored)
                SteamAPI.Post(new UserAchievementStored_t { m_rgchAchievementName = name });
            unstored.Clear();
            SteamAPI.Post(new UserStatsStored_t { m_eResult = EResult.k_EResultOK });
            return true;
        }

        public static bool SetAchievement(string name)
        {
            SteamAPI.Check();
            if (!AppAchievements.Contains(name)) return false;
            if (!achievements.TryGetValue(name, out bool unlocked) || !unlocked)
                unstored.Add(name);
            achievements[name] = true;
            return true;
        }

        public static bool GetAchievement(string name, out bool achieved)
        {
            SteamAPI.Check();
            achievements.TryGetValue(name, out achieved);
            return AppAchievements.Contains(name);
        }

        public static uint GetNumAchievements()
        {
            SteamAPI.Check();
            return (uint)AppAchievements.Length;
        }

        public static string GetAchievementName(uint index)
        {
            SteamAPI.Check();
            return index < AppAchievements.Length ? AppAchievements[index] : "";
        }

        public static bool SetStat(string name, int value)
        {
            SteamAPI.Check();
            // Any name is accepted and stored here, whereas Steam returns false for a stat that
            // the app's configuration does not define.
            stats[name] = value;
            return true;
        }

        public static bool GetStat(string name, out int value)
        {
            SteamAPI.Check();
            return stats.TryGetValue(name, out value);
        }

        public static bool ResetAllStats(bool achievementsToo)
        {
            SteamAPI.Check();
            stats.Clear();
            if (achievementsToo)
                foreach (string name in achievements.Keys.ToList())
                    achievements[name] = false;
            return true;
        }
    }
}
