/*
 * Manages two kinds of menu panels as a singleton. Prefab panels, chosen by MenuPanelPrefab, are
 * instantiated as children and tracked on a history stack of enum values. A None entry at the
 * bottom of that stack leads back to the scene's main menu. Scene-resident MainMenuPanel instances
 * are registered by MenuPanelInstance and opened with Init. While a sub-panel branch is active,
 * they are recorded and can all be deinitialized together before the current prefab panel is
 * recreated.
 */
using System.Collections.Generic;
using JalroRen.UI;
using UnityEngine;

public class MenuPanelManager : MonoBehaviour
{
    /// <summary>
    /// Copied into the prefabs dictionary in Awake; a repeated enum value would make Dictionary.Add
    /// throw.
    /// </summary>
    [SerializeField] private List<PanelObject> entityObjects;

    private readonly Dictionary<Enums.MenuPanelPrefab, InstantiatedPanel> prefabs = new Dictionary<Enums.MenuPanelPrefab, InstantiatedPanel>();
    /// <summary>
    /// Each entry is the prefab panel that was current before an OpenNewPanel call;
    /// BackToPreviousPanel pops them in reverse.
    /// </summary>
    private readonly Stack<Enums.MenuPanelPrefab> openedPanelsHistory = new Stack<Enums.MenuPanelPrefab>();
    
    /// <summary>
    /// Holds the scene panels opened while the branch flag is set, so CloseSubPanelBranch can
    /// deinitialize all of them.
    /// </summary>
    private readonly Stack<MainMenuPanel> openedSubPanelsHistory = new Stack<MainMenuPanel>();
    private readonly Dictionary<Enums.MenuPanelInstance, MainMenuPanel> oldMenuPanelsLookup = new Dictionary<Enums.MenuPanelInstance, MainMenuPanel>();
    
    private Enums.MenuPanelPrefab currentlyOpenedPanel;
    private bool subPanelBranchOpened;

    private InstantiatedPanel currentlyOpenedPanelInstance;
    
    private static MenuPanelManager instance;

    public MainMenuPanel GetOldMenuPanel(Enums.MenuPanelInstance menuPanel)
    {
        // The indexer throws KeyNotFoundException for a panel that was never registered through
        // AddOldMenuPanel.
        return oldMenuPanelsLookup[menuPanel];
    }
    
