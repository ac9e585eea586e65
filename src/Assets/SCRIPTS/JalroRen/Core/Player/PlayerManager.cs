/*
 * Runs the local player for one scene as a singleton MonoBehaviour. Awake registers it and wires
 * it to the camera rig, tablet and cursor, and it hooks a long list of InputManager actions that
 * it mostly forwards to the assigned Character. Other systems subscribe to its interaction
 * delegates and its per-frame onUpdate list, which start as no-op lambdas. Entering or leaving a
 * vehicle reparents the tablet, switches cabin audio state and changes which transform the player
 * positioner follows each frame. Settings come from PlayerPrefs and graphics data when requested,
 * and rope drops are relayed through FishNet broadcasts from client to server and on to every
 * other client. SetCharacter must run before Update or any forwarding method, since those
 * dereference the character without checks.
 */
using Cinemachine;
using FishNet;
using FishNet.Connection;
using FishNet.Managing;
using FishNet.Object;
using FishNet.Transporting;
using JalroRen.Airport;
using JalroRen.Graphics.Common;
using JalroRen.Scenarios;
using JalroRen.Tutorials;
using JalroRen.UI;
using JalroRen.Vehicles;
using NWH.VehiclePhysics2;
using VehicleController = JalroRen.Vehicles.VehicleController;
using StarterAssets;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

namespace JalroRen.Player
{
	/// <summary>
	/// Setup happens in two passes. The private Initialize, run from Awake, sets up references and
	/// input. The explicit IInitializableElement.Initialize, called through that interface, places
	/// the player at a spawn point and applies settings.
	/// </summary>
	public class PlayerManager : MonoBehaviour, IInitializableElement
	{
		/// <summary>
		/// Assigned in Awake and cleared in OnDestroy, so GetInstance returns null outside that
		/// window. A second PlayerManager's Awake overwrites the first.
		/// </summary>
		private static PlayerManager instance;
		/// <summary>
		/// Assigned from outside through SetCharacter. Most input handlers and query methods
		/// forward to it without a null check.
		/// </summary>
		private Character character;

		/// <summary>
		/// Moved every frame in Update to follow the driven vehicle, else the passenger vehicle,
		/// else the capsule.
		/// </summary>
		[SerializeField] private Transform playerPositioner;
		[SerializeField] private Transform playerCapsuleTransform;
		[SerializeField] private Transform mainCameraTransfrom;
		[SerializeField] private VirtualCursorPanel virtualCursorPanel;
		[SerializeField] private Transform carryObjectPoint;

		[SerializeField] private Transform tabletTransform;
		[SerializeField] private Transform mainCameraTransform;

		[SerializeField] private PlayerSkinData playerSkinData;

		[SerializeField] private CinemachineVirtualCamera playerFollowCamera;
		[SerializeField] private FirstPersonController firstPersonController;

		[SerializeField] private GameObject playerThirdPersonBody;
		[SerializeField] private CinemachineVirtualCamera marshallCamera;

		[SerializeField] private CanvasGroup crosshairKeyU;

		[SerializeField] private GameObject flashLight;
		[SerializeField] private FmodEvent flashlightOnAudio, flashlightOffAudio;

		[SerializeField] private PlayerInput playerInput;

		/// <summary>
		/// Typed as object and only stored or returned unchanged; nothing in this class inspects
		/// it.
		/// </summary>
		private object marshallAreaInRangeOfPlayer;

		private StarterAssetsInputs starterAssetsInputs;

		private PlayerSafeRoom playerSafeRoom;
		private VehicleCamera currentVehicleCamera;

		private UnityEngine.Camera MainCam;
		private CinemachineBrain cinemachineBrain;

		private Tablet tablet;

		private SimpleCameraController flyCam;

		#region OnMouseUp

		/// <summary>
		/// Listeners run at the start of ClickUp, before the character receives the click release.
		/// Initialize seeds it with an empty lambda so Invoke always has a target.
		/// </summary>
		private Action onMouseUp;

		#endregion

		/// <summary>
		/// Each interaction delegate starts as an empty lambda. Invoke never meets null, even after
		/// every subscriber removes itself with -=, because the original lambda stays in the
		/// invocation list.
		/// </summary>
		private System.Action interactionAction = () => { };
		private System.Action interactionHoldDownAction = () => { };
		private System.Action interactionHoldUpAction = () => { };
		private System.Action secondInteractionAction = () => { };
		/// <summary>
		/// Per-frame callbacks added with AddOnUpdate. They run in Update after the positioner
		/// moves and before character.Updater. Vehicle equipment raise/lower methods are removed
		/// from it when the player leaves a vehicle.
		/// </summary>
		private System.Action onUpdate = () => { };

		private Animator animator;

		private bool carCameraLocked;
		private bool inJetWay;
		private bool headphonesInUse;
		private bool duringAnim;
		private bool mouseInversion;

		private string currentControlScheme;

		[SerializeField] private float maxCameraWobbleAmplitude;
		[SerializeField] private float maxCameraWobbleFrequency;

		/// <summary>
		/// Flipped by FlashLight. The observer added in Initialize shows or hides the flashlight
		/// object and passes the state to the character's multiplayer flashlight.
		/// </summary>
		private ObservableValue<bool> FlashLightOn = new ObservableValue<bool>(false);

		/// <summary>
		/// Filled in Initialize from the skin data. Keys combine role, gender and race, so each
		/// combination maps to at most one prefab.
		/// </summary>
		private Dictionary<CharacterSkinData.CharacterInfo, GameObject> playerSkins;

		/// <summary>
		/// Captured from the brain in Initialize, before anything here changes it, so
		/// SetDefaultCameraUpdateMethod can restore it.
		/// </summary>
		private CinemachineBrain.UpdateMethod defaultUpdateMethod;
		private bool canUseCameraFocus { get; set; } = true;

		/// <summary>
		/// Master gate checked first in TryInvokeInteractionAction. It does not affect the second
		/// interaction action or the direct character interactions.
		/// </summary>
		private bool canUseInteractionAction = true;

		public static PlayerManager GetInstance()
		{
			return instance;
		}

		/// <summary>
		/// Vehicle the player drives. When set, IsInVehicle returns true, and Update moves the
		/// positioner to this vehicle even if a passenger vehicle is also set.
		/// </summary>
		private Vehicles.VehicleController currentVehicleController { get; set; }
		/// <summary>
		/// Vehicle the player rides as a passenger. Update uses it for positioning only when no
		/// driven vehicle is set, and IsInVehicle does not count it.
		/// </summary>
		private Vehicles.VehicleController passengerCurrentVehicleController { get; set; }

