// The main menu's part of the start: the main buttons and the panels they open (the menu's own and the MenuPanelManager's
// prefabs, with their names for the crumbs), the settings pages, key rebinding, devices, the hangar, and the editor's prefabs.
using System.Collections.Generic;
using System.Linq;
using JalroRen.Settings;
using JalroRen.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static SceneWiring;

public static partial class Scenes
{
    /// <summary>The actions the controls page offers to rebind (the keys the game's texts name), by "Map/Action" and binding.</summary>
    public static readonly (string action, int binding)[] Rebindable = { ("Player/Flashlight", 0), ("Player/Jump", 0), ("Player/Sprint", 0),
        ("Player/Crouch", 0), ("Global/Interaction", 0), ("Player/ToggleTablet", 0) };

    /// <summary>
    /// Wires the main menu scene's hangar, panels, settings and main buttons. The settings panel is
    /// built before the buttons array because SettingsButton's click needs settings.Init.
    /// EditorPanels runs last and registers the editor and creator with the same manager the other
    /// prefab panels went to.
    /// </summary>
    static partial void MenuPanels(GameObject managers, GameObject canvas, Component menu)
    {
        // A plain cast, so a menu component that is not a MainMenu throws InvalidCastException
        // here before anything is wired.
        var mainMenu = (MainMenu)menu;
        // Resources.Load gives null when no PlanesList sits at that path, and the field then holds
        // null.
        Set(mainMenu, "planeList", Resources.Load<JalroRen.Scenarios.PlanesList>("Planes/PlanesList")); // the planes the creator offers
        // the hangar's choices
        var hangar = canvas.GetComponentInChildren<HangarManager>(true);
        ((TMP_Dropdown)Get(hangar, "aircraftSelectionDropdown")).onValueChanged.AddPersistentListener(hangar.SelectAircraft);
        ((TMP_Dropdown)Get(hangar, "skinSelectionDropdown")).onValueChanged.AddPersistentListener(hangar.SelectSkin);
        // The hangar holds its apply control as a GameObject, so the Button is taken from it when
        // present and added otherwise, leaving one Button to carry the Apply listener.
        var apply = (GameObject)Get(hangar, "applyButton");
        (apply.GetComponent<Button>() ?? apply.AddComponent<Button>()).onClick.AddPersistentListener(hangar.Apply);

        // the menu's own panels: their names in the crumbs, the difficulty buttons of the scenario lists, the tutorials
        var panelNames = new Dictionary<string, string> { ["GameMode"] = "Play", ["ScenarioSelection"] = "Scenarios", ["ChallengeSelection"] = "Challenges",
            ["FreePlaySelection"] = "Free play", ["Scenario"] = "Scenario", ["Challenge"] = "Challenge", ["Tutorials"] = "Tutorials", ["Devices"] = "Devices" };
        // Inactive panels are included. Only panels whose GameObject name is a key in the map get
        // a PanelName; the rest keep whatever value they had.
        foreach (var panel in mainMenu.GetComponentsInChildren<MainMenuPanel>(true))
            if (panelNames.TryGetValue(panel.name, out var title)) Set(panel, "PanelName", title);
        // The main buttons panel is the one panel marked not topBarable, while the panels named
        // above carry their titles.
        Set(Get(mainMenu, "mainButtonsPanel"), "topBarable", false);
        // Both scenario lists get the same build: one DifficultyContainer per Enums.Difficulty
        // value, in the enum's declaration order, stored as a List.
        foreach (var panel in new[] { "scenarioPanel", "challengeScenarioPanel" }.Select(f => (ScenerioPanel)Get(mainMenu, f)))
            Set(panel, "difficultyContainers", System.Enum.GetValues(typeof(Enums.Difficulty)).Cast<Enums.Difficulty>().Select(d =>
            {
                // The name comes from the enum value, so Easy gives "EasyButton".
                var button = Make(d + "Button", panel.transform).ChildActive().AddComponent<Button>();
                // The Selected child is set active or inactive explicitly, so exactly one
                // container, Easy's, starts marked.
                Make("Selected", button.transform).SetActive(d == Enums.Difficulty.Easy); // the panel's difficulty until the player picks another
                // DifficultyContainer is a private nested type, so reflection finds it and New
                // fills its fields from name and value pairs. The image is looked up on the
                // Selected child made just above, and the star gets a child of its own.
                return New(typeof(ScenerioPanel).GetNestedType("DifficultyContainer", System.Reflection.BindingFlags.NonPublic), "difficulty", d, "button", button,
                    "image", button.transform.Find("Selected").gameObject.AddComponent<Image>(), "star", Make("Star", button.transform).AddComponent<Image>());
            }).ToList());
        // The tutorials panel gets its tutorial buttons before the main buttons point the
        // TutorialsButton at that panel's Init.
        Tutorials((MainMenuPanel)Get(mainMenu, "tutorialsPanel"));
        // Parented under the menu; the SettingsUI it drives is searched for in the canvas.
        var settings = SettingsPanel(canvas, mainMenu.transform);

        // the main buttons, each joined to what it opens
        var main = (MainMenuPanel)Get(mainMenu, "mainButtonsPanel");
        // Each pair is the button's object name and the action its click runs. Tutorials and
        // Settings open their panels through Init; every other entry calls a MainMenu handler.
        var buttons = new (string name, UnityEngine.Events.UnityAction click)[] { ("TutorialsButton", ((MainMenuPanel)Get(mainMenu, "tutorialsPanel")).Init),
            ("SettingsButton", settings.Init), ("MultiplayerButton", mainMenu.OnMultiplayerClicked), ("ExtrasButton", mainMenu.OnExtrasClicked),
            ("CreditsButton", mainMenu.OnCreditsClicked), ("HelpButton", mainMenu.OnHelpClicked), ("QuitButton", mainMenu.QuitStandaloneAndEditor),
            ("SteamButton", mainMenu.OpenSteam), ("DiscussionButton", mainMenu.OpenDiscussion), ("DiscordButton", mainMenu.OpenDiscord) };
        // One child per entry, in array order, each with a new Button whose click calls its
        // action.
        foreach (var (name, click) in buttons) Make(name, main.transform).ChildActive().AddComponent<Button>().onClick.AddPersistentListener(click);

        // the MenuPanelManager's panels (prefabs under an inactive holder, copied when opened)
        var prefabs = Make("MenuPanelPrefabs", canvas.transform).transform;
        // Inactive objects are searched too; if no manager is found, the first MenuPanel call
        // fails when it reads entityObjects.
        var manager = canvas.GetComponentInChildren<MenuPanelManager>(true);
        // Registered under the enum name the manager opens it by, as is each panel below.
        MenuPanel(manager, Enums.MenuPanelPrefab.ExtrasSelection, InstantiatedPanel<ExtrasPanel>(prefabs, "Extras"));
        MenuPanel(manager, Enums.MenuPanelPrefab.HelpPanel, InstantiatedPanel<HelpPanel>(prefabs, "Help"));
        // Credits needs a content RectTransform before it is registered, so it is built in
        // separate steps.
        var credits = InstantiatedPanel<CreditsManager>(prefabs, "Credits");
        Set(credits, "content", Make("Content", credits.transform).ChildActive().AddComponent<RectTransform>());
        MenuPanel(manager, Enums.MenuPanelPrefab.Credits, credits);
        // The skin row is a prefab that the skin panel copies per skin.
        var row = Make("SkinRow", prefabs).ChildActive().AddComponent<SkinEditorButton>();
        // Three empty sprite slots, all null.
        Fill(Set(row, "skinTypeSprites", new Sprite[3]));
        ((Button)Get(row, "button")).onClick.AddPersistentListener(row.OnClick); // a row shows its skin; clicked again, it is unticked or ticked
        // The panel keeps the row component itself as its prefab.
        var skinPanel = Set(Make("SkinManager", prefabs).AddComponent<SkinManagerPanel>(), "skinButtonPrefab", row);
        skinPanel.gameObject.AddComponent<CanvasGroup>();
        // Activated under the holder, as InstantiatedPanel does for the other panels.
        Fill(skinPanel).gameObject.SetActive(true);
        // All three source filters start ticked, and SetIsOnWithoutNotify keeps their listeners
        // from running now.
        foreach (var filter in new[] { "officialSkinsToggle", "localSkinsToggle", "steamSkinsToggle" }) ((Toggle)Get(skinPanel, filter)).SetIsOnWithoutNotify(true);
        MenuPanel(manager, Enums.MenuPanelPrefab.SkinEditor, skinPanel);
        // Adds the scenario editor and creator under the same holder and registers both.
        EditorPanels(manager, prefabs);
    }

