/*
 * Runs a tanker truck's fuel panel and its two hoses, a fuel rope and a grounding rope, each
 * driven by a ToggleInteraction whose open, close and condition callbacks are bound in Awake.
 * Opening the panel animates it and shows the rope room and fuel panel. Either rope can only be
 * taken or returned while the panel is open, and the panel can only be toggled while neither rope
 * is out. Taking a rope with a Character argument freezes the vehicle through
 * NWH_VehicleControllerAddon until that rope is put back. SetVehicleController must be called
 * before any interaction, since every action plays audio through it.
 */
using System.Collections;
using System.Collections.Generic;
using FMODUnity;
using JalroRen.Ropes;
using JalroRen.Vehicles;
using NWH.VehiclePhysics2.Modules.Trailer;
using UnityEngine;
using UnityEngine.Events;

public class Truck : MonoBehaviour, IRopeContainer
{
    [SerializeField] private ToggleInteraction panelInteraction;
    [SerializeField] private BoxCollider panelBoxCollider;
    [SerializeField] private GameObject ropeRoom;
    [SerializeField] private Rigidbody rb;
    [SerializeField] private TruckTankerFuelPanel fuelPanel;
    [SerializeField] private CarDashboardSetter carDashboard;
    [SerializeField] private ButtonVisualization buttonVisualization;
    [SerializeField] private Cistern cistern;
    /// <summary>
    /// Seconds the panel's open or close rotation takes in Rotate.
    /// </summary>
    [SerializeField] private float interpolationTime = 2f;

    [Header("Fuel Rope: ")]
    [SerializeField] private FuelRope ropeHead;
    [SerializeField] private MeshRenderer cableMesh;
    [SerializeField] private ToggleInteraction ropeInteraction;

    [Header("Grounding Rope: ")]
    [SerializeField] private GroundingRope groundingRopeHead;
    [SerializeField] private MeshRenderer groundingCableMesh;
    [SerializeField] private ToggleInteraction groundingRopeInteraction;
    [Space]
    [SerializeField] private TrailerHitchModuleWrapper trailerHitch;
    /// <summary>
    /// Assigned from outside through SetVehicleController; every panel and rope action reads its
    /// audio from it, so it must be set before the first interaction.
    /// </summary>
    private VehicleController vehicleController;

    private NWH.VehiclePhysics2.VehicleController vc;

    //NWH
    private NWH_VehicleControllerAddon NWH_VehicleControllerAddon;

    public bool IsCableAtRest()
    {
        return ropeHead.IsAtRest();
    }

    public bool GetFuelPanelOpened()
    {
        return panelInteraction.IsActive();
    }

    /// <summary>
    /// Returns null when no cistern is assigned, otherwise the plane the cistern reports as
    /// connected.
    /// </summary>
    public Plane GetPlane()
    {
        if (cistern != null)
        {
            return cistern.GetConnectedPlane();
        }
        return null;
    }

    public void SetVehicleController(VehicleController vehicleController)
    {
        this.vehicleController = vehicleController;
    }

    /// <summary>
    /// Binds each toggle to its callbacks; the toggles' IsActive state is then what ties the panel
    /// and the ropes together in the condition methods.
    /// </summary>
    private void Awake()
    {
        vc = GetComponent<NWH.VehiclePhysics2.VehicleController>();
        NWH_VehicleControllerAddon = GetComponent<NWH_VehicleControllerAddon>();

        panelInteraction.SetOpenAction(PanelOpen);
        panelInteraction.SetCloseAction(PanelClose);
        panelInteraction.SetCondition(PanelCondition);

        ropeInteraction.SetOpenAction(PickUpFuelRope);
        ropeInteraction.SetCloseAction(PutDownFuelRope);
        ropeInteraction.SetCondition(FuelRopeCondition);

        groundingRopeInteraction.SetOpenAction(PickUpGroundingRope);
        groundingRopeInteraction.SetCloseAction(PutDownGroundingRope);
        groundingRopeInteraction.SetCondition(GroundingRopeCondition);
    }
    
    private void PanelOpen(Character character, Interactable.ForceInteractionData forceInteractionData)
    {
        // The panel swings to -90 degrees about local Z, while the rope room and fuel panel are
        // shown at once rather than after the animation.
        StartCoroutine(Rotate(panelInteraction, -90, panelBoxCollider, null));
        ropeRoom.SetActive(true);
        fuelPanel.gameObject.SetActive(true);
        carDashboard.Use(true);

        vehicleController.GetVehicleAudio().PlayTruckTankerPanelOpenEvent(panelInteraction.transform.position);
    }

    private void PanelClose(Character character, Interactable.ForceInteractionData forceInteractionData)
    {
        // Swings back to 0; the rope room and fuel panel are hidden only in the callback after the
        // animation, so they stay visible while the panel closes.
        StartCoroutine(Rotate(panelInteraction, 0f, panelBoxCollider, InvokeAfterPanelCloseCoroutine));
        carDashboard.Use(false);

        vehicleController.GetVehicleAudio().PlayTruckTankerPanelCloseEvent(panelInteraction.transform.position);
    }

    private void InvokeAfterPanelCloseCoroutine()
    {
        fuelPanel.gameObject.SetActive(false);
        ropeRoom.SetActive(false);
    }

    /// <summary>
    /// Gates both opening and closing: an empty-handed character is required, and the panel cannot
    /// change while either rope is taken out, so it never closes over a removed rope.
    /// </summary>
    private bool PanelCondition(Character character)
    {
        if (character.HasPickupObject())
            return false;

        if (ropeInteraction.IsActive())
            return false;

        if (groundingRopeInteraction.IsActive())
            return false;

        return true;
    }

