/*
 * A pickup item that registers itself as a default physical object for its lifetime. When picked
 * up, it passes its prefab identifier to a registered callback and removes itself. Initialize sets
 * the identifier and SetAction sets the callback. A character pickup increments the
 * pick_up_objects achievement stat and resets the prompt. In multiplayer only the server runs the
 * callback and despawns the network object; offline, the callback runs and the GameObject is
 * destroyed.
 */
using JalroRen.UI;
using UnityEngine;

public class SpawnedItem : Interactable, IPhysicalObject
{
    [SerializeField] private FmodEvent audioInteraction;

    private Enums.Prefab itemName;
    System.Action<Enums.Prefab> action;

    private Rigidbody rb;

    public void SetAction(System.Action<Enums.Prefab> action)
    {
        this.action = action;
    }

    /// <summary>
    /// Start adds and OnDestroy removes this object from the PhysicalObjectManager default set,
    /// tying registration to the object's lifetime.
    /// </summary>
    void Start()
    {
        PhysicalObjectManager.GetInstance().AddDefaultObject(this);
    }

    void OnDestroy()
    {
        PhysicalObjectManager.GetInstance().RemoveDefaultObject(this);
    }
    public void Initialize(Enums.Prefab itemName)
    {
        this.itemName = itemName;
    }
    public override bool InteractInternal(Character character, Enums.Interaction interaction, ForceInteractionData forceInteractionData = new ForceInteractionData())
    {
        if (character != null && !CheckCondition(character))
        {
            return false;
        }
        
        if (interaction == Enums.Interaction.First)
        {
            // The stat and reset happen for a character before the callback check, so they still
            // occur when no callback is set.
            if (character != null)
            {
                PlatformManager.GetInstance().IncrementAchievementStat(Enums.AchievementStat.pick_up_objects);
                ResetInteract(character);
            }
            
            // In multiplayer a client skips the callback and despawn and just returns true.
            if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
            {
                if(IsServer)
                {
                    // With no callback the item stays in the world and false is returned.
                    if (action == null)
                        return false;
                    
                    action(itemName);
                    EntityManager.GetInstance().DespawnObject(NetworkObject);
                }
            }
            else
            {
                if (action == null)
                    return false;
            
                action(itemName);

                // Offline removal uses Destroy, which also triggers OnDestroy and unregisters the
                // object.
                Destroy (gameObject);
                return true;
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Caches the Rigidbody that GetRigidbody returns.
    /// </summary>
    public override void Awake___UserLogic()
    {
        rb = GetComponent<Rigidbody>();
    }

    public override void ShowInteract(Character character)
    {
        if (character == null) return;
        if (CheckCondition(character))
        {
            InteractionPopupsManager.Instance.ShowPopup(popUpText, this, 0);
        }
    }

    public override void ResetInteract(Character character)
    {
        base.ResetInteract(character);
        if (popUpText != Enums.PopUpText.None)
        {
            InteractionPopupsManager.Instance.HidePopup(this);
        }
    }
    
    // IPhysicalObject Methods
    public Transform GetTransform()
    {
        return transform;
    }
    public Rigidbody GetRigidbody()
    {
        return rb;
    }
}
