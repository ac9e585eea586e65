/*
 * When its Button is clicked, plays the click sound and, unless the tutorial is None, loads the
 * scenario text line by line into ScenarioSystem before starting that tutorial. PlayHighlight only
 * plays the highlight sound.
 */
using JalroRen.Scenarios;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TutorialButton : MonoBehaviour
{
    [SerializeField] private TextAsset scenario;
    [SerializeField] private Enums.Tutorial tutorial;
    [SerializeField] private GameObject disabledImage;
    private void Awake()
    {
        GetComponent<Button>().onClick.AddListener(OnClick);
    }
    private void OnClick()
    {
        UIAudio.Instance.Click();

        if (tutorial == Enums.Tutorial.None) return;

        ScenarioSystem.ReadScenarioData(MainMenu.GetInstance().ReadScenerioData(scenario).ScenarioText.Split('\n'));
        ScenarioSystem.StartTutorialScenario(tutorial);
    }
    public void PlayHighlight()
    {
        UIAudio.Instance.Highlight();
    }
}
