/*
 * Runs the walkaround phase for a plane. It manages check items that are interactable only between
 * Start and Stop, random pickable items and random plane events rolled at Start, and a
 * context-ring action that confirms the walkaround. Each outcome is reported to ScenarioSystem as
 * an OperationStage event for the plane. In multiplayer, only the server rolls and spawns, then
 * passes results through the plane's observer RPCs to ClientSpawnPickableItems and
 * ClientMakeRandomActions; in single player the same work runs locally. Initialize must run first,
 * since it stores the plane that every later step uses.
 */
using static Enums;
using OperationStage = Enums.OperationStage;
using FishNet;
using FishNet.Connection;
using FishNet.Object;
using JalroRen.Scenarios;
using System;
using System.Collections.Generic;
using static Delegates;
using JalroRen.Player;
using JalroRen.UI;
using UnityEngine;

[Serializable]
public class Walkaround
{
    [SerializeField] List<WalkaroundItem> itemsToCheck;
    
    [SerializeField] float holdingTime;
    
    [SerializeField] List<RandomPickableItem> pickableItems;
    [SerializeField] List<RandomAction> randomActions;

    private Plane plane;

    private bool inProgress;

    public void Initialize(Plane plane)
    {
        this.plane = plane;
        
        // Items get the shared holdingTime and start disabled, so nothing can be checked before
        // Start.
        foreach (WalkaroundItem item in itemsToCheck)
        {
            item.Initialize(plane, holdingTime);
            item.ToggleInteraction(false);
        }
    }

    /// <summary>
    /// Only ConfirmWalkaround is handled. Any other value logs an error and returns null, so
    /// callers must handle a missing piece.
    /// </summary>
    public RingPiece GetRingPiece(UIRingAction uiRingActionFolder)
    {
        switch (uiRingActionFolder)
        {
            case UIRingAction.ConfirmWalkaround:
                return CreateConfirmAction();
                
            default:
                Debug.LogError("Object has not such UIRingAction implemented.");
                return null;
        }
    }

    public int GetItemsToCheckQuantity() => itemsToCheck.Count;
    
    public void Start()
    {
        inProgress = true;
        ToggleAllInteractions(true);
        
        MakeRandomEvents();
    }

    public void Stop()
    {
        inProgress = false;
        ToggleAllInteractions(false);
    }

    private void ToggleAllInteractions(bool enable)
    {
        foreach (WalkaroundItem item in itemsToCheck)
        {
            item.ToggleInteraction(enable);
        }
    }

    private void MakeRandomEvents()
    {
        SpawnPickableItems();
        MakeRandomActions();
    }

    private void SpawnPickableItems()
    {
        // One roll is shared by all pickable items, and each item whose likelihood exceeds it
        // spawns. With a roll of 0.4, items at 0.3 and 0.6 give only the second, and any item that
        // spawns means every more likely item spawns too.
        float randomValue = UnityEngine.Random.Range(0f, 1f);
            
        if(LocalNetworkManager.GetInstance().MultiplayerEnabled)
        {
            // Clients skip this branch. Only the server spawns, then hands each new interaction to
            // the plane's observer RPC.
            if(InstanceFinder.IsServer) ServerSpawnPickableItems(randomValue);
        }
        else SpawnPickableItemsInternal(randomValue);
    }
    
    [Server]
    private void ServerSpawnPickableItems(float randomValue)
    {
        foreach (var item in pickableItems)
        {
            if(randomValue < item.GetLikelihood())
            {
                var createdItem = EntityManager.GetInstance()
                    .SpawnObjectThroughNetwork(item.GetPrefabName(), item.GetSpawnPoint().position, item.GetSpawnPoint()).GetComponent<SingleInteraction>();

                plane.ObserverRpcWalkaroundSpawnPickableItems(createdItem);
            }
        }
    }

    /// <summary>
    /// Applies on a client the same wiring and scenario event that SpawnPickableItemsInternal
    /// applies in single player.
    /// </summary>
    [Client]
    public void ClientSpawnPickableItems(SingleInteraction singleInteraction)
    {
       singleInteraction.SetAction(TakePickableItem);
       singleInteraction.SetResetAfterInteractionEnabled(true);
       
       ScenarioSystem.GetInstance().SendEvent(plane, OperationStage.Walkaround_RandomEventOccured);
    }
    
    private void SpawnPickableItemsInternal(float randomValue)
    {
        foreach (var item in pickableItems)
        {
            if(randomValue < item.GetLikelihood())
            {
                var createdItem = EntityManager.GetInstance()
                    .CreateObject(item.GetPrefabName(), item.GetSpawnPoint().position, item.GetSpawnPoint())
                    .GetComponent<SingleInteraction>();
           
                createdItem.SetAction(TakePickableItem);
                createdItem.SetResetAfterInteractionEnabled(true);

                ScenarioSystem.GetInstance().SendEvent(plane, OperationStage.Walkaround_RandomEventOccured);
            }
        }
    }

    private void MakeRandomActions()
    {
        // Integer Range excludes the upper bound, so the cargo index is 0 or 1. It is drawn even
        // when no cargo event fires.
        float randomValue = UnityEngine.Random.Range(0f, 1f);
        int randomCargoIndex = UnityEngine.Random.Range(0, 2);
        
        if(LocalNetworkManager.GetInstance().MultiplayerEnabled)
        {
            // The rolls travel as RPC arguments, so receivers act on the server's numbers instead
            // of rolling their own.
            if(InstanceFinder.IsServer) plane.ObserverRpcWalkaroundMakeRandomActions(randomValue, randomCargoIndex);
        }
        else MakeRandomActionsInternal(randomValue, randomCargoIndex);
    }