		public CinemachineBrain.UpdateMethod DefaultCameraUpdateMethod => defaultUpdateMethod;

		public void SetCharacter(Character character)
		{
			this.character = character;
		}

		public Character GetCharacter()
		{
			return character;
		}

		public bool IsDuringPlayerAnimation { get; set; }

		public bool IsDuringAnim()
		{
			return duringAnim;
		}

		public void SetDuringAnim(bool anim)
		{
			duringAnim = anim;
		}

		public bool IsCanUseCameraFocus()
		{
			return canUseCameraFocus;
		}

		public bool IsInVehicle()
		{
			return currentVehicleController != null;
		}

		public Vehicles.VehicleController GetVehicleController()
		{
			return currentVehicleController;
		}

		public Vehicles.VehicleController GetPassengerVehicleController()
		{
			return passengerCurrentVehicleController;
		}

		public void SetPlayerPosition(Vector3 playerPosition)
		{
			character.SetPlayerPosition(playerPosition);
		}

		public Transform GetPlayerCapsuleTransform()
		{
			return playerCapsuleTransform;
		}

		public void SetplayerCapsuleTransform(Transform playerCapsuleTransform)
		{
			this.playerCapsuleTransform = playerCapsuleTransform;
		}

		public Transform GetCarryObjectPoint()
		{
			return carryObjectPoint;
		}

		public void SetCarryObjectPoint(Transform carryObjectPoint)
		{
			this.carryObjectPoint = carryObjectPoint;
		}

		public void AddOnUpdate(Action action)
		{
			onUpdate += action;
		}

		public void RemoveOnUpdate(Action action)
		{
			onUpdate -= action;
		}

		public Transform GetPlayerPositioner()
		{
			return character.GetPlayerPositioner();
		}

		public PlayerInput GetPlayerInput()
		{
			return playerInput;
		}

		public void EnableVehicleInput(bool turn)
		{
			character.EnableVehicleInput(turn);
		}

		public bool IsInJetway()
		{
			return inJetWay;
		}

		public void SetJetway(bool jetway)
		{
			inJetWay = jetway;
		}

		public void SetCrosshairAlpha(float alpha)
		{
			character.SetCrosshairAlpha(alpha);
		}

		public UnityEngine.Camera GetMainCam()
		{
			return MainCam;
		}

		public Tablet GetTablet()
		{
			return tablet;
		}

		/// <summary>
		/// Only reparents the tablet; its local position and rotation stay as they were, unlike the
		/// vehicle removal methods, which reset both.
		/// </summary>
		public void ResetTabletTransform()
		{
			tablet.transform.SetParent(tabletTransform);
		}

		public Transform GetTabletTransform()
		{
			return tabletTransform;
		}

		public CinemachineBrain GetCinemachineBrain()
		{
			return cinemachineBrain;
		}

		public CinemachineVirtualCamera GetPlayerTabletCamera()
		{
			return character.GetPlayerTabletCamera();
		}

		public Transform GetPlayerThirdPersonTransform()
		{
			return playerThirdPersonBody.transform;
		}

		public void AddOnMouseUp(Action action)
		{
			onMouseUp += action;
		}

		public void RemoveOnMouseUp(Action action)
		{
			onMouseUp -= action;
		}

		public void SetMarshallAreaInRange(object marshall)
		{
			marshallAreaInRangeOfPlayer = marshall;
		}

		public object GetMarshallAreaInRangeOfPlayer()
		{
			return marshallAreaInRangeOfPlayer;
		}

		/// <summary>
		/// Reads the capsule, not the positioner, so the value does not follow a vehicle while
		/// driving.
		/// </summary>
		public Vector3 GetPlayerPosition()
		{
			return playerCapsuleTransform.position;
		}

		public void SetCanInteract(bool canInteract)
		{
			character.SetCanInteract(canInteract);
		}

		public bool IsCanInteract()
		{
			return character.IsCanInteract();
		}

		public void SetCanUseInteractionAction(bool value)
		{
			canUseInteractionAction = value;
		}

		public void SetMovementBlock(bool movementBlock)
		{
			character.SetMovementBlock(movementBlock);
		}

		public void AddCameraBlocking(Blocking blocking)
		{
			character.AddCameraBlocking(blocking);
		}

		public void RemoveCameraBlocking(Blocking blocking)
		{
			character.RemoveCameraBlocking(blocking);
		}

		public bool CarCameraLocked()
		{
			return carCameraLocked;
		}

		public bool GetHeadphonesInUse()
		{
			return headphonesInUse;
		}

		public Animator GetAnimator()
		{
			return animator;
		}

		/// <summary>
		/// A null target falls back to clearing both Follow and LookAt, the same as
		/// ResetMarshallCameraTarget.
		/// </summary>
		public void SetMarshallCameraTarget(Transform t)
		{
			if (t != null)
			{
				marshallCamera.Follow = t;
				marshallCamera.LookAt = t;
			}
			else
				ResetMarshallCameraTarget();
		}

		public void ResetMarshallCameraTarget()
		{
			marshallCamera.Follow = null;
			marshallCamera.LookAt = null;
		}

		/// <summary>
		/// Builds a lookup key from all three attributes. On a hit it returns true with the
		/// matching prefab. On a miss it still fills prefab with the skin data's default and
		/// returns false, so callers can tell a fallback was used.
		/// </summary>
		public bool GetPlayerSkinPrefab(Enums.PlayerCharacter role, Enums.CharacterGender gender, Enums.CharacterRace race, out GameObject prefab)
		{
			CharacterSkinData.CharacterInfo keyInfo = new CharacterSkinData.CharacterInfo
			{
				role = role,
				gender = gender,
				race = race
			};
			if (playerSkins.TryGetValue(keyInfo, out prefab))
			{
				return true;
			}
			prefab = playerSkinData.GetDefault();
			return false;
        }

        /// <summary>
        /// Gender and race are read from PlayerPrefs as ints and cast straight to the enums. A
        /// missing key reads as 0, so enum value 0 is used.
        /// </summary>
        public bool GetPlayerSkinPrefab(Enums.PlayerCharacter role, out GameObject prefab)
        {
            int g = PlayerPrefs.GetInt("PLAYER_GENDER");
            int r = PlayerPrefs.GetInt("PLAYER_RACE");
			return GetPlayerSkinPrefab(role, (Enums.CharacterGender)g, (Enums.CharacterRace)r, out prefab);
        }


