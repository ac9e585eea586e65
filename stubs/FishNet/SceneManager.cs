// Stand-in for FishNet's scene manager and its load/unload data (FishNet.Managing.Scened). Loading scenes for
// connections loads them through the Unity stand-in's SceneManager on the next frame (as a network load finishes
// later than the call) and then raises OnLoadEnd. The class sits in FishNet.Managing so that game files importing
// both FishNet.Managing.Scened and UnityEngine.SceneManagement still mean Unity's SceneManager by the bare name.
using System;
using System.Collections.Generic;
using System.Linq;
using FishNet.Connection;
using FishNet.Managing.Scened;
using UnityEngine.SceneManagement;

namespace FishNet.Managing.Scened
{
    public enum ReplaceOption : byte { All = 0, OnlineOnly = 1, None = 2 }

    public class SceneLookupData
    {
        public string Name;
    }

    public class SceneLoadData
    {
        public SceneLookupData[] SceneLookupDatas;
        public ReplaceOption ReplaceScenes = ReplaceOption.None;
        public SceneLookupData PreferredActiveScene;
        public SceneLoadData(SceneLookupData[] sceneLookupDatas) { SceneLookupDatas = sceneLookupDatas; }
    }

    public class SceneUnloadData
    {
        public SceneLookupData[] SceneLookupDatas;
        public SceneUnloadData(IEnumerable<string> sceneNames) { SceneLookupDatas = sceneNames.Select(n => new SceneLookupData { Name = n }).ToArray(); }
    }

    public struct SceneLoadEndEventArgs
    {
        public Scene[] LoadedScenes;
    }
}

namespace FishNet.Managing
{
    public class SceneManager
    {
        readonly NetworkManager networkManager;
        readonly List<Action> queued = new List<Action>();

        public event Action<SceneLoadEndEventArgs> OnLoadEnd;

        internal SceneManager(NetworkManager networkManager) { this.networkManager = networkManager; }

        public void LoadConnectionScenes(NetworkConnection[] conns, SceneLoadData sceneLoadData)
        {
            if (!networkManager.IsServer) return;
            queued.Add(() =>
            {
                var loadedScenes = new List<Scene>();
                foreach (var lookup in sceneLoadData.SceneLookupDatas)
                {
                    bool replace = loadedScenes.Count == 0 && sceneLoadData.ReplaceScenes != ReplaceOption.None;
                    loadedScenes.Add(UnityEngine.SceneManagement.SceneManager.Load(lookup.Name, replace ? LoadSceneMode.Single : LoadSceneMode.Additive));
                }
                if (sceneLoadData.PreferredActiveScene != null)
                    UnityEngine.SceneManagement.SceneManager.SetActiveScene(UnityEngine.SceneManagement.SceneManager.GetSceneByName(sceneLoadData.PreferredActiveScene.Name));
                OnLoadEnd?.Invoke(new SceneLoadEndEventArgs { LoadedScenes = loadedScenes.ToArray() });
            });
        }

        public void UnloadConnectionScenes(NetworkConnection[] conns, SceneUnloadData sceneUnloadData)
        {
            if (!networkManager.IsServer) return;
            queued.Add(() =>
            {
                foreach (var lookup in sceneUnloadData.SceneLookupDatas) UnityEngine.SceneManagement.SceneManager.UnloadSceneAsync(lookup.Name);
            });
        }

        /// <summary>Runs the loads and unloads asked for before this frame (called by the NetworkManager each frame).</summary>
        internal void RunQueued()
        {
            var now = queued.ToArray();
            queued.Clear();
            foreach (var a in now) a();
        }
    }
}
