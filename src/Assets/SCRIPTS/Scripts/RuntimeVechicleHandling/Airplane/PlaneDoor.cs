/*
 * Drives one plane door: it sets an Animator bool, tells the owning Plane which door opened or
 * closed, and turns the door's NavMeshLink on or off. Call SetCondition before Init, because Init
 * hands the condition to the ToggleInteraction only at that moment. The public Open and Close send
 * the request to the interaction when one is assigned. Without one, they call the private handlers
 * directly. EnableInteraction and DisableInteraction always change the collider and
 * animationInProgress together, so the flag stays the inverse of whether the collider is enabled.
 */
using static Enums;
using FishNet.Connection;
using FishNet.Object;
using UnityEngine;
using Unity.AI.Navigation;

public class PlaneDoor : MonoBehaviour
{
    private static readonly int OpenHash = Animator.StringToHash("Open");
    private static readonly int OpenHash2 = Animator.StringToHash("Open2");
    private static readonly int OpenHash3 = Animator.StringToHash("Open3");
    private static readonly int OpenHash4 = Animator.StringToHash("Open4");

    [SerializeField] private ToggleInteraction? interaction;
    [SerializeField] private Animator doorsAnimator;
    [SerializeField] private Enums.DoorPlace doorPlace;
    [SerializeField] private NavMeshLink? link;
    [SerializeField] private bool usesOldAnimation = false;

    private Delegates.Condition condition;
    
    private BoxCollider? interactionCollider;

    private Plane plane;

    private bool animationInProgress;

    public DoorPlace GetDoorPlace()
    {
        return doorPlace;
    }
    
    public void SetAnimationInProgress(bool animationInProgress)
    {
        this.animationInProgress = animationInProgress;
    }

    public bool GetAnimationInProgress()
    {
        return animationInProgress;
    }

    public void SetCondition(Delegates.Condition condition)
    {
        this.condition = condition;
    }

    /// <summary>
    /// Left doors move the link's start point and right doors move its end point. The world
    /// position is converted into the link's local space first, since NavMeshLink points are local.
    /// Any other door place leaves the link unchanged.
    /// </summary>
    public void SetLinkOuterPointPosition(Vector3 position)
    {
        switch (doorPlace)
        {
            case Enums.DoorPlace.LeftFront:
            case Enums.DoorPlace.LeftBack:
                link.startPoint = link.transform.InverseTransformPoint(position);
                break;
            case Enums.DoorPlace.RightFront:
            case Enums.DoorPlace.RightBack:
                link.endPoint = link.transform.InverseTransformPoint(position);
                break;
            default:
                return;
        }
    }

    /// <summary>
    /// The interaction's open and close actions are bound to the private handlers here. Its
    /// collider is cached for EnableInteraction and DisableInteraction.
    /// </summary>
    public void Init(Plane plane)
    {
        this.plane = plane;
        
        if(interaction != null)
        {
            interaction.SetOpenAction(Open);
            interaction.SetCloseAction(Close);
            interaction.SetCondition(condition);

            interactionCollider = interaction.GetComponent<BoxCollider>();
        }
    }

    /// <summary>
    /// Enabling the link after the plane is told the door is open lets navmesh agents cross the
    /// doorway only while it is open.
    /// </summary>
    private void Open(Character character, Interactable.ForceInteractionData forceInteractionData)
    {
        doorsAnimator.SetBool(GetHash(), true);
        
        plane.OpenDoor(doorPlace, transform);
        link.enabled = true;
    }

    private void Close(Character character, Interactable.ForceInteractionData forceInteractionData)
    {
        doorsAnimator.SetBool(GetHash(), false);

        plane.CloseDoor(doorPlace, transform);
        link.enabled = false;
    }

    public void EnableInteraction()
    {
        interactionCollider.enabled = true;
        animationInProgress = false;
    }

    public void DisableInteraction()
    {
        interactionCollider.enabled = false;
        animationInProgress = true;
    }

    /// <summary>
    /// A null character and default force data are passed when no interaction exists, matching the
    /// handler signature.
    /// </summary>
    public void Open()
    {
        if (interaction != null)
        {
            interaction.ForceInteractionOpen(Enums.Interaction.First, default);
            return;
        }

        Open(null, default);
    }
    
    public void Close()
    {
        if (interaction != null)
        {
            interaction.ForceInteractionClose(Enums.Interaction.First, default);
            return;
        }

        Close(null, default);
    }

    /// <summary>
    /// Only doors marked usesOldAnimation pick a parameter by position, for example RightBack maps
    /// to "Open4". Every other door, and any unmatched place, uses "Open".
    /// </summary>
    private int GetHash()
    {
        if(usesOldAnimation)
        {
            switch (doorPlace)
            {
                case DoorPlace.LeftFront:
                    return OpenHash;
                case DoorPlace.RightFront:
                    return OpenHash2;
                case DoorPlace.LeftBack:
                    return OpenHash3;
                case DoorPlace.RightBack:
                    return OpenHash4;
            }
        }

        return OpenHash;
    }
}
