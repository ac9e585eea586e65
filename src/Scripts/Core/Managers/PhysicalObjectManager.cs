/*
 * Returns fallen rigidbody objects to a spawn point. Objects register into one of two groups,
 * default or vehicle, and each group has its own spawn point set from outside. Update samples both
 * groups on a fixed interval and moves any non-kinematic object whose height has reached
 * undergroundCheckHeight back to its group's spawn point, clearing its velocity. The public
 * respawn methods do the same move on demand. Both lists are created in Awake, so registering
 * before Awake runs would hit a null list.
 */
using System.Collections.Generic;
using UnityEngine;

public class PhysicalObjectManager : MonoBehaviour
{
    private static PhysicalObjectManager instance;

    /// <summary>
    /// Objects at or below this world height count as fallen; with the default of -50, an object at
    /// y = -50 is respawned.
    /// </summary>
    [SerializeField] private float undergroundCheckHeight = -50;
    [SerializeField] private float timeBetweenChecks = 0.02f;

    private List<IPhysicalObject> defaultPhysicalObjects;
    private Transform defaultSpawnPoint;
    private List<IPhysicalObject> vehiclePhysicalObjects;
    private Transform vehicleSpawnPoint;

    private float timer;

    public static PhysicalObjectManager GetInstance()
    {
        return instance;
    }

    public void SetDefaultSpawnPoint(Transform spawnPoint)
    {
        defaultSpawnPoint = spawnPoint;
    }

    public void SetVehicleSpawnPoint(Transform spawnPoint)
    {
        vehicleSpawnPoint = spawnPoint;
    }

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            Destroy(gameObject);
        }

        defaultPhysicalObjects = new List<IPhysicalObject>();
        vehiclePhysicalObjects = new List<IPhysicalObject>();
    }

    // Update is called once per frame
    private void Update()
    {
        // The interval is added back rather than assigned, so leftover time carries into the next
        // wait. Only one check runs per frame, so when a frame lasts longer than the interval the
        // check runs every frame.
        timer -= Time.deltaTime;
        if (timer > 0)
        {
            return;
        }

        timer += timeBetweenChecks;

        // A group whose spawn point was never set is skipped entirely rather than checked.
        if (defaultSpawnPoint != null)
        {
            foreach (IPhysicalObject physicalobj in defaultPhysicalObjects)
            {
                if (ShouldBeRespawned(physicalobj))
                {
                    RespawnObject(physicalobj, defaultSpawnPoint);
                }
            }
        }

        if (vehicleSpawnPoint != null)
        {
            foreach (IPhysicalObject vehicleObj in vehiclePhysicalObjects)
            {
                if (ShouldBeRespawned(vehicleObj))
                {
                    RespawnObject(vehicleObj, vehicleSpawnPoint);
                }
            }
        }
    }

    /// <summary>
    /// Needs the default spawn point to be set, since RespawnObject reads its position.
    /// </summary>
    public void RespawnPhysicalObj(IPhysicalObject obj)
    {
        RespawnObject(obj, defaultSpawnPoint);
    }

    public void RespawnVehicleObj(IPhysicalObject obj)
    {
        RespawnObject(obj, vehicleSpawnPoint);
    }

    private void RespawnObject(IPhysicalObject obj, Transform posTransform)
    {
        // Velocity is cleared so the object does not keep its falling speed after being moved.
        obj.GetRigidbody().velocity = Vector3.zero;
        obj.GetTransform().position = posTransform.position;
    }

    public void AddDefaultObject(IPhysicalObject physicalObject)
    {
        defaultPhysicalObjects.Add(physicalObject);
    }

    public void RemoveDefaultObject(IPhysicalObject physicalObject)
    {
        defaultPhysicalObjects.Remove(physicalObject);
    }

    public void AddVehicleObject(IPhysicalObject physicalObject)
    {
        vehiclePhysicalObjects.Add(physicalObject);
    }

    public void RemoveVehicleObject(IPhysicalObject physicalObject)
    {
        vehiclePhysicalObjects.Remove(physicalObject);
    }

    private bool ShouldBeRespawned(IPhysicalObject obj)
    {
        // Kinematic bodies are never respawned here, whatever their height.
        if (!obj.GetRigidbody().isKinematic && (obj.GetTransform().position.y <= undergroundCheckHeight))
        {
            return true;
        }

        return false;
    }
}
