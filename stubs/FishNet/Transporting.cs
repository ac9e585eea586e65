// Stand-in for FishNet's transport layer types (FishNet.Transporting): channels and connection states.
// In this process the server and the client are joined directly; these only carry the state values.
namespace FishNet.Transporting
{
    public enum Channel : byte { Reliable = 0, Unreliable = 1 }

    public enum LocalConnectionState : byte { Stopped = 0, Starting = 1, Started = 2, Stopping = 3 }

    public enum RemoteConnectionState : byte { Stopped = 0, Started = 2 }

    public struct ClientConnectionStateArgs
    {
        public LocalConnectionState ConnectionState;
        public ClientConnectionStateArgs(LocalConnectionState connectionState) { ConnectionState = connectionState; }
    }

    public struct ServerConnectionStateArgs
    {
        public LocalConnectionState ConnectionState;
        public ServerConnectionStateArgs(LocalConnectionState connectionState) { ConnectionState = connectionState; }
    }

    public struct RemoteConnectionStateArgs
    {
        public RemoteConnectionState ConnectionState;
        public int ConnectionId;
        public RemoteConnectionStateArgs(RemoteConnectionState connectionState, int connectionId) { ConnectionState = connectionState; ConnectionId = connectionId; }
    }
}

namespace FishNet.Broadcast
{
    /// <summary>Marks a struct that ServerManager/ClientManager can broadcast.</summary>
    public interface IBroadcast { }
}

namespace FishNet.Managing.Logging
{
    public enum LoggingType : byte { Off = 0, Error = 1, Warning = 2, Common = 3 }
}