        /// <summary>
        /// The singleton is set before Initialize, so code reached during Initialize can already
        /// call GetInstance.
        /// </summary>
        private void Awake()
		{
			instance = this;
			Initialize();
		}

		/// <summary>
		/// Order matters here. The brain must be found before its update method is captured, and
		/// starterAssetsInputs must be found before the panel manager gets the cursor callback and
		/// before ToggleCursorState runs at the end, because that method writes to it.
		/// </summary>
		private void Initialize()
		{
			MainCam = GameObject.FindWithTag("MainCamera").GetComponent<UnityEngine.Camera>();
			cinemachineBrain = MainCam.GetComponent<CinemachineBrain>();
			defaultUpdateMethod = cinemachineBrain.m_UpdateMethod;
			flyCam = FindObjectOfType<SimpleCameraController>(true);
			animator = playerThirdPersonBody.GetComponentInChildren<Animator>();

			AddInput();

			// Seeded here rather than at declaration, so an AddOnMouseUp call made before Awake
			// would be replaced by this assignment.
			onMouseUp = () => { };

			tablet = FindObjectOfType<Tablet>();
			tablet.transform.SetParent(tabletTransform);
			// Places the tablet 0.01 along local x inside the holder; the vehicle methods reuse
			// the same offset.
			tablet.GetComponent<RectTransform>().localPosition = new Vector3(0.01f, 0, 0);
			// Moves the tablet holder to local y -0.5 (-500 / 1000) with a zero-length tween.
			LeanTween.moveLocalY(tabletTransform.gameObject, -500f / 1000, 0);

			starterAssetsInputs = FindObjectOfType<StarterAssetsInputs>();

			// Plain assignment, so it replaces any cursor callback the panel manager already held
			// instead of adding to it.
			UIPanelsManager.cursorStateChange = ToggleCursorState;

			FlashLightOn.AddObserver((isOn) =>
			{
				flashLight.SetActive(isOn);
				character.ToggleFlashlightMultiplayer(isOn);
			});

			// Resetting to an empty lambda discards any listener registered through
			// StartListenForInteractionAction before Awake.
			interactionAction = () => { };

			// Parents the holder to the main camera so it moves with the view. SetParent's default
			// keeps the world position. The tablet is then placed at local z 0.3, overriding the x
			// offset set above, and the holder's local rotation is zeroed.
			tabletTransform.SetParent(mainCameraTransform);
			tablet.transform.localPosition = new Vector3(0, 0, 0.3f);
			tabletTransform.transform.localEulerAngles = Vector3.zero;

			// Passed by ref, so FillDictionaryWithAvailableSkins can assign the field itself; the
			// field holds nothing before this call.
			playerSkinData.FillDictionaryWithAvailableSkins(ref playerSkins);

			ToggleCursorState(true);
		}

		/// <summary>
		/// Network handlers are registered by role, so a host that is both server and client
		/// registers both. The true argument on the server side is FishNet's require-authentication
		/// flag.
		/// </summary>
		private void Start()
		{
            // Headphone mode always starts on. SetHeadphones pushes the state to the UI and the
            // global audio parameter.
            SetHeadphones(true);
			
			if (InstanceFinder.IsServer)
			{
				InstanceFinder.ServerManager.RegisterBroadcast<DropRopeData>(ServerDropRope, true);
				InstanceFinder.ServerManager.OnRemoteConnectionState += HandleRemoteClientConnectionState;
			}

			if (InstanceFinder.IsClient)
			{
				InstanceFinder.ClientManager.RegisterBroadcast<DropRopeData>(ClientDropRope);
			}
		}

		/// <summary>
		/// Several actions get two handlers. PlayerInteraction runs both the gated
		/// interactionAction path and the ungated character.Interact. The general hold up/down
		/// actions reach both the generic hold listeners and the character's Second interaction,
		/// while the First-specific hold actions reach only the character. Panel inputs reuse the
		/// handlers of their player counterparts.
		/// </summary>
		private void AddInput()
		{
			InputManager input = InputManager.GetInstance();

			input.AddPerformed(Enums.Input.FlyCamToggleFlyCam, ToggleFlyCam);
			input.AddPerformed(Enums.Input.PlayerHints, Hints);
			input.AddPerformed(Enums.Input.TutorialRemindDialogue, RemindTutorialDialogue);
			input.AddPerformed(Enums.Input.PlayerHeadphonesUsage, ToggleHeadphones);
			input.AddPerformed(Enums.Input.PlayerInteraction, TryInvokeInteractionAction);
			input.AddPerformed(Enums.Input.PlayerInteraction, Interact);
			input.AddPerformed(Enums.Input.PlayerSecondInteraction, TryInvokeSecondInteractionAction);
			input.AddPerformed(Enums.Input.PlayerSecondInteraction, SecondInteract);
			input.AddPerformed(Enums.Input.PlayerInteractionHoldUp, InteractionHoldUp);
			input.AddPerformed(Enums.Input.PlayerInteractionHoldUp, SecondInteractHoldUp);
			input.AddPerformed(Enums.Input.PlayerFirstInteractionHoldUp, InteractHoldUp);
			input.AddPerformed(Enums.Input.PlayerInteractionHoldDown, InteractionHoldDown);
			input.AddPerformed(Enums.Input.PlayerInteractionHoldDown, SecondInteractHoldDown);
			input.AddPerformed(Enums.Input.PlayerFirstInteractionHoldDown, InteractHoldDown);

			input.AddPerformed(Enums.Input.PlayerFlashlight, FlashLight);
			input.AddPerformed(Enums.Input.PlayerToggleFlyCam, ToggleFlyCam);
			input.AddPerformed(Enums.Input.PlayerEnterMarsallMode, TryEnterMarshallMode);
			input.AddPerformed(Enums.Input.PlayerToggleTablet, ToggleTablet);
			input.AddPerformed(Enums.Input.PlayerResetRotation, ResetRotationPickupedObject);
			input.AddPerformed(Enums.Input.PlayerDropRope, DropRope);

			input.AddPerformed(Enums.Input.PlayerClick, TryClickWithCenter);
			input.AddPerformed(Enums.Input.PlayerClickUp, ClickUp);
			input.AddPerformed(Enums.Input.PlayerClickDown, ClickDown);
			input.AddPerformed(Enums.Input.PlayerRotate, Rotate);
			input.AddPerformed(Enums.Input.PlayerCameraModifierDown, CameraModifierDown);
			input.AddPerformed(Enums.Input.PlayerCameraModifierUp, CameraModifierUp);
			input.AddPerformed(Enums.Input.PanelInteraction, TryInvokeInteractionAction);

			input.AddPerformed(Enums.Input.PanelClick, TryClickWithCenter);
			input.AddPerformed(Enums.Input.PlayerCrouch, Crouch);
			input.AddPerformed(Enums.Input.GlobalRing, Ring);
			input.AddPerformed(Enums.Input.PlayerDisableCrosshair, CrosshairActive);
		}

