// Stand-in for FishNet's NetworkConnection (FishNet.Connection): one client's connection as the server sees it.
// ClientId -1 is the empty connection (no owner / no client).
namespace FishNet.Connection
{
    public class NetworkConnection
    {
        public int ClientId { get; }
        public bool IsValid => ClientId >= 0;

        public NetworkConnection(int clientId) { ClientId = clientId; }

        public override string ToString() => "Id [" + ClientId + "]";
    }
}
