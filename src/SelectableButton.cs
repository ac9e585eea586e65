/*
 * A Selectable tied to a Button on the same object. It dims its graphics when the button starts
 * non-interactable, ignores Select and Deselect while it is non-interactable, and also tints the
 * button image with its selected or normal colour.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class SelectableButton : Selectable
{
    Button button;

    void Awake()
    {
        button = GetComponent<Button>();
        button.onClick.AddListener(OnClick);
        // Silences highlight sounds for selections made between Awake and Start; Start turns them
        // back on.
        withoutSound = true;

        if (button.interactable)
            SetGraphicsStateColor(false);
        else
        {
            foreach (selectableGraphic g in selectableGraphics)
            {
                Color c = g.neutralColor;
                c.a = 0.2f;

                g.graphic.color = c;
            }
        }
    }

    void Start()
    {
        withoutSound = false;
    }

    public override void Select()
    {
        if (!button.interactable)
            return;

        base.Select();
        button.image.color = button.colors.selectedColor;
    }
    public override void Deselect()
    {
        if (!button.interactable)
            return;

        base.Deselect();
        button.image.color = button.colors.normalColor;
    }
    void OnClick()
    {
        UIAudio.Instance.Click();
        SetGraphicsStateColor(false);
    }

    public void EventSystemSelectButton()
    {
        EventSystem.current.SetSelectedGameObject(gameObject);
    }
}
