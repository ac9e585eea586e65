/*
 * Holds confirm and decline buttons, and hides the prompt by making its canvas group invisible and
 * non-interactive.
 */
using UnityEngine;
using UnityEngine.UI;

public class ConfirmationPrompt : MonoBehaviour
{
    public Button confirm;
    public Button decline;
    public CanvasGroup group;

    public void Hide()
    {
        group.alpha = 0;
        group.interactable = false;
        group.blocksRaycasts = false;
    }
}
