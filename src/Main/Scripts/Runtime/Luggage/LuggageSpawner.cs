/*
 * Spawns random luggage prefabs, either offline or on the server in multiplayer. Awake stores this
 * instance in the static Instance field and sorts the configured prefabs into bag and suitcase
 * lists. SpawnLuggage picks a random prefab from all prefabs, from bags, or from suitcases,
 * depending on the requested type. It then creates the prefab through SpawnLuggageInternal. In
 * multiplayer a call that is not on the server spawns nothing and returns null.
 */
using System.Collections.Generic;
using FishNet;
using UnityEngine;

public class LuggageSpawner : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; a spawner that awakes later replaces the earlier reference.
    /// </summary>
    public static LuggageSpawner Instance;

    [SerializeField] private LuggageBag[] allLuggagePrefabs;

    private List<LuggageBag> luggagePrefabsBag = new List<LuggageBag>();
    private List<LuggageBag> luggagePrefabsSuitcase = new List<LuggageBag>();

    void Awake()
    {
        Instance = this;
        
        // With no prefabs configured, the type lists stay empty.
        if(allLuggagePrefabs == null)
            return;
        
        // Prefabs of any other type stay only in allLuggagePrefabs and can be reached only through
        // the None type.
        foreach (var luggageBag in allLuggagePrefabs)
        {
            if (luggageBag.GetLuggageType() == Enums.LuggageType.Bag)
            {
                luggagePrefabsBag.Add(luggageBag);
            }
            else if (luggageBag.GetLuggageType() == Enums.LuggageType.Suitcase)
            {
                luggagePrefabsSuitcase.Add(luggageBag);
            }
        }
    }

    public LuggageBag SpawnLuggage(Vector3 position, string luggageCode, Enums.LuggageType luggageType = Enums.LuggageType.None)
    {
        // This overload spawns with no rotation.
        return SpawnLuggage(position, Quaternion.identity, luggageCode, luggageType);
    }
    
    public LuggageBag SpawnLuggage(Vector3 position, Quaternion rotation, string luggageCode, Enums.LuggageType luggageType = Enums.LuggageType.None)
    {
        LuggageBag luggageBag = null;
        int luggageId;
        switch (luggageType)
        {
            case Enums.LuggageType.None:
                // Integer Random.Range excludes the upper bound, so with 5 prefabs the index is 0
                // to 4.
                luggageId = UnityEngine.Random.Range(0, allLuggagePrefabs.Length);
                luggageBag = SpawnLuggageInternal(allLuggagePrefabs[luggageId], position, rotation);
                break;
            case Enums.LuggageType.Bag:
                luggageId = UnityEngine.Random.Range(0, luggagePrefabsBag.Count);
                luggageBag = SpawnLuggageInternal(luggagePrefabsBag[luggageId], position, rotation);
                break;
            case Enums.LuggageType.Suitcase:
                luggageId = UnityEngine.Random.Range(0, luggagePrefabsSuitcase.Count);
                luggageBag = SpawnLuggageInternal(luggagePrefabsSuitcase[luggageId], position, rotation);
                break;
            // An unknown type logs an error and returns null.
            default:
                Debug.LogError("There is no such LuggageType.");
                break;
        }

        if (luggageBag != null)
        {
            return luggageBag;
        }
        return null;
    }

    LuggageBag SpawnLuggageInternal(LuggageBag prefab, Vector3 position, Quaternion rotation)
    {
        LuggageBag luggageBag;
        
        if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
        {
            // A client returns null, so callers must handle a null bag in multiplayer.
            if (!InstanceFinder.IsServer)
            {
                return null;
            }
            luggageBag = Instantiate(prefab, position, rotation);
            // A null owner connection spawns the bag for all clients without giving ownership to
            // any client.
            InstanceFinder.ServerManager.Spawn(luggageBag.gameObject, null);
        }
        else
        {
            luggageBag = Instantiate(prefab, position, rotation);
        }

        return luggageBag;
    }
}
