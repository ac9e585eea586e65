/*
 * Runs a modal yes/no confirmation panel that destroys itself after either answer. The callbacks
 * set by InitYesButton and InitNoButton are read only when an answer is given, so they can be set
 * before or after Init. Init wires both buttons, moves the selection to the yes button, stores the
 * object that will later be passed to the yes callback, and registers the UI back input as a no
 * answer. Hide removes that back handler before destroying the panel.
 */
using JalroRen.UI;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;


public class ConfirmationPanel : Fade
{
    [SerializeField] private Button noButton;
    [SerializeField] protected Button yesButton;
    [SerializeField] private TextMeshProUGUI text;
    [SerializeField] private TextMeshProUGUI title;

    [SerializeField] private GameObject textHolder;

    private Action noAction;
    private Action<object> yesAction;

    private Action buttonAction;

    private object yesObject;
    public void SetText(string title)
    {
        text.text = title;
    }

    public void SetTitle(string title)
    {
        this.title.text = title;
    }

    public void CallNoAction()
    {
        NoAction();
    }

    public virtual void Init(object yesObject = null)
    {
        // The base Fade initialisation runs before the buttons and input are wired.
        base.Init();
        noButton.onClick.AddListener(NoAction);
        yesButton.onClick.AddListener(YesAction);
        EventSystem.current.SetSelectedGameObject(yesButton.gameObject);
        this.yesObject = yesObject;
        AddInput();
    }

    public void AddInput()
    {
        InputManager inputManager = InputManager.GetInstance();
        inputManager.AddPerformed(Enums.Input.UiBack,NoAction);
    }

    public void RemoveInput()
    {
        InputManager inputManager = InputManager.GetInstance();
        inputManager.RemovePerformed(Enums.Input.UiBack, NoAction);
    }

    public void InitNoButton(Action action, string text = "")
    {
        noAction = action;
    }

    public void InitYesButton(Action<object> action, string text = "")
    {
        yesAction = action;
        // An empty label keeps the yes button's current text.
        if (text.Length > 0)
        {
            yesButton.GetComponentInChildren<TextMeshProUGUI>().text = text;
        }
    }

    /// <summary>
    /// This overload matches the input system's performed callback, so the back input takes the
    /// same no path as the button.
    /// </summary>
    private void NoAction(InputAction.CallbackContext callbackContext)
    {
        NoAction();
    }

    private void NoAction()
    {
        noAction?.Invoke();
        Hide();
    }

    private void YesAction()
    {
        yesAction?.Invoke(yesObject);
        Hide();
    }


    /// <summary>
    /// Creates an extra button under textHolder and links navigation so that down from it reaches
    /// yes, up from yes reaches it, and down from no reaches it. buttonAction holds one action, so
    /// each call replaces the action run by every extra button's click.
    /// </summary>
    public void AddButton(string text, Action action)
    {
        Button tempButton = EntityManager.GetInstance().CreateObject(Enums.Prefab.PanelButton, textHolder.transform).GetComponent<Button>();
        tempButton.GetComponentInChildren<TextMeshProUGUI>().text = text;
        buttonAction = action;
        tempButton.onClick.AddListener(ButtonClicked);

        Navigation navigation = tempButton.navigation;
        navigation.selectOnDown = yesButton;
        tempButton.navigation = navigation;

        Navigation navigation1 = yesButton.navigation;
        navigation1.selectOnUp = tempButton;
        yesButton.navigation = navigation1;

        Navigation navigation2 = noButton.navigation;
        navigation2.selectOnDown = tempButton;
        noButton.navigation = navigation2;
    }

    private void ButtonClicked()
    {
        buttonAction?.Invoke();
    }

    public void Hide()
    {
        // The back handler is removed before the object is destroyed.
        RemoveInput();
        Destroy(this.gameObject);
    }
}
