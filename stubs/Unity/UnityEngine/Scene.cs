// Stand-in for UnityEngine.SceneManagement (SceneManager, Scene, LoadSceneMode) and UnityEngine.Resources:
// scenes are built by what the host registered (EngineHost.RegisterScene); Resources reads text assets from
// the Resources folder, gives prefabs as inactive templates and other assets as blank placeholders.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.SceneManagement;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene
    {
        internal Scene(string name, int buildIndex) { this.name = name; this.buildIndex = buildIndex; }
        public string name { get; }
        public int buildIndex { get; }
        public bool isLoaded { get { return name != null; } }
        public bool IsValid() { return name != null; }
    }

    public static class SceneManager
    {
        static Scene active = new Scene("Untitled", -1);
        internal static readonly List<AsyncOperation> loading = new List<AsyncOperation>();
        internal static string pending;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() { return active; }

        /// <summary>Loads the scene at the start of the next frame (EngineHost.Step).</summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) { pending = sceneName; }
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) { pending = EngineHost.SceneName(sceneBuildIndex); }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            var op = new AsyncOperation { sceneName = sceneName };
            loading.Add(op);
            return op;
        }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single)
        {
            return LoadSceneAsync(EngineHost.SceneName(sceneBuildIndex), mode);
        }

        /// <summary>Runs the scene loads due this frame: a pending LoadScene, then async loads that are allowed to activate.</summary>
        internal static void Process()
        {
            if (pending != null) { var name = pending; pending = null; Load(name); }
            foreach (var op in loading.ToArray())
                if (op.Tick())
                {
                    loading.Remove(op);
                    Load(op.sceneName);
                    op.progress = 1f;
                    op.isDone = true;
                }
        }

        /// <summary>Destroys what is not DontDestroyOnLoad, builds the scene (no Awake during the build), fills placeholders, wakes it, raises sceneLoaded.</summary>
        internal static void Load(string name)
        {
            if (!EngineHost.scenes.ContainsKey(name))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been registered with EngineHost.RegisterScene.");
                return;
            }
            Engine.DestroyScene();
            active = new Scene(name, EngineHost.sceneOrder.IndexOf(name));
            var built = Engine.BeginBuild();
            try { EngineHost.scenes[name](); }
            catch (Exception e) { Debug.LogException(e); }
            finally { Engine.EndBuild(built, true); }
            sceneLoaded?.Invoke(active, LoadSceneMode.Single);
        }
    }
}

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
        static string root;

        /// <summary>The Resources folder: UNITY_RESOURCES, else the nearest Assets/Resources going up from the working folder (or the program's folder).</summary>
        internal static string Root
        {
            get
            {
                if (root != null) return root;
                root = Environment.GetEnvironmentVariable("UNITY_RESOURCES");
                if (string.IsNullOrEmpty(root))
                    foreach (var start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
                    {
                        for (var d = new DirectoryInfo(start); d != null && root == null; d = d.Parent)
                            if (Directory.Exists(Path.Combine(d.FullName, "Assets", "Resources"))) root = Path.Combine(d.FullName, "Assets", "Resources");
                        if (root != null) break;
                    }
                return root ?? (root = Path.Combine(Directory.GetCurrentDirectory(), "Assets", "Resources"));
            }
        }

        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
        public static Object Load(string path) { return Load(path, typeof(Object)); }

        public static Object Load(string path, Type type)
        {
            if (type == typeof(TextAsset) || type == typeof(Object))
            {
                var text = LoadText(path);
                if (text != null || type == typeof(TextAsset)) return text;
            }
            if (type == typeof(Object) || type == typeof(GameObject)) return LoadPrefab(path);
            if (typeof(Component).IsAssignableFrom(type)) return LoadPrefab(path).GetComponent(type);
            string key = type.FullName + ":" + path;
            if (!cache.TryGetValue(key, out var asset) || asset == null)
            {
                if (type.IsAbstract || type.GetConstructor(Type.EmptyTypes) == null) return null;
                asset = (Object)Activator.CreateInstance(type);
                asset.name = LastPart(path);
                cache[key] = asset;
            }
            return asset;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            var list = new List<T>();
            string prefix = path.TrimEnd('/') + "/";
            foreach (var kv in cache)
                if (kv.Key.StartsWith(typeof(T).FullName + ":" + prefix) && kv.Value is T t && t != null) list.Add(t);
            return list.ToArray();
        }

        /// <summary>Every object of the type, inactive ones and prefab templates too (scene objects first).</summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : Object { return Engine.FindAll(typeof(T), true).ConvertAll(o => (T)o).ToArray(); }

        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { isDone = true, progress = 1f }; }

        internal static void Clear() { cache.Clear(); root = null; }

        static string LastPart(string path) { return path.Substring(path.LastIndexOf('/') + 1); }

        static TextAsset LoadText(string path)
        {
            foreach (var ext in new[] { ".json", ".txt", ".bytes", "" })
            {
                var file = Path.Combine(Root, path + ext);
                if (File.Exists(file)) return new TextAsset(File.ReadAllText(file)) { name = LastPart(path) };
            }
            return null;
        }

        /// <summary>
        /// A prefab: an inactive template (never woken) built by EngineHost.RegisterPrefab's builder, or else a GameObject
        /// holding the component type named by the path's last part (a plain GameObject if no such type), with placeholders filled.
        /// </summary>
        internal static GameObject LoadPrefab(string path)
        {
            string key = typeof(GameObject).FullName + ":" + path;
            if (cache.TryGetValue(key, out var cached) && cached != null) return (GameObject)cached;
            var built = Engine.BeginBuild();
            GameObject go;
            try
            {
                if (EngineHost.prefabs.TryGetValue(path, out var build)) go = build();
                else
                {
                    go = new GameObject(LastPart(path));
                    var type = EngineHost.FindType(LastPart(path));
                    if (type != null && typeof(Component).IsAssignableFrom(type) && !type.IsAbstract) go.AddComponent(type);
                }
                go.isAsset = true;
            }
            finally { Engine.EndBuild(built, true); }
            cache[key] = go;
            return go;
        }
    }
}
