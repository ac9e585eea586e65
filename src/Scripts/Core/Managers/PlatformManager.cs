/*
 * Wraps Steam user stats and achievements. Awake keeps only the first instance and registers Steam
 * callbacks for stats received, stats stored and achievement stored. Once Steam is initialized,
 * Update keeps requesting current stats until the request succeeds, and keeps calling StoreStats
 * while storeStats is set until a store succeeds. The setters write through SteamUserStats, store
 * at once and also raise storeStats, so each change is stored again from Update.
 */
using Steamworks;
using UnityEngine;

public class PlatformManager : MonoBehaviour
{
    /// <summary>
    /// Kept in fields so the callback registrations stay referenced for the component's lifetime.
    /// </summary>
    protected Callback<UserStatsReceived_t> m_UserStatsReceived;
    protected Callback<UserStatsStored_t> m_UserStatsStored;
    protected Callback<UserAchievementStored_t> m_UserAchievementStored;

    /// <summary>
    /// Stays false until RequestCurrentStats returns true, so Update retries the request each
    /// frame.
    /// </summary>
    private bool requestedStats = false;
    /// <summary>
    /// While true, Update calls StoreStats each frame until it returns true.
    /// </summary>
    private bool storeStats;

    private static PlatformManager instance;

    public static PlatformManager GetInstance()
    {
        return instance;
    }

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            Destroy(gameObject);
            // Returning here keeps a duplicate from registering a second set of callbacks.
            return;
        }

        m_UserStatsReceived = Callback<UserStatsReceived_t>.Create(OnUserStatsReceived);
        m_UserStatsStored = Callback<UserStatsStored_t>.Create(OnUserStatsStored);
        m_UserAchievementStored = Callback<UserAchievementStored_t>.Create(OnAchievementStored);
    }

    private void Update()
    {
        if (!SteamManager.Initialized)
        {
            return;
        }

        if (!requestedStats)
        {
            // Don't do any work if no manager is available
            if (!SteamManager.Initialized) 
            {
                requestedStats = true;
                return;
            }

            bool bSuccess = SteamUserStats.RequestCurrentStats();
            // This function should return true if no errors were encountered, but 
            // we'll retry until Steam tells us our current stats successfully
            requestedStats = bSuccess;
        }

        if (storeStats)
        {
            bool bSuccess = SteamUserStats.StoreStats();

            storeStats = !bSuccess;
        }
    }

    public void UnlockAchievement(Enums.Achievement achievement)
    {
        // The enum name is used as the Steam API name, so each enum value has to match its
        // achievement's API name exactly.
        UnlockAchievement(achievement.ToString());
    }

    public void UnlockAchievement(string achievement)
    {
        SteamUserStats.SetAchievement(achievement);

        SteamUserStats.StoreStats();

        storeStats = true;

        // When exactly one achievement is still locked, this unlocks ACH_AIRPORT_SIM through the
        // same method, which runs the check again.
        if (AllAchievementsUnlocked())
        {
            UnlockAchievement(Enums.Achievement.ACH_AIRPORT_SIM);
        }
    }

    public bool AchievementUnlocked(Enums.Achievement achievement)
    {
        return AchievementUnlocked(achievement.ToString());
    }

    public bool AchievementUnlocked(string achievement)
    {
        bool unlocked = false;
        SteamUserStats.GetAchievement(achievement, out unlocked);
        return unlocked;
    }

    public void SetAchievementStat(Enums.AchievementStat achievement, int value)
    {
        SteamUserStats.SetStat(achievement.ToString(), value);
        // The result of the immediate store is only logged; storeStats makes Update store again
        // whatever that result was.
        bool succes = SteamUserStats.StoreStats();
        storeStats = true;
        Debug.Log("SetAchievementStat " + achievement.ToString() + ". Result = " + (succes ? "Succes" : "Rejected"));
    }

    public int GetAchievementStat(Enums.AchievementStat achievement)
    {
        int value = default;
        SteamUserStats.GetStat(achievement.ToString(), out value);
        return value;
    }

    public bool AllAchievementsUnlocked()
    {
        int unlocked = 0;

        uint size = 0;
        size = SteamUserStats.GetNumAchievements();

        for (uint i = 0; i < size; i++)
        {
            if (AchievementUnlocked(SteamUserStats.GetAchievementName(i)))
            {
                unlocked += 1;
            }
        }

        Debug.Log(unlocked);
        // Returns true only when exactly one achievement is locked; with 20 achievements, 19
        // unlocked gives true and all 20 unlocked gives false.
        if (unlocked == size - 1)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Reads the stat, adds one and writes it back: a stored 4 becomes 5, which is then stored.
    /// </summary>
    public void IncrementAchievementStat(Enums.AchievementStat achievement)
    {
        int oldValue = GetAchievementStat(achievement);
        int newValue = oldValue + 1;

        SetAchievementStat(achievement, newValue);
    }

    //-----------------------------------------------------------------------------
    // Purpose: We have stats data from Steam. It is authoritative, so update
    //			our data with those results now.
    //-----------------------------------------------------------------------------
    private void OnUserStatsReceived(UserStatsReceived_t pCallback)
    {
        if (!SteamManager.Initialized)
        {
            return;
        }

        // Only a failed request is logged; an OK result changes nothing here.
        if (EResult.k_EResultOK != pCallback.m_eResult)
        {
            LogCreator.UnityLogError("RequestStats - failed, " + pCallback.m_eResult.ToString());
        }
    }

    //-----------------------------------------------------------------------------
    // Purpose: Our stats data was stored!
    //-----------------------------------------------------------------------------
    private void OnUserStatsStored(UserStatsStored_t pCallback)
    {
        if (EResult.k_EResultOK != pCallback.m_eResult)
        {
            if (EResult.k_EResultInvalidParam == pCallback.m_eResult)
            {
                LogCreator.UnityLogError("StoreStats - some failed to validate");
                // Because we have statistics and achievements locked behind accepted types, we get k_EResultInvalidParam
                // when checking confirming stats that are locked. We will refresh our data to make sure we get the latest accepted variations.

                UserStatsReceived_t callback = new UserStatsReceived_t();
                // The synthesized result is OK, so OnUserStatsReceived logs no failure for it.
                callback.m_eResult = EResult.k_EResultOK;
                OnUserStatsReceived(callback);
            }
            else
            {
                LogCreator.UnityLogError("StoreStats - failed, " + pCallback.m_eResult.ToString());
            }
        }
    }

    //-----------------------------------------------------------------------------
    // Purpose: An achievement was stored
    //-----------------------------------------------------------------------------
    private void OnAchievementStored(UserAchievementStored_t pCallback)
    {
        // Steam reports a max progress of zero for a full unlock and a nonzero max for a progress
        // update.
        if (pCallback.m_nMaxProgress == 0)
        {
            LogCreator.Log("Achievement '" + pCallback.m_rgchAchievementName + "' unlocked!");
        }
        else
        {
            LogCreator.Log("Achievement '" + pCallback.m_rgchAchievementName + "' progress callback, (" + pCallback.m_nCurProgress + "," + pCallback.m_nMaxProgress + ")");
        }
    }

    [ContextMenu("Reset Achievements")]
    public void ResetAchievements()
    {
        // Passing true clears achievements as well as stats for the current user.
        SteamUserStats.ResetAllStats(true);
    }

    [ContextMenu("Unlock next Achiv")]
    public void UnlockNextAchiv()
    {
        uint size = 0;
        size = SteamUserStats.GetNumAchievements();

        // Starts at index 1, so the achievement at index 0 is never unlocked here; each call
        // unlocks at most one achievement, the lowest-indexed one still locked.
        for (uint i = 1; i < size; i++)
        {
            if (!AchievementUnlocked(SteamUserStats.GetAchievementName(i)))
            {
                UnlockAchievement(SteamUserStats.GetAchievementName(i));
                return;
            }
        }
    }
}
