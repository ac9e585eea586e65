/*
 * Base behaviour for a menu panel that is opened with Init and closed with Deinit, and the two
 * calls must alternate: a second Init, or a Deinit with no Init before it, only logs an error.
 * Init raises StateChanged with true, shows the object, selects the start object and scrolls to
 * it, then hooks the back button to Deinit. Deinit plays the back sound, hides the object, raises
 * StateChanged with false and unhooks the back button. Open and Close only show or hide the
 * object; they leave inited unchanged and raise no event.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

public class MainMenuPanel : MonoBehaviour
{
    public bool GetInited()
    {
        return inited;
    }

    /// <summary>
    /// The empty default handler lets Invoke run with no null check, even when nothing has
    /// subscribed.
    /// </summary>
    public event System.Action<bool, MainMenuPanel> StateChanged = (a, b) => { };
    [field: SerializeField] public bool topBarable { get; protected set; } = true;
    [field: SerializeField] public string PanelName { get; protected set; } = "Panel";
    [SerializeField] protected Button backButton;
    [SerializeField] protected GameObject selectedOnStart;
    [SerializeField] protected ScrollRectAutoScroll scrollRectAutoScroll;
    [SerializeField] protected GameObject extrasButton;
    [SerializeField] protected GameObject links;
    protected MainMenu mainMenu;

    protected bool inited = false;
    protected virtual void Awake()
    {
        mainMenu = MainMenu.GetInstance();
    }

    public virtual void Init()
    {
        if (inited)
        {
            Debug.LogError("You call Init before Deinit");
            return;
        }
        // The event fires before the object is shown and before inited is set, so listeners still
        // see GetInited() return false.
        StateChanged.Invoke(true, this);
        gameObject.SetActive(true);
        inited = true;
        if (selectedOnStart != null)
        {
            EventSystem.current.SetSelectedGameObject(selectedOnStart);
        }
        if (scrollRectAutoScroll != null)
        {
            scrollRectAutoScroll.ScrollToSelected(true);
        }
        backButton?.onClick.AddListener(Deinit);
    }

    public virtual void Deinit()
    {
        if (!inited)
        {
            Debug.LogError("You call Deinit before Init");
            return;
        }
        UIAudio.Instance.Back();
        gameObject.SetActive(false);
        StateChanged.Invoke(false, this);
        inited = false;
        backButton?.onClick.RemoveListener(Deinit);
    }

    protected virtual void OnDisable()
    {
        InputManager.GetInstance().RemovePerformed(Enums.Input.UiBack, Back);
    }
    /// <summary>
    /// Registration follows the object's active state, so the SetActive calls in Init and Deinit
    /// also add and remove the back input.
    /// </summary>
    protected virtual void OnEnable()
    {
        InputManager.GetInstance().AddPerformed(Enums.Input.UiBack, Back);
    }

    protected virtual void Back(InputAction.CallbackContext context)
    {
        // When the panel is shown through Open alone, inited stays false, so the back input does
        // nothing.
        if (backButton != null && inited)
            backButton.onClick.Invoke();
    }

    internal virtual void Open()
    {
        gameObject.SetActive(true);
        if (selectedOnStart != null)
        {
            EventSystem.current.SetSelectedGameObject(selectedOnStart);
        }
        if (scrollRectAutoScroll != null)
        {
            scrollRectAutoScroll.ScrollToSelected(true);
        }
    }
    internal virtual void Close()
    {
        gameObject.SetActive(false);
    }
}
