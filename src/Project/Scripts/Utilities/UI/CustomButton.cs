/*
 * Builds a button on the Fade base that paints its own normal, highlighted and selected colors on
 * an image and an optional label, runs callbacks on click, and keeps per-direction neighbors for
 * stepwise movement. Init must be called before most members, because it creates the navigation
 * map and finds the label and image; InitToggle and InitInput then add an optional tick toggle and
 * a chain of input fields. Pointer events, Move and Selected/Deselect all change the same colors,
 * and the selected and pointerEntered flags decide which state is restored. Activate sets the
 * canvas group that the click and hover handlers check.
 */
namespace JalroRen.UI
{
  using System;
  using System.Collections.Generic;
  using TMPro;
  using UnityEngine;
  using UnityEngine.EventSystems;
  using UnityEngine.UI;
  using static Enums;

  [RequireComponent(typeof(CanvasGroup))]
  public class CustomButton : Fade, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
  {
    [SerializeField, Header("Custom Button")]
    private float inactiveAlpha = 0.5f;

    [SerializeField]
    private Color normalColor = Color.grey;

    [SerializeField]
    private Color highlightedColor = Color.white;

    [SerializeField]
    private Color selectedColor = Color.white;

    [SerializeField]
    private Color normalTextColor = Color.white;

    [SerializeField]
    private Color highlightedTextColor = Color.grey;

    [SerializeField]
    private Color selectedTextColor = Color.white;

    private Action<CustomButton, object> action;
    private Action<CustomButton, object> toggledAction;
    private Action<CustomButton, string> inputAction;
    private Action<CustomButton> moveAction;
    private Dictionary<Direction, CustomButton> navigation;
    private TMP_InputField[] inputs;
    private int currentInputIndex = 0;
    private TextMeshProUGUI buttonText;
    private Image buttonImage;
    GameObject toggleGO;
    object objectAction;

    bool selected = false;
    bool pointerEntered = false;
    bool toggled = false;

    public void SetButtonText(string buttonText)
    {
      // After InitInput the text goes into the first input field instead of the label.
      if (inputs == null)
      {
        this.buttonText.text = buttonText;
      }
      else
      {
        inputs[0].text = buttonText;
      }
    }

    public object GetObjectAction()
    {
      return objectAction;
    }

    public void SetButtonImage(Sprite buttonImage)
    {
      this.buttonImage.sprite = buttonImage;
    }

    /// <summary>
    /// Sets only the flag; the colors change on the next DeHighlight.
    /// </summary>
    public void SetSelected(bool selected)
    {
      this.selected = selected;
    }

    public TextMeshProUGUI GetButtonText()
    {
      return buttonText;
    }

    public void SetMoveAction(Action<CustomButton> action)
    {
      this.moveAction = action;
    }

    /// <summary>
    /// The field takes a string second argument; an Action whose second parameter is object is
    /// accepted because Action parameters are contravariant.
    /// </summary>
    public void SetInputAction(Action<CustomButton, object> inputAction)
    {
      this.inputAction = inputAction;
    }

    public void SetToggleActive(bool active)
    {
      toggleGO.SetActive(active);
    }

    public bool GetToggled()
    {
      return toggled;
    }

    public string GetButtonString()
    {
      // Returns the label text with zero-width spaces and line breaks removed.
      return buttonText.text.Replace("\u200B", "").Replace("\n", "");
    }

    public CustomButton GetNavigation(Direction direction)
    {
      navigation.TryGetValue(direction, out CustomButton button);

      return button;
    }

    public void SetNavigation(Direction direction, CustomButton customButton)
    {
      if (!navigation.ContainsKey(direction))
      {
        navigation.Add(direction, customButton);
      }
      else
      {
        navigation[direction] = customButton;
      }
    }

    public void Init(Action<CustomButton, object> action, System.Object objectAction = null)
    {
      base.Init();
      navigation = new Dictionary<Direction, CustomButton>();

      this.action = action;
      this.objectAction = objectAction;
      // GetComponentInChildren also searches this object, so the button's own Image is used if it
      // has one; the image must exist, while the label may be missing.
      buttonText = GetComponentInChildren<TextMeshProUGUI>();
      buttonImage = GetComponentInChildren<Image>();

      buttonImage.color = normalColor;
      if (buttonText != null)
      {
        buttonText.color = normalTextColor;
      }
    }

    public void InitToggle(Action<CustomButton, object> toggledAction)
    {
      this.toggledAction = toggledAction;
      // The hierarchy must contain Toggle/Tick/Check as nested children, or a Find returns null
      // and the chained call throws.
      toggleGO = transform.Find("Toggle").Find("Tick").Find("Check").gameObject;
    }

    public void InitInput(Action<CustomButton, string> inputAction)
    {
      inputs = GetComponentsInChildren<TMP_InputField>();
      this.inputAction = inputAction;
      foreach (TMP_InputField input in inputs)
      {
        // Every field shares one handler, which advances by currentInputIndex rather than by which
        // field fired.
        input.onEndEdit.AddListener(InputEnd);
      }
    }

    public void ShowInput()
    {
      currentInputIndex = 0;
      inputs[currentInputIndex].ActivateInputField();
    }