    /// <summary>Gives the menu's panel manager a panel it opens by name.</summary>
    public static void MenuPanel(MenuPanelManager manager, Enums.MenuPanelPrefab name, InstantiatedPanel panel)
    {
        // The list's element type is private, so it is handled through the non-generic IList.
        var list = (System.Collections.IList)Get(manager, "entityObjects");
        // Each call appends one PanelObject. Nothing checks for a name already in the list, so
        // calling twice with the same name leaves two entries.
        list.Add(New(typeof(MenuPanelManager).GetNestedType("PanelObject", System.Reflection.BindingFlags.NonPublic), "gameObj", panel, "name", name));
    }

    /// <summary>
    /// Builds a panel under the prefab holder: a CanvasGroup, the panel component and a Back
    /// button, all set before Fill runs.
    /// </summary>
    static T InstantiatedPanel<T>(Transform prefabs, string name) where T : InstantiatedPanel
    {
        var go = Make(name, prefabs);
        go.AddComponent<CanvasGroup>();
        var panel = go.AddComponent<T>();
        // The Back child is assigned before Fill so the panel already has its backButton when Fill
        // runs.
        Set(panel, "backButton", Make("Back", go.transform).ChildActive().AddComponent<Button>());
        Fill(panel);
        go.SetActive(true); // under the inactive holder: an asset until copied
        return panel;
    }

