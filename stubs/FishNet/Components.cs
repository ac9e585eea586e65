// Stand-in for FishNet's NetworkTransform (FishNet.Component.Transforming) and NetworkAnimator (FishNet.Component.Animating).
// In one process a transform is already where every side sees it; NetworkTransform holds which properties it would synchronize.
using System;
using FishNet.Object;

namespace FishNet.Component.Transforming
{
    [Flags]
    public enum SynchronizedProperty : byte { Position = 2, Rotation = 4, Extrapolation = 16, LocalSpace = 32 }

    public class NetworkTransform : NetworkBehaviour
    {
        public SynchronizedProperty SynchronizedProperties { get; private set; } = SynchronizedProperty.Position | SynchronizedProperty.Rotation;

        public void SetSynchronizedProperties(SynchronizedProperty value) => SynchronizedProperties = value;
    }
}

namespace FishNet.Component.Animating
{
    using UnityEngine;

    /// <summary>Stand-in for FishNet's NetworkAnimator: a trigger set through it is set on its Animator, which every
    /// side of this process shares.</summary>
    public class NetworkAnimator : FishNet.Object.NetworkBehaviour
    {
        Animator animator;

        public void SetAnimator(Animator animator) => this.animator = animator;
        public void SetTrigger(string name) => (animator != null ? animator : GetComponent<Animator>())?.SetTrigger(name);
    }
}

namespace FishNet.Component.Spawning
{
    using FishNet.Managing;
    using FishNet.Object;
    using UnityEngine;

    /// <summary>Stand-in for FishNet's PlayerSpawner: on the server, each client that connects gets a copy of the player
    /// prefab, spawned with the client's connection as its owner (a global object: it stays while scenes change).</summary>
    public class PlayerSpawner : MonoBehaviour
    {
        [SerializeField] private NetworkObject _playerPrefab;

        public void SetPlayerPrefab(NetworkObject nob) => _playerPrefab = nob;

        void Awake()
        {
            var networkManager = GetComponent<NetworkManager>();
            networkManager.ServerManager.OnRemoteConnectionState += (connection, args) =>
            {
                if (this && _playerPrefab != null && args.ConnectionState == FishNet.Transporting.RemoteConnectionState.Started)
                {
                    var player = Instantiate(_playerPrefab).gameObject;
                    DontDestroyOnLoad(player);
                    networkManager.ServerManager.Spawn(player, connection);
                }
            };
        }
    }
}
