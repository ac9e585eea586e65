/*
 * Drives a networked follow-me vehicle: its FOLLOW ME and STOP signs, the flashing operation
 * lamps, the rear flap, and a panel that shows the distance to the guided plane. The guidedPlane
 * field is a FishNet SyncVar, so clients react to it in HandleGuidedPlaneChange, while
 * SetGuidedPlane handles the panel itself when multiplayer is off. Enter attaches the popup
 * observers and fetches the panel, and Exit detaches them and schedules the panel to close. Two
 * coroutines share the panel: a refresh loop and a delayed close, and each start cancels its
 * earlier run. Awake must run before ToggleOperationLights, because it builds the lamp arrays.
 */
using UnityEngine;
using System.Collections.Generic;

using JalroRen.Vehicles;
using JalroRen.UI;


using FishNet.Object.Synchronizing;

public class FollowMeVehicle : FishNet.Object.NetworkBehaviour, IAnimationReceiver
{
    [SerializeField] private Lamp followMeText;
    [SerializeField] private Lamp stopText;
    
    /// <summary>
    /// ToggleOperationLights loops over the left array's length and uses the same index on the
    /// right array, so the right array needs at least as many entries as the left.
    /// </summary>
    [SerializeField] private GameObject[] operationLampsLeftGO;
    [SerializeField] private GameObject[] operationLampsRightGO;
    /// <summary>
    /// Shown only while neither sign is lit, and reset after each toggle.
    /// </summary>
    [SerializeField] private GameObject blank;

    [SerializeField] private ButtonVisualization operationLightsBtn;
    [SerializeField] private ButtonVisualization followMeBtn;
    [SerializeField] private ButtonVisualization stopBtn;

    [SerializeField] private VehicleAudio vehicleAudio;

    [SerializeField] private ToggleInteraction flap;
    [SerializeField] private Animator flapAnimator;

    private VehicleController vehicleController;
    private UIPanel planeDistancePanel;


    public bool FollowMeLights { get; private set; } = false;
    public bool StopLights { get; private set; } = false;
    public bool OperationLights { get; private set; } = false;
    public bool HasGuidedPlane => guidedPlane != null;

    /// <summary>
    /// Handle to the running distance-refresh loop, kept so a restart stops the old loop instead of
    /// running two.
    /// </summary>
    private Coroutine planeDistancePanelCor;
    /// <summary>
    /// Handle to a pending delayed close; TryOpenPlaneDistancePanel cancels it, so reopening within
    /// the delay keeps the panel up.
    /// </summary>
    private Coroutine planeDistancePanelCloseCor;

    /// <summary>
    /// Set by animation events from the flap Animator; while it is true, ConditionFlap refuses flap
    /// interaction.
    /// </summary>
    private bool isFlapAnimationInProgress = false;

    private ILamp[] operationLampsLeft;
    private ILamp[] operationLampsRight;

    /// <summary>
    /// These flags only drive UI popups between Enter and Exit, because the observers are attached
    /// only in that span.
    /// </summary>
    private ObservableValue<bool> InPilotNonVisibleArea = new ObservableValue<bool>(false);
    private ObservableValue<bool> TooFarFromPlane = new ObservableValue<bool>(false);
    private ObservableValue<bool> TooCloseToPlane = new ObservableValue<bool>(false);

    public VehicleController GetVehicleController()
    {
        return vehicleController;
    }

    /// <summary>
    /// FishNet replicates this field from the server and calls HandleGuidedPlaneChange when it
    /// changes.
    /// </summary>
    [SyncVar(OnChange = nameof(HandleGuidedPlaneChange))]
    public Plane guidedPlane;

    public void SetGuidedPlane(Plane plane)
    {
        guidedPlane = plane;

        // With multiplayer on, the panel is left to the client-side change callback; without it,
        // the panel is handled here directly.
        if (!LocalNetworkManager.GetInstance().MultiplayerEnabled)
        {
            ManageDistancePanel(plane);
        }
    }

    private void HandleGuidedPlaneChange(Plane prev, Plane next, bool asServer)
    {
        // The server-side call is skipped, so only the client callback opens or closes the panel.
        if (asServer)
        {
            return;
        }

        ManageDistancePanel(next);
    }

    private void ManageDistancePanel(Plane plane)
    {
        // A null plane schedules the 4-second close instead of hiding the panel at once.
        if (plane != null)
        {
            TryOpenPlaneDistancePanel();
            return;
        }

        ClosePlaneDistancePanel();
    }

