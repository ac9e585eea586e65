/*
 * Shows one scenario as a row in the scenario list and relays its BasicToggle events. Init fills
 * in the translated name, shows each weather icon only when its sprite is set, and shows the steam
 * image for workshop scenarios; Clicked and Selected fire with this row only when the toggle
 * reports true.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ScenarioToggle : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI scenarioNameText;
    [SerializeField] private Image weatherIcon;
    [SerializeField] private Image extraWeatherImage;
    [SerializeField] private Image steamImage;
    [field: SerializeField] public BasicToggle BasicToggle { get; set; }
    public ScenerioData Data { get; private set; }

    /// <summary>
    /// Both events start with an empty delegate, so they can be raised with no subscribers.
    /// </summary>
    public event Action<ScenarioToggle> Clicked = delegate { };
    public event Action<ScenarioToggle> Selected = delegate { };

    private void Awake()
    {
        BasicToggle.ToggleClicked += OnToggleClicked;
        BasicToggle.ToggleSelected += OnToggleSelected;
    }

    public void Init(ScenerioData data)
    {
        Data = data;

        scenarioNameText.text = data.GetNameTranslation();

        // Unity's object bool test is false for a missing sprite, which hides the image instead of
        // showing an empty one.
        if (data.WeatherIcon)
        {
            weatherIcon.sprite = data.WeatherIcon;
            weatherIcon.gameObject.SetActive(true);
        }
        else
        {
            weatherIcon.gameObject.SetActive(false);
        }

        if (data.ExtraWeatherIcon)
        {
            extraWeatherImage.sprite = data.ExtraWeatherIcon;
            extraWeatherImage.gameObject.SetActive(true);
        }
        else
        {
            extraWeatherImage.gameObject.SetActive(false);
        }

        steamImage.gameObject.SetActive(data.WorkShop);
    }

    private void OnToggleClicked(bool value)
    {
        if (value)
        {
            Clicked?.Invoke(this);
        }
    }

    private void OnToggleSelected(bool value)
    {
        if (value)
        {
            Selected?.Invoke(this);
        }
    }
}
