/*
 * Runs one player action. StartInteraction fires local listeners and the start event, then hooks
 * EndInteraction to the player's interaction key and/or hold release. EndInteraction proceeds only
 * when every end condition passes; it removes those hooks and fires the end event. After
 * InitializeOnMulti registers the instance under a prefixed ID, start and end are also sent
 * through NetworkInteractionManager, which fires the matching _Multi event. The many one-line
 * public methods forward to player, UI, volume, audio and popup managers, so they can be wired as
 * UnityEvent targets.
 */
using JalroRen.Conditions;
using JalroRen.UI;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using JalroRen.Player;
using JalroRen.Graphics;

namespace JalroRen.Interactions
{
    public class Interaction : MonoBehaviour, IInteractable
    {
        [Space]
        [SerializeField]
        private string interactionID;
        /// <summary>
        /// When true, InteractionTrigger still shows this interaction's popup while the
        /// InteractionsInactive flag is set.
        /// </summary>
        private bool canUseInteractionExclusive = false;
        [field: SerializeField]
        public bool Hold { get; set; }
        [SerializeField]
        private Condition[] startInteractionConditions;
        [SerializeField]
        private Condition[] endInteractionConditions;
        [SerializeField]
        private UnityEvent onInteractionStart = new UnityEvent();
        [field: SerializeField]
        public UnityEvent OnInteractionStart_Multi { get; private set; } = new UnityEvent();

        [SerializeField]
        private UnityEvent onInteractionEnd = new UnityEvent();
        [field: SerializeField]
        public UnityEvent OnInteractionEnd_Multi { get; private set; } = new UnityEvent();
        [SerializeField]
        private bool invertMultiInteraction;
        [SerializeField]
        private bool initializeInMultiOnAwake = true;
        [SerializeField]
        private bool listenForEndInteractionKey = true;

        /// <summary>
        /// Starts as an empty lambda, so Invoke works even when nothing has subscribed.
        /// </summary>
        private System.Action onInteraction = () => { };

        /// <summary>
        /// Set only by InitializeOnMulti. It decides whether start and end are forwarded to
        /// NetworkInteractionManager.
        /// </summary>
        private bool multiInitialized;
        [SerializeField]
        private FriendlyElement[] friendlyElements;
        public bool GetCanUseInteractionExclusive()
        {
            return canUseInteractionExclusive;
        }
        public void SetCanUseInteractionExclusiveOn()
        {
            canUseInteractionExclusive = true;
        }
        public void SetCanUseInteractionExclusiveOff()
        {
            canUseInteractionExclusive = false;
        }
        public string GetInteractionID() => interactionID;
        private void Awake()
        {
        }
        public UnityEvent OnInteractionStart => onInteractionStart;
        public UnityEvent OnInteractionEnd => onInteractionEnd;

        /// <summary>
        /// Prefixes the ID with the code, so code "P1" and ID "Door" give "P1Door". A second call
        /// would prefix again. On a duplicate ID, it logs an error naming both objects and keeps
        /// the first registration. Each friendly element then gets the full ID appended, so
        /// "Handle" becomes "HandleP1Door". Dictionary.Add throws if that ID already exists.
        /// </summary>
        public void InitializeOnMulti(string code)
        {
            interactionID = code + interactionID;

            if (!NetworkInteractionManager.Interactions.ContainsKey(interactionID))
                NetworkInteractionManager.Interactions.Add(interactionID, this);
            else
            {
                Debug.LogError("Dwa elementy zawieraj¹ ten sam weryfikator sieciowy: " + gameObject.name + " i " + NetworkInteractionManager.Interactions[interactionID].gameObject.name);
            }

            for (int i = 0; i < friendlyElements.Length; i++)
            {
                friendlyElements[i].ID += interactionID;
                FriendlyElementManager.FriendlyElements.Add(friendlyElements[i].ID, friendlyElements[i]);
            }

            multiInitialized = true;
        }

        public void ListenToInteraction(System.Action call)
        {
            onInteraction += call;
        }
        public void RemoveInteractionListener(System.Action call)
        {
            onInteraction -= call;
        }

        public void StartInteraction()
        {
            onInteraction.Invoke();
            onInteractionStart.Invoke();

            // The same EndInteraction delegate is hooked to key press and hold release.
            // EndInteraction removes them using the same flags, so Hold and
            // listenForEndInteractionKey should stay unchanged between start and end.
            if(listenForEndInteractionKey)
                PlayerManager.GetInstance().StartListenForInteractionAction(EndInteraction);
            if (Hold)
                PlayerManager.GetInstance().StartListenForInteractionHoldUpAction(EndInteraction);
            if(multiInitialized)
                NetworkInteractionManager.Instance.ExecuteStart_ServerRpc(interactionID);
        }

