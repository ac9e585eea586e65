/*
 * Pairs a slider with a text label and a fill object so they are enabled and disabled together.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SliderWithText : MonoBehaviour
{
    [SerializeField] private Slider slider;
    [SerializeField] private GameObject fill;
    [SerializeField] private TextMeshProUGUI text;

    public bool IsActive => slider.interactable;
    public float Value
    {
        get => slider.value;
        set
        {
            // Sets the slider without firing its change event, then shows the raw ToString of the
            // value.
            slider.SetValueWithoutNotify(value);
            SetText(value.ToString());
        }
    } 

    public void SetText(string content)
    {
        text.SetText(content);
    }

    /// <summary>
    /// Turning off interactivity also hides the label and fill; IsActive reports only the slider's
    /// interactable state.
    /// </summary>
    public void SetActive(bool value)
    {
        slider.interactable=value;
        text.gameObject.SetActive(value);
        fill.SetActive(value);
    }

    public void SetMinValue(float value)
    {
        slider.minValue = value;
    }
}
