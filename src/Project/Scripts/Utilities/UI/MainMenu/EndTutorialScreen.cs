/*
 * Opens the tutorial end panel and hooks up its buttons: one returns to the main menu with the
 * tutorials panel chosen to open, and the other asks UIManager to replay. Listeners are added on
 * Open and removed when the component is disabled.
 */
namespace JalroRen.UI
{
  using JalroRen.Scenarios;
  using TMPro;
  using UnityEngine;
  using UnityEngine.SceneManagement;
  using UnityEngine.UI;

  [RequireComponent(typeof(UIPanel))]
  public class EndTutorialScreen : MonoBehaviour
  {
    [SerializeField]
    private Button menuButton;

    [SerializeField]
    private Button replayButton;

    public void Open()
    {
      GetComponent<UIPanel>().Open();

      AddListeners();
    }

    private void OnDisable()
    {
      RemoveListeners();
    }

    private void AddListeners()
    {
      menuButton.onClick.AddListener(GoToTutorialsMenu);
      replayButton.onClick.AddListener(Replay);
    }

    private void RemoveListeners()
    {
      menuButton.onClick.RemoveListener(GoToTutorialsMenu);
      replayButton.onClick.RemoveListener(Replay);
    }

    private void GoToTutorialsMenu()
    {
      ScenesManager.Instance.SetPanelToLoadOnStart(Enums.MenuPanelInstance.Tutorials);
      PauseMenu.ExitToMainMenu();
    }

    private void Replay()
    {
      UIManager.Instance.Replay();
    }
  }
}
