/*
 * Provides the shared logic for a plane's networked cargo hold. It keeps a synced count of bags
 * still to spawn for unloading and an observable count of bags still to load. It spawns the unload
 * bags into preview slots, on the server only when multiplayer is on. A drop area reports bags
 * entering and leaving, which adjusts the load count, shows or hides popups and sends scenario
 * events. Subclasses supply the door handlers, and animation events gate door interaction.
 * SetPlane must run first, since spawning, lights and drop-area events all read the plane.
 */
using System;
using System.Collections.Generic;
using FishNet;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using JalroRen.UI;
using JalroRen.Scenarios;
using UnityEngine;
using UnityEngine.Events;
using static Enums;
using OperationStage = Enums.OperationStage;

public abstract class Cargo : NetworkBehaviour, IBoolable, IAnimationReceiver
{
    [SerializeField] private float luggageSpawnRate = 1f;
    [SerializeField] private float dropForce = 3f;
    [SerializeField] protected Animation anim;
    [SerializeField] private int minLuggagesCount;
    [SerializeField] private Transform luggageSpawnPoint;
    [SerializeField] protected ToggleInteraction cargoDoor;
    [SerializeField] protected AnimationClip openClip;
    [SerializeField] protected AnimationClip closeClip;
    [SerializeField] protected PlaneAudio planeAudio;
    [SerializeField] protected CheckArea luggageDropArea;
    [SerializeField] private UnityEngine.Vector3 spawnOffset;
    [SerializeField] private CargoPlace cargoPlace;
    [SerializeField] private Transform luggageSpawnSlotsParent;
    [SerializeField] private BoxCollider attachmentArea;
    [SerializeField] private List<LuggagePreview> luggageSpawnSlots;
    [SerializeField] private LuggageBag[] luggageTypes;
    /// <summary>
    /// Counts the bags still to be spawned for unloading. SpawnLuggages counts it down to zero, and
    /// Value() needs it to be zero.
    /// </summary>
    [SyncVar] public int lugaggesToUnload;
    [SyncVar] public bool unloadingScenarioEnabled;

    public abstract event Action<Cargo> OnDoorClosing;

    [Header("Cheats")]
    [SerializeField] private bool enableCheats;
    [SerializeField] private int luggageToUnloadCheat = 1;

    public ObservableValue<bool> IsOpen = new ObservableValue<bool>(false);
    /// <summary>
    /// Decremented for each bag entering the drop area and incremented for each bag leaving, so a
    /// negative value means more bags were loaded than requested.
    /// </summary>
    private ObservableValue<int> luggagesToLoad = new ObservableValue<int>(0);
    private Plane plane;
    private LuggageLoader connectedLoader;
    private List<LuggageBag> luggagesInCargo = new List<LuggageBag>();
    protected bool canOpen;
    private bool canUnload;
    public bool DuringUnload => false;

    /// <summary>
    /// Reads true while the to-load count is zero or above. It turns false only after more bags
    /// were dropped in than expected.
    /// </summary>
    public bool IsEmpty => luggagesToLoad.Value >= 0;

    public int GetLuggageMaxCount()
    {
        return luggageSpawnSlots.Count;
    }

    public void SetPlane(Plane plane)
    {
        this.plane = plane;
    }

    public void SetUnloadingScenarioEnabled(bool enabled)
    {
        this.unloadingScenarioEnabled = enabled;
    }

    public CargoPlace GetCargoPlace()
    {
        return cargoPlace;
    }

    public int GetLuggageToUnload()
    {
        return lugaggesToUnload;
    }

    public int GetCurrentLuggageCount()
    {
        return luggagesInCargo.Count;
    }

    public CheckArea GetCheckArea()
    {
        return luggageDropArea;
    }
    
    public void SetLuggageToUnload(int lugaggesToUnload)
    {
        this.lugaggesToUnload = lugaggesToUnload;
    }

    public void SetLuggageToLoad(int luggagesToLoad)
    {
        this.luggagesToLoad.Value = luggagesToLoad;
    }

    public void SetCanOpen(bool canOpen)
    {
        this.canOpen = canOpen;
    }