    /// <summary>The kept managers the menu scene adds: the devices the game supports and the game's input assets.</summary>
    static void MenuManagers(GameObject managers)
    {
        // Inactive objects are included in the search; the settings' controls page later reads the
        // asset stored here.
        var input = managers.GetComponentInChildren<InputManager>(true);
        // One PlayerControls instance's asset goes into both fields, so the two fields share the
        // same actions and bindings.
        var playerControls = new PlayerControls().asset;
        Set(Set(input, "playerControlsAsset", playerControls), "thirdInput", playerControls);
        // The vehicle controls get their own separate asset instance.
        Set(input, "vehicleControlsAsset", new VehicleInputActions().asset);
        // Keyboard and Mouse each list the other as connected; Gamepad has no connected list and
        // names both under activateOnDisable.
        Set(managers.GetComponentInChildren<DeviceManager>(true), "supportedDeviceDatas", new List<DeviceManager.DeviceData> {
            new DeviceManager.DeviceData { displayName = "Keyboard", connectedDevices = new List<string> { "Mouse" } },
            new DeviceManager.DeviceData { displayName = "Mouse", connectedDevices = new List<string> { "Keyboard" } },
            new DeviceManager.DeviceData { displayName = "Gamepad", activateOnDisable = new List<string> { "Keyboard", "Mouse" } } });
    }

    /// <summary>
    /// Adds one TutorialButton per listed tutorial, each pointing at the same scenario asset.
    /// </summary>
    static void Tutorials(MainMenuPanel panel)
    {
        // Loaded once, outside the loop, so every tutorial button shares this TextAsset; it is
        // null if no asset sits at that path.
        var scenario = Resources.Load<TextAsset>("Scenarios/FirstDeparture");
        foreach (var tutorial in new[] { Enums.Tutorial.GPU })
        {
            // The name is built from the enum value, as in "GPUTutorialButton".
            var button = Make(tutorial + "TutorialButton", panel.transform).ChildActive();
            button.AddComponent<Button>();
            Set(Set(button.AddComponent<TutorialButton>(), "scenario", scenario), "tutorial", tutorial);
        }
    }

