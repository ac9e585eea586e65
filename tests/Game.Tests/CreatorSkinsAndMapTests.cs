using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using JalroRen.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using UnityEngine.SceneManagement;
using static SceneWiring;

namespace Game.Tests
{
    /// <summary>The scenario editor and creator, the plane skins and the skins panel, the map's teleport.</summary>
    public class CreatorSkinsAndMapTests
    {
        /// <summary>The player clicks the button, types into its field and presses Enter.</summary>
        static void Type(CustomButton button, string text)
        {
            // The click comes first, as the player's does; the field's text is then set whole and
            // OnSubmit stands for the Enter press that commits it.
            button.CallAction();
            var input = button.GetComponentInChildren<TMP_InputField>();
            input.text = text;
            input.OnSubmit(null);
        }

        /// <summary>
        /// Single() throws when no panel of the type is open or more than one is, so every call
        /// also checks that exactly one is on screen.
        /// </summary>
        static T Open<T>() where T : Component => Object.FindObjectsOfType<T>().Single();

        /// <summary>A button of the panel by its name, or a row of its lists by its label.</summary>
        static CustomButton Find(Component panel, string name) => panel.GetComponentsInChildren<CustomButton>().First(b => b.name == name || b.GetButtonText()?.text == name);

        /// <summary>
        /// The button is read from the panel's own field by reflection. One frame runs so the panel
        /// it opens or closes is in place before the next lookup.
        /// </summary>
        static void Click(Component panel, string field) { ((CustomButton)Get(panel, field)).CallAction(); Engine.RunFrames(1); }

        /// <summary>
        /// Needs exactly one open ConfirmationPanel, so each Confirm also proves the dialog was
        /// shown.
        /// </summary>
        static void Confirm() { ((Button)Get(Open<ConfirmationPanel>(), "yesButton")).onClick.Invoke(); Engine.RunFrames(1); }

        [Fact]
        public void CreatedScenarioIsSavedListedEditedAndDeleted()
        {
            Engine.Clear(true);
            // The game's load-time initialisers run before the menu scene loads, as they do when a
            // build starts.
            Application.RunInitializeOnLoadMethods(typeof(ScenarioCreatorPanel).Assembly);
            Steamworks.SteamAPI.Init();
            Scenes.Register();
            SceneManager.LoadScene("MainMenu");
            // Two frames let the loaded menu come up before MainMenu.GetInstance is read.
            Engine.RunFrames(2);
            var menu = MainMenu.GetInstance();
            var file = Path.Combine(Application.streamingAssetsPath, "Scenarios", "Keflavik", "Scenario", "Morning turnaround.txt");
            // A file left by an earlier run is removed, so the File.Exists checks below start from
            // nothing.
            if (File.Exists(file)) File.Delete(file);

            // Extras, the scenario editor, Create: one plane, arriving from Heathrow and leaving for Vagar, refuelled
            MenuPanelManager.GetInstance().OpenNewPanel(Enums.MenuPanelPrefab.ScenarioEditor);
            Engine.RunFrames(1);
            Click(Open<ScenarioEditorPanel>(), "customCreate");
            var creator = Open<ScenarioCreatorPanel>();
            Click(creator, "planeCreate");
            var plane = creator.GetComponentInChildren<ScenarioCreatorPlaneButton>();
            plane.GetPlaneSelector().CallAction();
            Type(plane.GetPlaneButton(Enums.ScenarioCreatorPlaneButtons.ArrivalAP), "EGLL");
            Type(plane.GetPlaneButton(Enums.ScenarioCreatorPlaneButtons.DepartureAP), "EKVG");
            // The flight typed as "451" is saved as "FI451" (checked below), and the editor shows
            // "451" again when the scenario is reopened.
            Type(plane.GetPlaneButton(Enums.ScenarioCreatorPlaneButtons.Flight), "451");
            Find(creator, "Fuel").CallAction();
            Assert.Equal(new[] { Enums.ScenarioCreatorTasks.Fuel }, plane.GetSelectedTaskList());

            // a name the menu already lists is refused
            Type(Find(creator, "Name"), "FirstDeparture");
            // FirstDeparture is a name the menu already lists, so the save is refused.
            Click(creator, "customSave");
            Assert.Equal("A scenario with this name already exists", ((TextMeshProUGUI)Get(Open<ConfirmationPanel>(), "text")).text);
            Confirm();
            // Nothing is written when the name is refused.
            Assert.False(File.Exists(file));

            Type(Find(creator, "Name"), "Morning turnaround");
            Click(creator, "customSave");
            Confirm();
            // The saved file holds one "key|value" per line. A line without '|' would throw at
            // l[1], and a repeated key would throw in ToDictionary.
            var saved = File.ReadAllLines(file).Select(l => l.Split('|')).ToDictionary(l => l[0], l => l[1]);
            Assert.Equal(("1", "ArrivalAndDeparture", "FI451", "EKVG", "Fuel"), (saved["PlayerOperationsCount"], saved["PlayerOperation_0_OperationType"],
                saved["PlayerOperation_0_ArrivalFlightCode"], saved["PlayerOperation_0_DepartureToAirport"], saved["PlayerOperation_0_OperationTask_0"]));
            // The menu lists the new scenario straight after the save, without a restart.
            Assert.NotNull(menu.GetScenarioData(EAirportType.Keflavik, "Morning turnaround"));

            // back in the editor's list, picked and edited: it shows what was saved
            Click(creator, "customBack");
            var editor = Open<ScenarioEditorPanel>();
            Find(editor, "Morning turnaround").CallAction();
            Click(editor, "customEdit");
            var edited = Open<ScenarioCreatorPanel>().GetComponentInChildren<ScenarioCreatorPlaneButton>();
            Assert.Equal(new[] { Enums.ScenarioCreatorTasks.Fuel }, edited.GetSelectedTaskList());
            Assert.Equal(("451", "EKVG"), (edited.GetPlaneButton(Enums.ScenarioCreatorPlaneButtons.Flight).GetButtonString(), edited.GetPlaneButton(Enums.ScenarioCreatorPlaneButtons.DepartureAP).GetButtonString()));
            // A scenario loaded unchanged into the creator counts as having no changes.
            Assert.False(Open<ScenarioCreatorPanel>().HasChanges());

            // and deleted from the editor: the file goes, and the menu lists it no more
            Click(Open<ScenarioCreatorPanel>(), "customBack");
            editor = Open<ScenarioEditorPanel>();
            Find(editor, "Morning turnaround").CallAction();
            Click(editor, "customDelete");
            Confirm();
            Assert.False(File.Exists(file));
            Assert.Null(menu.GetScenarioData(EAirportType.Keflavik, "Morning turnaround"));
        }

