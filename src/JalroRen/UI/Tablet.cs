/*
 * Drives the in-game tablet UI: it builds one row per flight with its task and subtask rows, wires
 * controller navigation between them, and opens and closes the tablet on foot, in a vehicle as
 * driver or passenger, or in a jetway. Awake copies the serialized scene references into static
 * fields, so the many static methods used by other systems (OpenTablet, ToggleTablet,
 * CompleteFlight, pinning) act on whichever Tablet last ran Awake, and Awake must run before any
 * of them. Closing runs a per-situation action immediately, or stores it in
 * continueClosingDelegate and opens a confirmation panel when time changes are unsaved. Pinning a
 * task keeps shared static state (the pinned task row, flight row and plane) in step with
 * TaskTrackerUI.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cinemachine;
using FishNet;
using FishNet.Object;
using JalroRen.EvleZa;
using JalroRen.Player;
using JalroRen.Scenarios;
using JalroRen.Vehicles;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using static UnityEngine.InputSystem.InputAction;
using Object = UnityEngine.Object;

namespace JalroRen.UI
{
    using Selectable = UnityEngine.UI.Selectable;
    /// <summary>
    /// Every Awake overwrites the static copies, so only one live instance is expected; OnDestroy
    /// resets the static flags and the flight list.
    /// </summary>
    public class Tablet : MonoBehaviour
    {
        /// <summary>
        /// Parent for arrival flight rows; AddFlightRaw picks this or departureFlightRaws from
        /// flight.Arrival.
        /// </summary>
        [SerializeField]
        private RectTransform arrivalFlightRaws;
        [SerializeField]
        private RectTransform departureFlightRaws;
        /// <summary>
        /// Shared container for the task rows of every flight; rows are created inactive, and
        /// HideAllTasks deactivates its direct children.
        /// </summary>
        [SerializeField]
        private RectTransform flightTasksRaws;
        [SerializeField]
        private FlightTabletRaw flightTableRawPrefab;
        [SerializeField]
        private FlightTaskRaw flightTaskRawPrefab;
        [SerializeField]
        private FlightTaskRaw classicSubTaskPrefab;
        /// <summary>
        /// Instantiated once per subtask, under the owning task's SubTasksParent rather than under
        /// this tablet.
        /// </summary>
        [SerializeField]
        private FlightTaskRaw counterSubTaskPrefab;
        /// <summary>
        /// Its interactable state is the only signal HasUnsavedChanges reads.
        /// </summary>
        [SerializeField]
        private Button revertTimeChangesBtn;
        [SerializeField]
        private UIPanel confirmTimeChangesPanel;
        [SerializeField]
        private UIPanel teleportConfirmPanel;
        /// <summary>
        /// Faded to alpha 0 by Show and back to 1 by Hide, so these canvases are hidden while the
        /// tablet is shown.
        /// </summary>
        [SerializeField]
        private CanvasGroup[] canvasToHideOnTablet;
        /// <summary>
        /// Made non-interactive in Awake for multiplayer clients that are not the server.
        /// </summary>
        [SerializeField]
        private CanvasGroup timeAndWeatherCG;
        [SerializeField]
        private GameObject onlyHostCanAffectWeatherPopup;
        /// <summary>
        /// Usable only in the tablet tutorial or in free play; otherwise Start dims it and blocks
        /// its raycasts.
        /// </summary>
        [SerializeField]
        private GameObject weatherTab;
        [SerializeField]
        private CalendarController calendarController;

        [Space]
        [SerializeField]
        private TabletTutorialInteractions tabletTutorialInteractions;

        /// <summary>
        /// Parallel to mainTabToggles: OpenTab uses the same index in both, and index 0 is the
        /// operations tab with the flight rows.
        /// </summary>
        [SerializeField]
        private UIPanel[] mainTabs;
        [SerializeField]
        private Toggle[] mainTabToggles;
        /// <summary>
        /// AddFlightRaw assigns this same list object to s_spawnedFlightTabletRaws, so removals
        /// made through the static field by CompleteFlight also show here.
        /// </summary>
        [SerializeField]
        private List<FlightTabletRaw> spawnedFlightTabletRaws;
        /// <summary>
        /// Top of the operations tab navigation chain, and the object selected when no flight rows
        /// exist.
        /// </summary>
        [SerializeField]
        private Selectable operationTabCheckboxBtn;
        [SerializeField]
        private ScrollRect tasksScrollRect;
        [SerializeField]
        private ScrollRect operationsScrollRect;
        [SerializeField]
        private RectTransform operLayoutGroup;
        [SerializeField]
        private MapViewController mapViewController;

        [SerializeField]
        private Image tabletTransition;

        /// <summary>
        /// Multiplier for mouse-wheel scroll deltas passed to
        /// ScrollViewFocusFunctions.MoveToScrollPosition.
        /// </summary>
        [SerializeField]
        private float scrollSpeed = 1f;

        private static MapViewController s_mapViewController;

        /// <summary>
        /// True between Show and Hide; ToggleInteractive reads it to decide which way to switch.
        /// </summary>
        public static bool Displayed { get; private set; } = false;
        /// <summary>
        /// Set while the close animation runs; ToggleTablet ignores input until it is cleared.
        /// </summary>
        public static bool IsMoving { get; set; } = false;

        /// <summary>
        /// Set by OpenTablet; cleared by the on-foot closing action and by OnDestroy.
        /// </summary>
        public static bool IsOpened { get { return isOpened; } }

        private static UIPanel uiPanel;
        private static CanvasGroup canvasGroup;
        private static RectTransform backgroundRect;

        private static Button s_revertTimeChangesBtn;
        private static UIPanel s_confirmTimeChangesPanel;
        private static UIPanel s_teleportConfirmPanel;
        private static CanvasGroup[] s_canvasToHideOnTablet;

        /// <summary>
        /// At most one task row, one flight row and one plane are pinned at a time; these hold
        /// them, or null when nothing is pinned.
        /// </summary>
        private static FlightTaskRaw lastSelectedFlightTaskRaw = null;
        private static FlightTabletRaw lastSelectedFlightTabletRaw = null;
        private static Plane lastSelectedPlane = null;
        /// <summary>
        /// Backing field for CanToggle; when false ToggleTablet returns without doing anything.
        /// </summary>
        private static bool canToggle = true;
        /// <summary>
        /// Name of the controls map restored by every closing path; OpenTablet and SetPreviousMap
        /// overwrite it.
        /// </summary>
        private static string previousMap = "Player";

        private static UIPanel[] s_mainTabs;
        private static Toggle[] s_mainTabToggles;
        private static List<FlightTabletRaw> s_spawnedFlightTabletRaws;
        private static Selectable s_operationTabCheckboxBtn = null;
        private static RectTransform s_operLayoutGroup;

        private static Image s_tabletTransition;

        /// <summary>
        /// Every flight passed to AddFlightRaw; CompleteFlight marks flights completed but does not
        /// remove them, so completed flights stay here for IsAnyFlightTaskLeft and the
        /// connected-flight search.
        /// </summary>
        private static List<Flight> allFlights = new();
        /// <summary>
        /// Tab index that OpenTablet reopens; updated by every successful OpenTab.
        /// </summary>
        private static int lastOpenedTab = 0;
        /// <summary>
        /// Index into the spawned flight rows; it can point past the end after CompleteFlight
        /// removes rows, which OpenTab checks for.
        /// </summary>
        private static int lastOpenedTask = 0;
        /// <summary>
        /// Running focus-scroll coroutines, one per scroll rect, kept so a new selection can stop
        /// the previous one.
        /// </summary>
        private IEnumerator taskScrollCoroutine;
        private IEnumerator operationScrollCoroutine;
        private static bool isOpened;

        private static Transform canvasFixPoint;
        private static Camera canvasFixCam;

        /// <summary>
        /// Closing action waiting for the player to confirm unsaved time changes; ContinueClosing
        /// runs it.
        /// </summary>
        public static Action continueClosingDelegate;

        /// <summary>
        /// Reports the tracker's flight only when the tracker is on and has a task; otherwise
        /// returns false with a null flight.
        /// </summary>
        public static bool GetCurrentPinnedFlight(out Flight flight)
        {
            if (TaskTrackerUI.GetInstance().GetCurrentFlightTask() != null && TaskTrackerUI.GetInstance().IsOn)
            {
                flight = TaskTrackerUI.GetInstance().GetCurrentFlightTask().Flight;
                return true;
            }

            flight = null;
            return false;
        }

        /// <summary>
        /// Returns the first uncompleted flight in row order, which is the order AddFlightRaw was
        /// called, arrivals and departures mixed; s_spawnedFlightTabletRaws is only assigned in
        /// AddFlightRaw, so a flight must have been added first.
        /// </summary>
        public static bool GetCurrentFlight(out Flight flight)
        {
            foreach (var spawnedFlightTabletRaw in s_spawnedFlightTabletRaws)
            {
                if (!spawnedFlightTabletRaw.Flight.Completed)
                {
                    flight = spawnedFlightTabletRaw.Flight;
                    return true;
                }
            }

            flight = null;
            return false;
        }
        
        public MapViewController GetMapViewController()
        {
            return s_mapViewController;
        }

        public TabletTutorialInteractions GetTabletTutorialInteractions()
        {
            return tabletTutorialInteractions;
        }

        /// <summary>
        /// The setter forwards the inverted value to UIManager so its tablet-switch lock matches,
        /// skipping that when no UIManager exists.
        /// </summary>
        public static bool CanToggle
        {
            get
            {
                return canToggle;
            }
            private set
            {
                canToggle = value;
                if (UIManager.Instance != null)
                {
                    UIManager.Instance.ToggleTabletSwitchLocked(!value);
                }
            }
        }

        public static int LastOpenedTab
        {
            get
            {
                return lastOpenedTab;
            }
        }

        public static bool HasUnsavedChanges
        {
            get
            {
                return s_revertTimeChangesBtn.interactable;
            }
        }

        public void SetCanToggle(bool value)
        {
            CanToggle = value;
        }

        /// <summary>
        /// Compares against every row and keeps the index of the last match; when nothing matches,
        /// lastOpenedTask keeps its old value.
        /// </summary>
        public void SetLastOpenedTask(FlightTabletRaw flightTabletRaw)
        {
            for (int i = 0; i < spawnedFlightTabletRaws.Count; i++)
            {
                if (spawnedFlightTabletRaws[i].Equals(flightTabletRaw))
                {
                    lastOpenedTask = i;
                }
            }
        }

        public void SetPreviousMap(string map)
        {
            previousMap = map;
        }

        public static void SetOpenedTab(int index)
        {
            lastOpenedTab = index;
        }

        /// <summary>
        /// Fills the static fields every static method depends on; backgroundRect is the first
        /// child of the transition image.
        /// </summary>
        private void Awake()
        {
            uiPanel = GetComponent<UIPanel>();
            canvasGroup = GetComponent<CanvasGroup>();

            s_mapViewController = mapViewController;
            s_tabletTransition = tabletTransition;
            backgroundRect = s_tabletTransition.transform.GetChild(0).GetComponent<RectTransform>();

            s_revertTimeChangesBtn = revertTimeChangesBtn;
            s_confirmTimeChangesPanel = confirmTimeChangesPanel;
            s_teleportConfirmPanel = teleportConfirmPanel;
            s_canvasToHideOnTablet = canvasToHideOnTablet;

            s_mainTabs = mainTabs;
            s_mainTabToggles = mainTabToggles;
            s_operationTabCheckboxBtn = operationTabCheckboxBtn;
            s_operLayoutGroup = operLayoutGroup;

            Displayed = false;
            IsMoving = false;
            CanToggle = true;

            // Clients in a multiplayer session that are not the server get read-only time and
            // weather controls: buttons jump straight to their disabled look, and slider fills are
            // recoloured by hand because a slider's colour transition only tints its target
            // graphic, not the fill.
            if (LocalNetworkManager.GetInstance().MultiplayerEnabled && !InstanceFinder.IsServer)
            {
                timeAndWeatherCG.interactable = false;
                foreach (MultiImageButton miBtn in timeAndWeatherCG.GetComponentsInChildren<MultiImageButton>())
                {
                    miBtn.DoInstantStateTransitionToDisable();
                }

                Slider[] sliders = timeAndWeatherCG.GetComponentsInChildren<Slider>();

                for (int i = 0; i < sliders.Length; i++)
                {
                    sliders[i].fillRect.GetComponent<Image>().color = sliders[i].colors.disabledColor;
                }

                onlyHostCanAffectWeatherPopup.SetActive(true);
            }
        }

        private void Start()
        {
            // Weather controls are enabled only in the tablet tutorial or in free play.
            if (ScenarioSystem.GetInstance().GetTutorialType() == Enums.Tutorial.Tablet || ScenarioSystem.GetInstance().GetFreePlay())
            {
                ToggleWeatherControls(true);
            }
            else
            {
                ToggleWeatherControls(false);
            }

            // The background stays hidden until OpenTablet turns it on.
            backgroundRect.gameObject.SetActive(false);
        }

        private void ToggleWeatherControls(bool on)
        {
            CanvasGroup cg = weatherTab.GetComponent<CanvasGroup>();
            cg.interactable = on;
            // Disabled controls stay visible but dimmed to 20% alpha.
            cg.alpha = on ? 1 : 0.2f;
            cg.blocksRaycasts = on;
            weatherTab.GetComponent<Image>().enabled = on;
        }

        /// <summary>
        /// Flips the weather controls based on the tab's current interactable state.
        /// </summary>
        private void ToggleWeatherControls()
        {
            CanvasGroup cg = weatherTab.GetComponent<CanvasGroup>();
            ToggleWeatherControls(!cg.interactable);
        }

        /// <summary>
        /// Static fields outlive this object, so the flags are reset and allFlights is emptied to
        /// keep a later instance from inheriting this one's state.
        /// </summary>
        private void OnDestroy()
        {
            Displayed = false;
            isOpened = false;
            IsMoving = false;
            CanToggle = true;
            allFlights.Clear();
        }

        /// <summary>
        /// Tablet bindings come off before calendar bindings go on, so the tab-switch and close
        /// keys do not also fire while the calendar is open.
        /// </summary>
        public void OpenCalendar()
        {
            RemoveInput();
            SetCalendarInput();
            calendarController.OpenCalendarBgPanel();
            calendarController.SetNavigation();
        }

        public void CloseCalendarAction(CallbackContext context)
        {
            CloseCalendar();
        }

        /// <summary>
        /// Reverses OpenCalendar: calendar bindings off, tablet bindings back on, then the panel
        /// closes.
        /// </summary>
        public void CloseCalendar()
        {
            RemoveCalendarInput();
            AddInput();
            calendarController.CloseCalendarBgPanel();
        }

        /// <summary>
        /// RemoveCalendarInput must pass the same method groups; delegates made from the same
        /// method and target compare equal, which is what lets removal find them.
        /// </summary>
        public void SetCalendarInput()
        {
            var inputManager = InputManager.GetInstance();
            
            inputManager.AddPerformed(Enums.Input.CalendarYearPrev, calendarController.SetYearPrev);
            inputManager.AddPerformed(Enums.Input.CalendarYearNext, calendarController.SetYearNext);

            inputManager.AddPerformed(Enums.Input.CalendarMonthPrev, calendarController.SetMonthPrev);
            inputManager.AddPerformed(Enums.Input.CalendarMonthNext, calendarController.SetMonthNext);

            inputManager.AddPerformed(Enums.Input.CalendarClose, CloseCalendarAction);
        }

        public void RemoveCalendarInput()
        {
            var inputManager = InputManager.GetInstance();
            
            inputManager.RemovePerformed(Enums.Input.CalendarYearPrev, calendarController.SetYearPrev);
            inputManager.RemovePerformed(Enums.Input.CalendarYearNext, calendarController.SetYearNext);

            inputManager.RemovePerformed(Enums.Input.CalendarMonthPrev, calendarController.SetMonthPrev);
            inputManager.RemovePerformed(Enums.Input.CalendarMonthNext, calendarController.SetMonthNext);

            inputManager.RemovePerformed(Enums.Input.CalendarClose, CloseCalendarAction);
        }

        /// <summary>
        /// Registers the same three bindings that OpenTablet adds.
        /// </summary>
        public void AddInput()
        {
            var inputManager = InputManager.GetInstance();
            inputManager.AddPerformed(Enums.Input.TabletToggleTablet, ToggleTablet);
            inputManager.AddPerformed(Enums.Input.TabletOpenNextTab, OpenNextTab);
            inputManager.AddPerformed(Enums.Input.TabletOpenPrevTab, OpenPrevTab);
        }

        /// <summary>
        /// Besides removing the tablet bindings, this re-enables the Global input map.
        /// </summary>
        public void RemoveInput()
        {
            var inputManager = InputManager.GetInstance();
            inputManager.EnableInput(Enums.Map.Global, true);
            inputManager.RemovePerformed(Enums.Input.TabletToggleTablet, ToggleTablet);
            inputManager.RemovePerformed(Enums.Input.TabletOpenNextTab, OpenNextTab);
            inputManager.RemovePerformed(Enums.Input.TabletOpenPrevTab, OpenPrevTab);
        }

        /// <summary>
        /// Registers the tablet bindings, turns off vehicle mirrors, shows the map, reopens
        /// lastOpenedTab, then fades the black transition overlay out over 0.5 s of unscaled time.
        /// </summary>
        public static void OpenTablet(string map)
        {
            previousMap = map;
            var inputManager = InputManager.GetInstance();
            inputManager.AddPerformed(Enums.Input.TabletToggleTablet, ToggleTablet);
            inputManager.AddPerformed(Enums.Input.TabletOpenNextTab, OpenNextTab);
            inputManager.AddPerformed(Enums.Input.TabletOpenPrevTab, OpenPrevTab);

            //disable vehicle's mirrors
            if (PlayerManager.GetInstance().IsInVehicle())
            {
                PlayerManager.GetInstance().GetVehicleController().TryToggleMirrors(false);
            }
            else if (PlayerManager.GetInstance().GetPassengerVehicleController() != null)
            {
                PlayerManager.GetInstance().GetPassengerVehicleController().TryToggleMirrors(false);
            }

            s_mapViewController.ToggleMapRenderer(true);
            OpenTab(lastOpenedTab);
            s_mapViewController.UpdateTeleportPanel();

            s_mapViewController.AddInput();

            isOpened = true;

            backgroundRect.gameObject.SetActive(true);

            // The third argument makes the fade ignore time scale, so it also completes while the
            // game is paused.
            s_tabletTransition.CrossFadeAlpha(0, 0.5f, true);
        }

        public static void UpdateMap()
        {
            s_mapViewController.UpdateTeleportPanel();
        }

        public static void ToggleMapTeleportInput(bool value)
        {
            s_mapViewController.ToggleTeleportInput(value);
        }

        /// <summary>
        /// Despite its name this only closes the tablet. The situation is checked in a fixed order:
        /// driver, passenger, jetway, then on foot. The steps before the first check run even when
        /// closing is then deferred by the confirmation panel.
        /// </summary>
        public static void ToggleTablet(CallbackContext context)
        {
            if (IsMoving || !CanToggle)
            {
                return;
            }

            IndicatorSpawner.Instance.gameObject.SetActive(true);
            PlayerManager.GetInstance().GetCharacter().StopCameraMovement();
            s_mapViewController.ToggleMapRenderer(false);
            s_mapViewController.RemoveInput();

            //enable vehicle's mirrors
            if (PlayerManager.GetInstance().IsInVehicle())
            {
                VehicleController currentVehicle = PlayerManager.GetInstance().GetVehicleController();
                if (currentVehicle)
                {
                    currentVehicle.TryToggleMirrors(true);
                }
            }
            else if (PlayerManager.GetInstance().GetPassengerVehicleController() != null)
            {
                PlayerManager.GetInstance().GetPassengerVehicleController().TryToggleMirrors(true);
            }

            //disable tablet in different situations
            //in vehicle
            if (PlayerManager.GetInstance().GetVehicleController() != null)
            {
                // Removes the tablet bindings, fades to black, disables the vehicle's tablet
                // virtual camera so Cinemachine blends back to the main camera, returns the canvas
                // to world space and restores previousMap.
                Action continueClosing = delegate
                {
                    var inputManager = InputManager.GetInstance();
                    inputManager.EnableInput(Enums.Map.Global, true);
                    inputManager.RemovePerformed(Enums.Input.TabletToggleTablet, ToggleTablet);
                    inputManager.RemovePerformed(Enums.Input.TabletOpenNextTab, OpenNextTab);
                    inputManager.RemovePerformed(Enums.Input.TabletOpenPrevTab, OpenPrevTab);

                    backgroundRect.gameObject.SetActive(false);

                    s_tabletTransition.CrossFadeAlpha(1, 0.5f, true);
                    UIAudio.Instance.TabletClose();
                    IsMoving = true;

                    // The brain ignores time scale during the blend, so the camera can move back
                    // even while the game is paused; it is reset after 0.5 s.
                    PlayerManager.GetInstance().GetCinemachineBrain().m_IgnoreTimeScale = true;
                    PlayerManager.GetInstance().GetVehicleController().TabletCamera.GetComponent<CinemachineVirtualCamera>().enabled = false;
                    ToggleInteractive(PlayerManager.GetInstance().GetVehicleController().TabletTransform, PlayerManager.GetInstance().GetMainCam(), 0f);

                    inputManager.SwitchControlsMap(previousMap);

                    PlayerManager.GetInstance().SetCrosshairAlpha(1);

                    // The 0.5 s unscaled delay matches the fade duration, after which IsMoving
                    // lets ToggleTablet respond again.
                    CoroutineCaller.Instance.UnscaledDelayedCall(0.5f, () =>
                    {
                        IsMoving = false;

                        PlayerManager.GetInstance().GetCinemachineBrain().m_IgnoreTimeScale = false;
                    });

                    // Keeps the vehicle tablet visible in world space and resets its anchor after
                    // the switch away from interactive mode.
                    JustShow();
                };
                
                // if there are unsaved changes, show confirmation popup
                if (HasUnsavedChanges) 
                {
                    continueClosingDelegate = continueClosing;
                    ShowConfirmTimeChangesPanel();
                    return;
                } 
                
                continueClosing();
                return;
            }

            //in passsenger vehicle
            if (PlayerManager.GetInstance().GetPassengerVehicleController() != null)
            {
                // Same steps as the driver path, but using the passenger vehicle controller's
                // camera and tablet transform.
                Action continueClosing = delegate
                {
                    var inputManager = InputManager.GetInstance();
                    inputManager.EnableInput(Enums.Map.Global, true);
                    inputManager.RemovePerformed(Enums.Input.TabletToggleTablet, ToggleTablet);
                    inputManager.RemovePerformed(Enums.Input.TabletOpenNextTab, OpenNextTab);
                    inputManager.RemovePerformed(Enums.Input.TabletOpenPrevTab, OpenPrevTab);

                    backgroundRect.gameObject.SetActive(false);

                    s_tabletTransition.CrossFadeAlpha(1, 0.5f, true);
                    UIAudio.Instance.TabletClose();
                    IsMoving = true;
                    PlayerManager.GetInstance().GetCinemachineBrain().m_IgnoreTimeScale = true;
                    PlayerManager.GetInstance().GetPassengerVehicleController().TabletCamera.GetComponent<CinemachineVirtualCamera>().enabled = false;
                    ToggleInteractive(PlayerManager.GetInstance().GetPassengerVehicleController().TabletTransform, PlayerManager.GetInstance().GetMainCam(), 0f);

                    inputManager.SwitchControlsMap(previousMap);

                    PlayerManager.GetInstance().SetCrosshairAlpha(1);

                    CoroutineCaller.Instance.UnscaledDelayedCall(0.5f, () =>
                    {
                        IsMoving = false;
                        PlayerManager.GetInstance().GetCinemachineBrain().m_IgnoreTimeScale = false;
                    });

                    JustShow();
                };

                // if there are unsaved changes, show confirmation popup
                if (HasUnsavedChanges) 
                {
                    continueClosingDelegate = continueClosing;
                    ShowConfirmTimeChangesPanel();
                    return;
                } 
                
                continueClosing();
                return;
            }

            //in jetway
            if (PlayerManager.GetInstance().IsInJetway())
            {
                Action continueClosing = delegate
                {
                    var inputManager = InputManager.GetInstance();

                    inputManager.EnableInput(Enums.Map.Global, true);
                    inputManager.RemovePerformed(Enums.Input.TabletToggleTablet, ToggleTablet);
                    inputManager.RemovePerformed(Enums.Input.TabletOpenNextTab, OpenNextTab);
                    inputManager.RemovePerformed(Enums.Input.TabletOpenPrevTab, OpenPrevTab);

                    backgroundRect.gameObject.SetActive(false);

                    s_tabletTransition.CrossFadeAlpha(1, 0.5f, true);
                    UIAudio.Instance.TabletClose();
                    IsMoving = true;

                    ToggleInteractive(InputManager.GetInstance().GetJetWayInputReceiver().JetwayTablet.transform, PlayerManager.GetInstance().GetMainCam(), 0f);

                    inputManager.SwitchControlsMap(previousMap);

                    // Moves the tablet 0.5 units down along local Y over 0.5 s; only on completion
                    // is IsMoving cleared, the tablet object disabled and the tablet camera turned
                    // off.
                    LeanTween.moveLocalY(InputManager.GetInstance().GetJetWayInputReceiver().JetwayTablet.gameObject, -0.5f, 0.5f).setOnComplete(() =>
                    {
                        IsMoving = false;
                        InputManager.GetInstance().GetJetWayInputReceiver().JetwayTablet.gameObject.SetActive(false);
                        PlayerManager.GetInstance().GetPlayerTabletCamera().enabled = false;
                        PlayerManager.GetInstance().SetCrosshairAlpha(1);
                    });
                };

                // if there are unsaved changes, show confirmation popup
                if (HasUnsavedChanges) 
                {
                    continueClosingDelegate = continueClosing;
                    ShowConfirmTimeChangesPanel();
                    return;
                } 
                
                continueClosing();
                return;
            }

            // On-foot path: like the jetway path but with the player's own tablet, and it also
            // clears the UI selection and isOpened.
            Action continueClosingOutside = delegate
            {
                var inputManager = InputManager.GetInstance();
                inputManager.EnableInput(Enums.Map.Global, true);
                inputManager.RemovePerformed(Enums.Input.TabletToggleTablet, ToggleTablet);
                inputManager.RemovePerformed(Enums.Input.TabletOpenNextTab, OpenNextTab);
                inputManager.RemovePerformed(Enums.Input.TabletOpenPrevTab, OpenPrevTab);

                backgroundRect.gameObject.SetActive(false);

                s_tabletTransition.CrossFadeAlpha(1, 0.5f, true);
                UIAudio.Instance.TabletClose();
                IsMoving = true;

                ToggleInteractive(PlayerManager.GetInstance().GetTabletTransform(), PlayerManager.GetInstance().GetMainCam(), 0f);

                inputManager.SwitchControlsMap(previousMap);

                LeanTween.moveLocalY(PlayerManager.GetInstance().GetTabletTransform().gameObject, -0.5f, 0.5f).setOnComplete(() =>
                {
                    IsMoving = false;
                    PlayerManager.GetInstance().GetTabletTransform().gameObject.SetActive(false);
                    PlayerManager.GetInstance().GetPlayerTabletCamera().enabled = false;
                    PlayerManager.GetInstance().SetCrosshairAlpha(1);
                });
                // Clears the EventSystem selection so no tablet element remains selected after
                // closing.
                EventSystem.current.SetSelectedGameObject(null);
                isOpened = false;
            };
            
            // if there are unsaved changes, show confirmation popup
            if (HasUnsavedChanges) 
            {
                continueClosingDelegate = continueClosingOutside;
                ShowConfirmTimeChangesPanel();
                return;
            } 
            
            continueClosingOutside();
        }

        /// <summary>
        /// Opens the panel, sets the transition overlay to opaque black (OpenTablet later fades it
        /// out) and hides the canvases listed in s_canvasToHideOnTablet.
        /// </summary>
        private static void Show()
        {
            uiPanel.Open();
            Displayed = true;

            s_tabletTransition.color = Color.black;

            for (int i = 0; i < s_canvasToHideOnTablet.Length; i++)
            {
                s_canvasToHideOnTablet[i].alpha = 0;
            }
        }

        /// <summary>
        /// Closes the panel and restores those canvases to full alpha; the overlay is left as is.
        /// </summary>
        private static void Hide()
        {
            uiPanel.Close();
            Displayed = false;

            for (int i = 0; i < s_canvasToHideOnTablet.Length; i++)
            {
                s_canvasToHideOnTablet[i].alpha = 1;
            }
        }

        public static void Toggle()
        {
            if (Displayed)
                Hide();
            else
                Show();
        }

        /// <summary>
        /// Switches between shown-interactive and hidden-world-space based on Displayed. Show or
        /// Hide runs at once, while the canvas render mode change can wait for delay seconds of
        /// unscaled time; the fix point and camera are stored only when showing.
        /// </summary>
        public static void ToggleInteractive(Transform fixPoint, Camera camera, float delay = 0)
        {
            if (Displayed)
            {
                Hide();
                ResetAnchorPosition();
                if (delay > 0)
                {
                    CoroutineCaller.Instance.UnscaledDelayedCall(delay, () =>
                    {
                        ApplySettings(false);

                    });
                }
                else
                {
                    ApplySettings(false);
                }
            }
            else
            {
                Show();
                canvasFixPoint = fixPoint;
                canvasFixCam = camera;

                if (delay > 0)
                {
                    CoroutineCaller.Instance.UnscaledDelayedCall(delay, () =>
                    {
                        ApplySettings(true);
                    });
                }
                else
                {
                    ApplySettings(true);
                }
            }
        }

        /// <summary>
        /// Interactive means a screen-space overlay canvas at 200 reference pixels per unit;
        /// otherwise a world-space canvas at 1000, with the anchor reset again after the mode
        /// change.
        /// </summary>
        private static void ApplySettings(bool isInteractive)
        {
            CanvasScaler canvasScaler = uiPanel.GetComponent<CanvasScaler>();

            if (isInteractive)
            {
                Canvas canvas = uiPanel.GetComponent<Canvas>();
                canvas.renderMode = RenderMode.ScreenSpaceOverlay;
                canvas.pixelPerfect = false;
                canvasScaler.referencePixelsPerUnit = 200;
            }
            else
            {
                Canvas canvas = uiPanel.GetComponent<Canvas>();
                canvas.renderMode = RenderMode.WorldSpace;
                canvasScaler.referencePixelsPerUnit = 1000;
                ResetAnchorPosition();
            }
        }

        /// <summary>
        /// Puts the canvas back at its world-space pose: the 0.000187 uniform scale shrinks the
        /// canvas to tablet size, and the -0.01 local Z offsets it from its parent.
        /// </summary>
        private static void ResetAnchorPosition()
        {
            backgroundRect.anchoredPosition = Vector2.zero;
            backgroundRect.localEulerAngles = Vector3.zero;
            RectTransform rectTransform = uiPanel.GetComponent<RectTransform>();
            rectTransform.localScale = new Vector3(0.000187f, 0.000187f, 0.000187f);
            rectTransform.localPosition = new Vector3(0, 0, -0.01f);
            rectTransform.localEulerAngles = Vector3.zero;
        }

        /// <summary>
        /// Only restores canvas alpha, anchor and overlay colour; unlike Show it does not open
        /// uiPanel or change Displayed.
        /// </summary>
        public static void JustShow()
        {
            canvasGroup.alpha = 1;
            ResetAnchorPosition();
            s_tabletTransition.color = Color.black;
        }

        /// <summary>
        /// Hides by alpha only, leaving the panel open and Displayed unchanged.
        /// </summary>
        public static void JustHide()
        {
            canvasGroup.alpha = 0;
        }

        /// <summary>
        /// Builds one flight row plus a row for every task and subtask, then rebuilds navigation.
        /// Example: a flight with 3 tasks, each with 2 subtasks, instantiates 1 + 3 + 6 = 10 rows.
        /// Flight and task objects are linked to their rows before the rows are initialized.
        /// </summary>
        public void AddFlightRaw(Flight flight)
        {
            allFlights.Add(flight);

            FlightTabletRaw flightTabletRaw = Instantiate(flightTableRawPrefab, flight.Arrival ? arrivalFlightRaws : departureFlightRaws);
            flight.Initialize(flightTabletRaw);

            RectTransform rt = flightTabletRaw.GetComponent<RectTransform>();
            // Stretches the row to its parent's width while keeping the prefab's height.
            rt.sizeDelta = new Vector2(rt.parent.GetComponent<RectTransform>().sizeDelta.x, rt.sizeDelta.y);
            flightTabletRaw.Initialize(this, flight, ScrollToPoint_Operation, Scroll_Operation);

            for (int j = 0; j < flight.tasks.Count; j++)
            {
                FlightTaskRaw flightTaskRaw = Instantiate(flightTaskRawPrefab, flightTasksRaws);
                flight.tasks[j].Initialize(flight, flightTaskRaw);

                flightTabletRaw.AddTask(flightTaskRaw.gameObject);

                RectTransform rtFtr = flightTaskRaw.GetComponent<RectTransform>();
                // Resets local position and scale so each row sits at its parent's origin at unit
                // scale whatever the prefab's saved transform was.
                rtFtr.localPosition = new Vector3(0, 0, 0);
                rtFtr.localScale = new Vector3(1, 1, 1);

                // Only top-level task rows get the click handler used for pinning; subtask rows
                // are initialized without one.
                flightTaskRaw.Initialize(flight.tasks[j], flightTabletRaw, ScrollToPoint_Task, Scroll_Tasks, HandleTaskUIClick);

                for (int sub = 0; sub < flight.tasks[j].SubTasks.Length; sub++)
                {
                    FlightTaskRaw counterSubTaskRaw = Instantiate(counterSubTaskPrefab, flight.tasks[j].SubTasksParent);
                    flight.tasks[j].SubTasks[sub].Initialize(flight, counterSubTaskRaw);

                    RectTransform rtSubFtr = counterSubTaskRaw.GetComponent<RectTransform>();
                    rtSubFtr.localPosition = new Vector3(0, 0, 0);
                    rtSubFtr.localScale = new Vector3(1, 1, 1);

                    counterSubTaskRaw.Initialize(flight.tasks[j].SubTasks[sub], flightTabletRaw, ScrollToPoint_Task, Scroll_Tasks);
                }

                // Task rows start hidden; OpenTab shows a flight's tasks through ToggleTasks.
                flightTaskRaw.gameObject.SetActive(false);
            }

            spawnedFlightTabletRaws.Add(flightTabletRaw);
            // Points the static field at this instance's list, so later reads and removals share
            // one list.
            s_spawnedFlightTabletRaws = spawnedFlightTabletRaws;
            SetOperationTabNavi();
        }

        /// <summary>
        /// Runs when a task row is selected: smoothly scrolls the tasks view to it over 1 s,
        /// stopping any earlier focus scroll first so two coroutines do not pull the view at once.
        /// </summary>
        private void ScrollToPoint_Task(BaseEventData eventData)
        {
            float duration = 1f;

            //stop previous coroutine if it exists
            if (taskScrollCoroutine != null)
            {
                StopCoroutine(taskScrollCoroutine);
                taskScrollCoroutine = null;
            }

            taskScrollCoroutine = ScrollViewFocusFunctions.FocusOnItemCoroutine(tasksScrollRect, eventData.selectedObject.GetComponent<RectTransform>(), duration);
            StartCoroutine(taskScrollCoroutine);
        }

        /// <summary>
        /// Mouse-wheel scrolling for the tasks view, scaled by scrollSpeed.
        /// </summary>
        private void Scroll_Tasks(PointerEventData eventData)
        {
            ScrollViewFocusFunctions.MoveToScrollPosition(tasksScrollRect, eventData.scrollDelta, scrollSpeed);
        }

        /// <summary>
        /// Same focus-scroll as for tasks, applied to the operations view and its own coroutine
        /// field.
        /// </summary>
        private void ScrollToPoint_Operation(BaseEventData eventData)
        {
            float duration = 1f;

            if (operationScrollCoroutine != null)
            {
                StopCoroutine(operationScrollCoroutine);
                operationScrollCoroutine = null;
            }

            operationScrollCoroutine = ScrollViewFocusFunctions.FocusOnItemCoroutine(operationsScrollRect, eventData.selectedObject.GetComponent<RectTransform>(), duration);
            StartCoroutine(operationScrollCoroutine);
        }

        private void Scroll_Operation(PointerEventData eventData)
        {
            ScrollViewFocusFunctions.MoveToScrollPosition(operationsScrollRect, eventData.scrollDelta, scrollSpeed);
        }

        /// <summary>
        /// Clicking acts as a toggle: nothing pinned pins the clicked task; a different task unpins
        /// everything and pins the new one; the same task unpins everything.
        /// </summary>
        private static void HandleTaskUIClick(FlightTaskRaw selectedFlightTaskRaw)
        {
            if (lastSelectedFlightTaskRaw == null)
            {
                PinTaskUIClick(selectedFlightTaskRaw);
                return;
            }

            if (lastSelectedFlightTaskRaw != selectedFlightTaskRaw)
            {
                UnpinLastSelectedTaskUIClick();
                PinTaskUIClick(selectedFlightTaskRaw);
                return;
            }

            if (lastSelectedFlightTaskRaw == selectedFlightTaskRaw)
            {
                UnpinLastSelectedTaskUIClick();
            }
        }

        /// <summary>
        /// Pins the flight row and plane only when the task belongs to a different flight row from
        /// the pinned one; after a full unpin that field is null, so both are always pinned then.
        /// </summary>
        private static void PinTaskUIClick(FlightTaskRaw selectedFlightTaskRaw)
        {
            PinTask(selectedFlightTaskRaw.FlightTask);

            if (selectedFlightTaskRaw.FlightTabletRaw != lastSelectedFlightTabletRaw)
            {
                PinFlight(selectedFlightTaskRaw.FlightTabletRaw);
                PinPlane(selectedFlightTaskRaw.FlightTabletRaw.Flight.Plane);
            }
        }

        private static void UnpinLastSelectedTaskUIClick()
        {
            UnpinLastSelectedTask();
            UnpinLastSelectedFlight();
            UnpinLastSelectedPlane();
        }

        /// <summary>
        /// Shows the tracker with the flight's local time as a short time string, its name and
        /// parking, then marks the row pinned; it does not unpin an earlier task, so callers unpin
        /// first.
        /// </summary>
        public static void PinTask(FlightTask flightTask)
        {
            TaskTrackerUI.GetInstance().TurnOn(TimeSystem.ConvertToLocalTime(flightTask.Flight.Date).ToShortTimeString(), flightTask.Flight.Name, flightTask.Flight.ParkingName, flightTask);
            flightTask.FlightTaskRaw.Pin();

            lastSelectedFlightTaskRaw = flightTask.FlightTaskRaw;
        }

        /// <summary>
        /// Does nothing when no task is pinned; otherwise turns the tracker off and unpins the row.
        /// </summary>
        public static void UnpinLastSelectedTask()
        {
            if (lastSelectedFlightTaskRaw == null)
            {
                return;
            }

            TaskTrackerUI.GetInstance().TurnOff();
            lastSelectedFlightTaskRaw.Unpin();

            lastSelectedFlightTaskRaw = null;
        }

        private static void PinFlight(FlightTabletRaw flightTabletRaw)
        {
            flightTabletRaw.Pin();
            lastSelectedFlightTabletRaw = flightTabletRaw;
        }

        /// <summary>
        /// Expects a pinned flight row to exist, since it unpins it without a null check.
        /// </summary>
        private static void UnpinLastSelectedFlight()
        {
            lastSelectedFlightTabletRaw.Unpin();
            lastSelectedFlightTabletRaw = null;
        }

        private static void PinPlane(Plane plane)
        {
            lastSelectedPlane = plane;
        }

        private static void UnpinLastSelectedPlane()
        {
            lastSelectedPlane = null;
        }

        /// <summary>
        /// Returns false when no plane is pinned; otherwise compares the pinned plane with the
        /// argument using ==.
        /// </summary>
        public static bool IsPlanePinned(Plane plane)
        {
            if (lastSelectedPlane == null)
            {
                return false;
            }

            return lastSelectedPlane == plane;
        }

        /// <summary>
        /// Marks the flight completed even when it has no row; when a row exists it is removed from
        /// the shared list, destroyed and navigation is rebuilt. The flight stays in allFlights.
        /// </summary>
        public static void CompleteFlight(Flight flight)
        {
            flight.Completed = true;

            FlightTabletRaw flightTabletRaw = s_spawnedFlightTabletRaws.Find(x => x.Flight == flight);
            if (flightTabletRaw == null)
            {
                return;
            }

            s_spawnedFlightTabletRaws.Remove(flightTabletRaw);
            Destroy(flightTabletRaw.gameObject);
            SetOperationTabNavi();
        }

        /// <summary>
        /// Unpins the task and flight, then finds the flight on the same plane with the opposite
        /// Arrival value; the last match in allFlights wins. Example: a task on arrival A of plane
        /// P, with departure D also on P, pins D's row and leaves P pinned; with no such departure,
        /// P is unpinned too.
        /// </summary>
        public static void ManageFlightsSwitching(FlightTask currentFlightTask)
        {
            UnpinLastSelectedTask();
            UnpinLastSelectedFlight();

            Flight connectedFlight = null;
            foreach (Flight flight in allFlights)
            {
                if (flight.Plane == currentFlightTask.Flight.Plane && flight.Arrival != currentFlightTask.Flight.Arrival)
                {
                    connectedFlight = flight;
                }
            }

            if (connectedFlight != null && !connectedFlight.Arrival)
            {
                PinFlight(connectedFlight.FlightTabletRaw);
            }
            else
            {
                UnpinLastSelectedPlane();
            }
        }

        /// <summary>
        /// True when the task is last in its flight's list, e.g. index 3 of 4 tasks.
        /// </summary>
        public static bool IsFlightTaskTheLastOneInCurrentFlight(FlightTask flightTask)
        {
            return flightTask.Flight.tasks.IndexOf(flightTask) == flightTask.Flight.tasks.Count - 1;
        }

        /// <summary>
        /// True while any flight ever added is not yet completed.
        /// </summary>
        public static bool IsAnyFlightTaskLeft()
        {
            foreach (var flight in allFlights)
            {
                if (!flight.Completed)
                    return true;
            }

            return false;
        }

        public static bool IsAnyPlayerTaskLeft()
        {
            foreach (Flight flight in allFlights)
            {
                if (IsAnyPlayerTaskNotCompleted(flight))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A task counts as remaining when it is neither Completed nor Failed and GetPlayerTask
        /// returns true.
        /// </summary>
        public static bool IsAnyPlayerTaskNotCompleted(Flight flight)
        {
            foreach (FlightTask task in flight.tasks)
            {
                if ((task.State != FlightTask.TaskState.Completed && task.State != FlightTask.TaskState.Failed) && task.GetPlayerTask())
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Enumerating a Transform yields its direct children, so this hides every task row placed
        /// directly under the container.
        /// </summary>
        public void HideAllTasks()
        {
            foreach (Transform t in flightTasksRaws)
            {
                if (t.parent == flightTasksRaws)
                {
                    t.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Runs the closing action that ToggleTablet stored before opening the confirmation panel,
        /// so a ToggleTablet call must have deferred closing first.
        /// </summary>
        public void ContinueClosing()
        {
            continueClosingDelegate.Invoke();
        }

        public static void ShowConfirmTimeChangesPanel()
        {
            s_confirmTimeChangesPanel.Open();
        }

        public static void ShowTeleporConfirmPanel()
        {
            s_teleportConfirmPanel.Open();
        }

        /// <summary>
        /// The current tab is the highest-indexed open tab, or 0 if none is open, and the index
        /// wraps: with 3 tabs, tab 2 goes to 0.
        /// </summary>
        private static void OpenNextTab(CallbackContext context)
        {
            // don't switch tap if confirmation popup is opened
            if (s_confirmTimeChangesPanel.IsOpen || s_teleportConfirmPanel.IsOpen) return;

            int currentTabIndex = 0;
            for (int i = 0; i < s_mainTabs.Length; i++)
            {
                if (s_mainTabs[i].IsOpen)
                {
                    currentTabIndex = i;
                }
            }

            int nextTabIndex = currentTabIndex + 1;
            if (currentTabIndex >= s_mainTabs.Length - 1)
            {
                nextTabIndex = 0;
            }

            OpenTab(nextTabIndex);
        }

        /// <summary>
        /// Mirror of OpenNextTab: tab 0 wraps to the last tab, e.g. 2 when there are 3.
        /// </summary>
        public static void OpenPrevTab(CallbackContext context)
        {
            // don't switch tap if confirmation popup is opened
            if (s_confirmTimeChangesPanel.IsOpen || s_teleportConfirmPanel.IsOpen) return;

            int currentTabIndex = 0;
            for (int i = 0; i < s_mainTabs.Length; i++)
            {
                if (s_mainTabs[i].IsOpen)
                {
                    currentTabIndex = i;
                }
            }

            int prevTabIndex = currentTabIndex - 1;
            if (currentTabIndex <= 0)
            {
                prevTabIndex = s_mainTabs.Length - 1;
            }

            OpenTab(prevTabIndex);
        }

        /// <summary>
        /// A tab whose toggle has a non-interactable CanvasGroup is refused, leaving all tabs and
        /// lastOpenedTab unchanged. Otherwise exactly one tab and toggle are turned on, and on the
        /// operations tab the remembered flight row is expanded and selected.
        /// </summary>
        public static void OpenTab(int tabIndex)
        {
            CanvasGroup cg = s_mainTabToggles[tabIndex].GetComponent<CanvasGroup>();
            if (cg != null) // if this toggle has canvas group component, check if it's interactable
            {
                // if not, this toggle is disabled and we don't want to switch to it
                if (!cg.interactable) return;
            }

            for (int i = 0; i < s_mainTabs.Length; i++)
            {
                if (i == tabIndex)
                {
                    s_mainTabs[i].Open();
                    s_mainTabToggles[i].isOn = true;
                }
                else
                {
                    s_mainTabs[i].Close();
                    s_mainTabToggles[i].isOn = false;
                }
            }

            SetOpenedTab(tabIndex);

            if (tabIndex == 0)
            {
                // With no flight rows there is nothing to expand, so the checkbox gets focus
                // instead.
                if (s_spawnedFlightTabletRaws == null || s_spawnedFlightTabletRaws.Count == 0)
                {
                    EventSystem.current.SetSelectedGameObject(s_operationTabCheckboxBtn.gameObject);
                    return;
                }

                SetOperationTabNavi();

                // Falls back to the first row when the remembered index is out of range, e.g.
                // lastOpenedTask 3 with only 2 rows left after completions.
                if (s_spawnedFlightTabletRaws.Count > lastOpenedTask && s_spawnedFlightTabletRaws[lastOpenedTask] != null)
                {
                    s_spawnedFlightTabletRaws[lastOpenedTask].ToggleTasks();
                    EventSystem.current.SetSelectedGameObject(s_spawnedFlightTabletRaws[lastOpenedTask].gameObject);
                }
                else
                {
                    s_spawnedFlightTabletRaws[0].ToggleTasks();
                    EventSystem.current.SetSelectedGameObject(s_spawnedFlightTabletRaws[0].gameObject);
                }
            }
        }

        /// <summary>
        /// Builds an explicit vertical chain: checkbox, then arrival rows, then departure rows.
        /// Example with arrival A and departure D: checkbox down A; A up checkbox, down D, right
        /// A's first task; D up A. The first element's up and the last's down are left as they
        /// were.
        /// </summary>
        private static void SetOperationTabNavi()
        {
            if (s_spawnedFlightTabletRaws == null || s_spawnedFlightTabletRaws.Count == 0 || s_operationTabCheckboxBtn == null) return;

            List<FlightTabletRaw> flightTabletRaws = new List<FlightTabletRaw>();
            List<Selectable> targetSelectables = new List<Selectable>();

            targetSelectables.Add(s_operationTabCheckboxBtn);
            foreach (var flightTab in s_spawnedFlightTabletRaws)
            {
                if (flightTab.Flight.Arrival)
                {
                    flightTabletRaws.Add(flightTab);
                    targetSelectables.Add(flightTab.GetComponent<Selectable>());
                }
            }
            foreach (var flightTab in s_spawnedFlightTabletRaws)
            {
                if (!flightTab.Flight.Arrival)
                {
                    flightTabletRaws.Add(flightTab);
                    targetSelectables.Add(flightTab.GetComponent<Selectable>());
                }
            }

            // Rebuilds the layout now instead of on the next layout pass, so sizes and positions
            // reflect rows just added or removed.
            LayoutRebuilder.ForceRebuildLayoutImmediate(s_operLayoutGroup);

            for (int i = 0; i < targetSelectables.Count; i++)
            {
                // Navigation is a struct, so the edited copy must be written back to the
                // selectable at the end of each loop pass.
                Navigation navi = targetSelectables[i].navigation;
                navi.mode = Navigation.Mode.Explicit;
                if (i < (targetSelectables.Count - 1))
                {
                    navi.selectOnDown = targetSelectables[i + 1];
                }

                if (i > 0)
                {
                    navi.selectOnUp = targetSelectables[i - 1];

                    // flightTabletRaws has no entry for the checkbox, so target i matches flight
                    // row i - 1.
                    List<Selectable> taskSelectables = SetTasksNavi(flightTabletRaws[i - 1]);
                    if (taskSelectables.Count > 0)
                    {
                        var selectable = taskSelectables.First();
                        navi.selectOnRight = selectable;
                    }
                }

                targetSelectables[i].navigation = navi;
            }
        }

        /// <summary>
        /// Chains a flight's task rows vertically and points each one's left back to its flight
        /// row; returns them so the flight row can point right to the first.
        /// </summary>
        private static List<Selectable> SetTasksNavi(FlightTabletRaw flightTabletRaw)
        {
            List<Selectable> selectables = new List<Selectable>();
            foreach (var task in flightTabletRaw.GetTasks())
            {
                selectables.Add(task.GetComponent<Selectable>());
            }

            for (int i = 0; i < selectables.Count; i++)
            {
                Navigation navi = selectables[i].navigation;
                navi.mode = Navigation.Mode.Explicit;
                if (i < (selectables.Count - 1))
                {
                    navi.selectOnDown = selectables[i + 1];
                }

                if (i > 0)
                {
                    navi.selectOnUp = selectables[i - 1];
                }

                navi.selectOnLeft = flightTabletRaw.GetComponent<Selectable>();
                selectables[i].navigation = navi;
            }

            return selectables;
        }

        /// <summary>
        /// Closes the confirmation, then the tablet, then teleports; ToggleTablet does not read its
        /// context, so a default one is passed.
        /// </summary>
        public void ApplyTeleport()
        {
            teleportConfirmPanel.Close();
            ToggleTablet(default);
            s_mapViewController.TeleportToPoint();
        }

        /// <summary>
        /// Closes the confirmation and puts the map's selection back on its last used button.
        /// </summary>
        public void CancelTeleport()
        {
            teleportConfirmPanel.Close();
            s_mapViewController.SelectLastUsedButton();
        }

        /// <summary>
        /// Adds an entry to the component's context menu in the Unity editor that flips the weather
        /// controls on or off.
        /// </summary>
        [ContextMenu("ToggleWeatherControls")]
        public void CheatToggleWeatherControls() {
            ToggleWeatherControls();
        }
    }
}
