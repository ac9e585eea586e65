using System.Collections.Generic;
using System.Linq;
using FishNet;
using FishNet.Managing.Scened;
using FishNet.Object;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static SceneWiring;
using NetworkManager = FishNet.Managing.NetworkManager;

namespace Game.Tests
{
    public class MultiplayerTests
    {
        static GameObject prefabs;
        static CSteamID remoteLobby;
        static NetworkManager remote;

        /// <summary>The main menu with what its scene adds for multiplayer: the lobby manager, the transport on the network
        /// manager, the multiplayer panels and the input and information panels. Given a password, another player's host
        /// stands in this process first: its server started and its Steam lobby (password-protected unless "").</summary>
        static void Menu(bool steam = true, string remotePassword = null)
        {
            Engine.Clear(true);
            SteamAPI.Shutdown();
            if (steam) SteamAPI.Init();
            if (remotePassword != null)
            {
                SteamMatchmaking.CreateLobby(ELobbyType.k_ELobbyTypePublic, 4);
                SteamMatchmaking.RequestLobbyList();
                SteamAPI.RunCallbacks();
                remoteLobby = SteamMatchmaking.GetLobbyByIndex(0);
                SteamMatchmaking.SetLobbyData(remoteLobby, "name", "Remote's game");
                SteamMatchmaking.SetLobbyData(remoteLobby, "version", Application.version);
                SteamMatchmaking.SetLobbyData(remoteLobby, "password", remotePassword == "" ? "" : PasswordHasher.Hash(remotePassword));
                SteamAPI.RunCallbacks();
            }
            Scenes.Register();
            UnityEngine.SceneManagement.SceneManager.LoadScene("MainMenu");
            Engine.RunFrames(1); // the menu comes a frame after the kept managers
            var network = Object.FindObjectOfType<NetworkManager>();
            network.gameObject.AddComponent<FishySteamworks.FishySteamworks>();
            Make<LobbyManager>("LobbyManager", network.transform.parent).gameObject.SetActive(true);
            remote = new GameObject("OtherPlayersNetworkManager").AddComponent<NetworkManager>();
            if (remotePassword != null) remote.ServerManager.StartConnection();

            prefabs = Make("Prefabs");
            Object.DestroyImmediate(EntityManager.GetInstance().gameObject); // for now the test's own prefabs stand in the kept one's place
            var entities = Make("EntityManager");
            var input = Make("InputPanel", prefabs.transform).ChildActive();
            input.AddComponent<CanvasGroup>();
            Make("Label", ((Button)Get(Fill(input.AddComponent<InputPanel>()), "yesButton")).transform).ChildActive().AddComponent<TextMeshProUGUI>();
            var info = Make("ConfirmationPanel", prefabs.transform).ChildActive();
            info.AddComponent<CanvasGroup>();
            Make("Label", ((Button)Get(Fill(info.AddComponent<ConfirmationPanel>()), "yesButton")).transform).ChildActive().AddComponent<TextMeshProUGUI>();
            var overview = Make("OperationOverview", prefabs.transform).ChildActive();
            overview.AddComponent<Button>();
            Fill(overview.AddComponent<JalroRen.UI.OperationOverview>());
            var task = Make("ExpandableTask", prefabs.transform).ChildActive();
            Fill(task.AddComponent<TextSetter>());
            var manager = entities.AddComponent<EntityManager>();
            var entry = typeof(EntityManager).GetNestedType("EntityObject", System.Reflection.BindingFlags.NonPublic);
            var entries = (System.Collections.IList)System.Activator.CreateInstance(typeof(List<>).MakeGenericType(entry));
            foreach (var (name, go) in new[] { (Enums.Prefab.InputPanel, input), (Enums.Prefab.ConfirmationPanel, info), (Enums.Prefab.OperationOverview, overview), (Enums.Prefab.ExpandableTask, task) })
                entries.Add(New(entry, "gameObj", go, "name", name));
            Set(manager, "entityObjects", entries);
            entities.SetActive(true);

            var panels = (Dictionary<Enums.MenuPanelPrefab, InstantiatedPanel>)Get(MenuPanelManager.GetInstance(), "prefabs");
            panels[Enums.MenuPanelPrefab.MultiplayerMenu] = Panel<MultiplayerCanvas>();
            var item = Make("LobbyListItem", prefabs.transform).ChildActive();
            panels[Enums.MenuPanelPrefab.LobbyListPanel] = Panel<LobbyListPanel>(("itemPrefab", Fill(item.AddComponent<LobbyListItem>())));
            var lobby = Panel<MultiplayerLobby>();
            Set(lobby, "playerButtons", Enumerable.Range(0, 4).Select(i => Fill(Make("Player" + i, lobby.transform).ChildActive().AddComponent<PlayerButton>())).ToArray());
            var scroll = (ScrollRect)Get(lobby, "briefingScrollRect");
            Set(scroll, "m_VerticalScrollbar", Make("Scrollbar", scroll.transform).ChildActive().AddComponent<Scrollbar>());
            panels[Enums.MenuPanelPrefab.MultiplayerLobby] = lobby;
            Engine.RunFrames(2);
        }