		/// <summary>
		/// Clears the singleton first, then unhooks inputs and releases the input of any driven or
		/// passenger vehicle. It then frees the cursor and unregisters the network handlers using
		/// the same role checks as Start.
		/// </summary>
		private void OnDestroy()
		{
			instance = null;

			#region input

			InputManager input = InputManager.GetInstance();
			input.RemovePerformed(Enums.Input.FlyCamToggleFlyCam, ToggleFlyCam);
			input.RemovePerformed(Enums.Input.PlayerHints, Hints);
			input.RemovePerformed(Enums.Input.PlayerHeadphonesUsage, ToggleHeadphones);
			input.RemovePerformed(Enums.Input.PlayerInteraction, TryInvokeInteractionAction);
			input.RemovePerformed(Enums.Input.PlayerInteraction, Interact);
			input.RemovePerformed(Enums.Input.PlayerSecondInteraction, TryInvokeSecondInteractionAction);
			input.RemovePerformed(Enums.Input.PlayerSecondInteraction, SecondInteract);
			input.RemovePerformed(Enums.Input.PlayerInteractionHoldUp, InteractionHoldUp);
			input.RemovePerformed(Enums.Input.PlayerInteractionHoldUp, SecondInteractHoldUp);
			input.RemovePerformed(Enums.Input.PlayerFirstInteractionHoldUp, InteractHoldUp);
			input.RemovePerformed(Enums.Input.PlayerInteractionHoldDown, InteractionHoldDown);
			input.RemovePerformed(Enums.Input.PlayerInteractionHoldDown, SecondInteractHoldDown);
			input.RemovePerformed(Enums.Input.PlayerFirstInteractionHoldDown, InteractHoldDown);
			input.RemovePerformed(Enums.Input.PlayerFlashlight, FlashLight);
			input.RemovePerformed(Enums.Input.PlayerToggleFlyCam, ToggleFlyCam);
			input.RemovePerformed(Enums.Input.PlayerEnterMarsallMode, TryEnterMarshallMode);
			input.RemovePerformed(Enums.Input.PlayerToggleTablet, ToggleTablet);
			input.RemovePerformed(Enums.Input.PlayerResetRotation, ResetRotationPickupedObject);
			input.RemovePerformed(Enums.Input.PlayerDropRope, DropRope);

			input.RemovePerformed(Enums.Input.PlayerClick, TryClickWithCenter);
			input.RemovePerformed(Enums.Input.PlayerClickUp, ClickUp);
			input.RemovePerformed(Enums.Input.PlayerClickDown, ClickDown);
			input.RemovePerformed(Enums.Input.PlayerRotate, Rotate);
			input.RemovePerformed(Enums.Input.PlayerCameraModifierDown, CameraModifierDown);
			input.RemovePerformed(Enums.Input.PlayerCameraModifierUp, CameraModifierUp);
			input.RemovePerformed(Enums.Input.PanelInteraction, TryInvokeInteractionAction);

			input.RemovePerformed(Enums.Input.PanelClick, TryClickWithCenter);
			input.RemovePerformed(Enums.Input.PlayerCrouch, Crouch);
			input.RemovePerformed(Enums.Input.GlobalRing, Ring);
			input.RemovePerformed(Enums.Input.PlayerDisableCrosshair, CrosshairActive);

			#endregion

			// Each vehicle still referenced has RemoveInput called before this object goes away.
			if (currentVehicleController != null)
			{
				currentVehicleController.RemoveInput();
			}

			if (passengerCurrentVehicleController != null)
			{
				passengerCurrentVehicleController.RemoveInput();
			}

			ToggleCursorState(false);

			if (InstanceFinder.IsServer)
			{
				InstanceFinder.ServerManager.UnregisterBroadcast<DropRopeData>(ServerDropRope);
				InstanceFinder.ServerManager.OnRemoteConnectionState -= HandleRemoteClientConnectionState;
			}

			if (InstanceFinder.IsClient)
			{
				InstanceFinder.ClientManager.UnregisterBroadcast<DropRopeData>(ClientDropRope);
			}
		}

		/// <summary>
		/// Reads PlayerInput's current scheme. Only the exact name "KeyboardMouse" counts as mouse;
		/// every other scheme puts the virtual cursor panel in joystick mode. The scheme is cached
		/// for ShowVirtualCursorPanel, which receives null until this runs once.
		/// </summary>
		public void OnControlsChanged()
		{
			if (playerInput.currentControlScheme == "KeyboardMouse")
			{
				virtualCursorPanel.SetIsJoystickInUse(false);
			}
			else
			{
				virtualCursorPanel.SetIsJoystickInUse(true);
			}

			currentControlScheme = playerInput.currentControlScheme;
		}

		public void ShowVirtualCursorPanel()
		{
			virtualCursorPanel.ShowPanel(currentControlScheme);
		}

		public void CloseVirtualCursorPanel()
		{
			virtualCursorPanel.ClosePanel();
		}

		public void Hints(InputAction.CallbackContext context)
		{

		}

		/// <summary>
		/// Works only while the Tutorial flag is set. It checks that a current popup exists and
		/// that its stage popup is not showing, then reminds the last popup in the queue, which may
		/// not be the current one. The null-conditional covers a queue with no last popup.
		/// </summary>
		public void RemindTutorialDialogue(InputAction.CallbackContext context)
		{
			if (FlagsManager.GetFlag(FlagName.Tutorial))
			{
				var currentPopup = TutorialManager.GetInstance().ActiveTutorial.tutorialQueue.GetCurrentPopup();
				if (currentPopup && !currentPopup.IsStagePopupActive())
				{
					var popup = TutorialManager.GetInstance().ActiveTutorial.tutorialQueue.GetLastPopup();
					popup?.RemindPopup();
				}
			}
		}

		public void ToggleTablet(InputAction.CallbackContext context)
		{
			character.ToggleTablet();
		}

