/*
 * Switches a TextMeshPro UI text on the same GameObject between two Inspector-set colors.
 */
using UnityEngine;
using TMPro;

public class TextMeshColor : MonoBehaviour {
    [SerializeField]
    private Color neutralColor;
    [SerializeField]
    private Color selectedColor;

    TextMeshProUGUI text;
    private void Awake() {
        // Select and Deselect use this cached component, so the GameObject needs a
        // TextMeshProUGUI.
        text = GetComponent<TextMeshProUGUI>();
    }

    public void Select() {
        text.color = selectedColor;
    }

    public void Deselect() {
        text.color = neutralColor;
    }
}
