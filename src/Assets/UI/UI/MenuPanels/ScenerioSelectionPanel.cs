/*
 * Lists one button per configured airport and passes each button the number of that airport's
 * scenarios whose challenge flag matches the linked ScenerioPanel. The buttons already under the
 * panel are collected once in Awake and reused. Each OnEnable hides every button, then initialises
 * the first N buttons for N airports and creates more when there are too few. In multiplayer the
 * back button closes the sub-panel branch instead of running Deinit.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ScenerioSelectionPanel : MainMenuPanel
{
    [SerializeField] private ScenerioPanel scenerioPanel;
    [SerializeField] private AirportSO[] airportsData;
    [SerializeField] private AirportButton airportButtonPrefab;
    private List<AirportButton> currentAirportButtons = new();
    private List<AirportButton> allAirportButtons;

    protected override void Awake()
    {
        base.Awake();
        allAirportButtons = new List<AirportButton>(GetComponentsInChildren<AirportButton>(true));
    }
    protected override void OnEnable()
    {
        base.OnEnable();
        allAirportButtons.ForEach(obj => obj.gameObject.SetActive(false));
        currentAirportButtons.ForEach(obj => obj.gameObject.SetActive(false));
        currentAirportButtons.Clear();
        for (int i = 0; i < airportsData.Length; i++)
        {
            if (i >= allAirportButtons.Count)
            {
                // New buttons go under the same parent as the previous one, so at least one
                // AirportButton must already exist in the hierarchy whenever more are needed.
                var instantiate = Instantiate(airportButtonPrefab, allAirportButtons[i - 1].transform.parent);
                allAirportButtons.Add(instantiate);
            }
            currentAirportButtons.Add(allAirportButtons[i]);
            allAirportButtons[i].Init(airportsData[i], GetChallengeCount(mainMenu.AirportSceneriosDic[airportsData[i].AirportType]), scenerioPanel);
        }
    }

    public override void Init()
    {
        base.Init();
        if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
        {
            backButton.onClick.RemoveAllListeners();
            backButton.onClick.AddListener(BackToMultiplayerLobby);
        }
    }
    public override void Deinit()
    {
        base.Deinit();
        if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
        {
            backButton.onClick.RemoveListener(BackToMultiplayerLobby);
        }
    }
    /// <summary>
    /// Uses the same challenge-flag match that ScenerioPanel.SetScenerios uses, so the count equals
    /// the number of toggles that panel will build.
    /// </summary>
    private int GetChallengeCount(List<ScenerioData> scenarios)
    {
        int result = 0;
        foreach (var item in scenarios)
        {
            if (item.GetChallenge() == scenerioPanel.GetChallenge())
            {
                result++;
            }
        }

        return result;
    }
    private void BackToMultiplayerLobby()
    {
        MenuPanelManager.GetInstance().CloseSubPanelBranch();
    }
}