		/// <summary>
		/// Mouse-up listeners run before the character receives the click release.
		/// </summary>
		public void ClickUp(InputAction.CallbackContext context)
		{
			onMouseUp.Invoke();

			character.InteractUp(Enums.Interaction.Click);
		}

		public void ClickDown(InputAction.CallbackContext context)
		{
			character.InteractDown(Enums.Interaction.Click);
		}

		/// <summary>
		/// Clears UI, then flips the crosshair alpha: exactly 1 becomes 0, and any other value, 0
		/// or a partial such as 0.5, becomes 1.
		/// </summary>
		public void CrosshairActive(InputAction.CallbackContext context)
		{
			UIManager.Instance.ClearUI();
			crosshairKeyU.alpha = crosshairKeyU.alpha == 1 ? 0 : 1;
		}

		/// <summary>
		/// Input adapter; the parameterless overload holds all the guards.
		/// </summary>
		public void TryInvokeInteractionAction(InputAction.CallbackContext context)
		{
			TryInvokeInteractionAction();
		}

		private void ToggleHeadphones(InputAction.CallbackContext context)
		{
			ToggleHeadphones();
		}

		public void ToggleHeadphones()
		{
			SetHeadphones(!headphonesInUse);
		}

		/// <summary>
		/// The audio parameter is 1 for headphones on and 0 for off. The stored flag is what
		/// ToggleHeadphones inverts next time.
		/// </summary>
		private void SetHeadphones(bool state)
		{
			UIManager.Instance.ToggleHeadphones(state);
			GlobalAudioParams.Set(GlobalAudioParams.GlobalAudioParamName.Headphones, state ? 1 : 0);
			headphonesInUse = state;
		}

		/// <summary>
		/// Guards only against a moving tablet and an open pausing panel. Unlike the first
		/// interaction, it ignores canUseInteractionAction and the vehicle exit conditions.
		/// </summary>
		private void TryInvokeSecondInteractionAction(InputAction.CallbackContext context)
		{
			if (Tablet.IsMoving)
			{
				return;
			}

			if (UIPanelsManager.HaveOpenedPausingPanel)
			{
				return;
			}

			secondInteractionAction.Invoke();
		}

		public void InteractionHoldUp(InputAction.CallbackContext context)
		{
			interactionHoldUpAction.Invoke();
		}

		public void InteractionHoldDown(InputAction.CallbackContext context)
		{
			interactionHoldDownAction.Invoke();
		}

		/// <summary>
		/// Flips the observable value, whose observer updates the flashlight object and multiplayer
		/// state. It then plays the on or off sound at the flashlight's position, chosen from the
		/// new value.
		/// </summary>
		public void FlashLight(InputAction.CallbackContext context)
		{
			FlashLightOn.Value = !FlashLightOn.Value;

			if (FlashLightOn.Value)
			{
				flashlightOnAudio.PlayOneShoot(flashLight.transform.position);
			}
			else
			{
				flashlightOffAudio.PlayOneShoot(flashLight.transform.position);
			}
		}

		/// <summary>
		/// Does nothing while not driving. A passenger vehicle is not affected.
		/// </summary>
		public void ToggleCurrentVehicleMovement(bool state)
		{
			if (currentVehicleController != null)
			{
				currentVehicleController.ToggleVehicleMovement(state);
			}
		}
		public void ToggleVehicleCameraLock(bool state)
		{
			carCameraLocked = state;
		}

		public void ToggleFlyCam(InputAction.CallbackContext context)
		{
		}

		/// <summary>
		/// Acts only while the marshall entry-zone flag is set. It switches to the "Marshall"
		/// control map, shows the third-person body and raises the in-marshall-mode flag.
		/// ExitMarshallMode switches the map back and hides the body.
		/// </summary>
		private void TryEnterMarshallMode(InputAction.CallbackContext context)
		{
			if (FlagsManager.GetFlag(FlagName.PlayerInMarhallModeEnterZone))
			{
				SwitchControlsMap("Marshall");
				playerThirdPersonBody.SetActive(true);
				FlagsManager.SetFlag(FlagName.PlayerInMarhallMode, true);
			}
		}

		/// <summary>
		/// Blocked while a rope is held, since PlayerHandIsFree is the inverse of IsHasRope.
		/// </summary>
		private void TryClickWithCenter(InputAction.CallbackContext context)
		{
			if (!PlayerHandIsFree())
				return;

			character.Interact(Enums.Interaction.Click);
		}

		/// <summary>
		/// The rope is dropped locally first. In multiplayer the client then broadcasts its own
		/// avatar to the server, and ServerDropRope relays it to every other client so each runs
		/// ClientDropRope on that avatar. The sender is left out of the relay because it has
		/// already dropped the rope.
		/// </summary>
		private void DropRope(InputAction.CallbackContext context)
		{
			if (character.IsHasRope())
			{
				character.DropRope();

				if (LocalNetworkManager.GetInstance().MultiplayerEnabled && InstanceFinder.IsClient)
				{
					DropRopeData dropRopeData = new DropRopeData()
					{
						PlayerNetworkAvatar = LocalNetworkManager.GetInstance().GetOwnedPlayer().GetNetworkAvatar()
					};

					InstanceFinder.ClientManager.Broadcast(dropRopeData);
				}
			}
		}

		/// <summary>
		/// Sends the same data to all clients except the connection it came from, limited to
		/// authenticated clients by the true argument.
		/// </summary>
		private void ServerDropRope(NetworkConnection connection, DropRopeData dropRopeData)
		{
			InstanceFinder.ServerManager.BroadcastExcept(connection, dropRopeData, true);
		}

		/// <summary>
		/// Runs on each receiving client and applies the drop to the avatar named in the message.
		/// </summary>
		private void ClientDropRope(DropRopeData dropRopeData)
		{
			dropRopeData.PlayerNetworkAvatar.ClientDropRope();
		}

		/// <summary>
		/// When a remote client's connection stops, the remaining clients are told to drop that
		/// player's avatar rope. The message is sent whenever the player is known, whether or not
		/// it held a rope; an unknown client id returns early.
		/// </summary>
		[Server]
		private void HandleRemoteClientConnectionState(NetworkConnection connection, RemoteConnectionStateArgs remoteConnectionStateArgs)
		{
			if (remoteConnectionStateArgs.ConnectionState == RemoteConnectionState.Stopped)
			{
				NetworkPlayer networkPlayer = LocalNetworkManager.GetInstance().GetPlayer(connection.ClientId);

				if (networkPlayer == null)
					return;

				DropRopeData dropRopeData = new DropRopeData()
				{
					PlayerNetworkAvatar = networkPlayer.GetNetworkAvatar()
				};

				InstanceFinder.ServerManager.BroadcastExcept(connection, dropRopeData, true);
			}
		}

