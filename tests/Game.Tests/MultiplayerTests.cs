/*
 * Exercises the multiplayer menu and lobby within one process. Menu restarts the game on the
 * MainMenu scene, optionally creates the other player's Steam lobby first, and adds a second
 * FishNet network manager, remote, that acts as the other player's host or client. Host and Click
 * drive the UI as the player would. The tests then check local state, such as InstanceFinder's
 * host and client flags and LobbyManager's current lobby, as well as what remote receives through
 * broadcasts. remote and remoteLobby are static and are replaced on each Menu call, so each test
 * calls Menu before using them. Menu shuts Steam down and, unless told otherwise, starts it again.
 */
using System.Collections.Generic;
using System.Linq;
using FishNet;
using FishNet.Managing.Scened;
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
        /// <summary>
        /// The lobby the remote player created in Menu; set only when a password is passed, and
        /// compared with the lobby the local client joins.
        /// </summary>
        static CSteamID remoteLobby;
        /// <summary>
        /// The other player's network manager, created new on each Menu; its server starts only in
        /// the remote-host setup, while tests with a local host start its client instead.
        /// </summary>
        static NetworkManager remote;

        /// <summary>The main menu with what its scene adds for multiplayer: the lobby manager, the transport on the network
        /// manager, the multiplayer panels and the input and information panels. Given a password, another player's host
        /// stands in this process first: its server started and its Steam lobby (password-protected unless "").</summary>
        static void Menu(bool steam = true, string remotePassword = null)
        {
            // Steam is shut down and started again on each call, so a test that ran without it
            // does not leave later tests without it; with steam false it stays off.
            Engine.Clear(true);
            SteamAPI.Shutdown();
            if (steam) SteamAPI.Init();
            if (remotePassword != null)
            {
                // The lobby is created and the list requested at once, and index 0 of that list is
                // taken as the remote lobby.
                SteamMatchmaking.CreateLobby(ELobbyType.k_ELobbyTypePublic, 4);
                SteamMatchmaking.RequestLobbyList();
                SteamAPI.RunCallbacks();
                remoteLobby = SteamMatchmaking.GetLobbyByIndex(0);
                SteamMatchmaking.SetLobbyData(remoteLobby, "name", "Remote's game");
                SteamMatchmaking.SetLobbyData(remoteLobby, "version", Application.version);
                // An empty password is stored as an empty string, meaning no protection; any other
                // password is stored as its hash, which PasswordHasher.Verify checks later.
                SteamMatchmaking.SetLobbyData(remoteLobby, "password", remotePassword == "" ? "" : PasswordHasher.Hash(remotePassword));
                // Dispatches pending Steam callbacks after the lobby data writes, before the menu
                // loads.
                SteamAPI.RunCallbacks();
            }
            Scenes.Register();
            UnityEngine.SceneManagement.SceneManager.LoadScene("MainMenu");
            Engine.RunFrames(1); // the menu loads on the next frame
            // Added after the menu scene, as a second manager beside the menu's own.
            remote = new GameObject("OtherPlayersNetworkManager").AddComponent<NetworkManager>();
            // Only in the remote-host setup does the remote start its server; the local player
            // then joins it through the lobby list.
            if (remotePassword != null) remote.ServerManager.StartConnection();
            Engine.RunFrames(2);
        }

        /// <summary>
        /// The first instance of T whose object is active in the hierarchy, or null when there is
        /// none; tests use it to mean "the panel that is open".
        /// </summary>
        static T Open<T>() where T : Component => Object.FindObjectsOfType<T>().FirstOrDefault(p => p.gameObject.activeInHierarchy);

        /// <summary>
        /// Takes object so the values read through Get can be passed as they are; the cast to
        /// Component throws when the value is not one.
        /// </summary>
        static void Click(object button)
        {
            var go = ((Component)button).gameObject;
            ExecuteEvents.Execute(go, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
            Engine.RunFrames(2);
        }

        static void Host()
        {
            // Dismissed through its back button when it is showing; otherwise this step does
            // nothing.
            if (Open<DevicePanel>() is DevicePanel devices) Click(Get(devices, "backButton")); // the first launch asks for the devices
            Click(GameObject.Find("MultiplayerButton").GetComponent<Button>());
            Click(Get(Open<MultiplayerCanvas>(), "hostButton"));
        }

        [Fact]
        public void HostingCreatesASteamLobbyAndStartsTheHost()
        {
            Menu();
            Host();

            // IsHost: the server and a client both run in this process.
            Assert.True(InstanceFinder.IsHost);
            var lobbyId = new CSteamID(LobbyManager.Instance.Current_lobbyID);
            // The lobby name is the persona name plus "'s game", stored under
            // LobbyManager.KeyName.
            Assert.Equal(SteamFriends.GetPersonaName() + "'s game", SteamMatchmaking.GetLobbyData(lobbyId, LobbyManager.KeyName));
            Assert.NotNull(Open<MultiplayerLobby>());
        }

        [Fact]
        public void HostingWithoutSteamStartsNothing()
        {
            // Steam is left off, so hosting meets an uninitialized Steam.
            Menu(steam: false);
            var errors = new List<string>();
            // Only exceptions are recorded, and the handler is removed right after Host so it
            // collects nothing from later steps.
            Application.LogCallback log = (message, stack, type) => { if (type == LogType.Exception) errors.Add(message); };
            Application.logMessageReceived += log;
            Host();
            Application.logMessageReceived -= log;
            SteamAPI.Init(); // back for the tests that follow

            // The failed attempt starts no server and leaves the player on the multiplayer canvas,
            // with no lobby panel.
            Assert.False(InstanceFinder.IsServer);
            Assert.Contains(errors, e => e.Contains("not initialized"));
            Assert.NotNull(Open<MultiplayerCanvas>());
            Assert.Null(Open<MultiplayerLobby>());
        }

        [Fact]
        public void LobbyListShowsTheLobbiesCreated()
        {
            // An empty password gives an unprotected remote lobby, listed and joinable without a
            // prompt.
            Menu(remotePassword: "");
            Click(GameObject.Find("MultiplayerButton").GetComponent<Button>());
            Click(Get(Open<MultiplayerCanvas>(), "findLobbyButton"));

            var items = Open<LobbyListPanel>().GetComponentsInChildren<LobbyListItem>();
            // Assert.Single requires exactly one item, the remote lobby, and returns it so its
            // label can be checked against the name set in Menu.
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
            // Yes confirms the typed text as the lobby password.
            Click(Get(input, "yesButton"));

            // The lobby data holds a hash that verifies the right password and rejects a wrong
            // one.
            var hash = SteamMatchmaking.GetLobbyData(new CSteamID(LobbyManager.Instance.Current_lobbyID), "password");
            Assert.True(PasswordHasher.Verify("secret", hash));
            Assert.False(PasswordHasher.Verify("wrong", hash));
            // The lobby panel's password label switches to the localized YES text.
            Assert.Equal(TextManager.GetStaticText("YES"), ((TextMeshProUGUI)Get(Open<MultiplayerLobby>(), "setPasswordButtonTextDesc")).text);
        }

        [Fact]
        public void PasswordProtectedLobbyJoinsOnlyWithTheRightPassword()
        {
            Menu(remotePassword: "secret");
            Click(GameObject.Find("MultiplayerButton").GetComponent<Button>());
            Click(Get(Open<MultiplayerCanvas>(), "findLobbyButton"));

            // Wrong first, then right: the same lobby is clicked twice, and only the second
            // attempt may join.
            foreach (var password in new[] { "wrong", "secret" })
            {
                Click(Open<LobbyListPanel>().GetComponentInChildren<LobbyListItem>().GetButton());
                var input = Open<InputPanel>();
                ((TMP_InputField)Get(input, "inputField")).text = password;
                Click(Get(input, "yesButton"));
                if (password == "wrong")
                {
                    Assert.False(InstanceFinder.IsClient);
                    // A mismatch shows the localized message in a confirmation, which must be
                    // dismissed before the next try.
                    Assert.Equal(TextManager.GetStaticText("PASSWORD_MISMATCH"), ((TextMeshProUGUI)Get(Open<ConfirmationPanel>(), "text")).text);
                    Click(Get(Open<ConfirmationPanel>(), "yesButton"));
                }
            }

            // Joined as a client only, not as host, and into the lobby the remote created.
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
            // The remote client registers one handler per broadcast type, each appending its value
            // as text, so the order of received shows the order of sending.
            remote.ClientManager.StartConnection();
            remote.ClientManager.RegisterBroadcast<LobbyManager.NetworkGameModeData>(d => received.Add(d.gameMode.ToString()));
            remote.ClientManager.RegisterBroadcast<LobbyManager.NetworkEAirportData>(d => received.Add(d.airportType.ToString()));
            remote.ClientManager.RegisterBroadcast<LobbyManager.NetworkScenarioData>(d => received.Add(d.scenarioName));

            Click(Get(Open<MultiplayerLobby>(), "gameModeChoiceButton"));
            Click(Get(Open<GameModePanel>(), "freePlayModeButton"));
            // The airport is set through LobbyManager directly instead of through a panel.
            LobbyManager.Instance.SetAirport(EAirportType.Keflavik);

            var scenario = MainMenu.GetInstance().GetFirstScenario(EAirportType.Keflavik).ScenarioName;
            // Three broadcasts in order: game mode, airport, then that airport's first scenario,
            // which follows from setting the airport.
            Assert.Equal(new[] { "FreePlay", "Keflavik", scenario }, received);
            Assert.Equal("FreePlay", ((TextMeshProUGUI)Get(Open<MultiplayerLobby>(), "gameModeChoiceButtonTextDesc")).text);
        }

        [Fact]
        public void JoinedClientTakesTheHostsSettingsAndLeavesWhenKicked()
        {
            Menu(remotePassword: "");
            Click(GameObject.Find("MultiplayerButton").GetComponent<Button>());
            Click(Get(Open<MultiplayerCanvas>(), "findLobbyButton"));
            Click(Open<LobbyListPanel>().GetComponentInChildren<LobbyListItem>().GetButton());
            Assert.True(InstanceFinder.IsClientOnly);
            Assert.False(((Button)Get(Open<MultiplayerLobby>(), "gameModeChoiceButton")).interactable); // only the host chooses

            // The remote host pushes a game mode and a password flag; the client applies both, and
            // its panel labels follow.
            remote.ServerManager.Broadcast(new LobbyManager.NetworkGameModeData { gameMode = Enums.GameMode.FreePlay });
            remote.ServerManager.Broadcast(new LobbyManager.NetworkPasswordData { PasswordProtected = true });
            Assert.Equal(Enums.GameMode.FreePlay, LobbyManager.Instance.GetGameMode());
            Assert.Equal("FreePlay", ((TextMeshProUGUI)Get(Open<MultiplayerLobby>(), "gameModeChoiceButtonTextDesc")).text);
            Assert.Equal(TextManager.GetStaticText("YES"), ((TextMeshProUGUI)Get(Open<MultiplayerLobby>(), "setPasswordButtonTextDesc")).text);

            // Sent to the single client connected to the remote server, which is the local player.
            remote.ServerManager.Broadcast(remote.ServerManager.Clients.Values.Single(), new NetworkKickPlayer());
            // Sixty frames for the disconnect; afterwards the client is stopped and the lobby id
            // is back to 0.
            Engine.RunFrames(60);
            Assert.False(InstanceFinder.IsClient);
            Assert.Equal(0UL, LobbyManager.Instance.Current_lobbyID);
        }

        [Fact]
        public void HostKicksAnotherPlayer()
        {
            Menu();
            Host();
            // Counts the kick broadcasts that reach the remote client; exactly one is expected.
            int kicked = 0;
            remote.ClientManager.StartConnection();
            remote.ClientManager.RegisterBroadcast<NetworkKickPlayer>(k => kicked++);
            Engine.RunFrames(2);
            var other = LocalNetworkManager.GetInstance().GetPlayer(remote.ClientManager.Connection.ClientId); // spawned by the PlayerSpawner
            other.accountId = 76561197960265730UL; // set by the other player's own client in its process

            // KickPlayer is given the player object; the count shows one kick reached that
            // player's client.
            LobbyManager.Instance.KickPlayer(other);

            Assert.Equal(1, kicked);
        }

        /// <summary>The lobby's scenario list, both filters off and the standard one on again (nothing picked), then Turnaround
        /// picked: the lobby's briefing shows its one operation.</summary>
        [Fact]
        public void ScenarioPickedInTheLobbyShowsItsOperations()
        {
            Menu();
            Host();
            Click(Get(Open<MultiplayerLobby>(), "gameModeChoiceButton"));
            Click(Get(Open<GameModePanel>(), "scenarioModeButton"));
            Click(Get(Open<MultiplayerLobby>(), "airportChoiceButton"));
            Click(Open<AirportButton>().GetComponent<Button>());
            Click(Get(Open<MultiplayerLobby>(), "scenarioChoiceButton"));
            var scenarios = Open<ScenerioPanel>();
            // The same filter toggle is clicked twice, leaving it as it started.
            Click(Get(scenarios, "standarToggle"));
            Click(Get(scenarios, "standarToggle"));
            Click(Get(scenarios, "playButton")); // nothing picked: the list stays
            Assert.Same(scenarios, Open<ScenerioPanel>());
            // Picked by scenario name among the list's toggles; Single throws unless exactly one
            // toggle has that name.
            Click(scenarios.GetComponentsInChildren<ScenarioToggle>().Single(t => t.Data.ScenarioName == "Turnaround").BasicToggle.GetToggle());
            Click(Get(scenarios, "playButton"));
            // The lobby's visibleOperations list, read through Get, holds exactly one entry.
            Assert.Single((System.Collections.IList)Get(Open<MultiplayerLobby>(), "visibleOperations"));
        }

        [Fact]
        public void LocalNetworkManagerFindsTheOwnedPlayerAndLoadsMapsForThePlayers()
        {
            Menu();
            Host();

            var network = LocalNetworkManager.GetInstance();
            var player = network.GetOwnedPlayer(); // spawned for the host's client by the PlayerSpawner
            Assert.True(network.MultiplayerEnabled);
            // The owner is the host's own client connection, so the owned player belongs to this
            // process.
            Assert.Equal(InstanceFinder.ClientManager.Connection, player.Owner);
            Assert.True(player.GetIsRoomOwner());
            Assert.Equal(SteamFriends.GetPersonaName(), player.GetAccountName());
            // The lobby's first player button shows the host's persona name.
            var first = ((PlayerButton[])Get(Open<MultiplayerLobby>(), "playerButtons"))[0];
            Assert.Equal(SteamFriends.GetPersonaName(), ((TextMeshProUGUI)Get(first, "playerEntryLabel")).text);

            // The environment scene's name comes from the Keflavik scene references in Resources.
            var airport = Resources.Load<AirportSceneReferences>("Airports/Keflavik").AirportEnviroScene;
            // Loaded through the network manager for the players with ReplaceOption.None, so the
            // current scenes stay loaded; the next checks expect it to become the active scene.
            network.MultiplayerLoadMaps(new List<string> { airport }, ReplaceOption.None, 0);
            Engine.RunFrames(2);
            Assert.Equal(airport, UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            Assert.NotNull(GameObject.Find("Environment"));
            // The same player object is still the owned one after the map load.
            Assert.Same(player, network.GetOwnedPlayer());
        }

        [Fact]
        public void TwoPlayersStartAHostedScenarioTogether()
        {
            // Both weather lookups are set to one local address with an {icao} placeholder before
            // the level that reads them loads.
            JalroRen.Weather.WeatherSystem.MetarDataAddress = JalroRen.Weather.WeatherSystem.MetarDataFallbackAddress = "http://127.0.0.1:9/metar?stationString={icao}";
            Menu();
            Host();
            Click(Get(Open<MultiplayerLobby>(), "setPasswordButton"));
            ((TMP_InputField)Get(Open<InputPanel>(), "inputField")).text = "secret";
            Click(Get(Open<InputPanel>(), "yesButton"));
            // the other player, in its own process: enters the lobby's password, joins the lobby on Steam, connects to the host
            var lobbyId = new CSteamID(LobbyManager.Instance.Current_lobbyID);
            Assert.True(PasswordHasher.Verify("secret", SteamMatchmaking.GetLobbyData(lobbyId, "password")));
            // The other user joins the Steam lobby; true means the join call succeeded.
            Assert.True(SteamMatchmaking.JoinLobbyAs(SteamUser.OtherUser, lobbyId));
            // The remote manager connects as a client through the Steamworks transport added here;
            // false selects the client side.
            remote.gameObject.AddComponent<FishySteamworks.FishySteamworks>().StartConnection(false);
            var other = LocalNetworkManager.GetInstance().GetPlayer(remote.ClientManager.Connection.ClientId);
            other.accountId = SteamUser.OtherUser.m_SteamID; // set by the other player's own client in its process
            Engine.RunFrames(2);
            // Two of the lobby's player buttons now hold a network player: the host and the player
            // who just joined.
            Assert.Equal(2, ((PlayerButton[])Get(Open<MultiplayerLobby>(), "playerButtons")).Count(b => Get(b, "networkPlayer") != null));

            Click(Get(Open<MultiplayerLobby>(), "gameModeChoiceButton"));
            Click(Get(Open<GameModePanel>(), "scenarioModeButton"));
            Click(Get(Open<MultiplayerLobby>(), "airportChoiceButton"));
            Click(Open<AirportButton>().GetComponent<Button>());
            Click(Get(Open<MultiplayerLobby>(), "scenarioChoiceButton"));
            var scenarios = Open<ScenerioPanel>();
            Click(scenarios.GetComponentsInChildren<ScenarioToggle>().Single(t => t.Data.ScenarioName == "FirstDeparture").BasicToggle.GetToggle());
            Click(Get(scenarios, "playButton"));
            Assert.Equal("FirstDeparture", LobbyManager.Instance.GetSelectedScenarioName());
            // The stage list before starting, so the wait below can tell a new list from this one
            // by reference.
            var earlier = JalroRen.Scenarios.ScenarioSystem.OperationStages;
            Click(Get(Open<MultiplayerLobby>(), "startGameButton"));
            Assert.True(Engine.RunUntil(() => Object.FindObjectOfType<MapLoader>() is MapLoader loader && ((Button)Get(loader, "playButton")).gameObject.activeInHierarchy, 600));
            Click(Get(Object.FindObjectOfType<MapLoader>(), "playButton"));
            remote.Run(other.ServerRpcCmdNotifyAboutPlayerReadiness); // the other player's loader, in its process

            // both ready: the host loads GlobalLogic for both and the scenario's first stage starts
            Assert.True(Engine.RunUntil(() => JalroRen.Scenarios.ScenarioSystem.OperationStages is var s && s != earlier && s?.Count > 1 && s[0].Started, 600));
            // The loader is gone once the scenario runs.
            Assert.Null(Object.FindObjectOfType<MapLoader>());
            var stages = JalroRen.Scenarios.ScenarioSystem.OperationStages;
            remote.Run(stages[0].Start); // the other player's scenario starts the same stage in its process
            Assert.True(Engine.RunUntil(() => stages[1].Started, 10)); // 2/2: the server spawned the plane, the clients placed it
            // The first stage is completed once both processes have started it, and the plane it
            // brought in is spawned on the network.
            Assert.True(stages[0].IsCompleted);
            Assert.True(stages[0].Operation.Plane.NetworkObject.IsSpawned);
            remote.Run(stages[1].Start);
            Assert.True(Engine.RunUntil(() => stages[1].IsCompleted, 10)); // the next stage started on both
        }
    }
}
