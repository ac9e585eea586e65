using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.UI;

/// <summary>A key on the controls page: clicked, the next key the player presses becomes the action's binding, then onRebound runs
/// (the scene joins it to InputManager.SaveRebindInput).</summary>
public class RebindButton : MonoBehaviour
{
    [SerializeField] private InputActionReference action;
    [SerializeField] private int bindingIndex;
    [SerializeField] private TextMeshProUGUI keyText;
    [SerializeField] private UnityEvent onRebound = new UnityEvent();

    private void Awake()
    {
        GetComponent<Button>().onClick.AddListener(StartRebind);
    }

    private void OnEnable()
    {
        ShowKey();
    }

    public void StartRebind()
    {
        // Placeholder shown while the rebinding waits for a key press.
        keyText.text = "...";
        action.action.PerformInteractiveRebinding(bindingIndex).OnComplete(operation =>
        {
            // Each StartRebind creates a new operation, so it is disposed here once finished.
            operation.Dispose();
            onRebound.Invoke();
            ShowKey();
        }).Start();
    }

    public void ShowKey()
    {
        // effectivePath shows the override if one exists, otherwise the default path. bindingIndex
        // must be within the action's bindings.
        keyText.text = action.action.bindings[bindingIndex].effectivePath;
    }
}