    public void Enter()
    {
        InPilotNonVisibleArea.AddObserver(UIDependency.ToggleInPilotNonVisibleAreaPopup);
        TooFarFromPlane.AddObserver(UIDependency.ToggleTooFarFromPlanePopup);
        TooCloseToPlane.AddObserver(UIDependency.ToggleTooCloseToPlanePopup);

        // The panel is cached only here, so any attempt to open it before the first Enter does
        // nothing.
        planeDistancePanel = UIManager.Instance.GetPlaneDistancePanel();
        TryOpenPlaneDistancePanel();
    }

    private void OpenFlap(Character character, Interactable.ForceInteractionData forceInteractionData)
    {
        // The Animator is enabled again before each trigger, because a disabled Animator would not
        // process it.
        flapAnimator.enabled = true;
        flapAnimator.SetTrigger("Open");

        vehicleAudio.PlayFollowMeRearTrunkOpenEvent(flap.transform.position);
    }

    private void CloseFlap(Character character, Interactable.ForceInteractionData forceInteractionData)
    {
        flapAnimator.enabled = true;
        flapAnimator.SetTrigger("Close");

        vehicleAudio.PlayFollowMeRearTrunkCloseEvent(flap.transform.position);
    }

    private bool ConditionFlap(Character character)
    {
        // Carrying a rope or a picked-up object blocks the flap, whatever the animation state.
        if (character.IsHasRope() || character.HasPickupObject()) { return false; }

        if (!isFlapAnimationInProgress)
        {
            return true;
        }
        return false;
    }

    #region PlaneDistancePanel
    private void TryOpenPlaneDistancePanel()
    {
        // All three are required; for example, a plane is set but follow-me is off, so nothing
        // opens.
        if (guidedPlane != null && FollowMeLights && planeDistancePanel != null)
        {
            planeDistancePanel.Open();

            // Cancelling a pending close keeps a panel that was just reopened from vanishing a few
            // seconds later.
            if (planeDistancePanelCloseCor != null)
            {
                StopCoroutine(planeDistancePanelCloseCor);
                planeDistancePanelCloseCor = null;
            }

            if (planeDistancePanelCor != null)
            {
                StopCoroutine(planeDistancePanelCor);
                planeDistancePanelCor = null;
            }

            planeDistancePanelCor = StartCoroutine(PlaneDistancePanelCor());
        }
    }

    public void ClosePlaneDistancePanel()
    {
        if (planeDistancePanelCloseCor != null)
        {
            StopCoroutine(planeDistancePanelCloseCor);
            planeDistancePanelCloseCor = null;
        }

        // Each call restarts the delay, so calls at t=0 and t=3 close the panel at t=7.
        planeDistancePanelCloseCor = StartCoroutine(PlaneDistancePanelCloseCor(4f));
    }

    public void ClosePlaneDistancePanelForce()
    {
        // The null-conditional is needed because the panel is null until Enter has run.
        planeDistancePanel?.Close();

        if (planeDistancePanelCor != null)
        {
            StopCoroutine(planeDistancePanelCor);
            planeDistancePanelCor = null;
        }

        if (planeDistancePanelCloseCor != null)
        {
            StopCoroutine(planeDistancePanelCloseCor);
            planeDistancePanelCloseCor = null;
        }
    }

    private System.Collections.IEnumerator PlaneDistancePanelCor()
    {
        while (true)
        {
            if (guidedPlane != null)
            {
                // The distance is truncated to whole metres, so 12.8 is shown as "12 m"; it
                // refreshes every 0.1 s, and while no plane is set the last text stays.
                int dist = (int)Vector3.Distance(transform.position, guidedPlane.GetMoving().transform.position);
                planeDistancePanel?.SetText(dist.ToString() + " m", 0);
            }

            yield return new WaitForSeconds(0.1f);
        }
    }

    private System.Collections.IEnumerator PlaneDistancePanelCloseCor(float time)
    {
        yield return new WaitForSeconds(time);
        ClosePlaneDistancePanelForce();
    }
    #endregion PlaneDistancePanel

    public void Exit()
    {
        InPilotNonVisibleArea.RemoveObserver(UIDependency.ToggleInPilotNonVisibleAreaPopup);
        TooFarFromPlane.RemoveObserver(UIDependency.ToggleTooFarFromPlanePopup);
        TooCloseToPlane.RemoveObserver(UIDependency.ToggleTooCloseToPlanePopup);

        // The leaving-car event goes to the scenario only if the driver leaves while guiding a
        // plane with follow-me on.
        if (HasGuidedPlane && FollowMeLights)
        {
            JalroRen.Scenarios.ScenarioSystem.GetInstance().SendEvent(guidedPlane, Enums.OperationStage.FollowMe_LeavingCar, null);
        }

        ClosePlaneDistancePanel();
    }

