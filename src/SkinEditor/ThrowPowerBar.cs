/*
 * A single-instance slider bar that hides itself in Awake. It is shown, hidden and filled through
 * the static instance.
 */
using UnityEngine;
using UnityEngine.UI;

public class ThrowPowerBar : MonoBehaviour
{
    private static ThrowPowerBar instance;
    private Slider slider;
    private GameObject obj;
    
    public static ThrowPowerBar GetInstance()
    {
        return instance;
    }

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            // Only the first instance is kept. Later copies are destroyed.
            Destroy(gameObject);
        }

        obj = gameObject;
        slider = GetComponent<Slider>();

        // Starts hidden, so Show must be called before the bar is visible.
        gameObject.SetActive(false);
    }

    public void Show()
    {
        obj.SetActive(true);
    }

    public void Hide()
    {
        obj.SetActive(false);
    }

    public void UpdateValue(float value)
    {
        // Slider clamps the value to its min and max.
        slider.value = value;
    }
}
