/*
 * Writes strings, ints or floats to a TextMeshProUGUI, using the serialized reference or else the
 * one on the same GameObject.
 */
using UnityEngine;
using TMPro;

public class TextSetter : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI textMeshPro;

    private void Awake()
    {
        if (!textMeshPro)
        {
            GetTextMeshPro();
        }
    }

    public void SetText(string text)
    {
        // Resolves the reference on every call, so this works even before Awake has run.
        GetTextMeshPro();
        textMeshPro.text = text;
    }

    public void SetText(int text)
    {
        GetTextMeshPro();
        textMeshPro.text = text.ToString();
    }

    public void SetText(float text)
    {
        GetTextMeshPro();
        textMeshPro.text = text.ToString();
    }

    private void GetTextMeshPro()
    {
        if (textMeshPro == null)
            textMeshPro = GetComponent<TextMeshProUGUI>();
    }
}