    /// <summary>
    /// Random.Range on ints excludes its upper bound, so the +1 lets the count reach the slot
    /// count. For example, with minimum 2 and 6 slots the result is 2 to 6. The cheat value
    /// overrides both branches.
    /// </summary>
    public int CalculateLuggageCount(bool random, int count = 0)
    {
        if (random)
        {
            lugaggesToUnload = enableCheats
                ? luggageToUnloadCheat
                : UnityEngine.Random.Range(minLuggagesCount, luggageSpawnSlots.Count + 1);
        }
        else
        {
            lugaggesToUnload = enableCheats ? luggageToUnloadCheat : count;
        }

        return lugaggesToUnload;
    }

    public void SetLuggagesToLoad(int toLoad)
    {
        luggagesToLoad.Value = toLoad;
    }

    public void AddLuggagesToLoad(int toLoad)
    {
        luggagesToLoad.Value += toLoad;
    }

    public void AddToLoadObserver(System.Action<int> action)
    {
        luggagesToLoad.AddObserver(action);
    }

    public void RemoveToLoadObserver(System.Action<int> action)
    {
        luggagesToLoad.RemoveObserver(action);
    }

    public bool CheckTransformAttached(Transform t)
    {
        return attachmentArea.bounds.Contains(t.position);
    }

    /// <summary>
    /// The count must not exceed the number of slots, since each spawned bag takes the next slot
    /// index.
    /// </summary>
    public void SpawnLuggages()
    {
        if (LocalNetworkManager.GetInstance().MultiplayerEnabled && !InstanceFinder.IsServer)
        {
            return;
        }
        
        var index = 0;

        while (lugaggesToUnload > 0)
        {
            var luggageSpawnSlot = luggageSpawnSlots[index];
            // The bag name joins the plane code, the cargo place and the slot index, so each bag
            // per hold and slot is distinct.
            var luggage = LuggageSpawner.Instance.SpawnLuggage(luggageSpawnSlot.GetSpawnPoint().position, luggageSpawnSlot.GetRotation(), plane.GetPlaneCode() + cargoPlace.ToString() + index.ToString(), luggageSpawnSlot.GetLuggageType());
            if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
            {
                // In multiplayer the RPC lets every observer initialize the bag and register it
                // with its own plane. In single player this is done locally.
                ObserversRpcInitializeLuggage(luggage);
            }
            else
            {
                InitializeLuggage(luggage);
            }

            index++;
            lugaggesToUnload--;
        }
    }

    [ObserversRpc]
    private void ObserversRpcInitializeLuggage(LuggageBag instance)
    {
        InitializeLuggage(instance);
    }

    private void InitializeLuggage(LuggageBag instance)
    {
        instance.Initialize(plane.GetPlaneCode(), plane.GetArrivalTime(), true);
        plane.AddLuggageBag(instance);
    }

    /// <summary>
    /// Only bags currently inside the drop area are destroyed and forgotten. Bags left elsewhere
    /// are not touched.
    /// </summary>
    public void DespawnLuggages()
    {
        foreach (var luggageBag in luggagesInCargo)
        {
            Destroy(luggageBag.gameObject);
        }

        luggagesInCargo.Clear();
    }

    /// <summary>
    /// Wires the drop-area callbacks, so subclasses overriding Awake must call base first.
    /// </summary>
    public override void Awake()
    {
        luggageDropArea.SetAddedAction(LuggageDropAreaAdded);
        luggageDropArea.SetRemovedAction(LuggageDropAreaRemoved);
    }

    /// <summary>
    /// The base version only reports the door opening to the scenario. Overrides add the animation
    /// and the state changes.
    /// </summary>
    protected virtual void OpenCargoDoor(Character character, Interactable.ForceInteractionData forceInteractionData)
    {
        ScenarioSystem.GetInstance().SendEvent(plane, OperationStage.Luggage_CargoDoorOpened, new LuggageEventData
        {
            CargoPlace = cargoPlace
        });
    }
    public void ForceOpenCargoDoor()
    {
        cargoDoor.ForceInteractionOpen(Interaction.First, new Interactable.ForceInteractionData());
    }

    protected abstract void CloseCargoDoor(Character character, Interactable.ForceInteractionData forceInteractionData);

    protected void ToggleCargoLights(bool state)
    {
        // The null-conditional skips lighting when no plane is set. A cargo place other than Front
        // or Back changes no lights.
        switch (cargoPlace)
        {
            case CargoPlace.Front:
                plane?.LightingController.ToggleFrontCargo(state);
                break;
            case CargoPlace.Back:
                plane?.LightingController.ToggleRearCargo(state);
                break;
        }
    }