    /// <summary>The settings panel over the settings' pages (graphics, audio, gameplay, controls): a category each, their sliders'
    /// ranges and listeners, Apply, and the confirmation asked when leaving with changes (the menu's, and the level's pause menu's).</summary>
    static SettingsPanel SettingsPanel(GameObject canvas, Transform parent)
    {
        // GetComponentInChildren checks the object itself first, so the level can pass the
        // SettingsUI's own object as canvas.
        var ui = canvas.GetComponentInChildren<SettingsUI>(true);
        // Set returns its target, so the graphics settings can be chained and kept.
        var graphics = Set((JalroRen.Graphics.Common.GraphicsSettings)Get(ui, "graphicsSettings"), "skyProfile", skyProfile);
        Set(Set(graphics, "postProcessingProfile", postProcessProfile), "rayTracingProfile", rayTracingProfile);
        // Each preset goes into the lower-cased field of the same name: "Ultra" loads
        // GraphicsPresets/Ultra into the field ultra.
        foreach (var quality in new[] { "Low", "Normal", "High", "Ultra" })
            Set(graphics, quality.ToLower(), Resources.Load<JalroRen.Graphics.Common.GraphicsSettingsPreset>("GraphicsPresets/" + quality));
        // The engine default is the same preset object as normal, not a copy of it.
        Set(graphics, "engineDefault", Get(graphics, "normal"));
        var vca = (VCA)Get(ui, "vca");
        var controls = (ControlsSettings)Get(ui, "controlsSettings");
        var gameplay = (GameplaySettingsUI)Get(ui, "gameplaySettingsUI");
        // Sets a slider's range, then optionally adds a listener. The mouse sensitivity and camera
        // wobble sliders get only a range.
        Slider Range(object owner, string field, float min, float max, UnityEngine.Events.UnityAction<float> listener = null)
        {
            var slider = (Slider)Get(owner, field);
            slider.minValue = min;
            slider.maxValue = max;
            if (listener != null) slider.onValueChanged.AddPersistentListener(listener);
            return slider;
        }
        // Every volume slider runs from 0 to 100.
        Range(vca, "masterSlider", 0, 100, vca.SetMasterVolume);
        Range(vca, "dialoguesSlider", 0, 100, vca.SetDialoguesVolume);
        Range(vca, "planesSlider", 0, 100, vca.SetPlanesVolume);
        Range(vca, "sfxSlider", 0, 100, vca.SetSFXVolume);
        Range(vca, "musicSlider", 0, 100, vca.SetMusicVolume);
        // Field of view is limited to 40–65.
        Range(graphics, "fovElement", 40, 65, graphics.SetFOV);
        Range(graphics, "brightnessElement", 1, 100, graphics.SetBrightness);
        Range(graphics, "contrastElement", 1, 100, graphics.SetContrast);
        // Only a range here; no listener is added for this slider.
        Range(controls, "mouseSensitivitySlider", 1, 100);
        Range(gameplay, "cameraWobbleSlider", 0, 1);
        // Replaces the dropdown's whole options list with one entry per string, in the order
        // given.
        void Options(object owner, string field, params string[] options) => ((TMP_Dropdown)Get(owner, field)).options = options.Select(o => new TMP_Dropdown.OptionData(o)).ToList();
        Options(gameplay, "planeDensityDropdown", "Low", "Medium", "High");
        Options(gameplay, "gpsStyleDropdown", "Classic", "Satellite");
        // Built from Screen.resolutions when the scene is put together, one "width x height" text
        // per entry, so the selected index refers to that array's order.
        Options(graphics, "resolutionElement", Screen.resolutions.Select(r => r.width + " x " + r.height).ToArray());
        // The DLSS dropdown gets its options here; its listener is added with the other dropdown
        // setters further down.
        Options(graphics, "dlssQualityElement", "Performance", "Balanced", "Quality");
        ((TMP_Dropdown)Get(graphics, "resolutionElement")).onValueChanged.AddPersistentListener(graphics.SetResolution);
        // the graphics page's rows: an option a value (a click sets the row), the row calling its setter; its toggles' and dropdowns' setters
        void Row(string field, int values, UnityEngine.Events.UnityAction<int> setter)
        {
            // The row is an OptionsLayout. It gets `values` toggles named Option0 upward, and each
            // toggle reports itself to row.SetValue.
            var row = (OptionsLayout)Get(graphics, field);
            Set(row, "options", Enumerable.Range(0, values).Select(i =>
            {
                var option = Make("Option" + i, row.transform).ChildActive().AddComponent<SpriteSwapToggle>();
                option.onGraphics = Make("On", option.transform).ChildActive();
                option.offGraphics = Make("Off", option.transform).ChildActive();
                // The toggle passes itself as the argument, so the row can tell which option was
                // clicked.
                option.onValueChanged.AddPersistentListener<SpriteSwapToggle>(row.SetValue, option);
                return option;
            }).ToList());
            ((OptionsEvent)Get(row, "onValueChanged")).AddPersistentListener(setter);
        }
        // Five options give indices 0 to 4, the last being Custom.
        Row("qualityElement", 5, graphics.SetQuality); // Low, Normal, High, Ultra, Custom
        Row("graphicsAPIElement", 2, graphics.SetGraphicsAPI); // Direct3D 11, 12
        Row("antialiasingMethodElement", 2, graphics.SetAntialiasingMethod); // TAA, SMAA
        Row("antialiasingQualityElement", 4, graphics.SetAntialiasingQuality); // off, low, medium, high
        Row("textureQualityElement", 3, graphics.SetTextureQuality);
        Row("geometryQualityElement", 3, graphics.SetGeometryQuality);
        Row("volumetricsQualityElement", 4, graphics.SetVolumetricsQuality); // off, low, medium, high
        Row("shadowDistanceElement", 4, graphics.SetShadowDistance);
        Row("shadowQualityElement", 4, graphics.SetShadowQuality);
        Row("illuminationDistanceElement", 3, graphics.SetIlluminationDistance); // a light's three render distances
        Row("ssrQualityElement", 4, graphics.SetSSRQuality); // off, low, medium, high
        Row("ssgiQualityElement", 4, graphics.SetSSGIQuality); // off, low, medium, high
        Row("materialsQualityElement", 3, graphics.SetMaterialsQuality);
        Row("effectsQualityElement", 3, graphics.SetEffectsQuality);
        // Seven on/off toggles, each joined to its setter.
        foreach (var (field, setter) in new (string, UnityEngine.Events.UnityAction<bool>)[] { ("fullscreenElement", graphics.SetFullscreen), ("vSyncElement", graphics.SetVSync),
            ("dynamicResolutionElement", graphics.SetDynamicResolution), ("motionBlurElement", graphics.SetMotionBlur), ("dofElement", graphics.SetDOF),
            ("chromaticAberrationElement", graphics.SetChromaticAberration), ("reflectionsElement", graphics.SetEnhancedReflections) })
            ((SpriteSwapToggle)Get(graphics, field)).onValueChanged.AddPersistentListener(setter);
        // These three dropdowns get their options before their listeners are added just below.
        Options(graphics, "shadowModeElement", "Normal", "Raytraced");
        Options(graphics, "ReflectionModeElement", "SSR", "Raytraced");
        Options(graphics, "GIElement", "Normal", "Raytraced");
        // The int setters receive the dropdown's selected index.
        foreach (var (field, setter) in new (string, UnityEngine.Events.UnityAction<int>)[] { ("dlssQualityElement", graphics.SetDLSSQuality),
            ("shadowModeElement", graphics.SetShadowMode), ("ReflectionModeElement", graphics.SetReflectionMode), ("GIElement", graphics.SetGIMode) })
            ((TMP_Dropdown)Get(graphics, field)).onValueChanged.AddPersistentListener(setter);
        // The prompt starts hidden. With interactable and blocksRaycasts off, clicks pass through
        // it until it is shown.
        var prompt = (CanvasGroup)Get(ui, "confirmationPrompt");
        prompt.alpha = 0;
        prompt.interactable = prompt.blocksRaycasts = false;

        // the controls page: a rebind button for each rebindable key, one that puts every key back, the gamepad's maps
        var input = InputManager.GetInstance();
        // The player asset stored on the InputManager; FindAction with true throws if a Rebindable
        // name is missing from it.
        var asset = (UnityEngine.InputSystem.InputActionAsset)Get(input, "playerControlsAsset");
        var rebinds = new List<RebindButton>();
        // One rebind button per entry in Rebindable, in table order.
        foreach (var (action, binding) in Rebindable)
        {
            // The slash becomes an underscore in the object name: "Player/Jump" gives
            // "Player_JumpRebind".
            var button = Make(action.Replace('/', '_') + "Rebind", controls.transform).ChildActive();
            button.AddComponent<Button>();
            // The reference wraps the asset's own action, so a rebind changes that asset.
            var rebind = Set(Set(button.AddComponent<RebindButton>(), "action", UnityEngine.InputSystem.InputActionReference.Create(asset.FindAction(action, true))), "bindingIndex", binding);
            Set(rebind, "keyText", Make("Key", button.transform).ChildActive().AddComponent<TextMeshProUGUI>());
            ((UnityEngine.Events.UnityEvent)Get(rebind, "onRebound")).AddPersistentListener(input.SaveRebindInput);
            // Collected so both reset buttons can refresh every shown key.
            rebinds.Add(rebind);
        }
        void ResetKeys(Button button) // every key put back, and the rebind buttons showing them
        {
            // ResetBindings is registered before the ShowKey calls, so persistent listeners run
            // the reset first and the keys are shown afterwards. This only works once the loop has
            // filled rebinds.
            button.onClick.AddPersistentListener(input.ResetBindings);
            foreach (var rebind in rebinds) button.onClick.AddPersistentListener(rebind.ShowKey);
        }
        // The controls page's own reset button.
        ResetKeys(Make("ResetBindings", controls.transform).ChildActive().AddComponent<Button>());
        var gamepadMap = Fill(Make("GamepadMap", controls.transform).ChildActive().AddComponent<GamepadMapManager>()); // the gamepad's buttons, a map each (Resources/GamepadMap)

        // Parented under the caller's transform, the menu in the menu scene and the panels manager
        // in the level.
        var panel = Make("SettingsPanel", parent).AddComponent<SettingsPanel>();
        // PanelName is also the title the menu shows for this panel.
        Set(Set(panel, "PanelName", "Settings"), "settingsUI", ui);
        var categories = Make("Categories", panel.transform).ChildActive();
        // The order here (graphics, audio, gameplay, controls) fixes the category toggles' indices
        // and lines up with the defaults array below.
        var pages = new Component[] { graphics, vca, gameplay, controls };
        var toggles = pages.Select(page =>
        {
            // Each category toggle is named after its page's type.
            var toggle = Make(page.GetType().Name, categories.transform).ChildActive().AddComponent<SpriteSwapToggle>();
            toggle.onGraphics = Make("On", toggle.transform).ChildActive();
            toggle.offGraphics = Make("Off", toggle.transform).ChildActive();
            // A runtime listener: turning a toggle on activates its page and deactivates the other
            // three. Turning on the audio toggle, for example, hides graphics, gameplay and
            // controls.
            toggle.onValueChanged.AddListener(on => { if (on) foreach (var p in pages) p.gameObject.SetActive(p == page); });
            // Only the controls toggle also shows the gamepad map when turned on.
            if (page == controls) toggle.onValueChanged.AddListener(on => { if (on) gamepadMap.ShowMap(); }); // the map of the dropdown's page
            return toggle;
        }).ToList();
        // The category toggles become the options of an OptionsLayout on the Categories object.
        Set(panel, "mainCategories", Set(categories.AddComponent<OptionsLayout>(), "options", toggles));
        // Each listener keeps its own index, so turning on the third toggle calls
        // UpdateValuesWithoutNotify(2) on the layout.
        foreach (var (toggle, i) in toggles.Select((t, i) => (t, i))) toggle.onValueChanged.AddListener(on => { if (on) ((OptionsLayout)Get(panel, "mainCategories")).UpdateValuesWithoutNotify(i); });
        // each page's Default (the controls' puts every key back; the gameplay page has none)
        var defaults = new UnityEngine.Events.UnityAction[] { graphics.Default, vca.Default, null, null }.Select((d, i) =>
        {
            // Four buttons, Default0 to Default3, in page order; a null entry still gets a button
            // but no listener.
            var button = Make("Default" + i, panel.transform).ChildActive().AddComponent<Button>();
            if (d != null) button.onClick.AddPersistentListener(d);
            return button;
        }).ToArray();
        // Index 3 is the controls page, so its Default resets every key and refreshes the rebind
        // buttons.
        ResetKeys(defaults[3]);
        Set(panel, "defaultButtons", defaults);
        var applyButton = Make("Apply", panel.transform).ChildActive().AddComponent<Button>();
        // Apply goes through the SettingsUI, which owns all four pages.
        applyButton.onClick.AddPersistentListener(ui.Apply);
        Set(panel, "applyButton", applyButton);
        // The confirmation holder is not activated here.
        var confirm = Make("ConfirmationPanel", panel.transform);
        Set(panel, "confirmationPanel", confirm.transform);
        // The field name is built from the choice, so "Yes" fills confirmPanelButtonYes.
        foreach (var choice in new[] { "Yes", "No", "Apply" })
            Set(panel, "confirmPanelButton" + choice, Make(choice, confirm.transform).ChildActive().AddComponent<Button>());
        // Fill runs after every named field above has been set.
        Fill(panel);
        return panel;
    }