        static T Panel<T>(params (string field, object value)[] fields) where T : InstantiatedPanel
        {
            var panel = Make(typeof(T).Name, prefabs.transform);
            panel.AddComponent<CanvasGroup>();
            var p = panel.AddComponent<T>();
            foreach (var (field, value) in fields) Set(p, field, value);
            Fill(p);
            Complete(panel);
            panel.SetActive(true);
            return p;
        }

        static T Open<T>() where T : Component => Object.FindObjectsOfType<T>().FirstOrDefault(p => p.gameObject.activeInHierarchy);

        static void Click(object button)
        {
            var go = ((Button)button).gameObject;
            ExecuteEvents.Execute(go, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
            Engine.RunFrames(2);
        }

        static void Host()
        {
            MainMenu.GetInstance().OnMultiplayerClicked();
            Click(Get(Open<MultiplayerCanvas>(), "hostButton"));
        }

        /// <summary>The player spawned for a connection, as the scene's PlayerSpawner does.</summary>
        static NetworkPlayer Spawn(FishNet.Connection.NetworkConnection connection)
        {
            var go = new GameObject("NetworkPlayer");
            go.AddComponent<NetworkObject>();
            var player = go.AddComponent<NetworkPlayer>();
            InstanceFinder.ServerManager.Spawn(go, connection);
            Engine.RunFrames(2);
            return player;
        }

        [Fact]
        public void HostingCreatesASteamLobbyAndStartsTheHost()
        {
            Menu();
            Host();

            Assert.True(InstanceFinder.IsHost);
            var lobbyId = new CSteamID(LobbyManager.Instance.Current_lobbyID);
            Assert.Equal(SteamFriends.GetPersonaName() + "'s game", SteamMatchmaking.GetLobbyData(lobbyId, LobbyManager.KeyName));
            Assert.NotNull(Open<MultiplayerLobby>());
        }

        [Fact]
        public void HostingWithoutSteamStartsNothing()
        {
            Menu(steam: false);
            var errors = new List<string>();
            Application.LogCallback log = (message, stack, type) => { if (type == LogType.Exception) errors.Add(message); };
            Application.logMessageReceived += log;
            Host();
            Application.logMessageReceived -= log;
            SteamAPI.Init(); // back for the tests that follow

            Assert.False(InstanceFinder.IsServer);
            Assert.Contains(errors, e => e.Contains("not initialized"));
            Assert.NotNull(Open<MultiplayerCanvas>());
            Assert.Null(Open<MultiplayerLobby>());
        }

        [Fact]
        public void LobbyListShowsTheLobbiesCreated()
        {
            Menu(remotePassword: "");
            MainMenu.GetInstance().OnMultiplayerClicked();
            Click(Get(Open<MultiplayerCanvas>(), "findLobbyButton"));

            var items = Open<LobbyListPanel>().GetComponentsInChildren<LobbyListItem>();
            Assert.Equal("Remote's game", Assert.Single(items).GetComponentInChildren<TextMeshProUGUI>().text);
        }

        [Fact]
        public void HostSetsTheLobbyPasswordInTheLobbyPanel()
        {
            Menu();
            Host();
            Click(Get(Open<MultiplayerLobby>(), "setPasswordButton"));
            var input = Open<InputPanel>();
            ((TMP_InputField)Get(input, "inputField")).text = "secret";
            Click(Get(input, "yesButton"));

            var hash = SteamMatchmaking.GetLobbyData(new CSteamID(LobbyManager.Instance.Current_lobbyID), "password");
            Assert.True(PasswordHasher.Verify("secret", hash));
            Assert.False(PasswordHasher.Verify("wrong", hash));
            Assert.Equal(TextManager.GetStaticText("YES"), ((TextMeshProUGUI)Get(Open<MultiplayerLobby>(), "setPasswordButtonTextDesc")).text);
        }

        [Fact]
        public void PasswordProtectedLobbyJoinsOnlyWithTheRightPassword()
        {
            Menu(remotePassword: "secret");
            MainMenu.GetInstance().OnMultiplayerClicked();
            Click(Get(Open<MultiplayerCanvas>(), "findLobbyButton"));

            foreach (var password in new[] { "wrong", "secret" })
            {
                Click(Open<LobbyListPanel>().GetComponentInChildren<LobbyListItem>().GetButton());
                var input = Open<InputPanel>();
                ((TMP_InputField)Get(input, "inputField")).text = password;
                Click(Get(input, "yesButton"));
                if (password == "wrong")
                {
                    Assert.False(InstanceFinder.IsClient);
                    Assert.Equal(TextManager.GetStaticText("PASSWORD_MISMATCH"), ((TextMeshProUGUI)Get(Open<ConfirmationPanel>(), "text")).text);
                    Click(Get(Open<ConfirmationPanel>(), "yesButton"));
                }
            }

            Assert.True(InstanceFinder.IsClientOnly);
            Assert.Equal(remoteLobby.m_SteamID, LobbyManager.Instance.Current_lobbyID);
            Assert.NotNull(Open<MultiplayerLobby>());
        }

        [Fact]
        public void ChosenGameModeAndAirportReachTheClients()
        {
            Menu();
            Host();
            var received = new List<string>();
            remote.ClientManager.StartConnection();
            remote.ClientManager.RegisterBroadcast<LobbyManager.NetworkGameModeData>(d => received.Add(d.gameMode.ToString()));
            remote.ClientManager.RegisterBroadcast<LobbyManager.NetworkEAirportData>(d => received.Add(d.airportType.ToString()));
            remote.ClientManager.RegisterBroadcast<LobbyManager.NetworkScenarioData>(d => received.Add(d.scenarioName));

            Click(Get(Open<MultiplayerLobby>(), "gameModeChoiceButton"));
            Click(Get(Open<GameModePanel>(), "freePlayModeButton"));
            LobbyManager.Instance.SetAirport(EAirportType.Keflavik);

            var scenario = MainMenu.GetInstance().GetFirstScenario(EAirportType.Keflavik).ScenarioName;
            Assert.Equal(new[] { "FreePlay", "Keflavik", scenario }, received);
            Assert.Equal("FreePlay", ((TextMeshProUGUI)Get(Open<MultiplayerLobby>(), "gameModeChoiceButtonTextDesc")).text);
        }

        [Fact]
        public void JoinedClientTakesTheHostsSettingsAndLeavesWhenKicked()
        {
            Menu(remotePassword: "");
            MainMenu.GetInstance().OnMultiplayerClicked();
            Click(Get(Open<MultiplayerCanvas>(), "findLobbyButton"));
            Click(Open<LobbyListPanel>().GetComponentInChildren<LobbyListItem>().GetButton());
            Assert.True(InstanceFinder.IsClientOnly);
            Assert.False(((Button)Get(Open<MultiplayerLobby>(), "gameModeChoiceButton")).interactable); // only the host chooses

            remote.ServerManager.Broadcast(new LobbyManager.NetworkGameModeData { gameMode = Enums.GameMode.FreePlay });
            remote.ServerManager.Broadcast(new LobbyManager.NetworkPasswordData { PasswordProtected = true });
            Assert.Equal(Enums.GameMode.FreePlay, LobbyManager.Instance.GetGameMode());
            Assert.Equal("FreePlay", ((TextMeshProUGUI)Get(Open<MultiplayerLobby>(), "gameModeChoiceButtonTextDesc")).text);
            Assert.Equal(TextManager.GetStaticText("YES"), ((TextMeshProUGUI)Get(Open<MultiplayerLobby>(), "setPasswordButtonTextDesc")).text);

            remote.ServerManager.Broadcast(remote.ServerManager.Clients.Values.Single(), new NetworkKickPlayer());
            Engine.RunFrames(60);
            Assert.False(InstanceFinder.IsClient);
            Assert.Equal(0UL, LobbyManager.Instance.Current_lobbyID);
        }

        [Fact]
        public void HostKicksAnotherPlayer()
        {
            Menu();
            Host();
            int kicked = 0;
            remote.ClientManager.StartConnection();
            remote.ClientManager.RegisterBroadcast<NetworkKickPlayer>(k => kicked++);
            Spawn(InstanceFinder.ClientManager.Connection);
            var other = Spawn(remote.ClientManager.Connection);
            other.accountId = 76561197960265730UL; // set by the other player's own client in its process

            LobbyManager.Instance.KickPlayer(other);

            Assert.Equal(1, kicked);
        }

        [Fact]
        public void LocalNetworkManagerFindsTheOwnedPlayerAndLoadsMapsForThePlayers()
        {
            Menu();
            Host();
            var player = Spawn(InstanceFinder.ClientManager.Connection);

            var network = LocalNetworkManager.GetInstance();
            Assert.True(network.MultiplayerEnabled);
            Assert.Same(player, network.GetOwnedPlayer());
            Assert.True(player.GetIsRoomOwner());
            Assert.Equal(SteamFriends.GetPersonaName(), player.GetAccountName());
            var first = ((PlayerButton[])Get(Open<MultiplayerLobby>(), "playerButtons"))[0];
            Assert.Equal(SteamFriends.GetPersonaName(), ((TextMeshProUGUI)Get(first, "playerEntryLabel")).text);

            var airport = Resources.Load<AirportSceneReferences>("Airports/Keflavik").AirportEnviroScene;
            network.MultiplayerLoadMaps(new List<string> { airport }, ReplaceOption.None, 0);
            Engine.RunFrames(2);
            Assert.Equal(airport, UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            Assert.NotNull(GameObject.Find("Environment"));
            Assert.Same(player, network.GetOwnedPlayer());
        }
    }
}
