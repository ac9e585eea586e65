/*
 * Uploads one item in two asynchronous Steam steps: Upload checks Steam, stores the folder and
 * texts, then asks Steam to create an empty item. OnItemCreated opens an update on the new item,
 * sets its title, description and content folder, and submits it. OnItemSubmitted logs the
 * outcome. The three fields carry Upload's arguments to OnItemCreated, so a second Upload before
 * the first item is created overwrites them and replaces the pending result.
 */
using System.IO;
using Steamworks;
using UnityEngine;

namespace JalroRen.SteamWorkshop
{
    /// <summary>
    /// Uploads a scenario file or a plane skin to the Steam Workshop: creates the item, then submits its content folder,
    /// title and description.
    /// </summary>
    public class SteamWorkshopUpload : MonoBehaviour
    {
        /// <summary>
        /// Each pending Steam request is held in a field, and its handler runs when Steam delivers
        /// the result.
        /// </summary>
        private CallResult<CreateItemResult_t> createItemResult;
        private CallResult<SubmitItemUpdateResult_t> submitItemResult;

        private string contentFolder;
        private string title;
        private string description;

        public void Upload(PlaneSkin skin)
        {
            Upload(skin.folderPath, skin.skinName, skin.description);
        }

        public void Upload(string path, string title, string description)
        {
            if (!SteamManager.Initialized)
            {
                Debug.LogError("SteamWorkshopUpload: Steam is not initialized, nothing was uploaded.");
                return;
            }

            // A file path becomes its folder, so "Scenarios/mine.txt" uploads the whole
            // "Scenarios" folder as the item's content.
            contentFolder = Directory.Exists(path) ? path : Path.GetDirectoryName(path);
            this.title = title;
            this.description = description;

            createItemResult = CallResult<CreateItemResult_t>.Create(OnItemCreated);
            // Creates a community item under the running game's app ID; Set binds the returned
            // call handle to OnItemCreated.
            createItemResult.Set(SteamUGC.CreateItem(SteamUtils.GetAppID(), EWorkshopFileType.k_EWorkshopFileTypeCommunity));
        }

        private void OnItemCreated(CreateItemResult_t result, bool ioFailure)
        {
            // On an I/O failure or any result other than OK, no update is started and no item
            // content is sent.
            if (ioFailure || result.m_eResult != EResult.k_EResultOK)
            {
                Debug.LogError("SteamWorkshopUpload: creating the item failed: " + result.m_eResult);
                return;
            }

            UGCUpdateHandle_t handle = SteamUGC.StartItemUpdate(SteamUtils.GetAppID(), result.m_nPublishedFileId);
            SteamUGC.SetItemTitle(handle, title);
            SteamUGC.SetItemDescription(handle, description);
            SteamUGC.SetItemContent(handle, contentFolder);

            submitItemResult = CallResult<SubmitItemUpdateResult_t>.Create(OnItemSubmitted);
            // The change note is null, so the update is submitted without one.
            submitItemResult.Set(SteamUGC.SubmitItemUpdate(handle, null));
        }

        private void OnItemSubmitted(SubmitItemUpdateResult_t result, bool ioFailure)
        {
            if (ioFailure || result.m_eResult != EResult.k_EResultOK)
            {
                Debug.LogError("SteamWorkshopUpload: uploading the item failed: " + result.m_eResult);
                return;
            }

            Debug.Log("SteamWorkshopUpload: item uploaded, " + title);
        }
    }
}
