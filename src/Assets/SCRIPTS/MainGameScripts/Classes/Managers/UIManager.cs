/*
 * Drives the in-game HUD from one scene instance: crosshair visibility, status popups, the
 * inventory strip, end-of-game and challenge screens, the cursor image and the radial ring menu.
 * Awake builds the icon lookup tables from uiGraphicsData and wires popup toggles and
 * playable-area events to panels, so the icon getters depend on it having run. The ring menu works
 * through one activeRing reference. CreateRing takes over input and locks the camera, each submenu
 * replaces activeRing as the player drills down, and DestroyRing hands input back and later
 * destroys every child of ringholder. Per-frame work goes through the static onUpdate delegate,
 * which Update invokes and to which the ring condition check is attached while a menu is open.
 */
using FMODUnity;
using UnityEngine;
using JalroRen.Scenarios;
using System.Collections.Generic;
using UnityEngine.InputSystem;
using TMPro;
using UnityEngine.UI;
using Cinemachine;

namespace JalroRen.UI
{
    /// <summary>
    /// Class reponsible for managing the in-game interface <br />
    /// Used to create the radial menu, change certain crosshair properties, etc.
    /// </summary>
    public class UIManager : MonoBehaviour
    {
        #region Zasoby

        [Space]
        [Header("Ustawienia: ")]
        [SerializeField]
        private bool adjustTabletCanvasRotation = true;
        /// <summary>
        /// Seconds waited after ShowEndGameScreen before the end screen opens.
        /// </summary>
        [SerializeField]
        private float endGameScreeWaitTime = 5f;
        /// <summary>
        /// Seconds the out-of-area warning stays up before the onTimeOut callback runs.
        /// </summary>
        [SerializeField]
        private float outOfPlayableAreaTime = 10f;

        /// <summary>
        /// This property is responsible for adjusting the tablet rotation to the crosshair on Z axis.
        /// </summary>
        public bool AdjustTabletCanvasRotation { get { return adjustTabletCanvasRotation; } }

        [SerializeField]
        private CanvasGroup crosshair;
        [SerializeField]
        private CanvasGroup crosshairParentControlledByVehicles;

        [SerializeField]
        private UIPanel outOfPlayableAreaWarining;
        /// <summary>
        /// Return the UIpanel used whilst the player is out of the playable area
        /// </summary>
        public UIPanel OutOfPlayableAreaWarining { get { return outOfPlayableAreaWarining; } }
        /// <summary>
        /// Holds the running countdown so that a later toggle can stop it. It is null when no
        /// countdown is running.
        /// </summary>
        private Coroutine outOfPlayableAreaCor;
        [SerializeField]
        private UIPanel playerInPilotNonVisibleArea;
        [SerializeField]
        private UIPanel playerTooFarFromPlane;
        [SerializeField]
        private UIPanel playerTooCloseToPlane;
        [SerializeField]
        private UIPanel controlsLocked;
        [SerializeField]
        private UIPanel tabletSwitchLocked;
        [SerializeField]
        private UIPanel headphones;

        [SerializeField]
        private SpeedometerPanel speedometerPanel;
        [SerializeField]
        private UIPanel planeDistancePanel;

        [SerializeField]
        private UIPanel inventory;
        [SerializeField]
        private Transform inventoryContainer;
        [SerializeField]
        private InventoryElement inventoryElementPrefab;

        [SerializeField]
        private GameObject ringholder;
        [SerializeField]
        private EndGameScreen endGameScreen;
        [SerializeField]
        private EndTutorialScreen endTutorialScreen;
        [SerializeField]
        private UIPanel challengeScreen;
        [SerializeField]
        private UIPanel failedChallengeScreen;
        [SerializeField]
        private UIPanel endChallengeScreen;
        [SerializeField]
        private RectTransform scoreText;
        [SerializeField]
        private TextMeshProUGUI timeText;

        [Space]
        [SerializeField]
        private UIGraphicsData uiGraphicsData;

        /// <summary>
        /// Objects switched on and off together by ClearUI.
        /// </summary>
        [SerializeField]
        private List<GameObject> clearUIObjects;

        /// <summary>
        /// Flipped by ClearUI. True means the listed HUD objects are shown.
        /// </summary>
        public bool uiActive = true;


