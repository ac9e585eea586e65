/*
 * A button that, when clicked, opens a chain of dropdown lists one after another and reports the
 * result when the chain ends. InitDropdown builds one DropdownPanel per configured holder that has
 * options. Clicking the button shows the first list, blocks the previous panel's input and takes
 * over the navigate, select and back input. Picking an option hides that list, writes the option
 * into its title and moves on to the next list. After the last list, or on back, HideDropdown
 * restores input and passes the first list's title to the callback. The static CurrentDropdown
 * records the most recently opened instance, so opening one dropdown hides the lists of another.
 */
using JalroRen.UI;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class CustomDropdowns : CustomButton
{
    [Header("Custom Dropdown")]
    [SerializeField] private Enums.Prefab buttonPrefab;
    [SerializeField] private List<GameObject> dropdowns;
    private Action<CustomButton, string> dropdownAction;

    private List<DropdownPanel> dropdownPanels;

    private ICustomPanel previousPanel;

    private int currentDropdownIndex;

    private bool dropdownActive;



    /// <summary>
    /// Manages one list: its option strings, the buttons created for them, its title and the
    /// highlighted button. It is not a MonoBehaviour, so its scroll coroutines run on owner.
    /// </summary>
    private class DropdownPanel
    {
        CustomDropdowns owner;
        private Transform buttonsHolder;
        private CustomButton currentHighlightedButton;
        private List<string> options;
        private Action<string> dropdownAction;
        private Coroutine scrollCoroutine;
        private ScrollRectExtension scrollRect;
        private ScrollbarExtension scrollbar;
        TextMeshProUGUI title;


        private List<CustomButton> customButtons;


        public TextMeshProUGUI GetTitle()
        {
            return title;
        }
        public void SetTitle(string title) 
        {
            this.title.text = title;
        }

        /// <summary>
        /// Expects holder to contain 'Title' and 'Scroll View', with 'Scrollbar' and
        /// 'Viewport/Content' under the scroll view. tempOptions must hold at least one entry,
        /// since the title and the first highlight read index 0. The list starts hidden.
        /// </summary>
        public DropdownPanel(CustomDropdowns owner, GameObject holder, List<string> tempOptions, Action<string> dropdownAction)
        {
            this.owner = owner;
            this.dropdownAction = dropdownAction;
            options = new List<string>();
            customButtons = new List<CustomButton>();

            scrollRect = holder.transform.Find("Scroll View").GetComponent<ScrollRectExtension>();
            scrollbar = scrollRect.transform.Find("Scrollbar").GetComponent<ScrollbarExtension>();
            buttonsHolder = scrollRect.transform.Find("Viewport").Find("Content");
            title = holder.transform.Find("Title").GetComponent<TextMeshProUGUI>();
            scrollRect.gameObject.SetActive(false);


            AddOptions(tempOptions);
            scrollbar.SetOnEndDrag(ScrollRectOnEndDrag);


            title.text = options[0];

            ChangeCurrentHighlightedObject(customButtons[0]);
        }

        public void AddButton(string designation)
        {
            CustomButton optionButton = EntityManager.GetInstance().
                CreateObject(owner.GetButtonPrefab(),buttonsHolder).
                GetComponent<CustomButton>();
            optionButton.Init(ListButtonClicked, designation);
            optionButton.SetButtonText(designation);
            customButtons.Add(optionButton);
            // Navigation wraps: each new last button leads down to the first button and up to the
            // previous one. After A, B and C are added, up from A reaches C and down from C
            // reaches A. A single button gets no links.
            if (customButtons.Count != 1)
            {
                optionButton.SetNavigation(Enums.Direction.Down, customButtons[0]);
                optionButton.SetNavigation(Enums.Direction.Up, customButtons[customButtons.Count - 2]);
                customButtons[customButtons.Count - 2].SetNavigation(Enums.Direction.Down, optionButton);
                customButtons[0].SetNavigation(Enums.Direction.Up, optionButton);
            }
        }

        public void AddOptions(List<string> newOptions)
        {
            foreach (var option in newOptions)
            {
                AddOption(option);
            }
        }

        public void AddOption(string option)
        {
            options.Add(option);
            AddButton(option);
        }

        public void ClearOptions()
        {
            // Children are destroyed from the last index down, because DestroyImmediate removes
            // each one at once and a forward loop would shift the indices still to be visited.
            for (int i = buttonsHolder.childCount - 1; i >= 0; i--)
            {
                MonoBehaviour.DestroyImmediate(buttonsHolder.GetChild(i).gameObject);
            }
            options.Clear();
            customButtons.Clear();
        }

        /// <summary>
        /// Needs at least one option, so it throws if called after ClearOptions with nothing added.
        /// </summary>
        public void ResetTitle()
        {
            title.text = options[0];
        }

        public void Move(InputAction.CallbackContext context)
        {
            Vector2 input = context.ReadValue<Vector2>();
            CustomButton buttonTowardsDirection = null;
            // Only an exact ±1 on one axis counts, checked in the order up, right, down, left, so
            // a diagonal input with both components below 1 moves nothing. A null result keeps the
            // current highlight.
            if (input.y == 1)
            {
                buttonTowardsDirection = currentHighlightedButton.Move(Enums.Direction.Up);
            }
            else if (input.x == 1)
            {
                buttonTowardsDirection = currentHighlightedButton.Move(Enums.Direction.Right);
            }
            else if (input.y == -1)
            {
                buttonTowardsDirection = currentHighlightedButton.Move(Enums.Direction.Down);
            }
            else if (input.x == -1)
            {
                buttonTowardsDirection = currentHighlightedButton.Move(Enums.Direction.Left);
            }

            if(buttonTowardsDirection != null)
            {
                ChangeCurrentHighlightedObject(buttonTowardsDirection);
            }
        }

        public void ChangeCurrentHighlightedObject(CustomButton customButton)
        {
            if (currentHighlightedButton != null)
            {
                currentHighlightedButton.DeHighlight();
            }

            currentHighlightedButton = customButton;
            currentHighlightedButton.Highlight();

            // Any running scroll is stopped first, so two focus coroutines never drive the scroll
            // view at once.
            if (scrollCoroutine != null)
            {
                owner.StopCoroutine(scrollCoroutine);
            }

            scrollCoroutine = owner.StartCoroutine(ScrollViewFocusFunctions.FocusOnItemCoroutine(scrollRect, currentHighlightedButton.GetComponent<RectTransform>()));
        }

        private void ListButtonClicked(CustomButton customButton,object objectAction)
        {
            // objectAction is the designation that AddButton passed to Init, which is the option's
            // text.
            string stringAction = objectAction as string;
            HideDropdown();
            title.text = stringAction;
            dropdownAction(stringAction);
        }

        public void ShowDropdown()
        {
            // Hides every list of the previously opened dropdown, which may be this same instance.
            if (CustomDropdowns.CurrentDropdown != null)
            {
                foreach (var item in CustomDropdowns.CurrentDropdown.dropdownPanels)
                {
                    item.HideDropdown();
                }
            }
            CustomDropdowns.CurrentDropdown = owner;
            scrollRect.gameObject.SetActive(true);
            if (currentHighlightedButton == null)
            {
                ChangeCurrentHighlightedObject(customButtons[0]);
            }
            // When the outer ShowDropdown opens the list, dropdownActive is already true, so input
            // is added only there; this branch covers a list shown while its owner is inactive.
            if (!CustomDropdowns.CurrentDropdown.dropdownActive)
            {
                CustomDropdowns.CurrentDropdown.AddInput();
            }
        }

        public void HideDropdown()
        {
            scrollRect.gameObject.SetActive(false);
        }

        public void Select(InputAction.CallbackContext context)
        {
            currentHighlightedButton.CallAction();
        }

        private void ScrollRectOnEndDrag()
        {
            EventSystem.current.SetSelectedGameObject(null);
        }

    }
    public Enums.Prefab GetButtonPrefab()
    {
        return buttonPrefab;
    }

    private static CustomDropdowns CurrentDropdown;

    public void SetDropdownTitle(int index, string title)
    {
        dropdownPanels[index].SetTitle(title);
    }

    public string GetDropdownTitle(int index)
    {
        return dropdownPanels[index].GetTitle().text;
    }

    /// <summary>
    /// Pairs dropdowns[i] with options[i]. Holders beyond options.Count get no panel and extra
    /// option lists are ignored, so three holders and two option lists give two panels.
    /// </summary>
    public void InitDropdown(Action<CustomButton, string> dropdownAction, List<List<string>> options,ICustomPanel previousPanel)
    {
        base.Init(ButtonClicked);
        dropdownPanels = new List<DropdownPanel>();
        this.previousPanel = previousPanel;
        this.dropdownAction = dropdownAction;
        for (int i = 0; i < dropdowns.Count; i++)
        {
            if (i < options.Count)
            {
                dropdownPanels.Add(new DropdownPanel(this, dropdowns[i],options[i],DropdownClicked));
            }
        }
    }

    /// <summary>
    /// Single-list variant that uses only the first holder.
    /// </summary>
    public void InitDropdown(Action<CustomButton, string> dropdownAction, List<string> options, ICustomPanel previousPanel)
    {
        base.Init(ButtonClicked);
        dropdownPanels = new List<DropdownPanel>();
        this.previousPanel = previousPanel;
        this.dropdownAction = dropdownAction;

        dropdownPanels.Add(new DropdownPanel(this, dropdowns[0], options, DropdownClicked));
    }

    /// <summary>
    /// Picking an option in any list advances the chain; the chosen text stays in that list's
    /// title.
    /// </summary>
    private void DropdownClicked(string option)
    {
        ShowNext();
    }

    public void AddButton(string designation,int index)
    {
        dropdownPanels[index].AddButton(designation);
    }

    public void AddOptions(List<string> options,int index)
    {
        dropdownPanels[index].AddOptions(options);
    }

    public void AddOption(string option, int index)
    {
        dropdownPanels[index].AddOption(option);
    }

    public void ResetTitle(int index)
    {
        dropdownPanels[index].ResetTitle();
    }

    public void ClearOptions(int index)
    {
        dropdownPanels[index].ClearOptions();
    }

    /// <summary>
    /// dropdownActive is set before the first list is shown, so DropdownPanel.ShowDropdown does not
    /// add the input a second time.
    /// </summary>
    public void ShowDropdown()
    {
        dropdownActive = true;
        currentDropdownIndex = 0;
        dropdownPanels[0].ShowDropdown();
        AddInput();
        previousPanel.BlockInput();
    }

    public void HideDropdown()
    {
        dropdownActive = false;
        RemoveInput();
        // Only the first list's title goes to the callback, both when the chain finishes and when
        // back cancels it.
        dropdownAction(this, dropdownPanels[0].GetTitle().text);
        previousPanel.UnlockInput();
        foreach (var item in dropdownPanels)
        {
            item.HideDropdown();
        }        
    }

    public void ShowNext()
    {
        // With two lists, a pick in list 0 shows list 1, and a pick in list 1 moves the index to
        // 2, which closes everything.
        currentDropdownIndex++;
        if (currentDropdownIndex < dropdownPanels.Count)
        {
            dropdownPanels[currentDropdownIndex].ShowDropdown();
        }else
        {
            HideDropdown();
        }
    }

    private void ButtonClicked(CustomButton customButton, object objectAction)
    {
        ShowDropdown();
    }

    #region Navigation methods
    private void AddInput()
    {
        InputManager inputManager = InputManager.GetInstance();
        inputManager.AddPerformed(Enums.Input.UINavigate, Move);
        inputManager.AddPerformed(Enums.Input.UISelect, Select);
        inputManager.AddPerformed(Enums.Input.UiBack, Back);
    }

    private void RemoveInput()
    {
        InputManager inputManager = InputManager.GetInstance();
        inputManager.RemovePerformed(Enums.Input.UINavigate, Move);
        inputManager.RemovePerformed(Enums.Input.UISelect, Select);
        inputManager.RemovePerformed(Enums.Input.UiBack, Back);
    }

    /// <summary>
    /// currentDropdownIndex stays in range while this input is registered, because HideDropdown
    /// removes the input as soon as the index passes the last list.
    /// </summary>
    private void Move(InputAction.CallbackContext context)
    {
        dropdownPanels[currentDropdownIndex].Move(context);
    }

    private void Back(InputAction.CallbackContext context)
    {
        HideDropdown();
    }

    private void Select(InputAction.CallbackContext context)
    {
        dropdownPanels[currentDropdownIndex].Select(context);
    }
    #endregion
}