		/// <summary>
		/// The first interaction always reaches the character; the gating in
		/// TryInvokeInteractionAction applies only to interactionAction listeners.
		/// </summary>
		private void Interact(InputAction.CallbackContext context)
		{
			character.Interact(Enums.Interaction.First);
		}

		private void InteractHoldDown(InputAction.CallbackContext context)
		{
			character.InteractDown(Enums.Interaction.First);
		}

		private void InteractHoldUp(InputAction.CallbackContext context)
		{
			character.InteractUp(Enums.Interaction.First);
		}

		private void SecondInteract(InputAction.CallbackContext context)
		{
			character.Interact(Enums.Interaction.Second);
		}

		private void SecondInteractHoldDown(InputAction.CallbackContext context)
		{
			character.InteractDown(Enums.Interaction.Second);
		}

		private void SecondInteractHoldUp(InputAction.CallbackContext context)
		{
			character.InteractUp(Enums.Interaction.Second);
		}

		/// <summary>
		/// Reads the rotate action as a Vector2 and passes it on unchanged.
		/// </summary>
		private void Rotate(InputAction.CallbackContext context)
		{
			character.Rotate(context.ReadValue<Vector2>());
		}

		private void CameraModifierDown(InputAction.CallbackContext context)
		{
			character.CameraModifierDown();
		}

		private void CameraModifierUp(InputAction.CallbackContext context)
		{
			character.CameraModifierUp();
		}

		private void Ring(InputAction.CallbackContext context)
		{
			character.Ring();
		}

		private void Crouch(InputAction.CallbackContext context)
		{
			character.ToggleCrouch();
		}

		/// <summary>
		/// Normal delegate rules apply to these Start/Stop pairs. A callback added twice runs twice
		/// per invoke and needs two Stop calls to be fully removed.
		/// </summary>
		public void StartListenForInteractionAction(Action callback)
		{
			interactionAction += callback;
		}

		public void StopListenForInteractionAction(Action callback)
		{
			interactionAction -= callback;
		}

		public void StartListenForInteractionHoldDownAction(Action callback)
		{
			interactionHoldDownAction += callback;
		}

		public void StopListenForInteractionHoldDownAction(Action callback)
		{
			interactionHoldDownAction -= callback;
		}

		public void StartListenForInteractionHoldUpAction(Action callback)
		{
			interactionHoldUpAction += callback;
		}

		public void StopListenForInteractionHoldUpAction(Action callback)
		{
			interactionHoldUpAction -= callback;
		}

		public void StartListenForSecondInteractionAction(Action callback)
		{
			secondInteractionAction += callback;
		}

		public void StopListenForSecondInteractionAction(Action callback)
		{
			secondInteractionAction -= callback;
		}

		/// <summary>
		/// Driven vehicle first, then passenger vehicle, then capsule. For example, with both
		/// vehicles set, the positioner tracks the driven one.
		/// </summary>
		private void Update()
		{
			if (currentVehicleController != null)
			{
				playerPositioner.position = currentVehicleController.transform.position;
			}
			else if (passengerCurrentVehicleController != null)
			{
				playerPositioner.position = passengerCurrentVehicleController.transform.position;
			}
			else
			{
				playerPositioner.position = playerCapsuleTransform.position;
			}

			// Subscribers run before the character's own update in the same frame.
			onUpdate.Invoke();
			character.Updater();
		}

		/// <summary>
		/// Three independent block flags on the starter inputs: look only, everything, and movement
		/// only.
		/// </summary>
		public void DisableStarterInputs(bool blocking)
		{
			starterAssetsInputs.blockingLook = blocking;
		}

		public void DisableAllStarterInputs(bool blocking)
		{
			starterAssetsInputs.blockAll = blocking;
		}

		public void DisableStarterInputsMovement(bool blocking)
		{
			starterAssetsInputs.blockMovement = blocking;
		}

		/// <summary>
		/// Guards run in order: master gate, moving tablet, open pausing panel, then the driver and
		/// passenger exit conditions. Inside a vehicle, listeners fire only when that vehicle's
		/// exit condition returns true.
		/// </summary>
		public void TryInvokeInteractionAction()
		{
			if (!canUseInteractionAction)
			{
				return;
			}

			if (Tablet.IsMoving)
			{
				return;
			}

			if (UIPanelsManager.HaveOpenedPausingPanel)
			{
				return;
			}

			if (currentVehicleController != null && !currentVehicleController.ExitConditionDriver())
			{
				return;
			}

			if (passengerCurrentVehicleController != null && !passengerCurrentVehicleController.ExitConditionPassenger())
			{
				return;
			}

			interactionAction.Invoke();
		}

		public void ToggleDuringPlayerAnimation(bool value)
		{
			IsDuringPlayerAnimation = value;
		}

		public void SwitchControlsMap(string map)
		{
			InputManager.GetInstance().SwitchControlsMap(map);
		}

		public bool IsGrounded()
		{
			return character.IsGrounded();
		}

		/// <summary>
		/// Needs playerSafeRoom, which is looked up in the interface Initialize.
		/// </summary>
		public void EnterSafeRoom()
		{
			TeleportPlayer(playerSafeRoom.GetPosition());
		}

		public void TeleportPlayer(Vector3 position)
		{
			character.TeleportPlayer(position);
		}

		public void TeleportPlayer(Vector3 position, Quaternion rotation)
		{
			character.TeleportPlayer(position, rotation);
		}

		public void TeleportPlayer(Transform transform, bool snapToGround, bool keepWorldUp)
		{
			character.TeleportPlayer(transform, snapToGround, keepWorldUp);
		}

		/// <summary>
		/// Enables the new camera without disabling one set earlier; DisableCurrentVehicleCamera is
		/// the path that disables and clears it.
		/// </summary>
		public void SetVehicleCamera(VehicleCamera vehicleCamera)
		{
			currentVehicleCamera = vehicleCamera;
			currentVehicleCamera.Enable();
		}

		/// <summary>
		/// Null-safe. When a camera was active it also sets the InOut audio parameter back to 1.
		/// </summary>
		public void DisableCurrentVehicleCamera()
		{
			if (currentVehicleCamera != null)
			{
				currentVehicleCamera.Disable();
				currentVehicleCamera = null;
				GlobalAudioParams.Set(GlobalAudioParams.GlobalAudioParamName.InOut, 1);
			}
		}

