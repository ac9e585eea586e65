/*
 * Help panel whose two buttons open external locations through Application.OpenURL: the
 * application's persistent data folder and the address in FAQURL. Each button then returns to the
 * previous menu. Listeners are added in Awake and removed in OnDestroy.
 */
using UnityEngine;
using UnityEngine.UI;

public class HelpPanel : InstantiatedPanel
{
    [SerializeField] private Button navigateToLogButton;
    [SerializeField] private Button openFAQButton;

    private const string FAQURL = "https://discord.com/channels/000000000000000000/000000000000000000";

    protected override void Awake()
    {
        base.Awake();
        navigateToLogButton.onClick.AddListener(OnNavigateToLogClicked);
        openFAQButton.onClick.AddListener(OnOpenFAQClicked);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        navigateToLogButton.onClick.RemoveListener(OnNavigateToLogClicked);
        openFAQButton.onClick.RemoveListener(OnOpenFAQClicked);
    }

    public void OnNavigateToLogClicked()
    {
        // Passing a local folder path makes OpenURL show that folder in the system's file browser
        // on desktop platforms.
        Application.OpenURL(Application.persistentDataPath);
        BackToPreviousMenu();
    }

    public void OnOpenFAQClicked()
    {
        Application.OpenURL(FAQURL);
        BackToPreviousMenu();
    }
}
