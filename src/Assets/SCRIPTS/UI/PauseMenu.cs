/*
 * Pause menu that shows the scenario name and wires the replay-tutorial button. The button is kept
 * in a static field while the menu is enabled, so static callers can reach it.
 */
using JalroRen.Scenarios;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace JalroRen.UI
{
	public class PauseMenu : MonoBehaviour
	{
		[SerializeField] private Button replayTutorialButton;

		[SerializeField] private TextMeshProUGUI scenarioNameText;
		private static Button m_replayTutorialButton;

		private void OnEnable()
		{
			scenarioNameText.text = ScenarioSystem.GetScenariuoNameTranslation();
			m_replayTutorialButton = replayTutorialButton;
			AddListeners();
		}

		private void OnDisable()
		{
			RemoveListeners();
			// Once this is null, TryToggleReplayTutorialButton does nothing while the menu is
			// disabled.
			m_replayTutorialButton = null;
		}

		public static void ExitToMainMenu()
		{
			// In multiplayer the lobby is left instead of loading the main menu directly.
			if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
			{
				LobbyManager.Instance.LeaveLobby();
			}
			else
			{
				ScenesManager.Instance.MoveToMainMenu();
			}
		}

		internal static void TryToggleReplayTutorialButton(bool state)
		{
			if(m_replayTutorialButton)
			{
				var m_state = state;
				// When the tutorial flag is unset, the button is hidden and non-interactable
				// whatever state was requested.
				if(!FlagsManager.GetFlag(FlagName.Tutorial))
				{
					m_state = false;
				}
				m_replayTutorialButton.gameObject.SetActive(m_state);
				m_replayTutorialButton.interactable = m_state;
			}
		}

		private void AddListeners()
		{
			m_replayTutorialButton.onClick.AddListener(Replay);
		}

		private void RemoveListeners()
		{
			m_replayTutorialButton.onClick.RemoveListener(Replay);
		}

		private void Replay()
		{
			UIManager.Instance.Replay();
		}
	}
}