        /// <summary>
        /// Returns the current cursor type
        /// </summary>
        public Enums.CursorImage CurrentCursorType { get; private set; }

        private Ring activeRing; //The UI Ring type action panel the player is currently interacting with
        private bool gamePaused = false;
        /// <summary>
        /// Realtime taken in Awake and passed to the end game screen when it opens.
        /// </summary>
        private float startTime;


        /// <summary>
        /// The three icon tables are filled once in Initialize from uiGraphicsData and are only
        /// read afterwards.
        /// </summary>
        private Dictionary<Enums.RingIconType, Sprite> ringIcons;
        private Dictionary<Enums.InventoryItem, Sprite> inventoryIcons;
        private Dictionary<Enums.CursorImage, Texture2D> cursorIcons;


        /// <summary>
        /// Holds one element per item type currently shown. An entry is removed when its count
        /// drops to zero or below.
        /// </summary>
        private Dictionary<Enums.InventoryItem, InventoryElement> inventoryElements;
        #endregion

        #region Updates
        /// <summary>
        /// Starts as an empty lambda so Update can invoke it without a null check. Handlers are
        /// only added and removed with += and -=, so the initial lambda keeps the delegate
        /// non-null.
        /// </summary>
        public static System.Action onUpdate = () => { };

        /// <summary>
        /// Parameter determining whether the game is in a paused state.
        /// </summary>
        /// <param name="gamePaused">Game is paused or not</param>
        public void SetGamePaused(bool gamePaused)
        {
            // UIPanelsManager sets this when a PauseMenuTag panel opens or closes. CreateRing
            // refuses to open a menu while it is true.
            this.gamePaused = gamePaused;
        }

        /// <summary>
        /// Checks whether the game is paused
        /// </summary>
        /// <returns>Returns true if the game is paused</returns>
        public bool GetGamePaused()
        {
            return gamePaused;
        }

        public SpeedometerPanel GetSpeedometerPanel()
        {
            return speedometerPanel;
        }

        public UIPanel GetPlaneDistancePanel()
        {
            return planeDistancePanel;
        }
        #endregion

        //Rozpoczęcie liczenia czasu podróży
        #region Awake
        private void Awake()
        {
            Initialize();
        }
        #endregion

        #region Clearing
        public void ClearUI() 
        { 
            // The flag is flipped first, so each call alternates between hiding and showing every
            // listed object.
            uiActive =! uiActive;
            foreach (var obj in clearUIObjects)
            {
                if (uiActive)
                {
                    obj.SetActive(true);
                }
                else
                {
                    obj.SetActive(false);
                }
            }

            // In a challenge only the timer text follows the flag; otherwise only the score text
            // does. The other text is left as it is.
            if(ScenarioSystem.GetInstance().GetChallenge())
                timeText.gameObject.SetActive(uiActive);
            else
                scoreText.gameObject.SetActive(uiActive);
            // Popups are removed both when the HUD is hidden and when it is shown again.
            PopupsManager.GetInstance().RemovePopups();
        }

        public void TurnOnScoreText() 
        {
            scoreText.gameObject.SetActive(true);
        }

        public void TurnOnTimeText()
        {
            timeText.gameObject.SetActive(true);
        }

        public void UpdateTimeText(float seconds)
        {
            timeText.text = Utility.SecondsToString(seconds);
        }
        #endregion

        #region Cursor
        public void SetCursorImage(Enums.CursorImage type)
        {
            // Skips the cursor call when the type is unchanged. CurrentCursorType starts at the
            // enum's default value, so a first request for that value is skipped as well.
            if (CurrentCursorType == type)
            {
                return;
            }

            CurrentCursorType = type;
            // None, or a type missing from cursorIcons, yields a null texture, which Unity treats
            // as the default cursor. The hotspot is the texture's top-left corner.
            Cursor.SetCursor(GetCursorIcon(type), Vector2.zero, CursorMode.Auto);
        }
        #endregion

        #region Radial Menu
        public Ring GetRing()
        {
            return this.activeRing;
        }

        public void SetSpawnedRing(Ring ring)
        {
            activeRing = ring;
        }   