    public void FollowMeLightsChangingAction()
    {
        if (!HasGuidedPlane) { return; }

        // The plane receives the current sign state, so this must run after FollowMeLights has
        // been flipped.
        guidedPlane.FollowMeLightsAction(FollowMeLights);

        TryOpenPlaneDistancePanel();
    }

    public void SetBool_InpilotNonVisibleArea_ClientRpc(bool state)
    {
        InPilotNonVisibleArea.Value = state;
    }

    public void SetBool_TooFarFromPlane_ClientRpc(bool state)
    {
        TooFarFromPlane.Value = state;
    }

    public void SetBool_TooCloseToPlane_ClientRpc(bool value)
    {
        TooCloseToPlane.Value = value;
    }

    public void ToggleFollowMeLamp()
    {
        FollowMeLights = !FollowMeLights;

        followMeText.gameObject.SetActive(FollowMeLights);

        followMeText.Toggle(FollowMeLights);

        if (FollowMeLights)
        {
            followMeBtn.PushAndStay();
        }
        else
        {
            followMeBtn.PushOut();
        }

        // The signs exclude each other. Turning follow-me on while stop is lit calls
        // ToggleStopLight, which turns stop off; its own both-on check is then false, so the calls
        // do not loop.
        if (FollowMeLights && StopLights)
        {
            ToggleStopLight();
        }

        // This runs after the exclusion step, so the blank plate reflects the final state of both
        // signs.
        blank.SetActive(!FollowMeLights && !StopLights);

        FollowMeLightsChangingAction();
    }

    public void ToggleStopLight()
    {
        StopLights = !StopLights;

        stopText.gameObject.SetActive(StopLights);

        stopText.Toggle(StopLights);

        if (StopLights)
        {
            stopBtn.PushAndStay();
        }
        else
        {
            stopBtn.PushOut();
        }

        // This mirrors the check in ToggleFollowMeLamp. Turning stop on while follow-me is lit
        // switches follow-me off, which also tells the guided plane.
        if (FollowMeLights && StopLights)
        {
            ToggleFollowMeLamp();
        }

        blank.SetActive(!FollowMeLights && !StopLights);
    }

    public void ToggleOperationLights(bool state)
    {
        if (state)
        {
            operationLightsBtn.PushAndStay();

            // The left and right lamps get the same first argument but a different second argument
            // (0 and 0.35).
            for (int i = 0; i < (operationLampsLeft.Length); i++)
            {
                operationLampsLeft[i].StartFlashing(0.35f, 0f);
                operationLampsRight[i].StartFlashing(0.35f, 0.35f);
            }
        }
        else
        {
            operationLightsBtn.PushOut();

            for (int i = 0; i < (operationLampsLeft.Length); i++)
            {
                operationLampsLeft[i].StopFlashing();
                operationLampsRight[i].StopFlashing();
            }
        }

        OperationLights = state;
    }

    public void ReceiveAnimationEvent(Enums.AnimationEvent eventName)
    {
        switch (eventName)
        {
            case Enums.AnimationEvent.FollowMeFlapEnableInteraction:
                isFlapAnimationInProgress = false;
                break;
            case Enums.AnimationEvent.FollowMeFlapDisableInteraction:
                isFlapAnimationInProgress = true;
                break;
            default:
                // Any other animation event sent to this receiver throws.
                throw new System.Exception("There is no such an option.");
        }
    }

    public void PassFollowMePoints(Crossroad.FollowMeCrossroadPoints pathPoints)
    {
        if (guidedPlane == null)
        {
            return;
        }

        // The crossroad path points are forwarded only when a plane is being guided and are
        // dropped otherwise.
        guidedPlane.PassFollowMePathPoints(pathPoints);
    }


    public override void Awake()
    {
        // The VehicleController is expected on the same GameObject; if it is absent,
        // GetVehicleController returns null.
        vehicleController = GetComponent<VehicleController>();

        operationLampsLeft = new ILamp[operationLampsLeftGO.Length];
        operationLampsRight = new ILamp[operationLampsRightGO.Length];

        for (int i = 0; i < operationLampsLeftGO.Length; i++)
        {
            // Each lamp GameObject must carry an ILamp component, or its slot stays null and
            // flashing it fails.
            operationLampsLeft[i] = operationLampsLeftGO[i].GetComponent<ILamp>();
        }

        for (int i = 0; i < operationLampsRightGO.Length; i++)
        {
            operationLampsRight[i] = operationLampsRightGO[i].GetComponent<ILamp>();
        }

        // The flap's open and close callbacks run only when ConditionFlap allows the interaction.
        flap.SetOpenAction(OpenFlap);
        flap.SetCloseAction(CloseFlap);
        flap.SetCondition(ConditionFlap);
    }


}
