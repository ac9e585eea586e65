/*
 * Loads Addressable prefabs by GUID and spawns instances for queued callers. Each GUID is loaded
 * once and its instances are counted, so Unload releases the asset only after the last instance is
 * gone. Spawning happens in Update, at most one queued request per frame, once the matching asset
 * has finished loading.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

public class MultiplayerAddressables : MonoBehaviour
{
    public static MultiplayerAddressables Instance;
    Dictionary<string,List<ulong>> readyPlayersTable = new();
    List<Pair<string, Action<GameObject>>> toSpawn = new();
    Dictionary<string, GameObject> loadedInAssets = new();
    Dictionary<string, int> countOfSpawnedAssets = new();
    bool check;
    
    void Awake()
    {
        Instance = this;
    }

    void Start()
    {

    }

    /// <summary>
    /// Repeated requests for a GUID that is already loading or loaded only queue a spawn; the first
    /// request creates the ready-player entry and starts the load.
    /// </summary>
    public void LoadAndSpawn(AssetReference assetReference, Action<GameObject> onSpawned)
    {
        string assetGuid = assetReference.AssetGUID;
        toSpawn.Add(new(assetGuid, onSpawned));
        if (!readyPlayersTable.ContainsKey(assetGuid))
        {
            readyPlayersTable.Add(assetGuid, new());
            LoadClientRpc(assetGuid);
        }
    }

    public void Unload(string assetGuid)
    {
        // Needs a GUID with at least one spawned instance, for example the value stored in
        // AddresableGuidContainer; an unknown GUID throws.
        countOfSpawnedAssets[assetGuid]--;
        if(countOfSpawnedAssets[assetGuid] == 0)
        {
            countOfSpawnedAssets.Remove(assetGuid);
            readyPlayersTable.Remove(assetGuid);
            Addressables.ReleaseInstance(loadedInAssets[assetGuid]);
            loadedInAssets.Remove(assetGuid);
        }
    }

    void LoadClientRpc(string assetGuid)
    {
        // On completion the loaded prefab is stored and check is set, which Update requires before
        // it spawns anything.
        Addressables.LoadAssetAsync<GameObject>(new AssetReference(assetGuid)).Completed += (p) =>
        {
            loadedInAssets.Add(assetGuid, p.Result);
            check = true;
        };
    }


    public void SendPlayerAsReadyServerRpc(ulong player, string asset)
    {
        // Needs an existing entry, which exists from the first LoadAndSpawn until the final
        // Unload.
        readyPlayersTable[asset].Add(player);
    }

    void Update()
    { 
        for (int i = 0; i < toSpawn.Count; i++)
        {
            if (check && loadedInAssets.ContainsKey(toSpawn[i].key))
            {
                GameObject spawned = Instantiate(loadedInAssets[toSpawn[i].key]);
                AddresableGuidContainer addresableGuidContainer = spawned.AddComponent<AddresableGuidContainer>();
                addresableGuidContainer.Value = toSpawn[i].key;

                if (!countOfSpawnedAssets.ContainsKey(toSpawn[i].key))
                {
                    countOfSpawnedAssets.Add(toSpawn[i].key, 1);
                }
                else
                {
                    countOfSpawnedAssets[toSpawn[i].key]++;
                }
                // The break stops the loop after one spawn per frame. The finally block removes
                // the request even if the callback throws, so a failing callback is not retried.
                try
                {
                    toSpawn[i].value.Invoke(spawned);
                    break;
                }
                catch (Exception e)
                {
                    Debug.LogError(e.ToString());
                    break;
                }
                finally
                {
                    toSpawn.RemoveAt(i);
                }
            }
        }
    }
}