        public Sprite GetRingSprite(Enums.RingIconType iconType)
        {
            // A missing type falls back to the Generic ring sprite. If that entry is missing too,
            // TryGetValue leaves the result null.
            if (ringIcons.TryGetValue(iconType, out Sprite sprite)) 
            {
                return sprite;
            }

            ringIcons.TryGetValue(Enums.RingIconType.Generic, out sprite);
            return sprite;
        }

        public Sprite GetInventorySprite(Enums.InventoryItem iconType)
        {
            if (inventoryIcons.TryGetValue(iconType, out Sprite sprite))
            {
                return sprite;
            }

            // The fallback here comes from the ring icon table's Generic entry, not from
            // inventoryIcons.
            ringIcons.TryGetValue(Enums.RingIconType.Generic, out sprite);
            return sprite;
        }

        public Texture2D GetCursorIcon(Enums.CursorImage iconType)
        {
            if (iconType == Enums.CursorImage.None)
            {
                return null;
            }

            if (cursorIcons.TryGetValue(iconType, out Texture2D icon))
            {
                return icon;
            }

            return null;
        }
        #endregion

        #region Icons
        private void FillRingIconsData()
        {
            ringIcons = new Dictionary<Enums.RingIconType, Sprite>();
            // Dictionary.Add throws on a repeated key, so each type may appear only once in each
            // of the three uiGraphicsData arrays.
            for (int i = 0; i < uiGraphicsData.RingIcons.Length; i++)
            {
                ringIcons.Add(uiGraphicsData.RingIcons[i].type, uiGraphicsData.RingIcons[i].sprite);
            }
        }
        private void FillInventoryIconsData()
        {
            inventoryIcons = new Dictionary<Enums.InventoryItem, Sprite>();
            for (int i = 0; i < uiGraphicsData.InventoryIcons.Length; i++)
            {
                inventoryIcons.Add(uiGraphicsData.InventoryIcons[i].type, uiGraphicsData.InventoryIcons[i].sprite);
            }
        }

        private void FillCursorIconsData()
        {
            cursorIcons = new Dictionary<Enums.CursorImage, Texture2D>();
            for (int i = 0; i < uiGraphicsData.CursorIcons.Length; i++)
            {
                cursorIcons.Add(uiGraphicsData.CursorIcons[i].type, uiGraphicsData.CursorIcons[i].icon);
            }
        }
        #endregion

        #region Inventory
        public void UpdateInventoryItem(Enums.InventoryItem item, int number)
        {
            // number is the new total, not a change. An existing entry displays it, and zero or
            // less removes the entry and destroys its element.
            if (inventoryElements.TryGetValue(item, out InventoryElement element))
            {
                if (number > 0)
                {
                    element.SetAmount(number);
                }
                else
                {
                    inventoryElements.Remove(item);
                    Destroy(element.gameObject);
                }
            }
            else
            {
                // An item not yet listed always gets a new element under inventoryContainer, named
                // with the item appended, whatever the value of number.
                element = Instantiate(inventoryElementPrefab, inventoryContainer);
                element.name += item.ToString();
                inventoryElements.Add(item, element);
                element.SetAmount(number);
                element.SetImage(GetInventorySprite(item));
            }

            // The panel closes once the last element is gone. For example, a single item updated
            // to 0 is removed, Count becomes 0 and inventory.Close runs.
            if (inventoryElements.Count < 1)
            {
                inventory.Close();
                return;
            }

            // Open runs only when the panel is hidden, so selection and close-button registration
            // are not repeated on every count update.
            if (!inventory.IsOpen)
            {
                inventory.Open();
            }
        }
        #endregion

        private void Update()
        {
            // This is the only per-frame hook; the ring condition check is attached to it while a
            // menu is open.
            onUpdate();
            
        }

        /// <summary>
        /// Initializes all the Delegates, and dictionaries
        /// </summary>
        private void Initialize()
        {
            // Set in Awake, so UIManager.Instance is available only after this object's Awake has
            // run.
            Instance = this;

            // Each popup's Toggle(bool) is subscribed directly, so raising these UIDependency
            // events opens or closes the matching panel.
            UIDependency.ToggleInPilotNonVisibleAreaPopup += playerInPilotNonVisibleArea.Toggle;
            UIDependency.ToggleTooFarFromPlanePopup += playerTooFarFromPlane.Toggle;
            UIDependency.ToggleTooCloseToPlanePopup += playerTooCloseToPlane.Toggle;
            // The true argument includes inactive controllers. Only controllers that exist when
            // this Awake runs are subscribed.
            foreach (VehiclePlayableAreaController area in FindObjectsOfType<VehiclePlayableAreaController>(true))
                area.AreaChanged += ToggleOutOfPlayableAreaWarning;

            FillRingIconsData();
            FillInventoryIconsData();
            FillCursorIconsData();

            inventoryElements = new Dictionary<Enums.InventoryItem, InventoryElement>();
            // Unscaled realtime, so time spent with timeScale 0 in pausing panels still counts.
            startTime = Time.realtimeSinceStartup;
        }

