/*
 * Maps Prefab enum values to prefab GameObjects set in the inspector and creates copies of them,
 * either locally with Instantiate or on the server through FishNet's ServerManager. Awake builds
 * the lookup from the serialized list, so every create and spawn call depends on it having run
 * first. The static instance lets other code reach the manager.
 */
using FishNet;
using FishNet.Managing;
using FishNet.Object;
using System.Collections.Generic;
using UnityEngine;
using static Enums;

public class EntityManager : MonoBehaviour
{
    private static EntityManager instance;
    [SerializeField] private List<EntityObject> entityObjects;
    private Dictionary<Prefab, GameObject> prefabs;

    [System.Serializable] private struct EntityObject
    {
        [field: SerializeField] public GameObject gameObj { get; private set; }
        [field: SerializeField] public Prefab name { get; private set; }
    }

    public static EntityManager GetInstance() { return instance; }

    private void Awake()
    {
        // The first EntityManager to wake becomes the shared instance, and a later one destroys
        // its own GameObject.
        if (instance == null) { instance = this; } else { Destroy(gameObject); }

        prefabs = new Dictionary<Prefab, GameObject>();

        foreach (EntityObject entityObject in entityObjects)
        {
            // Dictionary.Add throws on a repeated Prefab value, so each list entry needs a
            // distinct name.
            prefabs.Add(entityObject.name, entityObject.gameObj);
        }
    }

    private void OnDestroy()
    {
        foreach (Transform child in transform) { Destroy(child.gameObject); }
    }

    public GameObject GetPrefab(Prefab prefab)
    {
        // An enum value missing from the list throws KeyNotFoundException instead of returning
        // null.
        return prefabs[prefab];
    }

    public GameObject CreateObject(Prefab prefab)
    {
        return Instantiate(GetPrefab(prefab));
    }

    public GameObject CreateObject(Prefab prefab, Transform parent)
    {
        return Instantiate(GetPrefab(prefab), parent);
    }

    public GameObject CreateObject(Prefab prefab, Vector3 position)
    {
        return Instantiate(GetPrefab(prefab), position, Quaternion.identity);
    }

    public GameObject CreateObject(Prefab prefab, Vector3 position, Transform parent)
    {
        return Instantiate(GetPrefab(prefab), position, Quaternion.identity, parent);
    }

    public void DestroyObject(GameObject instance)
    {
        Destroy(instance);
    }

    [Server]
    public GameObject SpawnObjectThroughNetwork(Prefab prefab, Vector3 position, FishNet.Connection.NetworkConnection owner = null)
    {
        GameObject spawnedAssetGameObject = CreateObject(prefab, position);

        // Spawn registers the local copy with FishNet; a null owner gives it no owning connection.
        InstanceFinder.ServerManager.Spawn(spawnedAssetGameObject, owner);

        return spawnedAssetGameObject;
    }

    [Server]
    public GameObject SpawnObjectThroughNetwork(Prefab prefab, Vector3 position, Transform parent, FishNet.Connection.NetworkConnection owner = null)
    {
        // The object is created without a parent, and parenting happens only after Spawn, through
        // the NetworkObject.
        GameObject spawnedAssetGameObject = CreateObject(prefab, position, null);

        InstanceFinder.ServerManager.Spawn(spawnedAssetGameObject, owner);

        // A null parent passes null to SetParent; otherwise the parent needs a NetworkObject
        // component.
        spawnedAssetGameObject.GetComponent<NetworkObject>().SetParent(parent != null ? parent.GetComponent<NetworkObject>() : null);

        return spawnedAssetGameObject;
    }

    [Server]
    public void DespawnObject(NetworkObject instance)
    {
        InstanceFinder.ServerManager.Despawn(instance);
    }
}
