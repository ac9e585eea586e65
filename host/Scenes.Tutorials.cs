// The airport's tutorials scene (Keflavik_Tutorials), loaded instead of its logic scene when the player starts a tutorial from
// the menu: the airport's markers, the popups' panel and each tutorial's steps in its queue.
using System.Collections.Generic;
using JalroRen.Tutorials;
using UnityEngine;
using static SceneWiring;

public static partial class Scenes
{
    /// <summary>A tutorial step's popup: a hint that closes after its time.</summary>
    static DynamicPopup Step(TutorialQueue queue, string title)
    {
        var step = Make(title, queue.transform).AddComponent<DynamicPopup>();
        step.Data = ScriptableObject.CreateInstance<PopupData>();
        Set(Set(step.Data, "TitleTag", title), "CloseType", Enums.PopupCloseType.Timeout);
        step.AutoActivate = true;
        step.gameObject.SetActive(true);
        return step;
    }

    /// <summary>The airport's markers, the popups' panel, and the GPU tutorial's steps: a welcome hint, then a hint once the
    /// player opens the plane's GPU flap.</summary>
    static void AirportTutorials()
    {
        AirportLogic();
        var tutorials = Make("Tutorials");
        var popups = Make("Popups", tutorials.transform).AddComponent<PopupsManager>();
        Set(popups, "HintPrefab", Fill(Make("Hint", Make("Prefabs", tutorials.transform).transform).AddComponent<JalroRen.UI.Hint>()));
        Fill(popups);
        var queue = Make("GPUTutorial", tutorials.transform).AddComponent<TutorialQueue>();
        Step(queue, "TUTORIAL_WELCOME").AutoActivate = false; // the next step waits for its own trigger
        var gpuFlap = Step(queue, "TUTORIAL_GPU_FLAP_OPENED");
        gpuFlap.InteractionType = TutorialCustomInteractions.CustomInteractionType.PlaneInteraction;
        gpuFlap.PlaneInteractionType = JalroRen.TutorialInteractions.PlaneInteractionType.GPUFlap;
        var manager = Make("TutorialManager", tutorials.transform).AddComponent<TutorialManager>();
        Set(manager, "tutorialEntries", new[] { new TutorialManager.TutorialEntry { tutorialType = Enums.Tutorial.GPU, tutorialQueue = queue } });
        foreach (Transform child in tutorials.transform) if (child.name != "Prefabs") child.gameObject.SetActive(true);
        tutorials.SetActive(true);
    }

    /// <summary>What the plane prefab's tutorial interactions point at: its GPU flap.</summary>
    static void TutorialInteractions(Plane plane)
    {
        Set(plane.GetTutorialInteractions(), "interactions", new List<JalroRen.TutorialInteractions.Interaction> { new JalroRen.TutorialInteractions.Interaction
            { type = JalroRen.TutorialInteractions.PlaneInteractionType.GPUFlap, objects = new[] { plane.GetGpuPanelInteraction().gameObject } } });
    }
}
