using System;
using System.Collections.Generic;
using JalroRen.ComponentTags;
using UnityEngine;
using UnityEngine.UI;
using JalroRen.Scenarios;
using JalroRen.Player;
using FMODUnity;

namespace JalroRen.UI
{
    public class UIPanelsManager : MonoBehaviour
    {
        [SerializeField]
        private UIPanel panelActivatedOnEscape;
        [SerializeField]
        private SettingsPanel settingsPanel;

        /// <summary>
        /// These lists are static, so panels from any UIPanel share them; Awake replaces them so a
        /// new manager starts empty.
        /// </summary>
        private static List<Button> closeableButtons = new List<Button>();
        private static UIPanel lastclosedPanel;
        private static Dictionary<Type, List<UIPanel>> panelsByTags = new Dictionary<Type, List<UIPanel>>();

        public enum InputType
        {
            Disabled,
            Panel,
            Player,
            Vehicle,
            LastOperated
        }

        public static Action<bool> cursorStateChange;
        public static Action<InputType> inputStateChange;
        public static UIPanelsManager Instance;

        private void Awake()
        {
            Instance = this;
            closeableButtons = new List<Button>();
            panelsByTags = new Dictionary<Type, List<UIPanel>>();
        }

        // Esc of the player's own input (its Player map stays on under the pause's "None" map, so Esc also closes the pause)
        private UnityEngine.InputSystem.InputAction escape;

        /// <summary>
        /// FindAction with true throws if the action is missing, so the player's input asset must
        /// define Player/Escape before this enables.
        /// </summary>
        private void OnEnable() { escape = PlayerManager.GetInstance().GetPlayerInput().actions.FindAction("Player/Escape", true); escape.performed += Escape; }

        private void OnDisable() { escape.performed -= Escape; }

        private void Escape(UnityEngine.InputSystem.InputAction.CallbackContext context) { OnEscape(); }

        public void OnEscape()
        {
            // Escape closes the most recently registered close button first, so panels close in
            // reverse order of first opening.
            if (HaveOpenedPanels())
            {
                Button b = closeableButtons[closeableButtons.Count - 1];
                // The escape panel is closed through ToggleEscapePanel so the settings and
                // scenario guards still apply.
                if (panelActivatedOnEscape != null && b == panelActivatedOnEscape.GetCloseButton())
                {
                    ToggleEscapePanel(false);
                    return;
                }
                // The button is removed before its click runs, so the panel's own
                // UnregisterCloseBtn finds nothing and the stack shrinks even if the handler does
                // not close anything.
                closeableButtons.RemoveAt(closeableButtons.Count - 1);
                b.onClick.Invoke();
            }
            else
            {
                // With nothing else open, Esc opens the escape panel, removing any radial menu at
                // once first.
                if(panelActivatedOnEscape != null && !panelActivatedOnEscape.IsOpen)
                {
                    UIManager.Instance.DestroyRing(true);
                    ToggleEscapePanel(true);
                }
            }
        }

        /// <summary>
        /// Returns true if one of the panels is opened
        /// </summary>
        /// <returns></returns>
        public static bool HaveOpenedPanels()
        {
            return closeableButtons.Count > 0;
        }

        public static bool HaveOpenedPausingPanel
        {
            get
            {
                // A key exists only while at least one tagged panel is registered, because emptied
                // lists are removed on unregister.
                return panelsByTags.ContainsKey(typeof(PausingPanelTag));
            }
        }

        /// <summary>
        /// Adds button to panels that can be closed by pressing ESC
        /// </summary>
        /// <param name="btn"></param>
        public static void RegisterCloseBtn(Button btn)
        {
            // Duplicates are ignored, so a button keeps its first position in the stack when its
            // panel opens again.
            if (!ContainCloseBtn(btn))
            {
                closeableButtons.Add(btn);
            }
        }

        /// <summary>
        /// Removes button from panels that can be closed by pressing ESC
        /// </summary>
        /// <param name="btn"></param>
        public static void UnregisterCloseBtn(Button btn)
        {
            closeableButtons.Remove(btn);
        }

        /// <summary>
        /// Check if the button is in the collection
        /// </summary>
        /// <param name="btn"></param>
        /// <returns></returns>
        public static bool ContainCloseBtn(Button btn)
        {
            return closeableButtons.Contains(btn);
        }

        /// <summary>
		/// Function restoring the execution and interactive of the last closed plane
		/// </summary>
        public static void ShowLastClosedPanel()
        {
            lastclosedPanel.Open();
        }

        /// <summary>
        /// Function that retrieves and remembers the last closed plane
        /// </summary>
        /// <param name="panel">Panel that was closed later</param>
        public static void SetLastClosedPanel(UIPanel panel)
        {
            lastclosedPanel = panel;
        }

        /// <summary>
        /// Registers the panle that have tags
        /// </summary>
        /// <param name="panel"></param>
        public static void RegisterPanelByTag(UIPanel panel)
        {
            // A panel with no tags registers nothing and triggers no state change.
            for (int i = 0; i < panel.Tags.Length; i++)
            {
                var type = panel.Tags[i].GetType();
                if (panelsByTags.ContainsKey(type))
                {
                    panelsByTags[type].Add(panel);
                }
                else
                {
                    panelsByTags.Add(type, new List<UIPanel> { panel });
                }

                // The handler runs once per tag; tag types it does not recognise are ignored.
                PanelsByTagChanged(type);
            }
        }