        public void ToggleCrosshair(bool show)
        {
            // Only alpha changes; the group's interactable and raycast flags are left as they are.
            this.crosshair.alpha = show ? 1 : 0;
        }

        public void ToggleCrosshair_ControlledByVehicles(bool show)
        {
            this.crosshairParentControlledByVehicles.alpha = show ? 1 : 0;
        }

        public void ToggleControlsLocked(bool state)
        {
            controlsLocked.Toggle(state);
        }

        public void ToggleTabletSwitchLocked(bool state)
        {
            tabletSwitchLocked.Toggle(state);
        }

        public void ToggleHeadphones(bool state)
        {
            headphones.Toggle(state);
        }

        public void ToggleSpeedometer(bool state)
        {
            speedometerPanel.Toggle(state);
        }

        /// <summary>
        /// Shows the warning while a vehicle is out of the playable area; when its time is up, hides it and calls back
        /// </summary>
        public void ToggleOutOfPlayableAreaWarning(bool state, System.Action onTimeOut)
        {
            // An earlier countdown is always stopped first, so at most one runs. A repeated true
            // call restarts the full time: with the default of 10, a second true call at 6 s gives
            // another full 10 s.
            outOfPlayableAreaWarining.Toggle(state);
            if (outOfPlayableAreaCor != null)
                StopCoroutine(outOfPlayableAreaCor);
            outOfPlayableAreaCor = state ? StartCoroutine(OutOfPlayableAreaCor(onTimeOut)) : null;
        }

        private System.Collections.IEnumerator OutOfPlayableAreaCor(System.Action onTimeOut)
        {
            // WaitForSeconds uses scaled time, so the countdown freezes while a pausing panel sets
            // timeScale to 0.
            yield return new WaitForSeconds(outOfPlayableAreaTime);
            outOfPlayableAreaWarining.Close();
            // onTimeOut is invoked without a null check, after the warning has closed.
            onTimeOut();
        }

        public void ShowEndGameScreen()
        {
            // In free play the end screen is never shown.
            if (ScenarioSystem.GetInstance().GetFreePlay())
                return;

            StartCoroutine(EndGameScreenCor());
        }

        private System.Collections.IEnumerator EndGameScreenCor()
        {
            // This also uses scaled time, so pausing delays the end screen.
            yield return new WaitForSeconds(endGameScreeWaitTime);
            OpenEndGameScreen();
        }

        private void OpenEndGameScreen()
        {
            endGameScreen.Open(startTime);
        }

        public void ShowEndTutorialScreen()
        {
            endTutorialScreen.Open();
        }

        public void ShowChallengeScreen()
        {
            challengeScreen.Open();
            // The text is set after Open, from the time left at that moment, formatted as a short
            // string.
            challengeScreen.SetText(TextManager.GetStaticText("CHALLENGE_DESCRIPTION", Utility.SecondsToStringShort(ScoreSystem.Instance.GetTimeLeft())));
        }

        public void ShowFailedChallengeScreen()
        {
            failedChallengeScreen.Open();
            PlatformManager.GetInstance().IncrementAchievementStat(Enums.AchievementStat.stat_time_out);
        }

