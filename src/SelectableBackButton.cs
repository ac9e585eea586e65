/*
 * Plays the UI click sound when its Button is clicked and the highlight sound on pointer enter;
 * Select is passed to the Button only while it is interactable.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class SelectableBackButton : MonoBehaviour, IPointerEnterHandler
{
    Button button;

    void Awake()
    {
        button = GetComponent<Button>();
        button.onClick.AddListener(OnClick);
    }

    public void Select()
    {
        if (!button.interactable)
            return;

        button.Select();
    }

    void OnClick()
    {
        UIAudio.Instance.Click();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        UIAudio.Instance.Highlight();
    }
}
