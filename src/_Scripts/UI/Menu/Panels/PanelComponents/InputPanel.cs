/*
 * Confirmation panel whose yes button wraps the input field's text in InputData, passes it to the
 * callback set by InitYesButton, then hides the panel.
 */
using System;
using TMPro;
using UnityEngine;

public class InputPanel : ConfirmationPanel
{
    [SerializeField] TMP_InputField inputField;
    System.Action<InputData> yesAction;

    public struct InputData 
    {
        public string First;
    }

    public override void Init(object yesObject = null)
    {
        base.Init();
        // Clears the base yes listeners so only YesAction runs; InitYesButton must set a callback
        // before yes is clicked.
        yesButton.onClick.RemoveAllListeners();
        yesButton.onClick.AddListener(YesAction);
    }
    public void InitYesButton(Action<InputData> action, string text = "")
    {
        yesAction = action;
        if (text.Length > 0)
        {
            yesButton.GetComponentInChildren<TextMeshProUGUI>().text = text;
        }
    }
    void YesAction()
    {
        InputData data;
        data.First = inputField.text;
        yesAction(data);
        Hide();
    }
}