    private void LuggageDropAreaAdded(CheckObject obj)
    {
        var luggageBag = obj.GetOwner() as LuggageBag;

        if (luggageBag == null)
        {
            return;
        }

        // Bags sitting in the hold are made indestructible until they leave again.
        if (luggageBag.TryGetComponent(out DestroyableBag destroyable))
        {
            destroyable.SetCanBeDestroyed(false);
        }

        luggagesToLoad.Value--;
        luggagesInCargo.Add(luggageBag);

        // A bag with an empty plane code never triggers the wrong-plane popup.
        if (plane.GetPlaneCode() != luggageBag.GetPlaneCode() && !string.IsNullOrEmpty(luggageBag.GetPlaneCode()))
        {
            InteractionPopupsManager.Instance.ShowPopup(PopUpText.CARGO_WRONG_PLANE_CODE, this);
        }

        // For example, with 2 to load, a third bag drives the count to -1 and shows the overflow
        // popup, unless the unloading scenario is enabled.
        if (!unloadingScenarioEnabled && luggagesToLoad.Value < 0)
        {
            InteractionPopupsManager.Instance.ShowPopup(PopUpText.CARGO_OVERFLOWED, this);
        }

        ScenarioSystem.GetInstance().SendEvent(plane, OperationStage.Luggage_BagLoaded, new LuggageEventData
        {
            LuggageBag = luggageBag,
            CargoPlace = cargoPlace
        });
    }

    private void LuggageDropAreaRemoved(CheckObject obj)
    {
        var luggageBag = obj.GetOwner() as LuggageBag;

        if (luggageBag == null)
        {
            return;
        }

        if (luggageBag.TryGetComponent(out DestroyableBag destroyable))
        {
            destroyable.SetCanBeDestroyed(true);
        }

        luggagesToLoad.Value++;
        luggagesInCargo.Remove(luggageBag);

        // Hides the popup once the count is back to zero or above, or when the removed bag belongs
        // to another plane.
        if (luggagesToLoad.Value >= 0 || plane.GetPlaneCode() != luggageBag.GetPlaneCode())
        {
            InteractionPopupsManager.Instance.HidePopup(this);
        }

        ScenarioSystem.GetInstance().SendEvent(plane, OperationStage.Luggage_BagUnloaded, new LuggageEventData
        {
            LuggageBag = luggageBag,
            CargoPlace = cargoPlace
        });
    }

    public void Open()
    {
        IsOpen.Value = true;
    }

    public void Close()
    {
        IsOpen.Value = false;
    }

    /// <summary>
    /// True only when the hold is open and every unload bag has been spawned.
    /// </summary>
    public bool Value() => IsOpen.Value && lugaggesToUnload == 0;

    public void Play() => anim.Play();

    protected bool isCargoAnimationInProgress;
    /// <summary>
    /// Clip events switch the interaction flag that the subclass door condition reads. Any other
    /// event throws.
    /// </summary>
    public void ReceiveAnimationEvent(Enums.AnimationEvent eventName)
    {
        switch (eventName)
        {
            case Enums.AnimationEvent.PlaneCargoEnableInteraction:
                isCargoAnimationInProgress = false;
                break;
            case Enums.AnimationEvent.PlaneCargoDisableInteraction:
                isCargoAnimationInProgress = true;
                break;
            default:
                throw new Exception("There is no such an option.");
        }
    }

    /// Cheats
    public void CheatNotifyIsOpen()
    {
        IsOpen.Value = false;
    }
    public void CheatOpenDoor()
    {
        cargoDoor.ForceInteractionOpen(Interaction.First, new Interactable.ForceInteractionData());
    }
    public void CheatCloseDoor()
    {
        cargoDoor.ForceInteractionClose(Interaction.First, new Interactable.ForceInteractionData());
    }
    /// Cheats
    
    public struct LuggageEventData
    {
        /// <summary>
        /// Sent with scenario events. The door-opened event leaves LuggageBag at its default.
        /// </summary>
        public LuggageBag LuggageBag { get; set; }
        public CargoPlace CargoPlace { get; set; }
    }
}