        /// <summary>The community's skins folder, where the game looks for it (two folders above StreamingAssets, as it puts it).</summary>
        static string CommunitySkins => Path.Combine(Path.GetFullPath(Path.Combine(Application.streamingAssetsPath, @"..\..\")), "Community", "PlaneSkins");

        [Fact]
        public void CommunitySkinIsAppliedInTheHangarAndGivenToTheLevelsPlane()
        {
            var folder = Path.Combine(CommunitySkins, "Atlantic");
            // A folder left by an earlier run is removed, so the skin is read fresh and the .air
            // copy is made by this run.
            if (Directory.Exists(folder)) Directory.Delete(folder, true);
            Directory.CreateDirectory(folder);
            // Keys and values are split by '|' and list items by ';'. The trailing empty item ends
            // the last line with "\r\n".
            File.WriteAllText(Path.Combine(folder, "TextData.txt"), string.Join("\r\n", "SkinName|Atlantic", "Description|Faroese livery", "PlaneName|B737",
                "AirlineName|Atlantic Airways", "AirlinePrefix|RC", "BollardsIndexes|1;2", "Airports|Vagar;Keflavik", ""));
            File.WriteAllBytes(Path.Combine(folder, "Fuselage.png"), new byte[] { 137, 80, 78, 71, 13, 10, 26, 10, 0, 0, 0, 13, 73, 72, 68, 82, 0, 0, 2, 0, 0, 0, 2, 0 }); // a 512x512 PNG's header
            // The key is skinName + planeName + airlineName + skinType + "Selected": "Atlantic" +
            // "B737" + "Atlantic Airways" + "Player". It is deleted so the skin starts without a
            // stored choice.
            PlayerPrefs.DeleteKey("AtlanticB737Atlantic AirwaysPlayerSelected");
            MainMenuTests.Start();
            var skin = SkinManager.instance.GetPlaneSkin("Atlantic Airways");
            Assert.Equal(("Atlantic", "RC", "Fuselage"), (skin.skinName, skin.airlinePrefix, skin.textures2D.Single().name));
            Assert.True(File.Exists(Path.Combine(folder, "Fuselage.air"))); // the texture's compressed copy, read the next time
            // The second start reads the texture from the .air copy that the first start wrote.
            MainMenuTests.Start();
            var fuselage = SkinManager.instance.GetPlaneSkin("Atlantic Airways").textures2D.Single();
            Assert.Equal((512, 512), (fuselage.width, fuselage.height)); // read back from the copy at its size

            // the hangar: the player picks the community skin and applies it; the plane shown wears it
            var hangar = Object.FindObjectOfType<HangarManager>();
            var skinDropdown = (TMP_Dropdown)Get(hangar, "skinSelectionDropdown");
            // "Default" comes first, then the community skin.
            Assert.Equal(new[] { "Default", "Atlantic" }, skinDropdown.options.Select(o => o.text));
            // The pick takes effect through the apply button, as the player applies it.
            skinDropdown.value = 1;
            MainMenuTests.Click(((GameObject)Get(hangar, "applyButton")).GetComponent<Button>());
            // Single() requires exactly one renderer named "Fuselage" on the plane.
            bool Worn(Component plane) => plane.GetComponentsInChildren<MeshRenderer>().Single(r => r.name == "Fuselage").sharedMaterial.HasProperty("_BaseColorMap");
            Assert.True(Worn((PlaneSkinGraphics)Get(hangar, "currentGraphics")));

            // the skins panel: the default livery unticked (its row clicked, then clicked again); the scenario's plane wears the community skin
            MainMenuTests.Click(GameObject.Find("ExtrasButton").GetComponent<Button>());
            MainMenuTests.Click(GameObject.Find("skinManagerButton").GetComponent<Button>());
            var row = Object.FindObjectsOfType<SkinEditorButton>().Single(r => r.GetSkin().skinName == "Default");
            MainMenuTests.Click(row.GetButton());
            MainMenuTests.Click(row.GetButton());
            // Two Escape presses back out of the skins panel and the extras menu opened above.
            MainMenuTests.Key("<Keyboard>/escape");
            MainMenuTests.Key("<Keyboard>/escape");
            Scenes.Play("FirstDeparture");
            // The scenario's operations may still be null or empty while the level loads, hence
            // the null-conditionals. The wait is up to 600 frames.
            Assert.True(Engine.RunUntil(() => JalroRen.Scenarios.ScenarioSystem.operations?.FirstOrDefault()?.Plane != null, 600));
            Engine.RunFrames(10);
            Assert.True(Worn(JalroRen.Scenarios.ScenarioSystem.operations[0].Plane));
            // The default skin's stored choice, written by the untick, is cleared for later runs.
            PlayerPrefs.DeleteKey("DefaultB737IcelandairDefaultSelected");
            // The community folder is removed so other tests don't list the skin.
            Directory.Delete(folder, true);
        }

        [Fact]
        public void SkinUntickedInTheSkinManagerIsNoLongerGivenToPlanes()
        {
            Engine.Clear(true);
            var managers = Make("Managers");
            Fill(Make("InputManager", managers.transform).ChildActive().Add("InputManager"));
            Make<UnityEngine.EventSystems.EventSystem>("EventSystem", managers.transform).gameObject.SetActive(true);
            // The manager is filled while inactive and then activated, so its startup sees
            // planeSkins already set.
            var skins = Make<SkinManager>("SkinManager", managers.transform);
            var atlantic = new PlaneSkin { skinName = "Atlantic", planeName = "B737", airlineName = "Atlantic Airways", skinType = Enums.PlaneSkinType.Player,
                textures2D = new List<Texture2D>(), bollardPrefabIndexes = new[] { 1 }, airports = new List<EAirportType> { EAirportType.Vagar }, folderPath = "" };
            Set(skins, "planeSkins", new[] { atlantic, new PlaneSkin { skinName = "Default", planeName = "B737", airlineName = "AirportSim", skinType = Enums.PlaneSkinType.Default,
                textures2D = new List<Texture2D>(), bollardPrefabIndexes = new[] { 1 }, airports = new List<EAirportType> { EAirportType.Keflavik } } });
            skins.gameObject.SetActive(true);
            managers.SetActive(true);

            // the skins panel of the main menu: official and local skins shown, a row for each
            var row = Make<SkinEditorButton>("SkinRow");
            Fill(Set(row, "skinTypeSprites", new Sprite[3])).gameObject.SetActive(true); // an asset, as the build holds it
            var panel = Make<SkinManagerPanel>("SkinManagerPanel");
            panel.gameObject.AddComponent<CanvasGroup>();
            Set(panel, "backButton", Make("Back", panel.transform).ChildActive().AddComponent<Button>());
            Fill(Set(panel, "skinButtonPrefab", row));
            // All three filters are switched on without notifying, so the panel lists every skin
            // type and no toggle handler runs before the panel is active.
            foreach (var filter in new[] { "officialSkinsToggle", "localSkinsToggle", "steamSkinsToggle" }) ((Toggle)Get(panel, filter)).SetIsOnWithoutNotify(true);
            panel.gameObject.SetActive(true);
            // The row template is itself a SkinEditorButton and is left out.
            var rows = panel.GetComponentsInChildren<SkinEditorButton>().Where(r => r != row).ToList();
            // The rows follow the order of planeSkins.
            Assert.Equal(new[] { "Atlantic", "Default" }, rows.Select(r => r.GetSkin().skinName));
            // Default lists only Keflavik among its airports, yet it is what Vagar falls back to
            // below.
            Assert.Equal(SkinManager.instance.GetSkin("Atlantic", "B737"), SkinManager.instance.GetRandomSelectedSkin("B737", EAirportType.Vagar));

            // the first row is shown; clicking it again unticks it: planes at Vagar fall back to the default livery
            rows[0].OnClick();
            Assert.False(atlantic.selected);
            // GetInt's fallback is the opposite of the expected value, so a missing key fails the
            // check. The same holds in the check further down.
            Assert.Equal(0, PlayerPrefs.GetInt("AtlanticB737Atlantic AirwaysPlayerSelected", 1)); // kept for the next start
            Assert.Equal("Default", SkinManager.instance.GetRandomSelectedSkin("B737", EAirportType.Vagar).skinName);
            rows[0].OnClick();
            Assert.True(atlantic.selected);
            Assert.Equal(1, PlayerPrefs.GetInt("AtlanticB737Atlantic AirwaysPlayerSelected", 0));
        }

        /// <summary>
        /// A pointer click is sent straight to the object by ExecuteEvents, with no raycast, so
        /// whatever lies on top of it doesn't matter.
        /// </summary>
        static void Press(Component ui) => UnityEngine.EventSystems.ExecuteEvents.Execute(ui.gameObject,
            new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current), UnityEngine.EventSystems.ExecuteEvents.pointerClickHandler);

        /// <summary>The start's level: the player opens the tablet on its map and teleports to the apron's teleport point once it is free (Yes).</summary>
        [Fact]
        public void PlayerTeleportsFromTheMapToAFreePoint()
        {
            Scenes.OnFoot();
            // Tab is held for one frame and then let go, as a key press.
            UnityEngine.InputSystem.InputSystem.Press("<Keyboard>/tab");
            Engine.RunFrames(1);
            UnityEngine.InputSystem.InputSystem.Release("<Keyboard>/tab");
            // The tablet's opening is waited for for up to 120 frames.
            Assert.True(Engine.RunUntil(() => Tablet.IsOpened, 120));
            var tablet = Object.FindObjectOfType<Tablet>();
            var map = (MapViewController)Get(tablet, "mapViewController");
            var confirm = (UIPanel)Get(tablet, "teleportConfirmPanel");
            var player = JalroRen.Player.PlayerManager.GetInstance();
            var point = GameObject.Find("ApronTeleportPoint").GetComponentInChildren<TeleportPoint>();

            // a button for each point, named from the texts table: the apron's and the vehicles'
            var buttons = map.GetComponentsInChildren<MapButton>();
            Assert.Contains("Fuel tanker", buttons.Select(b => b.GetText()));
            // Single() requires exactly one button with this text.
            var button = buttons.Single(b => b.GetText() == "Teleport point");
            // a vehicle stands on the point: the player is told, and stays
            var blocking = Make<BoxCollider>("Vehicle");
            blocking.gameObject.layer = 9;
            // One metre off the point is near enough to block it. Five metres further on, six in
            // all, it no longer blocks.
            blocking.transform.position = point.transform.position + new Vector3(1, 0, 0);
            blocking.gameObject.SetActive(true);
            Press(button.GetButton());
            Assert.False(confirm.IsOpen);
            Assert.Equal("This teleport point is blocked", ((TMP_Text)((TMP_Text[])Get(Get(map, "messagePanel"), "texts"))[0]).text);
            Assert.NotEqual(point.transform.position, player.transform.position);

            blocking.transform.position += new Vector3(5, 0, 0); // it drives away
            Press(button.GetButton());
            Assert.True(confirm.IsOpen); // asked to confirm
            Press(confirm.transform.Find("Yes"));
            // No frame runs between the Yes click and this check, so the teleport happens within
            // the click.
            Assert.Equal(point.transform.position, player.transform.position);
            Assert.True(Engine.RunUntil(() => !Tablet.IsOpened && !Tablet.IsMoving, 120)); // the tablet put away
        }
    }
}
