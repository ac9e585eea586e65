/*
 * Menu panel with two buttons, each of which opens an editor panel through MenuPanelManager and
 * then destroys this panel. Listeners are added in Awake after the base setup and removed in
 * OnDestroy after the base teardown.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ExtrasPanel : InstantiatedPanel
{
    [SerializeField] private Button scenarioEditorButton;
    [SerializeField] private Button skinManagerButton;

    protected override void Awake()
    {
        base.Awake();
        scenarioEditorButton.onClick.AddListener(OnScenarioEditorClicked);
        skinManagerButton.onClick.AddListener(OnSkinEditorClicked);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        scenarioEditorButton.onClick.RemoveListener(OnScenarioEditorClicked);
        skinManagerButton.onClick.RemoveListener(OnSkinEditorClicked);
    }

    public void OnScenarioEditorClicked()
    {
        MenuPanelManager.GetInstance().OpenNewPanel(Enums.MenuPanelPrefab.ScenarioEditor);
        // The new panel is opened before this one is destroyed.
        DestroyPanel();
    }

    public void OnSkinEditorClicked()
    {
        MenuPanelManager.GetInstance().OpenNewPanel(Enums.MenuPanelPrefab.SkinEditor);
        DestroyPanel();
    }
}
