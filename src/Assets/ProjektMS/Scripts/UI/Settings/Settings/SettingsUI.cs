/*
 * Coordinates a settings screen made of four panels: graphics, controls, gameplay and audio
 * volume. Each panel is driven through the same Init, Deinit, Apply, Revert and SetHasChanges
 * calls. Enabling the component initializes every panel and disabling it deinitializes them, so
 * each opening of the screen starts with cleared dirty flags. Apply commits every panel, writes
 * PlayerPrefs to disk once and asks the player manager to refresh, while Revert restores each
 * panel's last applied values. It also fills a shared title and description area with localized
 * text for the highlighted setting.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace JalroRen.Settings
{
    public class SettingsUI : MonoBehaviour
    {
        /// <summary>
        /// Single live instance; Awake keeps the first one and destroys the GameObject of any later
        /// copy.
        /// </summary>
        private static SettingsUI instance;

        [SerializeField] private Graphics.Common.GraphicsSettings graphicsSettings;
        [SerializeField] private ControlsSettings controlsSettings;
        [SerializeField] private GameplaySettingsUI gameplaySettingsUI;
        [SerializeField] private VCA vca;

        [SerializeField] private Image settingImage;
        [SerializeField] private TextMeshProUGUI settingTitle;
        [SerializeField] private TextMeshProUGUI settingDescription;

        [SerializeField] private string defaultSettingTitleTag;
        [SerializeField] private string defaultSettingDescriptionTag;

        [SerializeField] private CanvasGroup confirmationPrompt;

        public static SettingsUI GetInstance()
        {
            return instance;
        }
        

        public bool HasDescription { get; private set; }

        /// <summary>
        /// Checks the panels in a fixed order and stops at the first one with unsaved edits; it
        /// returns false only when none of the four report any.
        /// </summary>
        public bool HasChanges()
        {
            if(graphicsSettings.HasChanges())
                return true;

            if(controlsSettings.HasChanges())
                return true;

            if(gameplaySettingsUI.HasChanges())
                return true;

            if(vca.HasChanges())
                return true;

            return false;
        }

        private void Awake()
        {
            if(instance == null)
                instance = this;
            else
            {
                Destroy(gameObject);
                return;
            }

            // Starts with the default title and description, so the area shows text before any
            // setting is highlighted.
            RemoveDescription();
        }


        private void OnEnable()
        {
            InitSettings();
        }

        private void OnDisable()
        {
            DeinitSettings();
        }

        public void InitSettings()
        {
            graphicsSettings.Init();
            controlsSettings.Init();
            gameplaySettingsUI.Init();
            vca.Init();

            // Loading saved values must not count as an edit, so all dirty flags are cleared after
            // every panel has initialized.
            SetHasChanges(false);
        }

        public void DeinitSettings()
        {
            graphicsSettings.Deinit();
            controlsSettings.Deinit();
            gameplaySettingsUI.Deinit();
            vca.Deinit();
        
            SetHasChanges(false);
        }

        public void Apply()
        {
            graphicsSettings.Apply();
            // The restart prompt is raised as soon as graphics are applied; the other panels still
            // apply afterwards.
            if(graphicsSettings.RequireRestart)
                DisplayConfirmationPrompt();

            gameplaySettingsUI.Apply();
            controlsSettings.Apply();
            vca.Apply();

            // The panels only stage their values in PlayerPrefs; this single Save writes all of
            // them to disk together.
            PlayerPrefs.Save();

            // The refresh is skipped when no player manager instance exists.
            if(Player.PlayerManager.GetInstance() != null)
                Player.PlayerManager.GetInstance().UpdateSettings();
        
            SetHasChanges(false);
        }
        public void Revert()
        {
            graphicsSettings.Revert();
            gameplaySettingsUI.Revert();
            controlsSettings.Revert();
            vca.Revert();

            SetHasChanges(false);
        }

        public void SetDescription(string titleTag, string descriptionTag)
        {
            // Both arguments are text keys resolved through TextManager, not display strings.
            settingTitle.text = TextManager.GetStaticText(titleTag);
            settingDescription.text = TextManager.GetStaticText(descriptionTag); 
            HasDescription = true;
        }

        public void RemoveDescription()
        {
            settingTitle.text = TextManager.GetStaticText(defaultSettingTitleTag);
            settingDescription.text = TextManager.GetStaticText(defaultSettingDescriptionTag);
            HasDescription = false;
        }

        void DisplayConfirmationPrompt()
        {
            // Full alpha, interaction and raycast blocking make the prompt visible and clickable
            // and stop clicks from reaching the UI behind it; nothing in this class hides it
            // again.
            confirmationPrompt.alpha = 1f;
            confirmationPrompt.interactable = true;
            confirmationPrompt.blocksRaycasts = true;
        }

        void SetHasChanges(bool value)
        {
            graphicsSettings.SetHasChanges(value);
            controlsSettings.SetHasChanges(value);
            gameplaySettingsUI.SetHasChanges(value);
            vca.SetHasChanges(value);
        }

        /// <summary>
        /// Only three panels are asked to close dropdowns; the audio panel is not called.
        /// </summary>
        public void CloseDropdowns()
        {
            graphicsSettings.CloseDropdowns();
            gameplaySettingsUI.CloseDropdowns();
            controlsSettings.CloseDropdowns();
        }
    }
}