    [Client]
    public void ClientMakeRandomActions(float randomValue, int cargoIndex)
    {
        MakeRandomActionsInternal(randomValue, cargoIndex);
    }
    
    private void MakeRandomActionsInternal(float randomValue, int cargoIndex)
    {
        // As with pickable items, one roll decides every action. Each action with a likelihood
        // above the roll runs and sends its own RandomEventOccured event.
        foreach (var randomAction in randomActions)
        {
            if(randomValue < randomAction.GetLikelihood())
            {
                randomAction.Initialize(plane, cargoIndex);        
                ScenarioSystem.GetInstance().SendEvent(plane, OperationStage.Walkaround_RandomEventOccured);
            }
        }
    }

    private void TakePickableItem(Character character, Interactable.ForceInteractionData forceInteractionData)
    {
        // A player take reads the NetworkBehaviour from the character's interaction hit. A forced
        // take, with no character, uses the one in the forced interaction data.
        NetworkBehaviour networkBehaviour = character != null ? character.InteractionHit.transform.GetComponent<NetworkBehaviour>() : forceInteractionData.NetworkBehaviour;
        ScenarioSystem.GetInstance().SendEvent(plane, OperationStage.Walkaround_PickableItemTaken, networkBehaviour);
    }

    private RingPiece CreateConfirmAction()
    {
        // The piece is built with ConfirmWalkaroundAction as its action and
        // ConfirmWalkaroundCondition as its condition, which is true only between Start and Stop.
        return new RingPiece(ConfirmWalkaroundAction, ConfirmWalkaroundCondition, TextManager.GetStaticText("CONTEXT_MENU_WALKAROUND_CONFIRM"), RingIconType.Walkaround);
    }

    private void ConfirmWalkaroundAction(Ring ring)
    {
        ScenarioSystem.GetInstance().SendEvent(plane, OperationStage.Walkaround_Finish);
        UIManager.Instance.DestroyRing(true);
    }
    
    private bool ConfirmWalkaroundCondition() => inProgress;

    public void OnDrawGizmos()
    {
        foreach (var item in pickableItems)
        {
            item.OnDrawGizmos();
        }
    }
    
    /// <summary>
    /// One inspector entry for a pickable item: the prefab to spawn, the spawn point, its spawn
    /// likelihood from 0 to 1, and gizmo settings.
    /// </summary>
    [Serializable]
    private class RandomPickableItem
    {
        [SerializeField] private Color gizmoColor = Color.yellow;
        [SerializeField] private float gizmoRadius = 0.2f;
        
        [SerializeField] private Prefab prefabName;
        [SerializeField] private Transform spawnPoint;
        [Range(0f,1f)]
        [SerializeField] private float likelihood;

        public Prefab GetPrefabName() => prefabName;
        public Transform GetSpawnPoint() => spawnPoint;
        public float GetLikelihood() => likelihood;

        public void OnDrawGizmos()
        {
            if (spawnPoint == null) return;
            
            Gizmos.color = gizmoColor;
            Gizmos.DrawSphere(spawnPoint.position, gizmoRadius);
        }
    }
    
    /// <summary>
    /// One inspector entry for a random plane event: which event to trigger and its likelihood.
    /// Initialize runs the event against a plane.
    /// </summary>
    [Serializable]
    private class RandomAction
    {
        [SerializeField] private WalkaroundRandomEvents eventName;
        [Range(0f,1f)]
        [SerializeField] private float likelihood;
        
        private Plane plane;
        private bool isInitialized;

        public WalkaroundRandomEvents GetEventName() => eventName;
        public float GetLikelihood() => likelihood;
        public bool IsInitialized() => isInitialized;

        public void Initialize(Plane plane, int cargoIndex)
        {
            this.plane = plane;
            
            switch(eventName)
            {
                case WalkaroundRandomEvents.CargoDoorOpening:
                    CargoDoorOpen(cargoIndex);
                    break;
                
                case WalkaroundRandomEvents.FuelPanelOpening:
                    FuelPanelOpen();
                    break;

                default:
                    Debug.LogError("There is no such walk-around random action implemented.");
                    break;
            }
            
            isInitialized = true;
        }

        private void CargoDoorOpen(int cargoIndex)
        {
            // cargoIndex comes from MakeRandomActions as 0 or 1, so the plane must have at least
            // that many cargos.
            Cargo cargo = plane.GetCargos()[cargoIndex];
            
            cargo.ForceOpenCargoDoor();
            // The door is forced open and the player may then close it. The handler unsubscribes
            // itself, so each forced opening is reported once.
            cargo.OnDoorClosing += HandleCargoDoorClosing;
            cargo.SetCanOpen(true);
        }

        private void HandleCargoDoorClosing(Cargo cargo)
        {
            cargo.OnDoorClosing -= HandleCargoDoorClosing;
            cargo.SetCanOpen(false);
            
            ScenarioSystem.GetInstance().SendEvent(plane, OperationStage.Walkaround_EventManaged);
        }
        
        private void FuelPanelOpen()
        {
            plane.ForceFuelPanelOpen();
            plane.OnFuelPanelClosing += HandleFuelPanelClosing;
            plane.ToggleFuelPanelInteraction(true);
        }
        
        /// <summary>
        /// The plane parameter shadows the field, so unsubscribing and reporting use the plane that
        /// raised the event.
        /// </summary>
        private void HandleFuelPanelClosing(Plane plane)
        {   
            plane.OnFuelPanelClosing -= HandleFuelPanelClosing;
            plane.ToggleFuelPanelInteraction(false);
            
            ScenarioSystem.GetInstance().SendEvent(plane, OperationStage.Walkaround_EventManaged);
        }
    }
}