    /// <summary>
    /// The managers the menu needs are set up on the scene's root first, before any prefab is
    /// built.
    /// </summary>
    static partial void MenuPrefabs(Transform prefabs)
    {
        MenuManagers(prefabs.root.gameObject);
        // A confirmation dialog prefab with a single Yes button and its label.
        var dialog = Make("ConfirmationPanel", prefabs).ChildActive();
        dialog.AddComponent<CanvasGroup>();
        var yes = Make("Yes", dialog.transform).ChildActive().AddComponent<Button>();
        Make("Text", yes.transform).ChildActive().AddComponent<TextMeshProUGUI>();
        // The Yes button is set before Fill runs.
        Fill(Set(dialog.AddComponent<ConfirmationPanel>(), "yesButton", yes));
        // Registered under ConfirmationPanel so it can be looked up by that enum name.
        Entity(prefabs, Enums.Prefab.ConfirmationPanel, dialog);
        // Dropdown uses Enums.Prefab.DropdownButton as its button prefab, and this entry is the
        // button registered under that name.
        Entity(prefabs, Enums.Prefab.DropdownButton, Widget<CustomButton>("Option", prefabs).gameObject);
        Entity(prefabs, Enums.Prefab.ScenarioEditorAirport, Widget<CustomButton>("Airport", prefabs).gameObject);
        Entity(prefabs, Enums.Prefab.ScenarioEditorScenario, Widget<CustomButton>("SavedScenario", prefabs).gameObject);
        // A plane row for the scenario creator; it is activated only after its button list is set.
        var row = Make("PlaneRow", prefabs).AddComponent<ScenarioCreatorPlaneButton>();
        Widget<CustomButton>("PlaneButton", row.transform);
        var rowButtons = new List<object>();
        foreach (Enums.ScenarioCreatorPlaneButtons b in System.Enum.GetValues(typeof(Enums.ScenarioCreatorPlaneButtons)))
        {
            // Arrival and Departure get two lists each; every other value gets one.
            var count = b == Enums.ScenarioCreatorPlaneButtons.Arrival || b == Enums.ScenarioCreatorPlaneButtons.Departure ? 2 : 1;
            // By the enum's numeric order, values up to Departure become dropdowns, except Flight,
            // which stays a button like every later value. Flight and any value whose name ends in
            // "AP" also get an input field.
            var button = b <= Enums.ScenarioCreatorPlaneButtons.Departure && b != Enums.ScenarioCreatorPlaneButtons.Flight ? Dropdown(b.ToString(), row.transform, count)
                : Widget<CustomButton>(b.ToString(), row.transform, input: b == Enums.ScenarioCreatorPlaneButtons.Flight || b.ToString().EndsWith("AP"));
            // PlaneButtons is a private nested type, so it is built by reflection with its two
            // fields filled.
            rowButtons.Add(New(typeof(ScenarioCreatorPlaneButton).GetNestedType("PlaneButtons", System.Reflection.BindingFlags.NonPublic), "buttonEnum", b, "planeButton", button));
        }
        // The row is activated only after planeButtons holds one entry per enum value.
        Entity(prefabs, Enums.Prefab.ScenarioEditorPlane, Set(row, "planeButtons", rowButtons).gameObject.ChildActive());
        // Called once all the menu's entity prefabs are registered.
        Complete(prefabs.gameObject);
    }

