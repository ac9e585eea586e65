/*
 * Loads one or more scenes behind a loading scene named "MapLoader". LoadMaps stores the requested
 * names in static fields, which survive the scene change, and opens the loader scene. In a
 * multiplayer-enabled session on the server, it instead asks the owned network player over an RPC
 * to load it. Awake in the loader scene then reads those names, shows a random showcase vehicle,
 * and either starts the loads or falls back to a main menu when no names were stored. In
 * single-player, the last scene's activation is held back until the player confirms; UnloadLoader
 * then releases it and unloads the loader scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using FishNet;
using FishNet.Managing.Scened;
using FishNet.Transporting;
using JalroRen.Vehicles;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;
using Image = UnityEngine.UI.Image;
using Object = UnityEngine.Object;

public class MapLoader : MonoBehaviour
{
    /// <summary>
    /// Ordered target scene names, written by LoadMaps before the loader scene exists and read by
    /// the new instance's Awake; null or empty means go to the main menu.
    /// </summary>
    private static string[] mapsToLoad;
    /// <summary>
    /// Fetched lazily from LocalNetworkManager the first time a network call needs it, then reused
    /// across loader instances.
    /// </summary>
    private static NetworkPlayer networkPlayer;
    private List<AsyncOperation> sceneLoadingOperations;
    /// <summary>
    /// Counts down as load completions fire; ShowPlayPopup(AsyncOperation) and CompleteSceneLoading
    /// act only once it reaches 1 or less. Example with 3 scenes: starts at 3, and the held-back
    /// last scene never completes. The first two completions take it to 2 (return) and then 1
    /// (act).
    /// </summary>
    private int notLoadedScenesCount;

    /// <summary>
    /// Called with Invoke and no null check, so both delegates must be assigned before any
    /// multiplayer-flag path reaches them.
    /// </summary>
    public static Action<string, LoadSceneMode> LoadMultiplayer;
    public static Action<string> UnloadMultiplayer;
    /// <summary>
    /// Cleared by LoadScenesAsync before each networked load; the coroutine waits until something
    /// else sets it true.
    /// </summary>
    public static bool RestPlayersLoadedScene = false;
    
    [Header("UI: ")]
    [SerializeField] private TextMeshProUGUI header;
    [SerializeField] private TextMeshProUGUI description;
    [SerializeField] private Button playButton;
    [SerializeField] private Image spinnerWheel;
    [SerializeField] private Image blankPage;

    private ShowcaseData data;
    private GameObject asset;
    /// <summary>
    /// The instantiated showcase vehicle picked at random in Awake; null when no showcase data or
    /// no targets were present.
    /// </summary>
    public GameObject Asset => asset;


    private void Awake()
    {
        if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
        {
            // With networking enabled, only a client runs the loader set-up; a server that is not
            // also a client does nothing here.
            if (InstanceFinder.IsClient)
            {
                FlagsManager.ClearFlags();
                TeleportManager.instance.ClearData();
                
                try
                {
                    data = Resources.Load<ShowcaseData>("MapLoaderData");
                }
                catch
                {
                    Debug.LogError(
                        "There's no map loader data of type ShowcaseData in resources catalog.");
                    return;
                }

                if (data != null && mapsToLoad != null)
                {
                    // Range with int bounds excludes the upper bound, so any entry can be picked,
                    // but Data must hold at least one entry.
                    int random = UnityEngine.Random.Range(0, data.Data.Length);
                    header.text = data.Data[random].vehicleName;
                    description.text = TextManager.GetStaticText(data.Data[random].descriptionTag);
                    asset = Instantiate(data.Data[random].vehicle);
                }

                // "NewMainMenu" as the first target keeps the blank page showing; any other case
                // fades its alpha to 0 over 1 second to reveal the showcase.
                if (mapsToLoad != null && mapsToLoad.Length > 0 && mapsToLoad[0] == "NewMainMenu")
                {
                    blankPage.gameObject.SetActive(true);
                }
                else
                {
                    LeanTween.alpha(blankPage.rectTransform, 0f, 1f);
                }

                if (mapsToLoad == null || mapsToLoad.Length == 0)
                {
                    // With no targets, a non-server client asks the server to load "MainMenu"
                    // without replacing current scenes.
                    if (!InstanceFinder.IsServer)
                    {
                        if (networkPlayer == null)
                            networkPlayer = LocalNetworkManager.GetInstance().GetOwnedPlayer();
                        networkPlayer.ServerRpcMultiplayerLoadMaps(new List<string> { "MainMenu" }, ReplaceOption.None);
                    }
                }
                else
                {
                    spinnerWheel.gameObject.SetActive(true);
                }

                // Removed again by HandleLogicSceneLoadedEvent once the matching scene arrives.
                SceneManager.sceneLoaded += HandleLogicSceneLoadedEvent;
            }
        }
        else
        {
            FlagsManager.ClearFlags();
            TeleportManager.instance.ClearData();

            data = Resources.Load<ShowcaseData>("MapLoaderData");

            if (data != null && mapsToLoad != null)
            {
                int random = UnityEngine.Random.Range(0, data.Data.Length);
                header.text = data.Data[random].vehicleName;
                description.text = TextManager.GetStaticText(data.Data[random].descriptionTag);
                asset = Instantiate(data.Data[random].vehicle);
            }

            if (mapsToLoad != null && mapsToLoad.Length > 0 && mapsToLoad[0] == "NewMainMenu")
            {
                blankPage.gameObject.SetActive(true);
            }
            else
            {
                LeanTween.alpha(blankPage.rectTransform, 0f, 1f);
            }

            // Non-host multiplayer players stop after the visuals; the host drives scene loading.
            if (FlagsManager.GetFlag(FlagName.Multiplayer) && !FlagsManager.GetFlag(FlagName.IsHost))
                return;

            if (mapsToLoad == null || mapsToLoad.Length == 0)
            {
                if (FlagsManager.GetFlag(FlagName.Multiplayer))
                {
                    LoadMultiplayer.Invoke("MainMenu", LoadSceneMode.Single);
                }
                else
                {
                    SceneManager.LoadSceneAsync("MainMenu", LoadSceneMode.Single);
                }
            }
            else
            {
                spinnerWheel.gameObject.SetActive(true);
                StartCoroutine(LoadScenesAsync(mapsToLoad));
            }
        }
    }

    /// <summary>
    /// Drops the UISelect listener that ShowPlayPopup may have added, so input cannot reach a
    /// destroyed loader.
    /// </summary>
    private void OnDestroy() => InputManager.GetInstance().RemovePerformed(Enums.Input.UISelect, OnPlayButtonClicked);
    private void HandleLogicSceneLoadedEvent(Scene scene, LoadSceneMode loadSceneMode)
    {
        // The server path sends every target except the last one, so the popup waits for the
        // second-to-last name. Example: maps {"A","B","C"} are sent as {"MapLoader","A","B"}, and
        // the handler matches "B" = mapsToLoad[1]. Fewer than two names never shows the popup
        // here.
        if (mapsToLoad == null || mapsToLoad.Length < 2)
            return;
        var sceneLoadIndex = mapsToLoad.Length - 2;
        if (!scene.name.Equals(mapsToLoad[sceneLoadIndex]))
            return;

        ShowPlayPopup();

        SceneManager.sceneLoaded -= HandleLogicSceneLoadedEvent;
    }

    public static void LoadMaps(params string[] maps)
    {
        // Hides the cursor and sets Time.timeScale to 1 before loading; ShowPlayPopup and
        // UnloadLoader show the cursor again.
        Cursor.visible = false;
        Time.timeScale = 1f;
        mapsToLoad = maps;

        if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
        {
            if (networkPlayer == null)
                networkPlayer = LocalNetworkManager.GetInstance().GetOwnedPlayer();

            if (InstanceFinder.IsServer)
            {
                // Puts the loader scene first so it comes up before the targets; GetRange then
                // drops the final target from the request.
                var mapsList = new List<string> {"MapLoader"};
                mapsList.AddRange(maps);
                
                networkPlayer.ServerRpcMultiplayerLoadMaps(mapsList.GetRange(0, mapsList.Count-1), ReplaceOption.All, 1);
            }
        }
        else
            SceneManager.LoadScene("MapLoader");
    }

    /// <summary>
    /// "NewMainMenu" is the name Awake checks for to keep the blank page up instead of fading it.
    /// </summary>
    public static void LoadMainMenu()
    {
        TeleportManager.instance.ClearData();
        LoadMap("NewMainMenu");
    }

    public static void LoadMap(string map)
    {
        LoadMaps(new[] {map});
    }

    private IEnumerator LoadScenesAsync(string[] toLoadNames)
    {
        // Starts the countdown at the full target count; completions only fire on later frames, so
        // at the post-loop check it still equals the length.
        sceneLoadingOperations = new List<AsyncOperation>();
        notLoadedScenesCount = toLoadNames.Length;

        // Realtime wait, so it runs even when Time.timeScale is 0.
        yield return new WaitForSecondsRealtime(0.1f);

        for (int i = 0; i < toLoadNames.Length; ++i)
        {
            if (!FlagsManager.GetFlag(FlagName.Multiplayer))
            {
                AsyncOperation loadOperation = SceneManager.LoadSceneAsync(toLoadNames[i], LoadSceneMode.Additive);

                // Only the first target's completion makes a scene active; SetActiveScene takes
                // scene index 1, just after the loader.
                if (toLoadNames.Length >= 1 && i == 0)
                    loadOperation.completed += (AsyncOperation o) => { SetActiveScene(); };

                // A single target unloads the loader as soon as it completes; with several,
                // completions lead to the play popup instead.
                if (toLoadNames.Length <= 1)
                    loadOperation.completed += CompleteSceneLoading;
                else
                    loadOperation.completed += ShowPlayPopup;

                sceneLoadingOperations.Add(loadOperation);
            }
            else
            {
                // Networked loads run one at a time: reset the flag, request the scene, wait for
                // other players to report, then pause 1 second.
                RestPlayersLoadedScene = false;
                LoadMultiplayer.Invoke(toLoadNames[i], LoadSceneMode.Additive);
                yield return new WaitUntil(() => RestPlayersLoadedScene);
                yield return new WaitForSecondsRealtime(1f);
            }
        }

        if (!FlagsManager.GetFlag(FlagName.Multiplayer))
        {
            // Holding back the last scene's activation keeps it from finishing until UnloadLoader
            // sets allowSceneActivation back to true.
            if (notLoadedScenesCount > 1)
                sceneLoadingOperations[sceneLoadingOperations.Count - 1].allowSceneActivation = false;
        }
        else
        {
            // In networked play the loader scene is removed right after all targets report loaded.
            UnloadMultiplayer.Invoke("MapLoader");
        }
    }

    private void ShowPlayPopup()
    {
        spinnerWheel.gameObject.SetActive(false);
        playButton.gameObject.SetActive(true);
        Cursor.visible = true;

        // Each call adds the listener, and HidePlayPopup or OnDestroy removes it.
        InputManager.GetInstance().AddPerformed(Enums.Input.UISelect, OnPlayButtonClicked);
    }

    private void HidePlayPopup()
    {
        playButton.gameObject.SetActive(false);
        InputManager.GetInstance().RemovePerformed(Enums.Input.UISelect, OnPlayButtonClicked);
    }

    private void ShowPlayPopup(AsyncOperation o)
    {
        notLoadedScenesCount--;

        if (notLoadedScenesCount > 1)
            return;

        ShowPlayPopup();
    }

    private void OnPlayButtonClicked(InputAction.CallbackContext context)
    {
        // Only moves UI focus to the play button; it does not press it.
        playButton.Select();
    }

    private void SetActiveScene()
    {
        // Assumes the loader scene sits at index 0 and the first additive target at index 1.
        SceneManager.SetActiveScene(SceneManager.GetSceneAt(1));
    }

    public void FinishLoading()
    {
        // Networked play broadcasts GlobalLogicLoaded and unloads at once; single-player first
        // fades the blank page to fully opaque over 1 second.
        if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
        {
            SendGlobalLogicLoaded();
            UnloadLoader();
        }
        else
        {
            FadeOutBlankPage(UnloadLoader);
        }
    }

    private void SendGlobalLogicLoaded()
    {
        VehicleManager.GetInstance().SendEvent(Enums.Event.GlobalLogicLoaded, true);
    }
    
    private void FadeOutBlankPage(Action onComplete)
    {
        LeanTween.alpha(blankPage.rectTransform, 1f, 1f).setOnComplete(onComplete);
    }

    private void CompleteSceneLoading(AsyncOperation o)
    {
        // Used only for a single target, where 1 drops to 0 and the loader unloads right away.
        notLoadedScenesCount--;

        if (notLoadedScenesCount > 1)
            return;

        UnloadLoader();
    }

    private void UnloadLoader()
    {
        Cursor.visible = true;

        // Networked: reports readiness to the server, hides the popup and hooks
        // ScenesManager.MoveToMainMenu to client connection-state changes.
        if (LocalNetworkManager.GetInstance().MultiplayerEnabled)
        {
            networkPlayer.ServerRpcCmdNotifyAboutPlayerReadiness();
            HidePlayPopup();
            InstanceFinder.ClientManager.OnClientConnectionState += ScenesManager.Instance.MoveToMainMenu;
        }
        else
        {
            // Needs at least one recorded load operation; letting the held-back scene activate
            // before unloading keeps a scene on screen.
            sceneLoadingOperations[sceneLoadingOperations.Count - 1].allowSceneActivation = true;
            SceneManager.UnloadSceneAsync("MapLoader");
        }
    }
}
