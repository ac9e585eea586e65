// Stand-in for the FishySteamworks transport (FishNet over Steam). Nothing leaves this process: starting the server
// starts the NetworkManager's server half, starting the client connects the same process's client half to it.
using FishNet.Managing;
using UnityEngine;

namespace FishySteamworks
{
    public class FishySteamworks : MonoBehaviour
    {
        string clientAddress;

        public void SetClientAddress(string address) => clientAddress = address;

        public bool StartConnection(bool server)
        {
            var networkManager = GetComponent<NetworkManager>();
            return server ? networkManager.ServerManager.StartConnection() : networkManager.ClientManager.StartConnection();
        }

        public bool StopConnection(bool server)
        {
            var networkManager = GetComponent<NetworkManager>();
            return server ? networkManager.ServerManager.StopConnection(true) : networkManager.ClientManager.StopConnection();
        }
    }
}
