// Stand-in for Steamworks.NET's SteamManager helper script: answers whether Steam is initialised
// (SteamAPI.Init() by the start or a test) and pumps Steam's callbacks each frame.
using Steamworks;
using UnityEngine;

public class SteamManager : MonoBehaviour
{
    public static bool Initialized => SteamAPI.IsInitialized;

    protected virtual void Update()
    {
        if (Initialized)
            SteamAPI.RunCallbacks();
    }
}
