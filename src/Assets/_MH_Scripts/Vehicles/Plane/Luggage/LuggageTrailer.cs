/*
 * Runs the interactions of a luggage trailer: two side panels that swing open and shut, and a
 * tarpaulin that is put on or taken off through the character's inventory. Each half of the
 * tarpaulin also has its own cover and uncover actions, which animate that side. Awake binds each
 * interaction to its action and condition callbacks, and Start and OnDestroy register and
 * unregister the trailer with the vehicle manager. State lives in which interaction objects are
 * active: cover objects appear once the tarpaulin is on, and covering a side swaps its cover
 * object for its uncover object. Interaction blockers follow whether both sides are covered.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JalroRen.Vehicles;
using NWH.VehiclePhysics2;
using VehicleController = NWH.VehiclePhysics2.VehicleController;
using UnityEngine;
using UnityEngine.Animations.Rigging;
using UnityEngine.Rendering;

public class LuggageTrailer : MonoBehaviour, IVehicle
{
    [SerializeField] private ToggleInteraction leftInteraction;
    [SerializeField] private BoxCollider leftBoxCollider;
    [SerializeField] private ToggleInteraction rightInteraction;
    [SerializeField] private BoxCollider rightBoxCollider;
    [SerializeField] private ToggleInteraction tarpaulin;
    [SerializeField] private SingleInteraction rightTarpaulinCover;
    [SerializeField] private SingleInteraction rightTarpaulinUncover;
    [SerializeField] private SingleInteraction leftTarpaulinCover;
    [SerializeField] private SingleInteraction leftTarpaulinUncover;
    [SerializeField] private GameObject[] interactionBlockers;
    [SerializeField] private float interpolationTime = 2.0f;
    [SerializeField] private AudioInstance openAudio;
    [SerializeField] private AudioInstance closeAudio;
    [SerializeField] private AudioInstance coverAudio;
    [SerializeField] private AudioInstance uncoverAudio;
    [SerializeField] private AudioInstance putOnAudio;
    [SerializeField] private GameObject tarpaulinRight;
    [SerializeField] private GameObject tarpaulinRightCollider;
    [SerializeField] private Animator tarpaulinRightAnimator;
    [SerializeField] private GameObject tarpaulinLeft;
    [SerializeField] private GameObject tarpaulinLeftCollider;
    [SerializeField] private Animator tarpaulinLeftAnimator;

    /// <summary>
    /// This is the physics vehicle controller on the same object; the shown code uses it only to
    /// pass the multiplayer flag in SendEvent.
    /// </summary>
    private NWH.VehiclePhysics2.VehicleController HWH_VehicleController;

    
    private void Awake()
    {
        HWH_VehicleController = GetComponent<NWH.VehiclePhysics2.VehicleController>();

        leftInteraction.SetOpenAction(LeftOpen);
        leftInteraction.SetCloseAction(LeftClose);
        leftInteraction.SetCondition(LeftCondition);

        rightInteraction.SetOpenAction(RightOpen);
        rightInteraction.SetCloseAction(RightClose);
        rightInteraction.SetCondition(RightCondition);

        tarpaulin.SetOpenAction(TarpaulinOpen);
        tarpaulin.SetCloseAction(TarpaulinClose);
        tarpaulin.SetCondition(TarpaulinCondition);
        rightTarpaulinCover.SetAction(TarpaulinRightCover);
        rightTarpaulinCover.SetCondition(TarpaulinRightCoverCondition);
        rightTarpaulinUncover.SetAction(TarpaulinRightUncover);
        rightTarpaulinUncover.SetCondition(TarpaulinRightUncoverCondition);
        leftTarpaulinCover.SetAction(TarpaulinLeftCover);
        leftTarpaulinCover.SetCondition(TarpaulinLeftCoverCondition);
        leftTarpaulinUncover.SetAction(TarpaulinLeftUncover);
        leftTarpaulinUncover.SetCondition(TarpaulinLeftUncoverCondition);
    }

    private void Start()
    {
        VehicleManager.GetInstance().AddVehicle(this);
    }

    public void OnDestroy()
    {
        VehicleManager.GetInstance().RemoveVehicle(this);
    }

    private void LeftOpen(Character character, Interactable.ForceInteractionData forceInteractionData)
    {
        // The left panel turns to +140 degrees about local Z and the right panel to -140, so the
        // two swing in mirrored directions; closing returns either panel to 0.
        StartCoroutine(Rotate(leftInteraction, 140, leftBoxCollider));
        openAudio.Play();
    }

    private void LeftClose(Character character, Interactable.ForceInteractionData forceInteractionData)
    {
        StartCoroutine(Rotate(leftInteraction, 0, leftBoxCollider));
        closeAudio.Play();
    }

    private bool LeftCondition(Character character)
    {
        // A side panel cannot be toggled while the character carries a pickup object.
        if (character.HasPickupObject())
        {
            return false;
        }

        return true;
    }

    private void RightOpen(Character character, Interactable.ForceInteractionData forceInteractionData)
    {
        StartCoroutine(Rotate(rightInteraction, -140, rightBoxCollider));
        openAudio.Play();
    }

    private void RightClose(Character character, Interactable.ForceInteractionData forceInteractionData)
    {
        StartCoroutine(Rotate(rightInteraction, 0, rightBoxCollider));
        closeAudio.Play();
    }

    private bool RightCondition(Character character)
    {
        if (character.HasPickupObject())
        {
            return false;
        }

        return true;
    }

    private IEnumerator Rotate(ToggleInteraction target, float angle, BoxCollider box)
    {
        // The panel's own collider and the side's box collider stay off during the whole swing and
        // are turned back on only when it ends.
        target.GetComponent<BoxCollider>().enabled = false;
        box.enabled = false;

        float timePassed = 0.0f;
        Quaternion startRotation = target.transform.localRotation;

        while (timePassed < interpolationTime)
        {
            // t is the fraction of interpolationTime elapsed, eased by SmoothStep. For example,
            // 0.5 s of a 2 s swing gives t 0.25, which eases to 0.15625.
            float t = timePassed / interpolationTime;
            t = Mathf.SmoothStep(0.0f, 1.0f, t);
            
            // Each frame lerps from the starting pose toward a pure Z rotation of the given angle,
            // with X and Y set to zero.
            target.transform.localRotation = Quaternion.Lerp(startRotation, Quaternion.Euler(0f, 0, angle), t);

            timePassed += Time.deltaTime;
            
            yield return null;
        }

        target.GetComponent<BoxCollider>().enabled = true;
        box.enabled = true;
    }

    private void TarpaulinOpen(Character character, Interactable.ForceInteractionData forceInteractionData)
    {
        rightTarpaulinCover.gameObject.SetActive(true);
        leftTarpaulinCover.gameObject.SetActive(true);
        tarpaulinLeft.gameObject.SetActive(true);
        tarpaulinRight.gameObject.SetActive(true);
        // Putting the tarpaulin on uses up one tarpaulin item; TarpaulinClose gives one back.
        character.RemoveInventoryItem(Enums.InventoryItem.Tarpaulin, 1);
        putOnAudio.Play();
    }

    private void TarpaulinClose(Character character, Interactable.ForceInteractionData forceInteractionData)
    {
        rightTarpaulinCover.gameObject.SetActive(false);
        leftTarpaulinCover.gameObject.SetActive(false);
        tarpaulinLeft.gameObject.SetActive(false);
        tarpaulinRight.gameObject.SetActive(false);
        character.AddInventoryItem(Enums.InventoryItem.Tarpaulin, 1);
        putOnAudio.Play();
    }

    private bool TarpaulinCondition(Character character)
    {
        // Refused while the character carries a pickup object or a rope.
        if (character.HasPickupObject() || character.IsHasRope())
        {
            return false;
        }

        // Uncover objects are active only on covered sides, so this requires that neither side is
        // covered. Within that, it allows the action when the toggle reports active or the
        // character holds a tarpaulin.
        if (!leftTarpaulinUncover.gameObject.activeSelf && !rightTarpaulinUncover.gameObject.activeSelf)
        {
            if (tarpaulin.IsActive() || character.HasInventoryItem(Enums.InventoryItem.Tarpaulin, 1))
            {
                return true;
            }

            return false;
        }

        return false;
    }

    private void TarpaulinRightCover(Character character, Interactable.ForceInteractionData forceInteractionData)
    {
        // Swaps this side's cover object for its uncover object, turns on the side's tarpaulin
        // collider and plays the Cover animation. Uncover does the reverse, and both then re-check
        // the blockers.
        rightTarpaulinCover.gameObject.SetActive(false);
        rightTarpaulinUncover.gameObject.SetActive(true);
        tarpaulinRightCollider.gameObject.SetActive(true);
        tarpaulinRightAnimator.SetTrigger("Cover");
        coverAudio.Play();
        ToggleInteractionBlockers();
    }

    private bool TarpaulinRightCoverCondition(Character character)
    {
        if (character.HasPickupObject() || character.IsHasRope())
        {
            return false;
        }

        // A side can be covered only while its panel toggle is not active.
        if (!rightInteraction.IsActive())
        {
            return true;
        }

        return false;
    }

    private void TarpaulinRightUncover(Character character, Interactable.ForceInteractionData forceInteractionData)
    {
        rightTarpaulinUncover.gameObject.SetActive(false);
        rightTarpaulinCover.gameObject.SetActive(true);
        tarpaulinRightCollider.gameObject.SetActive(false);
        tarpaulinRightAnimator.SetTrigger("UnCover");
        uncoverAudio.Play();
        ToggleInteractionBlockers();
    }

    private bool TarpaulinRightUncoverCondition(Character character)
    {
        // Uncovering a side has no panel check, only the pickup and rope checks.
        if (character.HasPickupObject() || character.IsHasRope())
        {
            return false;
        }

        return true;
    }

    private void TarpaulinLeftCover(Character character, Interactable.ForceInteractionData forceInteractionData)
    {
        leftTarpaulinCover.gameObject.SetActive(false);
        leftTarpaulinUncover.gameObject.SetActive(true);
        tarpaulinLeftCollider.gameObject.SetActive(true);
        tarpaulinLeftAnimator.SetTrigger("Cover");
        coverAudio.Play();
        ToggleInteractionBlockers();
    }

    private bool TarpaulinLeftCoverCondition(Character character)
    {
        if (character.HasPickupObject() || character.IsHasRope())
        {
            return false;
        }

        if (!leftInteraction.IsActive())
        {
            return true;
        }
        
        return false;
    }

    private void TarpaulinLeftUncover(Character character, Interactable.ForceInteractionData forceInteractionData)
    {
        leftTarpaulinUncover.gameObject.SetActive(false);
        leftTarpaulinCover.gameObject.SetActive(true);
        tarpaulinLeftCollider.gameObject.SetActive(false);
        tarpaulinLeftAnimator.SetTrigger("UnCover");
        uncoverAudio.Play();
        ToggleInteractionBlockers();
    }

    private bool TarpaulinLeftUncoverCondition(Character character)
    {
        if (character.HasPickupObject() || character.IsHasRope())
        {
            return false;
        }

        return true;
    }

    private void ToggleInteractionBlockers()
    {
        // Blockers turn on only when both sides are covered. Covering a single side, or uncovering
        // either side, turns them all off.
        if (leftTarpaulinUncover.gameObject.activeSelf && rightTarpaulinUncover.gameObject.activeSelf)
        {
            foreach (var o in interactionBlockers)
            {
                o.SetActive(true);
            }
            return;
        }
        
        foreach (var o in interactionBlockers)
        {
            o.SetActive(false);
        }
    }

    
    /// <summary>
    /// Handles only GlobalLogicLoaded, whose payload is cast to bool and passed to the physics
    /// controller. Returns true for that event and false for any other.
    /// </summary>
    public bool SendEvent(Enums.Event events, object ob)
    {
        if (events == Enums.Event.GlobalLogicLoaded)
        {
            HWH_VehicleController.SetCanSetMultiplayerInstanceType((bool)ob);
            return true;
        }
        
        return false;
    }
    
    /// <summary>
    /// Editor context-menu helper that asks the luggage system to spawn 15 bags in this trailer.
    /// </summary>
    [ContextMenu("SpawnBagsInTrailer_15_Test")]
    private void SpawnBagsInTrailer_15_Test()
    {
        LuggageSystem.Instance.SpawnLuggageInTrailer_Test(15, transform);
    }
    
    [ContextMenu("GetBags_Test")]
    private void GetBags_Test()
    {
        // Collects every LuggageBag in the scene; with none, nothing starts.
        List<LuggageBag> bags = FindObjectsOfType<LuggageBag>().ToList();

        if (bags.Count == 0)
        {
            return;
        }
        
        StartCoroutine(GetBagsCor_Test(bags));
    }

    private IEnumerator GetBagsCor_Test(List<LuggageBag> bags)
    {
        Vector3 position;
        
        // Moves at most 20 bags, one every 0.2 seconds, to 1.4 units above the trailer's origin.
        // With fewer bags, the loop stops after the last one.
        for (int i = 0; i < 20; i++)
        {
            if (i >= bags.Count)
            {
                break;
            }
            
            position = transform.position;
            position.y += 1.4f;
            bags[i].transform.position = position;
            
            yield return new WaitForSeconds(0.2f);
        }
    }
}
