/*
 * Networked luggage bag that rolls a random set of item prefabs at start; when destroyed it swings
 * its lid open and spawns those items near the bag, then counts them back in as they are picked
 * up. In multiplayer only the server rolls and spawns items, while the opening runs on observers
 * through an RPC. A CheckArea reports spawned items lying inside, and Close forces their first
 * interaction as the lid shuts.
 */
using FishNet.Object;
using System.Collections.Generic;
using UnityEngine;
using static Enums;

public class DestroyableBag : NetworkBehaviour, IBoolable
{
    [SerializeField] private Rigidbody mainRB;
    [SerializeField] private Transform mainTransform;
    [SerializeField] private float velcityToDestroy;
    [SerializeField] private Transform smallItems;
    [SerializeField] private GameObject mainCollider;
    [SerializeField] private GameObject topPartCollider;
    [SerializeField] private GameObject bottomPartCollider;
    [SerializeField] private List<Prefab> possibleSpawnItems;
    [SerializeField] private CheckArea checkArea;
    private bool destroyed = false;
    /// <summary>
    /// Item prefabs still held by the bag; emptied on spawn and refilled by each spawned item's
    /// pickup callback, so GetItemsCurrentQuantity counts items returned so far.
    /// </summary>
    private List<Prefab> itemsInBag = new List<Prefab>();
    private List<SpawnedItem> smallItemsInCheckArea = new List<SpawnedItem>();
    private bool itemsSpawned = false;
    private int itemsInitalQuantity;
    private LuggageBag luggageBag;
    private bool canBeDestroyed = true;

    public void SetLuggageBag(LuggageBag bag) => luggageBag = bag;

    public int GetItemsCurrentQuantity() => itemsInBag.Count;
    public int GetItemsInitialQuantity() => itemsInitalQuantity;

    public void SetCanBeDestroyed(bool canBe) => canBeDestroyed = canBe;

    private void Start()
    {
        InitItemsInBag();
    }

    void InitItemsInBag()
    {
        if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
        {
            // Clients keep an empty list; the server alone owns the item roll.
            if (!IsServer)
                return;

            InitItemsInBagInternal();
        }
        else
        {
            InitItemsInBagInternal();
        }
    }

    private void InitItemsInBagInternal()
    {
        // Random.Range with ints excludes the upper bound, so a bag holds 2 to 5 items, each drawn
        // independently with repeats allowed.
        itemsInitalQuantity = Random.Range(2, 6);


        for (int i = 0; i < itemsInitalQuantity; i++)
        {
            var itemName = possibleSpawnItems[Random.Range(0, possibleSpawnItems.Count)];
            itemsInBag.Add(itemName);
        }
    }

    public bool DestroyBag()
    {
        if (!canBeDestroyed)
            return false;

        // luggageBag must be set through SetLuggageBag first; a bag sitting in a trailer cannot be
        // opened.
        if (luggageBag.GetInTrailer())
            return false;

        if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
        {
            // A client reports success without acting, leaving the opening and the spawning to the
            // server.
            if (!IsServer)
                return true;

            ObserverRpcDestroyBag();
        }
        else
        {
            DestroyBagInternal();
        }

        SpawnItems();

        return true;
    }

    [ObserversRpc]
    private void ObserverRpcDestroyBag()
    {
        DestroyBagInternal();
    }

    private void DestroyBagInternal()
    {
        luggageBag.OpenBag();
        checkArea.StartChecking();
        mainCollider.SetActive(false);

        topPartCollider.SetActive(true);
        bottomPartCollider.SetActive(true);

        destroyed = true;

        LeanTween.value(0f, 170f, 0.5f).setOnUpdate((float val) =>
        {
            mainTransform.localRotation = Quaternion.Euler(0, val, 0);
        });

        PlatformManager.GetInstance().IncrementAchievementStat(Enums.AchievementStat.lugg_dest_count);
    }

    private void SpawnItems()
    {
        EntityManager entityManager = EntityManager.GetInstance();
        Vector3 spawnPosition = transform.position;

        foreach (var item in itemsInBag)
        {
            var prefab = entityManager.GetPrefab(item);

            GameObject gameObject;

            if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
            {
                // Spawn point is the bag position offset by the prefab's own stored position, e.g.
                // bag at (5,0,2) and prefab at (0,1,0) gives (5,1,2).
                gameObject = entityManager.SpawnObjectThroughNetwork(item, spawnPosition + prefab.transform.position, null);
            }
            else
            {
                gameObject = entityManager.CreateObject(item, spawnPosition + prefab.transform.position);
            }

            SpawnedItem spawnedItem = gameObject.GetComponent<SpawnedItem>();

            if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
                InitializeSpawnItemInternal(spawnedItem, item);
            else
                InitializeSpawnItemInternal(spawnedItem, item);
        }

        // Cleared so the same items are not spawned twice; PickUpSpawnItem adds them back one by
        // one.
        itemsInBag.Clear();
    }

    private void InitializeSpawnItemInternal(SpawnedItem spawnedItem, Prefab itemName)
    {
        spawnedItem.Initialize(itemName);
        spawnedItem.SetAction(PickUpSpawnItem);
    }

    private void PickUpSpawnItem(Prefab itemName)
    {
        itemsInBag.Add(itemName);
    }

    public void Close()
    {
        if (!destroyed)
            return;

        mainCollider.SetActive(true);
        topPartCollider.SetActive(false);
        bottomPartCollider.SetActive(false);

        luggageBag.BagClosed();
        checkArea.StopChecking();

        LeanTween.value(mainTransform.localEulerAngles.y, 0f, 0.5f).setOnUpdate((float val) =>
        {
            mainTransform.localRotation = Quaternion.Euler(0, val, 0);
        }).setOnComplete(() =>
        {
            // destroyed stays true until the half-second closing tween ends, so Value still
            // reports open during the animation.
            destroyed = false;
        });

        foreach (var item in smallItemsInCheckArea)
        {
            // Forces each item still inside the check area to run its first interaction.
            item.ForceInteraction(Interaction.First);
        }
    }

    public bool Value()
    {
        return destroyed;
    }

    private void AddSmallItemToCheckArea(CheckObject obj)
    {
        // Objects reported by the check area must be owned by a SpawnedItem, or the cast throws.
        smallItemsInCheckArea.Add((SpawnedItem)obj.GetOwner());
    }

    private void RemoveSmallItemFromCheckArea(CheckObject obj)
    {
        smallItemsInCheckArea.Remove((SpawnedItem)obj.GetOwner());
    }

    public override void Awake()
    {
        checkArea.SetAddedAction(AddSmallItemToCheckArea);
        checkArea.SetRemovedAction(RemoveSmallItemFromCheckArea);
    }
}
