/*
 * Base class for menu panels that are spawned and later destroyed. Awake caches the CanvasGroup
 * and wires both the UI back input and the back button to return to the previous panel, then gives
 * the back button focus. OnEnable may move that focus to selectOnStart. Going back asks
 * MenuPanelManager for the previous panel and then destroys this panel. ToggleInteractionWithPanel
 * blocks or restores input to the panel and adds or removes the back-input handler with it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using UnityEngine.EventSystems;

[RequireComponent(typeof(CanvasGroup))]
public abstract class InstantiatedPanel : MonoBehaviour
{
    [SerializeField] protected GameObject selectOnStart;
    [SerializeField] protected Button backButton;

    protected CanvasGroup canvasGroup;
    /// <summary>
    /// Starts true to match the handler Awake subscribes; the toggle compares against it so the
    /// handler is never added or removed twice in a row.
    /// </summary>
    bool interactionEnabled = true;

    protected virtual void Awake()
    {
        canvasGroup = GetComponent<CanvasGroup>();
        InputManager.GetInstance().AddPerformed(Enums.Input.UiBack, BackToPreviousMenu);

        backButton.onClick.AddListener(BackToPreviousMenu);
        EventSystem.current.SetSelectedGameObject(backButton.gameObject);
    }
    protected virtual void OnEnable()
    {
        if (selectOnStart != null)
        {
            EventSystem.current.SetSelectedGameObject(selectOnStart);
        }
    }
    protected virtual void OnDestroy()
    {
        InputManager.GetInstance().RemovePerformed(Enums.Input.UiBack, BackToPreviousMenu);
    }

    protected void ToggleInteractionWithPanel(bool enable)
    {
        // Calling with the current state does nothing, so two disable calls remove the handler
        // only once.
        if (interactionEnabled == enable) { return; }

        canvasGroup.interactable = enable;
        canvasGroup.blocksRaycasts = enable;

		//if canvas enabled back button active
		if (enable)
		{
            InputManager.GetInstance().AddPerformed(Enums.Input.UiBack, BackToPreviousMenu);
		}
		else
		{
            InputManager.GetInstance().RemovePerformed(Enums.Input.UiBack, BackToPreviousMenu);
        }

        interactionEnabled = enable;
    }

    /// <summary>
    /// Wraps the parameterless method to fit the input callback signature.
    /// </summary>
    void BackToPreviousMenu(InputAction.CallbackContext ctx)
    {
        BackToPreviousMenu();
    }

    protected virtual void BackToPreviousMenu()
    {
        // Returns to the previous panel before this one is destroyed.
        MenuPanelManager.GetInstance().BackToPreviousPanel();
        //destroy gameobject
        Destroy(gameObject);
    }
    public virtual void DestroyPanel()
    {
        //destroy gameobject
        Destroy(gameObject);
    }
}