    /// <summary>A menu button as the prefabs hold it: its label and image, a tick if it toggles, an input field if the player types in it.</summary>
    static T Widget<T>(string name, Transform parent, bool toggle = false, bool input = false, bool label = true) where T : CustomButton
    {
        // The widget's root object, given a CanvasGroup.
        var go = Make(name, parent).ChildActive();
        go.AddComponent<CanvasGroup>();
        // With label false no Text child is made and text stays null.
        var text = label ? Make("Text", go.transform).ChildActive().AddComponent<TextMeshProUGUI>() : null;
        Make("Image", go.transform).ChildActive().AddComponent<Image>();
        // A three-level chain, Toggle then Tick then Check, made only when toggle is true.
        if (toggle) Make("Check", Make("Tick", Make("Toggle", go.transform).ChildActive().transform).ChildActive().transform).ChildActive();
        // The input field's text component is the label. Without a label it is set to null.
        if (input) Set(Make("Input", go.transform).ChildActive().AddComponent<TMP_InputField>(), "m_TextComponent", text);
        // The button component goes on last, after its children exist.
        return go.AddComponent<T>();
    }

    /// <summary>A dropdown button with its lists, each a title and a scroll view of option buttons; the first list's title is its label.</summary>
    static CustomDropdowns Dropdown(string name, Transform parent, int lists)
    {
        // No label: the first list's title serves as it.
        var dropdown = Widget<CustomDropdowns>(name, parent, label: false);
        var holders = new List<GameObject>();
        // One holder per list, List0 upward. Each holds a Title and a Scroll View whose Viewport
        // contains the Content.
        for (int i = 0; i < lists; i++)
        {
            var holder = Make("List" + i, dropdown.transform).ChildActive();
            Make("Title", holder.transform).ChildActive().AddComponent<TextMeshProUGUI>();
            var scroll = Make("Scroll View", holder.transform).ChildActive();
            var view = scroll.AddComponent<ScrollRectExtension>();
            Make("Scrollbar", scroll.transform).ChildActive().AddComponent<ScrollbarExtension>();
            // The scroll view's content is the Content RectTransform nested under Viewport.
            Set(view, "m_Content", Make("Content", Make("Viewport", scroll.transform).ChildActive().transform).ChildActive().AddComponent<RectTransform>());
            holders.Add(holder);
        }
        // Option buttons are named by prefab enum, not by object reference.
        return Set(Set(dropdown, "dropdowns", holders), "buttonPrefab", Enums.Prefab.DropdownButton);
    }

