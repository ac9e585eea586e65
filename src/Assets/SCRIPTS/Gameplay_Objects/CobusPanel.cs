/*
 * Animates a handbrake lever to follow the handbrake input of the VehicleController found above
 * this object. Update watches the input for changes and sets a direction flag. It then moves the
 * lever's local x rotation one step per frame while a travel counter runs between zero and
 * handbreakRotationChangeValue.
 */
using UnityEngine;
using NWH.VehiclePhysics2;

public class CobusPanel : MonoBehaviour
{
    [SerializeField]
   public ButtonVisualization[] leftDoorsBtns;
    [SerializeField]
    public ButtonVisualization[] rightDoorsBtns;
    [SerializeField]
    public ButtonVisualization leftSideDoorsBtn;
    [SerializeField]
    public ButtonVisualization rightSideDoorsBtn;

    [SerializeField]
    Transform handbrakeTransform;
    [SerializeField]
    private float handbreakRotationChangeValue = 50;
    [SerializeField] private float animSpeed = 30;

    VehicleController vehicleController;
    float handbrakeInputValue;
    float value;
    bool down;
    bool up;

    private void Start()
    {
        // The search starts at the parent and includes inactive objects. If no controller is
        // found, the component disables itself so Update never runs without one.
        vehicleController = transform.parent.GetComponentInParent<VehicleController>(true);
        if (vehicleController == null)
        {
            Debug.LogWarning("Not found");
            enabled = false;
        }
    }
    private void Update()
    {
        if (vehicleController.input.Handbrake != handbrakeInputValue)
        {
            handbrakeInputValue = vehicleController.input.Handbrake;
            // Only an input of exactly 1 pulls the lever; any other value releases it.
            if (handbrakeInputValue == 1)
            {
                up = false;
                down = true;
            }
            else
            {
                down = false;
                up = true;
            }
        }

        if (up)
        {
            if(value > 0)
            {
                var rot = handbrakeTransform.localEulerAngles;
                // value counts the travel so far. For example, with animSpeed 30 at 0.02 s per
                // frame each step is 0.6, so covering the full 50 takes 84 frames.
                value -= animSpeed * Time.deltaTime;
                rot.x += animSpeed * Time.deltaTime;
                if(value < 0)
                {
                    up = false;
                    value = 0;
                }
                handbrakeTransform.localEulerAngles = rot;
            }
            
        }
        else if(down)
        {
            if(value < handbreakRotationChangeValue)
            {
                var rot = handbrakeTransform.localEulerAngles;
                value += animSpeed * Time.deltaTime;
                rot.x -= animSpeed * Time.deltaTime;
                if(value > handbreakRotationChangeValue)
                {
                    down = false;
                    value = handbreakRotationChangeValue;
                }
                handbrakeTransform.localEulerAngles = rot;
            }
            
        }
         
    }
}
