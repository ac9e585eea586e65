// The level's managers and in-game UI as the scenes hold them: the ring menu's prefabs, the managers the game looks up,
// the pause and end screens, the tablet's parts, the score table, the sounds, and the lights the environment's scripts drive.
using System.Linq;
using JalroRen.UI;
using UnityEngine;
using UnityEngine.UI;
using static SceneWiring;

public static partial class Scenes
{
    /// <summary>The ring menu and its piece, as their prefabs hold them.</summary>
    static partial void RingAndNpcPrefabs(Transform prefabs)
    {
        var ring = Make("UIRing", prefabs).ChildActive();
        ring.AddComponent<RectTransform>();
        Entity(prefabs, Enums.Prefab.UIRing, Fill(ring.AddComponent<Ring>()).gameObject);
        var piece = Make("UIRingPiece", prefabs).ChildActive();
        piece.AddComponent<RectTransform>();
        Entity(prefabs, Enums.Prefab.UIRingPiece, Fill(piece.AddComponent<RingElement>()).gameObject);
    }

    /// <summary>The managers the level's scripts look up, the HUD's score, the pause menu and the end screens, the tablet's parts.</summary>
    static partial void LevelManagers(GameObject global)
    {
        foreach (var type in new[] { typeof(UnityAsyncConnector), typeof(CoroutineCaller), typeof(JalroRen.EvleZa.TimeSystemMultiplayer), typeof(JalroRen.Weather.WeatherSystemMultiplayer) })
            Make(type.Name, global.transform).ChildActive().AddComponent(type);
        var grid = Make<JalroRen.Graphics.Simulation.Grid>("GpsGrid", global.transform);
        Fill(Set(Set(grid, "gridWorldSize", new Vector2(6000, 6000)), "nodeRadius", 50f)).gameObject.SetActive(true);
        var ui = global.GetComponentInChildren<UIManager>(true);
        var scoreText = (RectTransform)Get(ui, "scoreText");
        scoreText.gameObject.AddComponent<TMPro.TextMeshProUGUI>();
        Set(scoreText.gameObject.AddComponent<UIScoreSystem>(), "scoreText", scoreText.GetComponent<TMPro.TextMeshProUGUI>());
        var endGame = ClosedPanel(ui.transform, "EndGameScreen");
        Set(ui, "endGameScreen", Fill(Set(endGame.gameObject.AddComponent<EndGameScreen>(), "uiPanel", endGame)));
        Set(ui, "endTutorialScreen", Fill(ClosedPanel(ui.transform, "EndTutorialScreen").gameObject.AddComponent<EndTutorialScreen>()));
        foreach (var panel in ui.GetComponentsInChildren<CanvasGroup>(true).Where(g => g.GetComponent<UIPanel>())) panel.alpha = 0;

        // Esc's pause menu: Resume, Settings, Exit; the in-game settings
        var panels = Make<UIPanelsManager>("UIPanelsManager", global.transform);
        var pause = ClosedPanel(panels.transform, "PauseMenu");
        pause.gameObject.AddComponent<JalroRen.ComponentTags.PauseMenuTag>();
        pause.gameObject.AddComponent<JalroRen.ComponentTags.PausingPanelTag>();
        var resume = Child<Button>("Resume", pause.transform);
        resume.onClick.AddListener(() => panels.ToggleEscapePanel(false));
        Child<Button>("Settings", pause.transform).onClick.AddListener(panels.OpenSettings);
        Child<Button>("Exit", pause.transform).onClick.AddListener(ui.ExitToMainMenu);
        Set(pause, "closeBtn", resume);
        Fill(pause.gameObject.AddComponent<PauseMenu>());
        var settings = Make<SettingsPanel>("SettingsPanel", panels.transform);
        Set(settings, "settingsUI", Fill(Make("Settings", settings.transform).ChildActive().Add("JalroRen.Settings.SettingsUI")));
        Fill(settings);
        ((Transform)Get(settings, "confirmationPanel")).gameObject.SetActive(false);
        Set(Set(panels, "panelActivatedOnEscape", pause), "settingsPanel", settings);
        panels.gameObject.SetActive(true);

        // the tablet: a canvas, its tabs (flights, map, time and weather), its confirmations and the map's message each its own panel
        var tablet = global.GetComponentInChildren<Tablet>(true);
        tablet.gameObject.AddComponent<Canvas>();
        tablet.gameObject.AddComponent<CanvasScaler>();
        tablet.gameObject.AddComponent<GraphicRaycaster>();
        tablet.GetComponent<CanvasGroup>().alpha = 0;
        var tabs = new[] { "FlightsTab", "MapTab", "TimeAndWeatherTab" }.Select(name => ClosedPanel(tablet.transform, name)).ToArray();
        Set(tablet, "mainTabs", tabs);
        Set(tablet, "mainTabToggles", tabs.Select(tab => Child<Toggle>("Toggle", tab.transform)).ToArray());
        Set(tablet, "teleportConfirmPanel", ClosedPanel(tablet.transform, "TeleportConfirm"));
        Set(tablet, "confirmTimeChangesPanel", ClosedPanel(tablet.transform, "TimeChangesConfirm"));
        var map = (MapViewController)Get(tablet, "mapViewController");
        var message = ClosedPanel(map.transform, "Message");
        Set(map, "messagePanel", Set(message, "texts", new[] { Child<TMPro.TextMeshProUGUI>("Text", message.transform) }));
        // the time menu's hour slider, Revert and Apply (the tablet asks before closing on unapplied changes); one calendar, the
        // time menu's, its days buttons that pick their day
        var timeMenu = tablet.GetComponentInChildren<JalroRen.EvleZa.TimeSystemMenu>(true);
        ((Slider)Get(timeMenu, "hoursSlider")).onValueChanged.AddListener(timeMenu.UpdateHours);
        var revert = (Button)Get(timeMenu, "revertButton");
        var apply = (Button)Get(timeMenu, "applyButton");
        revert.interactable = apply.interactable = false;
        revert.onClick.AddListener(timeMenu.RevertTimeChanges);
        apply.onClick.AddListener(timeMenu.ApplyTimeChanges);
        Set(tablet, "revertTimeChangesBtn", revert);
        var calendar = (CalendarController)Get(timeMenu, "calendarController");
        Object.DestroyImmediate(((Component)Get(tablet, "calendarController")).gameObject);
        Set(tablet, "calendarController", calendar);
        var day = ((GameObject)Get(calendar, "dayPrefab")).GetComponent<CalendarDateItem>();
        day.gameObject.AddComponent<RectTransform>();
        day.gameObject.AddComponent<Button>().onClick.AddListener(day.OnDateItemClick);
        // the task tracker's fading and its subtask rows
        var tracker = global.GetComponentInChildren<TaskTrackerUI>(true);
        tracker.gameObject.AddComponent<CanvasGroup>();
        ((Component)Get(tracker, "subtaskPrefab")).gameObject.AddComponent<RectTransform>();
    }

