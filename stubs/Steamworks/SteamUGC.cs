// Stand-in for Steamworks.NET's Workshop (SteamUGC), SteamUtils' app id and CallResult<T>: the local user is
// subscribed to no items, and an upload's item creation reports failure (no Workshop is reachable here).
using System;
using System.Collections.Generic;

namespace Steamworks
{
    public enum EWorkshopFileType { k_EWorkshopFileTypeCommunity = 0 }

    public struct AppId_t { public uint m_AppId; }
    public struct PublishedFileId_t { public ulong m_PublishedFileId; }
    public struct UGCUpdateHandle_t { public ulong m_UGCUpdateHandle; }
    public struct SteamAPICall_t { public ulong m_SteamAPICall; }

    public struct CreateItemResult_t
    {
        public EResult m_eResult;
        public PublishedFileId_t m_nPublishedFileId;
    }

    public struct SubmitItemUpdateResult_t { public EResult m_eResult; }

    /// <summary>The handler of one asynchronous call's result; it runs in SteamAPI.RunCallbacks.</summary>
    public sealed class CallResult<T>
    {
        static readonly Dictionary<ulong, CallResult<T>> waiting = new Dictionary<ulong, CallResult<T>>();
        readonly Action<T, bool> func;

        CallResult(Action<T, bool> func) { this.func = func; }

        public static CallResult<T> Create(Action<T, bool> func) => new CallResult<T>(func);

        public void Set(SteamAPICall_t call) => waiting[call.m_SteamAPICall] = this;

        internal static void Complete(ulong call, T value)
        {
            // The I/O-failure argument is always false here, whereas Steam sets it when the call
            // could not complete.
            if (waiting.Remove(call, out CallResult<T> result))
                result.func(value, false);
        }
    }

    public static class SteamUtils
    {
        /// <summary>No Steam app stands behind this process.</summary>
        public static AppId_t GetAppID()
        {
            SteamAPI.Check();
            // This gives app id 0, where Steam gives the running game's id.
            return default;
        }
    }

    public static class SteamUGC
    {
        static ulong nextCall = 1;

        public static uint GetNumSubscribedItems()
        {
            SteamAPI.Check();
            return 0;
        }

        public static uint GetSubscribedItems(PublishedFileId_t[] items, uint maxEntries)
        {
            SteamAPI.Check();
            return 0;
        }

        public static bool GetItemInstallInfo(PublishedFileId_t item, out ulong sizeOnDisk, out string folder, uint folderSize, out uint timeStamp)
        {
            SteamAPI.Check();
            sizeOnDisk = 0;
            folder = "";
            timeStamp = 0;
            return false;
        }

        public static SteamAPICall_t CreateItem(AppId_t app, EWorkshopFileType type)
        {
            SteamAPI.Check();
            return Answer(new CreateItemResult_t { m_eResult = EResult.k_EResultFail });
        }

        /// <summary>
        /// These give a zero handle and report failure without storing anything, where Steam
        /// accepts the settings for a valid update handle.
        /// </summary>
        public static UGCUpdateHandle_t StartItemUpdate(AppId_t app, PublishedFileId_t item) => default;
        public static bool SetItemTitle(UGCUpdateHandle_t handle, string title) => false;
        public static bool SetItemDescription(UGCUpdateHandle_t handle, string description) => false;
        public static bool SetItemContent(UGCUpdateHandle_t handle, string contentFolder) => false;

        public static SteamAPICall_t SubmitItemUpdate(UGCUpdateHandle_t handle, string changeNote)
        {
            SteamAPI.Check();
            return Answer(new SubmitItemUpdateResult_t { m_eResult = EResult.k_EResultFail });
        }

        static SteamAPICall_t Answer<T>(T result)
        {
            ulong call = nextCall++;
            SteamAPI.PostAction(() => CallResult<T>.Complete(call, result));
            return new SteamAPICall_t { m_SteamAPICall = call };
        }
    }
}
