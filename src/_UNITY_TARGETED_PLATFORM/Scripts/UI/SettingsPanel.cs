/*
 * Settings menu panel that will not close while its settings have unsaved changes. Init and Open
 * subscribe input actions that cycle categories, restore defaults and apply. Deinit asks
 * settingsUI whether anything changed. If so, it opens a confirmation panel with Yes (revert), No
 * (stay) and Apply choices, and those shortcuts are unsubscribed. While that panel is active,
 * Close and Deinit do nothing. currentCategory and lastSelectedObj are shared between category
 * selection and the confirmation flow.
 */
using JalroRen.Settings;
using JalroRen.UI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class SettingsPanel : MainMenuPanel
{

    [SerializeField] private JalroRen.UI.OptionsLayout mainCategories;
    /// <summary>
    /// One button per category, indexed by currentCategory when the default shortcut fires.
    /// </summary>
    [SerializeField] private Button[] defaultButtons;
    [SerializeField] private Button applyButton;

    /// <summary>
    /// When true, backButton is registered with UIPanelsManager on enable and unregistered on
    /// disable.
    /// </summary>
    [SerializeField] private bool addBackToRegister;

    [SerializeField] private SettingsUI settingsUI;
    [SerializeField] private Transform confirmationPanel;
    [SerializeField] private Button confirmPanelButtonYes;
    [SerializeField] private Button confirmPanelButtonNo;
    [SerializeField] private Button confirmPanelButtonApply;

    [SerializeField] private JalroRen.UI.OptionsLayout optionsPanel;
    [SerializeField] private SpriteSwapToggle videoSettingsButton;

    /// <summary>
    /// Selection captured when the confirmation panel opens, restored if the user picks No.
    /// </summary>
    private GameObject lastSelectedObj;

    private int currentCategory = 0;
    /// <summary>
    /// Close and Deinit check this so the panel cannot close behind an open confirmation prompt.
    /// </summary>
    public bool IsConfirmationPanelOpened => confirmationPanel.gameObject.activeSelf;

    private void Awake()
    {
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        if (addBackToRegister)
        {
            UIPanelsManager.RegisterCloseBtn(backButton);
        }
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        if (addBackToRegister)
        {
            UIPanelsManager.UnregisterCloseBtn(backButton);
        }

        // CloseSettings is only called when a manager instance exists.
        if (UIPanelsManager.Instance != null)
        {
            UIPanelsManager.Instance.CloseSettings();
        }
    }

    public override void Deinit()
    {
        // Pending changes turn a close request into a prompt. Without changes, a prompt that is
        // still open blocks the close.
        if (settingsUI.HasChanges())
        {
            ShowConfirmPanel();
        }
        else
        {
            if (!IsConfirmationPanelOpened)
            {
                base.Deinit();
                RemoveInput();
            }
        }
    }

    public override void Init()
    {

        base.Init();

        // With mouse input the selection is cleared, so no button starts highlighted.
        if (TMP_Integration.GetCurrentInputController() == InputController.Mouse)
        {
            EventSystem.current.SetSelectedGameObject(null);
        }

        AddInput();
        // Every Init starts on the first category, while Open keeps whichever category was
        // showing.
        SelectCategory(0);
    }

    internal override void Open()
    {
        base.Open();
        AddInput();
    }

    internal override void Close()
    {
        if (!IsConfirmationPanelOpened)
        {
            base.Close();
            RemoveInput();
        }
    }

    private void AddInput()
    {
        var inputManager = InputManager.GetInstance();
        inputManager.AddPerformed(Enums.Input.UiLeftCategory, SelectPreviousCategory);
        inputManager.AddPerformed(Enums.Input.UiRightCategory, SelectNextCategory);
        inputManager.AddPerformed(Enums.Input.UiSettingsDefault, Default);
        inputManager.AddPerformed(Enums.Input.UiSettingsApply, Apply);
    }

    private void RemoveInput()
    {
        var inputManager = InputManager.GetInstance();
        inputManager.RemovePerformed(Enums.Input.UiLeftCategory, SelectPreviousCategory);
        inputManager.RemovePerformed(Enums.Input.UiRightCategory, SelectNextCategory);
        inputManager.RemovePerformed(Enums.Input.UiSettingsDefault, Default);
        inputManager.RemovePerformed(Enums.Input.UiSettingsApply, Apply);
    }

    private void SelectCategory(int value)
    {
        settingsUI.CloseDropdowns();

        currentCategory = Mathf.Clamp(value, 0, mainCategories.OptionsCount);
        mainCategories.SetValue(currentCategory);
        mainCategories.InvokeCurrentButton();
    }

    private void SelectNextCategory(UnityEngine.InputSystem.InputAction.CallbackContext ctx)
    {
        // Wraps forward: with 3 categories, index 2 gives 3, which becomes 0.
        int newIndex = mainCategories.Value + 1;
        if (newIndex >= mainCategories.OptionsCount)
        {
            newIndex = 0;
        }

        SelectCategory(newIndex);
    }

    private void SelectPreviousCategory(UnityEngine.InputSystem.InputAction.CallbackContext ctx)
    {
        // Wraps backward: with 3 categories, index 0 gives -1, which becomes 2.
        int newIndex = mainCategories.Value - 1;
        if (newIndex < 0)
        {
            newIndex = mainCategories.OptionsCount - 1;
        }

        SelectCategory(newIndex);
    }

    private void Default(UnityEngine.InputSystem.InputAction.CallbackContext ctx)
    {
        // Same effect as clicking the current category's default button.
        defaultButtons[currentCategory].onClick.Invoke();
    }

    private void Apply(UnityEngine.InputSystem.InputAction.CallbackContext ctx)
    {
        applyButton.onClick.Invoke();
    }

    private void ShowConfirmPanel()
    {
        settingsUI.CloseDropdowns();
        // Saved before focus moves to the Yes button.
        lastSelectedObj = EventSystem.current.lastSelectedGameObject;

        confirmationPanel.gameObject.SetActive(true);
        EventSystem.current.SetSelectedGameObject(confirmPanelButtonYes.gameObject);

        // Listeners are added on each show and removed in CloseConfirmPanel, so repeated prompts
        // do not stack handlers.
        confirmPanelButtonYes.onClick.AddListener(CofirmPanelClickYes);
        confirmPanelButtonNo.onClick.AddListener(ConfirmPanelClickNo);
        confirmPanelButtonApply.onClick.AddListener(ConfirmPanelClickApply);

        // Shortcuts are detached so category switching, defaults and apply cannot act behind the
        // prompt.
        RemoveInput();
    }

    private void CloseConfirmPanel()
    {
        confirmationPanel.gameObject.SetActive(false);

        confirmPanelButtonYes.onClick.RemoveListener(CofirmPanelClickYes);
        confirmPanelButtonNo.onClick.RemoveListener(ConfirmPanelClickNo);
        confirmPanelButtonApply.onClick.RemoveListener(ConfirmPanelClickApply);

    }

    public void CofirmPanelClickYes()
    {
        // Closed first, so the IsConfirmationPanelOpened check in Deinit passes once HasChanges
        // reports nothing pending.
        CloseConfirmPanel();

        settingsUI.Revert();
        Deinit();
    }

    public void ConfirmPanelClickNo()
    {
        CloseConfirmPanel();

        // The panel stays open, and focus and shortcuts return to where they were.
        EventSystem.current.SetSelectedGameObject(lastSelectedObj);
        AddInput();
    }

    public void ConfirmPanelClickApply()
    {
        CloseConfirmPanel();

        // Changes are applied before Deinit runs its HasChanges check.
        settingsUI.Apply();
        Deinit();
    }
}
