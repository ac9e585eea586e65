/*
 * Shows a fading overlay of selectable map buttons over a previous panel. Init pairs each list
 * button with the visual button of the same name under visualHolder, chains Up/Down navigation,
 * highlights the first button, blocks the previous panel and subscribes to the move, select and
 * back inputs. Selecting by click or by the select input closes the map and reports the button's
 * label and object name to the callback. Back closes it without reporting. Highlighting always
 * moves both the list button and its visual twin and scrolls the list to the focused item.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using JalroRen.UI;

public class ScenarioEditorMap : Fade {

    [Header("Editor")]
    [SerializeField]
    private GameObject editorButtonPrefab;
    [SerializeField]
    private GameObject editorVisualPrefab;

    [SerializeField]
    private AirportSceneReferences airport;

    [SerializeField]
    private GameObject buttonHolder;
    [SerializeField]
    private GameObject visualHolder;

    [SerializeField]
    private List<CustomButton> buttons;

    [SerializeField]
    private ScrollRectExtension scrollRect;
    [SerializeField]
    private ScrollbarExtension scrollbar;

    [SerializeField]
    private bool parkingMap;

    private ICustomPanel previousPanel;

    private CustomButton currentHighlightedButton;

    private Coroutine scrollCoroutine;


    /// <summary>
    /// Receives the selected button's label text first and its GameObject name second.
    /// </summary>
    private System.Action<string, string> previousPanelAction;

    public void Init(ICustomPanel previousPanel, System.Action<string, string> previousPanelAction) {
        this.previousPanel = previousPanel;
        this.previousPanelAction = previousPanelAction;

        Init();

        // Alpha is zeroed after the parameterless Init and before Show is called.
        canvasGroup.alpha = 0.0f;

        scrollbar.SetOnEndDrag(ScrollRectOnEndDrag);

        for (int i = 0; i < buttons.Count; i++) {
            CustomButton button = buttons[i];

            Transform visualTransform;
            try {
                visualTransform = visualHolder.transform.Find(button.name);
            } catch {
                Debug.LogError("Missing visual holder button of name: " + button.name);
                continue;
            }

            // The visual button also calls ButtonClicked. The list button keeps the visual as its
            // object action, which ChangeCurrentHighlightedObject casts to highlight the pair
            // together.
            CustomButton visualButton = visualTransform.GetComponent<CustomButton>();
            visualButton.Init(ButtonClicked);
            button.Init(ButtonClicked, visualButton);

            if (i != 0) {
                button.SetNavigation(Enums.Direction.Up, buttons[i - 1]);
                buttons[i - 1].SetNavigation(Enums.Direction.Down, button);
            }
        }

        // Only the first button's Up wraps around to the last button; no Down wrap from the last
        // to the first is set here.
        buttons[0].SetNavigation(Enums.Direction.Up, buttons[buttons.Count - 1]);

        ChangeCurrentHighlightedObject(buttons[0]);

        // The previous panel stays blocked until BackToPreviousMenu or ButtonClicked unlocks it.
        previousPanel.BlockInput();

        Show();

        AddInput();
    }

    #region Input

    private void AddInput() {
        InputManager inputManager = InputManager.GetInstance();
        inputManager.AddPerformed(Enums.Input.UIMove, Move);
        inputManager.AddPerformed(Enums.Input.UISelect, SelectButton);
        inputManager.AddPerformed(Enums.Input.UiBack, BackToPreviousMenu);
    }

    private void RemoveInput() {
        InputManager inputManager = InputManager.GetInstance();
        inputManager.RemovePerformed(Enums.Input.UIMove, Move);
        inputManager.RemovePerformed(Enums.Input.UISelect, SelectButton);
        inputManager.RemovePerformed(Enums.Input.UiBack, BackToPreviousMenu);
    }

    #endregion

    #region Button Function

    private void SelectButton(InputAction.CallbackContext context) {
        currentHighlightedButton.CallAction();
    }

    private void BackToPreviousMenu(InputAction.CallbackContext context) {
        RemoveInput();
        previousPanel.UnlockInput();
        Hide();
    }

    /// <summary>
    /// Inputs are removed and the previous panel unlocked before the callback runs. For a scenario
    /// creator panel, the plane task and selected tasks are then refreshed from the new choice.
    /// </summary>
    private void ButtonClicked(CustomButton customButton, object objectAction) {
        RemoveInput();
        previousPanel.UnlockInput();
        Hide();

        previousPanelAction.Invoke(customButton.GetButtonText().text, customButton.name);

        if (previousPanel is ScenarioCreatorPanel scenarioPanel) {
            scenarioPanel.UpdatePlaneTask();
            scenarioPanel.UpdateSelectedTasks();
        }
    }

    /// <summary>
    /// Only exact unit axis values move the highlight, checked in the order up, right, down, left;
    /// partial or diagonal input does nothing. A null result from Move, meaning no neighbour, keeps
    /// the current highlight.
    /// </summary>
    private void Move(InputAction.CallbackContext context) {
        Vector2 movement = context.ReadValue<Vector2>();
        CustomButton moveObject = null;
        if (movement.y == 1) {
            moveObject = currentHighlightedButton.Move(Enums.Direction.Up);
        }
        else if (movement.x == 1) {
            moveObject = currentHighlightedButton.Move(Enums.Direction.Right);
        }
        else if (movement.y == -1) {
            moveObject = currentHighlightedButton.Move(Enums.Direction.Down);
        }
        else if (movement.x == -1) {
            moveObject = currentHighlightedButton.Move(Enums.Direction.Left);
        }

        if (moveObject != null)
            ChangeCurrentHighlightedObject(moveObject);
    }

    /// <summary>
    /// The old button and its visual are de-highlighted first. The running scroll coroutine is
    /// stopped before a new one starts, so only one focus scroll is active at a time.
    /// </summary>
    private void ChangeCurrentHighlightedObject(CustomButton customButton) {
        if (currentHighlightedButton != null) {
            currentHighlightedButton.DeHighlight();
            (currentHighlightedButton.GetObjectAction() as CustomButton).DeHighlight();
        }

        currentHighlightedButton = customButton;

        currentHighlightedButton.Highlight();
        (currentHighlightedButton.GetObjectAction() as CustomButton).Highlight();

        if (scrollCoroutine != null)
            StopCoroutine(scrollCoroutine);
        scrollCoroutine = StartCoroutine(ScrollViewFocusFunctions.FocusOnItemCoroutine(scrollRect, currentHighlightedButton.GetComponent<RectTransform>(), 2.0f));
    }

    #endregion

    #region Event Functions

    /// <summary>
    /// Clears the EventSystem selection when a scrollbar drag ends.
    /// </summary>
    private void ScrollRectOnEndDrag() {
        UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
    }

    #endregion
}
