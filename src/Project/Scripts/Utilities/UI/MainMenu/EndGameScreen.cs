/*
 * Shows the end-of-game results panel with play time, gained, lost and total score and the stored
 * best, and wires its two buttons to leave for the main menu. In multiplayer only the server
 * gathers the values and broadcasts them, and clients open the panel from that message; in single
 * player the panel opens directly. The broadcast handler is registered only while the component is
 * enabled, and button listeners are removed on disable.
 */
namespace JalroRen.UI
{
  using JalroRen.Scenarios;
  using System;
  using FishNet;
  using FishNet.Broadcast;
  using FishNet.Connection;
  using FishNet.Managing;
  using FishNet.Object;
  using FishNet.Object.Synchronizing;
  using TMPro;
  using UnityEngine;
  using UnityEngine.UI;

  public class EndGameScreen : MonoBehaviour
  {
    /// <summary>
    /// Carries the server's own clock readings and scores so every client shows the same numbers.
    /// </summary>
    public struct EndGameScreenMessage : IBroadcast
    {
      public float StartTime;
      public float RealTimeSinceStartup;
      public int Score;
      public int GainedScore;
      public int LostScore;
    }

    [Header("TextFields: "), SerializeField]
    private TextMeshProUGUI gameTimeText;

    [SerializeField]
    private TextMeshProUGUI scoreGainedText;

    [SerializeField]
    private TextMeshProUGUI scoreLostText;

    [SerializeField]
    private TextMeshProUGUI totalScoreText;

    [SerializeField]
    private TextMeshProUGUI highestScoreText;

    [Header("Buttons: "), SerializeField]
    private Button menuButton;

    [SerializeField]
    private Button scenarioButton;

    [Header("Panels: "), SerializeField]
    private UIPanel uiPanel;

    private void OnEnable()
    {
      InstanceFinder.ClientManager.RegisterBroadcast<EndGameScreenMessage>(ClientOpen);
    }

    private void OnDisable()
    {
      RemoveListeners();
      InstanceFinder.ClientManager.UnregisterBroadcast<EndGameScreenMessage>(ClientOpen);
    }

    public void Open(float startTime)
    {
      if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
      {
        // Clients stop here and open the panel only when the server's broadcast arrives.
        if (!InstanceFinder.IsServer) return;
        ScoreSystem scoreSystem = ScoreSystem.Instance;
        // Both times come from the server's clock, so the duration stays correct on clients whose
        // own startup time differs.
        ServerSyncData(new EndGameScreenMessage
        {
          StartTime = startTime,
          RealTimeSinceStartup = Time.realtimeSinceStartup,
          Score = scoreSystem.GetScore(),
          GainedScore = scoreSystem.GetGainedScore(),
          LostScore = scoreSystem.GetLostedScore(),
        });
      }
      else
      {
        ScoreSystem scoreSystem = ScoreSystem.Instance;
        OpenInternal(startTime, Time.realtimeSinceStartup, scoreSystem.GetScore(), scoreSystem.GetGainedScore(), scoreSystem.GetLostedScore());
      }
    }

    private void OpenInternal(float startTime, float realTimeSinceStartup, int score, int gainedScore, int lostScore)
    {
      uiPanel.Open();

      // The best score is stored per scenario and airport type under their concatenated key; with
      // no entry it reads 0, so a score of 0 or below is never saved and 0 is shown as the best.
      int highestScore = PlayerPrefs.GetInt(ScenarioSystem.GetScenarioName() + ScenarioSystem.GetInstance().GetAirportSceneReferences().GetAirportType(), 0);
      int newScore = score;
      if (highestScore < newScore)
      {
        // Saving goes through ScoreSystem, and the displayed best becomes the new score at once.
        ScoreSystem.Instance.SaveScore(ScenarioSystem.GetScenarioName(), ScenarioSystem.GetInstance().GetAirportSceneReferences().GetAirportType());
        highestScore = newScore;
      }

      // For example, a start at 100 s and an end at 3761.5 s give 3661.5 s, shown as 01:01:01; hh
      // holds only the hours part, so runs of a day or more lose the days.
      TimeSpan timeInGame = TimeSpan.FromSeconds(realTimeSinceStartup - startTime);
      this.gameTimeText.text = timeInGame.ToString(@"hh\:mm\:ss");
      this.scoreGainedText.text = gainedScore.ToString();
      this.scoreLostText.text = lostScore.ToString();
      this.totalScoreText.text = newScore.ToString();
      this.highestScoreText.text = highestScore.ToString();

      AddListeners();
    }

    private void AddListeners()
    {
      menuButton.onClick.AddListener(GoMenu);
      scenarioButton.onClick.AddListener(GoScenarioPanel);
    }

    private void RemoveListeners()
    {
      menuButton.onClick.RemoveListener(GoMenu);
      scenarioButton.onClick.RemoveListener(GoScenarioPanel);
    }

    private void GoMenu()
    {
      PauseMenu.ExitToMainMenu();
    }

    private void GoScenarioPanel()
    {
      // Chooses scenario selection as the panel the menu opens with after the scene change.
      ScenesManager.Instance.SetPanelToLoadOnStart(Enums.MenuPanelInstance.ScenarioSelection);
      PauseMenu.ExitToMainMenu();
    }

    [Server]
    private void ServerSyncData(EndGameScreenMessage message)
    {
      InstanceFinder.ServerManager.Broadcast(message);
    }
    
    [Client]
    private void ClientOpen(EndGameScreenMessage message)
    {
      OpenInternal(message.StartTime, message.RealTimeSinceStartup, message.Score, message.GainedScore, message.LostScore);
    }
  }
}