		/// <summary>
		/// Needs a current vehicle camera and replaces it with whatever NextCam(false) returns.
		/// </summary>
		public void NextVehicleCamera()
		{
			currentVehicleCamera = currentVehicleCamera.NextCam(false);
		}

		public void ToggleUseCameraFocus(bool value)
		{
			canUseCameraFocus = value;
		}

		public void SetCameraUpdateMethod(CinemachineBrain.UpdateMethod method)
		{
			cinemachineBrain.m_UpdateMethod = method;
		}

		/// <summary>
		/// Restores the update method captured in Initialize.
		/// </summary>
		public void SetDefaultCameraUpdateMethod()
		{
			SetCameraUpdateMethod(defaultUpdateMethod);
		}

		/// <summary>
		/// insideUnitCircle * 5 gives a point within 5 units; its x offsets x and its y offsets z,
		/// so height is kept. For example, spawn (100, 0, 50) with offset (3, -2) gives (103, 0,
		/// 48). Without a tagged spawn point the player is not moved, but the safe room, cursor and
		/// settings are still set up.
		/// </summary>
		void IInitializableElement.Initialize()
		{
			var playerSpawn = GameObject.FindGameObjectWithTag("PlayerSpawnPoint");
			
			if(playerSpawn != null)
			{
				var spawnPos = playerSpawn.transform.position;

				Vector3 randomPosMod = UnityEngine.Random.insideUnitCircle * 5;
				spawnPos.x += randomPosMod.x;
				spawnPos.z += randomPosMod.y;

				TeleportPlayer(spawnPos);
			}
			
			playerSafeRoom = FindObjectOfType<PlayerSafeRoom>();

			ToggleCursorState(true);

			UpdateSettings();
		}

		/// <summary>
		/// Picks the spawn point nearest the first roaming spot. At least one PlayerSpawnPoint,
		/// inactive ones included, must exist, because index 0 seeds the search. The strict
		/// comparison keeps the earlier point on ties. With distances 10, 4 and 6 the second point
		/// wins, then the same 5-unit scatter applies.
		/// </summary>
		public void TeleportToClosestSpot()
		{
			var spawners = FindObjectsOfType<PlayerSpawnPoint>(true);

			var closestPoint = spawners[0].transform.position;
			var ScenarioSpawnPoint = ScenarioSystem.GetInstance().GetFirstRoamingSpot().transform.position;
			var dist = Vector3.Distance(closestPoint, ScenarioSpawnPoint);

			foreach (var point in spawners)
			{
				if (dist > Vector3.Distance(point.transform.position, ScenarioSpawnPoint))
				{
					closestPoint = point.transform.position;
					dist = Vector3.Distance(closestPoint, ScenarioSpawnPoint);
				}
			}

			Vector3 randomPosMod = UnityEngine.Random.insideUnitCircle * 5;
			closestPoint.x += randomPosMod.x;
			closestPoint.z += randomPosMod.y;

			TeleportPlayer(closestPoint);
		}

		/// <summary>
		/// Reapplies every player-side setting in one call, including updating the current driven
		/// vehicle's mouse inversion.
		/// </summary>
		public void UpdateSettings()
		{
			UpdatePlayerCameraFOV();
			UpdateCameraWobble();
			starterAssetsInputs.UpdateMouseSensitivity();
			UpdeteMouseInversionSettings();
			UpdatePlaneDensity();
		}

		public void UpdatePlaneDensity()
		{
			// A missing key falls back to density 1.
			PlaneManager.GetInstance().SetSettings(PlayerPrefs.GetInt("PlaneDensity", 1));
		}

		public void UpdatePlayerCameraFOV()
		{
			playerFollowCamera.m_Lens.FieldOfView = GraphicsData.GraphicsSettings.fov;
		}

		/// <summary>
		/// CameraWobble is a percentage of the serialized maximum. For example, 50 with a max
		/// amplitude of 2 gives 1.0. A missing key reads 0, giving no wobble. Frequency is scaled
		/// the same way.
		/// </summary>
		public void UpdateCameraWobble()
		{
			playerFollowCamera.GetCinemachineComponent<CinemachineBasicMultiChannelPerlin>().m_AmplitudeGain = maxCameraWobbleAmplitude * PlayerPrefs.GetFloat("CameraWobble") / 100;
			playerFollowCamera.GetCinemachineComponent<CinemachineBasicMultiChannelPerlin>().m_FrequencyGain = maxCameraWobbleFrequency * PlayerPrefs.GetFloat("CameraWobble") / 100;
		}

		/// <summary>
		/// Only a stored 1 enables inversion; any other value, including a missing key, disables
		/// it. It applies to the first-person controller and a driven vehicle, not a passenger
		/// vehicle, and is cached for GetMoyseInversion.
		/// </summary>
		public void UpdeteMouseInversionSettings()
		{
			if (PlayerPrefs.GetInt("SETTINGS_MOUSE_INVERSION") == 1)
			{
				mouseInversion = true;
				firstPersonController.SetMouseInversionMode(true);

				if(currentVehicleController != null)
				{
					currentVehicleController.UpdeteMouseInversionMode(true);
				}
			}
			else
            {
				mouseInversion = false;
				firstPersonController.SetMouseInversionMode(false);

				if (currentVehicleController != null)
				{
					currentVehicleController.UpdeteMouseInversionMode(false);
				}
			}
		}

		public bool GetMoyseInversion()
		{
			return mouseInversion;
		}

		/// <summary>
		/// Changes only a CinemachineVirtualCamera. Other active camera types make the as-cast
		/// yield null and are left alone.
		/// </summary>
		public void UpdateActiveCameraFOV()
		{
			var cam = cinemachineBrain.ActiveVirtualCamera as CinemachineVirtualCamera;
			if (cam != null)
			{
				cam.m_Lens.FieldOfView = GraphicsData.GraphicsSettings.fov;
			}
		}

		/// <summary>
		/// Reads the VehicleController component from the given object and uses it at once, so the
		/// component must be present. It moves the tablet into the cab and sets InOut to 0 when the
		/// cabin audio is muted, else 1. It then shows the tablet and enables the steering wheel.
		/// </summary>
		public void SetCurrentVehicleController(GameObject vc)
		{
			currentVehicleController = vc.GetComponent<VehicleController>();
			tablet.transform.SetParent(currentVehicleController.TabletTransform);
			tablet.GetComponent<RectTransform>().localPosition = new Vector3(0.01f, 0, 0);
			tablet.GetComponent<RectTransform>().localRotation = Quaternion.Euler(currentVehicleController.TabletRotation);

			GlobalAudioParams.Set(GlobalAudioParams.GlobalAudioParamName.InOut, currentVehicleController.CabineAudioMute ? 0 : 1);

			Tablet.JustShow();

			currentVehicleController.EnableSteeringWheel();
		}

