/*
 * Builds a cargo hold whose Awake binds the door interaction to open and close handlers and a
 * condition. Opening sends the base scenario event, plays the open clip and audio, starts
 * drop-area checking, sets IsOpen, disables the door collider and turns the lights on. Closing
 * reverses each of these and raises OnDoorClosing.
 */
using FishNet.Object;
using UnityEngine;
using UnityEngine.Events;
using static Enums;

public class CargoBoeing : Cargo
{
    private MeshCollider doorCollider;

    public override event System.Action<Cargo> OnDoorClosing;

    protected override void OpenCargoDoor(Character character, Interactable.ForceInteractionData forceInteractionData)
    {
        base.OpenCargoDoor(character, forceInteractionData);
                
        anim.clip = openClip;
        Play();
        planeAudio.LuggageOpenEvent(transform);
        luggageDropArea.StartChecking();
        IsOpen.Value = true;

        // Disable door mesh collider
        doorCollider.enabled = false;

        ToggleCargoLights(true);
    }

    protected override void CloseCargoDoor(Character character, Interactable.ForceInteractionData forceInteractionData)
    {
        // Enable door mesh collider
        doorCollider.enabled = true;

        anim.clip = closeClip;
        Play();
        planeAudio.LuggageCloseEvent(transform);
        luggageDropArea.StopChecking();
        IsOpen.Value = false;
        OnDoorClosing?.Invoke(this);
        
        ToggleCargoLights(false);
    }
    
    private bool CargoDoorCondition(Character character)
    {
        // A character holding an object or a rope can never use the door. Otherwise it also needs
        // canOpen set and no door animation running.
        if (character.HasPickupObject() || character.IsHasRope())
        {
            return false;
        }

        if (canOpen && !isCargoAnimationInProgress)
        {
            return true;
        }

        return false;
    }

    public override void Awake()
    {
        base.Awake();

        // Needs a MeshCollider on this object, because the door handlers toggle it.
        doorCollider = GetComponent<MeshCollider>();
        cargoDoor.SetOpenAction(OpenCargoDoor);
        cargoDoor.SetCloseAction(CloseCargoDoor);
        cargoDoor.SetCondition(CargoDoorCondition);
    }
}
