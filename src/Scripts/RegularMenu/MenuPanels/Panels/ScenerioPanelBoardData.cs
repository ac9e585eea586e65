/*
 * Runs the briefing and leaderboard tabs of the scenario panel. Awake wires the two header buttons
 * and subscribes to the panel's scenario-change event; each change either hides the briefing
 * title, description and weather frame when the scenario is null, or fills them with the
 * translated name and description, a date and time line and the weather preview sprite. Choosing a
 * tab shows its content, hides the other and recolors both headers.
 */
using TMPro;
using UnityEngine;
using ToggleState = BasicToggle.ToggleState;
using UnityEngine.UI;

public class ScenerioPanelBoardData : MonoBehaviour
{
    [SerializeField] private ScenerioPanel scenerioPanel;
    [SerializeField] private BasicToggle briefingToggle;
    [SerializeField] private BasicToggle leaderboardToggle;
    [SerializeField] private ScenarioPanelBoardButton briefingButton;
    [SerializeField] private ScenarioPanelBoardButton leaderboardButton;
    [SerializeField] private GameObject briefing;
    [SerializeField] private GameObject leaderboard;
    [SerializeField] private TextMeshProUGUI briefingTitle;
    [SerializeField] private TextMeshProUGUI briefingDescription;
    [SerializeField] private Image scenarioWeatherImage;
    [SerializeField] private TextMeshProUGUI scenarioTimeData;


    private void Awake()
    {
        // Plain assignment replaces any OnClicked handler set earlier on these buttons.
        briefingButton.OnClicked = SelectBriefing;
        leaderboardButton.OnClicked = SelectLeaderboard;

        scenerioPanel.CurrentScenerioChanged += OnCurrentScenerioChanged;
    }

    private void OnCurrentScenerioChanged(ScenarioToggle newScenerio)
    {
        if (newScenerio == null)
        {
            briefingTitle.gameObject.SetActive(false);
            briefingDescription.gameObject.SetActive(false);
            // The image's parent is toggled, so the whole weather frame hides along with it.
            scenarioWeatherImage.transform.parent.gameObject.SetActive(false);
            return;
        }

        briefingTitle.gameObject.SetActive(true);
        briefingDescription.gameObject.SetActive(true);
        scenarioWeatherImage.transform.parent.gameObject.SetActive(true);

        briefingTitle.text = newScenerio.Data.GetNameTranslation();
        string descriptionText = newScenerio.Data.GetDescriptionTranslation();
        briefingDescription.text = descriptionText;
        // Date D and time T are shown as D | T.
        scenarioTimeData.text = newScenerio.Data.Date + " | " + newScenerio.Data.Time;
        scenarioWeatherImage.sprite = newScenerio.Data.WeatherPreview;
    }

    public void SelectBriefing()
    {
        OnBriefingToggleChanged(true);
    }

    public void SelectLeaderboard()
    {
        OnLeaderboardToggleChanged(true);
    }

    /// <summary>
    /// A false value does nothing; on true the briefing is redrawn from the panel's current
    /// SelectedScenerio, when there is one, so it reflects the latest choice.
    /// </summary>
    public void OnBriefingToggleChanged(bool value)
    {
        if (value)
        {
            briefing.gameObject.SetActive(true);
            briefingButton.SetColor(ToggleState.selected);
            leaderboard.gameObject.SetActive(false);
            leaderboardButton.SetColor(ToggleState.neutral);
            if (scenerioPanel.SelectedScenerio != null)
            {
                OnCurrentScenerioChanged(scenerioPanel.SelectedScenerio);
            }
        }
    }

    public void OnLeaderboardToggleChanged(bool value)
    {
        if (value)
        {
            leaderboard.gameObject.SetActive(true);
            leaderboardButton.SetColor(ToggleState.selected);
            briefing.gameObject.SetActive(false);
            briefingButton.SetColor(ToggleState.neutral);
        }
    }
}
