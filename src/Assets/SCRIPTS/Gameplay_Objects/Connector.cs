/*
 * Lets a player drag a hitched connector by hand, sliding it along its forward axis and turning it
 * within a yaw limit relative to the trailer. The component registers itself with VehicleManager
 * for its lifetime. Its press, hold and release callbacks are wired to dragInteraction in Awake.
 * Pressing unfreezes the vehicle, enlarges the grab box and subscribes the rotate keys. Holding
 * slides the connector toward the cursor hit point. Releasing reverses each step, and the rotation
 * that the keys added to onUpdate runs once per frame until it is removed.
 */
using FishNet;
using JalroRen.ComponentTags;
using JalroRen.UI;
using JalroRen.Vehicles;
using NWH.VehiclePhysics2;
using System;
using UnityEngine;
using UnityEngine.InputSystem;

public class Connector : MonoBehaviour, JalroRen.Vehicles.IVehicle
{
    [SerializeField]
    private PopupData popupData;

     [SerializeField]
    private float rotationSpeed = 15f;
    [SerializeField]
    private float dragMinDistance = 0.2f;
    [SerializeField]
    private float dragForce = 0.5f;
    [SerializeField]
    private float maxRotationAngle = 70f;
    [SerializeField]
    private SingleInteraction dragInteraction;
    [SerializeField]
    private Transform trailerTransform;
    /// <summary>
    /// Original grab box size, cached so DragUp can restore it after DragDown enlarges it.
    /// </summary>
    private Vector3 rotationBox;
    private Vector3 rotationBoxUsingSize;
    private Vector3 dragStartPos;
    NWH.VehiclePhysics2.VehicleController nwhVehicleController;
    bool attachedToVehicle;
    Rigidbody rb;
    NWH_VehicleControllerAddon vehicleControllerAddon;
    


    /// <summary>
    /// Starts as an empty lambda so Update can invoke it without a null check. RotateLeft and
    /// RotateRight are added and removed while their keys are held.
    /// </summary>
    Action onUpdate = () => { };

    private void Awake()
    {
        nwhVehicleController = GetComponent<NWH.VehiclePhysics2.VehicleController>();
        dragInteraction.SetClickActionDown(DragFrontDown);
        dragInteraction.SetHoldClickAction(DragFrontHold);
        dragInteraction.SetClickActionUp(DragFrontUp);
        dragInteraction.SetCondition(DragCondition);
        rotationBox = dragInteraction.GetComponent<BoxCollider>().size;
        // Widens and flattens the grab box used during a drag, so a (1, 1, 1) box becomes (6, 0.1,
        // 6).
        rotationBoxUsingSize = new Vector3(rotationBox.x * 6, rotationBox.y * 0.1f, rotationBox.z * 6);
        rb = GetComponent<Rigidbody>();
        vehicleControllerAddon = GetComponent<NWH_VehicleControllerAddon>();
    }
    void Start()
    {
        VehicleManager.GetInstance().AddVehicle(this);
    }

    // Update is called once per frame
    void Update()
    {
        onUpdate();
    }
    public void OnDestroy()
    {
        VehicleManager.GetInstance().RemoveVehicle(this);
    }
    /// <summary>
    /// Returns true only for GlobalLogicLoaded, and then ob must be a boxed bool or the cast
    /// throws.
    /// </summary>
    public bool SendEvent(Enums.Event events, object ob)
    {
        if (events == Enums.Event.GlobalLogicLoaded)
        {
            nwhVehicleController.SetCanSetMultiplayerInstanceType((bool)ob);                        
            return true;
        }        
        return false;
    }

