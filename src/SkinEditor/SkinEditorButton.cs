/*
 * Drives one entry in the skin list. Initialize binds a PlaneSkin to the labels and the type icon,
 * stores the owner's callbacks, and restores the toggle from PlayerPrefs. After that, select,
 * scroll, click and toggle events are passed back to the owner with this button as the argument.
 * The selected flag is separate from the toggle and is only read and written through its
 * accessors.
 */
using JalroRen.Player;
using JalroRen.UI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

public class SkinEditorButton : MonoBehaviour, ISelectHandler, IScrollHandler
{
    private Delegates.SkinEditorButtonAction onClickAction;
    private Delegates.SkinEditorButtonAction onSelectAction;
    private Delegates.ButtonEvent onScrollAction;
    private Delegates.SkinEditorToggleClick onClickToggle;

    [SerializeField] private TextMeshProUGUI skinNameText;
    [SerializeField] private TextMeshProUGUI planeNameText;
    [SerializeField] private Image skinTypeImage;
    [SerializeField] private Sprite[] skinTypeSprites;

    [SerializeField] private Toggle toggle;
    [SerializeField] private Button button;
    [SerializeField] private Button refreshTexturesButton;

    private PlaneSkin planeSkin;

    /// <summary>
    /// Separate from the toggle state and only changed through SetSelected.
    /// </summary>
    private bool selected = false;
    
    public void Initialize(PlaneSkin planeSkin, Delegates.SkinEditorButtonAction clickAction, Delegates.SkinEditorButtonAction selectAction, Delegates.ButtonEvent scrollAction, Delegates.SkinEditorToggleClick toggleClickAction)
    {
        this.planeSkin = planeSkin;
        skinNameText.text = planeSkin.skinName;
        planeNameText.text = planeSkin.planeName;
        SetSkinType(planeSkin.skinType);
        onClickAction = clickAction;
        onSelectAction = selectAction;
        onScrollAction = scrollAction;
        onClickToggle = toggleClickAction;

        // check for skin selected state
        if (PlayerPrefs.GetInt(planeSkin.skinName + planeSkin.planeName + planeSkin.airlineName + planeSkin.skinType.ToString() + "Selected", 1) > 0)
        {
            // The key joins skin name, plane name, airline name, skin type and "Selected". A
            // missing key defaults to 1, so a skin with no stored value starts toggled on.
            toggle.isOn = true;
        }
        else
        {
            toggle.isOn = false;
        }

        refreshTexturesButton.onClick.AddListener(RefreshSkinTextures);
    }

    public bool GetSelected()
    {
        return selected;
    }

    public void SetSelected(bool value)
    {
        selected = value;
    }

    public Button GetButton()
    {
        return button;
    }

    public PlaneSkin GetSkin()
    {
        return planeSkin;
    }

    /// <summary>
    /// Maps Default, Player and Subscribed to skinTypeSprites indices 0, 1 and 2. Any other value
    /// leaves the current sprite unchanged.
    /// </summary>
    private void SetSkinType(Enums.PlaneSkinType skinType)
    {
        switch(skinType)
        {
            case Enums.PlaneSkinType.Default:
                skinTypeImage.sprite = skinTypeSprites[0];
                break;
            case Enums.PlaneSkinType.Player:
                skinTypeImage.sprite = skinTypeSprites[1];
                break;
            case Enums.PlaneSkinType.Subscribed:
                skinTypeImage.sprite = skinTypeSprites[2];
                break;
        }
    }

    public void RefreshSkinTextures()
    {
        // planeSkin is null until Initialize has run.
        SkinManager.instance.RefreshSkinTextures2D(planeSkin);
    }

    // event calls internal method
    public void OnSelect(BaseEventData eventData)
    {
        // None of the callbacks are null-checked, so Initialize must run before any select,
        // scroll, click or toggle event reaches this button.
        onSelectAction(this);
    }

    public void OnScroll(PointerEventData eventData)
    {
        onScrollAction(eventData);
    }

    #region buttons
    public void OnClick()
    {
        onClickAction(this);
    }

    public void ToggleClick()
    {
        // Flips the toggle first, so the callback receives the new value.
        toggle.isOn = !toggle.isOn;
        OnToggleClick();
    }

    public void OnToggleClick()
    {
        onClickToggle(this, toggle.isOn);
    }
    #endregion
}