    public void Selected()
    {
      selected = true;

      buttonImage.color = selectedColor;
      if (buttonText != null)
      {
        buttonText.color = selectedTextColor;
      }
    }

    /// <summary>
    /// The pointer flag decides whether deselecting shows hover colors or normal ones.
    /// </summary>
    public void Deselect()
    {
      selected = false;

      if (pointerEntered)
      {
        buttonImage.color = highlightedColor;
        if (buttonText != null)
        {
          buttonText.color = highlightedTextColor;
        }
      }
      else
      {
        buttonImage.color = normalColor;
        if (buttonText != null)
        {
          buttonText.color = normalTextColor;
        }
      }
    }

    /// <summary>
    /// In toggle mode the tick flips and the callback depends on the new state: turning on runs
    /// action, turning off runs toggledAction; without InitToggle every click runs action, and
    /// nothing runs while the canvas group is not interactable.
    /// </summary>
    public void CallAction()
    {
      if (canvasGroup.interactable)
      {
        if (toggledAction != null)
        {
          if (toggled == true)
          {
            SetToggleActive(false);
            toggled = false;
            toggledAction(this, objectAction);
          }
          else
          {
            SetToggleActive(true);
            toggled = true;
            action(this, objectAction);
          }
        }
        else
        {
          action(this, objectAction);
        }
      }
    }

    /// <summary>
    /// Sets the tick and the flag without running either callback.
    /// </summary>
    public void ForceActivateToggle(bool toggle)
    {
      if (toggle)
      {
        SetToggleActive(true);
        toggled = true;
        return;
      }

      SetToggleActive(false);
      toggled = false;
    }

    /// <summary>
    /// Walks the fields in order: with three fields, ending field 0 opens field 1, ending field 1
    /// opens field 2, and ending field 2 clears the selection, resets the index and passes only
    /// field 2's text to inputAction.
    /// </summary>
    private void InputEnd(string stringInput)
    {
      inputs[currentInputIndex].DeactivateInputField(false);
      currentInputIndex++;
      if (currentInputIndex < inputs.Length)
      {
        inputs[currentInputIndex].ActivateInputField();
      }
      else
      {
        EventSystem.current.SetSelectedGameObject(null);
        currentInputIndex = 0;
        inputAction(this, stringInput);
      }
    }

    public override void Hide(Action callback = null)
    {
      // Already-hidden buttons are left alone, and references are fetched when canvasGroup is
      // still unset, as it is before Init.
      if (isHidden) return;

      if (canvasGroup == null)
      {
        GetReferences();
      }

      base.Hide(callback);
    }

    public override void HideInstant(Action callback = null)
    {
      if (isHidden) return;

      if (canvasGroup == null)
      {
        GetReferences();
      }

      base.HideInstant(callback);
    }

    public override void Show(Action callback = null)
    {
      if (!isHidden) return;

      base.Show(callback);
    }

    public override void ShowInstant(Action callback = null)
    {
      if (!isHidden) return;

      base.ShowInstant(callback);
    }

    public void OnPointerClick(PointerEventData pointerEventData)
    {
      if (canvasGroup.interactable)
      {
        CallAction();
      }
    }

    /// <summary>
    /// Returns the neighbor in that direction, or null with nothing changed when none is set; on
    /// success the neighbor is highlighted and runs its move callback, and this button falls back
    /// to its selected or normal colors.
    /// </summary>
    public CustomButton Move(Direction direction)
    {
      navigation.TryGetValue(direction, out CustomButton nextButton);

      if (nextButton != null)
      {
        nextButton.OnMove();
        DeHighlight();
      }

      return nextButton;
    }

    public void OnMove()
    {
      Highlight();
      moveAction?.Invoke(this);
    }

    /// <summary>
    /// Inactive buttons fade to inactiveAlpha and stop receiving raycasts, so the pointer handlers
    /// stop firing and CallAction also refuses to run.
    /// </summary>
    public void Activate(bool active)
    {
      if (active)
      {
        canvasGroup.alpha = 1;
        canvasGroup.interactable = true;
        canvasGroup.blocksRaycasts = true;
      }
      else
      {
        canvasGroup.alpha = inactiveAlpha;
        canvasGroup.interactable = false;
        canvasGroup.blocksRaycasts = false;
      }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
      if (canvasGroup.interactable)
      {
        pointerEntered = true;
        Highlight();
      }
    }

    /// <summary>
    /// Runs even when not interactable, so leaving always clears the hover flag.
    /// </summary>
    public void OnPointerExit(PointerEventData eventData)
    {
      pointerEntered = false;
      DeHighlight();
    }

    /// <summary>
    /// Does not check selected, so a selected button shows hover colors until DeHighlight restores
    /// selectedColor.
    /// </summary>
    public void Highlight()
    {
      buttonImage.color = highlightedColor;
      if (buttonText != null)
      {
        buttonText.color = highlightedTextColor;
      }
    }

    public void DeHighlight()
    {
      if (selected)
      {
        if (buttonImage != null)
        {
          buttonImage.color = selectedColor;
        }
        if (buttonText != null)
        {
          buttonText.color = selectedTextColor;
        }
      }
      else
      {
        if (buttonImage != null)
        {
          buttonImage.color = normalColor;
        }
        if (buttonText != null)
        {
          buttonText.color = normalTextColor;
        }
      }
    }
  }
}