        public void ShowEndChallengeScreen()
        {
            string completedText = "";

            // The record key joins the scenario name, airport type and difficulty, so each
            // combination keeps its own best time.
            string challengeType = ScenarioSystem.GetScenarioName() + ScenarioSystem.GetInstance().GetAirportSceneReferences().GetAirportType() + ScenarioSystem.GetDifficulty();
            // PlayerPrefs.GetFloat returns 0 for a missing key, so a first completion with more
            // than 0 s left is a new best. For example, 42.5 s left against a stored 30 saves 42.5
            // and adds the new-best line.
            if (ScoreSystem.Instance.GetTimeLeft() > PlayerPrefs.GetFloat(challengeType))
            {
                PlayerPrefs.SetFloat(challengeType, ScoreSystem.Instance.GetTimeLeft());
                completedText += TextManager.GetStaticText("CHALLENGE_DESCRIPTION_NEWHIGHSCORE") + "\n";
            }

            endChallengeScreen.Open();

            // The completion line always follows, placed after the new-best line and its line
            // break when that line is present.
            completedText += TextManager.GetStaticText("CHALLENGE_DESCRIPTION_COMPLETED", Utility.SecondsToString(ScoreSystem.Instance.GetTimeLeft()));
            endChallengeScreen.SetText(completedText);

            PlatformManager.GetInstance().IncrementAchievementStat(Enums.AchievementStat.stat_great_time);
        }

        public void HideEndChallengeScreen()
        {
            endChallengeScreen.Close();
            // Both hide methods close their panel, call ToggleCursorState(false) and leave through
            // PauseMenu.ExitToMainMenu. The public ExitToMainMenu below uses MapLoader instead.
            JalroRen.Player.PlayerManager.GetInstance().ToggleCursorState(false);
            PauseMenu.ExitToMainMenu();
        }

        public void HideFailedChallengeScreen()
        {
            failedChallengeScreen.Close();
            JalroRen.Player.PlayerManager.GetInstance().ToggleCursorState(false);
            PauseMenu.ExitToMainMenu();
        }

        internal void Replay()
        {
            // Only a tutorial can be replayed. With Tutorial.None the call does nothing.
            if (ScenarioSystem.GetInstance().GetTutorialType() == Enums.Tutorial.None)
            {
                return;
            }

            // Cleanup runs before the last scenario data is reloaded. The tutorial type is read
            // again after the reload to restart it.
            ScenesManager.Instance.CleanupBeforeLoad();
            ScenarioSystem.LoadScenarioData(ScenesManager.Instance.GetLastLoadedScenarioData());
            ScenarioSystem.StartTutorialScenario(ScenarioSystem.GetInstance().GetTutorialType());
        }

        public void ExitToMainMenu()
        {
            MapLoader.LoadMainMenu();
        }

        /// <summary>
        /// Checks all the elements of the radial menu and compares their completion. <br />
        /// If a 'condition' is met, the ring will reverse to the last radial menu
        /// </summary>
        void CheckRingCondition()
        {
            // Runs every frame through onUpdate while a top-level menu exists. When the active
            // ring's condition fails, Back is applied to that ring itself.
            activeRing.CheckElementCondition();

            if (!activeRing.CheckCondition())
            {
                activeRing.Back(activeRing);
            }
        }

        #region Radial Menu Related
        /// <summary>
        /// Creates a Radial Menu and populates it with content based on the circumstances for which it has been called
        /// </summary>
        public void CreateRing()
        {
            // Only one menu may be open, and none while paused. A second call during an open menu
            // does nothing.
            if (activeRing == null && !gamePaused)
            {
                // Gameplay input is disabled and only look, right mouse and left mouse are routed
                // to the ring. DestroyRing removes exactly these handlers and the camera lock, so
                // the two lists must stay paired.
                JalroRen.Player.PlayerManager.GetInstance().DisableStarterInputs(true);
                InputManager.GetInstance().DisableInputs(true);
                InputManager.GetInstance().AddPerformed(Enums.Input.GlobalLook, Look);
                InputManager.GetInstance().AddPerformed(Enums.Input.GlobalRMB, Back);
                InputManager.GetInstance().AddPerformed(Enums.Input.GlobalLMB, Select);
                JalroRen.Player.PlayerManager.GetInstance().AddCameraBlocking(Blocking.LockLook);

                //While the ring menus are active the camera should not move, dde to possible bugs causing incorrect reading of inputs
                ToggleCrosshair(false); //Cursor shouldn't be centered when camera is locked

                // The ring is parented to ringholder, whose children DestroyAllRings later clears.
                var r = Instantiate(EntityManager.GetInstance().GetPrefab(Enums.Prefab.UIRing), ringholder.transform).GetComponent<Ring>();
                
                r.Init();
                r.AddRingPiece(GroundCrewPiece, TextManager.GetStaticText("CONTEXT_MENU_GROUND_CREW"), Enums.RingIconType.GroundCrew); //Adds the first piece of the Radial Menu, with {text} and {icon}
                r.AddRingPiece(FlightDeckPiece, TextManager.GetStaticText("CONTEXT_MENU_FLIGHT_DECK"), Enums.RingIconType.FlightDeck);//Adds the second piece of the Radial Menu, with {text} and {icon}

                // InitElements must run after both pieces are added, and ShowRing after that.
                r.InitElements(); //Populates the radial menu with it's pieces
                r.ShowRing(null, false); //Displays the highest tier radial menu

                activeRing = r;

                // Subscribed only here and removed in DestroyRing, so the per-frame check runs
                // only between those calls.
                onUpdate += CheckRingCondition;
            }
        }