    private void PickUpFuelRope(Character character, Interactable.ForceInteractionData forceInteractionData)
    {
        // With a null character the pickup is handed to the network avatar in forceInteractionData
        // and the vehicle is not frozen.
        if (character != null)
        {
            character.PickUpRope(ropeHead, true);
            Freeze();
        }
        else
            forceInteractionData.PlayerNetworkAvatar.ClientPickUpRope(ropeHead, true);

        // Hides the coiled cable mesh while the rope is out; PutDownFuelRope shows it again.
        cableMesh.enabled = false;
       
        vehicleController.GetVehicleAudio().PlayTruckTankerRopePickUpEvent(ropeHead.transform.position);
    }

    private void PutDownFuelRope(Character character, Interactable.ForceInteractionData forceInteractionData)
    {
        if (character != null)
        {
            character.PutBackRope();
            // Releases the same freezing type that PickUpFuelRope set.
            Unfreeze();
        }
        else
            forceInteractionData.PlayerNetworkAvatar.ClientPutBackRope();
        
        cableMesh.enabled = true;
        
        vehicleController.GetVehicleAudio().PlayTruckTankerRopePutDownEvent(ropeHead.transform.position);
    }

    /// <summary>
    /// Serves both pickup and put-down. Pickup needs the toggle inactive and a character with no
    /// rope; put-down needs the toggle active and the character holding exactly this rope. In both
    /// cases the panel must be open, and the character must hold no grounding rope or other fuel
    /// rope.
    /// </summary>
    private bool FuelRopeCondition(Character character)
    {
        if (character.HasPickupObject())
            return false;

        if (!panelInteraction.IsActive())
            return false;

        if (character.GetGroundingRope() != null)
            return false;

        if (character.GetFuelRope() != null && !character.GetFuelRope().Equals(ropeHead))
            return false;

        if (!ropeInteraction.IsActive() && !character.IsHasRope())
            return true;
        else if (ropeInteraction.IsActive() && character.IsHasRope() && character.GetCurrentHeldRope().Equals(ropeHead))
            return true;

        return false;
    }
    
     private void PickUpGroundingRope(Character character, Interactable.ForceInteractionData forceInteractionData)
    {
        if (character != null)
        {
            character.PickUpRope(groundingRopeHead, true);
            Freeze();
        }
        else
            forceInteractionData.PlayerNetworkAvatar.ClientPickUpRope(groundingRopeHead, true);

        groundingCableMesh.enabled = false;
       
        vehicleController.GetVehicleAudio().PlayTruckTankerRopePickUpEvent(groundingRopeHead.transform.position);
    }

    private void PutDownGroundingRope(Character character, Interactable.ForceInteractionData forceInteractionData)
    {
        if (character != null)
        {
            character.PutBackRope();
            Unfreeze();
        }
        else
            forceInteractionData.PlayerNetworkAvatar.ClientPutBackRope();

        groundingCableMesh.enabled = true;
        
        vehicleController.GetVehicleAudio().PlayTruckTankerRopePutDownEvent(groundingRopeHead.transform.position);
    }

    /// <summary>
    /// Same rules as FuelRopeCondition with the ropes swapped: a held fuel rope blocks it, and only
    /// this grounding rope can be returned.
    /// </summary>
    private bool GroundingRopeCondition(Character character)
    {
        if (character.HasPickupObject())
            return false;

        if (character.GetFuelRope() != null)
            return false;

        if (character.GetGroundingRope() != null && !character.GetGroundingRope().Equals(groundingRopeHead))
            return false;

        if (!panelInteraction.IsActive())
            return false;

        if (!groundingRopeInteraction.IsActive() && !character.IsHasRope())
            return true;
        else if (groundingRopeInteraction.IsActive() && character.IsHasRope() && character.GetCurrentHeldRope().Equals(groundingRopeHead))
            return true;

        return false;
    }

    /// <summary>
    /// Blends box's local rotation from its current value to angle about Z with SmoothStep easing
    /// over interpolationTime; at 1 s of the default 2 s the blend factor is SmoothStep at 0.5,
    /// which is 0.5. Both colliders are off meanwhile so the panel cannot be toggled mid-animation,
    /// and the callback runs before they are re-enabled.
    /// </summary>
    private IEnumerator Rotate(ToggleInteraction interaction, float angle, BoxCollider box, System.Action onAfterCoroutine)
    {
        interaction.GetComponent<BoxCollider>().enabled = false;
        box.enabled = false;

        float timePassed = 0f;
        var startRotation = box.transform.localRotation;
        
        while (timePassed < interpolationTime)
        {
            float value = Mathf.SmoothStep(0f, 1f, timePassed / interpolationTime);
            box.transform.localRotation = Quaternion.Lerp(startRotation, Quaternion.Euler(0f, 0f, angle), value);

            timePassed += Time.deltaTime;
            yield return null;
        }
        
        onAfterCoroutine?.Invoke();
        interaction.GetComponent<BoxCollider>().enabled = true;
        box.enabled = true;
    }

    /// <summary>
    /// Freezes the vehicle under the FreezeHydraulicRopeActive type; Unfreeze releases that same
    /// type.
    /// </summary>
    private void Freeze()
    {
        NWH_VehicleControllerAddon.FreezeVehicle(NWH.VehiclePhysics2.VehicleController.VehicleFreezingType.FreezeHydraulicRopeActive);
    }

    private void Unfreeze()
    {
        NWH_VehicleControllerAddon.UnfreezeVehicle(NWH.VehiclePhysics2.VehicleController.VehicleFreezingType.FreezeHydraulicRopeActive);
    }
}
