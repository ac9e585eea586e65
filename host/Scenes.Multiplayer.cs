// Multiplayer as the menu's scene and the kept managers hold it: the lobby manager, the FishySteamworks transport and the
// player spawner on the network manager, the multiplayer panels the menu opens, and the networked prefabs.
using System.Linq;
using FishNet.Object;
using JalroRen.Scenarios;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static SceneWiring;

public static partial class Scenes
{
    /// <summary>
    /// MultiplayerPrefabs sets this to the NetworkPlayer's NetworkObject, and MultiplayerMenu hands
    /// it to the PlayerSpawner; the spawner gets null if MultiplayerMenu runs first.
    /// </summary>
    static NetworkObject networkPlayerPrefab;

    static partial void MultiplayerMenu(GameObject managers, GameObject canvas, Component menu)
    {
        // the game's Steam app: its achievements, as its Steamworks configuration lists them
        Steamworks.SteamUserStats.AppAchievements = System.Enum.GetNames(typeof(Enums.Achievement));
        // Passing true finds the network manager even while its object is inactive.
        var network = managers.GetComponentInChildren<FishNet.Managing.NetworkManager>(true).gameObject;
        network.AddComponent<FishySteamworks.FishySteamworks>();
        network.AddComponent<FishNet.Component.Spawning.PlayerSpawner>().SetPlayerPrefab(networkPlayerPrefab);
        Make<LobbyManager>("LobbyManager", managers.transform).gameObject.ChildActive().transform.SetAsFirstSibling(); // ends before the network manager it lets go of

        var holder = Make("Prefabs", canvas.transform); // the panels are prefabs the panel manager makes copies of
        var panels = canvas.GetComponentInChildren<MenuPanelManager>(true);
        // entityObjects is the panel manager's list of panel entries, read by reflection.
        var entries = (System.Collections.IList)Get(panels, "entityObjects");
        // The entries are instances of MenuPanelManager's non-public nested PanelObject type, so
        // Add builds each one by reflection with its name and gameObj fields, registering one
        // panel under its enum key.
        var entry = typeof(MenuPanelManager).GetNestedType("PanelObject", System.Reflection.BindingFlags.NonPublic);
        void Add(Enums.MenuPanelPrefab name, InstantiatedPanel panel) => entries.Add(New(entry, "name", name, "gameObj", panel));
        Add(Enums.MenuPanelPrefab.MultiplayerMenu, MenuPanel<MultiplayerCanvas>(holder.transform));
        // The list item is built under the holder and given to the LobbyListPanel as its
        // itemPrefab.
        var item = Make("LobbyListItem", holder.transform).ChildActive();
        Add(Enums.MenuPanelPrefab.LobbyListPanel, MenuPanel<LobbyListPanel>(holder.transform, ("itemPrefab", Fill(item.AddComponent<LobbyListItem>()))));
        var lobby = MenuPanel<MultiplayerLobby>(holder.transform);
        // Four player buttons, Player0 to Player3, each a filled PlayerButton child of the lobby
        // panel, go into playerButtons as an array.
        Set(lobby, "playerButtons", Enumerable.Range(0, 4).Select(i => Fill(Make("Player" + i, lobby.transform).ChildActive().AddComponent<PlayerButton>())).ToArray());
        var scroll = (ScrollRect)Get(lobby, "briefingScrollRect");
        // The ScrollRect's m_VerticalScrollbar field is set directly to a new Scrollbar child.
        Set(scroll, "m_VerticalScrollbar", Make("Scrollbar", scroll.transform).ChildActive().AddComponent<Scrollbar>());
        Add(Enums.MenuPanelPrefab.MultiplayerLobby, lobby);
    }

    /// <summary>
    /// Builds a panel named after its type with a CanvasGroup, sets the given fields, fills and
    /// completes it, then activates it and returns the component.
    /// </summary>
    static T MenuPanel<T>(Transform holder, params (string field, object value)[] fields) where T : InstantiatedPanel
    {
        var panel = Make(typeof(T).Name, holder);
        panel.AddComponent<CanvasGroup>();
        var p = panel.AddComponent<T>();
        // For example, ("itemPrefab", item) sets the LobbyListPanel's itemPrefab before Fill runs.
        foreach (var (field, value) in fields) Set(p, field, value);
        Fill(p);
        Complete(panel);
        panel.SetActive(true);
        return p;
    }

    static partial void MultiplayerPrefabs(Transform prefabs)
    {
        var input = Make("InputPanel", prefabs).ChildActive(); // the ConfirmationPanel is the menu's (MenuPrefabs)
        input.AddComponent<CanvasGroup>();
        // The yesButton exists only after Fill, so the Label child with its text goes under it
        // afterwards.
        Make("Label", ((Button)Get(Fill(input.AddComponent<InputPanel>()), "yesButton")).transform).ChildActive().AddComponent<TextMeshProUGUI>();
        Entity(prefabs, Enums.Prefab.InputPanel, input);
        var overview = Make("OperationOverview", prefabs).ChildActive();
        overview.AddComponent<Button>();
        Fill(overview.AddComponent<JalroRen.UI.OperationOverview>());
        Entity(prefabs, Enums.Prefab.OperationOverview, overview);
        var task = Make("ExpandableTask", prefabs).ChildActive();
        Fill(task.AddComponent<TextSetter>());
        Entity(prefabs, Enums.Prefab.ExpandableTask, task);

        var sync = Make("OperationStageMultiplayerSyncManager", prefabs).ChildActive();
        // The NetworkObject is added before the sync manager's behaviour.
        sync.AddComponent<NetworkObject>();
        sync.AddComponent<OperationStageMultiplayerSyncManager>();
        Entity(prefabs, Enums.Prefab.OperationStageMultiplayerSyncManager, sync);
        // One avatar prefab per listed enum value, six in all, each named after its value.
        foreach (var avatar in new[] { Enums.Prefab.PlayerNetworkAvatarAfroMale, Enums.Prefab.PlayerNetworkAvatarAfroFemale, Enums.Prefab.PlayerNetworkAvatarAsianMale,
            Enums.Prefab.PlayerNetworkAvatarAsianFemale, Enums.Prefab.PlayerNetworkAvatarCaucasianMale, Enums.Prefab.PlayerNetworkAvatarCaucasianFemale })
        {
            var go = Make(avatar.ToString(), prefabs).ChildActive();
            // Each avatar gets its NetworkObject, Animator and CapsuleCollider before its
            // PlayerNetworkAvatar is filled.
            go.AddComponent<NetworkObject>();
            go.AddComponent<Animator>();
            go.AddComponent<CapsuleCollider>();
            Entity(prefabs, avatar, Fill(go.AddComponent<PlayerNetworkAvatar>()).gameObject);
        }
        // the player object the spawner gives each connected client
        var player = Make("NetworkPlayer", prefabs).ChildActive();
        // This NetworkObject is what MultiplayerMenu passes to the PlayerSpawner.
        networkPlayerPrefab = player.AddComponent<NetworkObject>();
        player.AddComponent<NetworkPlayer>();
    }
}
