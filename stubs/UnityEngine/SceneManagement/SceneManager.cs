// Stand-in for the Unity engine's scene management. A scene is a named set of root objects: loading one runs
// the builder the start registered for that name (SceneManager.RegisterBuilder), or gives an empty scene.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }
    public enum UnloadSceneOptions { None = 0, UnloadAllEmbeddedSceneObjects = 1 }

    [Serializable]
    public struct Scene : IEquatable<Scene>
    {
        internal int handleValue;
        public int handle => handleValue;
        public string name => SceneManager.NameOf(handleValue);
        public string path => name;
        public int buildIndex => SceneManager.BuildIndexOf(name);
        public bool isLoaded => SceneManager.IsLoaded(handleValue);
        public bool IsValid() => handleValue != 0;
        public int rootCount => GetRootGameObjects().Length;
        public GameObject[] GetRootGameObjects() { var h = handleValue; return Engine.AllGameObjects().Where(g => g.transform.parent == null && g.sceneValue.handleValue == h).ToArray(); }
        public static bool operator ==(Scene a, Scene b) => a.handleValue == b.handleValue;
        public static bool operator !=(Scene a, Scene b) => a.handleValue != b.handleValue;
        public bool Equals(Scene o) => handleValue == o.handleValue;
        public override bool Equals(object o) => o is Scene s && Equals(s);
        public override int GetHashCode() => handleValue;
    }

    public static partial class SceneManager
    {
        static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        static readonly Dictionary<int, string> loaded = new Dictionary<int, string> { { 1, "Main" } };
        static readonly List<string> buildList = new List<string>();
        static int nextHandle = 2;
        static int active = 1;

        public static event UnityEngine.Events.UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityEngine.Events.UnityAction<Scene> sceneUnloaded;
        public static event UnityEngine.Events.UnityAction<Scene, Scene> activeSceneChanged;

        /// <summary>Registers what a scene holds: the builder creates its objects from the game's classes.</summary>
        public static void RegisterBuilder(string sceneName, Action builder)
        {
            builders[sceneName] = builder;
            if (!buildList.Contains(sceneName)) buildList.Add(sceneName);
        }
        /// <summary>The names of the scenes loaded so far, in order (for the start and the tests).</summary>
        public static readonly List<string> LoadHistory = new List<string>();

        internal static string NameOf(int handle) => loaded.TryGetValue(handle, out var n) ? n : null;
        internal static bool IsLoaded(int handle) => loaded.ContainsKey(handle);
        internal static int BuildIndexOf(string name) => name == null ? -1 : buildList.IndexOf(name);

        public static int sceneCount => loaded.Count;
        public static int sceneCountInBuildSettings => buildList.Count;
        public static Scene GetActiveScene() => new Scene { handleValue = active };
        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded) return false;
            var old = GetActiveScene();
            active = scene.handleValue;
            activeSceneChanged?.Invoke(old, scene);
            return true;
        }
        public static Scene GetSceneAt(int index) => new Scene { handleValue = loaded.Keys.ElementAt(index) };
        public static Scene GetSceneByName(string name) => new Scene { handleValue = loaded.FirstOrDefault(p => p.Value == name).Key };
        public static Scene GetSceneByBuildIndex(int buildIndex) => buildIndex >= 0 && buildIndex < buildList.Count ? GetSceneByName(buildList[buildIndex]) : default;

        public static void LoadScene(int sceneBuildIndex) => LoadScene(buildList[sceneBuildIndex]);
        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) => LoadScene(buildList[sceneBuildIndex], mode);
        /// <summary>As in Unity, the scene loads on the next frame: what asked for it (a clicked panel) ends its call first.</summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode) => LoadSceneAsync(sceneName, mode);
        internal static Scene Load(string sceneName, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (var h in loaded.Keys.ToArray()) Unload(h);
                Engine.Clear(false);
            }
            var handle = nextHandle++;
            loaded[handle] = sceneName;
            LoadHistory.Add(sceneName);
            var scene = new Scene { handleValue = handle };
            var previous = active;
            if (mode == LoadSceneMode.Single) active = handle;
            int keep = active;
            active = handle; // objects the builder makes belong to the new scene
            try { if (builders.TryGetValue(sceneName, out var build)) build(); }
            finally { active = mode == LoadSceneMode.Single ? handle : keep; }
            Time.levelLoadTime = Time.time;
            sceneLoaded?.Invoke(scene, mode);
            return scene;
        }
        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => LoadSceneAsync(buildList[sceneBuildIndex], LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) => LoadSceneAsync(buildList[sceneBuildIndex], mode);
        internal static readonly List<(AsyncOperation op, string name, LoadSceneMode mode)> pending = new List<(AsyncOperation, string, LoadSceneMode)>();
        /// <summary>As in Unity, the scene loads on a later frame, the operations in the order they were asked for; one whose
        /// allowSceneActivation is off waits (with those after it) until it is turned on.</summary>
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            if (pending.Count == 0) Engine.Schedule(Time.unscaledTime + Engine.FrameTime / 2, LoadPending, true);
            pending.Add((op, sceneName, mode));
            return op;
        }
        static void LoadPending()
        {
            for (int asked = pending.Count; asked > 0 && pending.Count > 0 && pending[0].op.allowSceneActivation; asked--) // one asked for while these load waits for a later frame
            {
                var (op, name, mode) = pending[0];
                pending.RemoveAt(0);
                Load(name, mode);
                op.isDone = true;
            }
            if (pending.Count > 0) Engine.Schedule(Time.unscaledTime + Engine.FrameTime / 2, LoadPending, true);
        }
        public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));
        public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex) => UnloadSceneAsync(GetSceneByBuildIndex(sceneBuildIndex));
        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            var op = new AsyncOperation();
            LoadPending(); // the loads asked before it and let through go first, as Unity's queue of operations has it
            if (scene.isLoaded)
            {
                foreach (var go in scene.GetRootGameObjects()) if (!go.dontDestroyOnLoad) Engine.DestroyNow(go);
                Unload(scene.handleValue);
            }
            op.isDone = true;
            return op;
        }
        static void Unload(int handle)
        {
            var scene = new Scene { handleValue = handle };
            foreach (var go in scene.GetRootGameObjects()) if (go.dontDestroyOnLoad) go.sceneValue = new Scene { handleValue = -1 };
            loaded.Remove(handle);
            if (active == handle && loaded.Count > 0) active = loaded.Keys.First(); // another loaded scene becomes the active one, as in Unity
            sceneUnloaded?.Invoke(scene);
        }
        public static void MoveGameObjectToScene(GameObject go, Scene scene) => go.transform.root.gameObject.sceneValue = scene;
    }
}
