/*
 * Spawns planes through the shared addressables loader and releases them again. With multiplayer
 * on, only the server despawns the plane over the network and clients return without doing
 * anything; offline, the addressable is unloaded by the GUID stored on the plane and the object is
 * destroyed.
 */
using FishNet;
using FishNet.Object;
using System;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace JalroRen.Airport
{
    public class PlaneSpawnPoint : MonoBehaviour
    {
        public static void ReleasePlane(GameObject go)
        {
            if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
            {
                if (InstanceFinder.IsServer)
                    InstanceFinder.ServerManager.Despawn(go);
                return;
            }

            MultiplayerAddressables.Instance.Unload(go.GetComponent<AddresableGuidContainer>().Value);
            Destroy(go);
        }
        public void SpawnPlane(AssetReference planeAddress, Action<GameObject> spawnCompleted)
        {
            MultiplayerAddressables.Instance.LoadAndSpawn(planeAddress, spawnCompleted);
        }
    }
}
