/*
 * Shows jetway state on screen canvases: it mirrors the movement module's extension, tilt, height
 * and base rotation as text, turns a wheel indicator to the steering angle, and lists plane model,
 * flight code and stage when a plane's status changes. Each feature has its own switch in the
 * inspector. The screens are shown or hidden through the wake callback.
 */
using JalroRen.Scenarios;
using TMPro;
using UnityEngine;

namespace JalroRen.Vehicles
{
    public class JetWayInfoModule : JetWayModule
    {
        [Header("Positional Info: ")]
        [SerializeField] private bool usePositionalData = true;
        [SerializeField] private bool showWheelsRotation = true;
        [Header("Flight Info: ")]
        [SerializeField] private bool useFlightData = true;
        [Header("General")]
        [SerializeField] private Canvas[] screenCanvases;
        [SerializeField] private TextMeshProUGUI extensionText;
        [SerializeField] private TextMeshProUGUI tiltText;
        [SerializeField] private TextMeshProUGUI heightText;
        [SerializeField] private TextMeshProUGUI baseRotationText;
        [SerializeField] private RectTransform wheelsRotationTransform;
        [SerializeField] private TextMeshProUGUI planeModelText;
        [SerializeField] private TextMeshProUGUI flightNoText;
        [SerializeField] private TextMeshProUGUI flightStatusText;

        public override void OnBeginModules()
        {
            base.OnBeginModules();

            // With positional data off, both the readout reset and the initial screen hiding below
            // are skipped.
            if (!usePositionalData) return;

            extensionText.text = "0.0";
            tiltText.text = "0.0";
            baseRotationText.text = "0.0";

            // Screens start hidden; a later OnWakeModules(true) enables every canvas again.
            OnWakeModules(false);
        }

        public override void OnWakeModules(bool awake)
        {
            base.OnWakeModules(awake);
            foreach (Canvas c in screenCanvases)
                c.enabled = awake;
        }

        public override void OnMoveModules(JetWayMovementModule movement, Vector4 moveValues)
        {
            base.OnMoveModules(movement, moveValues);

            // The indicator turns opposite to the head-relative steering angle, so a target 30
            // degrees off the rotator's forward gives a z rotation of -30; this runs even when
            // positional data is off.
            if (showWheelsRotation)
                wheelsRotationTransform.localRotation = Quaternion.Euler(0, 0, -movement.GetRelativeTargetRotation());

            if (!usePositionalData) return;

            // Values are formatted with one decimal, so an extension total of 3.46 shows as "3.5".
            extensionText.text = movement.GetExtensionLength().ToString("0.0");
            tiltText.text = movement.GetTilt().ToString("0.0");
            heightText.text = movement.GetHeight().ToString("0.0");
            baseRotationText.text = movement.GetRootRotation().ToString("0.0");
        }

        public override void OnPlaneChangeStatus(Operation operation, Enums.JetwayStage stage)
        {
            base.OnPlaneChangeStatus(operation, stage);

            if (!useFlightData) return;

            // Any stage other than None shows the operation's model and code; None clears both and
            // shows the stand-by text.
            if (stage != Enums.JetwayStage.None)
            {
                planeModelText.text = operation.GetPlaneModel();
                flightNoText.text = operation.PlaneCode;
                flightStatusText.text = GetStageText(stage);
            }
            else
            {
                planeModelText.text = "";
                flightNoText.text = "";
                flightStatusText.text = GetStageText(stage);
            }
        }

        private string GetStageText(Enums.JetwayStage stage)
        {
            // Stages without a case here fall back to the same "Stand By" text as None.
            switch (stage)
            {
                case Enums.JetwayStage.None:
                    return "Stand By";
                case Enums.JetwayStage.Parked:
                    return "Parked";
                case Enums.JetwayStage.Scheduled:
                    return "Scheduled";
                default:
                    return "Stand By";
            }
        }
    }
}