        /// <summary>
        /// Removes all the radial menu instances, and restores the crosshair
        /// </summary>
        public void DestroyRing(bool instant = false)
        {
            // With no active ring, input handling and the crosshair are left untouched.
            if (activeRing == null)
            {
                return;
            }

            JalroRen.Player.PlayerManager.GetInstance().DisableStarterInputs(false);
            InputManager.GetInstance().DisableInputs(false);
            InputManager.GetInstance().RemovePerformed(Enums.Input.GlobalLook, Look);
            InputManager.GetInstance().RemovePerformed(Enums.Input.GlobalRMB, Back);
            InputManager.GetInstance().RemovePerformed(Enums.Input.GlobalLMB, Select);
            JalroRen.Player.PlayerManager.GetInstance().RemoveCameraBlocking(Blocking.LockLook);

            ToggleCrosshair(true); //Turns the crosshair back on

            // DestroyAllRings runs as the hide callback. The Escape handler in UIPanelsManager
            // passes true so the pause menu does not wait for an animation.
            if (!instant)
            {
                activeRing.Hide(DestroyAllRings);
            }
            else
            {
                activeRing.HideInstant(DestroyAllRings);
            }

            // Unsubscribed at once, while activeRing is cleared only when the hide callback runs.
            onUpdate -= CheckRingCondition;
        }

        void DestroyAllRings()
        {
            // This also removes parent rings that were only hidden while drilling down. Clearing
            // activeRing lets CreateRing open a new menu.
            foreach (Transform child in ringholder.transform)
            {
                Destroy(child.gameObject);
            }
            activeRing = null;
        }

        /// <summary>
        /// Called when the player looks around. Used to hover the radial menu pieces.
        /// </summary>
        /// <param name="context">The context of the input the player used</param>
        public void Look(InputAction.CallbackContext context)
        {
            // The look delta is divided by 15, so (30, -15) reaches the ring as (2, -1).
            activeRing.Look(context.ReadValue<Vector2>() / 15f);
        }

        /// <summary>
        /// Called when the player selects a radial menu piece
        /// </summary>
        /// <param name="context">The context of the input the player used</param>
        public void Select(InputAction.CallbackContext context)
        {
            activeRing.Select();
        }

        /// <summary>
        /// Called when the player presses the exit key combination.
        /// </summary>
        /// <param name="context">The context of the input the player used</param>
        public void Back(InputAction.CallbackContext context)
        {
            // The ring receives itself as the argument, the same call CheckRingCondition makes.
            activeRing.Back(activeRing);
        }

        #endregion

        #region  Radial Menu Pieces

        //Reactions can be used to create a new Radial Ring or destroy the old one, call context specific actions, etc.

        void GroundCrewPiece(Ring ring)
        {
            //Destroy the current context menu, create the context menu that was chosen
            ring.HideInstant(null);

            // This submenu gets no pieces before InitElements. SetPrevRing stores the parent ring,
            // which stays hidden under ringholder until DestroyAllRings.
            var r = Instantiate(EntityManager.GetInstance().GetPrefab(Enums.Prefab.UIRing), ringholder.transform).GetComponent<Ring>();
            
            r.Init();
            r.InitElements();
            r.SetPrevRing(ring);
            r.ShowRing(null, true);

            activeRing = r;
        }

        /// <summary>
        /// Used as the per-piece condition for every flight deck entry.
        /// </summary>
        public bool PlaneCondition()
        {
            return JalroRen.Player.PlayerManager.GetInstance().CheckAreaCondition(Enums.AreaObject.Plane);
        }