    /// <summary>What the environment's scripts drive, and a teleport point on the apron by stand 1.</summary>
    static partial void EnvironmentObjects(GameObject enviro)
    {
        TeleportPoint(Make("ApronTeleportPoint", enviro.transform).ChildActive(), Enums.TeleportPointName.TELEPORT_POINT).transform.position = new Vector3(-20, 0, -30);
    }

    /// <summary>A teleport point the tablet's map lists (a vehicle's, or a place's), free while nothing of the vehicles' layer
    /// stands within 1.5 m of it.</summary>
    public static TeleportPoint TeleportPoint(GameObject at, Enums.TeleportPointName name)
    {
        var point = Make<TeleportPoint>("TeleportPoint", at.transform);
        point.gameObject.AddComponent<TMPro.TextMeshPro>();
        var cast = Set(Set(Set(point.gameObject.AddComponent<JalroRen.Conditions.Condition_SphereCast>(), "layerMask", (LayerMask)(1 << 9)), "range", 1.5f), "inverted", true);
        Fill(Set(Set(point, "teleportPointCast", cast), "pointName", name)).gameObject.SetActive(true);
        return point;
    }

    /// <summary>A panel as a scene holds it closed: a UI object whose canvas group is see-through until it opens.</summary>
    static UIPanel ClosedPanel(Transform parent, string name)
    {
        var panel = Make(name, parent);
        if (panel.GetComponent<RectTransform>() == null) panel.AddComponent<RectTransform>();
        panel.AddComponent<CanvasGroup>().alpha = 0;
        return panel.ChildActive().AddComponent<UIPanel>();
    }

    static T Child<T>(string name, Transform parent) where T : Component
    {
        var child = Make<T>(name, parent);
        child.gameObject.SetActive(true);
        return child;
    }
}