    private void GrabVehicle()
    {
        // The server ownership request is only sent in multiplayer. In single player the drag
        // proceeds locally.
        if(LocalNetworkManager.GetInstance().MultiplayerEnabled)
        {            
            vehicleControllerAddon.ServerRpcGrabVehicle();
        }
    }
    void DragFrontDown(Character character, Interactable.ForceInteractionData forceInteractionData)
    {
        if(character == null)
        {
            return;
        }
        
        // The vehicle is grabbed and unfrozen first so the drag can move it. The popup is shown
        // after the input hooks are in place.
        GrabVehicle();
        vehicleControllerAddon.UnfreezeVehicle(NWH.VehiclePhysics2.VehicleController.VehicleFreezingType.TiresAndTowAndTrailer);
        character.SetHoldingInteraction(true);
        DragDown(dragInteraction.GetComponent<BoxCollider>());
        PopupsManager.GetInstance().TryAddPopup(popupData);
    }
    void DragFrontHold(Character character, Interactable.ForceInteractionData forceInteractionData)
    {
        if(character == null)
        {
            return;
        }

        DragHold(character, dragInteraction.transform.position);
    }
    void DragFrontUp(Character character, Interactable.ForceInteractionData forceInteractionData)
    {
        if(character == null)
        {
            return;
        }
        // Refreezes the vehicle and restores the box and inputs in the reverse order of
        // DragFrontDown.
        vehicleControllerAddon.FreezeVehicle(NWH.VehiclePhysics2.VehicleController.VehicleFreezingType.TiresAndTowAndTrailer);
        character.SetHoldingInteraction(false);
        DragUp(dragInteraction.GetComponent<BoxCollider>());
    }
    bool DragCondition(Character character)
    {
        // Dragging is allowed only when the character holds no rope or pickup and the connector is
        // not attached.
        if (character.IsHasRope() == false && character.HasPickupObject() == false && attachedToVehicle == false)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Methods used for mouse interaction. Partialy working but it's not complete.
    /// </summary>
    /// <param name="box">box.</param>
    void DragDown(BoxCollider box)
    {        
        box.size = rotationBoxUsingSize;
        InputManager.GetInstance().AddPerformed(Enums.Input.TrailerRotateLeftDown, RotateLeftDown);
        InputManager.GetInstance().AddPerformed(Enums.Input.TrailerRotateLeftUp, RotateLeftUp);
        InputManager.GetInstance().AddPerformed(Enums.Input.TrailerRotateRightDown, RotateRightDown);
        InputManager.GetInstance().AddPerformed(Enums.Input.TrailerRotateRightUp, RotateRightUp);
    }
    void DragUp(BoxCollider box)
    {
        box.size = rotationBox;
        InputManager.GetInstance().RemovePerformed(Enums.Input.TrailerRotateLeftDown, RotateLeftDown);
        InputManager.GetInstance().RemovePerformed(Enums.Input.TrailerRotateLeftUp, RotateLeftUp);
        InputManager.GetInstance().RemovePerformed(Enums.Input.TrailerRotateRightDown, RotateRightDown);
        InputManager.GetInstance().RemovePerformed(Enums.Input.TrailerRotateRightUp, RotateRightUp);
        // Stops any rotation still running, for example when the key is released after the drag
        // ends. Each -= removes a single subscription.
        onUpdate -= RotateLeft;
        onUpdate -= RotateRight;
    }
    void DragHold(Character character, Vector3 pos)
    {
        if(character == null)
        {
            return;
        }
        RaycastHit hit = character.Raycast();
        Vector3 dir = hit.point - pos;
        // Hits closer than dragMinDistance are ignored, so the connector does not jitter when the
        // cursor is on it.
        if(hit.collider != null && Vector3.Distance(hit.point, pos) > dragMinDistance)
        {
            float d = Vector3.Dot(dir.normalized, transform.forward);

            // Dot values between -0.1 and 0.1 form a dead zone where the cursor is roughly
            // sideways and nothing moves. With dragForce 0.5 at 50 fps, each step moves 0.01
            // units.
            if (d > 0.1f)
            {
                var f = transform.forward * dragForce * Time.deltaTime;
                // The vertical part is dropped so the connector keeps its height.
                f.y = 0;
                transform.position += f;
            }
            else if (d < -0.1f)
            {
                var f = -transform.forward * dragForce * Time.deltaTime;
                f.y = 0;
                transform.position += f;
            }

        }
    }
    void RotateLeft()
    {
        // The angle gets a sign from the cross product's y, so turning left makes it negative.
        float angle = Vector3.Angle(trailerTransform.forward, transform.forward);
        if (Vector3.Cross(trailerTransform.forward, transform.forward).y < 0)
            angle = -angle;
        // The limit is checked before the step, so the turn may pass -maxRotationAngle by one step
        // of rotationSpeed times deltaTime, which is 0.3 degrees at 15 per second and 50 fps.
        if (angle < -maxRotationAngle)
            return;

        Vector3 euler = transform.localEulerAngles;
        transform.localRotation = Quaternion.Euler(euler.x, euler.y - rotationSpeed * Time.deltaTime, euler.z);
    }
    void RotateRight()
    {
        float angle = Vector3.Angle(trailerTransform.forward, transform.forward);
        if (Vector3.Cross(trailerTransform.forward, transform.forward).y < 0)
            angle = -angle;
        // This mirrors RotateLeft and stops once the signed angle exceeds +maxRotationAngle.
        if (angle > maxRotationAngle)
            return;

        Vector3 euler = transform.localEulerAngles;
        transform.localRotation = Quaternion.Euler(euler.x, euler.y + rotationSpeed * Time.deltaTime, euler.z);
    }
    void RotateLeftDown(InputAction.CallbackContext context)
    {
        // A second press without a release adds RotateLeft again, and it then runs twice per
        // frame.
        onUpdate += RotateLeft;
    }
    void RotateLeftUp(InputAction.CallbackContext context)
    {
        onUpdate -= RotateLeft;
    }
    void RotateRightDown(InputAction.CallbackContext context)
    {
        onUpdate += RotateRight;
    }
    void RotateRightUp(InputAction.CallbackContext context)
    {
        onUpdate -= RotateRight;
    }
    public void OnAttach()
    {
        // While set, DragCondition refuses new drags.
        attachedToVehicle = true;
    }

    public void OnDetach()
    {
        attachedToVehicle = false;
    }
}
