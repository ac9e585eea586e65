/*
 * Pushes an applied time to clients: UpdateTime splits DateTime into integers for an observers RPC
 * that skips the server. Each client rebuilds DateTime from it and refreshes its menu. Awake sets
 * the static Instance and turns networking on only when multiplayer is enabled.
 */
using FishNet.Object;
using System;
using UnityEngine;

namespace JalroRen.EvleZa
{
    public class TimeSystemMultiplayer : NetworkBehaviour
    {
        public static TimeSystemMultiplayer Instance;
        TimeSystemMenu timeSystemMenu;

        public void UpdateTime(DateTime dateTime)
        {
            // Only whole seconds are sent, and the rebuilt DateTime has Unspecified kind.
            UpdateTimeClientRpc(dateTime.Day, dateTime.Month, dateTime.Year, dateTime.Hour, dateTime.Minute, dateTime.Second);
        }

        [ObserversRpc(ExcludeServer = true)]
        private void UpdateTimeClientRpc(int day, int month, int year, int hour, int minutes, int seconds)
        {
            TimeSystem.TimeData.DateTime = new DateTime(year, month, day, hour, minutes, seconds);
            // Needs the menu found in Awake; if it was missing, this call fails.
            timeSystemMenu.UpdateMenuValuesFromData();
        }

        public override void Awake()
        {
            Instance = this;
            timeSystemMenu = FindObjectOfType<TimeSystemMenu>(true);
            if (timeSystemMenu == null)
            {
                Debug.LogError("Time system menu missing!");
            }
            if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
            {
                NetworkObject.SetIsNetworked(true);
            }
        }
    }
}