        /// <summary>
        /// Asks PlayerManager to check the plane area with the Luggage action folder.
        /// </summary>
        void LuggagePieceAction(Ring ring)
        {
            JalroRen.Player.PlayerManager.GetInstance().CallCheckArea(Enums.AreaObject.Plane, Enums.UIRingActionFolder.Luggage);
        }

        void FlightDeckPiece(Ring ring) {
            ring.HideInstant(null);

            var r = Instantiate(EntityManager.GetInstance().GetPrefab(Enums.Prefab.UIRing), ringholder.transform).GetComponent<Ring>();
            
            r.Init();
            // Each piece passes PlaneCondition, so its state follows PlayerManager's plane area
            // check.
            r.AddRingPiece(APUPieceAction, TextManager.GetStaticText("CONTEXT_MENU_APU"), Enums.RingIconType.APUTurnOn, PlaneCondition);
            r.AddRingPiece(WalkaroundPieceAction, TextManager.GetStaticText("CONTEXT_MENU_WALKAROUND"), Enums.RingIconType.Walkaround, PlaneCondition);
            r.AddRingPiece(FuelPieceAction, TextManager.GetStaticText("CONTEXT_MENU_FUEL"), Enums.RingIconType.FuelTask, PlaneCondition);
            r.AddRingPiece(EnginePieceAction, TextManager.GetStaticText("CONTEXT_MENU_ENGINE"), Enums.RingIconType.Engine, PlaneCondition);
            
            r.InitElements(); 
            r.SetPrevRing(ring);
            r.ShowRing(null, true);

            activeRing = r;
        }

        /// <summary>
        /// Each flight deck action asks PlayerManager to check the plane area with its own action
        /// folder.
        /// </summary>
        void APUPieceAction(Ring ring)
        {
            JalroRen.Player.PlayerManager.GetInstance().CallCheckArea(Enums.AreaObject.Plane, Enums.UIRingActionFolder.APU);
        }

        void WalkaroundPieceAction(Ring ring)
        {
            JalroRen.Player.PlayerManager.GetInstance().CallCheckArea(Enums.AreaObject.Plane, Enums.UIRingActionFolder.Walkaround);
        }

        void FuelPieceAction(Ring ring)
        {
            JalroRen.Player.PlayerManager.GetInstance().CallCheckArea(Enums.AreaObject.Plane, Enums.UIRingActionFolder.Fuel);
        }

        void EnginePieceAction(Ring ring)
        {
            JalroRen.Player.PlayerManager.GetInstance().CallCheckArea(Enums.AreaObject.Plane, Enums.UIRingActionFolder.Engine);
        }

        #endregion

        /// <summary>
        /// Creates a Radial Menu and populates it with content based on the condition given.
        /// </summary>
        /// <param name="condition">The condition for which the Ring Menu still displays, if blank is a default action</param>
        public Ring CreateRing(Delegates.RingCondition condition)
        {
            // Unlike the parameterless overload, this one takes over no input, ignores the pause
            // flag and adds no per-frame check. A previous ring is only hidden, not destroyed.
            if (activeRing != null)
            {
                activeRing.HideInstant(null);
            }

            var r = Instantiate(EntityManager.GetInstance().GetPrefab(Enums.Prefab.UIRing), ringholder.transform).GetComponent<Ring>();
            
            r.Init();
            // The caller adds pieces to the returned ring afterwards; activeRing already points to
            // it.
            r.SetCondition(condition);
            activeRing = r;

            return r;
        }

        public Ring CreateEmptyRing()
        {
            // Not assigned to activeRing; callers use SetActiveRing for that.
            return Instantiate(EntityManager.GetInstance().GetPrefab(Enums.Prefab.UIRing), ringholder.transform).GetComponent<Ring>();
        }

        public void SetActiveRing(Ring ring)
        {
            activeRing = ring;
        }

        public void StartTime()
        {
            // Starts the score system's timer, which the challenge screens read through
            // GetTimeLeft.
            ScoreSystem.Instance.StartTime();
        }

        /// <summary>
        /// Assigned in Initialize, so the last UIManager to wake overwrites it.
        /// </summary>
        public static UIManager Instance;
    }
}