    /// <summary>A row of the creator's task, parameter or setting lists.</summary>
    static object Task<T>(T value, CustomButton button) =>
        New(typeof(ScenarioCreatorPanel).GetNestedType("ScenarioTask`1", System.Reflection.BindingFlags.NonPublic).MakeGenericType(typeof(T)), "task", value, "taskButton", button);

    /// <summary>The scenario editor's panels: the editor's list of airports and saved scenarios, the creator with its plane rows and dropdowns.</summary>
    static void EditorPanels(MenuPanelManager manager, Transform prefabs)
    {
        // The editor panel lists the airports and saved scenarios.
        var editor = Make("ScenarioEditor", prefabs).AddComponent<ScenarioEditorPanel>();
        editor.gameObject.AddComponent<CanvasGroup>();
        // Each of the four buttons is named after the field it fills.
        foreach (var field in new[] { "customBack", "customEdit", "customDelete", "customCreate" }) Set(editor, field, Widget<CustomButton>(field, editor.transform));
        Set(editor, "backButton", Make("Back", editor.transform).ChildActive().AddComponent<Button>());
        // The editor's airport list holds one airport, airportSO.
        Fill(Set(editor, "airports", new[] { airportSO })).gameObject.SetActive(true);

        // The creator panel, with its plane rows and task, parameter and config lists.
        var panel = Make("ScenarioCreator", prefabs).AddComponent<ScenarioCreatorPanel>();
        panel.gameObject.AddComponent<CanvasGroup>();
        // Plane rows go under this holder, and its AddPlane button sits there too.
        var holder = Make("Planes", panel.transform).ChildActive().transform;
        Set(panel, "planeCreate", Widget<CustomButton>("AddPlane", holder));
        Set(panel, "planeHolder", holder);
        foreach (var field in new[] { "customBack", "customUpload", "customSave", "fuelLevel", "fuelToLoad" }) Set(panel, field, Widget<CustomButton>(field, panel.transform));
        // One toggle widget per task value, kept together with its value so the list can be split
        // next.
        var tasks = System.Enum.GetValues(typeof(Enums.ScenarioCreatorTasks)).Cast<Enums.ScenarioCreatorTasks>()
            .Select(t => (t, Task(t, Widget<CustomButton>(t.ToString(), panel.transform, toggle: true)))).ToList();
        // Tasks up to LuggageArrival, by numeric value, form the arrival list and all later ones
        // the departure list, so each task lands in exactly one of the two.
        Set(panel, "arrivalButtonList", tasks.Where(t => t.t <= Enums.ScenarioCreatorTasks.LuggageArrival).Select(t => t.Item2).ToList());
        Set(panel, "departureButtonList", tasks.Where(t => t.t > Enums.ScenarioCreatorTasks.LuggageArrival).Select(t => t.Item2).ToList());
        // Every parameter gets an input-field widget.
        Set(panel, "parameterButtonList", System.Enum.GetValues(typeof(Enums.ScenarioCreatorTaskParameters)).Cast<Enums.ScenarioCreatorTaskParameters>()
            .Select(p => Task(p, Widget<CustomButton>(p.ToString(), panel.transform, input: true))).ToList());
        // How many lists each dropdown config gets; Date, for example, gets three.
        var lists = new Dictionary<Enums.ScenarioCreatorConfig, int> { [Enums.ScenarioCreatorConfig.Date] = 3, [Enums.ScenarioCreatorConfig.LocalStartingTime] = 2,
            [Enums.ScenarioCreatorConfig.Weather] = 1, [Enums.ScenarioCreatorConfig.ChallengeTimeLimit] = 2, [Enums.ScenarioCreatorConfig.Runways] = 1 };
        // Configs in the map become dropdowns with that many lists. The rest become buttons, all
        // with an input field except PlayerSpawn.
        Set(panel, "configButtonList", System.Enum.GetValues(typeof(Enums.ScenarioCreatorConfig)).Cast<Enums.ScenarioCreatorConfig>()
            .Select(c => Task(c, lists.TryGetValue(c, out var n) ? Dropdown(c.ToString(), panel.transform, n)
                : Widget<CustomButton>(c.ToString(), panel.transform, input: c != Enums.ScenarioCreatorConfig.PlayerSpawn))).ToList());
        // Three crumb texts, all named Crumb.
        Set(panel, "topBar", Enumerable.Range(0, 3).Select(i => Make("Crumb", panel.transform).ChildActive().AddComponent<TextMeshProUGUI>()).ToList());
        Set(panel, "backButton", Make("Back", panel.transform).ChildActive().AddComponent<Button>());
        // Activated after Fill, like the editor panel above.
        Fill(panel).gameObject.SetActive(true);
        // Complete runs again because these panels were added after MenuPrefabs' own call.
        Complete(prefabs.gameObject);
        // Both panels are registered only after Complete has run.
        MenuPanel(manager, Enums.MenuPanelPrefab.ScenarioEditor, editor);
        MenuPanel(manager, Enums.MenuPanelPrefab.ScenarioCreator, panel);
    }
}
