// Stand-in for Unity Addressables (UnityEngine.AddressableAssets, UnityEngine.ResourceManagement.AsyncOperations):
// loads complete at once (their Completed handlers are called on the next frame), with the asset the start registered for the key (Addressables.Register) or else a blank
// placeholder of the asked type.
using System;
using System.Collections.Generic;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus { None, Succeeded, Failed }

    public struct AsyncOperationHandle<TObject>
    {
        internal TObject result;
        public TObject Result => result;
        public bool IsDone => true;
        public AsyncOperationStatus Status => AsyncOperationStatus.Succeeded;

        /// <summary>A handler added is called on the next frame (a load never ends in the frame it was asked in, as in Unity).</summary>
        public event Action<AsyncOperationHandle<TObject>> Completed
        {
            add { var handle = this; Engine.Schedule(Time.time + 1e-3f, () => value?.Invoke(handle)); }
            remove { }
        }
    }
}

namespace UnityEngine.AddressableAssets
{
    using UnityEngine.ResourceManagement.AsyncOperations;

    [Serializable]
    public class AssetReference
    {
        [SerializeField] private string m_AssetGUID = "";

        public AssetReference() { }
        public AssetReference(string guid) { m_AssetGUID = guid; }

        public string AssetGUID => m_AssetGUID;
        public virtual object RuntimeKey => m_AssetGUID;
        public override string ToString() => "[" + m_AssetGUID + "]";
    }

    public static class Addressables
    {
        static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();
        static readonly Dictionary<string, Object> placeholders = new Dictionary<string, Object>();

        /// <summary>Makes a key (an asset GUID or address) load the given asset; what a scene's build would have held.</summary>
        public static void Register(string key, Object asset) => assets[key] = asset;

        static string KeyOf(object key) => key is AssetReference r ? r.AssetGUID : key?.ToString() ?? "";

        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key)
        {
            string k = KeyOf(key);
            if (!assets.TryGetValue(k, out var asset) || asset == null || !(asset is TObject))
            {
                if (!placeholders.TryGetValue(k, out asset) || asset == null || !(asset is TObject)) placeholders[k] = asset = Placeholder(typeof(TObject), k);
            }
            return new AsyncOperationHandle<TObject> { result = asset is TObject t ? t : default };
        }

        static Object Placeholder(Type type, string key)
        {
            if (type == typeof(GameObject) || type == typeof(Object))
            {
                var go = new GameObject(key);
                Object.DontDestroyOnLoad(go);
                return go;
            }
            if (typeof(ScriptableObject).IsAssignableFrom(type)) return ScriptableObject.CreateInstance(type);
            if (typeof(Object).IsAssignableFrom(type) && !type.IsAbstract)
                try { var o = (Object)Activator.CreateInstance(type, true); o.name = key; return o; } catch (MissingMethodException) { }
            return null;
        }

        /// <summary>Releases an object that Addressables made (a placeholder is destroyed); answers false for anything else.</summary>
        public static bool ReleaseInstance(GameObject instance)
        {
            foreach (var pair in placeholders)
                if (pair.Value == instance)
                {
                    placeholders.Remove(pair.Key);
                    Object.Destroy(instance);
                    return true;
                }
            return false;
        }
    }
}
