using System.Collections.Generic;
using System.IO;
using Steamworks;
using UnityEngine;

namespace JalroRen.SteamWorkshop
{
    /// <summary>
    /// Reads the Workshop items the player is subscribed to: a folder holding scenario text files is a scenario (its
    /// files are handed to the main menu), any other is a plane skin.
    /// </summary>
    public class SteamWorkshopDownload : MonoBehaviour
    {
        public List<WorkshopContent> DownloadItems()
        {
            List<WorkshopContent> contents = new List<WorkshopContent>();
            if (!SteamManager.Initialized)
            {
                return contents;
            }

            uint count = SteamUGC.GetNumSubscribedItems();
            PublishedFileId_t[] items = new PublishedFileId_t[count];
            count = SteamUGC.GetSubscribedItems(items, count);

            for (int i = 0; i < count; i++)
            {
                bool installed = SteamUGC.GetItemInstallInfo(items[i], out ulong size, out string folder, 1024, out uint timeStamp);
                string[] scenarios = installed && Directory.Exists(folder) ? Directory.GetFiles(folder, "*.txt") : new string[0];
                Enums.WorkshopContentType type = scenarios.Length > 0 ? Enums.WorkshopContentType.Scenario : Enums.WorkshopContentType.PlaneSkin;

                foreach (string scenario in scenarios)
                {
                    MainMenu.GetInstance().AddWorkshopScenariosPath(scenario);
                }

                contents.Add(new WorkshopContent(items[i].m_PublishedFileId, type, folder, installed));
            }

            return contents;
        }
    }
}