		/// <summary>
		/// Same steps as the driver version, but it takes the controller directly and does not
		/// enable the steering wheel.
		/// </summary>
		public void SetPassengerCurrentVehicleController(Vehicles.VehicleController vehicleController)
		{
			passengerCurrentVehicleController = vehicleController;
			tablet.transform.SetParent(passengerCurrentVehicleController.TabletTransform);
			tablet.GetComponent<RectTransform>().localPosition = new Vector3(0.01f, 0, 0);
			tablet.GetComponent<RectTransform>().localRotation = Quaternion.Euler(passengerCurrentVehicleController.TabletRotation);

			GlobalAudioParams.Set(GlobalAudioParams.GlobalAudioParamName.InOut, passengerCurrentVehicleController.CabineAudioMute ? 0 : 1);

			Tablet.JustShow();
		}

		/// <summary>
		/// Needs a passenger vehicle set. It removes raise/lower callbacks only for the first
		/// equipment found, checking luggage loader, then stairs, then catering; removing a
		/// delegate that is not in onUpdate has no effect. The tablet then goes back to the holder
		/// with rotation (0, -90, -90) and is hidden before the reference is cleared.
		/// </summary>
		public void RemovePassengerVehicleController()
		{
			if (passengerCurrentVehicleController.LuggageLoader != null)
			{
				RemoveOnUpdate(passengerCurrentVehicleController.LuggageLoader.RiseUpConveyorBelt);
				RemoveOnUpdate(passengerCurrentVehicleController.LuggageLoader.RiseDownConveyorBelt);
			}
			else if (passengerCurrentVehicleController.StairsCar != null)
			{
				RemoveOnUpdate(passengerCurrentVehicleController.StairsCar.RiseUpStairs);
				RemoveOnUpdate(passengerCurrentVehicleController.StairsCar.RiseDownStairs);
			}
			else if (passengerCurrentVehicleController.CateringCar != null)
			{
				RemoveOnUpdate(passengerCurrentVehicleController.CateringCar.RiseDown);
				RemoveOnUpdate(passengerCurrentVehicleController.CateringCar.RiseUp);
			}

			tablet.transform.SetParent(tabletTransform);
			tablet.GetComponent<RectTransform>().localPosition = new Vector3(0.01f, 0, 0);
			tablet.GetComponent<RectTransform>().localRotation = Quaternion.Euler(0, -90, -90);

			Tablet.JustHide();

			passengerCurrentVehicleController.DisableSteeringWheel();

			passengerCurrentVehicleController = null;
		}

		/// <summary>
		/// Driver counterpart of RemovePassengerVehicleController; currentVehicleController must be
		/// set, since it is read immediately.
		/// </summary>
		public void RemoveVehicleController()
		{
			if (currentVehicleController.LuggageLoader != null)
			{
				RemoveOnUpdate(currentVehicleController.LuggageLoader.RiseUpConveyorBelt);
				RemoveOnUpdate(currentVehicleController.LuggageLoader.RiseDownConveyorBelt);
			}
			else if (currentVehicleController.StairsCar != null)
			{
				RemoveOnUpdate(currentVehicleController.StairsCar.RiseUpStairs);
				RemoveOnUpdate(currentVehicleController.StairsCar.RiseDownStairs);
			}
			else if (currentVehicleController.CateringCar != null)
			{
				RemoveOnUpdate(currentVehicleController.CateringCar.RiseDown);
				RemoveOnUpdate(currentVehicleController.CateringCar.RiseUp);
			}

			tablet.transform.SetParent(tabletTransform);
			tablet.GetComponent<RectTransform>().localPosition = new Vector3(0.01f, 0, 0);
			tablet.GetComponent<RectTransform>().localRotation = Quaternion.Euler(0, -90, -90);

			Tablet.JustHide();

			currentVehicleController.DisableSteeringWheel();

			currentVehicleController = null;
		}

		/// <summary>
		/// Sets cursor lock and cursor-driven look together: true locks the cursor and enables
		/// look, false frees the cursor and stops look.
		/// </summary>
		public void ToggleCursorState(bool state)
		{
			starterAssetsInputs.CursorLocked = state;
			starterAssetsInputs.cursorInputForLook = state;
		}

		/// <summary>
		/// Resets the marshall animation, disables all input, switches back to the "Player" map and
		/// hides the third-person body.
		/// </summary>
		public void ExitMarshallMode()
		{
			MarshallController.MarshallSetMovement(Enums.MarshallAnimationState.None);
			InputManager.GetInstance().DisableAllInput();
			SwitchControlsMap("Player");
			playerThirdPersonBody.SetActive(false);
		}

		private void ResetRotationPickupedObject(InputAction.CallbackContext context)
		{
			character.ResetRotation();
		}

		public void ToggleJetway(bool state)
		{

		}

		public bool PlayerHandIsFree()
		{
			return !character.IsHasRope();
		}

		public bool PlayerHaveRopeInHand()
		{
			return character.IsHasRope();
		}

		/// <summary>
		/// True when any fuel rope is held; the overload below checks for one specific object.
		/// </summary>
		public bool PlayerHaveFuelRopeInHand()
		{
			return character.GetFuelRope() != null;
		}

		public bool PlayerHaveFuelRopeInHand(GameObject fuelRope)
		{
			return character.GetFuelRope() == fuelRope;
		}

		public bool CheckAreaCondition(Enums.AreaObject areaObject)
		{
			return character.CheckAreaCondition(areaObject);
		}

		public void CallCheckArea(Enums.AreaObject areaObject, Enums.UIRingActionFolder uiRingActionFolder)
		{
			character.CallCheckArea(areaObject, uiRingActionFolder);
		}

		/// <summary>
		/// Broadcast payload naming the avatar whose rope is dropped. Clients send it for their own
		/// drops, and the server sends it when a client disconnects.
		/// </summary>
		public struct DropRopeData : FishNet.Broadcast.IBroadcast
		{
			public PlayerNetworkAvatar PlayerNetworkAvatar { get; set; }
		}
	}
}