    public static MenuPanelManager GetInstance()
    {
        return instance;
    }
    
    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            Destroy(gameObject);
        }

        foreach (PanelObject entityObject in entityObjects)
        {
            prefabs.Add(entityObject.name, entityObject.gameObj);
        }
    }

    private void OnDestroy()
    {
        // Instantiated prefab panels are children of this transform, so they are destroyed along
        // with the manager.
        foreach (Transform item in transform)
        {
            Destroy(item.gameObject);
        }
    }

    public void AddOldMenuPanel(Enums.MenuPanelInstance menuPanelName, MainMenuPanel oldMenuPanelInstance)
    {
        // The first registration for a key wins; later ones are ignored instead of throwing.
        if (oldMenuPanelsLookup.ContainsKey(menuPanelName))
            return;
        
        oldMenuPanelsLookup.Add(menuPanelName, oldMenuPanelInstance);
    }

    public InstantiatedPanel OpenNewPanel(Enums.MenuPanelPrefab panelName)
    {
        // Example: with MultiplayerMenu current, opening MultiplayerLobby pushes MultiplayerMenu,
        // so going back recreates MultiplayerMenu.
        openedPanelsHistory.Push(currentlyOpenedPanel);
        
        currentlyOpenedPanel = panelName;
        
        HangarManager.GetInstance()?.Fade(false);
        // CreateObject stores the new instance in currentlyOpenedPanelInstance, which is what gets
        // returned.
        CreateObject(currentlyOpenedPanel);
        
        return currentlyOpenedPanelInstance;
    }
    
    public void OpenNewPanel(Enums.MenuPanelInstance panelName, bool openSubPanelBranch = false)
    {
        var menuPanel = oldMenuPanelsLookup[panelName];
        
        // Once set, the flag stays set until CloseSubPanelBranch, so later opens without the
        // argument are still recorded on the branch.
        if(openSubPanelBranch)
            subPanelBranchOpened = true;
        
        menuPanel.Init();

        if(subPanelBranchOpened)
            openedSubPanelsHistory.Push(menuPanel);
    }
    
    public void OpenScenarioPanel(AirportSO airportSO, bool openSubPanelBranch = false)
    {
        var menuPanel = oldMenuPanelsLookup[Enums.MenuPanelInstance.Scenario];
        
        if(openSubPanelBranch)
            subPanelBranchOpened = true;

        (menuPanel as ScenerioPanel).SetUp(airportSO);
        (menuPanel as ScenerioPanel).Init();

        if(subPanelBranchOpened)
            openedSubPanelsHistory.Push(menuPanel);
    }

    public void OpenLobbyDirectly()
    {
        if (currentlyOpenedPanelInstance != null)
        {
            currentlyOpenedPanelInstance.DestroyPanel();
        }
        
        var mainMenuPanelsStack = MainMenu.GetInstance().GetMainMenuPanelsStack();
        while (mainMenuPanelsStack.Count > 1)
        {
            if (mainMenuPanelsStack.Peek().name != "MainButtons" && mainMenuPanelsStack.Peek().GetInited())
            {
                mainMenuPanelsStack.Peek().Deinit();
            }
        }
        MainMenu.GetInstance().CloseMainButtonsPanel();
        
        // History is reset to just the None sentinel, and MultiplayerMenu is set as current so
        // OpenNewPanel pushes it; back from the lobby then leads to MultiplayerMenu, then to the
        // main menu.
        openedPanelsHistory.Clear();
        openedPanelsHistory.Push(Enums.MenuPanelPrefab.None);

        currentlyOpenedPanel = Enums.MenuPanelPrefab.MultiplayerMenu;
        OpenNewPanel(Enums.MenuPanelPrefab.MultiplayerLobby);
    }

    public void CloseSubPanelBranch()
    {
        if (!subPanelBranchOpened)
            return;

        // Panels are popped in reverse opening order, and each one is deinitialized.
        while (openedSubPanelsHistory.Count > 0)
        {
            openedSubPanelsHistory.Pop().Deinit();
        }

        subPanelBranchOpened = false;
        
        // Recreates the prefab panel that was current when the branch began.
        ReturnToMainBranch();
    }

    private void ReturnToMainBranch()
    {
        CreateObject(currentlyOpenedPanel);
    }

    public void BackToPreviousPanel()
    {
        // Stack.Pop throws InvalidOperationException if the history is empty.
        currentlyOpenedPanel = openedPanelsHistory.Pop();
        if (currentlyOpenedPanel == Enums.MenuPanelPrefab.None)
        {
            // The None sentinel means no prefab panel is left, so the scene's main menu panel
            // opens and the hangar fades back in.
            oldMenuPanelsLookup[Enums.MenuPanelInstance.MainMenu].Open();
            HangarManager.GetInstance()?.Fade(true);
            return;
        }
        
        CreateObject(currentlyOpenedPanel);
    }
    
    private InstantiatedPanel CreateObject(Enums.MenuPanelPrefab panelName)
    {
        // A fresh instance is created as a child on every call; a prefab enum missing from the
        // serialized list makes the lookup throw.
        currentlyOpenedPanelInstance = Instantiate(prefabs[panelName], transform);
        return currentlyOpenedPanelInstance;
    }
    
    [System.Serializable]
    private struct PanelObject
    {
        [field: SerializeField]
        public InstantiatedPanel gameObj { get; private set; }
        [field: SerializeField]
        public Enums.MenuPanelPrefab name { get; private set; }
    }
}