        public void EndInteraction()
        {
            // A failed check leaves the input hooks in place, so the player can try to end again.
            if (!CheckEndInteractionConditions())
                return;
            if (Hold)
                PlayerManager.GetInstance().StopListenForInteractionHoldUpAction(EndInteraction);
            if (listenForEndInteractionKey)
                PlayerManager.GetInstance().StopListenForInteractionAction(EndInteraction);
            onInteractionEnd.Invoke();
            if (multiInitialized)
                NetworkInteractionManager.Instance.ExecuteEnd_ServerRpc(interactionID);
        }
        /// <summary>
        /// Runs as a coroutine on this component, so it stops if the object is deactivated before
        /// the delay ends. The delayed end is still subject to the end conditions.
        /// </summary>
        public void EndInteractionWithDelay(float time)
        {
            StartCoroutine(EndWithDelay(time));

            IEnumerator EndWithDelay(float time)
            {
                yield return new WaitForSeconds(time);
                EndInteraction();
            }
        }
        /// <summary>
        /// Stops at the first failing condition and shows that condition's popup text for 2 seconds
        /// if it has any. An empty array passes.
        /// </summary>
        public bool CheckStartInteractionConditions()
        {
            for (int i = 0; i < startInteractionConditions.Length; i++)
            {
                if (!startInteractionConditions[i].Check())
                {
                    if (!string.IsNullOrEmpty(startInteractionConditions[i].OnFalsePopupText))
                        InteractionPopupsManager.Instance.ShowPopup(startInteractionConditions[i].OnFalsePopupText, 2f);
                    return false;
                }

            }
            return true;
        }
        private bool CheckEndInteractionConditions()
        {
            for (int i = 0; i < endInteractionConditions.Length; i++)
            {
                if (!endInteractionConditions[i].Check())
                {
                    if (!string.IsNullOrEmpty(endInteractionConditions[i].OnFalsePopupText))
                        InteractionPopupsManager.Instance.ShowPopup(endInteractionConditions[i].OnFalsePopupText, 2f);
                    return false;
                }

            }
            return true;
        }

        public void SwitchControlMap(string map)
        {
            PlayerManager.GetInstance().SwitchControlsMap(map);

        }
        public void TeleportPlayerToSafeRoom()
        {
            PlayerManager.GetInstance().EnterSafeRoom();
        }
        public void TeleportPlayer(Transform pos)
        {
            PlayerManager.GetInstance().TeleportPlayer(pos, true, true);
        }
        public void TeleportPlayerWithRotation(Transform pos)
        {
            PlayerManager.GetInstance().TeleportPlayer(pos.position, pos.rotation);
        }
        public void ToggleCrosshair(bool value)
        {
            UIManager.Instance.ToggleCrosshair_ControlledByVehicles(value);
        }
        public void EnableVehicleCamera(VehicleCamera vehicleCamera)
        {
            PlayerManager.GetInstance().SetVehicleCamera(vehicleCamera);
        }
        public void DisableVehicleCamera()
        {
            PlayerManager.GetInstance().DisableCurrentVehicleCamera();
        }
        public void SetVehicleController()
        {
            PlayerManager.GetInstance().SetCurrentVehicleController(gameObject);
        }
        public void RemoveVehicleController()
        {
            PlayerManager.GetInstance().RemoveVehicleController();
        }
        public void ToggleUseCameraFocus(bool value)
        {
            PlayerManager.GetInstance().ToggleUseCameraFocus(value);
        }
        public void ToggleClampMotionBlurVelocity(bool value)
        {
            VolumeController.ToggleMotionBlurClamp(value);
        }
        public void ToggleWeatherEffects(bool value)
        {
            VolumeController.ToggleRainPostProcess(value);
        }
        public void PlayerToggleJetway(bool value)
        {
            PlayerManager.GetInstance().ToggleJetway(value);
        }
        public void PlayerToggleCursorState(bool value)
        {
            PlayerManager.GetInstance().ToggleCursorState(value);
        }
        public void PlayOneShotAudio(Transform audio)
        {
            InteractionAudio.Instance.PlayOneShootAudio(audio.name, audio.position);
        }
        /// <summary>
        /// The three input helpers switch to the fixed map names "Vehicle Controls", "Player" and
        /// "None".
        /// </summary>
        public void SetVehicleInput()
        {
            PlayerManager.GetInstance().SwitchControlsMap("Vehicle Controls");
        }
        public void SetPlayerInput()
        {
            PlayerManager.GetInstance().SwitchControlsMap("Player");
        }
        public void DisableInput()
        {
            PlayerManager.GetInstance().SwitchControlsMap("None");
        }
        public void FadeExposure(float value)
        {
            VolumeController.FadeExposure(value, 0);
        }
        public void ResetExposure()
        {
            VolumeController.ResetExposure(0);
        }
        public void ShowPopup(PopupData data)
        {
            PopupsManager.GetInstance().AddPopup(data);
        }
    }
}
