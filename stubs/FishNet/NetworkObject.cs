// Stand-in for FishNet's NetworkObject (FishNet.Object): the networked identity of a GameObject, its spawned state
// and its owner. Ownership changes call OnOwnershipServer/OnOwnershipClient on the object's NetworkBehaviours.
using System.Collections.Generic;
using System.Linq;
using FishNet.Connection;
using FishNet.Managing;
using UnityEngine;

namespace FishNet.Object
{
    public class NetworkObject : MonoBehaviour
    {
        public bool IsNetworked { get; private set; } = true;
        public bool IsSpawned => InstanceFinder.ServerManager != null && InstanceFinder.ServerManager.Spawned.Contains(this);
        public NetworkConnection Owner { get; private set; } = NetworkManager.EmptyConnection;
        public bool IsOwner => InstanceFinder.IsClient && Owner.IsValid && Owner == InstanceFinder.ClientManager.Connection;

        public void SetIsNetworked(bool value) => IsNetworked = value;
        public void SetParent(NetworkObject parent) => transform.SetParent(parent != null ? parent.transform : null);

        /// <summary>The NetworkBehaviours this object carries (on itself and children without their own NetworkObject).</summary>
        internal List<NetworkBehaviour> Behaviours =>
            GetComponentsInChildren<NetworkBehaviour>(true).Where(b => b.GetComponentInParent<NetworkObject>(true) == this).ToList();

        public void GiveOwnership(NetworkConnection newOwner) => SetOwner(newOwner ?? NetworkManager.EmptyConnection);
        public void RemoveOwnership() => SetOwner(NetworkManager.EmptyConnection);

        internal void SetOwner(NetworkConnection newOwner)
        {
            var prev = Owner;
            if (prev == newOwner) return;
            Owner = newOwner;
            if (!IsSpawned) return;
            if (InstanceFinder.IsServer) foreach (var b in Behaviours) b.OnOwnershipServer(prev);
            if (InstanceFinder.IsClient) foreach (var b in Behaviours) b.OnOwnershipClient(prev);
        }
    }
}