        /// <summary>
        /// Unregisters the panle that have tags
        /// </summary>
        /// <param name="panel"></param>
        public static void UnregisterPanelByTag(UIPanel panel)
        {
            for (int i = 0; i < panel.Tags.Length; i++)
            {
                var type = panel.Tags[i].GetType();
                if (panelsByTags.ContainsKey(type))
                {
                    panelsByTags[type].Remove(panel);
                    if (panelsByTags[type].Count == 0)
                    {
                        panelsByTags.Remove(type);
                    }
                }
                // Called even when the type was not registered, which reapplies the closed state,
                // for example a time scale of 1.
                PanelsByTagChanged(type);
            }
        }

        /// <summary>
        /// Called when the panel registers or unregisters
        /// </summary>
        /// <param name="panelType"></param>
        private static void PanelsByTagChanged(Type panelType)
        {
            // Time scale is 0 while any pausing panel is registered, and always 1 in multiplayer.
            if (panelType == typeof(PausingPanelTag))
            {
                // In multiplayer the game should not pause
                if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
                {
                    Time.timeScale = 1.0f;
                    CommonFunctions.exposureFixChange(ExposureMode.FixedOrMayBeFixedLater);
                    return;
                }

                if (panelsByTags.ContainsKey(panelType))
                {
                    Time.timeScale = 0;
                    CommonFunctions.exposureFixChange(ExposureMode.UsePhysicalCamera);
                }
                else
                {
                    Time.timeScale = 1.0f;
                    CommonFunctions.exposureFixChange(ExposureMode.FixedOrMayBeFixedLater);
                }

                return;
            }

            if (panelType == typeof(CursorControllerPanelTag))
            {
                if (panelsByTags.ContainsKey(panelType))
                {
                    // Invoked without a null check, so something must subscribe before any
                    // cursor-tagged panel opens or closes.
                    cursorStateChange(false);
                }
                else
                {
                    cursorStateChange(true);
                }

                return;
            }

            if (panelType == typeof(CrosshairTogglePanelTag))
            {
                if (panelsByTags.ContainsKey(panelType))
                {
                    UIManager.Instance.ToggleCrosshair(false);
                }
                else
                {
                    UIManager.Instance.ToggleCrosshair(true);
                }
                return;
            }

            if (panelType == typeof(PauseMenuTag))
            {
                if (panelsByTags.ContainsKey(panelType))
                {
                    PlayerManager.GetInstance().DisableStarterInputsMovement(true);
                    UIManager.Instance.SetGamePaused(true);
                    // The "None" map stops gameplay controls; Esc still works through the player's
                    // own Escape action.
                    InputManager.GetInstance().SwitchControlsMap("None");
                    RuntimeManager.PauseAllEvents(true);
                    PauseMenu.TryToggleReplayTutorialButton(true);
                }
                else
                {
                    PlayerManager.GetInstance().DisableStarterInputsMovement(false);
                    UIManager.Instance.SetGamePaused(false);

                    // If moved to the tablet while this panel was  opened, the controls lock on exit and we  want to return to this starting position
                    if (!InputManager.GetInstance().InputBlocked)
                    {
                        InputManager.GetInstance().SwitchControlsMap(InputManager.GetInstance().LastControlsMap);
                    }

                    RuntimeManager.PauseAllEvents(false);
                    PauseMenu.TryToggleReplayTutorialButton(false);
                }

                return;
            }
        }

        /// <summary>
        /// Call action of all close buttons of red lines that can be closed by escape key
        /// </summary>
        public static void CloseAll()
        {
            // The list is cleared after every button has been invoked, whatever the handlers did
            // to it.
            for (int i = 0; i < closeableButtons.Count; i++)
            {
                closeableButtons[i].onClick.Invoke();
            }
            closeableButtons.Clear();
        }

        /// <summary>
        /// Opens the settings panel
        /// </summary>
        public void OpenSettings()
        {
            settingsPanel.Init();
            // The escape panel stays visible under settings but cannot be used until
            // CloseSettings.
            panelActivatedOnEscape.GetComponent<CanvasGroup>().interactable = false;
        }

        /// <summary>
        /// Closes the settings panel
        /// </summary>
        public void CloseSettings()
        {
            // if when closing this panel the confimrmation window is still opened it means the player wants to close the game 
            // and there's no need in enabling this panels controls
            if (!settingsPanel.IsConfirmationPanelOpened)
            {
                panelActivatedOnEscape.GetComponent<CanvasGroup>().interactable = true;
            }
        }

        /// <summary>
        /// Toggles the settings panel
        /// </summary>
        public void ToggleEscapePanel(bool state)
        {
            // this is to block escape panel action when settigs panel is opened
            if (settingsPanel.IsConfirmationPanelOpened || !ScenarioSystem.GetInstance().Initialized)
            {
                return;
            }

            if (state)
            {
                panelActivatedOnEscape.Open();
            }
            else
            {
                panelActivatedOnEscape.Close();
            }

        }
    }
}
